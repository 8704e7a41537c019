namespace DormeVex.Controls
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using DormeVex.Data;

    /// <summary>
    /// Terminal screen for the device's terminal mode. While it is shown, a timer on the UI thread
    /// reads what the device sends from cData.HCSCOM and appends it; typed keys go to the device
    /// unchanged (the device echoes them). The port is opened and closed by the caller around the
    /// terminal dialog; this control never opens it.
    /// </summary>
    public class UCTerminal : UserControl
    {
        #region Private Datenmember
        private CData cData;
        private TextBox tbScreen;
        private Timer tTerminal;
        private bool paused = false;
        #endregion

        #region Constructor
        public UCTerminal(CData _cData)
        {
            cData = _cData;

            tbScreen = new TextBox();
            tbScreen.Multiline = true;
            tbScreen.ReadOnly = true;
            tbScreen.WordWrap = true;
            tbScreen.ScrollBars = ScrollBars.Vertical;
            tbScreen.BackColor = Color.White;
            tbScreen.Font = new Font(FontFamily.GenericMonospace, 9.75f);
            tbScreen.Dock = DockStyle.Fill;
            tbScreen.KeyPress += new KeyPressEventHandler(this.tbScreen_KeyPress);
            this.Controls.Add(tbScreen);

            tTerminal = new Timer();
            tTerminal.Interval = 50;
            tTerminal.Tick += new EventHandler(this.OnTimerTick);
        }
        #endregion

        #region Properties
        /// <summary>
        /// While paused, the port is still read (so nothing piles up), but nothing is shown.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set { paused = value; }
        }
        #endregion

        #region public Methods
        public void ClearScreen()
        {
            tbScreen.Clear();
        }
        #endregion

        #region Overrides
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Reads only while the terminal is on screen; the port belongs to others otherwise.
            tTerminal.Enabled = this.Visible;
            if (this.Visible) tbScreen.Focus();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) tTerminal.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region EventHandler
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (!this.Visible)
            {
                tTerminal.Enabled = false;
                return;
            }
            byte[] buffer = new byte[256];
            StringBuilder text = new StringBuilder();
            int n;
            do
            {
                n = cData.HCSCOM.ReadAvailable(buffer);
                for (int i = 0; i < n; i++)
                {
                    switch (buffer[i])
                    {
                        // LF is dropped; CR ends the line.
                        case 0x0A:
                            break;
                        case 0x0D:
                            text.Append("\r\n");
                            break;
                        case 0x08:
                            // Backspace takes back the last character of the current line.
                            if (text.Length > 0 && text[text.Length - 1] != '\n') text.Length--;
                            else if (text.Length == 0 && !paused && tbScreen.TextLength > 0 && !tbScreen.Text.EndsWith("\n"))
                            {
                                tbScreen.Select(tbScreen.TextLength - 1, 1);
                                tbScreen.SelectedText = "";
                            }
                            break;
                        default:
                            text.Append((char)buffer[i]);
                            break;
                    }
                }
            } while (n == buffer.Length);

            if (paused) return;
            if (text.Length > 0) tbScreen.AppendText(text.ToString());
        }

        private void tbScreen_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keys are sent as single Latin-1 bytes, Enter as CR; the screen shows only the echo.
            e.Handled = true;
            if (e.KeyChar > 0xFF) return;
            byte[] data = new byte[] { (byte)e.KeyChar };
            cData.HCSCOM.bWriteRaw(data, 1);
        }
        #endregion
    }
}
