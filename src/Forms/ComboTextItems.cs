/*
 * Holds one integer index paired with one text item; both are public fields set once by the
 * constructor and can be changed freely afterwards.
 */
using System;

namespace DormeVex.Forms
{
	/// <summary>
	/// Zusammenfassung für ComboTextItems.
	/// </summary>
	public class ComboTextItems
	{
		public int Index;
		public string Item;

		public ComboTextItems(int index, string item)
		{
			Index = index;
			Item = item;
		}
	}
}
