/*
 * Lets the user download parameter data, mirror data or both through cData.Comm, then reports the
 * result in a status label: green with the serial number on success, red on failure. The
 * constructor builds the controls, enables the mirror option according to cData.MirrorFunction and
 * translates every caption through cData.translationZENMEZO. While a download runs, both buttons
 * are disabled and the OnlineRequest and DownloadRequest flags on the shared cData are set. Both
 * flags are cleared again once the result is shown.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	public class FrmProduction : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnCancel;
		private CData cData;
		private System.Windows.Forms.GroupBox gBDownload;
		private bool TextStyle;
		private System.Windows.Forms.ListViewItem ActiveRow;
		private System.Windows.Forms.Button btnDownload;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private double lastValue;
		private string initValue;
		private System.Windows.Forms.CheckBox cBParameter;
		private System.Windows.Forms.CheckBox cBMirror;
		private bool downloaded = false;
		private System.Windows.Forms.GroupBox gBStatus;
		private System.Windows.Forms.Label lBStatus;
		private ArrayList comboItems = new ArrayList();
		
		public FrmProduction(CData _cData)
		{
			//
			// adjust Form according to system configuration
			//
			InitializeComponent();

			//
			// instances
			//	 
			cData = _cData;
		
			// The mirror box starts unchecked, so when MirrorFunction is false it stays unchecked
			// and the mirror branch of the download never runs.
			cBMirror.Enabled = cData.MirrorFunction;
			//
			// translate application
			//
			Translate();				
		}
		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer components, including the image list, are released only on an explicit
			// dispose.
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
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geaendert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmProduction));
			this.btnCancel = new System.Windows.Forms.Button();
			this.gBDownload = new System.Windows.Forms.GroupBox();
			this.cBMirror = new System.Windows.Forms.CheckBox();
			this.cBParameter = new System.Windows.Forms.CheckBox();
			this.btnDownload = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.gBStatus = new System.Windows.Forms.GroupBox();
			this.lBStatus = new System.Windows.Forms.Label();
			this.gBDownload.SuspendLayout();
			this.gBStatus.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(227, 86);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// gBDownload
			// 
			this.gBDownload.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.cBMirror,
																					 this.cBParameter});
			this.gBDownload.Location = new System.Drawing.Point(5, 5);
			this.gBDownload.Name = "gBDownload";
			this.gBDownload.Size = new System.Drawing.Size(145, 75);
			this.gBDownload.TabIndex = 6;
			this.gBDownload.TabStop = false;
			this.gBDownload.Text = "Downloadauswahl";
			// 
			// cBMirror
			// 
			this.cBMirror.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cBMirror.Location = new System.Drawing.Point(10, 45);
			this.cBMirror.Name = "cBMirror";
			this.cBMirror.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cBMirror.Size = new System.Drawing.Size(120, 20);
			this.cBMirror.TabIndex = 12;
			this.cBMirror.Text = "Mirror";
			this.cBMirror.UseVisualStyleBackColor = true;
			// 
			// cBParameter
			// 
			this.cBParameter.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cBParameter.Checked = true;
			this.cBParameter.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cBParameter.Location = new System.Drawing.Point(10, 20);
			this.cBParameter.Name = "cBParameter";
			this.cBParameter.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.cBParameter.Size = new System.Drawing.Size(120, 20);
			this.cBParameter.TabIndex = 11;
			this.cBParameter.Text = "Parametername";
			this.cBParameter.UseVisualStyleBackColor = true;
			// 
			// btnDownload
			// 
			this.btnDownload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDownload.ImageIndex = 0;
			this.btnDownload.ImageList = this.imageList1;
			this.btnDownload.Location = new System.Drawing.Point(125, 86);
			this.btnDownload.Name = "btnDownload";
			this.btnDownload.Size = new System.Drawing.Size(94, 23);
			this.btnDownload.TabIndex = 11;
			this.btnDownload.Text = "Download";
			this.btnDownload.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName(0, "");
			// 
			// gBStatus
			// 
			this.gBStatus.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.lBStatus});
			this.gBStatus.Location = new System.Drawing.Point(157, 5);
			this.gBStatus.Name = "gBStatus";
			this.gBStatus.Size = new System.Drawing.Size(145, 75);
			this.gBStatus.TabIndex = 12;
			this.gBStatus.TabStop = false;
			this.gBStatus.Text = "Status";
			// 
			// lBStatus
			// 
			this.lBStatus.Location = new System.Drawing.Point(10, 23);
			this.lBStatus.Name = "lBStatus";
			this.lBStatus.Size = new System.Drawing.Size(125, 36);
			this.lBStatus.TabIndex = 0;
			this.lBStatus.Text = "nicht geladen";
			this.lBStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FrmProduction
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(309, 115);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.gBStatus,
																		  this.btnDownload,
																		  this.gBDownload,
																		  this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmProduction";
			this.ShowInTaskbar = false;
			this.Text = "Produktionsmodus";
			this.gBDownload.ResumeLayout(false);
			this.gBStatus.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		//
		// btnCancel_Click
		//
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Hiding keeps this instance and its last status text, so the status is still there
			// when the form is shown again.
			this.Hide();
		}
		//
		// button Download
		//
		private void btnDownload_Click(object sender, System.EventArgs e)
		{
			bool retVal=false;
			// Both buttons stay disabled while the download runs, so neither can be clicked again
			// until it ends.
			ButtonEnable = false;
			Cursor.Current=Cursors.WaitCursor;
			cData.OnlineRequest = true;
			cData.DownloadRequest = true;
			lBStatus.BackColor = SystemColors.Control;
			// Resets the label to its neutral colour and the not-loaded text before each attempt.
			lBStatus.Text =  cData.translationZENMEZO.TranslateText("nicht geladen");
			//
			// three options: parameter, mirror or both
			//

			if(cBParameter.Checked){
				if(cData.Comm.InitComm()){
					retVal = cData.Comm.DownloadAllValidParameters();
				}
			}
			// Mirror download runs after a successful parameter download, or on its own after
			// initialising communication when Parameter is unchecked.
			if(cBMirror.Checked && (cBParameter.Checked ? retVal : cData.Comm.InitComm())){
				// MirrorData is true only during this call, so the same download method fetches
				// mirror data here. With both boxes checked and a failed parameter download, this
				// branch is skipped.
				cData.MirrorData = true;
				retVal = cData.Comm.DownloadAllValidParameters();
				cData.MirrorData = false;
			}
			//
			// output dependent to downloadResult
			//
			if(retVal){
				string s = "Laden erfolgreich.\nSeriennr.:";
				lBStatus.BackColor = Color.LimeGreen;
				lBStatus.Text = string.Format(s+" {0}",cData.SerialNo);
			}else{
				string s = "Laden fehlgeschlagen";
				lBStatus.BackColor = Color.Red;
				lBStatus.Text =  cData.translationZENMEZO.TranslateText(s);
			}
			Cursor.Current= Cursors.Default;
			ButtonEnable = true;
			cData.OnlineRequest = false;
			cData.DownloadRequest = false;
					
		}
		//
		// enable/disable btnCancel & btnOk
		//
		private bool ButtonEnable
		{
			// A write-only property that switches both buttons together.
			set
			{
				btnCancel.Enabled = value;
				btnDownload.Enabled = value;
			}
		}
	
	    /// <summary>
	    /// Each caption's current text is the lookup key, so this runs once, right after
	    /// InitializeComponent.
	    /// </summary>
	    private void Translate()
		{
			//
			// translate
			//
			this.Text = cData.translationZENMEZO.TranslateText(this.Text);
			gBDownload.Text = cData.translationZENMEZO.TranslateText(gBDownload.Text);
			btnDownload.Text = cData.translationZENMEZO.TranslateText(btnDownload.Text);
			btnCancel.Text = cData.translationZENMEZO.TranslateText(btnCancel.Text);
			cBParameter.Text = cData.translationZENMEZO.TranslateText(cBParameter.Text);
			cBMirror.Text = cData.translationZENMEZO.TranslateText(cBMirror.Text);
            gBStatus.Text = cData.translationZENMEZO.TranslateText(gBStatus.Text);
			lBStatus.Text = cData.translationZENMEZO.TranslateText(lBStatus.Text);
		}
	}
}
