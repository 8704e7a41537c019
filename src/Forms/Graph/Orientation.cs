/*
 * Vertical or horizontal orientation, with vertical as the zero value.
 */
namespace DormeVex.Forms.Graph
{
    public enum Orientation
    {
        Vertical = 0,
        Horizontal = 1,
    }
}
