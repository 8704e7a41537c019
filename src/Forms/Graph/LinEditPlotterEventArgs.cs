/*
 * Event data holding the LinEditPlotter an event concerns, set at construction and exposed
 * read-only through CurrentPlotter.
 */
using System;

namespace DormeVex.Forms.Graph
{
    public class LinEditPlotterEventArgs : EventArgs
    {
        private LinEditPlotter linEditPlotter;

        public LinEditPlotter CurrentPlotter
        {
            get { return linEditPlotter; }
        }

        public LinEditPlotterEventArgs(LinEditPlotter linEditPlotter)
        {
            this.linEditPlotter = linEditPlotter;
        }
    }
}
