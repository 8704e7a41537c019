using System;

namespace DormeVex.Forms.Graph
{
    /// <summary>
    /// Carries the plotter that changed; the reference is fixed at construction.
    /// </summary>
    public class PlotterEventArgs : EventArgs
    {
        private Plotter plotter;

        public Plotter CurrentPlotter
        {
            get { return plotter; }
        }

        public PlotterEventArgs(Plotter plotter)
        {
            this.plotter = plotter;
        }
    }
}
