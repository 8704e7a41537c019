/*
 * Two drawing directions, bottom-up and top-bottom, numbered from one.
 */
namespace DormeVex.Controls
{
    public enum DrawMode
    {
        BottomUp = 1,
        TopBottom = 2,
    }
}
