namespace DormeVex.Controls
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// One status lamp of the monitor window with its caption below it. The lamp is drawn in
    /// code in the colour of its state (Constants.LEDGray .. LEDRed). In the one-column layout
    /// of the DEC monitor the caption stands right of the lamp.
    /// </summary>
    public class UCLEDBottom : UserControl
    {
        #region Private Datenmember
        /// <summary>
        /// Lamp colours by state: 0 gray, 1 green, 2 yellow, 3 red.
        /// </summary>
        private static readonly Color[] lampColors = { Color.Silver, Color.LimeGreen, Color.Yellow, Color.Red };
        private const int LampSize = 14;
        private int image = Constants.LEDGray;
        private string text = "";
        private bool decMonitorMode = false;
        #endregion

        #region Constructor
        public UCLEDBottom()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                          ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            this.Size = new Size(50, 32);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Lamp state 0 gray, 1 green, 2 yellow, 3 red.
        /// </summary>
        public int SetImage
        {
            get { return this.image; }
            set
            {
                if (value == this.image) return;
                this.image = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Caption of the lamp, drawn in the control's Font.
        /// </summary>
        public string SetText
        {
            get { return this.text; }
            set
            {
                this.text = value == null ? "" : value;
                this.Invalidate();
            }
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Switches to the one-column layout: lamp left, caption right, one row of 26 pixels.
        /// </summary>
        public void SetDecMonitorMode()
        {
            this.decMonitorMode = true;
            this.Size = new Size(100, 26);
            this.Invalidate();
        }
        #endregion

        #region Overrides
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle lamp;
            RectangleF textRect;
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.None;
            if (this.decMonitorMode)
            {
                lamp = new Rectangle(4, (this.Height - LampSize) / 2, LampSize, LampSize);
                textRect = new RectangleF(lamp.Right + 6, 0, this.Width - lamp.Right - 6, this.Height);
                format.Alignment = StringAlignment.Near;
            }
            else
            {
                lamp = new Rectangle((this.Width - LampSize) / 2, 2, LampSize, LampSize);
                textRect = new RectangleF(0, lamp.Bottom, this.Width, this.Height - lamp.Bottom);
                format.Alignment = StringAlignment.Center;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(lampColors[this.image]))
            {
                g.FillEllipse(brush, lamp);
            }
            g.DrawEllipse(Pens.DimGray, lamp);
            using (SolidBrush brush = new SolidBrush(this.ForeColor))
            {
                g.DrawString(this.text, this.Font, brush, textRect, format);
            }
            format.Dispose();
        }
        #endregion
    }
}
