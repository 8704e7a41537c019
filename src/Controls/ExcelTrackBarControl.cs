namespace DormeVex.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Excel-style zoom slider below the parameter list: a slider in percent with the current
    /// value shown beside it. The main window reads the slider and writes the label text.
    /// </summary>
    public class ExcelTrackBarControl : UserControl
    {
        #region Private Datenmember
        private TrackBar trackBar;
        private Label lbPercent;
        #endregion

        #region Constructor
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public ExcelTrackBarControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The slider; its value is the zoom in percent (50 to 200, start 100). The minimum stays
        /// above 0, because a zoom of 0 would give a font size of 0.
        /// </summary>
        public TrackBar ExcelTrackBar
        {
            get { return this.trackBar; }
        }

        /// <summary>
        /// Shows the zoom value, e.g. "100 %".
        /// </summary>
        public Label LabelPercent
        {
            get { return this.lbPercent; }
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.trackBar = new System.Windows.Forms.TrackBar();
            this.lbPercent = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar
            // 
            // At 28 px height the slider fits only without automatic size and without ticks.
            this.trackBar.AutoSize = false;
            this.trackBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trackBar.LargeChange = 25;
            this.trackBar.Maximum = 200;
            this.trackBar.Minimum = 50;
            this.trackBar.Name = "trackBar";
            this.trackBar.SmallChange = 5;
            this.trackBar.TabIndex = 0;
            this.trackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBar.Value = 100;
            // 
            // lbPercent
            // 
            this.lbPercent.Dock = System.Windows.Forms.DockStyle.Right;
            this.lbPercent.Name = "lbPercent";
            this.lbPercent.Size = new System.Drawing.Size(55, 28);
            this.lbPercent.TabIndex = 1;
            this.lbPercent.Text = "100 %";
            this.lbPercent.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ExcelTrackBarControl
            // 
            this.Controls.Add(this.trackBar);
            this.Controls.Add(this.lbPercent);
            this.Name = "ExcelTrackBarControl";
            this.Size = new System.Drawing.Size(328, 28);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
