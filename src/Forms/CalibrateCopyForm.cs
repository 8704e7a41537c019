/*
 * Offers to copy stored calibration values to the device as an alternative to manual calibration,
 * and adds a button that opens a dialog comparing card and file values. CheckCalibOk finds the
 * project entry whose calibration-OK string names the active row's ComID. It then hands that
 * string to GetCopyParams, which parses one or two copy keys and disables each copy button whose
 * bit in the entry's value does not match. Each copy button downloads every calibration-flagged
 * entry whose calibration string contains its key. The copy keys stay null until CheckCalibOk has
 * found a match.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Summary description for CalibrateCopyForm.
	/// </summary>
	public class CalibrateCopyForm : System.Windows.Forms.Form
	{
		private DormeVex.Data.CData cData;
		private System.Windows.Forms.GroupBox gBCopy;
		private System.Windows.Forms.Button btnCopy1;
		private System.Windows.Forms.Label lb1_1;
		private System.Windows.Forms.Label lb1;
		private System.Windows.Forms.Label lb1_2;
		/// <summary>
		/// Text after the '=' of the first copy field, with quotes removed, and looked up as the
		/// description shown in lb1.
		/// </summary>
		private string copy1Text;
		private string copy2Text;
		/// <summary>
		/// Key before the '=' of the first copy field, such as "A&amp;1". The part after '&amp;' is
		/// checked against a bit of the entry value, and the whole key is matched as a substring of
		/// each entry's calibration string when downloading.
		/// </summary>
		private string copy1Param;
		private string copy2Param;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lb0_2;
		private System.Windows.Forms.Label lb0_1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lb0_3;
		private System.Windows.Forms.Label lb2_2;
		private System.Windows.Forms.Label lb2_1;
		private System.Windows.Forms.Label lb2;
		private System.Windows.Forms.Button btnCopy2;
		private System.Windows.Forms.Button btnEnd;
		private System.Windows.Forms.Label lbCalibrated1;
		private System.Windows.Forms.Label lbCalibrated2;
		/// <summary>
		/// Raw calibration-OK string of the entry that matched in CheckCalibOk, split again by
		/// GetCopyParams.
		/// </summary>
		private string calibOkString="";
		/// <summary>
		/// Active-row entry recorded by CheckCalibOk; the compare button prefers it over whatever
		/// row is active when clicked.
		/// </summary>
		private CProjectEntry calibEntry=null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public CalibrateCopyForm(CData _cData)
		{
			cData=_cData;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Icon icon = new Icon(cData.GetExecPath()+"App.ico");
			this.Icon = icon;
			// Translate must follow InitializeComponent because it uses the designer captions and
			// control names as translation keys.
			Translate();
			AddCompareButton();
		}

		void AddCompareButton()
		{
			Button btnCal = new Button();
			// Falls back to the German caption if the translation lookup throws.
			try{btnCal.Text = cData.translationHCS.Text("CalCmpButtonLong","Compare calibration values card / file ...","Abgleichwerte Karte / Datei vergleichen ...","Comparer les valeurs d'étalonnage carte / fichier ...");}catch(Exception){btnCal.Text = "Abgleichwerte Karte / Datei vergleichen ...";}
			// The new button takes btnEnd's designer position, and btnEnd, the group box and the
			// form each move or grow by 34 pixels so nothing overlaps.
			btnCal.SetBounds(btnEnd.Left,btnEnd.Top,btnEnd.Width,btnEnd.Height);
			btnEnd.Top+=34;
			gBCopy.Height+=34;
			this.ClientSize = new Size(this.ClientSize.Width,this.ClientSize.Height+34);
			btnCal.Click += delegate(object s, EventArgs e) 
			{
				// Uses the entry remembered by CheckCalibOk, or the currently active row if none
				// was recorded.
				CProjectEntry ce = calibEntry!=null?calibEntry:cData.AktPrjItems[cData.ActiveRowIndex];
				using ( FrmCalibCompare fcc = new FrmCalibCompare(cData,ce.ComID,ce.Name))
				{
					fcc.ShowDialog(this);
				}
			};
			gBCopy.Controls.Add(btnCal);
		}

		private void ShowUserInfo()
		{
			MessageBox.Show(this, cData.translationHCS.TranslateText("NewStartNecessary"), cData.translationHCS.TranslateText("Info"), 
				MessageBoxButtons.OK, MessageBoxIcon.Information);       
		}
		private void Translate()
		{
			//show descriptions in hcs language
			this.Text = cData.translationHCS.TranslateText(this.Text);
			btnCopy1.Text = cData.translationHCS.TranslateText(this.btnCopy1.Text);
			btnCopy2.Text = cData.translationHCS.TranslateText(this.btnCopy2.Text);
			btnEnd.Text = cData.translationHCS.TranslateText(this.btnEnd.Text);

			// Each label first gets its control name as text, so the translation key is unique per
			// label rather than the designer caption.
			lb0_1.Text = lb0_1.Name;//Eindeutiger Text
			lb0_1.Text = cData.translationHCS.TranslateText(this.lb0_1.Text);
			lb0_2.Text = lb0_2.Name;//Eindeutiger Text
			lb0_2.Text = cData.translationHCS.TranslateText(this.lb0_2.Text);
			lb0_3.Text = lb0_3.Name;//Eindeutiger Text
			lb0_3.Text = cData.translationHCS.TranslateText(this.lb0_3.Text);

			lb1_1.Text = lb1_1.Name;//Eindeutiger Text
			lb1_1.Text = cData.translationHCS.TranslateText(this.lb1_1.Text);
			lb1.Text = lb1.Name;//Eindeutiger Text
			lb1.Text = cData.translationHCS.TranslateText(this.lb1.Text);
			// The value captions then share one key, overriding the name-based lookup just done.
			lb1_1.Text = cData.translationHCS.TranslateText("lbx_Value");
			lb1_2.Text = "";

			lb2_1.Text = lb2_1.Name;//Eindeutiger Text
			lb2_1.Text = cData.translationHCS.TranslateText(this.lb2_1.Text);
			lb2.Text = lb2.Name;//Eindeutiger Text
			lb2.Text = cData.translationHCS.TranslateText(this.lb2.Text);
			lb2_1.Text = cData.translationHCS.TranslateText("lbx_Value");
			lb2_2.Text = "";
				
		}
		private void btnCopy1_Click(object sender, System.EventArgs e)
		{
			DialogResult ret=MessageBox.Show(this, cData.translationHCS.TranslateText("OverwriteValues"), cData.translationHCS.TranslateText("Info"), 
				MessageBoxButtons.YesNo, MessageBoxIcon.Information);
			// Answering No leaves the device values untouched.
			if(ret == DialogResult.No)
				return;
			DownloadLVDTParams(copy1Param);
			lbCalibrated1.Visible = true;
		}

		private void btnCopy2_Click(object sender, System.EventArgs e)
		{
			DialogResult ret=MessageBox.Show(this, cData.translationHCS.TranslateText("OverwriteValues"), cData.translationHCS.TranslateText("Info"), 
				MessageBoxButtons.YesNo, MessageBoxIcon.Information);
			if(ret == DialogResult.No)
				return;
			DownloadLVDTParams(copy2Param);
			lbCalibrated2.Visible = true;
		}

		private void btnEnd_Click(object sender, System.EventArgs e)
		{
			this.Hide();
			// Setting DialogResult on a modal form also closes it.
			DialogResult = DialogResult.OK;
		}

		private void DownloadLVDTParams(string param)
		{
			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			// Only entries whose calibration flag is set and whose calibration string contains the
			// key are sent, each with its own stored value and format.
			for (int calib=0; calib<cData.AktPrjItems.Count; calib++)
			{
				if(cData.AktPrjItems[calib].Calibdata.value)
				{
					if(cData.AktPrjItems[calib].Calibdata.str.Contains(param))
					{
						if(!cData.Comm.DownloadParameter(cData.AktPrjItems[calib].ComID, cData.AktPrjItems[calib].Value, cData.AktPrjItems[calib].Format,true,true))
						{
							MessageBox.Show(this, cData.translationHCS.TranslateText("LoadDataFailed"), cData.translationHCS.TranslateText("Info"), 
								MessageBoxButtons.YesNo, MessageBoxIcon.Information);
							// After the first failed download the loop stops, so later matching
							// entries are not sent.
							break;
						}
					}
				}
			}
			Cursor.Current= oldCursor;
		}
		/// <summary>
		/// Returns true only when a calibration-OK entry names the active row's ComID and at least
		/// one copy button is still enabled after parsing. For example,
		/// "CALIBOK==P1,A&amp;1=\"T1\"" yields "P1" as the ComID once the prefix is removed.
		/// </summary>
		public bool CheckCalibOk()
		{
			bool ret=false;
			for(int i=0; i<cData.AktPrjItems.Count; i++)
			{
				if(cData.AktPrjItems[i].Calibok.value)
				{
					string comID=cData.AktPrjItems[cData.ActiveRowIndex].ComID;
					this.calibEntry=cData.AktPrjItems[cData.ActiveRowIndex];
					calibOkString=cData.AktPrjItems[i].Calibok.str;
					if(comID==calibOkString.Split(',')[0].Replace("CALIBOK==",""))
					{
						GetCopyParams(cData.AktPrjItems[i].Value);
						if(!btnCopy1.Enabled&&!btnCopy2.Enabled)
						{
							ret= false;
						}else
						{
							ret= true;
						}
						// Only the first matching entry is used.
						break;
					}
				}
			}
			return ret;
		}

		private void GetCopyParams(string value)
		{
			// Fields after the first are copy definitions. With
			// "CALIBOK==P1,A&1=\"T1\",B&2=\"T2\"" and value 3, key "A&1" gives "1" and 3 & 1 is 1,
			// so copy 1 stays enabled. Key "B&2" gives "2" and 3 & 2 is 2, so copy 2 stays
			// enabled. With value 1, 1 & 2 is 0, so copy 2 is disabled.
			string[] cptextParams=this.calibOkString.Split(',');
			this.copy1Param=cptextParams[1].Split('=')[0];
			this.copy1Text=cptextParams[1].Split('=')[1].Replace("\"","");
			lb1.Text=cData.GetDescription(copy1Text, false);
			int val=Convert.ToInt32(value);
			// Buttons are only ever disabled here, never re-enabled.
			if(this.copy1Param.Split('&')[1] != (val & 0x0001).ToString())
			{
				this.btnCopy1.Enabled=false;
			}

			// Without a third field, the whole second copy row is hidden.
			if(cptextParams.Length>2)
			{
				this.copy2Param=cptextParams[2].Split('=')[0];
				this.copy2Text=cptextParams[2].Split('=')[1].Replace("\"","");
				lb2.Text=cData.GetDescription(copy2Text, false);
				if(this.copy2Param.Split('&')[1] != (val & 0x0002).ToString())
				{
					this.btnCopy2.Enabled=false;
				}
			}
			else
			{
				this.btnCopy2.Visible=false;
				this.lb2.Visible=false;
				this.lb2_1.Visible=false;
				this.lb2_2.Visible=false;
				this.lbCalibrated2.Visible=false;
			}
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalibrateCopyForm));
			this.gBCopy = new System.Windows.Forms.GroupBox();
			this.lbCalibrated2 = new System.Windows.Forms.Label();
			this.lb2_2 = new System.Windows.Forms.Label();
			this.lb1_1 = new System.Windows.Forms.Label();
			this.lb2_1 = new System.Windows.Forms.Label();
			this.lb1 = new System.Windows.Forms.Label();
			this.lb2 = new System.Windows.Forms.Label();
			this.btnCopy1 = new System.Windows.Forms.Button();
			this.btnCopy2 = new System.Windows.Forms.Button();
			this.btnEnd = new System.Windows.Forms.Button();
			this.lbCalibrated1 = new System.Windows.Forms.Label();
			this.lb1_2 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lb0_3 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lb0_2 = new System.Windows.Forms.Label();
			this.lb0_1 = new System.Windows.Forms.Label();
			this.gBCopy.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// gBCopy
			// 
			this.gBCopy.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lbCalibrated2,
			this.lb2_2,
			this.lb1_1,
			this.lb2_1,
			this.lb1,
			this.lb2,
			this.btnCopy1,
			this.btnCopy2,
			this.btnEnd,
			this.lbCalibrated1,
			this.lb1_2});
			this.gBCopy.Location = new System.Drawing.Point(8, 98);
			this.gBCopy.Name = "gBCopy";
			this.gBCopy.Size = new System.Drawing.Size(595, 132);
			this.gBCopy.TabIndex = 0;
			this.gBCopy.TabStop = false;
			this.gBCopy.Text = "Copy";
			// 
			// lbCalibrated2
			// 
			this.lbCalibrated2.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated2.Image")));
			this.lbCalibrated2.Location = new System.Drawing.Point(550, 55);
			this.lbCalibrated2.Name = "lbCalibrated2";
			this.lbCalibrated2.Size = new System.Drawing.Size(32, 32);
			this.lbCalibrated2.TabIndex = 8;
			this.lbCalibrated2.Visible = false;
			// 
			// lb2_2
			// 
			this.lb2_2.Location = new System.Drawing.Point(510, 59);
			this.lb2_2.Name = "lb2_2";
			this.lb2_2.Size = new System.Drawing.Size(35, 23);
			this.lb2_2.TabIndex = 4;
			this.lb2_2.Text = "nix";
			this.lb2_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lb1_1
			// 
			this.lb1_1.Location = new System.Drawing.Point(440, 24);
			this.lb1_1.Name = "lb1_1";
			this.lb1_1.Size = new System.Drawing.Size(70, 23);
			this.lb1_1.TabIndex = 3;
			this.lb1_1.Text = "Wert:";
			this.lb1_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lb2_1
			// 
			this.lb2_1.Location = new System.Drawing.Point(440, 59);
			this.lb2_1.Name = "lb2_1";
			this.lb2_1.Size = new System.Drawing.Size(70, 23);
			this.lb2_1.TabIndex = 3;
			this.lb2_1.Text = "Wert:";
			this.lb2_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lb1
			// 
			this.lb1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lb1.Location = new System.Drawing.Point(100, 22);
			this.lb1.Name = "lb1";
			this.lb1.Size = new System.Drawing.Size(337, 28);
			this.lb1.TabIndex = 2;
			this.lb1.Text = "Label1Copy + Label2Copy";
			this.lb1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lb2
			// 
			this.lb2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lb2.Location = new System.Drawing.Point(101, 56);
			this.lb2.Name = "lb2";
			this.lb2.Size = new System.Drawing.Size(337, 28);
			this.lb2.TabIndex = 2;
			this.lb2.Text = "Label1Copy + Label2Copy";
			this.lb2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnCopy1
			// 
			this.btnCopy1.Location = new System.Drawing.Point(16, 22);
			this.btnCopy1.Name = "btnCopy1";
			this.btnCopy1.Size = new System.Drawing.Size(75, 28);
			this.btnCopy1.TabIndex = 0;
			this.btnCopy1.Text = "Copy1";
			this.btnCopy1.UseVisualStyleBackColor = true;
			this.btnCopy1.Click += new System.EventHandler(this.btnCopy1_Click);
			// 
			// btnCopy2
			// 
			this.btnCopy2.Location = new System.Drawing.Point(16, 56);
			this.btnCopy2.Name = "btnCopy2";
			this.btnCopy2.Size = new System.Drawing.Size(75, 28);
			this.btnCopy2.TabIndex = 0;
			this.btnCopy2.Text = "Copy2";
			this.btnCopy2.UseVisualStyleBackColor = true;
			this.btnCopy2.Click += new System.EventHandler(this.btnCopy2_Click);
			// 
			// btnEnd
			// 
			this.btnEnd.Location = new System.Drawing.Point(16, 90);
			this.btnEnd.Name = "btnEnd";
			this.btnEnd.Size = new System.Drawing.Size(566, 28);
			this.btnEnd.TabIndex = 0;
			this.btnEnd.Text = "StartManualCalibration";
			this.btnEnd.UseVisualStyleBackColor = true;
			this.btnEnd.Click += new System.EventHandler(this.btnEnd_Click);
			// 
			// lbCalibrated1
			// 
			this.lbCalibrated1.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated1.Image")));
			this.lbCalibrated1.Location = new System.Drawing.Point(550, 20);
			this.lbCalibrated1.Name = "lbCalibrated1";
			this.lbCalibrated1.Size = new System.Drawing.Size(32, 32);
			this.lbCalibrated1.TabIndex = 7;
			this.lbCalibrated1.Visible = false;
			// 
			// lb1_2
			// 
			this.lb1_2.Location = new System.Drawing.Point(510, 24);
			this.lb1_2.Name = "lb1_2";
			this.lb1_2.Size = new System.Drawing.Size(35, 23);
			this.lb1_2.TabIndex = 4;
			this.lb1_2.Text = "nix";
			this.lb1_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lb0_3,
			this.panel1,
			this.lb0_2,
			this.lb0_1});
			this.groupBox2.Location = new System.Drawing.Point(8, 2);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(595, 94);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			// 
			// lb0_3
			// 
			this.lb0_3.Location = new System.Drawing.Point(100, 64);
			this.lb0_3.Name = "lb0_3";
			this.lb0_3.Size = new System.Drawing.Size(485, 23);
			this.lb0_3.TabIndex = 6;
			this.lb0_3.Text = "If the calibration process is not proper done, the error \"--23\" will appear.";
			this.lb0_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
			this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.panel1.Location = new System.Drawing.Point(21, 26);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(48, 48);
			this.panel1.TabIndex = 5;
			// 
			// lb0_2
			// 
			this.lb0_2.Location = new System.Drawing.Point(100, 39);
			this.lb0_2.Name = "lb0_2";
			this.lb0_2.Size = new System.Drawing.Size(485, 26);
			this.lb0_2.TabIndex = 2;
			this.lb0_2.Text = "For the hole process, please disable the \"closed loop\" Mode, f.e. C1.00 = 0";
			this.lb0_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lb0_1
			// 
			this.lb0_1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lb0_1.ForeColor = System.Drawing.Color.Red;
			this.lb0_1.Location = new System.Drawing.Point(100, 16);
			this.lb0_1.Name = "lb0_1";
			this.lb0_1.Size = new System.Drawing.Size(394, 23);
			this.lb0_1.TabIndex = 1;
			this.lb0_1.Text = "Attention, for safety reason !!!";
			this.lb0_1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// CalibrateCopyForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(612, 238);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.gBCopy);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CalibrateCopyForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "CalibrateCopyForm";
			this.gBCopy.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
