/*
 * Shows a rich text file in a read-only box that fills the form. LoadFile reads the file directly;
 * if that throws for any reason, it copies the file under a derived name, loads the copy and
 * deletes it. Closing the form always empties the box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace DormeVex.Forms
{
	/// <summary>
	/// Read-only viewer for rich text hint files
	/// </summary>
	public class RTFViewer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox rTfHint;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RTFViewer()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Application icon
            Icon icon = new Icon(Path.Combine(Application.StartupPath, "App.ico"));
            Icon = icon;

            this.FormClosing +=new FormClosingEventHandler(OnFormClosing);
		}

        private void OnFormClosing(object sender,FormClosingEventArgs e)
        {
            // Runs on every close, so the loaded text does not stay in the control afterwards.
            rTfHint.Clear();
        }

        public void LoadFile(string hintFile)
        {
            try
            {
                rTfHint.LoadFile(hintFile);
            }
            catch (Exception)
            {
                // The whole path is uppercased and every "RTF" in it is replaced, folders
                // included: "c:\rtf\a.rtf" becomes "C:\TMP\A.TMP".
                string tempFile = hintFile.ToUpper().Replace("RTF","TMP");
                // Overwrite is true, so an older file with that name is replaced; if this copy or
                // the second load throws, the exception goes to the caller.
                File.Copy(hintFile,tempFile,true);
                rTfHint.LoadFile(tempFile);
                File.Delete(tempFile);
            }
        }

        public void SetTitle(string title)
        {
            Text = title;
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
            this.rTfHint = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // rTfHint
            // 
            this.rTfHint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rTfHint.Location = new System.Drawing.Point(0, 0);
            this.rTfHint.Name = "rTfHint";
            this.rTfHint.ReadOnly = true;
            this.rTfHint.Size = new System.Drawing.Size(834, 712);
            this.rTfHint.TabIndex = 0;
            this.rTfHint.Text = "";
            // 
            // RTFViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(834, 712);
            this.Controls.Add(this.rTfHint);
            this.Name = "RTFViewer";
            this.Text = "RTFViewer";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
