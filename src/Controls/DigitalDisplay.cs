using System.Drawing;
using System.Windows.Forms;

namespace DormeVex.Controls
{
	/// <summary>
	/// One meter of the multimeter window: the value large and right-aligned, the unit beside it.
	/// Both are set as ready-formatted text.
	/// </summary>
	public class DigitalDisplay : UserControl
	{
		private readonly Label lbValue = new Label();
		private readonly Label lbUnit = new Label();

		public DigitalDisplay()
		{
			this.lbUnit.Dock = DockStyle.Right;
			this.lbUnit.Width = 50;
			this.lbUnit.TextAlign = ContentAlignment.MiddleLeft;
			this.lbUnit.Font = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Regular);

			this.lbValue.Dock = DockStyle.Fill;
			this.lbValue.TextAlign = ContentAlignment.MiddleRight;
			this.lbValue.Font = new Font(FontFamily.GenericMonospace, 20F, FontStyle.Bold);
			this.lbValue.Text = "-";

			this.Controls.Add(this.lbValue);
			this.Controls.Add(this.lbUnit);
			this.BorderStyle = BorderStyle.FixedSingle;
			this.Size = new Size(215, 44);
		}

		/// <summary>
		/// The formatted value, e.g. "3.14".
		/// </summary>
		public string SetValue
		{
			set { this.lbValue.Text = value; }
		}

		/// <summary>
		/// The unit of the value's axis.
		/// </summary>
		public string SetUnit
		{
			set { this.lbUnit.Text = value; }
		}
	}
}
