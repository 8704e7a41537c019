using System;

namespace DormeVex.Forms.Graph
{
    /// <summary>
    /// Arguments of the plotter's PlotterStateChanged event.
    /// </summary>
    public class PlotterEventArgs : EventArgs
    {
    }
}
