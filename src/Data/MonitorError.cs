/*
 * Shows a borderless tool window with a bold red error message and an optional picture, both
 * selected by an error number. The form must be built with the CData constructor, because
 * OpenErrorDlg takes its owner window, translations, fallback descriptions and program path from
 * that object. OpenErrorDlg fills the label and picture box and then shows the form without
 * blocking.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DormeVex.Data
{
	/// <summary>
	/// Zusammenfassung für MonitorError.
	/// </summary>
	public class MonitorError : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lbMonitorError;
		/// <summary>
		/// Stays null when the parameterless constructor is used, and OpenErrorDlg reads it without
		/// a check.
		/// </summary>
		CData cData;
        private System.Windows.Forms.PictureBox pBAbhilfe;
        /// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MonitorError()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}

		public MonitorError(CData _cData) : this()
		{
			cData = _cData;
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
        {
            this.lbMonitorError = new System.Windows.Forms.Label();
            this.pBAbhilfe = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pBAbhilfe)).BeginInit();
            this.SuspendLayout();
            // 
            // lbMonitorError
            // 
            this.lbMonitorError.BackColor = System.Drawing.SystemColors.Control;
            this.lbMonitorError.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMonitorError.ForeColor = System.Drawing.Color.Red;
            this.lbMonitorError.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbMonitorError.Location = new System.Drawing.Point(4, 4);
            this.lbMonitorError.Name = "lbMonitorError";
            this.lbMonitorError.Size = new System.Drawing.Size(258, 52);
            this.lbMonitorError.TabIndex = 0;
            this.lbMonitorError.Text = "Hallo, hier bin ich das ist ja zum schwarz Ärgern";
            this.lbMonitorError.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pBAbhilfe
            // 
            this.pBAbhilfe.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pBAbhilfe.BackColor = System.Drawing.Color.White;
            this.pBAbhilfe.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pBAbhilfe.Location = new System.Drawing.Point(10, 60);
            this.pBAbhilfe.Name = "pBAbhilfe";
            this.pBAbhilfe.Size = new System.Drawing.Size(304, 218);
            this.pBAbhilfe.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pBAbhilfe.TabIndex = 1;
            this.pBAbhilfe.TabStop = false;
            // 
            // MonitorError
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(322, 287);
            this.ControlBox = false;
            this.Controls.Add(this.pBAbhilfe);
            this.Controls.Add(this.lbMonitorError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "MonitorError";
            this.ShowInTaskbar = false;
            this.Text = "MonitorError";
            ((System.ComponentModel.ISupportInitialize)(this.pBAbhilfe)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		public void OpenErrorDlg(int ErrorNumber)
		{
			if(Owner ==  null && cData.dlgFrmMonitor != null) Owner = cData.dlgFrmMonitor;
			string s = "MonitorError_" + ErrorNumber.ToString();
			Text = cData.translationHCS.TranslateText("MonitorError");
			lbMonitorError.Text = cData.translationHCS.TranslateText(s);
			// If the translated text still contains the lookup key, the translation is treated as
			// missing and the description text is used instead.
			if(lbMonitorError.Text.IndexOf(s) != -1)
			{
				lbMonitorError.Text = cData.GetDescription(s, true);
			}
            // Text after the first '#' names a bitmap in the bmp folder under the program path.
            // For example, "No signal#cable.bmp" shows "No signal" and loads bmp/cable.bmp.
            string[] lba = lbMonitorError.Text.Split('#');
            string lbf = "";
            if (lba.Length > 1) lbf = cData.GetExecPath() + "bmp" + System.IO.Path.DirectorySeparatorChar + lba[1];
            lbMonitorError.Text = lba[0];
            // A blank image the size of the box is set first. It stays in place when no file is
            // named (the empty path fails to load) or when loading throws.
            pBAbhilfe.Image = new Bitmap(pBAbhilfe.Width, pBAbhilfe.Height);
            try
            {
                Bitmap bm = new Bitmap(lbf);
				if (bm != null)
				{
					pBAbhilfe.Image = bm;
				}
				// 'Owner = cData.dlgFrmMonitor' is set at the beginning of the function,
				// because base.Show also has to be executed when an exception occurs

            }
            catch (System.Exception)
            {
            }
            finally
			{
				Show();
			}
		}
	} // class MonitorError
} // end namespace DormeVex.Data
