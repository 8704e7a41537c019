namespace DormeVex.Controls
{
    partial class YItem
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbName = new System.Windows.Forms.Label();
            this.nUPMinValue = new System.Windows.Forms.NumericUpDown();
            this.nUPMaxValue = new System.Windows.Forms.NumericUpDown();
            this.tbUnit = new System.Windows.Forms.TextBox();
            this.nUDDecimals = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.nUPMinValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nUPMaxValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nUDDecimals)).BeginInit();
            this.SuspendLayout();
            // 
            // lbName
            // 
            this.lbName.Location = new System.Drawing.Point(5, 2);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(35, 20);
            this.lbName.TabIndex = 0;
            this.lbName.Text = "y1";
            this.lbName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nUPMinValue
            // 
            this.nUPMinValue.DecimalPlaces = 1;
            this.nUPMinValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nUPMinValue.Location = new System.Drawing.Point(100, 2);
            this.nUPMinValue.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.nUPMinValue.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
            this.nUPMinValue.Name = "nUPMinValue";
            this.nUPMinValue.Size = new System.Drawing.Size(80, 20);
            this.nUPMinValue.TabIndex = 158;
            this.nUPMinValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nUPMinValue.Value = new decimal(new int[] {
            10,
            0,
            0,
            -2147483648});
            this.nUPMinValue.ValueChanged += new System.EventHandler(this.nUPMinValue_ValueChanged);
            this.nUPMinValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nUPValue_KeyPress);
            // 
            // nUPMaxValue
            // 
            this.nUPMaxValue.DecimalPlaces = 1;
            this.nUPMaxValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nUPMaxValue.Location = new System.Drawing.Point(190, 2);
            this.nUPMaxValue.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.nUPMaxValue.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
            this.nUPMaxValue.Name = "nUPMaxValue";
            this.nUPMaxValue.Size = new System.Drawing.Size(80, 20);
            this.nUPMaxValue.TabIndex = 159;
            this.nUPMaxValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nUPMaxValue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nUPMaxValue.ValueChanged += new System.EventHandler(this.nUPMaxValue_ValueChanged);
            this.nUPMaxValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nUPValue_KeyPress);
            // 
            // tbUnit
            // 
            this.tbUnit.Location = new System.Drawing.Point(280, 2);
            this.tbUnit.Name = "tbUnit";
            this.tbUnit.Size = new System.Drawing.Size(55, 20);
            this.tbUnit.TabIndex = 160;
            this.tbUnit.Text = "V";
            this.tbUnit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // nUDDecimals
            // 
            this.nUDDecimals.Location = new System.Drawing.Point(50, 2);
            this.nUDDecimals.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nUDDecimals.Name = "nUDDecimals";
            this.nUDDecimals.Size = new System.Drawing.Size(40, 20);
            this.nUDDecimals.TabIndex = 161;
            this.nUDDecimals.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nUDDecimals.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nUDDecimals.ValueChanged += new System.EventHandler(this.nUDDecimals_ValueChanged);
            // 
            // YItem
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.nUDDecimals);
            this.Controls.Add(this.tbUnit);
            this.Controls.Add(this.nUPMaxValue);
            this.Controls.Add(this.nUPMinValue);
            this.Controls.Add(this.lbName);
            this.Name = "YItem";
            this.Size = new System.Drawing.Size(340, 24);
            ((System.ComponentModel.ISupportInitialize)(this.nUPMinValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nUPMaxValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nUDDecimals)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.NumericUpDown nUPMinValue;
        private System.Windows.Forms.NumericUpDown nUPMaxValue;
        private System.Windows.Forms.TextBox tbUnit;
        private System.Windows.Forms.NumericUpDown nUDDecimals;
    }
}
