/*
 * Small dialog for choosing a filter and then a version before an import. Picking a filter refills
 * the version list through the configuration. Each selection is copied to the matching combo box
 * on the main application object, so both stay in sync. OK and Cancel only set the DialogResult
 * and hide the form, so its public combo boxes can still be read afterwards.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Zusammenfassung für ImportDlg.
	/// </summary>
	public class ImportDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private CData cData;
		public System.Windows.Forms.ComboBox cBVersion;
		public System.Windows.Forms.ComboBox cBFilter;

		private System.ComponentModel.Container components = null;

		public ImportDlg(CData _cData, ComboBox _cBVersion)
		{
			InitializeComponent();
			cData = _cData;
			btnOk.Text = cData.translationHCS.TranslateText("OK");
			this.Text = cData.translationHCS.TranslateText(this.Text);

			System.Drawing.Icon ico = new Icon(cData.GetExecPath() + "App.ico");
			this.Icon = ico;

			// The version index is set only after the filter list has been filled.
			FillComboBox(_cBVersion);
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImportDlg));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.cBVersion = new System.Windows.Forms.ComboBox();
			this.cBFilter = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.Location = new System.Drawing.Point(335, 14);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.Location = new System.Drawing.Point(235, 14);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// cBVersion
			// 
			this.cBVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cBVersion.Location = new System.Drawing.Point(135, 15);
			this.cBVersion.MaxDropDownItems = 20;
			this.cBVersion.Name = "cBVersion";
			this.cBVersion.Size = new System.Drawing.Size(90, 24);
			this.cBVersion.TabIndex = 15;
			this.cBVersion.SelectedIndexChanged += new System.EventHandler(this.cBVersion_SelectedIndexChanged);
			// 
			// cBFilter
			// 
			this.cBFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cBFilter.DropDownWidth = 120;
			this.cBFilter.Location = new System.Drawing.Point(10, 15);
			this.cBFilter.MaxDropDownItems = 15;
			this.cBFilter.Name = "cBFilter";
			this.cBFilter.Size = new System.Drawing.Size(115, 24);
			this.cBFilter.TabIndex = 16;
			this.cBFilter.SelectedIndexChanged += new System.EventHandler(this.cBFilter_SelectedIndexChanged);
			// 
			// ImportDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(435, 51);
			this.Controls.Add(this.cBFilter);
			this.Controls.Add(this.cBVersion);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportDlg";
			this.Text = "ChooseVersion";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Hides instead of closing, so the instance and its selections remain usable.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			this.Hide();
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			this.Hide();
		}

		public void Translate()		
		{
			this.Text = cData.translationHCS.TranslateText(this.Text);
		}
		

		/// <summary>
		/// Setting cBVersion.SelectedIndex fires cBVersion_SelectedIndexChanged, which copies the
		/// index to the main application's version box.
		/// </summary>
		private void FillComboBox(ComboBox version)
		{
			cData.AktKonfig.AddFilters(cBFilter);
			cBVersion.SelectedIndex = cData.AktKonfig.selectedKonfig;
		}

		private void cBVersion_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			cData.hcsAppl.cBVersion.SelectedIndex = cBVersion.SelectedIndex;
		}

		/// <summary>
		/// Refills the version list for the new filter first, then copies the filter index to the
		/// main application so both dialogs match.
		/// </summary>
		private void cBFilter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			cData.AktKonfig.AddVersions(cBFilter, cBVersion);
			
			cData.hcsAppl.cBFilter.SelectedIndex = cBFilter.SelectedIndex;
		}
	}
}
