namespace DormeVex.Controls
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using DormeVex.Data;

    /// <summary>
    /// Keeps the position, size and state of a window between program runs. It restores them when
    /// the window loads and saves them when the window closes, in the user settings
    /// (Einstellungen.ini) under "&lt;form name&gt;.Bounds" and "&lt;form name&gt;.State". It is a
    /// Control only so the designer can place it on the form; it is never visible at run time.
    /// </summary>
    public class FormStateSaver : Control
    {
        #region Private Datenmember
        private CData cData = null;
        private Form formToSave = null;
        /// <summary>
        /// Last bounds of the window in its normal state, kept while it is maximized.
        /// </summary>
        private Rectangle normalBounds = Rectangle.Empty;
        #endregion

        #region Constructor
        public FormStateSaver()
        {
            this.Visible = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Program data. Without it (the window's start failed, or the designer) nothing is
        /// restored or saved.
        /// </summary>
        public CData CData
        {
            get { return this.cData; }
            set { this.cData = value; }
        }

        /// <summary>
        /// The window whose state is kept.
        /// </summary>
        public Form FormToSave
        {
            get { return this.formToSave; }
            set
            {
                if (this.formToSave != null)
                {
                    this.formToSave.Load -= new EventHandler(this.FormToSave_Load);
                    this.formToSave.Move -= new EventHandler(this.FormToSave_Resize);
                    this.formToSave.Resize -= new EventHandler(this.FormToSave_Resize);
                    this.formToSave.FormClosing -= new FormClosingEventHandler(this.FormToSave_FormClosing);
                }
                this.formToSave = value;
                if (this.formToSave != null)
                {
                    this.formToSave.Load += new EventHandler(this.FormToSave_Load);
                    this.formToSave.Move += new EventHandler(this.FormToSave_Resize);
                    this.formToSave.Resize += new EventHandler(this.FormToSave_Resize);
                    // FormClosing comes after the window's Closing handlers (e.g. a quit question);
                    // FormClosed is not used, because Mono does not raise it on Application.Exit.
                    this.formToSave.FormClosing += new FormClosingEventHandler(this.FormToSave_FormClosing);
                }
            }
        }
        #endregion

        #region EventHandler
        private void FormToSave_Load(object sender, EventArgs e)
        {
            if (this.cData == null) return;
            string name = this.formToSave.Name;
            string[] b = UserSettings.Get(name + ".Bounds", "").Split(',');
            int x, y, w, h;
            if (b.Length == 4 &&
                int.TryParse(b[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x) &&
                int.TryParse(b[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y) &&
                int.TryParse(b[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out w) &&
                int.TryParse(b[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out h) &&
                w > 0 && h > 0)
            {
                // The window is pulled onto the screen it overlaps most (or the nearest one) and
                // shrunk to its working area, so it never opens out of sight.
                Rectangle area = Screen.GetWorkingArea(new Rectangle(x, y, w, h));
                w = Math.Min(w, area.Width);
                h = Math.Min(h, area.Height);
                x = Math.Max(area.Left, Math.Min(x, area.Right - w));
                y = Math.Max(area.Top, Math.Min(y, area.Bottom - h));
                this.formToSave.StartPosition = FormStartPosition.Manual;
                this.formToSave.Bounds = new Rectangle(x, y, w, h);
            }
            // A minimized state is never stored, so the window opens normal or maximized.
            if (UserSettings.Get(name + ".State", "") == FormWindowState.Maximized.ToString())
            {
                this.formToSave.WindowState = FormWindowState.Maximized;
            }
        }

        private void FormToSave_Resize(object sender, EventArgs e)
        {
            if (this.formToSave.WindowState == FormWindowState.Normal)
            {
                this.normalBounds = this.formToSave.Bounds;
            }
        }

        private void FormToSave_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing is saved when a handler cancelled the close.
            if (this.cData == null || e.Cancel) return;
            string name = this.formToSave.Name;
            Rectangle r = this.formToSave.WindowState == FormWindowState.Normal ? this.formToSave.Bounds : this.normalBounds;
            if (r.Width > 0 && r.Height > 0)
            {
                UserSettings.Set(name + ".Bounds", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", r.X, r.Y, r.Width, r.Height));
            }
            FormWindowState state = this.formToSave.WindowState;
            UserSettings.Set(name + ".State", (state == FormWindowState.Minimized ? FormWindowState.Normal : state).ToString());
            UserSettings.Save();
        }
        #endregion
    }
}
