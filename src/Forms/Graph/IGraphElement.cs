/*
 * Contract for graph parts that render themselves onto a supplied Graphics surface.
 */
using System.Drawing;

namespace DormeVex.Forms.Graph
{
    internal interface IGraphElement
    {
        void Draw(Graphics graphics);
    }
}
