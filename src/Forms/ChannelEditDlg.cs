/*
 * Edits one plot channel's settings (name, color, source parameter, offset/input/output scaling,
 * y-axis and visibility) and writes them back when the user confirms. The constructor stores the
 * channel and its index, fills the controls with FillDialog, and only then attaches the change and
 * leave handlers. On OK the values are checked, copied into the channel item, the axis may be
 * stretched to the new output, and the plotter's points for that channel are recomputed from their
 * stored device values. Both buttons set DialogResult and hide the form, so the caller reads the
 * result afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DormeVex.Data;

namespace DormeVex.Forms {
	public class ChannelEditDlg : Form {
		private Button btnOK;
		private CData cData;
		private Label lbNameText;
		private Label lbColorText;
		private Label lbParameterText;
		private GroupBox gBChannelData;
		private ComboBox cBParameter;
		private ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private TextBox tbName;
		private Button btnColor;
		private Label lbAusgang;
		private Label lbEingang;
		private Label lbOffset;
		private ComboBox cbAchse;
		private CheckBox cbVisible;
		private Label lbVisible;
		private Label lbAchse;
		private TextBox tbOffset;
		private TextBox tbEingang;
		private TextBox tbAusgang;
		private ColorDialog colorDialog;
		private Label lbUnitEingang;
		private Label lbUnitOffset;
		private Label lbUnitAusgang;
		private Label lbEqualTo;
		private TextBox tBFormula;
		private Button btnCancel;
		private ChannelItem channelItem;
		private int index;
		private bool _clickVisibleEnabled;
		
		/// <summary>
		/// Handlers are attached after FillDialog, so setting cBParameter.SelectedIndex and
		/// cbAchse.SelectedItem during the first fill raises none of them.
		/// </summary>
		public ChannelEditDlg(CData _cData, ref ChannelItem _channelItem, int channelIndex, bool clickVisibleEnabled) {
			InitializeComponent();
			cData = _cData;
			channelItem = _channelItem;
			index = channelIndex;
			_clickVisibleEnabled = clickVisibleEnabled;

			FillDialog();

			this.cBParameter.SelectedIndexChanged += new System.EventHandler(this.cBParameter_SelectedIndexChanged);
			tbOffset.Leave += new System.EventHandler(this.OnLeave);
			tbEingang.Leave += new System.EventHandler(this.OnLeave);
			tbAusgang.Leave += new System.EventHandler(this.OnLeave);
			cbAchse.SelectedIndexChanged += new EventHandler(cbAchse_SelectedIndexChanged);
		}

		/// <summary>
		/// Runs at construction and again each time another parameter is chosen; both combo lists
		/// are built only while empty, so later calls just reload values.
		/// </summary>
		private void FillDialog() {
			tbName.Text = channelItem.name;
			btnColor.BackColor = channelItem.color;
			if(cBParameter.Items.Count == 0) {                         // create list only first time !
				cBParameter.Items.AddRange (cData.MonitorItems());
				for (int i = 0; i < cData.dC.count; i++) {
					// The index is the list's current count, so channel names follow on from the
					// monitor items: with 3 monitor items and dC.count 2, the names of
					// ChannelItems[3] and ChannelItems[4] are added.
					cBParameter.Items.Add(cData.ChannelItems[cBParameter.Items.Count].name);
				}
				cBParameter.SelectedIndex = channelItem.parameter;
			}

			// Digital channels keep their scaling boxes disabled and the axis combo hidden; their
			// texts are not reloaded here.
			if(channelItem.channelStyle == ChannelStyle.Analog) {
				tbOffset.Text = FormatText(channelItem.Offset, false);
				tbEingang.Text = FormatText(channelItem.input, false);
				tbAusgang.Text = FormatText(channelItem.output, true);
				tbOffset.Enabled = true;
				tbEingang.Enabled = true;
				tbAusgang.Enabled = true;
				cbAchse.Visible = true;
			} else {
				tbOffset.Enabled = false;
				tbEingang.Enabled = false;
				tbAusgang.Enabled = false;
				cbAchse.Visible = false;
			}
			
			if(cbAchse.Items.Count == 0) {
				cbAchse.Items.AddRange (cData.yAxisStrings());
			}
			cbAchse.SelectedItem = cData.yAxisString(channelItem.yAxis);
			// The output unit comes from the axis that ended up selected in cbAchse.
			lbUnitAusgang.Text = cData.axisItems[cbAchse.SelectedIndex].unit;

			cbVisible.Checked = channelItem.visible;

			// The key "FormulaText" is replaced by its translation in Translate, where '#' marks
			// line breaks.
			this.tBFormula.Text = "FormulaText";

			Translate();
			cbVisible.Enabled = _clickVisibleEnabled;
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (ChannelEditDlg));
			this.btnOK = new System.Windows.Forms.Button ();
			this.lbNameText = new System.Windows.Forms.Label ();
			this.gBChannelData = new System.Windows.Forms.GroupBox ();
			this.tBFormula = new System.Windows.Forms.TextBox ();
			this.lbEqualTo = new System.Windows.Forms.Label ();
			this.lbParameterText = new System.Windows.Forms.Label ();
			this.lbUnitAusgang = new System.Windows.Forms.Label ();
			this.tbName = new System.Windows.Forms.TextBox ();
			this.lbUnitEingang = new System.Windows.Forms.Label ();
			this.lbUnitOffset = new System.Windows.Forms.Label ();
			this.tbOffset = new System.Windows.Forms.TextBox ();
			this.tbEingang = new System.Windows.Forms.TextBox ();
			this.tbAusgang = new System.Windows.Forms.TextBox ();
			this.cbAchse = new System.Windows.Forms.ComboBox ();
			this.cbVisible = new System.Windows.Forms.CheckBox ();
			this.lbVisible = new System.Windows.Forms.Label ();
			this.lbAchse = new System.Windows.Forms.Label ();
			this.lbAusgang = new System.Windows.Forms.Label ();
			this.lbEingang = new System.Windows.Forms.Label ();
			this.lbOffset = new System.Windows.Forms.Label ();
			this.btnColor = new System.Windows.Forms.Button ();
			this.cBParameter = new System.Windows.Forms.ComboBox ();
			this.lbColorText = new System.Windows.Forms.Label ();
			this.imageList1 = new System.Windows.Forms.ImageList (this.components);
			this.colorDialog = new System.Windows.Forms.ColorDialog ();
			this.btnCancel = new System.Windows.Forms.Button ();
			this.gBChannelData.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point (247, 251);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size (75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler (this.btnOk_Click);
			// 
			// lbNameText
			// 
			this.lbNameText.Location = new System.Drawing.Point (10, 45);
			this.lbNameText.Name = "lbNameText";
			this.lbNameText.Size = new System.Drawing.Size (105, 20);
			this.lbNameText.TabIndex = 5;
			this.lbNameText.Text = "Kanalbezeichnung";
			this.lbNameText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gBChannelData
			// 
			this.gBChannelData.Controls.Add (this.tBFormula);
			this.gBChannelData.Controls.Add (this.lbEqualTo);
			this.gBChannelData.Controls.Add (this.lbParameterText);
			this.gBChannelData.Controls.Add (this.lbUnitAusgang);
			this.gBChannelData.Controls.Add (this.tbName);
			this.gBChannelData.Controls.Add (this.lbNameText);
			this.gBChannelData.Controls.Add (this.lbUnitEingang);
			this.gBChannelData.Controls.Add (this.lbUnitOffset);
			this.gBChannelData.Controls.Add (this.tbOffset);
			this.gBChannelData.Controls.Add (this.tbEingang);
			this.gBChannelData.Controls.Add (this.tbAusgang);
			this.gBChannelData.Controls.Add (this.cbAchse);
			this.gBChannelData.Controls.Add (this.cbVisible);
			this.gBChannelData.Controls.Add (this.lbVisible);
			this.gBChannelData.Controls.Add (this.lbAchse);
			this.gBChannelData.Controls.Add (this.lbAusgang);
			this.gBChannelData.Controls.Add (this.lbEingang);
			this.gBChannelData.Controls.Add (this.lbOffset);
			this.gBChannelData.Controls.Add (this.btnColor);
			this.gBChannelData.Controls.Add (this.cBParameter);
			this.gBChannelData.Controls.Add (this.lbColorText);
			this.gBChannelData.Location = new System.Drawing.Point (5, 5);
			this.gBChannelData.Name = "gBChannelData";
			this.gBChannelData.Size = new System.Drawing.Size (400, 240);
			this.gBChannelData.TabIndex = 6;
			this.gBChannelData.TabStop = false;
			this.gBChannelData.Text = "ChannelData";
			// 
			// tBFormula
			// 
			this.tBFormula.BackColor = System.Drawing.SystemColors.Control;
			this.tBFormula.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tBFormula.Location = new System.Drawing.Point (241, 75);
			this.tBFormula.Multiline = true;
			this.tBFormula.Name = "tBFormula";
			this.tBFormula.Size = new System.Drawing.Size (150, 143);
			this.tBFormula.TabIndex = 153;
			this.tBFormula.Text = "Formel:\r\n\r\nOPV = OR/IR * (IPV + IO)\r\n\r\nOPV = Output value\r\nIPV = Input Parameter value\r\nIO  = Input-Offset\r\nIR  = Input-Range\r\nOR  = Output-Range";
			// 
			// lbEqualTo
			// 
			this.lbEqualTo.Location = new System.Drawing.Point (30, 140);
			this.lbEqualTo.Name = "lbEqualTo";
			this.lbEqualTo.Size = new System.Drawing.Size (100, 20);
			this.lbEqualTo.TabIndex = 152;
			this.lbEqualTo.Text = "EqualTo";
			this.lbEqualTo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbParameterText
			// 
			this.lbParameterText.Location = new System.Drawing.Point (10, 20);
			this.lbParameterText.Name = "lbParameterText";
			this.lbParameterText.Size = new System.Drawing.Size (100, 20);
			this.lbParameterText.TabIndex = 7;
			this.lbParameterText.Text = "Parametername";
			this.lbParameterText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbUnitAusgang
			// 
			this.lbUnitAusgang.Location = new System.Drawing.Point (185, 160);
			this.lbUnitAusgang.Name = "lbUnitAusgang";
			this.lbUnitAusgang.Size = new System.Drawing.Size (35, 20);
			this.lbUnitAusgang.TabIndex = 151;
			this.lbUnitAusgang.Text = "unit";
			this.lbUnitAusgang.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point (120, 45);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size (250, 20);
			this.tbName.TabIndex = 10;
			// 
			// lbUnitEingang
			// 
			this.lbUnitEingang.Location = new System.Drawing.Point (185, 120);
			this.lbUnitEingang.Name = "lbUnitEingang";
			this.lbUnitEingang.Size = new System.Drawing.Size (35, 20);
			this.lbUnitEingang.TabIndex = 150;
			this.lbUnitEingang.Text = "unit";
			this.lbUnitEingang.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbUnitOffset
			// 
			this.lbUnitOffset.Location = new System.Drawing.Point (185, 95);
			this.lbUnitOffset.Name = "lbUnitOffset";
			this.lbUnitOffset.Size = new System.Drawing.Size (35, 20);
			this.lbUnitOffset.TabIndex = 149;
			this.lbUnitOffset.Text = "unit";
			this.lbUnitOffset.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tbOffset
			// 
			this.tbOffset.Location = new System.Drawing.Point (120, 95);
			this.tbOffset.Name = "tbOffset";
			this.tbOffset.Size = new System.Drawing.Size (60, 20);
			this.tbOffset.TabIndex = 148;
			// 
			// tbEingang
			// 
			this.tbEingang.Location = new System.Drawing.Point (120, 120);
			this.tbEingang.Name = "tbEingang";
			this.tbEingang.Size = new System.Drawing.Size (60, 20);
			this.tbEingang.TabIndex = 147;
			// 
			// tbAusgang
			// 
			this.tbAusgang.Location = new System.Drawing.Point (120, 160);
			this.tbAusgang.Name = "tbAusgang";
			this.tbAusgang.Size = new System.Drawing.Size (60, 20);
			this.tbAusgang.TabIndex = 146;
			// 
			// cbAchse
			// 
			this.cbAchse.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAchse.Location = new System.Drawing.Point (120, 185);
			this.cbAchse.Name = "cbAchse";
			this.cbAchse.Size = new System.Drawing.Size (60, 21);
			this.cbAchse.TabIndex = 145;
			// 
			// cbVisible
			// 
			this.cbVisible.AutoSize = true;
			this.cbVisible.Location = new System.Drawing.Point (120, 214);
			this.cbVisible.Name = "cbVisible";
			this.cbVisible.Size = new System.Drawing.Size (15, 14);
			this.cbVisible.TabIndex = 144;
			this.cbVisible.UseVisualStyleBackColor = true;
			// 
			// lbVisible
			// 
			this.lbVisible.Location = new System.Drawing.Point (10, 210);
			this.lbVisible.Name = "lbVisible";
			this.lbVisible.Size = new System.Drawing.Size (100, 20);
			this.lbVisible.TabIndex = 143;
			this.lbVisible.Text = "Visible";
			this.lbVisible.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbAchse
			// 
			this.lbAchse.Location = new System.Drawing.Point (10, 185);
			this.lbAchse.Name = "lbAchse";
			this.lbAchse.Size = new System.Drawing.Size (100, 20);
			this.lbAchse.TabIndex = 142;
			this.lbAchse.Text = "Achse";
			this.lbAchse.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbAusgang
			// 
			this.lbAusgang.Location = new System.Drawing.Point (10, 160);
			this.lbAusgang.Name = "lbAusgang";
			this.lbAusgang.Size = new System.Drawing.Size (100, 20);
			this.lbAusgang.TabIndex = 140;
			this.lbAusgang.Text = "Ausgang";
			this.lbAusgang.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbEingang
			// 
			this.lbEingang.Location = new System.Drawing.Point (10, 120);
			this.lbEingang.Name = "lbEingang";
			this.lbEingang.Size = new System.Drawing.Size (100, 20);
			this.lbEingang.TabIndex = 139;
			this.lbEingang.Text = "Eingang";
			this.lbEingang.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbOffset
			// 
			this.lbOffset.Location = new System.Drawing.Point (10, 95);
			this.lbOffset.Name = "lbOffset";
			this.lbOffset.Size = new System.Drawing.Size (100, 20);
			this.lbOffset.TabIndex = 138;
			this.lbOffset.Text = "Offset";
			this.lbOffset.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnColor
			// 
			this.btnColor.BackColor = System.Drawing.Color.ForestGreen;
			this.btnColor.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnColor.Location = new System.Drawing.Point (120, 70);
			this.btnColor.Name = "btnColor";
			this.btnColor.Size = new System.Drawing.Size (50, 20);
			this.btnColor.TabIndex = 137;
			this.btnColor.UseVisualStyleBackColor = false;
			this.btnColor.Click += new System.EventHandler (this.btnColor_Click);
			// 
			// cBParameter
			// 
			this.cBParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cBParameter.Location = new System.Drawing.Point (120, 20);
			this.cBParameter.Name = "cBParameter";
			this.cBParameter.Size = new System.Drawing.Size (250, 21);
			this.cBParameter.TabIndex = 8;
			// 
			// lbColorText
			// 
			this.lbColorText.Location = new System.Drawing.Point (10, 70);
			this.lbColorText.Name = "lbColorText";
			this.lbColorText.Size = new System.Drawing.Size (100, 20);
			this.lbColorText.TabIndex = 6;
			this.lbColorText.Text = "Color";
			this.lbColorText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName (0, "");
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point (330, 251);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size (75, 23);
			this.btnCancel.TabIndex = 7;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler (this.btnCancel_Click);
			// 
			// ChannelEditDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size (5, 13);
			this.ClientSize = new System.Drawing.Size (412, 280);
			this.ControlBox = false;
			this.Controls.Add (this.btnCancel);
			this.Controls.Add (this.btnOK);
			this.Controls.Add (this.gBChannelData);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject ("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChannelEditDlg";
			this.ShowInTaskbar = false;
			this.Text = "EditChannel";
			this.gBChannelData.ResumeLayout (false);
			this.gBChannelData.PerformLayout ();
			this.ResumeLayout (false);
		}
		#endregion

		/// <summary>
		/// Digital channels get fixed values 0/10/10 so the zero checks pass. Input or output
		/// within 0.0001 of zero is rejected with a message and the dialog stays open; for example,
		/// 0.00005 is refused.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e) {
			if(channelItem.channelStyle == ChannelStyle.Digital) {
				tbOffset.Text = "0";
				tbEingang.Text = "10";
				tbAusgang.Text = "10";
			}
			if(Math.Abs(Convert.ToDouble(tbEingang.Text) - 0) < 0.0001) {
				MessageBox.Show(this, "    " + cData.translationZENMEZO.TranslateText(lbEingang.Text) + "  =  0", cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else if(Math.Abs(Convert.ToDouble(tbAusgang.Text) - 0) < 0.0001) {
				MessageBox.Show(this, "    " + cData.translationZENMEZO.TranslateText(lbAusgang.Text) + "  =  0", cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else {
				try {
					SetChannelItems();
				} catch (Exception ex) {
					MessageBox.Show(this, ex.Message, cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				// Runs after the new scaling is stored, so the points are converted with the
				// updated values.
				RecalculateDisplayValues();
				cData.dlgPlotterForm.plotterSettings.PlotterSettings_CheckedChanged(null, null);
				DialogResult = DialogResult.OK;
				this.Hide();
			}
		}

		/// <summary>
		/// Each point keeps its raw DeviceValue, and only Y is recomputed through
		/// DeviceToDisplayValue, so rescaling can be repeated without drift.
		/// </summary>
		private void RecalculateDisplayValues() {
			DormeVex.Forms.Graph.Plotter plotter = cData.dlgPlotterForm.plotter;
			for(int i = 0; i < plotter.Channels[index].Points.Count; i++) {
				float yDeviceValue = ((DormeVex.Forms.Graph.HcsPoints)plotter.Channels[index].Points[i]).DeviceValue;
				((DormeVex.Forms.Graph.HcsPoints)plotter.Channels[index].Points[i]).Y =
					plotter.Channels[index].DeviceToDisplayValue(yDeviceValue);
			}
		}

		/// <summary>
		/// The three numbers are parsed before the inner try, so a format error reaches the catch
		/// in btnOk_Click and the channel item is left unchanged.
		/// </summary>
		private void SetChannelItems() {
			double offset = Convert.ToDouble(tbOffset.Text);
			double input = Convert.ToDouble(tbEingang.Text);
			double output = Convert.ToDouble(tbAusgang.Text);
			try {
                double oldOutput = channelItem.output;
                int oldAxis = channelItem.yAxis;
				channelItem.name = tbName.Text;
				channelItem.color = btnColor.BackColor;
				channelItem.parameter = cBParameter.SelectedIndex;
				channelItem.Offset = offset;
    			channelItem.input = input;
				channelItem.output = output;
				channelItem.yAxis = cbAchse.SelectedIndex;
				channelItem.visible = cbVisible.Checked;
                AdjustAxisToOutput(oldOutput, oldAxis);
				cData.dlgPlotterForm.plotterSettings.FillChannelList(false);
			} catch (Exception) {
			}
		}

        /// <summary>
        /// Sets the axis maximum to the channel's output, but only for an analog channel with
        /// positive output whose axis index is valid and that no other analog channel shares. An
        /// axis that is symmetric about zero gets its minimum mirrored too; the BeforeZoom copies
        /// are updated so that un-zooming shows the new range.
        /// </summary>
        private void AdjustAxisToOutput(double oldOutput, int oldAxis) {
            if (cData.axisItems == null ||
                channelItem.yAxis < 0 ||
                channelItem.yAxis >= cData.axisItems.Length ||
                channelItem.channelStyle != ChannelStyle.Analog ||
                channelItem.output <= 0) {
                return;
            }

            // Every other channel is checked against the edited one's axis; the edited channel
            // itself is skipped by index.
            for (int i = 0; i < cData.ChannelItems.Length; i++) {
                if (i != index &&
                    cData.ChannelItems[i].yAxis == channelItem.yAxis &&
                    cData.ChannelItems[i].channelStyle == ChannelStyle.Analog) {
                    return; // Another channel uses this axis.
                }
            }

            Data.YAxisItem axis = cData.axisItems[channelItem.yAxis];
            if (axis.max == channelItem.output) {
                return;
            }

            // Example: max 10 gives epsilon max(1e-6, 0.001) = 0.001; with min -10 the sum is 0,
            // so for an output of 5 the axis becomes -5..5. An axis with min 0 keeps its minimum.
            double epsilon = Math.Max(1e-6, Math.Abs(axis.max) * 1e-4);
            if (axis.min < 0 && Math.Abs(axis.min + axis.max) <= epsilon) {
                axis.min = -channelItem.output;
                axis.minBeforeZoom = axis.min;
            }

            axis.max = channelItem.output;
            axis.maxBeforeZoom = axis.max;
        }

		private void Translate() {
			// The title is the translated caption followed by the channel number.
			this.Text		= cData.translationZENMEZO.TranslateText(this.Text) + " " + channelItem.number;
			this.gBChannelData.Text = cData.translationZENMEZO.TranslateText(gBChannelData.Text);
			this.lbNameText.Text = cData.translationZENMEZO.TranslateText(lbNameText.Text);
			this.lbColorText.Text	= cData.translationZENMEZO.TranslateText(lbColorText.Text);
			this.lbParameterText.Text	 = cData.translationZENMEZO.TranslateText(lbParameterText.Text);
			this.lbOffset.Text	 = cData.translationZENMEZO.TranslateText(lbOffset.Text);
			this.lbEingang.Text	 = cData.translationZENMEZO.TranslateText(lbEingang.Text);
			this.lbAusgang.Text	 = cData.translationZENMEZO.TranslateText(lbAusgang.Text);
			this.lbAchse.Text	 = cData.translationZENMEZO.TranslateText(lbAchse.Text);
			this.lbVisible.Text = cData.translationZENMEZO.TranslateText(lbVisible.Text);
			this.btnOK.Text	 = cData.translationZENMEZO.TranslateText(btnOK.Text);
			this.btnCancel.Text	 = cData.translationZENMEZO.TranslateText(btnCancel.Text);
            this.lbEqualTo.Text = cData.translationZENMEZO.TranslateText(lbEqualTo.Text);
			// Each '#'-separated piece of the translated formula becomes one line of the text box.
			string[] temp = cData.translationZENMEZO.TranslateText(this.tBFormula.Text).Split(new char[] {'#'});
            this.tBFormula.Text = "";
            for(int i = 0; i < temp.Length; i++) this.tBFormula.Text += temp[i] + "\r\n";

			// Offset and input are shown in volts only for analog channels.
			if(channelItem.channelStyle == ChannelStyle.Analog) {
				lbUnitOffset.Text = "V";
				lbUnitEingang.Text = "V";
			}	else {
				lbUnitOffset.Text = "";
				lbUnitEingang.Text = "";
			}
		}

		/// <summary>
		/// Only the button color changes here; SetChannelItems stores it on OK.
		/// </summary>
		private void btnColor_Click(object sender, EventArgs e) {
			DialogResult result = this.colorDialog.ShowDialog(this);
			if(result == DialogResult.OK) {
				btnColor.BackColor = colorDialog.Color;
			}
		}

		
		/// <summary>
		/// Choosing a parameter switches the edited channel to the one at that list index and
		/// refills the dialog for it.
		/// </summary>
		private void cBParameter_SelectedIndexChanged(object sender, EventArgs e) {
			channelItem = cData.ChannelItems[cBParameter.SelectedIndex];
			index = cBParameter.SelectedIndex;
			FillDialog();
		}


		/// <summary>
		/// A new axis brings its own unit and decimal count, so the output text is reformatted.
		/// </summary>
		private void cbAchse_SelectedIndexChanged(object sender, EventArgs e) {
			lbUnitAusgang.Text = cData.axisItems[cbAchse.SelectedIndex].unit;
			SetFormatedText();
		}

		/// <summary>
		/// Empty text is ignored. Valid text is normalized, for example "2.5" becomes "2.500".
		/// Invalid text turns red, disables OK and keeps the focus in the box.
		/// </summary>
		private void OnLeave(object sender, EventArgs e) {
			TextBox tb = sender as TextBox;
			if(tb != null && tb.Text != "") {
				try {
					tb.ForeColor = SystemColors.ControlText;
					double num = Convert.ToDouble(tb.Text);
					tb.Text = FormatText(num, false);
					SetFormatedText();
					btnOK.Enabled = true;
				} catch(Exception) {
					tb.ForeColor = Color.Red;
					btnOK.Enabled = false;
					tb.Focus();
				}
			}
		}

		/// <summary>
		/// Offset and input always use three decimals; the output uses the decimals of the chosen
		/// axis.
		/// </summary>
		private void SetFormatedText() {
			tbOffset.Text = FormatText(Convert.ToDouble(tbOffset.Text), false);
			tbEingang.Text = FormatText(Convert.ToDouble(tbEingang.Text), false);
			tbAusgang.Text = FormatText(Convert.ToDouble(tbAusgang.Text), true);
		}

		/// <summary>
		/// With withDecimals, an axis with decimals 1 turns 2.5 into "2.5". When no axis is
		/// selected, the channel's stored yAxis is used. String.Format applies the current
		/// culture's decimal separator.
		/// </summary>
		private string FormatText(double value, bool withDecimals) {
			string format = "{0:F3}";
			if(withDecimals) {
				if(cbAchse.SelectedIndex != -1) {
					format = "{0:F" + cData.axisItems[cbAchse.SelectedIndex].decimals.ToString() + "}";
				}
				else {
					format = "{0:F" + cData.axisItems[channelItem.yAxis].decimals.ToString() + "}";
				}
			}
			return String.Format(format, value);
		}

		/// <summary>
		/// The channel item is not touched on cancel.
		/// </summary>
		private void btnCancel_Click(object sender, EventArgs e) {
			DialogResult = DialogResult.Cancel;
			this.Hide();
		}
	}
}
