using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Summary description for PrintDescription.
	/// </summary>
	public class PrintDescription : System.Windows.Forms.Form
	{
		private DormeVex.Data.CData cData;
		/// <summary>
		/// Public so the caller can fill in the text to show.
		/// </summary>
		public System.Windows.Forms.TextBox tB_Description;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public PrintDescription(CData _cData)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Set after InitializeComponent, which is why the designer title "Description" can be
			// used as the translation key.
			cData=_cData;

			// Throws at construction if App.ico is missing from the executable's folder.
			Icon icon = new Icon(cData.GetExecPath()+"App.ico");
			this.Icon = icon;
			//show descriptions in hcs language
			this.Text = cData.translationHCS.TranslateText(this.Text);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tB_Description = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// tB_Description
			// 
			this.tB_Description.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tB_Description.Location = new System.Drawing.Point(0, 0);
			this.tB_Description.Multiline = true;
			this.tB_Description.Name = "tB_Description";
			this.tB_Description.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tB_Description.Size = new System.Drawing.Size(613, 246);
			this.tB_Description.TabIndex = 1;
			this.tB_Description.Text = "";
			// 
			// PrintDescription
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(613, 246);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tB_Description});
			this.Name = "PrintDescription";
			this.Text = "Description";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
