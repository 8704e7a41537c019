/*
 * Builds the about dialog from CData. The constructor loads the window icon and the logo from the
 * program folder, fills the labels from cData.userConfig and the build line from
 * Application.ProductVersion, and then translates the caption and the button. The icon and logo
 * loads swallow every exception, so a missing or bad file leaves the default icon or an empty box.
 * Dispose frees the logo bitmap that LoadLogo created.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// About box: the logo, the title, info text and version text of User.config and the build
	/// number of the program.
	/// </summary>
	public class FrmInfo : System.Windows.Forms.Form
	{
		private CData cData;
		private System.Windows.Forms.PictureBox pBLogo;
		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.Label lbInfo;
		private System.Windows.Forms.Label lbVersion;
		private System.Windows.Forms.Label lbBuild;
		private System.Windows.Forms.Button btnOk;

		public FrmInfo(CData _cData)
		{
			InitializeComponent();
			cData = _cData;

			try
			{
				this.Icon = new Icon(cData.GetExecPath() + "App.ico");
			}
			catch (Exception) { }
			LoadLogo();

			lbTitle.Text = cData.userConfig.title;
			// Trailing newlines of the configured info text are cut so the top-aligned label ends
			// without empty lines.
			lbInfo.Text = cData.userConfig.info.TrimEnd('\n');
			lbVersion.Text = cData.userConfig.version;
			lbBuild.Text = "Build  " + Application.ProductVersion;

			this.Text = cData.translationHCS.TranslateText("Info");
			btnOk.Text = cData.translationHCS.TranslateText("OK");
		}

		/// <summary>
		/// Shows Logo.bmp of the program folder, shrunk to the picture box if it is larger. The
		/// file is read from a copy of its bytes, so it is not kept open.
		/// </summary>
		private void LoadLogo()
		{
			string fileName = Path.Combine(Application.StartupPath, "Logo.bmp");
			try
			{
				using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(fileName)))
				{
					// The image is copied into a new Bitmap while the stream is still open,
					// because an image from FromStream needs its stream for as long as it lives.
					pBLogo.Image = new Bitmap(Image.FromStream(ms));
				}
				// A logo larger than the 376 x 80 box is zoomed to fit with its aspect ratio kept;
				// a smaller one stays centred at full size.
				if (pBLogo.Image.Width > pBLogo.Width || pBLogo.Image.Height > pBLogo.Height)
				{
					pBLogo.SizeMode = PictureBoxSizeMode.Zoom;
				}
			}
			catch (Exception)
			{
				// Without a logo the box stays empty.
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The logo bitmap was created by this form in LoadLogo, so the form frees it here.
			if (disposing && pBLogo.Image != null) pBLogo.Image.Dispose();
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		private void InitializeComponent()
		{
			this.pBLogo = new System.Windows.Forms.PictureBox();
			this.lbTitle = new System.Windows.Forms.Label();
			this.lbInfo = new System.Windows.Forms.Label();
			this.lbVersion = new System.Windows.Forms.Label();
			this.lbBuild = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.pBLogo)).BeginInit();
			this.SuspendLayout();
			// 
			// pBLogo
			// 
			this.pBLogo.Location = new System.Drawing.Point(12, 12);
			this.pBLogo.Name = "pBLogo";
			this.pBLogo.Size = new System.Drawing.Size(376, 80);
			this.pBLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pBLogo.TabIndex = 0;
			this.pBLogo.TabStop = false;
			// 
			// lbTitle
			// 
			this.lbTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.lbTitle.Location = new System.Drawing.Point(12, 100);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(376, 24);
			this.lbTitle.TabIndex = 1;
			this.lbTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbInfo
			// 
			this.lbInfo.Location = new System.Drawing.Point(12, 132);
			this.lbInfo.Name = "lbInfo";
			this.lbInfo.Size = new System.Drawing.Size(376, 84);
			this.lbInfo.TabIndex = 2;
			this.lbInfo.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lbVersion
			// 
			this.lbVersion.Location = new System.Drawing.Point(12, 220);
			this.lbVersion.Name = "lbVersion";
			this.lbVersion.Size = new System.Drawing.Size(376, 20);
			this.lbVersion.TabIndex = 3;
			this.lbVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbBuild
			// 
			this.lbBuild.Location = new System.Drawing.Point(12, 242);
			this.lbBuild.Name = "lbBuild";
			this.lbBuild.Size = new System.Drawing.Size(376, 20);
			this.lbBuild.TabIndex = 4;
			this.lbBuild.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(155, 274);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 5;
			this.btnOk.Text = "OK";
			// 
			// FrmInfo
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(400, 312);
			this.Controls.Add(this.pBLogo);
			this.Controls.Add(this.lbTitle);
			this.Controls.Add(this.lbInfo);
			this.Controls.Add(this.lbVersion);
			this.Controls.Add(this.lbBuild);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmInfo";
			this.ShowInTaskbar = false;
			this.Text = "Info";
			((System.ComponentModel.ISupportInitialize)(this.pBLogo)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
