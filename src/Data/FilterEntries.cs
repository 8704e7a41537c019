using System;
using System.Windows.Forms;

namespace DormeVex.Data
{
	/// <summary>
	/// PWDComID and PWDLevel always hold 20 slots each, pairing by index per device; unfilled slots
	/// stay null.
	/// </summary>
	public class FilterEntries
	{
		/**
		 * Type of the filtering device (Static filter, Policy manager, IPSEC filter) 
		 * */
		private string type;
		/**
		 * Type property of the filtering device (Static filter, Policy manager, IPSEC filter)
		 * */
		public string Type
		{
			set{ type = value;}
			get{ return type;}
		}
		/**
		 * Security Device(s) common id
		 * */
		public string[] PWDComID = new string[20];
		/**
		 * Security level on Security Device(s)
		 * */
		public string[] PWDLevel = new string[20];

		public FilterEntries()
		{
		}
	}
}
