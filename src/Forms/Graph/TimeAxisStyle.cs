/*
 * Time axis styles: milliseconds or seconds, with optional unit display, or Smart.
 */
namespace DormeVex.Forms.Graph
{
    public enum TimeAxisStyle
    {
        Millisecond = 0,
        MillisecondWithUnitDisplay = 1,
        Second = 2,
        SecondWithUnitDisplay = 3,
        Smart = 4,
    }
}
