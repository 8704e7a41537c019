/*
 * Provides a dialog that queries a device over the serial channel cData.HCSCOM and then sends a
 * firmware file, loaded by SRecordFile, to it through the device's text service menu. When the
 * window is shown, or on request, a background worker sends "@info" (with "@id" as fallback),
 * parses type, version, interface and slot details, and hands the results to the UI thread through
 * BeginInvoke, where ApplyDevice and LoadFile decide whether Start is enabled. Start launches a
 * second worker: Run for current devices (target File0, File1 or the CPU bootloader, including
 * recovery), or RunLegacy for the older protocol that acknowledges each line with a character.
 * StartQuery and the activation link will not start a worker while one is alive, and Start is
 * disabled while a query or run is active. Workers share the rx buffer filled by Poll, stop
 * through CheckCancel on the volatile cancel flag, and report back through Log, Status, Progress
 * and Finished.
 */
using DormeVex.Data;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO.Compression;
using System.Threading;

namespace DormeVex.Forms
{
    /// <summary>
    /// Update of the ZENMEZO device firmware into FILE0, FILE1 or the STM32 via the service menu (@prog).
    /// </summary>
    public class FrmFirmwareUpdate : Form
    {
        /// <summary>
        /// Shared application object. It supplies the port name (ComPort), the serial channel
        /// HCSCOM used by Open, Send and Poll, the translation object, the configured boot password
        /// and the port chooser dialog.
        /// </summary>
        private CData cData;
        /// <summary>
        /// Firmware file from the last LoadFile call. It stays set even when a check blocks it, so
        /// btnStart_Click and SetRunning also test Error and fileOk. ApplyDevice loads it again by
        /// name after every query.
        /// </summary>
        private SRecordFile file;
        /// <summary>
        /// Background thread for a query, update or activation. StartQuery and
        /// lnkActivate_LinkClicked return while it is alive, and btnStart is disabled during a
        /// query or a run.
        /// </summary>
        private Thread worker;
        /// <summary>
        /// Written by the UI thread (Cancel button, closing, port change) and read by the worker
        /// through CheckCancel and the query loops. It is volatile so the worker sees the change
        /// without a lock.
        /// </summary>
        private volatile bool cancel;
        /// <summary>
        /// Fallback language index for T, used when no translation object exists. The constructor
        /// sets 1 if reading the project setting throws.
        /// </summary>
        private int lang;
        /// <summary>
        /// Gray labels beside the File0/File1 buttons that show version and date of those slots as
        /// found by the last query. UpdateInfo empties them while no device is known.
        /// </summary>
        private Label lbFile0Info;
        private Label lbFile1Info;
        private const int TARGET_EXTRA = 22;   // vertical space for the additional target row

        // activation: serial number and App identifier of the connected device (parsed from @info),
        // activation code entered by the user
        private LinkLabel lnkActivate;
        /// <summary>
        /// Added to controls at or below y=130 in the constructor's relayout. Because it is 0, only
        /// the TARGET_EXTRA shift for controls at or below y=240 has an effect.
        /// </summary>
        private const int DEV_EXTRA = 0;
        private const bool ACTIVATION_UI = false;   // activation feature hidden in the user UI

        // device query via @info, without it no update is possible
        private LinkLabel lnkQuery;
        private LinkLabel lnkChange;   // choose another port / device
        /// <summary>
        /// Raised 3D line, 2 pixels high, separating the file area from the connected-device area.
        /// </summary>
        private Label lbSep;
        private Label lbDevHead;
        private Label lbDevice;
        // legacy device (HC12, DAC-4 / DMA-2 without N/NG): old bootloader, character protocol
        private Label lbLegacy;     // hint that only serial update is possible
        private const int LEGACY_ACK_MS = 1000;   // wait up to 1 s for the character acknowledge
        private const int LEGACY_ACK_MISS = 10;     // stop waiting for acknowledges after 10 missing acknowledges
        private const string LEGACY_ACK = "+#*.xX";   // acknowledge characters of the old bootloader
        private Label lbQuerying;       // "device is being queried..." (shown while querying)
        private PictureBox pbQueryWait; // animated dots
        private System.Windows.Forms.Timer tmQueryWait;      // ticks the dots during a device query
        /// <summary>
        /// Advanced by tmQueryWait on each tick. pbQueryWait_Paint takes it modulo WAIT_DOTS to
        /// choose the bright dot.
        /// </summary>
        private int queryWaitStep = 0;
        /// <summary>
        /// Number of dots in the wait animation, drawn 10 pixels apart so that they fill the
        /// 80-pixel pbQueryWait.
        /// </summary>
        private const int WAIT_DOTS = 8;
        private const int INFO_FIRST_MS = 1500;   // "@info" must show "File info" within this time
        /// <summary>
        /// True from StartQuery until QueryDevice is done with the port. lnkChange and FormClosing
        /// use it to cancel a query without asking, while a running update is not interrupted.
        /// </summary>
        private volatile bool querying = false;

        // main window
        private TextBox tbFile;
        private Button btnBrowse;
        private Label lbInfo;
        private GroupBox gbTarget;
        private RadioButton rbFile0;
        private RadioButton rbFile1;
        private RadioButton rbSTM;
        private CheckBox cbActivate;
        private Label lbDelay;
        private NumericUpDown nudDelay;
        /// <summary>
        /// Programming bar, driven from the worker through Progress by SendFile or SendFileLegacy.
        /// </summary>
        private ProgressBar progress;
        private ProgressBar progErase;     // erase progress of the flash
        private Label lbErase;
        private Label lbProg;
        private Label lbErasePct;
        private Label lbProgPct;
        private LinkLabel lnkDetails;   // expands/collapses the protocol details
        /// <summary>
        /// Pixels added or removed by ShowDetails when the log is shown or hidden; it is also the
        /// log box's initial height.
        /// </summary>
        private const int LOG_HEIGHT = 222;
        private const int STM_ERASE_DOTS = 8;   // the bootloader prints 8 dots while erasing the CPU flash

        private Label lbStatus;
        private TextBox tbLog;
        private Button btnStart;
        private Button btnCancel;
        private Button btnClose;

        // received characters (filled by Poll)
        private StringBuilder rx = new StringBuilder();

        /// <summary>
        /// Finished sets it to true after any successful update or activation and nothing resets
        /// it, so it tells whether at least one run in this dialog succeeded.
        /// </summary>
        public bool UpdateSucceeded
        {
            get;
            private set;
        }

        // activation: visible only while the connected device requires one
        private bool NeedsActivation
        {
            // Returns false, so UpdateInfo keeps lnkActivate hidden and adds no activation line,
            // and Finished appends no activation hint.
            get { return false; }
        }

        // legacy device types (serial update, old protocol)
        private static bool IsLegacyType(string type)
        {
            // Null counts as not legacy.
            if (type == null)
            {
                return false;
            }
            // Legacy requires an exact match after trimming and upper-casing: " dma-2" is legacy,
            // "DMA-2(A)" is not. Since IsDACType and IsDMAType require "(A)" or "ER9.3-NG", legacy
            // types and update types never overlap.
            string normalized = type.Trim().ToUpper();
            return normalized == "DAC-4" || normalized == "DMA-2";
        }

        // device types that can be updated: DAC-4(A), ER9.3-NG and DMA-2(A)
        public static bool IsUpdateDevice(string type)
        {
            // Legacy types are not included here; ApplyDevice adds them separately when it
            // computes deviceOk.
            return IsDACType(type) || IsDMAType(type);
        }

        // DAC-4...(A) and ER9.3-NG
        private static bool IsDACType(string type)
        {
            if (type == null)
            {
                return false;
            }
            string normalized = type.Trim().ToUpper();
            // Example: " dac-4 (a) " becomes "DAC-4 (A)" and matches; plain "DAC-4" has no "(A)"
            // and does not match; anything starting with "ER9.3-NG" matches whatever follows.
            return (normalized.StartsWith("DAC-4") && normalized.Contains("(A)"))
                || normalized.StartsWith("ER9.3-NG");
        }

        // DMA-2(A)
        private static bool IsDMAType(string type)
        {
            if (type == null)
            {
                return false;
            }
            string normalized = type.Trim().ToUpper();
            // Needs both the "DMA-2" prefix and "(A)" anywhere in the text, so "DMA-2 (A)" matches
            // and "DMA-2" alone does not.
            return normalized.StartsWith("DMA-2") && normalized.Contains("(A)");
        }

        /// <summary>
        /// Translation via the ZENMEZO translation, otherwise language switch
        /// (lang: 0 = English, 1 = German, 2 = French, taken from cData.ProjectSettings.projectLanguage).
        /// </summary>
        private string T(string key, string en, string de, string fr)
        {
            // If a translation object is present it takes precedence and receives all three texts.
            // Only without it is lang used, and any value other than 1 or 2 gives English.
            if (cData != null && cData.translationZENMEZO != null)
            {
                return cData.translationZENMEZO.Text(key, en, de, fr);
            }
            if (lang == 1)
            {
                return de;
            }
            if (lang == 2)
            {
                return fr;
            }
            return en;
        }

        private string deviceType = "";     // device type of the connected device (saved after a device query)
        private bool deviceDMA = false;       // connected device is a DMA-2
        // result of the device query (@info)
        private bool fileOk = false;          // a valid file is loaded
        private bool deviceKnown = false;     // a device query already finished (connected version is checked)
        private bool deviceOk = false;        // connected device can be updated (DAC-4(A) / DMA-2(A), also legacy)
        private string connectedVersion = ""; // firmware version of the connected device
        private string connectedInterface = "";     // active communication interface of the connected device (USB/UART)
        private bool deviceInBootloader = false;    // last device query: the device answers with the STM bootloader (no valid firmware) - recovery possible

        private bool interfaceBlock = false;   // transfer stopped because the interface of the file does not match the device
        private string connectedDate = "";    // firmware date of the connected device (@info: "Date: ... Time: ...")
        private string connectedApp = "";     // ID of the firmware in the connected device (@info: "App :"), part of the activation
        private string file0Info = "";       // version + date of the firmware in FILE0 (@info: "File info file0")
        private string file1Info = "";       // version + date of the firmware in FILE1
        private string connectedSerial = "";

        private bool deviceLegacy = false;    // connected device is a legacy device DAC-4 / DMA-2 without N/NG (HC12, old protocol)
        private volatile bool legacyCritical = false;  // flash is erased / data being sent - cancel and port loss are dangerous
        /// <summary>
        /// Whether the protocol log is expanded; ShowDetails compares the requested state with it
        /// and returns early when they are the same.
        /// </summary>
        private bool detailsShown = false;
        /// <summary>
        /// Two-line file description built by LoadFile and shown in lbInfo by UpdateInfo; empty
        /// means no file has been chosen.
        /// </summary>
        private string fileInfo = "";
        /// <summary>
        /// SendActivation sets it to false just before Finished; Finished resets it to true after
        /// each run.
        /// </summary>
        private bool finishWithActivationHint = true;     // false for the activation transfer itself (no second dialog)

        public FrmFirmwareUpdate(CData _cData)
        {
            cData = _cData;
            try
            {
                // Any exception while reading the project setting falls back to lang 1.
                lang = cData.ProjectSettings.projectLanguage;
            }
            catch
            {
                lang = 1;
            }
            // BuildUI lays everything out at base coordinates with the log already collapsed. The
            // code below then makes room for the extra target row and adds the device area above
            // it.
            BuildUI();

            // additional target row: enlarge the window and move the controls below the target box
            Size minSize = this.MinimumSize;
            // The size limits are lifted first. Otherwise the MaximumSize that BuildUI left
            // (height locked while the log is hidden) would stop the ClientSize increase.
            this.MaximumSize = Size.Empty;
            this.MinimumSize = new Size(minSize.Width, 0);
            int extra = TARGET_EXTRA;
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + extra);
            foreach (Control ctl in this.Controls)
            {
                // Example: lbDelay at y=250 gets 0 + 22 and moves to y=272. gbTarget at y=134 only
                // gets DEV_EXTRA, which is 0, so it is skipped.
                int shift = (ctl.Top >= 130 ? DEV_EXTRA : 0) + (ctl.Top >= 240 ? TARGET_EXTRA : 0);
                if (shift == 0)
                {
                    continue;
                }
                // Controls anchored only to the bottom have already followed the ClientSize
                // increase and are left alone. A control anchored top and bottom has already grown
                // with the form, so it is moved down and shortened by the same amount, keeping its
                // bottom edge.
                if ((ctl.Anchor & AnchorStyles.Bottom) == 0)
                {
                    ctl.Top += shift;
                }
                else if ((ctl.Anchor & AnchorStyles.Top) != 0)
                {
                    ctl.SetBounds(ctl.Left, ctl.Top + shift, ctl.Width, ctl.Height - shift);
                }
            }
            if (!detailsShown)
            {
                // With the log collapsed the height is locked again through MaximumSize while the
                // width stays free; MinimumSize below then pins the same height.
                this.MaximumSize = new Size(Math.Max(this.Width, SystemInformation.VirtualScreen.Width), this.Height);
            }
            this.MinimumSize = new Size(minSize.Width, detailsShown ? minSize.Height + extra : this.Height);

            // connected device
            lbSep = new Label();
            lbSep.AutoSize = false;
            lbSep.BorderStyle = BorderStyle.Fixed3D;
            // Placed at y=84, between the file information and the device heading at y=94.
            lbSep.Location = new Point(12, 84);
            lbSep.Size = new Size(656, 2);
            lbSep.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lbDevHead = new Label();
            lbDevHead.Text = T("FwUpdConnectedDevice", "Connected device", "Angeschlossenes Gerät", "Composant connecté");
            lbDevHead.Font = new Font(this.Font, FontStyle.Bold);
            lbDevHead.AutoSize = true;
            lbDevHead.Location = new Point(12, 94);

            lnkQuery = new LinkLabel();
            lnkQuery.Text = T("FwUpdQueryDevice", "Query device", "Gerät abfragen", "Interroger le composant");
            lnkQuery.AutoSize = true;
            lnkQuery.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lnkQuery.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkQuery_LinkClicked);

            lbDevice = new Label();
            lbDevice.AutoSize = false;
            lbDevice.AutoEllipsis = true;
            lbDevice.Location = new Point(12, 112);
            lbDevice.Size = new Size(656, 20);
            lbDevice.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            this.Controls.AddRange(new Control[] { lbSep, lbDevHead, lnkQuery, lbDevice });

            // Covers the target box area, which ApplyDevice hides for legacy devices, so the
            // legacy warning appears in its place.
            lbLegacy = new Label();
            lbLegacy.AutoSize = false;
            lbLegacy.Location = new Point(gbTarget.Left, gbTarget.Top + 8);
            lbLegacy.Size = new Size(gbTarget.Width, gbTarget.Height - 8);
            lbLegacy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lbLegacy.Visible = false;
            lbLegacy.Text = T("FwUpdLegacyDeviceHC12UpdateVia",
                "Legacy device (HC12): update via the serial interface, duration approx. 2 to 5 minutes.\r\nDo not interrupt the transfer and do not switch off the device - otherwise it can only be repaired by ZENMEZO.",
                "Altgerät (HC12): Update über die serielle Schnittstelle, Dauer ca. 2 bis 5 Minuten.\r\nÜbertragung nicht unterbrechen und Gerät nicht ausschalten - sonst nur noch Reparatur bei ZENMEZO möglich.",
                "Ancien composant (HC12) : mise à jour via l'interface série, durée env. 2 à 5 minutes.\r\nNe pas interrompre le transfert ni éteindre le composant - sinon réparation uniquement chez ZENMEZO.");
            this.Controls.Add(lbLegacy);

            // The wait animation and the "querying" text also sit in the target box area;
            // SetQueryWait hides gbTarget while they are visible.
            pbQueryWait = new PictureBox();
            pbQueryWait.Location = new Point(gbTarget.Left + 2, gbTarget.Top + 14);
            pbQueryWait.Size = new Size(80, 12);
            pbQueryWait.Visible = false;
            pbQueryWait.Paint += new PaintEventHandler(pbQueryWait_Paint);

            lbQuerying = new Label();
            lbQuerying.AutoSize = true;
            lbQuerying.Location = new Point(pbQueryWait.Right + 8, gbTarget.Top + 11);
            lbQuerying.Text = T("FwUpdQueryingDevice", "Querying device...", "Gerät wird abgefragt ...", "Interrogation du composant...");
            lbQuerying.Visible = false;

            // A Forms timer, so Tick runs on the UI thread and can touch pbQueryWait directly.
            // Each Invalidate makes pbQueryWait_Paint redraw with the next step.
            tmQueryWait = new System.Windows.Forms.Timer();
            tmQueryWait.Interval = 120;
            tmQueryWait.Tick += new EventHandler((object s, EventArgs ev) =>
            {
                queryWaitStep++;
                pbQueryWait.Invalidate();
            });
            this.Controls.Add(pbQueryWait);
            this.Controls.Add(lbQuerying);

            // Right-aligned to the client width after the resize above. lnkChange and lnkActivate
            // are then placed to its left, 20 pixels apart, each using its preferred width.
            lnkQuery.Location = new Point(ClientSize.Width - 12 - lnkQuery.PreferredWidth, 94);

            lnkChange = new LinkLabel();
            lnkChange.Text = T("FwUpdChangeDevice", "Change device...", "Gerät wechseln ...", "Changer de composant...");
            lnkChange.AutoSize = true;
            lnkChange.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lnkChange.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkChange_LinkClicked);
            this.Controls.Add(lnkChange);
            lnkChange.Location = new Point(lnkQuery.Left - 20 - lnkChange.PreferredWidth, 94);

            lnkActivate = new LinkLabel();
            lnkActivate.Text = T("FwUpdEnterActivationCode", "Enter activation code...", "Aktivierungscode eingeben ...", "Saisir le code d'activation...");
            lnkActivate.AutoSize = true;
            lnkActivate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lnkActivate.Visible = false;
            lnkActivate.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkActivate_LinkClicked);
            this.Controls.Add(lnkActivate);
            lnkActivate.Location = new Point(lnkChange.Left - 20 - lnkActivate.PreferredWidth, 94);

            // The first query starts only once the window is visible, so the wait animation can be
            // seen and the form has the window handle that the worker's BeginInvoke calls need.
            Shown += new EventHandler(Frm_Shown);
            // Shows "not queried" and "No file selected" until a query or LoadFile provides data.
            UpdateInfo();
        }

        private void Frm_Shown(object sender, EventArgs e)
        {
            StartQuery();
        }

        private void lnkQuery_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            StartQuery();
        }

        private void lnkChange_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A running update or activation blocks the port change. Only a query is cancelled,
            // and the join waits at most 3 s for it to close the port.
            if (worker != null && worker.IsAlive)
            {
                if (!querying)
                {
                    return;
                }
                cancel = true;
                worker.Join(3000);
            }
            try
            {
                // Errors from the port chooser are ignored; the device is queried again in any
                // case, on whatever ComPort is set afterwards.
                cData.dlgFrmChoosePort.StartPosition = FormStartPosition.CenterParent;
                cData.dlgFrmChoosePort.FillComboBox();
                cData.dlgFrmChoosePort.ShowDialog(this);
            }
            catch (Exception)
            {
            }
            // Old device data must not apply to the new port, so the display falls back to "not
            // queried" before the new query starts.
            deviceKnown = false;
            UpdateInfo();
            StartQuery();
        }

        private void StartQuery()
        {
            // Ignored while any worker runs, whether a query, an update or an activation.
            if (worker != null && worker.IsAlive)
            {
                return;
            }
            // Clears cancel left from an earlier run and sets querying before the thread starts,
            // so lnkChange and FormClosing already treat this as a query they may cancel.
            cancel = false;
            querying = true;
            btnStart.Enabled = false;
            lnkQuery.Enabled = false;
            SetQueryWait(true);
            lbStatus.ForeColor = SystemColors.ControlText;
            lbStatus.Text = T("FwUpdQueryingDevice", "Querying device...", "Gerät wird abgefragt...", "Interrogation du composant...");
            // As a background thread it does not keep the process alive while it is still waiting
            // on the port.
            worker = new Thread(new ThreadStart(QueryDevice));
            worker.IsBackground = true;
            worker.Start();
        }

        private void SetQueryWait(bool on)
        {
            if (on)
            {
                // The target box is hidden during the query; ApplyDevice afterwards shows either
                // it or lbLegacy.
                gbTarget.Visible = false;
                lbLegacy.Visible = false;
                queryWaitStep = 0;
                tmQueryWait.Start();
            }
            else
            {
                tmQueryWait.Stop();
            }
            pbQueryWait.Visible = on;
            lbQuerying.Visible = on;
            this.UseWaitCursor = on;
            if (on)
            {
                // The form shows the wait cursor, but Browse and Close keep the normal one because
                // they remain usable during a query (closing cancels it).
                btnBrowse.UseWaitCursor = false;
                btnClose.UseWaitCursor = false;
            }
        }

        private void pbQueryWait_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Example: queryWaitStep 10 gives head 2. Dot 2 gets alpha 255, dot 1 (offset 7) 150,
            // dot 0 (offset 6) 90, and all others 40, so a bright dot moves right with a fading
            // tail.
            int head = queryWaitStep % WAIT_DOTS;
            for (int i = 0; i < WAIT_DOTS; i++)
            {
                int alpha;
                switch ((i - head + WAIT_DOTS) % WAIT_DOTS)
                {
                    case 0:
                        alpha = 255;
                        break;
                    case 7:
                        alpha = 150;
                        break;
                    case 6:
                        alpha = 90;
                        break;
                    default:
                        alpha = 40;
                        break;
                }
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, 0, 90, 170)))
                {
                    // Dot i is 7 pixels wide at x = 10*i + 1, so dot 7 ends at x = 78 inside the
                    // 80-pixel box.
                    e.Graphics.FillEllipse(brush, i * 10 + 1, 2, 7, 7);
                }
            }
        }

        // worker thread: @info (and @id as fallback) of the connected device
        private void QueryDevice()
        {
            // All results are collected in locals and copied into the form's fields only at the
            // end, on the UI thread inside BeginInvoke.
            string type = "";
            string version = "";
            string date = "";
            string app = "";
            string serial = "";
            string info = "";
            string itf = "";
            string received = "";
            string activ = "";
            bool ok = false;
            try
            {
                // Open throws AbortException if the port cannot be opened; the catch below then
                // treats the query as unanswered. The bare CR and the discarded reply keep
                // leftover output or a pending prompt out of the @info answer.
                rx.Length = 0;
                Open();
                Thread.Sleep(100);
                Poll();
                Send("\r");
                Thread.Sleep(250);
                Poll();
                rx.Length = 0;
                Send("@info\r");
                // Up to 4 s for the whole reply. firstEnd and lastRx allow an earlier exit when
                // the device stays silent.
                DateTime end = DateTime.Now.AddMilliseconds(4000);
                DateTime firstEnd = DateTime.Now.AddMilliseconds(INFO_FIRST_MS);
                DateTime lastRx = DateTime.Now;
                int lastLength = 0;
                while (DateTime.Now < end && !cancel)
                {
                    Thread.Sleep(50);
                    Poll();
                    if (rx.Length != lastLength)
                    {
                        lastLength = rx.Length;
                        lastRx = DateTime.Now;
                    }
                    string text = rx.ToString().ToLower();
                    // The reply ends with text containing "to finish"; breaking there saves
                    // waiting the full 4 s.
                    if (text.Contains("to finish"))
                    {
                        break;
                    }
                    // Early exit: after 1.5 s, with no "file info" received and no new byte for
                    // 1.2 s. Example: a silent device has lastRx from the loop start, so the first
                    // check after 1.5 s finds more than 1.2 s of silence and stops.
                    if (DateTime.Now > firstEnd && !text.Contains("file info") && (DateTime.Now - lastRx).TotalMilliseconds > 1200)
                    {
                        break;
                    }
                }
                string answer = rx.ToString();
                // Only this first answer goes into received; the bootloader detection later
                // searches it together with whatever rx then holds.
                received += answer;
                // A CR is sent after the reply and any further output is polled, which also writes
                // it to the log.
                Send("\r");
                Thread.Sleep(200);
                Poll();

                // The CPU firmware heading marks a valid reply. All keys are searched from that
                // heading on, so the same keys in earlier text are ignored.
                int pos = answer.IndexOf("File info STM32 firmware", StringComparison.OrdinalIgnoreCase);
                info = pos >= 0 ? answer : "";
                if (pos >= 0)
                {
                    type = InfoLine(answer, pos, "Type:");
                    version = InfoLine(answer, pos, "Version:");
                    // Date and time are joined with two spaces; if both are missing, Trim leaves
                    // an empty string.
                    date = (InfoLine(answer, pos, "Date:") + "  " + InfoLine(answer, pos, "Time:")).Trim();
                    app = InfoLine(answer, pos, "App :");
                    // Both spellings, "App :" and "App:", are accepted.
                    if (app == "")
                    {
                        app = InfoLine(answer, pos, "App:");
                    }
                    activ = InfoLine(answer, pos, "Activ:");
                    itf = NormInterface(InfoLine(answer, pos, "Interface:"));
                    // The reply counts as valid only if a Type line was found.
                    ok = type != "";
                }

                // fallback: @id
                if (!ok && !cancel)
                {
                    // An @id reply is taken to be a line with at least six '>'-separated fields;
                    // the loop polls for up to 2 s until such a line appears.
                    rx.Length = 0;
                    Send("@id\r");
                    DateTime idEnd = DateTime.Now.AddMilliseconds(2000);
                    string idLine = null;
                    while (DateTime.Now < idEnd && idLine == null && !cancel)
                    {
                        Thread.Sleep(50);
                        Poll();
                        // Poll already drops LF, so splitting on CR alone would separate the lines
                        // too; empty pieces simply fail the field count.
                        foreach (string line in rx.ToString().Split(new char[] { '\r', '\n' }))
                        {
                            if (line.Split(new char[] { '>' }).Length >= 6)
                            {
                                idLine = line;
                                break;
                            }
                        }
                    }
                    if (idLine != null)
                    {
                        // Waits 100 ms before parsing the line already found.
                        Thread.Sleep(100);
                        // Fields are taken by position. For a line a>T>b>S>1,5>c the type is "T",
                        // the serial "S" and the version "1.5", the comma having been turned into
                        // a dot.
                        string[] parts = idLine.Split(new char[] { '>' });
                        type = parts[1].Trim();
                        try
                        {
                            // PatchDeviceType may replace the raw type string; an empty result or
                            // an exception keeps the raw one.
                            string patched = cData.PatchDeviceType(type);
                            if (!string.IsNullOrEmpty(patched))
                            {
                                type = patched;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        version = parts[4].Trim().Replace(',', '.');
                        serial = parts[3].Trim();
                        ok = type != "";
                    }
                }

                // second @info after the device answered @id
                if (ok && !cancel && pos < 0 && !IsLegacyType(type))
                {
                    Log(Environment.NewLine + "[@info 2]" + Environment.NewLine);
                    Send("\r");
                    Thread.Sleep(300);
                    Poll();
                    rx.Length = 0;
                    Send("@info\r");
                    DateTime end2 = DateTime.Now.AddMilliseconds(5000);
                    while (DateTime.Now < end2 && !cancel)
                    {
                        Thread.Sleep(50);
                        Poll();
                        if (rx.ToString().ToLower().Contains("to finish"))
                        {
                            break;
                        }
                    }
                    string answer2 = rx.ToString();
                    Send("\r");
                    Thread.Sleep(200);
                    Poll();
                    int pos2 = answer2.IndexOf("File info STM32 firmware", StringComparison.OrdinalIgnoreCase);
                    if (pos2 >= 0 && InfoLine(answer2, pos2, "Type:") != "")
                    {
                        type = InfoLine(answer2, pos2, "Type:");
                        version = InfoLine(answer2, pos2, "Version:");
                        date = (InfoLine(answer2, pos2, "Date:") + "  " + InfoLine(answer2, pos2, "Time:")).Trim();
                        app = InfoLine(answer2, pos2, "App :");
                        if (app == "")
                        {
                            app = InfoLine(answer2, pos2, "App:");
                        }
                        activ = InfoLine(answer2, pos2, "Activ:");
                        info = answer2;
                    }
                }

                // serial number via @id (part of the activation)
                if (ok && app != "" && app != "0" && serial == "" && !cancel)
                {
                    Thread.Sleep(200);
                    Poll();
                    rx.Length = 0;
                    Send("@id\r");
                    DateTime idEnd2 = DateTime.Now.AddMilliseconds(2000);
                    while (DateTime.Now < idEnd2 && serial == "" && !cancel)
                    {
                        Thread.Sleep(50);
                        Poll();
                        foreach (string line in rx.ToString().Split(new char[] { '\r', '\n' }))
                        {
                            string[] parts = line.Split(new char[] { '>' });
                            if (parts.Length >= 6)
                            {
                                serial = parts[3].Trim();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including the AbortException from Open, counts as no answer; the
                // finally block closes the port in every case.
                ok = false;
            }
            finally
            {
                try
                {
                    cData.HCSCOM.Close();
                }
                catch (Exception)
                {
                }
            }

            // querying is cleared before the UI update, so from here FormClosing and lnkChange no
            // longer cancel. After a cancel, or once the form is disposed, the UI state is left
            // untouched.
            querying = false;
            if (this.IsDisposed || cancel)
            {
                return;
            }
            try
            {
                string d = ok ? date : "";
                string a = ok ? app : "";
                string act = ok ? activ : "";
                // FileSection reads the full @info text kept in info. On the @id path that text is
                // empty unless the second @info succeeded.
                string f0 = ok ? FileSection(info, "file0") : "";
                string f1 = ok ? FileSection(info, "file1") : "";
                string sn = ok ? serial : "";
                string itfResult = ok ? itf : "";
                string all = received + " " + rx.ToString();
                string allLower = all.ToLower();
                // Splitting on '.' gives one part more than there are dots: "a..b.." gives 5
                // parts, so dots is 4.
                int dots = all.Split(new char[] { '.' }).Length - 1;
                // Bootloader detection applies only when no valid reply was parsed. Any of the
                // listed markers, or at least 4 dots anywhere in the received text, counts.
                bool boot = !ok && (allLower.Contains("boot from file") || allLower.Contains("st flash")
                    || allLower.Contains("secure:") || allLower.Contains("download txt")
                    || allLower.Contains("no firmware") || allLower.Contains("no valid")
                    || allLower.Contains("activation refused") || allLower.Contains("file not secured")
                    || dots >= 4);
                // The fields are written on the UI thread, then ApplyDevice updates the controls.
                // An exception from BeginInvoke is ignored.
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    deviceInBootloader = boot;
                    connectedInterface = itfResult;
                    connectedDate = d;
                    connectedApp = a;
                    connectedSerial = sn;
                    file0Info = f0;
                    file1Info = f1;
                    if (ok)
                    {
                        try
                        {
                            // The App state is passed on only for a valid reply; an exception from
                            // SetAppState does not stop the display update.
                            cData.zenmezoAppl.SetAppState(a, act);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    ApplyDevice(ok, type, version);
                }));
            }
            catch (Exception)
            {
            }
        }

        // version + date of a firmware file section in the @info output
        private string FileSection(string s, string name)
        {
            // A null or empty @info text gives an empty slot description.
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            int start = s.IndexOf("File info " + name + " firmware", StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return "";
            }
            // The next heading is searched from start + 10, the length of "File info ", so the
            // section's own heading is not found again. A "Press any key" before that next heading
            // ends the section sooner.
            int end = s.IndexOf("File info", start + 10, StringComparison.OrdinalIgnoreCase);
            int press = s.IndexOf("Press any key", start, StringComparison.OrdinalIgnoreCase);
            if (end < 0 || (press >= 0 && press < end))
            {
                end = press;
            }
            string section = end > start ? s.Substring(start, end - start) : s.Substring(start);
            // A section that contains "Error:" is shown as an empty slot, without a version.
            if (section.IndexOf("Error:", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return T("FwUpdFileEmpty", "empty (no firmware)", "leer", "vide");
            }
            string version = InfoLine(section, 0, "Version:");
            string date = (InfoLine(section, 0, "Date:") + "  " + InfoLine(section, 0, "Time:")).Trim();
            // Example: version "1.2" and date "d  t" give "1.2   d  t". With neither present the
            // result is empty.
            return (version + "   " + date).Trim();
        }

        private static string NormInterface(string s)
        {
            if (s == null)
            {
                return "";
            }
            // USB is tested first, so a text that names both gives "USB". Anything else gives "",
            // which LoadFile and Run treat as unknown and do not compare.
            string upper = s.ToUpper();
            if (upper.Contains("USB"))
            {
                return "USB";
            }
            if (upper.Contains("UART"))
            {
                return "UART";
            }
            return "";
        }

        // rest of the line behind key (searched from position from)
        private static string InfoLine(string s, int from, string key)
        {
            // The search ignores case. Example: s = "Type: X\r\n" with key "Type:" gives "X". A
            // missing key gives "", and if no line end follows, the rest of the string is taken.
            int start = s.IndexOf(key, from, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
            {
                return "";
            }
            start += key.Length;
            int end = s.IndexOfAny(new char[] { '\r', '\n' }, start);
            return (end > start ? s.Substring(start, end - start) : s.Substring(start)).Trim();
        }

        private void ApplyDevice(bool ok, string type, string version)
        {
            // Runs on the UI thread after every query, successful or not, and ends the wait
            // animation first.
            SetQueryWait(false);
            deviceKnown = ok;
            deviceType = ok ? type : "";
            connectedVersion = ok ? version : "";
            deviceLegacy = ok && IsLegacyType(deviceType);
            // IsDMAType needs "(A)", so a legacy DMA device is recognised by the "DMA" prefix of
            // its type instead.
            deviceDMA = IsDMAType(deviceType) || (deviceLegacy && deviceType.ToUpper().StartsWith("DMA"));
            deviceOk = ok && (IsUpdateDevice(deviceType) || deviceLegacy);
            // A DMA device only allows the CPU target, so the slot buttons are disabled and the
            // CPU target is selected.
            rbFile0.Enabled = !deviceDMA;
            rbFile1.Enabled = !deviceDMA;
            if (deviceDMA)
            {
                rbSTM.Checked = true;
            }
            gbTarget.Visible = !deviceLegacy;
            lbLegacy.Visible = deviceLegacy;
            // Legacy updates get at least 1 ms between lines: a delay of 0 is raised to 1, and a
            // larger value set by the user is kept.
            if (deviceLegacy && nudDelay.Value == 0)
            {
                nudDelay.Value = 1;
            }
            lnkQuery.Enabled = true;
            // SetRunning(false) enables the controls again. Its Start rule needs fileOk and
            // deviceOk; the LoadFile call below can also enable Start for the bootloader case.
            SetRunning(false);
            // Status priority: bootloader recovery, then no answer, then an unsupported type, and
            // otherwise an empty status.
            if (!ok && deviceInBootloader)
            {
                rbSTM.Checked = true;
                rbFile0.Enabled = false;
                rbFile1.Enabled = false;
                lbStatus.ForeColor = Color.DarkOrange;
                lbStatus.Text = T("FwUpdDeviceInBootloaderRecovery",
                    "Device is in the bootloader (no valid firmware). Recovery: choose a valid file and press Start.",
                    "Gerät ist im Bootloader (keine gültige Firmware). Recovery: gültige Datei wählen und Starten.",
                    "Le composant est dans le bootloader (pas de firmware valide). Récupération : choisir un fichier valide et démarrer.");
            }
            else if (!ok)
            {
                lbStatus.ForeColor = Color.Red;
                lbStatus.Text = T("FwUpdDeviceDoesNotAnswerInfo",
                    "Device does not answer (\"@info\" / \"@id\"). Check connection, then query again.",
                    "Gerät antwortet nicht (\"@info\" / \"@id\"). Verbindung prüfen, dann erneut abfragen.",
                    "Le composant ne répond pas (\"@info\" / \"@id\"). Vérifier la connexion.");
            }
            else if (!deviceOk)
            {
                lbStatus.ForeColor = Color.Red;
                lbStatus.Text = T("FwUpdFirmwareUpdateOnlyForDAC",
                    "Firmware update only for DAC-4(A), DMA-2(A) and the legacy devices DAC-4 / DMA-2.",
                    "Firmware-Update nur für DAC-4(A), DMA-2(A) und die Altgeräte DAC-4 / DMA-2.",
                    "Mise à jour uniquement pour DAC-4(A), DMA-2(A) et les anciens DAC-4 / DMA-2.");
            }
            else
            {
                lbStatus.ForeColor = SystemColors.ControlText;
                lbStatus.Text = "";
            }
            if (file != null)
            {
                // The loaded file is checked again against the new device data, which can enable
                // Start or block it.
                LoadFile(file.FileName);
            }
            UpdateInfo();
        }

        private void UpdateInfo()
        {
            // Example: type "T", version "2.1", date "d  t" and port "COM4" give "T    Version 2.1
            // d  t   (COM4)". The legacy note, when needed, comes before the port.
            string text = deviceKnown
                ? deviceType + "    " + T("FwUpdVersion", "Version ", "Version ", "Version ") + connectedVersion
                : T("FwUpdNotQueried", "not queried", "nicht abgefragt", "non interrogé");
            if (deviceKnown && connectedDate != "")
            {
                text = text + "    " + connectedDate;
            }
            if (lnkActivate != null)
            {
                lnkActivate.Visible = NeedsActivation;
            }
            if (deviceKnown && deviceLegacy)
            {
                text = text + "    " + T("FwUpdLegacyDeviceHC12Serial", "(legacy device HC12, serial)", "(Altgerät HC12, seriell)", "(ancien composant HC12, série)");
            }
            lbInfo.Text = fileInfo == "" ? T("FwUpdNoFileSelected", "No file selected.", "Keine Datei gewählt.", "Aucun fichier sélectionné.") : fileInfo;
            string port = "";
            try
            {
                // Reading ComPort may throw; the port part is then left out.
                port = cData.ComPort;
            }
            catch (Exception)
            {
                port = "";
            }
            if (!string.IsNullOrEmpty(port))
            {
                text = text + "   (" + port + ")";
            }
            if (NeedsActivation)
            {
                text = text + "\r\nApp " + connectedApp + " - " + T("FwUpdActivationRequired", "activation code required", "Aktivierungscode erforderlich", "code d'activation requis");
            }
            lbDevice.Text = text;
            if (lbFile0Info != null)
            {
                // Slot details are shown only while a successful query result is present.
                lbFile0Info.Text = deviceKnown ? file0Info : "";
                lbFile1Info.Text = deviceKnown ? file1Info : "";
            }
        }

        private void BuildUI()
        {
            this.Text = T("FwUpdFirmwareUpdate", "Firmware update", "Firmware-Update", "Mise à jour du firmware");
            // Base client size 680 x 664, which includes the 222-pixel log. ShowDetails(false) at
            // the end takes that height off again.
            ClientSize = new Size(680, 664);
            this.MinimumSize = new Size(560, 300);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            this.Font = new Font("Segoe UI", 9f);

            Label lbFileHead = new Label();
            lbFileHead.Text = T("FwUpdFirmwareFile", "Firmware file:", "Firmware-Datei:", "Fichier firmware :");
            lbFileHead.Location = new Point(12, 15);
            lbFileHead.AutoSize = true;

            tbFile = new TextBox();
            tbFile.Location = new Point(110, 12);
            tbFile.Size = new Size(440, 23);
            tbFile.ReadOnly = true;
            tbFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            btnBrowse = new Button();
            btnBrowse.Text = T("FwUpdBrowse", "Browse...", "Durchsuchen...", "Parcourir...");
            btnBrowse.Location = new Point(558, 11);
            btnBrowse.Size = new Size(110, 25);
            btnBrowse.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBrowse.Click += new EventHandler(btnBrowse_Click);

            lbInfo = new Label();
            lbInfo.Location = new Point(110, 42);
            lbInfo.Size = new Size(558, 36);
            lbInfo.AutoEllipsis = true;
            lbInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lbInfo.Text = "";

            gbTarget = new GroupBox();
            gbTarget.Text = T("FwUpdTarget", "Target", "Ziel", "Destination");
            gbTarget.Location = new Point(12, 134);
            gbTarget.Size = new Size(656, 126);
            gbTarget.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            rbSTM = new RadioButton();
            rbSTM.Text = T("FwUpdSTMActiveFirmwareViaBootloader", "CPU (active firmware, via bootloader)", "CPU (aktive Firmware, über Bootloader)", "CPU (firmware actif, via bootloader)");
            rbSTM.Location = new Point(12, 22);
            rbSTM.AutoSize = true;
            // The CPU target is the default, so Target_Changed leaves cbActivate disabled at
            // first.
            rbSTM.Checked = true;

            rbFile0 = new RadioButton();
            rbFile0.Text = "File0";
            rbFile0.Location = new Point(12, 46);
            rbFile0.AutoSize = true;

            rbFile1 = new RadioButton();
            rbFile1.Text = "File1";
            rbFile1.Location = new Point(12, 70);
            rbFile1.AutoSize = true;

            cbActivate = new CheckBox();
            cbActivate.Text = T("FwUpdActivateFile0File1AfterwardsCopy", "Activate File0/File1 afterwards (copy to CPU)", "File0/File1 danach aktivieren (in die CPU kopieren)", "Activer File0/File1 ensuite (copie vers CPU)");
            cbActivate.Location = new Point(12, 96);

            lbFile0Info = new Label();
            lbFile0Info.AutoSize = false;
            lbFile0Info.AutoEllipsis = true;
            lbFile0Info.Location = new Point(100, 48);
            lbFile0Info.Size = new Size(544, 18);
            lbFile0Info.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lbFile0Info.ForeColor = SystemColors.GrayText;

            lbFile1Info = new Label();
            lbFile1Info.AutoSize = false;
            lbFile1Info.AutoEllipsis = true;
            lbFile1Info.Location = new Point(100, 72);
            lbFile1Info.Size = new Size(544, 18);
            lbFile1Info.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lbFile1Info.ForeColor = SystemColors.GrayText;

            cbActivate.AutoSize = true;
            rbFile0.CheckedChanged += new EventHandler(Target_Changed);
            rbFile1.CheckedChanged += new EventHandler(Target_Changed);
            rbSTM.CheckedChanged += new EventHandler(Target_Changed);
            gbTarget.Controls.Add(rbSTM);
            gbTarget.Controls.Add(rbFile0);
            gbTarget.Controls.Add(rbFile1);
            gbTarget.Controls.Add(cbActivate);
            gbTarget.Controls.Add(lbFile0Info);
            gbTarget.Controls.Add(lbFile1Info);
            // The slot buttons are narrowed to 84 pixels so the info labels at x=100 fit beside
            // them. The labels are brought to the front, drawn over the buttons wherever they
            // overlap.
            rbFile0.AutoSize = false;
            rbFile0.Size = new Size(84, 22);
            rbFile1.AutoSize = false;
            rbFile1.Size = new Size(84, 22);
            lbFile0Info.BringToFront();
            lbFile1Info.BringToFront();

            lbDelay = new Label();
            lbDelay.Text = T("FwUpdDelayPerLineMs", "Delay per line [ms]:", "Pause je Zeile [ms]:", "Pause par ligne [ms] :");
            lbDelay.Location = new Point(12, 250);
            lbDelay.AutoSize = true;

            nudDelay = new NumericUpDown();
            nudDelay.Location = new Point(190, 247);
            nudDelay.Size = new Size(60, 23);
            nudDelay.Minimum = 0;
            nudDelay.Maximum = 100;
            nudDelay.Value = 0;

            lbErase = new Label();
            lbErase.Text = T("FwUpdErase", "Erase", "Löschen", "Effacement");
            lbErase.Location = new Point(12, 284);
            lbErase.AutoSize = true;

            progErase = new ProgressBar();
            progErase.Location = new Point(120, 280);
            progErase.Size = new Size(490, 22);
            progErase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lbErasePct = new Label();
            lbErasePct.Location = new Point(616, 284);
            lbErasePct.Size = new Size(52, 18);
            lbErasePct.TextAlign = ContentAlignment.TopRight;
            lbErasePct.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            lbProg = new Label();
            lbProg.Text = T("FwUpdProgram", "Program", "Programmieren", "Programmation");
            lbProg.Location = new Point(12, 314);
            lbProg.AutoSize = true;

            progress = new ProgressBar();
            progress.Location = new Point(120, 310);
            progress.Size = new Size(490, 22);
            progress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lbProgPct = new Label();
            lbProgPct.Location = new Point(616, 314);
            lbProgPct.Size = new Size(52, 18);
            lbProgPct.TextAlign = ContentAlignment.TopRight;
            lbProgPct.Anchor = AnchorStyles.Top | AnchorStyles.Right;

            lbStatus = new Label();
            lbStatus.Location = new Point(12, 342);
            lbStatus.Size = new Size(656, 20);
            lbStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            lnkDetails = new LinkLabel();
            lnkDetails.Location = new Point(12, 368);
            lnkDetails.AutoSize = true;
            lnkDetails.LinkClicked += new LinkLabelLinkClickedEventHandler(lnkDetails_LinkClicked);

            tbLog = new TextBox();
            tbLog.Location = new Point(12, 392);
            tbLog.Size = new Size(656, LOG_HEIGHT);
            tbLog.Multiline = true;
            tbLog.ReadOnly = true;
            tbLog.ScrollBars = ScrollBars.Vertical;
            tbLog.WordWrap = true;
            tbLog.Font = new Font("Consolas", 9f);
            tbLog.BackColor = Color.White;
            tbLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            btnStart = new Button();
            btnStart.Text = T("FwUpdStart", "Start update", "Starten", "Démarrer");
            btnStart.Location = new Point(352, 624);
            btnStart.Size = new Size(104, 30);
            btnStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnStart.Enabled = false;
            btnStart.Click += new EventHandler(btnStart_Click);

            btnCancel = new Button();
            btnCancel.Text = T("FwUpdCancel", "Cancel", "Abbrechen", "Annuler");
            btnCancel.Location = new Point(462, 624);
            btnCancel.Size = new Size(104, 30);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Enabled = false;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            btnClose = new Button();
            btnClose.Text = T("FwUpdClose", "Close", "Schließen", "Fermer");
            btnClose.Location = new Point(572, 624);
            btnClose.Size = new Size(96, 30);
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.Click += new EventHandler(btnClose_Click);

            this.Controls.AddRange(new Control[] { lbFileHead, tbFile, btnBrowse, lbInfo, gbTarget, lbDelay, nudDelay, lbErase, progErase, lbErasePct, lbProg, progress, lbProgPct, lbStatus, lnkDetails, tbLog, btnStart, btnCancel, btnClose });
            FormClosing += new FormClosingEventHandler(Frm_FormClosing);
            // Sets the initial enable state of cbActivate without a real event.
            Target_Changed(null, null);
            // ShowDetails returns early when the requested state equals the current one. Setting
            // true first makes the collapse path run and shrink the form.
            detailsShown = true;
            ShowDetails(false);
            ResetBars();
        }

        private void ShowDetails(bool show)
        {
            // The link text is updated even when the state does not change.
            lnkDetails.Text = show
                ? T("FwUpdHideDetails", "Hide details", "Details ausblenden", "Masquer les détails")
                : T("FwUpdShowDetails", "Show details", "Details anzeigen", "Afficher les détails");
            if (show == detailsShown)
            {
                return;
            }
            detailsShown = show;
            Size minSize = this.MinimumSize;
            // Limits are lifted so the height change below is not clamped by the old MinimumSize
            // or MaximumSize.
            this.MaximumSize = Size.Empty;
            this.MinimumSize = new Size(minSize.Width, 0);
            int delta = show ? LOG_HEIGHT : -LOG_HEIGHT;
            // The log is hidden before the form shrinks and shown only after it has grown.
            if (!show)
            {
                tbLog.Visible = false;
            }
            // Example: collapsing from a client height of 700 gives 478; from 500 it gives
            // Math.Max(380, 278) = 380.
            ClientSize = new Size(ClientSize.Width, Math.Max(380, ClientSize.Height + delta));
            if (show)
            {
                tbLog.Visible = true;
            }
            // Expanded, the minimum height lets the log shrink to 80 pixels (current height minus
            // 222 plus 80). Collapsed, the current height is both the minimum and, through
            // MaximumSize, the maximum, so only the width can change.
            this.MinimumSize = new Size(minSize.Width, show ? this.Height - LOG_HEIGHT + 80 : this.Height);
            if (!show)
            {
                this.MaximumSize = new Size(Math.Max(this.Width, SystemInformation.VirtualScreen.Width), this.Height);
            }
        }

        private void lnkDetails_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowDetails(!detailsShown);
        }

        private void ResetBars()
        {
            // Called before each run; it also turns the erase bar back from marquee to blocks.
            progErase.Style = ProgressBarStyle.Blocks;
            progErase.Value = 0;
            progress.Value = 0;
            lbErasePct.Text = "0 %";
            lbProgPct.Text = "0 %";
        }

        private void Target_Changed(object sender, EventArgs e)
        {
            // Activating afterwards only applies to a slot target; btnStart_Click also ignores it
            // for the CPU target.
            cbActivate.Enabled = rbFile0.Checked || rbFile1.Checked;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = T("FwUpdFirmwareTxtS19MotTxt",
                    "Firmware (*.txt;*.s19;*.mot)|*.txt;*.s19;*.mot|All files (*.*)|*.*",
                    "Firmware (*.txt;*.s19;*.mot)|*.txt;*.s19;*.mot|Alle Dateien (*.*)|*.*",
                    "Firmware (*.txt;*.s19;*.mot)|*.txt;*.s19;*.mot|Tous les fichiers (*.*)|*.*");
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Loading runs the full compatibility check. Cancelling the dialog keeps the
                // previous file.
                LoadFile(dlg.FileName);
            }
        }

        public void LoadFile(string name)
        {
            // The file is replaced before any check, so a blocked file stays in file and is the
            // one ApplyDevice loads again after the next query.
            file = SRecordFile.Load(name);
            tbFile.Text = name;
            // Each load starts out blocked. Only a file that passes every check sets fileOk and
            // enables the target box and the delay again.
            fileOk = false;
            gbTarget.Enabled = false;
            nudDelay.Enabled = false;
            lbInfo.ForeColor = SystemColors.ControlText;
            // A file Error ends the check at once; no device check runs.
            if (file.Error != "")
            {
                lbInfo.ForeColor = Color.Red;
                fileInfo = T("FwUpdError", "Error: ", "Fehler: ", "Erreur : ") + file.Error;
                UpdateInfo();
                btnStart.Enabled = false;
                return;
            }

            if (file.IsHC12)
            {
                // A legacy file may have no device type (shown as "?") and no version (shown as
                // "unknown").
                fileInfo = T("FwUpdFile", "File: ", "Datei: ", "Fichier : ") + (file.Device == "" ? "?" : file.Device) + "  "
                    + T("FwUpdLegacyDeviceHC12", "(legacy device HC12)", "(Altgerät HC12)", "(ancien composant HC12)") + Environment.NewLine
                    + T("FwUpdVersion", "Version ", "Version ", "Version ") + (file.Version == "" ? T("FwUpdUnknown", "unknown", "unbekannt", "inconnue") : file.Version) + "   "
                    + T("FwUpdLines", "Lines: ", "Zeilen: ", "Lignes : ") + file.Lines.Count.ToString();
            }
            else
            {
                fileInfo = T("FwUpdFile", "File: ", "Datei: ", "Fichier : ") + file.Device + Environment.NewLine
                    + T("FwUpdVersion", "Version ", "Version ", "Version ") + file.Version + "   " + file.Date + " " + file.Time + "   "
                    + T("FwUpdLines", "Lines: ", "Zeilen: ", "Lignes : ") + file.Lines.Count.ToString() + "   "
                    + (file.Encrypted
                        ? T("FwUpdEncryptedFile", "Encrypted file", "Verschlüsselte Datei", "Fichier chiffré")
                        : T("FwUpdPlainFileNotEncrypted", "Plain file (not encrypted)", "Klartext-Datei (nicht verschlüsselt)", "Fichier non chiffré"));
            }

            // Device checks run only after a successful query. Without one the file is accepted
            // here, but Start still needs deviceOk or deviceInBootloader. Legacy file and legacy
            // device must match in both directions.
            if (deviceKnown && file.IsHC12 != deviceLegacy)
            {
                lbInfo.ForeColor = Color.Red;
                lbStatus.ForeColor = Color.Red;
                lbStatus.Text = file.IsHC12
                    ? T("FwUpdFileIsForALegacy",
                        "File is for a legacy device (HC12), the connected device is not - loading blocked.",
                        "Datei ist für ein Altgerät (HC12), angeschlossen ist keines - Laden gesperrt.",
                        "Fichier pour un ancien composant (HC12), le composant connecté n'en est pas un - chargement bloqué.")
                    : T("FwUpdConnectedDeviceIsALegacy",
                        "Connected device is a legacy device (HC12), the file is not for it - loading blocked.",
                        "Angeschlossen ist ein Altgerät (HC12), die Datei ist nicht dafür - Laden gesperrt.",
                        "Le composant connecté est un ancien composant (HC12), le fichier n'est pas pour lui - chargement bloqué.");
                UpdateInfo();
                btnStart.Enabled = false;
                return;
            }
            // A legacy file without a device type is refused only when a device is known.
            if (deviceKnown && file.IsHC12 && file.Device == "")
            {
                lbInfo.ForeColor = Color.Red;
                lbStatus.ForeColor = Color.Red;
                lbStatus.Text = T("FwUpdDeviceTypeOfTheFile",
                    "Device type of the file unknown (file name must start with dac4_ or dma2_) - loading blocked.",
                    "Gerätetyp der Datei unbekannt (Dateiname muss mit dac4_ oder dma2_ beginnen) - Laden gesperrt.",
                    "Type de composant du fichier inconnu (le nom doit commencer par dac4_ ou dma2_) - chargement bloqué.");
                UpdateInfo();
                btnStart.Enabled = false;
                return;
            }
            if (deviceKnown)
            {
                string text = (file.Device + " " + file.Header).ToUpper();
                // Example: a file that is not IsDMA but whose device or header text contains "DAC"
                // gives "DAC". A file for which neither test applies gives "" and skips this
                // check.
                string fileKind = file.IsDMA ? "DMA" : (text.Contains("DAC") || text.Contains("ER9.3-NG")) ? "DAC" : "";
                // Any device that is not DMA counts as "DAC" here, including "ER9.3-NG".
                string deviceKind = deviceDMA ? "DMA" : "DAC";
                if (fileKind != "" && fileKind != deviceKind)
                {
                    lbInfo.ForeColor = Color.Red;
                    lbStatus.ForeColor = Color.Red;
                    lbStatus.Text = string.Format(T("FwUpdFileIsFor0Device",
                        "File is for {0}, device is {1} - loading blocked.",
                        "Datei ist für {0}, Gerät ist {1} - Laden gesperrt.",
                        "Fichier pour {0}, composant {1} - chargement bloqué."), fileKind, deviceKind);
                    UpdateInfo();
                    btnStart.Enabled = false;
                    return;
                }
            }
            // Compared only when both sides name an interface, ignoring case. Unlike the other
            // blocks, this one also shows a message box.
            if (deviceKnown && connectedInterface != "" && file.InterfaceName != ""
                && !string.Equals(connectedInterface, file.InterfaceName, StringComparison.OrdinalIgnoreCase))
            {
                lbInfo.ForeColor = Color.Red;
                lbStatus.ForeColor = Color.Red;
                string message = string.Format(T("FwUpdFileInterface0Device1",
                    "File is for the {0} interface, device uses {1} - loading blocked.",
                    "Datei ist für Schnittstelle {0}, Gerät nutzt {1} - Laden gesperrt.",
                    "Fichier pour l'interface {0}, le composant utilise {1} - chargement bloqué."), file.InterfaceName, connectedInterface);
                lbStatus.Text = message;
                UpdateInfo();
                btnStart.Enabled = false;
                MessageBox.Show(this, message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // A DMA file or a DMA device forces the CPU target.
            bool dma = file.IsDMA || deviceDMA;
            rbFile0.Enabled = !dma;
            rbFile1.Enabled = !dma;
            if (dma)
            {
                rbSTM.Checked = true;
            }
            fileOk = true;
            gbTarget.Enabled = true;
            nudDelay.Enabled = true;
            // An earlier status message is cleared only for an updatable device, so an
            // unsupported-device message stays visible.
            if (deviceOk)
            {
                lbStatus.Text = "";
            }
            UpdateInfo();
            // For a device that answers only with its bootloader, the CPU target is the only
            // choice.
            if (deviceInBootloader)
            {
                rbSTM.Checked = true;
                rbFile0.Enabled = false;
                rbFile1.Enabled = false;
            }
            // Start needs a file that passed, an updatable or bootloader-only device, and no
            // worker running.
            btnStart.Enabled = fileOk && (deviceOk || deviceInBootloader) && (worker == null || !worker.IsAlive);
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // The button can still be clicked with a file that failed to load; such a file is
            // ignored here.
            if (file == null || file.Error != "")
            {
                return;
            }
            if (deviceLegacy)
            {
                string question = string.Format(T("FwUpdLoadFirmware0V1",
                        "Load firmware {0} V{1} into the device?",
                        "Firmware {0} V{1} in das Gerät laden?",
                        "Charger le firmware {0} V{1} dans le composant ?"), file.Device, file.Version == "" ? "?" : file.Version)
                    + Environment.NewLine + Environment.NewLine
                    + string.Format(T("FwUpdDevice0V1On", "Device: {0} V{1} (on {2})", "Gerät: {0} V{1} (an {2})", "Composant : {0} V{1} (sur {2})"), deviceType, connectedVersion, cData.ComPort)
                    + Environment.NewLine + Environment.NewLine
                    + T("FwUpdTheActiveFirmwareWillBe",
                        "The active firmware will be erased first. Cancelling or a power failure during the transfer makes the device unusable (repair only by ZENMEZO).",
                        "Die aktive Firmware wird dabei zuerst gelöscht. Abbruch oder Spannungsausfall während der Übertragung macht das Gerät unbrauchbar (Reparatur nur bei ZENMEZO).",
                        "Le firmware actif sera d'abord effacé. Une annulation ou une coupure de courant pendant le transfert rend le composant inutilisable (réparation uniquement chez ZENMEZO).");
                // The default button is No, so pressing Enter does not start the legacy transfer.
                if (MessageBox.Show(this, question, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
                tbLog.Clear();
                ResetBars();
                lbStatus.ForeColor = SystemColors.ControlText;
                cancel = false;
                // legacyCritical starts false; RunLegacy sets it once the flash is being erased.
                legacyCritical = false;
                SetRunning(true);
                // Control values are copied into locals on the UI thread, and the worker only uses
                // these captured copies.
                int ldelay = (int)nudDelay.Value;
                bool ldma = deviceDMA;
                worker = new Thread(new ThreadStart(() => RunLegacy(ldelay, ldma)));
                worker.IsBackground = true;
                worker.Start();
                return;
            }

            string targetName = rbSTM.Checked ? T("FwUpdTheSTM", "the CPU", "die CPU", "la CPU") : rbFile0.Checked ? "File0" : "File1";
            string text = string.Format(T("FwUpdLoadFirmware0Into1", "Load firmware {0} into {1}?", "Firmware {0} in {1} laden?", "Charger le firmware {0} dans {1} ?"), file.Version, targetName)
                + Environment.NewLine + Environment.NewLine
                + string.Format(T("FwUpdDevice0On1", "Device: {0} (on {1})", "Gerät: {0} (an {1})", "Composant : {0} (sur {1})"), deviceType == "" ? "?" : deviceType, cData.ComPort);
            if (rbSTM.Checked)
            {
                text = text + Environment.NewLine + Environment.NewLine
                    + T("FwUpdTheActiveFirmwareWillBe2", "The active firmware will be erased first.", "Die aktive Firmware wird dabei zuerst gelöscht.", "Le firmware actif sera d'abord effacé.");
            }
            // Recovery means the query found only the bootloader and no updatable firmware.
            bool recovery = deviceInBootloader && !deviceOk;
            if (recovery)
            {
                text = string.Format(T("FwUpdRecoveryLoad0",
                        "Device is in the bootloader (no firmware). Load firmware {0} into the CPU (recovery)?",
                        "Gerät ist im Bootloader (keine Firmware). Firmware {0} in die CPU laden (Recovery)?",
                        "Composant dans le bootloader (pas de firmware). Charger {0} dans la CPU (récupération) ?"), file.Version)
                    + Environment.NewLine + Environment.NewLine
                    + string.Format(T("FwUpdDevice0On1", "Device: {0} (on {1})", "Gerät: {0} (an {1})", "Composant : {0} (sur {1})"), "Bootloader", cData.ComPort);
            }
            if (MessageBox.Show(this, text, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            tbLog.Clear();
            ResetBars();
            lbStatus.ForeColor = SystemColors.ControlText;
            cancel = false;
            SetRunning(true);
            bool dma = file.IsDMA || deviceDMA;
            // Example: recovery or a DMA device gives '2' even if a slot button is checked;
            // otherwise File0 gives '0' and File1 gives '1'.
            char target = (recovery || rbSTM.Checked || dma) ? '2' : rbFile0.Checked ? '0' : '1';
            // Activation is dropped for the CPU target even when the box is checked.
            bool activate = cbActivate.Checked && target != '2';
            int delay = (int)nudDelay.Value;
            worker = new Thread(new ThreadStart(() => Run(target, activate, delay, dma, recovery)));
            worker.IsBackground = true;
            worker.Start();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // A confirmation is asked only while legacyCritical is set. Otherwise cancel is set at
            // once and the worker stops at its next CheckCancel, then reports through Finished.
            if (legacyCritical && MessageBox.Show(this,
                    T("FwUpdReallyCancelTheFirmwareHas",
                        "Really cancel? The firmware has already been erased - the device will be unusable (repair only by ZENMEZO).",
                        "Wirklich abbrechen? Die Firmware ist bereits gelöscht - das Gerät ist danach unbrauchbar (Reparatur nur bei ZENMEZO).",
                        "Vraiment annuler ? Le firmware est déjà effacé - le composant sera inutilisable (réparation uniquement chez ZENMEZO)."),
                    this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            cancel = true;
            Status(T("FwUpdCancelling", "Cancelling...", "Abbruch...", "Annulation..."));
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A query is cancelled and given up to 3 s to release the port before the form closes.
            // A running update or activation keeps the form open until it is cancelled or
            // finishes.
            if (querying && worker != null && worker.IsAlive)
            {
                cancel = true;
                worker.Join(3000);
            }
            else if (worker != null && worker.IsAlive)
            {
                MessageBox.Show(this, T("FwUpdUpdateIsRunningPleaseCancel", "Update is running - please cancel first.", "Update läuft - bitte zuerst abbrechen.", "Mise à jour en cours - annuler d'abord."),
                    this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                e.Cancel = true;
            }
        }

        private void SetRunning(bool running)
        {
            // Start stays disabled here for a bootloader-only device; LoadFile is what enables it
            // in that case.
            btnStart.Enabled = !running && file != null && file.Error == "" && fileOk && deviceOk;
            btnBrowse.Enabled = !running;
            gbTarget.Enabled = !running;
            nudDelay.Enabled = !running;
            btnCancel.Enabled = running;
            btnClose.Enabled = !running;
            // The links are null-checked because BuildUI's ShowDetails and ResetBars calls run
            // before the constructor creates them.
            if (lnkChange != null)
            {
                lnkChange.Enabled = !running;
            }
            if (lnkActivate != null)
            {
                lnkActivate.Enabled = !running;
            }
        }

        private void Log(string s)
        {
            if (this.IsDisposed)
            {
                return;
            }
            // Callable from the worker: the text is appended on the UI thread through BeginInvoke
            // and dropped once the form is disposed.
            this.BeginInvoke(new MethodInvoker(() => tbLog.AppendText(s)));
        }

        private void Status(string s)
        {
            if (this.IsDisposed)
            {
                return;
            }
            // Same hand-over as Log, for the status line; the text colour is left as it is.
            this.BeginInvoke(new MethodInvoker(() => lbStatus.Text = s));
        }

        private void Progress(int value, int max)
        {
            if (this.IsDisposed)
            {
                return;
            }
            // Posted to the UI thread, where SetBar clamps the value and writes the percentage.
            this.BeginInvoke(new MethodInvoker(() => SetBar(progress, lbProgPct, value, max)));
        }

        // max <= 0: duration unknown (marquee)
        private void EraseProgress(int value, int max)
        {
            if (this.IsDisposed)
            {
                return;
            }
            this.BeginInvoke(new MethodInvoker(() =>
            {
                // An unknown duration switches the bar to marquee once and shows "..."; a later
                // call with max > 0 switches it back to blocks.
                if (max <= 0)
                {
                    if (progErase.Style != ProgressBarStyle.Marquee)
                    {
                        progErase.Style = ProgressBarStyle.Marquee;
                        progErase.MarqueeAnimationSpeed = 40;
                    }
                    lbErasePct.Text = "...";
                }
                else
                {
                    progErase.Style = ProgressBarStyle.Blocks;
                    SetBar(progErase, lbErasePct, value, max);
                }
            }));
        }

        private static void SetBar(ProgressBar bar, Label pct, int value, int max)
        {
            // Example: value 37 and max 148 give 100 * 37 / 148 = 25 %. max 0 is raised to 1, and
            // values outside 0..Maximum are clamped, so a negative value shows 0 %.
            bar.Maximum = Math.Max(1, max);
            bar.Value = Math.Max(0, Math.Min(value, bar.Maximum));
            pct.Text = (100 * bar.Value / bar.Maximum).ToString() + " %";
        }

        private void Finished(bool ok, string text)
        {
            // UpdateSucceeded is set on the calling thread before the UI work, so it is true even
            // when the form is already disposed.
            if (ok)
            {
                UpdateSucceeded = true;
            }
            if (this.IsDisposed)
            {
                return;
            }
            this.BeginInvoke(new MethodInvoker(() =>
            {
                SetRunning(false);
                // On failure the log is expanded so the device output can be read, except when the
                // failure was an interface block.
                if (!ok && !interfaceBlock)
                {
                    ShowDetails(true);
                }
                if (progErase.Style == ProgressBarStyle.Marquee)
                {
                    progErase.Style = ProgressBarStyle.Blocks;
                }
                if (ok && finishWithActivationHint && NeedsActivation)
                {
                    text = text + "\r\n\r\n" + string.Format(T("FwUpdActivateAfterUpdate",
                        "This firmware must be activated with an activation code (App {0}, serial number {1}). Request the code from ZENMEZO and enter it via \"Enter activation code...\".",
                        "Diese Firmware muss mit einem Aktivierungscode freigeschaltet werden (App {0}, Seriennummer {1}). Code bei ZENMEZO anfragen und über \"Aktivierungscode eingeben ...\" eingeben.",
                        "Ce firmware doit être activé avec un code d'activation (App {0}, numéro de série {1}). Demander le code à ZENMEZO et le saisir via \"Saisir le code d'activation...\"."),
                        connectedApp, connectedSerial == "" ? "?" : connectedSerial);
                }
                // The flag is reset after each use, so only the run that cleared it is affected.
                finishWithActivationHint = true;
                // The status label shows the text on a single line, while the message box keeps
                // the line breaks.
                lbStatus.Text = text.Replace("\r\n\r\n", " ").Replace("\r\n", " ");
                lbStatus.ForeColor = ok ? Color.DarkGreen : Color.Red;
                MessageBox.Show(this, text, this.Text, MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }));
        }

        private void lnkActivate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Ignored while any worker is alive.
            if (worker != null && worker.IsAlive)
            {
                return;
            }
            string code = AskActivationCode();
            if (code == null)
            {
                return;
            }
            tbLog.Clear();
            lbStatus.ForeColor = SystemColors.ControlText;
            cancel = false;
            SetRunning(true);
            // The activation runs like an update: controls are locked, and Finished releases them.
            worker = new Thread(new ThreadStart(() => SendActivation(code)));
            worker.IsBackground = true;
            worker.Start();
        }

        private string AskActivationCode()
        {
            using (Form dlg = new Form())
            {
                dlg.Text = T("FwUpdActivationTitle", "Activation code", "Aktivierungscode", "Code d'activation");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.Font = this.Font;
                dlg.ClientSize = new Size(440, 214);

                Label lHint = new Label();
                lHint.Text = T("FwUpdActivationHint",
                    "Request the activation code from ZENMEZO, stating the App identifier and the serial number.",
                    "Den Aktivierungscode bei ZENMEZO anfragen, dabei App-Kennung und Seriennummer angeben.",
                    "Demander le code d'activation à ZENMEZO en indiquant l'identifiant App et le numéro de série.");
                lHint.SetBounds(12, 12, 416, 36);

                Label lType = new Label();
                lType.Text = deviceType;
                lType.AutoEllipsis = true;
                lType.SetBounds(12, 52, 416, 18);

                Label lApp = new Label();
                lApp.Text = T("FwUpdAppIdentifier", "App identifier:", "App-Kennung:", "Identifiant App :") + "   " + connectedApp;
                lApp.Font = new Font(this.Font, FontStyle.Bold);
                lApp.SetBounds(12, 74, 300, 20);

                Label lSer = new Label();
                lSer.Text = T("FwUpdSerialNumber", "Serial number:", "Seriennummer:", "Numéro de série :") + "   " + (connectedSerial == "" ? "?" : connectedSerial);
                lSer.Font = new Font(this.Font, FontStyle.Bold);
                lSer.SetBounds(12, 96, 300, 20);

                Button btnCopy = new Button();
                btnCopy.Text = T("FwUpdCopy", "Copy", "Kopieren", "Copier");
                btnCopy.SetBounds(338, 82, 90, 26);
                // Copies type, App and serial lines to the clipboard; clipboard errors are
                // ignored.
                btnCopy.Click += new EventHandler((object s, EventArgs ev) =>
                {
                    try
                    {
                        Clipboard.SetText(deviceType + "\r\n" + lApp.Text + "\r\n" + lSer.Text);
                    }
                    catch (Exception)
                    {
                    }
                });

                Label lCode = new Label();
                lCode.Text = T("FwUpdActivationCodeLabel", "Activation code:", "Aktivierungscode:", "Code d'activation :");
                lCode.SetBounds(12, 136, 150, 20);

                TextBox tb = new TextBox();
                // At most five characters. btnOk accepts only numbers from 0 to 65535 and keeps
                // the dialog open otherwise.
                tb.MaxLength = 5;
                tb.SetBounds(170, 133, 100, 22);

                Button btnOk = new Button();
                btnOk.Text = cData.translationZENMEZO.TranslateText("OK");
                btnOk.SetBounds(242, 176, 90, 28);

                Button btnAbort = new Button();
                btnAbort.Text = cData.translationZENMEZO.TranslateText("Cancel");
                btnAbort.DialogResult = DialogResult.Cancel;
                btnAbort.SetBounds(338, 176, 90, 28);

                // btnOk has no DialogResult of its own, so the dialog closes with OK only when the
                // value passes the check.
                btnOk.Click += new EventHandler((object s, EventArgs ev) =>
                {
                    uint value;
                    if (!uint.TryParse(tb.Text.Trim(), out value) || value > 65535u)
                    {
                        MessageBox.Show(dlg, T("FwUpdActivationCodeInvalid", "Please enter a number (0 to 65535).", "Bitte eine Zahl eingeben (0 bis 65535).", "Veuillez saisir un nombre (0 à 65535)."),
                            dlg.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        tb.Focus();
                    }
                    else
                    {
                        dlg.DialogResult = DialogResult.OK;
                    }
                });

                dlg.Controls.AddRange(new Control[] { lHint, lType, lApp, lSer, btnCopy, lCode, tb, btnOk, btnAbort });
                dlg.AcceptButton = btnOk;
                dlg.CancelButton = btnAbort;
                dlg.Shown += new EventHandler((object s, EventArgs ev) => tb.Focus());
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                // Returns the trimmed text, which has passed the numeric check; null means the
                // user cancelled.
                return tb.Text.Trim();
            }
        }

        private void SendActivation(string code)
        {
            bool ok = false;
            string text = "";
            try
            {
                Status(T("FwUpdSendingActivation", "Sending activation code...", "Aktivierungscode wird gesendet...", "Envoi du code d'activation..."));
                rx.Length = 0;
                Open();
                Thread.Sleep(100);
                Poll();
                rx.Length = 0;
                Send("@activ " + code + "\r");
                // WaitFor throws AbortException on timeout, on an "error" reply or on cancel, so
                // reaching the next line means "!ok" arrived within 5 s.
                WaitFor(5000, "!ok");
                Thread.Sleep(300);
                Poll();
                ok = true;
                text = T("FwUpdActivationSent", "Activation code accepted by the device.", "Aktivierungscode vom Gerät übernommen.", "Code d'activation accepté par le composant.");
            }
            catch (AbortException ex)
            {
                text = ex.Message;
            }
            catch (Exception ex)
            {
                text = ex.Message;
            }
            finally
            {
                // The port is closed whatever the outcome.
                cData.HCSCOM.Close();
            }
            // Suppresses the activation hint for this result; Finished resets the flag afterwards.
            finishWithActivationHint = false;
            Finished(ok, text);
        }

        private void Open()
        {
            // Any earlier connection is closed first, then the port from ComPort is set up with
            // the same fixed parameters that Reopen uses.
            cData.HCSCOM.Close();
            cData.HCSCOM.SetPortParameter(cData.ComPort, 19200, 0, 8, 0);
            if (!cData.HCSCOM.bOpen())
            {
                // The message names the port; callers catch the exception and show its text as the
                // result.
                throw new AbortException(string.Format(T("FwUpdCannotOpen0", "Cannot open {0}.", "{0} lässt sich nicht öffnen.", "Impossible d'ouvrir {0}."), cData.ComPort));
            }
        }

        // the port disappears while the device restarts (USB): wait until it is back
        private void Reopen(int timeoutMs)
        {
            cData.HCSCOM.Close();
            // Tries again every 300 ms until the port opens or timeoutMs has passed, checking
            // cancel before each try.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            Log(Environment.NewLine + T("FwUpdReconnecting", "[reconnecting ", "[Verbindung wird neu aufgebaut ", "[reconnexion ") + cData.ComPort + "]" + Environment.NewLine);
            while (DateTime.Now < end)
            {
                CheckCancel();
                Thread.Sleep(300);
                cData.HCSCOM.SetPortParameter(cData.ComPort, 19200, 0, 8, 0);
                if (cData.HCSCOM.bOpen())
                {
                    return;
                }
            }
            throw new AbortException(string.Format(T("FwUpd0DidNotReappear", "{0} did not reappear.", "{0} hat sich nicht wieder angemeldet.", "{0} n'est pas réapparu."), cData.ComPort));
        }

        private string GetBootPassword()
        {
            // A boot password from the application config is used without asking.
            string configured = cData.applConfig.bootPw;
            if (!string.IsNullOrEmpty(configured))
            {
                return configured;
            }
            string res = null;
            // Called from the worker, so the dialog runs on the UI thread through Invoke, which
            // blocks the worker until the user answers. null means cancelled.
            this.Invoke(new MethodInvoker(() =>
            {
                res = AskPassword();
            }));
            return res;
        }

        private string AskPassword()
        {
            using (Form dlg = new Form())
            {
                dlg.Text = T("FwUpdServicePassword", "Service password", "Service-Passwort", "Mot de passe de service");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.ClientSize = new Size(360, 120);

                Label lHint = new Label();
                lHint.Text = T("FwUpdPlainUnencryptedFileServicePassword",
                    "Plain (unencrypted) file. Service password for the bootloader:",
                    "Klartext-Datei (unverschlüsselt). Service-Passwort für den Bootloader:",
                    "Fichier non chiffré. Mot de passe de service pour le bootloader :");
                lHint.SetBounds(12, 12, 336, 32);

                TextBox tb = new TextBox();
                tb.UseSystemPasswordChar = true;
                // Masked input limited to 13 characters.
                tb.MaxLength = 13;
                tb.SetBounds(12, 48, 336, 22);

                Button btnOk = new Button();
                btnOk.Text = "OK";
                btnOk.DialogResult = DialogResult.OK;
                btnOk.SetBounds(192, 84, 75, 25);

                Button btnAbort = new Button();
                btnAbort.Text = T("FwUpdCancel", "Cancel", "Abbrechen", "Annuler");
                btnAbort.DialogResult = DialogResult.Cancel;
                btnAbort.SetBounds(273, 84, 75, 25);

                dlg.Controls.AddRange(new Control[] { lHint, tb, btnOk, btnAbort });
                dlg.AcceptButton = btnOk;
                dlg.CancelButton = btnAbort;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                // Returns the text as typed, not trimmed; Run aborts on an empty string just as on
                // null.
                return tb.Text;
            }
        }

        private void CheckCancel()
        {
            if (cancel)
            {
                // Thrown inside the worker's try, so the run ends through its catch with this text
                // and the port is closed in finally.
                throw new AbortException(T("FwUpdCancelledByUser", "Cancelled by user.", "Vom Benutzer abgebrochen.", "Annulé par l'utilisateur."));
            }
        }

        private bool Send(string s)
        {
            // ASCII encoding turns non-ASCII characters into '?'. The bool returned by bWriteRaw
            // tells callers whether the write worked.
            byte[] data = Encoding.ASCII.GetBytes(s);
            return cData.HCSCOM.bWriteRaw(data, data.Length);
        }

        // reads all received bytes into rx and the protocol
        private void Poll()
        {
            byte value = 0;
            StringBuilder log = new StringBuilder();
            // Reads until bReadByte reports no more data, so one call takes everything already
            // received.
            while (cData.HCSCOM.bReadByte(ref value))
            {
                // LF and NUL bytes are dropped, so each line in rx ends with CR only.
                if (value == '\n' || value == 0)
                {
                    continue;
                }
                char c = (char)value;
                rx.Append(c);
                // The log gets a newline for each CR and only printable ASCII characters; other
                // bytes still go into rx.
                if (value == '\r')
                {
                    log.Append(Environment.NewLine);
                }
                else if (value >= 32 && value < 127)
                {
                    log.Append(c);
                }
            }
            if (log.Length > 0)
            {
                Log(log.ToString());
            }
            // Bounds the buffer. Example: at 20001 characters the oldest 16001 are removed and the
            // last 4000 kept.
            if (rx.Length > 20000)
            {
                rx.Remove(0, rx.Length - 4000);
            }
        }

        private int WaitFor(int timeoutMs, params string[] patterns)
        {
            return WaitForEx(timeoutMs, null, patterns);
        }

        // waits for one of the patterns (index), "error" from the device or a timeout ends with an AbortException
        private int WaitForEx(int timeoutMs, MethodInvoker onPoll, params string[] patterns)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (true)
            {
                // Cancel is checked before every poll, so it takes effect within about one 20 ms
                // cycle.
                CheckCancel();
                Poll();
                if (onPoll != null)
                {
                    onPoll();
                }
                // Matching ignores case, because both the buffer and the patterns are lower-cased.
                string text = rx.ToString().ToLower();
                for (int i = 0; i < patterns.Length; i++)
                {
                    // Patterns are tested in order, so an earlier pattern wins when several are
                    // present.
                    int pos = text.IndexOf(patterns[i].ToLower());
                    if (pos >= 0)
                    {
                        // Everything up to the end of the match is removed from rx, so a later
                        // wait cannot match the same text again; text after the match stays.
                        rx.Remove(0, pos + patterns[i].Length);
                        return i;
                    }
                }
                // If no pattern matched but "error" is in rx, the wait ends. After 300 ms more
                // input, the rest of that line is shown as the device's message.
                int errorPos = text.IndexOf("error");
                if (errorPos >= 0)
                {
                    Thread.Sleep(300);
                    Poll();
                    string s = rx.ToString();
                    int lineEnd = s.IndexOf('\r', errorPos);
                    string line = lineEnd > errorPos ? s.Substring(errorPos, lineEnd - errorPos) : s.Substring(errorPos);
                    throw new AbortException(T("FwUpdDeviceReports", "Device reports: ", "Gerät meldet: ", "Le composant signale : ") + line.Trim());
                }
                if (DateTime.Now > end)
                {
                    // The timeout message names only the first pattern.
                    throw new AbortException(string.Format(T("FwUpdNoResponseWaitingFor0", "No response (waiting for \"{0}\").", "Keine Antwort (erwartet \"{0}\").", "Pas de réponse (attendu \"{0}\")."), patterns[0]));
                }
                Thread.Sleep(20);
            }
        }

        private void SendFile(int delay)
        {
            int count = file.Lines.Count;
            Status(T("FwUpdSendingFile", "Sending file...", "Datei wird gesendet...", "Envoi du fichier..."));
            for (int i = 0; i < count; i++)
            {
                CheckCancel();
                // Each line is sent with CRLF; a failed write ends the run and reports the 1-based
                // line number.
                if (!Send(file.Lines[i] + "\r\n"))
                {
                    throw new AbortException(string.Format(T("FwUpdWriteErrorInLine0", "Write error in line {0}.", "Schreibfehler in Zeile {0}.", "Erreur d'écriture ligne {0}."), i + 1));
                }
                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }
                // Every 16th line (i = 0, 16, 32, ...) input is polled and the bar advanced.
                // Example with 100 lines: updates at 1, 17, ..., 97 and finally 100.
                if ((i & 15) == 0)
                {
                    Poll();
                    if (rx.ToString().ToLower().Contains("error"))
                    {
                        // With "error" in rx, this WaitFor ends the run with the device's message
                        // unless its pattern arrives first.
                        WaitFor(500, "\u0001");
                    }
                    Progress(i + 1, count);
                }
            }
            Progress(count, count);
        }

        // legacy bootloader: one acknowledge character per line
        private void SendFileLegacy(int delay)
        {
            int count = file.Lines.Count;
            int missing = 0;
            bool waitAck = true;
            Status(T("FwUpdSendingFile", "Sending file...", "Datei wird gesendet...", "Envoi du fichier..."));
            for (int i = 0; i < count; i++)
            {
                CheckCancel();
                Poll();
                // rx is cleared before each line, so only the reply to this line is searched for
                // an acknowledge.
                rx.Length = 0;
                if (!Send(file.Lines[i] + "\r\n"))
                {
                    throw new AbortException(string.Format(T("FwUpdWriteErrorInLine0", "Write error in line {0}.", "Schreibfehler in Zeile {0}.", "Erreur d'écriture ligne {0}."), i + 1));
                }
                if (waitAck)
                {
                    DateTime end = DateTime.Now.AddMilliseconds(LEGACY_ACK_MS);
                    bool acked = false;
                    while (!acked && DateTime.Now < end)
                    {
                        Poll();
                        string s = rx.ToString();
                        // Any one of the LEGACY_ACK characters counts as an acknowledge.
                        if (s.IndexOfAny(LEGACY_ACK.ToCharArray()) >= 0)
                        {
                            acked = true;
                        }
                        else if (s.ToLower().Contains("error"))
                        {
                            WaitFor(500, "\u0001");
                        }
                        else
                        {
                            // Polls every 2 ms for up to LEGACY_ACK_MS.
                            Thread.Sleep(2);
                        }
                    }
                    // missing counts misses in a row. An acknowledge resets it to 0; the 10th miss
                    // in a row stops waiting for the rest of the file, leaving only the line
                    // delay.
                    if (acked)
                    {
                        missing = 0;
                    }
                    else if (++missing >= LEGACY_ACK_MISS)
                    {
                        waitAck = false;
                        Log(Environment.NewLine + T("FwUpdNoAcknowledgeFromDeviceContinuing", "[no acknowledge from device - continuing without]", "[keine Quittung vom Gerät - weiter ohne]", "[pas d'acquittement - suite sans]") + Environment.NewLine);
                    }
                }
                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }
                // Progress every 8th line (i = 0, 8, 16, ...), and 100 % after the loop.
                if ((i & 7) == 0)
                {
                    Progress(i + 1, count);
                }
            }
            Progress(count, count);
        }

        private void RunLegacy(int delay, bool dma)
        {
            bool ok = false;
            string text = "";
            try
            {
                rx.Length = 0;
                Status(T("FwUpdConnecting", "Connecting...", "Verbindung...", "Connexion..."));
                Open();
                Thread.Sleep(100);
                Poll();
                rx.Length = 0;
                // @prog opens the service menu. After its (y/n) prompt a DMA device gets "y" and
                // any other device "Y".
                Send("@prog\r");
                WaitFor(5000, "(y/n)");
                Send(dma ? "y" : "Y");
                Status(T("FwUpdStartingBootloader", "Starting bootloader...", "Bootloader wird gestartet...", "Démarrage du bootloader..."));
                // The erase time is unknown here, so the erase bar runs as a marquee.
                EraseProgress(0, 0);
                // Up to 30 s to reach the receive prompt "rec>" or "rec:".
                DateTime end = DateTime.Now.AddSeconds(30);
                DateTime hashStart = DateTime.Now.AddMilliseconds(1500);
                DateTime nextHash = DateTime.Now;
                bool cleared = false;
                bool bootSeen = false;
                while (true)
                {
                    CheckCancel();
                    Poll();
                    string s = rx.ToString().ToLower();
                    if (s.Contains("rec>") || s.Contains("rec:"))
                    {
                        break;
                    }
                    // The first "clr?" is answered with "y". From then on the transfer is critical
                    // and Cancel asks for confirmation.
                    if (!cleared && s.Contains("clr?"))
                    {
                        Send("y");
                        cleared = true;
                        legacyCritical = true;
                        Status(T("FwUpdErasingFlash", "Erasing flash...", "Flash wird gelöscht...", "Effacement de la flash..."));
                    }
                    if (!bootSeen && s.Contains("boot"))
                    {
                        bootSeen = true;
                    }
                    // If "boot" appeared and then ">run" before any clear prompt was answered, the
                    // run ends with the message that the firmware is unchanged.
                    if (!cleared && bootSeen && s.Contains(">run"))
                    {
                        throw new AbortException(T("FwUpdBootloaderNotReachedFirmwareUnchanged",
                            "Bootloader not reached - firmware unchanged, please start again.",
                            "Bootloader nicht erreicht - Firmware unverändert, bitte erneut starten.",
                            "Bootloader non atteint - firmware inchangé, veuillez recommencer."));
                    }
                    if (s.Contains("error"))
                    {
                        // An "error" in the reply ends the run with the device's message, unless
                        // the pattern appears first.
                        WaitFor(500, "\u0001");
                    }
                    if (DateTime.Now > end)
                    {
                        throw new AbortException(T("FwUpdDeviceIsNotReadyTo",
                            "Device is not ready to receive (\"REC\").",
                            "Gerät ist nicht empfangsbereit (\"REC\").",
                            "Le composant n'est pas prêt à recevoir (\"REC\")."));
                    }
                    // Until the clear prompt, "#" is sent every 150 ms, starting once "boot"
                    // appeared or 1.5 s have passed.
                    if (!cleared && (bootSeen || DateTime.Now > hashStart) && DateTime.Now >= nextHash)
                    {
                        Send("#");
                        nextHash = DateTime.Now.AddMilliseconds(150);
                    }
                    Thread.Sleep(20);
                }
                // From here the flash is being written, so Cancel keeps asking for confirmation
                // until "ok!" arrives.
                legacyCritical = true;
                EraseProgress(1, 1);
                Thread.Sleep(200);
                Poll();
                SendFileLegacy(delay);
                Status(T("FwUpdChecking", "Checking...", "Prüfung...", "Vérification..."));
                // Up to 60 s for "ok!" after the last line.
                WaitFor(60000, "ok!");
                legacyCritical = false;
                if (dma)
                {
                    Status(T("FwUpdDeviceRestarts", "Device restarts...", "Gerät startet neu...", "Redémarrage..."));
                    string newVersion = "";
                    try
                    {
                        rx.Length = 0;
                        // A DMA device restarts by itself. Up to 30 s for "vers", after which the
                        // rest of the line following '=' is read.
                        WaitFor(30000, "vers");
                        Thread.Sleep(1000);
                        Poll();
                        string s = rx.ToString();
                        int eq = s.IndexOf('=');
                        if (eq >= 0)
                        {
                            int lineEnd = s.IndexOfAny(new char[] { '\r', '\n' }, eq);
                            // Example: with rx "ion = 1.23__\r" after the match, the text after
                            // '=' becomes "1.23" once spaces and underscores are trimmed.
                            newVersion = (lineEnd > eq ? s.Substring(eq + 1, lineEnd - eq - 1) : s.Substring(eq + 1)).Trim().Trim('_');
                        }
                    }
                    catch (AbortException)
                    {
                        // Not seeing the version is not a failure; the result text then just
                        // leaves it out.
                        newVersion = "";
                    }
                    text = T("FwUpdFirmwareLoadedDeviceHasRestarted", "Firmware loaded, device has restarted.", "Firmware geladen, Gerät ist neu gestartet.", "Firmware chargé, le composant a redémarré.")
                        + (newVersion != "" ? " " + T("FwUpdVersion2", "Version: ", "Version: ", "Version : ") + newVersion : "");
                }
                else
                {
                    text = T("FwUpdFirmwareLoadedNowSwitchThe",
                        "Firmware loaded.\r\n\r\nNow switch the card off and on. The display shows \"-PrO\", then \"VerS\" and the new version.",
                        "Firmware geladen.\r\n\r\nKarte jetzt aus- und einschalten. Die Anzeige zeigt \"-PrO\", dann \"VerS\" und die neue Version.",
                        "Firmware chargé.\r\n\r\nÉteindre puis rallumer la carte. L'affichage indique \"-PrO\", puis \"VerS\" et la nouvelle version.");
                }
                ok = true;
                Thread.Sleep(300);
                Poll();
            }
            catch (AbortException ex)
            {
                text = ex.Message;
            }
            catch (Exception ex)
            {
                text = ex.Message;
            }
            finally
            {
                // Cleared in every case, so a later Cancel does not ask for confirmation.
                legacyCritical = false;
                cData.HCSCOM.Close();
            }
            Finished(ok, text);
        }

        // target: '0' = File0, '1' = File1, '2' = CPU
        private void Run(char target, bool activate, int delay, bool dma, bool recovery)
        {
            bool ok = false;
            string text = "";
            // Recovery uses at least 1 ms delay per line.
            if (recovery && delay < 1)
            {
                delay = 1;
            }
            // Reset for each run, so Finished keeps the log collapsed only after this run's
            // interface block.
            interfaceBlock = false;
            try
            {
                rx.Length = 0;
                Status(T("FwUpdConnecting", "Connecting...", "Verbindung...", "Connexion..."));
                Open();
                Thread.Sleep(100);
                Poll();
                rx.Length = 0;
                // In recovery the device is already in the bootloader, so the service menu steps
                // are skipped.
                if (!recovery)
                {
                    Send("@prog\r");
                    WaitFor(5000, "(y/n)");
                    Send("y");
                    // DMA devices get no target prompt; all others receive the target character
                    // '0', '1' or '2'.
                    if (!dma)
                    {
                        WaitFor(5000, "select <2>");
                        Send(target.ToString());
                    }
                }
                if (target == '0' || target == '1')
                {
                    // Erasing the serial flash may take up to 120 s before "rec:" signals that the
                    // file can be sent.
                    Status(T("FwUpdErasingSerialFlash", "Erasing serial flash...", "Serieller Flash wird gelöscht...", "Effacement de la flash série..."));
                    EraseProgress(0, 0);
                    WaitFor(120000, "rec:");
                    EraseProgress(1, 1);
                    SendFile(delay);
                    Status(T("FwUpdChecking", "Checking...", "Prüfung...", "Vérification..."));
                    // Up to 60 s for the completion text after the last line.
                    WaitFor(60000, "program download finish");
                    text = string.Format(T("FwUpdFirmwareLoadedIntoFile0", "Firmware loaded into File{0}.", "Firmware in File{0} geladen.", "Firmware chargé dans File{0}."), target);
                    if (activate)
                    {
                        Thread.Sleep(500);
                        Poll();
                        rx.Length = 0;
                        Status(string.Format(T("FwUpdActivatingFile0", "Activating File{0}...", "File{0} wird aktiviert...", "Activation de File{0}..."), target));
                        // Sends "@activate0" or "@activate1" and confirms, then waits up to 120 s
                        // for "restart system" or "done".
                        Send("@activate" + target + "\r");
                        WaitFor(10000, "(y/n)");
                        Send("y");
                        Status(T("FwUpdCopyingToSTMDeviceRestarts", "Copying to CPU, device restarts...", "Kopieren in die CPU, Gerät startet neu...", "Copie vers CPU, redémarrage..."));
                        WaitFor(120000, "restart system", "done");
                        text = text + " " + T("FwUpdActivatedDeviceRestarts", "Activated, device restarts.", "Aktiviert, Gerät startet neu.", "Activé, redémarrage.");
                    }
                    ok = true;
                }
                else
                {
                    if (!recovery)
                    {
                        // Outside recovery the reboot into the bootloader is confirmed.
                        WaitFor(5000, "reboot the system (y/n)");
                        Send("y");
                    }
                    else
                    {
                        Thread.Sleep(200);
                        Poll();
                    }
                    Status(T("FwUpdStartingBootloader", "Starting bootloader...", "Bootloader wird gestartet...", "Démarrage du bootloader..."));
                    DateTime end = DateTime.Now.AddSeconds(30);
                    bool ready = false;
                    // In recovery the buffer is cleared so only fresh bootloader output is judged.
                    if (recovery)
                    {
                        rx.Length = 0;
                    }
                    while (!ready)
                    {
                        CheckCancel();
                        if (DateTime.Now > end)
                        {
                            throw new AbortException(T("FwUpdBootloaderDoesNotAnswer", "Bootloader does not answer.", "Bootloader antwortet nicht.", "Le bootloader ne répond pas."));
                        }
                        if (recovery)
                        {
                            Poll();
                            string s = rx.ToString().ToLower();
                            // In recovery the prompt may already be there, so it is checked before
                            // another "#" is sent.
                            if (s.Contains("st flash") && s.Contains("(y/n"))
                            {
                                ready = true;
                                break;
                            }
                            // If the bootloader shows its menu, "2" is sent and rx cleared, and
                            // the loop starts again without sending "#".
                            if (s.Contains("boot from file") || s.Contains("new txt-file"))
                            {
                                Send("2");
                                Thread.Sleep(400);
                                rx.Length = 0;
                                continue;
                            }
                        }
                        // A failed write makes Reopen wait up to 30 s for the port; the 30 s
                        // deadline of this loop keeps running meanwhile.
                        if (!Send("#"))
                        {
                            Reopen(30000);
                        }
                        else
                        {
                            Thread.Sleep(250);
                            Poll();
                            string answer = rx.ToString().ToLower();
                            // Ready once the reply holds both "st flash" and "(y/n". rx is kept so
                            // the banner can be read below.
                            if (answer.Contains("st flash") && answer.Contains("(y/n"))
                            {
                                ready = true;
                            }
                        }
                    }
                    // The banner tells whether the bootloader reports "secure:", whether it
                    // reports "secure: rel", and which interface it names.
                    string boot = rx.ToString().ToLower();
                    bool secure = boot.Contains("secure:");
                    bool secureRel = boot.Contains("secure: rel");
                    string itf = boot.Contains("interface: usb") ? "USB" : boot.Contains("interface: uart") ? "UART" : "";
                    // On an interface mismatch "n" declines the erase, and interfaceBlock keeps
                    // Finished from expanding the log.
                    if (itf != "" && file.InterfaceName != "" && !string.Equals(itf, file.InterfaceName, StringComparison.OrdinalIgnoreCase))
                    {
                        Send("n");
                        interfaceBlock = true;
                        throw new AbortException(string.Format(T("FwUpdFileInterface0Device1",
                            "File is for the {0} interface, device uses {1} - loading blocked.",
                            "Datei ist für Schnittstelle {0}, Gerät nutzt {1} - Laden gesperrt.",
                            "Fichier pour l'interface {0}, le composant utilise {1} - chargement bloqué."), file.InterfaceName, itf));
                    }
                    rx.Length = 0;
                    // An encrypted file needs a bootloader that reports "secure:"; otherwise the
                    // erase is declined with "n".
                    if (file.Encrypted && !secure)
                    {
                        Send("n");
                        throw new AbortException(T("FwUpdTheBootloaderOfThisDevice",
                            "The bootloader of this device is too old for encrypted files. Nothing was erased. Use the plain file (ZENMEZO service) or update the bootloader.",
                            "Der Bootloader dieses Geräts ist zu alt für verschlüsselte Dateien. Es wurde nichts gelöscht. Klartext-Datei verwenden (ZENMEZO-Service) oder Bootloader erneuern.",
                            "Le bootloader de ce composant est trop ancien pour les fichiers chiffrés. Rien n'a été effacé."));
                    }
                    // A plain file on a bootloader reporting "secure: rel" needs the service
                    // password: "p" asks for it and the password follows with CR. Every other case
                    // confirms with "y".
                    if (!file.Encrypted && secureRel)
                    {
                        string password = GetBootPassword();
                        if (string.IsNullOrEmpty(password))
                        {
                            Send("n");
                            throw new AbortException(T("FwUpdPlainFileNeedsTheService",
                                "Plain file needs the service password. Nothing was erased.",
                                "Klartext-Datei braucht das Service-Passwort. Es wurde nichts gelöscht.",
                                "Le fichier non chiffré nécessite le mot de passe de service. Rien n'a été effacé."));
                        }
                        Send("p");
                        WaitFor(5000, "password:");
                        Send(password + "\r");
                        password = null;
                    }
                    else
                    {
                        Send("y");
                    }
                    Status(T("FwUpdErasingSTMFlash", "Erasing CPU flash...", "CPU-Flash wird gelöscht...", "Effacement de la flash CPU..."));
                    // The bar counts STM_ERASE_DOTS dots during the erase.
                    EraseProgress(0, STM_ERASE_DOTS);
                    WaitForEx(120000, new MethodInvoker(() =>
                    {
                        // Counts the dots after "erase" up to the first '>'. Example: "erase....."
                        // gives 5, so 5 of 8 shows 62 %.
                        string s = rx.ToString().ToLower();
                        int start = s.IndexOf("erase");
                        if (start < 0)
                        {
                            return;
                        }
                        int dots = 0;
                        for (int i = start; i < s.Length; i++)
                        {
                            if (s[i] == '.')
                            {
                                dots++;
                            }
                            else if (s[i] == '>')
                            {
                                break;
                            }
                        }
                        EraseProgress(dots, STM_ERASE_DOTS);
                    }), ">rec:");
                    // The erase bar is set to 100 % once ">rec:" arrives, whatever dot count was
                    // seen.
                    EraseProgress(STM_ERASE_DOTS, STM_ERASE_DOTS);
                    SendFile(delay);
                    Status(T("FwUpdChecking", "Checking...", "Prüfung...", "Vérification..."));
                    // Up to 60 s for the completion text after the last line.
                    WaitFor(60000, "program download finish");
                    text = T("FwUpdFirmwareLoadedIntoSTMDevice",
                        "Firmware loaded into CPU, device restarts.\r\n\r\nIf it does not start up: disconnect the debugger, replug the USB cable or switch the supply voltage off and on.",
                        "Firmware in die CPU geladen, Gerät startet neu.\r\n\r\nFalls es nicht anläuft: Debugger abziehen, USB neu anstecken oder Spannung aus/ein.",
                        "Firmware chargé dans CPU, redémarrage.\r\n\r\nS'il ne démarre pas : débrancher le débogueur, rebrancher le câble USB ou couper et rétablir l'alimentation.");
                    ok = true;
                }
                // A short wait lets the final output reach the log before the port is closed.
                Thread.Sleep(500);
                Poll();
            }
            catch (AbortException ex)
            {
                text = ex.Message;
            }
            catch (Exception ex)
            {
                text = ex.Message;
            }
            finally
            {
                // The port is closed whatever the outcome; Finished then reports ok and text on
                // the UI thread.
                cData.HCSCOM.Close();
            }
            Finished(ok, text);
        }

        /// <summary>
        /// Carries a translated message for the user. The run methods catch it and show its text as
        /// the result, just as they do for any other exception.
        /// </summary>
        private class AbortException : Exception
        {
            public AbortException(string m) : base(m)
            {
            }
        }
    }
}
