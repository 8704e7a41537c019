/*
 * Dialog for editing the decimals, minimum, maximum and unit of one y axis entry in
 * cData.axisItems. The constructor copies that entry into the yItem row and translates the
 * captions. OK writes the edited values back through GetData, which keeps the maximum at least one
 * increment above the minimum and then calls FillChannelMinMax. Cancel writes nothing. Both
 * buttons set DialogResult and hide the form, so the caller can read the result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Forms.Graph;


namespace DormeVex.Forms
{
	/// <summary>
	/// Dialog for the settings of one y axis.
	/// </summary>
	public class YAxisSettings : System.Windows.Forms.Form
	{
		private DormeVex.Data.CData cData;
		/// <summary>
		/// Selects the entry in cData.axisItems that the constructor reads and GetData writes.
		/// </summary>
		private int			axisIndex;
		private DormeVex.Controls.YItem yItem;
		private System.Windows.Forms.Label lbMin;
        private System.Windows.Forms.Label lbMax;
		private System.Windows.Forms.Label lbUnit;
		private System.Windows.Forms.Label lbDecimals;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_axisIndex">Index of y axis: 0..yCount</param>
		/// <param name="data">graph for preview</param>
		/// <param name="_cData">application data</param>
		public YAxisSettings(int _axisIndex,Plotter data,Data.CData _cData)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			cData = _cData;
			axisIndex = _axisIndex;

			Icon	icon	= new Icon(cData.GetExecPath() + "App.ico");
			this.Icon	= icon;

			// Shown one-based: index 0 is labelled "y1".
			yItem.LabelText = "y" + (axisIndex+1).ToString();
			yItem.Decimals.Value = 
						(decimal)cData.axisItems[axisIndex].decimals;
			yItem.MinControl.Value = 
						(decimal)cData.axisItems[axisIndex].min;
			yItem.MaxControl.Value = 
						(decimal)cData.axisItems[axisIndex].max;
			yItem.UnitText = cData.axisItems[axisIndex].unit;
			// Runs after the designer captions are set, because each caption's current text is
			// passed to TranslateText.
			Translate();
		}


		/// <summary>
		/// Get data from dialogbox and put them
		/// into application data structure
		/// </summary>
		private void GetData(bool maxChanged)
		{
			// If max minus min is below one increment, the other bound is moved. Example:
			// increment 0.1, min 6 and max 5 with maxChanged true gives min 4.9.
			double increment = (double)yItem.MinControl.Increment;
			if((double)(yItem.MaxControl.Value - yItem.MinControl.Value) < increment)
			{
				if(maxChanged)
					yItem.MinControl.Value = yItem.MaxControl.Value -(decimal)increment;
				else
					yItem.MaxControl.Value = yItem.MinControl.Value +(decimal)increment;
			}
			// Stored before the bounds. The decimals become an int and the bounds are narrowed
			// from decimal to float.
			cData.axisItems[axisIndex].decimals = 
				(int)yItem.Decimals.Value;
			cData.axisItems[axisIndex].max = 
				(float)yItem.MaxControl.Value;
			cData.axisItems[axisIndex].min = 
				(float)yItem.MinControl.Value;
			cData.axisItems[axisIndex].unit = yItem.UnitText;
			// Called only after all four fields are written, so it works from the new values.
			cData.FillChannelMinMax();
		}

		private void Translate()
		{
			Text = cData.translationHCS.TranslateText(Text);

			btnCancel.Text = cData.translationHCS.TranslateText(btnCancel.Text);
			lbDecimals.Text = cData.translationHCS.TranslateText(lbDecimals.Text);
			lbMin.Text = cData.translationHCS.TranslateText(lbMin.Text);
			lbMax.Text = cData.translationHCS.TranslateText(lbMax.Text);
			lbUnit.Text = cData.translationHCS.TranslateText(lbUnit.Text);
		}

		/// <summary>
		/// Accept settings and close dialogbox
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Passes true, so a range that is too small is fixed by lowering the minimum and the
			// maximum is kept.
			GetData(true);
			DialogResult = DialogResult.OK;
			Hide();
		}

		/// <summary>
		/// Cancel dialogbox
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Leaves cData.axisItems as it was.
			DialogResult = DialogResult.Cancel;
			Hide();
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.lbMin = new System.Windows.Forms.Label();
            this.lbMax = new System.Windows.Forms.Label();
            this.lbUnit = new System.Windows.Forms.Label();
            this.yItem = new DormeVex.Controls.YItem();
            this.lbDecimals = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbMin
            // 
            this.lbMin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbMin.Location = new System.Drawing.Point(100, 7);
            this.lbMin.Name = "lbMin";
            this.lbMin.Size = new System.Drawing.Size(80, 20);
            this.lbMin.TabIndex = 158;
            this.lbMin.Text = "Min.";
            this.lbMin.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbMax
            // 
            this.lbMax.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbMax.Location = new System.Drawing.Point(190, 7);
            this.lbMax.Name = "lbMax";
            this.lbMax.Size = new System.Drawing.Size(80, 20);
            this.lbMax.TabIndex = 159;
            this.lbMax.Text = "Max.";
            this.lbMax.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lbUnit
            // 
            this.lbUnit.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbUnit.Location = new System.Drawing.Point(280, 7);
            this.lbUnit.Name = "lbUnit";
            this.lbUnit.Size = new System.Drawing.Size(55, 20);
            this.lbUnit.TabIndex = 160;
            this.lbUnit.Text = "Unit";
            this.lbUnit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // yItem
            // 
            this.yItem.Location = new System.Drawing.Point(0, 30);
            this.yItem.MaxValue = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.yItem.MinValue = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
            this.yItem.Name = "yItem";
            this.yItem.Size = new System.Drawing.Size(345, 24);
            this.yItem.TabIndex = 157;
            // 
            // lbDecimals
            // 
            this.lbDecimals.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbDecimals.Location = new System.Drawing.Point(50, 7);
            this.lbDecimals.Name = "lbDecimals";
            this.lbDecimals.Size = new System.Drawing.Size(40, 20);
            this.lbDecimals.TabIndex = 164;
            this.lbDecimals.Text = "Dec.";
            this.lbDecimals.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(260, 60);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 166;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(177, 60);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 165;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // YAxisSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 90);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lbDecimals);
            this.Controls.Add(this.lbUnit);
            this.Controls.Add(this.lbMax);
            this.Controls.Add(this.lbMin);
            this.Controls.Add(this.yItem);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "YAxisSettings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "YAxisSettings";
            this.ResumeLayout(false);

        }
		#endregion
	}
}
