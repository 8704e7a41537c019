/*
 * Asks for a password and turns it into an access level in the shared CData. Clicking the button
 * or pressing Enter stores the typed text, compares it with the password entries of the selected
 * configuration and sets LevelReached. It then rebuilds the parameter list for the current
 * parameter type and closes. The dialog keeps no state of its own beyond the CData reference.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using DormeVex.Data; 

namespace DormeVex.Forms
{
	/// <summary>
	/// Dialog for password input
	/// </summary>
	public class PasswordDlg : System.Windows.Forms.Form
	{
		// Membervariable der Klasse
		CData cData;
		private System.Windows.Forms.TextBox tBPassword;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.Label lbPassword;

		private System.Windows.Forms.ImageList imageList;
		private System.ComponentModel.IContainer components;

		//=============================================================================================
		public PasswordDlg( CData _cData, ComboBox _cBVersion )
		{
			InitializeComponent();


			// cData must be assigned before Translate, which reads the translation table from it.
			cData = _cData;

			Translate();

			// Get form icon from Exec Path
			Icon appIcon;
			// Replaces the icon set from the embedded resources in InitializeComponent with
			// App.ico from the executable's folder.
			appIcon = new System.Drawing.Icon( cData.GetExecPath() + "App.ico" );
			this.Icon = appIcon;
		}

		//=============================================================================================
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
		//=================================================================================================================
        //=================================================================================================================
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PasswordDlg));
			this.btnSend = new System.Windows.Forms.Button();
			this.lbPassword = new System.Windows.Forms.Label();
			this.tBPassword = new System.Windows.Forms.TextBox();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// btnSend
			// 
			this.btnSend.Location = new System.Drawing.Point(8, 44);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(211, 24);
			this.btnSend.TabIndex = 3;
			this.btnSend.Text = "SendPassword";
			this.btnSend.Click += new System.EventHandler(this.btnOk_Click);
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
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			// 
			// PasswordDlg
			// 
			this.AcceptButton = this.btnSend;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(226, 78);
			this.Controls.Add(this.tBPassword);
			this.Controls.Add(this.lbPassword);
			this.Controls.Add(this.btnSend);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordDlg";
			this.ShowInTaskbar = false;
			this.Text = "Password";
			this.Activated += new System.EventHandler(this.PasswordDlg_Activated);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		//=============================================================================================
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			cData.EditedPassWord = tBPassword.Text;
			// The level is computed before AddItemsToList so that the list is rebuilt with the new
			// LevelReached.
			SetPasswordLevel();
			cData.ParamList.AddItemsToList( cData.ParType, true );
			
			Close();
		}

		//=============================================================================================
		public void SetPasswordLevel()
		{
			int iLevel = 0;

			int iMaxPW = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.Length;
			cData.LevelReached = 10;

			// Every entry is checked, so if several passwords share the same value, the last match
			// wins; with no match the level stays 0.
			for (int i=0; i<iMaxPW; i++)
			{
				// A matching entry whose level string starts with 'A' (65) gives 65-65+1 = 1; one
				// starting with 'C' gives 3.
				int iPWdComID = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.PWDComId( i );
				CProjectEntry entry = cData.GetValidEntryByNumber( iPWdComID, true );

				if (cData.EditedPassWord == entry.Value) // - passwort entspricht
					iLevel = (int)(cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.PWDLevels[i][(0)])-65+1;
			}
			cData.LevelReached = iLevel;
		}

		private void Translate()
		{
			this.Text =  cData.translationZENMEZO.TranslateText(this.Text);
			btnSend.Text =  cData.translationZENMEZO.TranslateText(btnSend.Text);
			lbPassword.Text =  cData.translationZENMEZO.TranslateText(lbPassword.Text);
		}

		private void PasswordDlg_Activated(object sender, System.EventArgs e)
		{
			// Runs on each activation, so typing goes straight into the password box.
			tBPassword.Focus();
		}
	}
}
