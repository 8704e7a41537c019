/*
 * Alignment modes for graph text, from absolute center to None.
 */
namespace DormeVex.Forms.Graph
{
    public enum TextAlignment
    {
        AbsoluteCenter = 0,
        BarValueCenter = 1,
        Smart = 2,
        None = 3,
    }
}
