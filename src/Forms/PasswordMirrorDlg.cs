/*
 * Asks for a password and closes with OK only when it equals the mirror password in the
 * application configuration. A wrong entry tints the box and keeps the dialog open. The box
 * receives focus whenever the dialog is activated.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Summary description for PasswordMirrorDlg.
	/// </summary>
	public class PasswordMirrorDlg : System.Windows.Forms.Form
	{
		private CData cData;
		public bool Offline=true;
		public bool Upload=false;
		public bool IsVersionDifferent=false;
		private System.Windows.Forms.TextBox tBPassword;
		
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lbPassword;
		private System.Windows.Forms.ImageList imageList;
		private System.ComponentModel.IContainer components;

		public PasswordMirrorDlg(CData _cData)
		{
			InitializeComponent();
			cData=_cData;
			// Translate uses the designer captions as translation keys, so it must run after
			// InitializeComponent.
			Translate();
			this.Icon= new Icon(cData.GetExecPath()+"App.ico");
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordMirrorDlg));
			this.btnOk = new System.Windows.Forms.Button();
			this.lbPassword = new System.Windows.Forms.Label();
			this.tBPassword = new System.Windows.Forms.TextBox();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(8, 44);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(211, 24);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// lbPassword
			// 
			this.lbPassword.Location = new System.Drawing.Point(8, 10);
			this.lbPassword.Name = "lbPassword";
			this.lbPassword.Size = new System.Drawing.Size(80, 23);
			this.lbPassword.TabIndex = 6;
			this.lbPassword.Text = "Password:";
			this.lbPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tBPassword
			// 
			this.tBPassword.Location = new System.Drawing.Point(100, 12);
			this.tBPassword.Name = "tBPassword";
			this.tBPassword.PasswordChar = '*';
			this.tBPassword.Size = new System.Drawing.Size(110, 20);
			this.tBPassword.TabIndex = 8;
			this.tBPassword.Text = "";
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			// 
			// PasswordMirrorDlg
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(226, 78);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tBPassword,
																		  this.lbPassword,
																		  this.btnOk});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordMirrorDlg";
			this.ShowInTaskbar = false;
			this.Text = "Password";
			this.Activated += new System.EventHandler(this.PasswordDlg_Activated);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		//handling
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			if(IsDevicePasswordEqual())
			{
				DialogResult=DialogResult.OK;
				this.Close();
			}else
			{
				// The dialog stays open for another try.
				tBPassword.BackColor=Color.OrangeRed;
			}
		}

		//translation
		private void Translate()
		{
			Text = cData.translationHCS.TranslateText(Text);
			btnOk.Text=cData.translationHCS.TranslateText(btnOk.Text);
			lbPassword.Text = cData.translationHCS.TranslateText(lbPassword.Text);
		}

		//focus
		private void PasswordDlg_Activated(object sender, System.EventArgs e)
		{
			tBPassword.Focus();
		}

		//check
		public bool IsDevicePasswordEqual()
		{
			// Plain string equality, so the comparison is case-sensitive.
			return (tBPassword.Text==cData.applConfig.pwMirror);
		}
	}
}
