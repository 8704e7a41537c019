/*
 * Graduation placement choices: none, center, or one of two edges.
 */
namespace DormeVex.Forms.Graph
{
    public enum Graduation
    {
        None = 0,
        Center = 1,
        Edge1 = 2,
        Edge2 = 3,
    }
}
