using System;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Options window. It is created once at start and translated on every language switch, but
	/// no menu shows it; the interface settings are made in FrmChoosePort.
	/// </summary>
	public class FrmOptions : System.Windows.Forms.Form
	{
		private CData cData;

		public FrmOptions(CData _cData)
		{
			cData = _cData;
			this.Name = "FrmOptions";
			this.ShowInTaskbar = false;
			this.Text = "Options";
			Translate();
		}

		public void Translate()
		{
			this.Text = cData.translationHCS.TranslateText("Options");
		}
	}
}
