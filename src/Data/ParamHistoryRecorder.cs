using System;
using System.Collections.Generic;
using System.Linq;

namespace DormeVex.Data
{
    /// <summary>
    /// One parameter value that changed between two snapshots of the device configuration.
    /// </summary>
    public class ParamHistoryChange
    {
        /// <summary>
        /// Index stays valid only as long as the project lists are not reordered.
        /// </summary>
        public int Index;          // index into the parameter list (stable: the project lists are not reordered)
        public string ComID;       // ComId of the parameter
        public string Name;        // parameter name (e.g. "P13")
        public string Format;      // format string (see GetDisplayValue/UpdateParamValue)
        public string OldValue;    // display value before the change (same conversion as the parameter list)
        public string NewValue;    // display value after the change
    }

    /// <summary>
    /// One recorded configuration state: an initial load, an upload read-back, a file open/import, or a download.
    /// Marked online when the device is connected at that moment - those are the comparison points: a download is
    /// only offered when it differs from the last online state.
    /// </summary>
    public class ParamHistoryStep
    {
        public DateTime Time = DateTime.Now;
        public bool Online;
        public List<ParamHistoryChange> Changes = new List<ParamHistoryChange>();

        /// <summary>First change plus a count of the rest, for the list/diff legend.</summary>
        public string Summary
        {
            get
            {
                // Example: "P13:  1.0  ->  2.0   (+2)" for three changes; with no changes the
                // summary is empty.
                if (Changes.Count == 0) return "";
                ParamHistoryChange first = Changes[0];
                string s = first.Name + ":  " + first.OldValue + "  ->  " + first.NewValue;
                if (Changes.Count > 1) s += "   (+" + (Changes.Count - 1) + ")";
                return s;
            }
        }
    }
}
