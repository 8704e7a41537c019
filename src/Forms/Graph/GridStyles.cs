/*
 * Flag set where Grid (3) combines Horizontal (1) and Vertical (2).
 */
using System;

namespace DormeVex.Forms.Graph
{
    [Flags]
    public enum GridStyles
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Grid = 3,
    }
}
