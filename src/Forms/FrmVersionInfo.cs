/*
 * Dialog that shows version information from a shared CData in a list control. It offers an OK
 * button and a right-click menu whose only entry copies the list to the clipboard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Zusammenfassung für FrmVersionInfo.
	/// </summary>
	public class FrmVersionInfo : System.Windows.Forms.Form
	{
		private DormeVex.Controls.UCVersionList	ucVersionList;
		private System.Windows.Forms.Button				btnOk;
		private System.Windows.Forms.ContextMenu		cMCopy;
		private System.Windows.Forms.MenuItem			menuItem1;
		private System.ComponentModel.Container components = null;
		
		public FrmVersionInfo(CData cData)
		{
			InitializeComponent();
			// The list gets its data object only after InitializeComponent has created the
			// control.
			ucVersionList.CHcsData = cData;
			btnOk.Text = cData.translationHCS.TranslateText("OK");
			this.Text = cData.translationHCS.TranslateText("VersionInfo");
			// Index 0 is the single copy entry added in InitializeComponent.
			cMCopy.MenuItems[0].Text = cData.translationHCS.TranslateText("CopyToClipboard");
		}
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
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

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOk = new System.Windows.Forms.Button();
			this.ucVersionList = new DormeVex.Controls.UCVersionList();
			this.cMCopy = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(158, 296);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// ucVersionList
			// 
			this.ucVersionList.ContextMenu = this.cMCopy;
			this.ucVersionList.Location = new System.Drawing.Point(6, 6);
			this.ucVersionList.Name = "ucVersionList";
			this.ucVersionList.Size = new System.Drawing.Size(374, 280);
			this.ucVersionList.TabIndex = 3;
			this.ucVersionList.Load += new System.EventHandler(this.ucVersionList_Load);
			// 
			// cMCopy
			// 
			this.cMCopy.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "CopyToClipBoard";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// FrmVersionInfo
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(386, 330);
			this.ControlBox = false;
			this.Controls.Add(this.ucVersionList);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FrmVersionInfo";
			this.ShowInTaskbar = false;
			this.Text = "Version info";
			this.ResumeLayout(false);

		}
		#endregion

		#region Eventhandler
		/// <summary>
		/// Closes the form and then disposes it, so the instance must not be shown again after OK.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
			this.Dispose();
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// The second argument is the character code of 'c', which is 99.
			ucVersionList.CopyToClipboard(true, Convert.ToInt32('c'));
		}

		private void ucVersionList_Load(object sender, System.EventArgs e)
		{
	
		}
		#endregion
	}
}
