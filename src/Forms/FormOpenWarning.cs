/*
 * Shows a startup warning dialog whose texts come from the translations held by the passed data
 * object. Ticking the checkbox and pressing OK stores the running product version in a file beside
 * the executable. WarningInactive compares that file's first line with the current version: a
 * match silences the warning, while a mismatch deletes the file so the warning returns.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using DormeVex.Data;

namespace DormeVex.Forms
{
	public class FormOpenWarning : System.Windows.Forms.Form
	{
		CData cData;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lbWarningText;
		private System.Windows.Forms.ImageList Warning;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.IContainer components = null;
		private string aktVersion = Application.ProductVersion;
		/// <summary>
		/// Shared by the OK handler and WarningInactive.
		/// </summary>
		private string fileName = Path.Combine(Application.StartupPath, "Version.tmp");
		private System.Windows.Forms.CheckBox cBWarningShow;

		public FormOpenWarning(CData _cData)
		{
			InitializeComponent();
			cData = _cData;
			// Any {0} placeholder in the translated text becomes a line break.
			string warningText = String.Format(cData.translationZENMEZO.TranslateText("OpenWarning"), "\n");
			this.Text = cData.translationZENMEZO.TranslateText("Warning");
			lbWarningText.Text = warningText;
			btnOK.Text = cData.translationZENMEZO.TranslateText("OK");
			this.CenterToScreen();
			cBWarningShow.Text = cData.translationZENMEZO.TranslateText("DoNotShowWarningAgain");
		}
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if ( this.cBWarningShow.Checked )
			{
				// Overwrites any earlier file; the button's Cancel result still closes the dialog.
				StreamWriter sw = new StreamWriter(fileName);
				if (sw != null)
				{
					sw.WriteLine(aktVersion);	
					sw.Close();
				}
			}
		}
		public bool WarningInactive()
		{
			bool retValue = false;
			StreamReader sr;
			try
			{
				// A missing or unreadable file counts as warning active.
				sr = new StreamReader(fileName);
			}
			catch(Exception)
			{
				return retValue;
			}
			if (sr != null)
			{
				string mo = sr.ReadLine();
				if ( mo == aktVersion )
				{
					sr.Close();
					retValue = true;
				}
				else
				{
					sr.Close();
					File.Delete(fileName);
				}
			}
			return retValue;
		}
			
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

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormOpenWarning));
			this.btnOK = new System.Windows.Forms.Button();
			this.lbWarningText = new System.Windows.Forms.Label();
			this.Warning = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.cBWarningShow = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOK.Location = new System.Drawing.Point(407, 65);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// lbWarningText
			// 
			this.lbWarningText.BackColor = System.Drawing.SystemColors.Control;
			this.lbWarningText.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lbWarningText.ImageIndex = 0;
			this.lbWarningText.Location = new System.Drawing.Point(50, 0);
			this.lbWarningText.Name = "lbWarningText";
			this.lbWarningText.Size = new System.Drawing.Size(432, 60);
			this.lbWarningText.TabIndex = 1;
			this.lbWarningText.Text = "lbWarningText";
			this.lbWarningText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Warning
			// 
			this.Warning.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("Warning.ImageStream")));
			this.Warning.TransparentColor = System.Drawing.Color.Lime;
			this.Warning.Images.SetKeyName(0, "MessageBoxWarning.bmp");
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			this.label1.ImageIndex = 0;
			this.label1.ImageList = this.Warning;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(50, 60);
			this.label1.TabIndex = 2;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cBWarningShow
			// 
			this.cBWarningShow.Location = new System.Drawing.Point(18, 65);
			this.cBWarningShow.Name = "cBWarningShow";
			this.cBWarningShow.Size = new System.Drawing.Size(383, 23);
			this.cBWarningShow.TabIndex = 3;
			this.cBWarningShow.Text = "cBWarningShow";
			this.cBWarningShow.UseVisualStyleBackColor = true;
			// 
			// FormOpenWarning
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(494, 99);
			this.ControlBox = false;
			this.Controls.Add(this.cBWarningShow);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbWarningText);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FormOpenWarning";
			this.ShowInTaskbar = false;
			this.Text = "FormOpenWarning";
			this.ResumeLayout(false);
		}
	}
}
