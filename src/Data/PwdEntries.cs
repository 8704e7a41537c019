/*
 * Stores password entries as two parallel lists, com IDs and levels, which stay the same length
 * because entries are added and cleared together.
 */
using System;
using System.Collections.Generic;
using DormeVex.Data;


namespace DormeVex.Data
{
    public class PwdEntries
    {
        public List<string> PWDComIDs = new List<string>();
        public List<string> PWDLevels = new List<string>();

		public int Length { get { return PWDComIDs.Count; } }
		public bool IsActive { get { return (PWDComIDs.Count > 0); } }

		public void AddPwdEntry(string comId, string level)
		{
			PWDComIDs.Add(comId);
			PWDLevels.Add(level);
		}

		public void ClearEntries()
		{
			PWDComIDs.Clear();
			PWDLevels.Clear();
		}

		/// <summary>
		/// Converts the stored com ID at this index to an int.
		/// </summary>
		public int PWDComId(int index)
		{
			return Convert.ToInt32(PWDComIDs[index]);
		}
    }	// class PwdEntries
}
