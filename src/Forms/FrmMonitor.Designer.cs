using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using DormeVex.Data;
using DormeVex.Controls;
using DormeVex.Com;

namespace DormeVex.Forms {
	/// <summary>
	/// Zusammenfassung für FormMonitor.
	/// </summary>
	public class FrmMonitor : System.Windows.Forms.Form {

		//common ZENMEZO data
		CData cData;

		private System.Windows.Forms.Label lbValue;
		private System.Windows.Forms.Label lbUnit;
		private System.Windows.Forms.ComboBox cBDisplayValue;
		private System.Windows.Forms.Panel  pValue;
		private DormeVex.Controls.UCLEDBottom ucledRP0;
		private DormeVex.Controls.UCLEDBottom ucledSP1;
		private DormeVex.Controls.UCLEDBottom ucledBREAK;
		private DormeVex.Controls.UCLEDBottom ucledCOMP;
		private DormeVex.Controls.UCLEDBottom ucledERROR;
		private DormeVex.Controls.UCLEDBottom ucledENABLE;
		private DormeVex.Controls.UCLEDBottom ucledPLUS;
		private DormeVex.Controls.UCLEDBottom ucledMINUS;
		private DormeVex.Controls.UCLEDBottom ucledIO1;
		private DormeVex.Controls.UCLEDBottom ucledIO2;
		private DormeVex.Controls.UCLEDBottom ucledSP2;
		private DormeVex.Controls.UCLEDBottom ucledSP3;
		private DormeVex.Controls.UCLEDBottom ucledSP4;
		private DormeVex.Controls.UCLEDBottom ucledIO3;
		private Label lbConnected;
		private Label lbConnectedText;
        private ImageList iLConnected;
        private System.ComponentModel.IContainer components;
        private CheckBox cBError;
		private int startComboWidth;
		private int startDialogWidth;
		private int LEDInputState  = 0;
		private int LEDOutputState = 0;
		private int TextErrorState = 0;
		private int LEDInputStateStored  = 0;
		private int LEDOutputStateStored = 0;
		private int TextErrorStateStored  = 0;
		private int AktComID = 1;
		public SkalIds AktSkalId1 = new SkalIds();
		public SkalIds AktSkalId2 = new SkalIds();		
		private string AktFormat = "13";
		private string DisplayValue = "NC";
		private int ivalueStored = 0;
		private int Time = 0;
		
		public FrmMonitor(CData _cData) {
			
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
			this.cData = _cData;

			System.Drawing.Icon iconAppl = new Icon (cData.GetExecPath()+"App.ico");
			this.Icon = iconAppl;

			ucledERROR.Text = "Error";			
				
			this.cData.dlgMonitorError = new MonitorError(this.cData);
			this.cData.dlgMonitorError.Parent = cData.dlgFrmMonitor;
			if(!cData.Simulate) {
				cBError.Hide();
			}
			this.startComboWidth = this.cBDisplayValue.Width;
			this.startDialogWidth = this.Width;

			if(cData.applConfig.decmonitorMode) {
				this.Size = new Size(this.Width,495);
				int add = 8;
				ucledENABLE.Location = new Point(0,add);
				ucledCOMP.Location = new Point(0,26+add);
				ucledBREAK.Location = new Point(0,52+add);
				ucledPLUS.Location = new Point(0,78+add);
				ucledMINUS.Location = new Point(0,104+add);
				ucledRP0.Location = new Point(0,130+add);
				ucledIO1.Location = new Point(0,156+add);
				ucledIO2.Location = new Point(0,182+add);
				ucledIO3.Location = new Point(0,208+add);
				ucledSP1.Location = new Point(0,234+add);
				ucledSP2.Location = new Point(0,260+add);
				ucledSP3.Location = new Point(0,286+add);
				ucledSP4.Location = new Point(0,312+add);
			
				ucledENABLE.SetDecMonitorMode();
				ucledCOMP.SetDecMonitorMode();
				ucledBREAK.SetDecMonitorMode();
				ucledERROR.SetDecMonitorMode();
				ucledPLUS.SetDecMonitorMode();
				ucledMINUS.SetDecMonitorMode();
				ucledRP0.SetDecMonitorMode();
				ucledIO1.SetDecMonitorMode();
				ucledIO2.SetDecMonitorMode();
				ucledIO3.SetDecMonitorMode();
				ucledSP1.SetDecMonitorMode();
				ucledSP2.SetDecMonitorMode();
				ucledSP3.SetDecMonitorMode();
				ucledSP4.SetDecMonitorMode();
				
				ucledERROR.Location = new Point(ucledERROR.Location.X,367);
				cBError.Visible = false;

				lbConnected.Location = new Point(15,lbConnected.Location.Y);
				lbConnectedText.Location = new Point(40,lbConnectedText.Location.Y);
			} 
	
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen
		/// </summary>
		protected override void Dispose (bool disposing) {
			base.Dispose (disposing);
		}

		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMonitor));
            this.lbValue = new System.Windows.Forms.Label();
            this.lbUnit = new System.Windows.Forms.Label();
            this.pValue = new System.Windows.Forms.Panel();
            this.cBDisplayValue = new System.Windows.Forms.ComboBox();
            this.lbConnected = new System.Windows.Forms.Label();
            this.iLConnected = new System.Windows.Forms.ImageList(this.components);
            this.lbConnectedText = new System.Windows.Forms.Label();
            this.cBError = new System.Windows.Forms.CheckBox();
            this.ucledSP4 = new DormeVex.Controls.UCLEDBottom();
            this.ucledSP3 = new DormeVex.Controls.UCLEDBottom();
            this.ucledSP2 = new DormeVex.Controls.UCLEDBottom();
            this.ucledIO3 = new DormeVex.Controls.UCLEDBottom();
            this.ucledIO2 = new DormeVex.Controls.UCLEDBottom();
            this.ucledIO1 = new DormeVex.Controls.UCLEDBottom();
            this.ucledMINUS = new DormeVex.Controls.UCLEDBottom();
            this.ucledPLUS = new DormeVex.Controls.UCLEDBottom();
            this.ucledENABLE = new DormeVex.Controls.UCLEDBottom();
            this.ucledERROR = new DormeVex.Controls.UCLEDBottom();
            this.ucledCOMP = new DormeVex.Controls.UCLEDBottom();
            this.ucledBREAK = new DormeVex.Controls.UCLEDBottom();
            this.ucledSP1 = new DormeVex.Controls.UCLEDBottom();
            this.ucledRP0 = new DormeVex.Controls.UCLEDBottom();
            this.pValue.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbValue
            // 
            this.lbValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbValue.Location = new System.Drawing.Point(0, 0);
            this.lbValue.Name = "lbValue";
            this.lbValue.Size = new System.Drawing.Size(115, 42);
            this.lbValue.TabIndex = 11;
            this.lbValue.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lbUnit
            // 
            this.lbUnit.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbUnit.Location = new System.Drawing.Point(115, 0);
            this.lbUnit.Name = "lbUnit";
            this.lbUnit.Size = new System.Drawing.Size(70, 42);
            this.lbUnit.TabIndex = 12;
            this.lbUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pValue
            // 
            this.pValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pValue.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pValue.Controls.Add(this.lbValue);
            this.pValue.Controls.Add(this.lbUnit);
            this.pValue.Location = new System.Drawing.Point(103, 86);
            this.pValue.Name = "pValue";
            this.pValue.Size = new System.Drawing.Size(190, 44);
            this.pValue.TabIndex = 13;
            // 
            // cBDisplayValue
            // 
            this.cBDisplayValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cBDisplayValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBDisplayValue.Location = new System.Drawing.Point(12, 144);
            this.cBDisplayValue.MaxDropDownItems = 16;
            this.cBDisplayValue.Name = "cBDisplayValue";
            this.cBDisplayValue.Size = new System.Drawing.Size(281, 21);
            this.cBDisplayValue.TabIndex = 19;
            this.cBDisplayValue.SelectedIndexChanged += new System.EventHandler(this.cBDisplayValue_SelectedIndexChanged);
            // 
            // lbConnected
            // 
            this.lbConnected.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lbConnected.ImageIndex = 0;
            this.lbConnected.ImageList = this.iLConnected;
            this.lbConnected.Location = new System.Drawing.Point(65, 174);
            this.lbConnected.Name = "lbConnected";
            this.lbConnected.Size = new System.Drawing.Size(20, 16);
            this.lbConnected.TabIndex = 35;
            // 
            // iLConnected
            // 
            this.iLConnected.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iLConnected.ImageStream")));
            this.iLConnected.TransparentColor = System.Drawing.Color.Magenta;
            this.iLConnected.Images.SetKeyName(0, "");
            this.iLConnected.Images.SetKeyName(1, "");
            // 
            // lbConnectedText
            // 
            this.lbConnectedText.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.lbConnectedText.Location = new System.Drawing.Point(95, 174);
            this.lbConnectedText.Name = "lbConnectedText";
            this.lbConnectedText.Size = new System.Drawing.Size(80, 16);
            this.lbConnectedText.TabIndex = 36;
            this.lbConnectedText.Text = "Connected";
            this.lbConnectedText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cBError
            // 
            this.cBError.Location = new System.Drawing.Point(200, 172);
            this.cBError.Name = "cBError";
            this.cBError.Size = new System.Drawing.Size(70, 21);
            this.cBError.TabIndex = 37;
            this.cBError.Text = "Error";
            this.cBError.CheckedChanged += new System.EventHandler(this.cBError_CheckedChanged);
            // 
            // ucledSP4
            // 
            this.ucledSP4.Location = new System.Drawing.Point(250, 36);
            this.ucledSP4.Name = "ucledSP4";
            this.ucledSP4.SetImage = 0;
            this.ucledSP4.SetText = "SP4";
            this.ucledSP4.Size = new System.Drawing.Size(50, 32);
            this.ucledSP4.TabIndex = 33;
            // 
            // ucledSP3
            // 
            this.ucledSP3.Location = new System.Drawing.Point(200, 36);
            this.ucledSP3.Name = "ucledSP3";
            this.ucledSP3.SetImage = 0;
            this.ucledSP3.SetText = "SP3";
            this.ucledSP3.Size = new System.Drawing.Size(50, 32);
            this.ucledSP3.TabIndex = 32;
            // 
            // ucledSP2
            // 
            this.ucledSP2.Location = new System.Drawing.Point(150, 36);
            this.ucledSP2.Name = "ucledSP2";
            this.ucledSP2.SetImage = 0;
            this.ucledSP2.SetText = "SP2";
            this.ucledSP2.Size = new System.Drawing.Size(50, 32);
            this.ucledSP2.TabIndex = 31;
            // 
            // ucledIO3
            // 
            this.ucledIO3.Location = new System.Drawing.Point(250, 4);
            this.ucledIO3.Name = "ucledIO3";
            this.ucledIO3.SetImage = 0;
            this.ucledIO3.SetText = "IO3";
            this.ucledIO3.Size = new System.Drawing.Size(50, 32);
            this.ucledIO3.TabIndex = 30;
            // 
            // ucledIO2
            // 
            this.ucledIO2.Location = new System.Drawing.Point(200, 4);
            this.ucledIO2.Name = "ucledIO2";
            this.ucledIO2.SetImage = 0;
            this.ucledIO2.SetText = "IO2";
            this.ucledIO2.Size = new System.Drawing.Size(50, 32);
            this.ucledIO2.TabIndex = 29;
            // 
            // ucledIO1
            // 
            this.ucledIO1.Location = new System.Drawing.Point(150, 4);
            this.ucledIO1.Name = "ucledIO1";
            this.ucledIO1.SetImage = 0;
            this.ucledIO1.SetText = "IO1";
            this.ucledIO1.Size = new System.Drawing.Size(50, 32);
            this.ucledIO1.TabIndex = 28;
            // 
            // ucledMINUS
            // 
            this.ucledMINUS.Location = new System.Drawing.Point(50, 100);
            this.ucledMINUS.Name = "ucledMINUS";
            this.ucledMINUS.SetImage = 0;
            this.ucledMINUS.SetText = "-";
            this.ucledMINUS.Size = new System.Drawing.Size(50, 32);
            this.ucledMINUS.TabIndex = 27;
            // 
            // ucledPLUS
            // 
            this.ucledPLUS.Location = new System.Drawing.Point(50, 68);
            this.ucledPLUS.Name = "ucledPLUS";
            this.ucledPLUS.SetImage = 0;
            this.ucledPLUS.SetText = "+";
            this.ucledPLUS.Size = new System.Drawing.Size(50, 32);
            this.ucledPLUS.TabIndex = 26;
            // 
            // ucledENABLE
            // 
            this.ucledENABLE.Location = new System.Drawing.Point(0, 100);
            this.ucledENABLE.Name = "ucledENABLE";
            this.ucledENABLE.SetImage = 0;
            this.ucledENABLE.SetText = "Enable";
            this.ucledENABLE.Size = new System.Drawing.Size(50, 32);
            this.ucledENABLE.TabIndex = 25;
            // 
            // ucledERROR
            // 
            this.ucledERROR.Location = new System.Drawing.Point(0, 68);
            this.ucledERROR.Name = "ucledERROR";
            this.ucledERROR.SetImage = 0;
            this.ucledERROR.SetText = "Error";
            this.ucledERROR.Size = new System.Drawing.Size(50, 32);
            this.ucledERROR.TabIndex = 24;
            // 
            // ucledCOMP
            // 
            this.ucledCOMP.Location = new System.Drawing.Point(0, 36);
            this.ucledCOMP.Name = "ucledCOMP";
            this.ucledCOMP.SetImage = 0;
            this.ucledCOMP.SetText = "Comp.";
            this.ucledCOMP.Size = new System.Drawing.Size(50, 32);
            this.ucledCOMP.TabIndex = 23;
            // 
            // ucledBREAK
            // 
            this.ucledBREAK.Location = new System.Drawing.Point(0, 4);
            this.ucledBREAK.Name = "ucledBREAK";
            this.ucledBREAK.SetImage = 0;
            this.ucledBREAK.SetText = "Break";
            this.ucledBREAK.Size = new System.Drawing.Size(50, 32);
            this.ucledBREAK.TabIndex = 22;
            // 
            // ucledSP1
            // 
            this.ucledSP1.Location = new System.Drawing.Point(100, 36);
            this.ucledSP1.Name = "ucledSP1";
            this.ucledSP1.SetImage = 0;
            this.ucledSP1.SetText = "SP1_11";
            this.ucledSP1.Size = new System.Drawing.Size(50, 32);
            this.ucledSP1.TabIndex = 21;
            // 
            // ucledRP0
            // 
            this.ucledRP0.Location = new System.Drawing.Point(100, 4);
            this.ucledRP0.Name = "ucledRP0";
            this.ucledRP0.SetImage = 0;
            this.ucledRP0.SetText = "RP0";
            this.ucledRP0.Size = new System.Drawing.Size(50, 32);
            this.ucledRP0.TabIndex = 20;
            // 
            // FrmMonitor
            // 
            this.ClientSize = new System.Drawing.Size(302, 197);
            this.Controls.Add(this.cBError);
            this.Controls.Add(this.lbConnectedText);
            this.Controls.Add(this.lbConnected);
            this.Controls.Add(this.ucledSP4);
            this.Controls.Add(this.ucledSP3);
            this.Controls.Add(this.ucledSP2);
            this.Controls.Add(this.ucledIO3);
            this.Controls.Add(this.ucledIO2);
            this.Controls.Add(this.ucledIO1);
            this.Controls.Add(this.ucledMINUS);
            this.Controls.Add(this.ucledPLUS);
            this.Controls.Add(this.ucledENABLE);
            this.Controls.Add(this.ucledERROR);
            this.Controls.Add(this.ucledCOMP);
            this.Controls.Add(this.ucledBREAK);
            this.Controls.Add(this.ucledSP1);
            this.Controls.Add(this.ucledRP0);
            this.Controls.Add(this.cBDisplayValue);
            this.Controls.Add(this.pValue);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMonitor";
            this.ShowInTaskbar = false;
            this.Text = " Monitor";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmMonitor_Closing);
            this.Load += new System.EventHandler(this.FrmMonitor_Load);
            this.VisibleChanged += new System.EventHandler(this.FrmMonitor_VisibleChanged);
            this.pValue.ResumeLayout(false);
            this.ResumeLayout(false);

		}


		public void UpdateMonitor() {
			uint OldTimeOut = this.cData.HCSCOM.UiTimeOut;
			bool ret = false;
			try {
				this.cData.HCSCOM.UiTimeOut = 1000;
				ret = ReadData();
				if(ret) {
					this.ucledRP0.SetImage   = GetImageYellow((LEDInputState & 0x80) > 0);
					this.ucledIO1.SetImage   = GetImageYellow((LEDInputState & 0x1000) > 0);
					this.ucledIO2.SetImage   = GetImageYellow((LEDInputState & 0x2000) > 0);
					this.ucledIO3.SetImage   = GetImageYellow((LEDInputState & 0x4000) > 0);
					this.ucledSP1.SetImage   = GetImageYellow((LEDInputState & 0x04) > 0);
					this.ucledSP2.SetImage   = GetImageYellow((LEDInputState & 0x08) > 0);
					this.ucledSP3.SetImage   = GetImageYellow((LEDInputState & 0x10) > 0);
					this.ucledSP4.SetImage   = GetImageYellow((LEDInputState & 0x20) > 0);
					
					this.ucledPLUS.SetImage  = GetImageYellow((LEDInputState & 0x02) > 0);
					this.ucledMINUS.SetImage = GetImageYellow((LEDInputState & 0x01) > 0);
	
					this.ucledBREAK.SetImage = GetImageYellow((LEDOutputState & 0x01) > 0);
					this.ucledCOMP.SetImage  = GetImageYellow((LEDOutputState & 0x04) > 0);
			

					
					if(((LEDOutputState & 0x02) > 0 ) || cBError.Checked) {
						this.ucledENABLE.SetImage   = 0;
						this.ucledERROR.SetImage    = 3;
						this.lbValue.Text = TextErrorState.ToString();
						this.lbUnit.Text = "";
						if(!this.cData.dlgMonitorError.Visible) {
							this.cData.dlgMonitorError.OpenErrorDlg(TextErrorState);
						}
						this.cData.dlgMonitorError.Location = new System.Drawing.Point(this.Location.X + pValue.Location.X + pValue.Size.Width + 25 ,this.Location.Y);
					} else {
						this.ucledENABLE.SetImage   = GetImageYellow((this.LEDInputState & 0x40) > 0);
						this.ucledERROR.SetImage    = 0;
						if((this.cData.monitorUnits.Length > 0) && (this.lbUnit.Text != cData.monitorUnits[cBDisplayValue.SelectedIndex])) {
							SetUnitText();
						}
						if(this.cData.dlgMonitorError.Visible) {
							this.cData.dlgMonitorError.Hide();
						}
					}
					if(!this.Visible) {
						if(this.cData.dlgMonitorError.Visible) {
							this.cData.dlgMonitorError.Hide();
						}
						ret = false;
					}
				} // if(ret)
			}catch(Exception ex) {
				string st = "";
				for(int i = 0; i<this.DisplayValue.Length;i++) {
					st += Convert.ToByte(this.DisplayValue[i]).ToString();
				}
				MessageBox.Show(this.cData.zenmezoAppl, "Fatal error !\n" + string.Format("Readed string from device {0} {1}:  \"{2}\"  \"{3}\"",cData.Type,cData.Version,DisplayValue, st )
					+ "\n" + ex.ToString(), this.cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error );
				this.cData.dlgMonitorError.Hide();
				this.Hide();
				return;
			}finally{
				this.cData.HCSCOM.UiTimeOut = OldTimeOut;
			}
			if(cData.threadMonitor.Running) {
				cData.threadMonitor.Running = ret;
			}

		} // void UpdateMonitor()	

		private void UpdateVisibleLEDs() {
			string validLEDs = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].ValidLEDs;
			if(this.cData.Simulate) {
				validLEDs = "xxxxxxxxxxxxxxxx";
			}
			this.ucledRP0.Visible = validLEDs.Substring(0,1) != "-";
			this.ucledIO1.Visible = validLEDs.Substring(1,1) != "-";
			this.ucledIO2.Visible = validLEDs.Substring(2,1) != "-";
			this.ucledIO3.Visible = validLEDs.Substring(3,1) != "-";
			this.ucledSP1.Visible = validLEDs.Substring(4,1) != "-";
			this.ucledSP2.Visible = validLEDs.Substring(5,1) != "-";
			this.ucledSP3.Visible = validLEDs.Substring(6,1) != "-";
			this.ucledSP4.Visible = validLEDs.Substring(7,1) != "-";
			this.ucledPLUS.Visible = validLEDs.Substring(8,1) != "-";
			this.ucledMINUS.Visible = validLEDs.Substring(9,1) != "-";
			this.ucledBREAK.Visible = validLEDs.Substring(10,1) != "-";
			this.ucledCOMP.Visible = validLEDs.Substring(11,1) != "-";
			this.ucledERROR.Visible = validLEDs.Substring(12,1) != "-";
			this.ucledENABLE.Visible = validLEDs.Substring(13,1) != "-";
		}

		private int GetImageYellow(bool yellow) {
			if(yellow)
				return 2;
			else
				return 0;
		}


		public static void ShowDialog(CData _cData) {
			FrmMonitor fmoni = new FrmMonitor(_cData);
			fmoni.CenterToParent();					
			fmoni.cData.threadMonitor.StartSequence();	
			fmoni.ShowDialog();
		}


		private void FrmMonitor_VisibleChanged(object sender, System.EventArgs e) {
			if(this.Visible) {
				this.cBDisplayValue.Items.Clear();
				SetComboWidth();
				this.cBDisplayValue.Items.AddRange(cData.MonitorItems());
				if(this.cBDisplayValue.Items.Count > 0) {
					this.cBDisplayValue.SelectedIndex = 0;
				}
				UpdateVisibleLEDs();
				SetLEDText();
				this.cData.threadMonitor.StartSequence();
			} else {
				this.cData.dlgMonitorError.Hide();
				this.cData.threadMonitor.StopSequence();
			}
		}

		private void SetComboWidth() {
			string[] items = this.cData.MonitorItems();
			Label lb = new Label();
			lb.AutoSize = true;
			int largestIndex = this.startComboWidth;
			if(items != null) {
			 	foreach(string item in items) {
					lb.Text = item;
					if(lb.PreferredWidth > largestIndex) {
						largestIndex = lb.PreferredWidth;
					}
				}		
			}
			int difference = largestIndex - this.startComboWidth;
			if(difference > 0) {
				this.Width = this.startDialogWidth + difference + 5;
				this.cBDisplayValue.Width = largestIndex + 5;
			} else {
				this.Width = this.startDialogWidth;
				this.cBDisplayValue.Width = this.startComboWidth;
			}
		}

		public void CloseMonitor() {
			this.FrmMonitor_Closing(null, null);
		}

		private void FrmMonitor_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			if(e != null) {
				e.Cancel = true;
			}
			this.cData.dlgMonitorError.Hide();
			this.Hide();
			cData.zenmezoAppl.cBFilter.Enabled = true;
			cData.zenmezoAppl.cBVersion.Enabled = true;
			this.cData.OsziEnable = true;
		}

		private void FrmMonitor_Load(object sender, System.EventArgs e) {
			this.cBDisplayValue.Items.Clear();
			this.cBDisplayValue.Items.AddRange(cData.MonitorItems());
			if(this.cBDisplayValue.Items.Count > 0) {
				this.cBDisplayValue.SelectedIndex = 0;
			} else {
				cBDisplayValue.Hide();
				lbValue.Text = "";
				lbUnit.Text = "";
			}	
		}

		private bool ReadData() {
			string sDisplay = "";
			string sInput = "";
			string sOutput = "";
			bool ret = false;
		
			if(this.cData.OnlineRequest)
				return true;

			this.lbConnected.ImageIndex = 1;
			Application.DoEvents();
			if(cData.DeviceType == DeviceTypeEnum.DAC5)
				Thread.Sleep(100);
			this.Time++;

			this.DisplayValue = "NC";
			if(!cData.Simulate) {
				ret = cData.Comm.ReadDisplayParameter(AktComID.ToString(), ref DisplayValue);
				if(!ret) {
					cData.HCSCOM.Close();
					cData.HCSCOM.bOpen();
					ret = cData.Comm.ReadDisplayParameter(AktComID.ToString(), ref DisplayValue);
					if(!ret) {
						cData.HCSCOM.Close();
						cData.HCSCOM.bOpen();
						ret = cData.Comm.ReadDisplayParameter(AktComID.ToString(), ref DisplayValue);
					}
				}
			} else {
				ret = true;
				Thread.Sleep(200);
			}

			if(ret || this.cData.Simulate) {					
					double iSaledValue = cData.Comm.GetScalingBase(AktSkalId1, AktSkalId2, AktComID, ComManager.ScalingTarget.Monitor);
					double value = 0;
					if(this.AktFormat == "12") {
						value = 1.5;
					}
					if(cData.Simulate) {
						DisplayValue = "0";
					}
					int ivalue = ivalueStored;
					try {
						if(cData.DeviceType == DeviceTypeEnum.EPC) {
							switch (AktFormat) {
								case "10": 
								case "12":
								case "13":	
								case "14":	
								case "17":
								case "18":	
								case "19":	
								case "20":	
								case "21":
								case "22":
									ivalue = Convert.ToInt32(DisplayValue);
									iSaledValue = 16.383;
									break;
								default:
									ivalue = Convert.ToInt16("0x" + DisplayValue, 16);
									break;
							}
						} else {
							if( (AktFormat == "18") ||  (AktFormat == "19")) {
								ivalue = Convert.ToInt16(DisplayValue);
								iSaledValue = 16.383;
							} else {
								if(Convert.ToInt32(AktFormat) < 40 ) {
									ivalue = Convert.ToInt16("0x" + DisplayValue, 16);
								} else {
									ivalue = Convert.ToInt16(DisplayValue);
								}
							}
						} 									
						this.ivalueStored = ivalue;
					}catch(Exception){
						ivalue = ivalueStored;
						cData.HCSCOM.Close();
						cData.HCSCOM.bOpen();
					}
					if(Convert.ToInt32(AktFormat) < 40 ) {
						value = (double)(((double)ivalue/16383)*iSaledValue);					
					}
					if(this.ucledERROR.SetImage != 3) {
						if(this.cBDisplayValue.Items.Count > 0) {							
							if(AktFormat == "10") {
								value *= 1000;
								this.lbValue.Text = string.Format("{0:F0}",value);
							} 
							if(AktFormat == "11") {
								value *= 100;
								this.lbValue.Text = string.Format("{0:F1}",value);
							} 
							if(AktFormat == "12" || AktFormat == "20") {
								value *= 10;
								this.lbValue.Text = string.Format("{0:F2}",value);
							} 
							if((AktFormat == "13")  || (AktFormat == "18") || (AktFormat == "19")) {
								this.lbValue.Text = string.Format("{0:F3}",value);
							}
							if(AktFormat == "14") {
								this.lbValue.Text = string.Format("{0:F4}",value);
							}
							if(AktFormat == "17" || AktFormat == "21") {
								this.lbValue.Text = string.Format("{0}",ivalue);
							}
							if(AktFormat == "40" || AktFormat == "0") {
								this.lbValue.Text = string.Format("{0}",Convert.ToDouble(DisplayValue));
							}
							if(AktFormat == "41" || AktFormat == "1") {
								this.lbValue.Text = string.Format("{0:F1}",(Convert.ToDouble(DisplayValue)/10));
							}
							if(AktFormat == "42" || AktFormat == "2") {
								this.lbValue.Text = string.Format("{0:F2}",(Convert.ToDouble(DisplayValue)/100));
							}
							if(AktFormat == "43" || AktFormat == "3") {
								this.lbValue.Text = string.Format("{0:F3}",(Convert.ToDouble(DisplayValue)/1000));
							}								
							if(AktFormat == "44" || AktFormat == "4") {
								this.lbValue.Text = string.Format("{0:F4}",(Convert.ToDouble(DisplayValue)/10000));
							}
						}						
					}
					if(!this.cData.Simulate) {
						ret = cData.Comm.ReadStatus("9998", ref sInput, ref sOutput, ref sDisplay);
						if(!ret) {
							this.cData.HCSCOM.Close();
							this.cData.HCSCOM.bOpen();
							ret = cData.Comm.ReadStatus("9998", ref sInput, ref sOutput, ref sDisplay);
							if(!ret) {
								this.cData.HCSCOM.Close();
								this.cData.HCSCOM.bOpen();
								ret = cData.Comm.ReadStatus("9998", ref sInput, ref sOutput, ref sDisplay);
							}
						}
						if(ret) {				
							try {
								this.LEDInputState = Convert.ToInt16("0x" + sInput, 16);
								this.LEDOutputState = Convert.ToInt16("0x" + sOutput, 16);
								this.TextErrorState = Convert.ToInt16("0x" + sDisplay, 16);
								this.LEDInputStateStored  = this.LEDInputState;
								this.LEDOutputStateStored = this.LEDOutputState;
								this.TextErrorStateStored = this.TextErrorState;
							} catch(Exception){
								this.LEDInputState = LEDInputStateStored;
								this.LEDOutputState = LEDOutputStateStored;
								this.TextErrorState = TextErrorStateStored;
								cData.HCSCOM.Close();
								cData.HCSCOM.bOpen();
							}
						} 
						else 
						{
							//SwitchMonitorOFF
							ShowError();
						}
					}
			} 
			else 
			{
				//SwitchMonitorOFF
				ShowError();
			}
			this.lbConnected.ImageIndex = 0;
			Application.DoEvents();
			return ret;
		}

		private void ShowError()
		{
			//SwitchMonitorOFF
			if(cData.threadMonitor.Running) {
				MessageBox.Show(this.cData.zenmezoAppl, this.cData.translationZENMEZO.TranslateText("CommunicationError"), 
					this.cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error );  	
			}
			this.FrmMonitor_Closing(null, null);
			this.Hide();		
		}
		private void cBDisplayValue_SelectedIndexChanged(object sender, System.EventArgs e) {
			this.AktComID = System.Convert.ToInt32(this.cData.monitorComIds[this.cBDisplayValue.SelectedIndex]);
			this.AktSkalId1 = new SkalIds();
			this.AktSkalId2 = new SkalIds();
			if(this.cData.monitorSkalId1[this.cBDisplayValue.SelectedIndex].value) {
				this.AktSkalId1 = this.cData.monitorSkalId1[this.cBDisplayValue.SelectedIndex];
			}
			if(this.cData.monitorSkalId2[this.cBDisplayValue.SelectedIndex].value) {
				this.AktSkalId2 = this.cData.monitorSkalId2[this.cBDisplayValue.SelectedIndex];
			}
			SetUnitText();
			AktFormat = this.cData.monitorFormats[cBDisplayValue.SelectedIndex];
			SetValueText();
		}

		private void SetUnitText() {
			Label lbUnitSize = new Label();
			lbUnitSize.AutoSize = true;
			lbUnitSize.Text = this.cData.monitorUnits[this.cBDisplayValue.SelectedIndex];
			float fSize = 24;
			lbUnitSize.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);	
			lbUnitSize.AutoSize = true;
			while(lbUnitSize.PreferredWidth > this.lbUnit.Width) {
				fSize -= 2;
				lbUnitSize.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);	
			}
			this.lbUnit.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);			
			this.lbUnit.Text = this.cData.monitorUnits[this.cBDisplayValue.SelectedIndex];
		}

		private void SetValueText() {
			string st;
			switch (AktFormat) {
				case "12":
					st = "0,00";
					break;
				case "13":
					st = "0,000";
					break;
				case "14":
					st = "0,0000";
					break;
				default:
					return;
			} 
			Label lbValueSize = new Label();
			lbValueSize.AutoSize = true;
			lbValueSize.Text = st;
			float fSize = 24;
			lbValueSize.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);	
			lbValueSize.AutoSize = true;
			while(lbValueSize.PreferredWidth > this.lbValue.Width) {
				fSize -= 2;
				lbValueSize.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);	
			}		
			this.lbValue.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);
			if(this.lbUnit.Font.Size > this.lbValue.Font.Size)
				this.lbUnit.Font = new System.Drawing.Font("Microsoft Sans Serif", fSize);			
		}

		public void Translate() {
			this.Text = this.cData.translationZENMEZO.TranslateText("Monitor");
			int selIndex = cBDisplayValue.SelectedIndex;
			int itemcount = this.cBDisplayValue.Items.Count;
			this.cBDisplayValue.Items.Clear();
			string[] monItems = cData.MonitorItems();
			if((monItems != null) && (itemcount != monItems.Length)) {
				selIndex = 0;
			}
			if(monItems != null) {
				this.cBDisplayValue.Items.AddRange(monItems);		
			}
			this.lbConnectedText.Text = this.cData.translationZENMEZO.TranslateText("Connected");
			cBDisplayValue.SelectedIndex = selIndex;
			SetLEDText();
			SetComboWidth();
		}

		private void SetLEDText() {
			string[] text = new string[12];
			Label lbMeasure = new Label();
			int maxLength = 0;
			float fsize = 7.8f;
			lbMeasure.AutoSize = true;
			this.ucledBREAK.SetText = text[0] = cData.GetDescription("LEDBreak",true);							
			this.ucledCOMP.SetText = text[1] = cData.GetDescription("LEDComparator",true);									
			this.ucledERROR.SetText = text[2] = cData.GetDescription("LEDError",true);									
			this.ucledENABLE.SetText = text[3] = cData.GetDescription("LEDEnable",true);								
			this.ucledRP0.SetText = text[4] = cData.GetDescription("LEDRP0",true);										
			this.ucledIO1.SetText = text[5] = cData.GetDescription("LEDIO1",true);										
			this.ucledIO2.SetText = text[6] = cData.GetDescription("LEDIO2",true);										
			this.ucledIO3.SetText = text[7] = cData.GetDescription("LEDIO3",true);										
			this.ucledSP1.SetText = text[8] = cData.GetDescription("LEDSP1",true);										
			this.ucledSP2.SetText = text[9] = cData.GetDescription("LEDSP2",true);										
			this.ucledSP3.SetText = text[10] = cData.GetDescription("LEDSP3",true);										
			this.ucledSP4.SetText = text[11] = cData.GetDescription("LEDSP4",true);	
			if(cData.applConfig.decmonitorMode) {
				this.ucledPLUS.SetText = cData.GetDescription("LEDPLUS",true);	
				this.ucledMINUS.SetText = cData.GetDescription("LEDMINUS",true);	
			} else {		
				do {
					maxLength = 0;
					for(int i = 0; i < text.Length; i++) {
						lbMeasure.Text = text[i];	
						if(lbMeasure.Text[0] != '?') {		
							if(lbMeasure.PreferredWidth > maxLength) {
								maxLength = lbMeasure.PreferredWidth;	
							}
						}
					}
					if(maxLength > 50) {
						fsize -= 0.5f;
						lbMeasure.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
					}
				} while((maxLength > 50) && (fsize > 5));
		
				this.ucledBREAK.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledCOMP.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledERROR.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledENABLE.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledRP0.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledIO1.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledIO2.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledIO3.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledSP1.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledSP2.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledSP3.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
				this.ucledSP4.Font = new System.Drawing.Font("Microsoft Sans Serif", fsize, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			}
		}

		private void cBError_CheckedChanged(object sender, EventArgs e) {
		}


	}
}
