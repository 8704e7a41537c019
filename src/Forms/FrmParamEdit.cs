/*
 * Lets the user edit one parameter that is held in the shared CData object and shown in one list
 * row. The constructor fills the dialog in one of two ways: as a text box with a unit and min..max
 * label, or as a list of allowed values; then it zooms every control. Download sends the value to
 * the device, reads it back and compares the two. OK writes the value into CData and the row, and
 * may rebuild the parameter list or tree. Cancel restores the value from when the dialog opened,
 * and sends it again if a download happened. Both hide the form, and both give back the plotter's
 * Start/Stop buttons that the constructor disabled while the plotter runs.
 */
#region Using directives
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using DormeVex.Data;
using DormeVex.Forms.Graph;
#endregion

namespace DormeVex.Forms
{
	///<summary>
	/// Class describes the FrmParamEdit dialog - the dialog for making parameter changes.
	///</summary>
	public class FrmParamEdit : Form
	{
		/// <summary>
		/// Set after a successful download, so that Cancel knows it must send initValue back to the
		/// device.
		/// </summary>
		private bool downloaded = false;
		/// <summary>
		/// ComboTextItems for exactly the entries added to cBValue, in the same order, so an index
		/// here is also a position in the list.
		/// </summary>
		private ArrayList comboItems = new ArrayList();

		#region < DialogDesigner Variables >
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private DormeVex.Data.CData cData;
		private System.Windows.Forms.Label lbNameText;
		private System.Windows.Forms.Label lbDescriptionText;
		private System.Windows.Forms.Label lbValueText;
		private System.Windows.Forms.Label lbNameValue;
		private System.Windows.Forms.GroupBox gBParameterData;
		private System.Windows.Forms.ComboBox cBValue;
		/// <summary>
		/// True for text parameters and false for list parameters; chosen in FillDialog. OK, Cancel
		/// and Download use it to decide whether to read tBValue or cBValue.
		/// </summary>
		private Boolean TextStyle;
		private System.Windows.Forms.Label lbDescriptionValue;
		/// <summary>
		/// The list row whose third column (SubItems[2]) shows the value; OK, Cancel and Download
		/// write into it.
		/// </summary>
		private System.Windows.Forms.ListViewItem ActiveRow;
		private System.Windows.Forms.Button btnDownload;
		private System.Windows.Forms.Label lbUnit;
		private System.Windows.Forms.TextBox tBValue;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Numeric value of the text at the last key release. KeyUp marks the box yellow when a new
		/// parse differs from it.
		/// </summary>
		private double lastValue;
		/// <summary>
		/// ParValue as it was when the dialog opened, or as it was after the upload for format
		/// "17"; Cancel restores it.
		/// </summary>
		private string initValue;
		private Button btnStop;
		#endregion

		///<summary>
		/// CTor - INIT
		///</summary>
		public FrmParamEdit(CData _cData, ListViewItem activeRow) : base()
		{
				// Automatic scaling is off because Scaling and the size arithmetic in FillDialog
				// do all resizing by hand.
				this.AutoScaleMode = AutoScaleMode.None;

				//
				// Required designer variable.
				//
				InitializeComponent();
				// cData must be assigned before anything reads it below, and before FillDialog in
				// particular.
				cData = _cData;
				ActiveRow = activeRow;

				// Trims the designer height (client 279) to just below the OK button. For example,
				// 129 + 23 + 8 = 160 pixels, plus caption and margins.
				this.Size = new System.Drawing.Size(this.ClientSize.Width + this.Margin.Left + this.Margin.Right + 6, (this.btnOk.Location.Y) + this.btnOk.Height + 8 + SystemInformation.CaptionHeight + this.Margin.Top + this.Margin.Bottom);

				//Translation
				lbNameText.Text = "Name";
				lbDescriptionText.Text = "Description";
				lbValueText.Text = "Value";
				gBParameterData.Text = "ParameterData";
				btnOk.Text = "OK";
				// While the plotter runs, this dialog offers its own Stop and locks the plotter
				// form's Start/Stop. Both OK and Cancel set those two buttons again from the
				// plotter's state.
				if (cData.dlgPlotterForm.plotter.CurrentState == Plotter.PlotterState.Running)
				{
					btnStop.Visible = true;
					cData.dlgPlotterForm.buttonStop.Enabled = false;
					cData.dlgPlotterForm.buttonStart.Enabled = false;
				}
				else
				{
					btnStop.Visible = false;
				}
				
				// Runs last, because it needs cData and may widen the form that was sized just
				// above.
				FillDialog();

		}//Konstruktor ()


		#region Own functions

		/// <summary>
		/// Funktion dient dem Ausfüllen des Dialogs
		/// </summary>
		private void FillDialog()
		{
			lbNameValue.Text = cData.ParName;
			lbDescriptionValue.Text = cData.ParDescription;
			initValue = cData.ParValue;
			if (cData.IsText) //Textbearbeitung
			{
				TextStyle = true;
				cBValue.Hide();
				this.FormBorderStyle = FormBorderStyle.FixedSingle;
				// tBValue belongs to the form, but cBValue sits in the group box at (5,5).
				// Offsetting by (5,9) puts the text box where the list would be: (120,80) becomes
				// (125,89).
				this.tBValue.Location = new System.Drawing.Point(cBValue.Location.X + 5, cBValue.Location.Y + 9);
				// Must run before the text box is filled, so that for format "17" the shown value
				// and initValue reflect the upload.
				TryUploadValue();
				tBValue.Text = cData.GetDisplayValue(cData.ParValue, cData.ParUnit);
				// Seeds lastValue with the parsed start value; only the ref output is used.
				cData.FormatEditValue(cData.ParValue, cData.ParFormat, ref lastValue);
				lbUnit.Location = new System.Drawing.Point(tBValue.Location.X + tBValue.Width + 1, tBValue.Location.Y);
				double val = 0d;
				lbUnit.Text = cData.ParUnit + "       ";
				// Builds a label shaped like the designer sample "V  0,001V . . . 9,999V". val is
				// just a throwaway output here.
				this.lbUnit.Text += (cData.FormatEditValue(cData.GetDisplayValue(cData.ParMin, cData.ParUnit), cData.ParFormat, ref val) + " ");
				this.lbUnit.Text += (cData.ParUnit + "  . . .  ");
				this.lbUnit.Text += (cData.FormatEditValue(cData.GetDisplayValue(cData.ParMax, cData.ParUnit), cData.ParFormat, ref val) + " ");
				this.lbUnit.Text += (cData.ParUnit);
				// Yellow carries the "changed but not confirmed by download" state across openings
				// of the dialog.
				if (!cData.ParNotEdited)
				{
					tBValue.BackColor = Color.Yellow;
				}
				tBValue.Select();
			}
			if (cData.IsEnum) //Listenauswahl
			{
				// Widens the form before Scaling runs, so the extra 120 pixels get zoomed too.
				EnhanceDialog();
				TextStyle = false;
				tBValue.Hide();
				lbUnit.Hide();
				this.FormBorderStyle = FormBorderStyle.Sizable;
				cBValue.Items.Clear();
				int min = 0; int max = 0;
				try 
				{
					max = Convert.ToInt32(cData.ParMax);
					min = Convert.ToInt32(cData.ParMin);
					// For relation "E20", the range may be replaced. If entry 115 (looked up with
					// DeactivateVisibleFlag forced on and then restored) has value "1", then C1.09
					// takes min/max from entry 77 and C2.09 takes them from entry 50.
					if (cData.ParRelation.Replace(" ", "") == "E20")
					{
						bool flag = cData.DeactivateVisibleFlag;
						cData.DeactivateVisibleFlag = true;
						CProjectEntry entry = cData.GetValidEntryByNumber(115, true);
						cData.DeactivateVisibleFlag = flag;
						if (entry != null)
						{
							if (entry.Value == "1")
							{
								if (cData.ParTransID == "C1.09")
								{
									CProjectEntry rb = cData.GetValidEntryByNumber(77, false);
									if (rb != null)
									{
										min = Convert.ToInt32(rb.Min);
										max = Convert.ToInt32(rb.Max);
									}
								}
								if (cData.ParTransID == "C2.09")
								{
									CProjectEntry rb = cData.GetValidEntryByNumber(50, true);
									if (rb != null)
									{
										min = Convert.ToInt32(rb.Min);
										max = Convert.ToInt32(rb.Max);
									}
								}
							}
						}
					}
				}
				catch (Exception) 
				{
				}
				// A new parameter lists every number 0..max as "i = ?". For example, with max 3
				// and min 1, the list shows "1 = ?" to "3 = ?". Otherwise there is one candidate
				// per text item.
				int kk;
				if (cData.ParIsNewParameter)
				{
					kk = max + 1;
				}
				else
				{
					kk = cData.ParComboTextItems.Length;
				}
				for (int i = 0; i < kk; i++)
				{
					string realValue;
					string[] parTxtItem = new string[2];
					// True only for a new parameter with more numbers than text items. Then the
					// loop index itself is the value.
					if (kk > cData.ParComboTextItems.Length)
					{
						realValue = i.ToString();
					}
					else
					{
						// Each text item has the form "value#label"; the part before '#' is the
						// stored value, the part after is what the list shows. An item without '#'
						// shows its value as the label.
						parTxtItem = cData.ParComboTextItems[i].Split(new char[] { '#' });
						if (parTxtItem.Length < 2) parTxtItem = new string[] { parTxtItem[0], parTxtItem[0] };
						realValue = parTxtItem[0]; //Fuer den Kopiervergleich fuer Transparenz - falls off/on
					}
					// Both sides are mapped from on/off to "1"/"0", so that the int range test and
					// the string compare below work for switch-style items. Any other non-numeric
					// value makes Convert.ToInt32 throw.
					realValue = ConvertOnOffToNumString(realValue);
					cData.ParValue = ConvertOnOffToNumString(cData.ParValue);
					// Only values inside min..max get shown, and only those go into comboItems,
					// so comboItems stays aligned with the positions in cBValue.
					if ((Convert.ToInt32(realValue)) >= min &&
					    (Convert.ToInt32(realValue)) <= max)
					{
						if (cData.ParIsNewParameter)
						{
							parTxtItem[1] = i.ToString() + " = ?";
						}
						cBValue.Items.Add(parTxtItem[1]);
						comboItems.Add(new ComboTextItems(Convert.ToInt32(realValue), parTxtItem[1]));
					}
					// Uses the label, since that is what the list holds. The value is compared as
					// a string, so "01" would not match "1".
					if (realValue == cData.ParValue)
					{
						cBValue.SelectedItem = parTxtItem[1];
					}
				}
				// Attached only after the initial selection, so that filling the list does not
				// mark it yellow.
				this.cBValue.SelectedIndexChanged += new EventHandler(this.cBValue_SelectedIndexChanged);
				if (!cData.ParNotEdited)
				{
					cBValue.BackColor = Color.Yellow;
				}
				this.cBValue.Select();
			}
            // Formats 10 through 57 leave the value read-only: only Cancel and Stop stay usable.
            // ParFormat must be numeric here.
            if (Convert.ToInt32(cData.ParFormat) >= 10 &&
                Convert.ToInt32(cData.ParFormat) < 58)
			{
				this.cBValue.Enabled = false;
				this.tBValue.Enabled = false;
				this.btnDownload.Enabled = false;
				this.btnOk.Enabled = false;
			}

			Scaling(this);
			// Frame thickness (outer minus client size) plus an 8-pixel margin. It is added to the
			// bottom-right corner of btnCancel to size the form tightly.
			int shiftx = this.Size.Width - this.ClientSize.Width + 8;
			int shifty = this.Size.Height - this.ClientSize.Height + 8;
			Size = new Size(btnCancel.Location.X + btnCancel.Width + shiftx, btnCancel.Location.Y + btnCancel.Height + shifty);
			System.Drawing.Font font = new System.Drawing.Font("Microsoft Sans Serif", (float)cData.NewFontSize, System.Drawing.FontStyle.Regular);
			this.Font = font;
			
		}//void FillDialog()

		/// <summary>
		/// Recurses into child controls, such as the group box's labels, so that every nested
		/// control is zoomed once. Each control also gets its own new font at NewFontSize.
		/// </summary>
		private void Scaling(Control control)
		{
			foreach (Control ctrl in control.Controls)
			{
				ctrl.Size = new Size(cData.GetZoomValue(ctrl.Width), cData.GetZoomValue(ctrl.Height));
				ctrl.Location = new Point(cData.GetZoomValue(ctrl.Location.X), cData.GetZoomValue(ctrl.Location.Y));
				System.Drawing.Font font = new System.Drawing.Font("Microsoft Sans Serif", (float)cData.NewFontSize, System.Drawing.FontStyle.Regular);
				ctrl.Font = font;
				this.Scaling(ctrl);
			}
		}//void Scaling(Control control)

		/// <summary>
		/// Only format "17" reads the current value from the device before editing. On success,
		/// initValue is re-read from cData.ParValue.
		/// </summary>
		private void TryUploadValue()
		{
			if (cData.ParFormat == "17")
			{
				CProjectEntry entry = cData.GetValidEntryByNumber(Convert.ToInt32(cData.ParComId), true);
				{
					if (this.cData.Comm.UploadParameter(ref entry, false))
					{
						this.initValue = this.cData.ParValue;
					}
				}
			}
		}//void TryUploadValue()
		
		///Verbreiterung des Dialogs um 120 Pixel
		private void EnhanceDialog()
		{
			this.btnDownload.Location = new System.Drawing.Point(this.btnDownload.Location.X + 120, this.btnDownload.Location.Y);
			this.btnOk.Location = new System.Drawing.Point(this.btnOk.Location.X + 120, this.btnOk.Location.Y);
			this.btnCancel.Location = new System.Drawing.Point(this.btnCancel.Location.X + 120, this.btnCancel.Location.Y);
			this.Size = new System.Drawing.Size(this.Width + 120, this.Height);
			this.gBParameterData.Size = new System.Drawing.Size(gBParameterData.Width + 120, gBParameterData.Height);
			this.cBValue.Size = new System.Drawing.Size(cBValue.Width + 120, cBValue.Height);
		}//Enhance Dialog ()

		/// <summary>
		/// The compare ignores case and surrounding spaces; other values come back unchanged. For
		/// example, " ON " becomes "1", while "5 " stays "5 ".
		/// </summary>
		private string ConvertOnOffToNumString(string itemValue)
		{
			if (itemValue.ToLower().Trim() == "off") { itemValue = "0"; }
			if (itemValue.ToLower().Trim() == "on") { itemValue = "1"; }
			return itemValue;
		}

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region < DialogDesigner Code >
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmParamEdit));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.lbNameText = new System.Windows.Forms.Label();
			this.gBParameterData = new System.Windows.Forms.GroupBox();
			this.lbDescriptionValue = new System.Windows.Forms.Label();
			this.lbNameValue = new System.Windows.Forms.Label();
			this.cBValue = new System.Windows.Forms.ComboBox();
			this.lbValueText = new System.Windows.Forms.Label();
			this.lbDescriptionText = new System.Windows.Forms.Label();
			this.btnDownload = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lbUnit = new System.Windows.Forms.Label();
			this.tBValue = new System.Windows.Forms.TextBox();
			this.btnStop = new System.Windows.Forms.Button();
			this.gBParameterData.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(350, 129);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel"; //<Translate ID="Cancel"> : ""
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnOk.Location = new System.Drawing.Point(267, 129);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 3;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// lbNameText
			// 
			this.lbNameText.Location = new System.Drawing.Point(10, 20);
			this.lbNameText.Name = "lbNameText";
			this.lbNameText.Size = new System.Drawing.Size(100, 24);
			this.lbNameText.TabIndex = 5;
			this.lbNameText.Text = "Name"; //<Translate ID="Name"> : ""
			this.lbNameText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// gBParameterData
			// 
			this.gBParameterData.Controls.Add(this.lbDescriptionValue);
			this.gBParameterData.Controls.Add(this.lbNameValue);
			this.gBParameterData.Controls.Add(this.cBValue);
			this.gBParameterData.Controls.Add(this.lbValueText);
			this.gBParameterData.Controls.Add(this.lbDescriptionText);
			this.gBParameterData.Controls.Add(this.lbNameText);
			this.gBParameterData.Location = new System.Drawing.Point(5, 5);
			this.gBParameterData.Name = "gBParameterData";
			this.gBParameterData.Size = new System.Drawing.Size(420, 116);
			this.gBParameterData.TabIndex = 6;
			this.gBParameterData.TabStop = false;
			this.gBParameterData.Text = "ParameterData"; //<Translate ID="ParameterData">
			// 
			// lbDescriptionValue
			// 
			this.lbDescriptionValue.Location = new System.Drawing.Point(120, 44);
			this.lbDescriptionValue.Name = "lbDescriptionValue";
			this.lbDescriptionValue.Size = new System.Drawing.Size(294, 36);
			this.lbDescriptionValue.TabIndex = 10;
			this.lbDescriptionValue.Text = "internal set value 4 for branch 1"; //<Translate ID="internal set value 4 for branch 1">
			this.lbDescriptionValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbNameValue
			// 
			this.lbNameValue.Location = new System.Drawing.Point(120, 20);
			this.lbNameValue.Name = "lbNameValue";
			this.lbNameValue.Size = new System.Drawing.Size(100, 24);
			this.lbNameValue.TabIndex = 9;
			this.lbNameValue.Text = "S1.01"; //<Translate ID="S1.01">
			this.lbNameValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cBValue
			// 
			this.cBValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cBValue.Location = new System.Drawing.Point(120, 80);
			this.cBValue.Name = "cBValue";
			this.cBValue.Size = new System.Drawing.Size(250, 21);
			this.cBValue.TabIndex = 8;
			this.cBValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tBValue_KeyDown);
			// 
			// lbValueText
			// 
			this.lbValueText.Location = new System.Drawing.Point(10, 80);
			this.lbValueText.Name = "lbValueText";
			this.lbValueText.Size = new System.Drawing.Size(100, 24);
			this.lbValueText.TabIndex = 7;
			this.lbValueText.Text = "Value"; //<Translate ID="Value">
			this.lbValueText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbDescriptionText
			// 
			this.lbDescriptionText.Location = new System.Drawing.Point(10, 44);
			this.lbDescriptionText.Name = "lbDescriptionText";
			this.lbDescriptionText.Size = new System.Drawing.Size(100, 36);
			this.lbDescriptionText.TabIndex = 6;
			this.lbDescriptionText.Text = "Description"; //<Translate ID="Description">
			this.lbDescriptionText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnDownload
			// 
			this.btnDownload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnDownload.ImageIndex = 0;
			this.btnDownload.ImageList = this.imageList1;
			this.btnDownload.Location = new System.Drawing.Point(165, 129);
			this.btnDownload.Name = "btnDownload";
			this.btnDownload.Size = new System.Drawing.Size(94, 23);
			this.btnDownload.TabIndex = 11;
			this.btnDownload.Text = "Download"; //Translate
			this.btnDownload.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName(0, "");
			// 
			// lbUnit
			// 
			this.lbUnit.Location = new System.Drawing.Point(201, 175);
			this.lbUnit.Name = "lbUnit";
			this.lbUnit.Size = new System.Drawing.Size(218, 20);
			this.lbUnit.TabIndex = 8;
			this.lbUnit.Text = "V     0,001V  . . .  9,999V";
			this.lbUnit.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tBValue
			// 
			this.tBValue.Location = new System.Drawing.Point(120, 175);
			this.tBValue.MaxLength = 8;
			this.tBValue.Name = "tBValue";
			this.tBValue.Size = new System.Drawing.Size(60, 20);
			this.tBValue.TabIndex = 7;
			this.tBValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tBValue_KeyDown);
			this.tBValue.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tBValue_KeyUp);
			this.tBValue.Leave += new System.EventHandler(this.tBValue_Leave);
			// 
			// btnStop
			// 
			this.btnStop.Location = new System.Drawing.Point(5, 129);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(115, 23);
			this.btnStop.TabIndex = 12;
			this.btnStop.Text = "Stop";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// FrmParamEdit
			// 
			this.ClientSize = new System.Drawing.Size(434, 279);
			this.ControlBox = false;
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.btnDownload);
			this.Controls.Add(this.lbUnit);
			this.Controls.Add(this.tBValue);
			this.Controls.Add(this.gBParameterData);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmParamEdit";
			this.ShowInTaskbar = false;
			this.Text = "EditParameter"; //<Translate ID="EditParameter">
			this.Resize += new System.EventHandler(this.FrmParamEdit_Resize);
			this.gBParameterData.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}//void InitializeComponent()
		#endregion < DialogDesigner Code >

		#region < EventHandler >

		/// <summary>
		/// handles the Click event of the btnCancel control
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Only if a value was sent during this session is initValue sent back, so that the
			// device matches the restored list row.
			if (downloaded) this.cData.Comm.DownloadParameter(cData.ParComId, initValue, cData.ParFormat, true, true);
			cData.ParValue = initValue;
			if (TextStyle)
			{
				this.ActiveRow.SubItems[2].Text = cData.GetDisplayValue(cData.ParValue, cData.ParUnit);
			}
			else
			{
				// For these IDs, the whole list is rebuilt instead of one cell. ActiveRowIndex is
				// saved and restored because the rebuild may move it.
				if (cData.ParComId == "98" ||
					cData.ParComId == "155" ||
                    cData.ParComId == "50" ||
                    cData.ParComId == "77" ||
                    cData.ParComId == "115")
                    
				{
					int indexTemp = cData.ActiveRowIndex;
					cData.ParamList.AddItemsToList(cData.ParType, false);
					cData.ActiveRowIndex = indexTemp;
				}
				else
				{
					ActiveRow.SubItems[2].Text = cData.ParamList.GetValue(cData.ActiveRowIndex);
				}
			}

			bool state = cData.dlgPlotterForm.plotter.CurrentState == Plotter.PlotterState.Running;
			cData.dlgPlotterForm.buttonStop.Enabled = state;
			cData.dlgPlotterForm.buttonStart.Enabled = !state;

			// The dialog is hidden rather than closed, so the caller can still read DialogResult
			// and reuse the form.
			DialogResult = DialogResult.Cancel;
			this.Hide();
		}//void btnCancel_Click (object, EventArgs)


		/// <summary>
		/// handles the Click event of the btnOk control
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			bool writeValue = false;
			if (TextStyle)
			{
				double val = 0d;
				// Parses and formats the typed text; the numeric output is not needed here.
				cData.ParValue = cData.FormatEditValue(tBValue.Text, cData.ParFormat, ref val);
			}
			else
			{
				string oldValue = cData.ParValue;
				// Takes the text before "=" of the selected label. For example, "3 = ?" gives "3".
				cData.ParValue = GetParameterFromItem();
				//Check if comId is calibration data
				List<CProjectEntry> aktPrjItems = cData.AktPrjItems;
				// writeValue is set when some project entry flagged by Cid.value has this comId.
				// It later decides whether the list is refreshed with fonts kept.
				for (int i = 0; i < aktPrjItems.Count; i++)
				{
					if (aktPrjItems[i].Cid.value)//cid is for calibrationData
					{
						if (aktPrjItems[i].Cid.comId == Convert.ToInt16(cData.ParComId))
						{
							writeValue = true;
							break;
						}
					}
				}

				// When entry 115 changes, entries 77 and 50 with relation "E20" take value 0 of
				// GetCx09 if the new value is "0", and value 1 otherwise.
				if (cData.ParComId == "115" && oldValue != cData.ParValue)
				{
				  CProjectEntry entryCycle_C1 = cData.GetCx09(77, 0);
				  CProjectEntry entryRampup_C1 = cData.GetCx09(77, 1);
				CProjectEntry entryCycle_C2 = cData.GetCx09(50, 0);
				CProjectEntry entryRampup_C2 = cData.GetCx09(50, 1);
				CProjectEntry entryX1_04_CO1 = cData.GetValidEntryByNumber(77, true);
				CProjectEntry entryX2_04_CO2 = cData.GetValidEntryByNumber(50, true);
				if (entryX1_04_CO1 != null && entryX2_04_CO2 != null)
				{
					if (entryX1_04_CO1.Relation.Replace(" ", "") == "E20")
					{
						if (cData.ParValue == "0")
							entryX1_04_CO1.Value = entryCycle_C1.Value;
						else
							entryX1_04_CO1.Value = entryRampup_C1.Value;
					}
					if (entryX2_04_CO2.Relation.Replace(" ", "") == "E20")
					{
						if (cData.ParValue == "0")
							entryX2_04_CO2.Value = entryCycle_C2.Value;
						else
							entryX2_04_CO2.Value = entryRampup_C2.Value;
					}
				}
				}
			}

			// Yellow means edited but not confirmed by a download, so ParNotEdited is true only
			// when neither box is yellow.
			if (tBValue.BackColor == Color.Yellow || cBValue.BackColor == Color.Yellow)
			{
				cData.ParNotEdited = false;
			}
			else
			{
				cData.ParNotEdited = true;
			}
			
				ActiveRow.SubItems[2].Text = cData.ParValue;
			// Novalidation entries always count as not edited and skip the row styling and
			// storeNecessary.
			if (cData.AktPrjItems[cData.ActiveRowIndex].Novalidation.value)
			{
				cData.ParNotEdited = true;
			}
			else
			{
				cData.ViewRowAttribute(ActiveRow, cData.ParNotEdited, false);
				cData.storeNecessary = true;
			}

			// The dialog is hidden before the list and tree work below, which may show a message
			// box or rebuild the tree.
			this.Hide();

#region MotorCode
			bool asosOrMc =false;
			// Unlike the writeValue loop, this matches any entry's Cid.comId, whether or not
			// Cid.value is set.
			for (int i = 0; i < cData.AktPrjItems.Count; i++)
			{
				if (cData.AktPrjItems[i].Cid.comId.ToString() == cData.ParComId)
				{
					asosOrMc = true; //> Asos
					break;
				}
			}
			// Guards against a second list rebuild in the op-mode branch below.
			bool listRefreshed = false;
			if (asosOrMc || cData.ParComId == "97" || cData.ParName == "E 03" ||
				cData.ParName == "E1.03" || cData.ParName == "E2.03")
			{
				if (cData.ParComId != cData.OPModeId)
				{
					cData.ParamList.AddItemsToList(cData.ParType, true);
					listRefreshed = true;
				}
			}
#endregion
			if (!listRefreshed)
			{
				// Clearing ChannelItems lets it be rebuilt after an op-mode change.
				if (cData.ParComId == cData.OPModeId)
					cData.ChannelItems = null;
				if (cData.ParComId == cData.OPModeId || cData.ParComId == "50" || cData.ParComId == "77")
				{
					#region OpModeChanged
					// This's for READ PARAM FAIL when select "MC mode" after finishing starting
					if (cData.opModeChanged)
					{
						cData.opModeChanged = false;

						//added for hanging bug
						cData.dlgFrmMonitor.CloseMonitor();

						string message = cData.translationHCS.TranslateText("OpModeChanged");
						MessageBox.Show(cData.hcsAppl, message, cData.translationHCS.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
						cData.Comm.UploadParameterList(true, true);
						cData.ParamList.AddItemsToList(cData.ParType, true);
					}
					else 
					#endregion
					if(cData.ParComId.ToString()==cData.OPModeId)
					{
							cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].SetOpModeIndex(cData.OPModeId);
							// For list type 6, the tree is rebuilt and ParType is set to 6 again.
							// The list is rebuilt, and the first node under the root with
							// ImageIndex 6 is selected.
							if(cData.ParType == 6)
							{
								cData.hcsAppl.BuildNewTree();
								cData.ParType = 6;
								cData.ParamList.AddItemsToList(cData.ParType, false);
								//highlight motorcode
								for (int j = 0; j < cData.hcsAppl.treeView.Nodes[0].Nodes.Count; j++)
								{
									if (cData.hcsAppl.treeView.Nodes[0].Nodes[j].ImageIndex == 6)
									{
										cData.hcsAppl.treeView.SelectedNode = cData.hcsAppl.treeView.Nodes[0].Nodes[j];
										break;
									}
								}

							}
							else
							{
								cData.ParamList.AddItemsToList(cData.ParType, true);
							}
					}
					else
					{
						if (writeValue)
						{
							UpdateParameterLIst();
						}
					}
				}
				else
				{
					if (writeValue)
					{
						UpdateParameterLIst();
					}
				}
			}
			bool on = cData.dlgPlotterForm.plotter.CurrentState == Plotter.PlotterState.Running;
			cData.dlgPlotterForm.buttonStop.Enabled = on;
			cData.dlgPlotterForm.buttonStart.Enabled = !on;
		}//void btnOk_Click (object, EventArgs)

		/// <summary>
		/// Rebuilds the list but keeps styled fonts. It records rows whose font style is not
		/// Regular, then gives each font to the first new row with the same Text.
		/// </summary>
		private void UpdateParameterLIst()
		{
			//update changed font param list
			List<ListViewItem> listChange = new List<ListViewItem>();
			foreach(ListViewItem l in cData.hcsAppl.LVParameter.Items)
			{
				if((int)l.Font.Style!=0)
				{
					listChange.Add(l);
				}
			}
			cData.ParamList.AddItemsToList(cData.ParType, true); //refresh show
			foreach(ListViewItem l in listChange)
			{
				foreach(ListViewItem ln in cData.hcsAppl.LVParameter.Items)
				{
					if(ln.Text==l.Text)
					{
						ln.Font=l.Font;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Getting the value to download from the selected item
		/// </summary>
		private string GetDownloadParameterFromItem()
		{
			// Expects a selected item. Like GetParameterFromItem, but it also maps an exact
			// lowercase "off"/"on" to "0"/"1" for sending.
			string temp = cBValue.SelectedItem.ToString();
			temp = temp.Split(new char[] { '=' })[0].Trim();
            if (temp == "off") { temp = "0"; }
            if (temp == "on") { temp = "1"; }
			return temp;
		}

		private string GetParameterFromItem()
		{
			string temp = cBValue.SelectedItem.ToString();
			temp = temp.Split(new char[] { '=' })[0].Trim();
			return temp;
		}

		/// <summary>
		/// handles the Click event of the btnDownload control
		/// </summary>
		private void btnDownload_Click(object sender, System.EventArgs e)
		{
			bool ret = false;
			// Locks Cancel, OK and Download so that device traffic cannot be started twice or
			// interrupted from this dialog.
			ButtonEnable = false;
			Cursor.Current = Cursors.WaitCursor; 

			// Waits in a busy loop on the UI thread until no other online request is running, at most
			// 5 s, then claims the flag. The flag is cleared only at the end of this method, so an
			// exception in between leaves it set; the next download takes it over after the 5 s.
			for (int waited = 0; cData.OnlineRequest && waited < 5000; waited += 50)
			{
				Thread.Sleep(50);
			}
			cData.OnlineRequest = true;

			string value;
			if (TextStyle)
			{
				// Sends the raw text. Formatting happens in tBValue_Leave, which Shift+Enter calls
				// first.
				ret = cData.Comm.DownloadParameter(cData.ParComId, tBValue.Text, cData.ParFormat, true, false);
				value = tBValue.Text;
			}
			else
			{
				cData.ParValue = GetDownloadParameterFromItem();
				value = cData.ParValue;
				// When CheckEnable fails, a change to the op-mode ID is not sent, and ret stays
				// false.
				if (cData.ParComId == cData.OPModeId && !cData.CheckEnable())
					ret = false;
				else
					ret = cData.Comm.DownloadParameter(cData.ParComId, cData.ParValue, cData.ParFormat, true, false);
			}
			if (ret)
			{
				
				// From here on, Cancel will send initValue back.
				downloaded = true;
				CProjectEntry entry = cData.GetValidEntryByNumber(Convert.ToInt32(cData.ParComId), true);

				// Reads the value back. A mismatch is reported as an error, except for
				// Novalidation entries, whose read-back value is not compared.
				cData.Comm.UploadParameter(ref entry, false);
				if (entry.Value != value && !entry.Novalidation.value)
				{
					string message = cData.translationHCS.TranslateText("DownloadValue") + " " + value + "\n" +
						cData.translationHCS.TranslateText("UploadValue") + " " + entry.Value;
					MessageBox.Show(cData.hcsAppl, message, cData.translationHCS.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					// A confirmed download clears the yellow "not confirmed" mark.
					tBValue.BackColor = SystemColors.Window;
					cBValue.BackColor = SystemColors.Window;
                    if (cData.ParComId == "98" ||
                        cData.ParComId == "155" ||
                        cData.ParComId == "50" ||
                        cData.ParComId == "77" ||
                        cData.ParComId == "115")
					{
						int indexTemp = cData.ActiveRowIndex;
						cData.ParamList.AddItemsToList(cData.ParType, false);
						cData.ActiveRowIndex = indexTemp;
					}
					else
					{
						ActiveRow.SubItems[2].Text = cData.ParValue;
					}
				}
				// For Novalidation entries the sent value is stored and the list selection is
				// moved to the matching comboItems entry. comboItems holds only the items shown in
				// the list, so its index matches the list position.
				if (entry.Novalidation.value) //EY2 und EZ3
				{
					entry.Value = cData.ParValue;
					if (cData.IsEnum)
					{
						for (int i = 0; i < comboItems.Count; i++)
						{
							int index = ((ComboTextItems)comboItems[i]).Index;
							if (index == Convert.ToInt32(entry.Value))
							{
								cBValue.SelectedIndex = i;
							}
						}
					}
				}
				else
				{
					entry.Value = value;
				}

				//if Plotter running:
				#region scaling
				if (cData.dlgPlotterForm.plotter.CurrentState == Plotter.PlotterState.Running)
				{
					// While the plotter runs, every channel whose selected scaling entries refer
					// to this comId gets its scaling set again.
					for (int i = 0; i < cData.monitorItemsLength; i++)
					{
						if (cData.monitorSkalId1[cData.dlgPlotterForm.plotter.Channels[i].SelectedValue].comId.ToString() == cData.ParComId ||
							cData.monitorSkalId2[cData.dlgPlotterForm.plotter.Channels[i].SelectedValue].comId.ToString() == cData.ParComId)
						{
							cData.Comm.SetScalingForChannel(cData.dlgPlotterForm.plotter, i);
						}
					}
				}
				#endregion
			}
			// The connection is closed after the download unless the plotter still needs it.
			if (cData.OnlineModus && !(cData.dlgPlotterForm.plotter.CurrentState == Plotter.PlotterState.Running))
				cData.Comm.ExitComm();
			Cursor.Current = Cursors.Default; 
			ButtonEnable = true;
			// Released last, after the communication is finished.
			cData.OnlineRequest = false;
		}//void btnDownload_Click (object, EventArgs)

		/// <summary>
		/// Write-only switch for Cancel, OK and Download; Stop is not affected.
		/// </summary>
		private bool ButtonEnable
		{
			set
			{
				btnCancel.Enabled = value;
				btnOk.Enabled = value;
				btnDownload.Enabled = value;
			}
		}


		/// <summary>
		/// handles the KeyUp event of the tBValue control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tBValue_KeyUp(object sender, KeyEventArgs e)
		{
			// Min, max and the typed text are all parsed with the same format. For example, with
			// range 0.001..9.999, typing 12 turns the text red and disables OK and Download.
			double min = 0d; double max = 0d; double val = 0d;
			cData.FormatEditValue(cData.ParMin, cData.ParFormat, ref min);
			cData.FormatEditValue(cData.ParMax, cData.ParFormat, ref max);
			cData.FormatEditValue(this.tBValue.Text, cData.ParFormat, ref val);
			if (val < min || val > max)
			{
				this.tBValue.ForeColor = Color.Red;
				this.btnOk.Enabled = false;
				this.btnDownload.Enabled = false;
				this.tBValue.Focus();
			}
			else
			{
				this.tBValue.ForeColor = SystemColors.WindowText;
				this.btnOk.Enabled = true;
				this.btnDownload.Enabled = true;
			}
			// Compares with the value at the last key release, not the start value. Typing back
			// the original value therefore leaves the yellow mark.
			if (lastValue != val)
			{
				tBValue.BackColor = Color.Yellow;
				lastValue = val;
			}
		}//void tBValue_KeyUp (object, EventArgs)

		/// <summary>
		/// put out the Items translated
		/// </summary>
		public void Translate()
		{
			this.Text = cData.translationHCS.TranslateText(this.Text);
			this.gBParameterData.Text = cData.translationHCS.TranslateText(this.gBParameterData.Text);
			this.lbNameText.Text = cData.translationHCS.TranslateText(this.lbNameText.Text);
			this.lbDescriptionText.Text = cData.translationHCS.TranslateText(this.lbDescriptionText.Text);
			this.lbValueText.Text = cData.translationHCS.TranslateText(this.lbValueText.Text);
			this.btnDownload.Text = cData.translationHCS.TranslateText(this.btnDownload.Text);
			this.btnOk.Text = cData.translationHCS.TranslateText(this.btnOk.Text);
			this.btnCancel.Text =   cData.translationHCS.TranslateText(this.btnCancel.Text);
			btnStop.Text = cData.translationHCS.TranslateText(btnStop.Text) + "  " + cData.translationHCS.TranslateText("Oscilloscope");
		}

		/// <summary>
		/// handles the Leave event of the tBValue control event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tBValue_Leave(object sender, System.EventArgs e)
		{
			double val = 0d; double min = 0d;
			try
			{
				// Rewrites the text in the parameter's format when focus leaves. If parsing
				// throws, the text stays as typed.
				this.tBValue.Text = cData.FormatEditValue(this.tBValue.Text, cData.ParFormat, ref val);
				cData.FormatEditValue(cData.ParMin, cData.ParFormat, ref min);
			}
			catch (Exception)
			{
				val = min - 0.01;
			}
		}//void tBValue_Leave (object, EventArgs)

		private void cBValue_SelectedIndexChanged(object sender, EventArgs e)
		{
		
			// A selection made by code also fires this when the index changes, for example after a
			// download of a Novalidation entry.
			cBValue.BackColor = Color.Yellow;
		}//void cBValue_SelectedIndexChanged (object, EventArgs)
		#endregion
		private void btnStop_Click(object sender, EventArgs e)
		{
				// Stops the plotter through its own handler, then locks this Stop button and the
				// plotter's Start. OK or Cancel set the plotter buttons again from its state.
				cData.dlgPlotterForm.buttonStop_Click(null, null);
			btnStop.Enabled = false;
			cData.dlgPlotterForm.buttonStart.Enabled = false;
		}

		#region Resize
		private void FrmParamEdit_Resize(object sender, EventArgs e)
		{		
			// Keeps the group box 16 pixels narrower than the client area, and the list 50 pixels
			// short of the group box's right edge. For example, a client width of 554 gives 538
			// and 538 − 120 − 50 = 368.
			this.gBParameterData.Width = this.ClientSize.Width - 16;			
			cBValue.Width = gBParameterData.Width - cBValue.Location.X - 50;			
		
		}

		#endregion

		/// <summary>
		/// Shared by tBValue and cBValue, so Enter confirms in both text and list mode.
		/// </summary>
		private void tBValue_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (e.Shift)
				{
					// Shift+Enter formats the text, sends it to the device through the Download
					// button (as its click does, so not while the value is refused), then confirms;
					// plain Enter only confirms.
					tBValue_Leave(null, null);
					btnDownload.PerformClick();
					btnOk.PerformClick();
				}
				else
				{
			        btnOk.PerformClick();
				}
			}
		}
	}//class FrmParamEdit
}//namespace DormeVex.Forms
