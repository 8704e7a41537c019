/*
 * Runs a step-by-step sensor calibration on a connected device over a serial command channel, and
 * adds a panel that manually swivels a pump to its two end positions and its zero position under
 * open-loop control. Each Start button sends the step number, then reads reply lines until "ok",
 * "warn" or "fail" arrives or 30 seconds pass. CalibrateState decides which Start button is
 * enabled. Before each step CheckRules reads the prerequisite parameters parsed by GetRules and
 * can offer to write the required values; the old values are kept in calibSaved and written back
 * on close. On Load the swivel panel probes firmware support and leaves the enable locked. While a
 * direction is active, a timer resends the setpoint. When the program is not in online mode, most
 * actions open a connection of their own with InitComm and close it with ExitComm.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;

using DormeVex.Data;

namespace DormeVex.Forms
{
    /// <summary>
    /// All device traffic goes through cData.Comm and cData.HCSCOM. Whether cData.OnlineModus is
    /// set decides if a handler must open and close a connection itself, and the handlers keep this
    /// in flags such as temporaryOpen, tempOpen and swOwnConn.
    /// </summary>
    public class CalibrateForm : Form
    {
        /// <summary>
        /// Shared program state: project parameter entries, the communication objects, translation,
        /// the step count found by CheckRules, and the simulate and online flags.
        /// </summary>
        private CData cData;
        /// <summary>
        /// Parallel to ruleValue: the entry at index ii names the parameter that ruleValue[ii]
        /// constrains. Both stay null until GetRules finds at least two entries, and CheckRules
        /// then skips the rule check.
        /// </summary>
        private string[] ruleComId;
        private RuleValue[] ruleValue;
        /// <summary>
        /// Step whose Start button is live, counting 1 to 5. It becomes 6 after the fifth step in
        /// five-step mode. A successful step increments it, and pressing Step 1 resets it to 1. The
        /// progress and check-mark helpers pick their control from it.
        /// </summary>
        private int CalibrateState = 1;
        /// <summary>
        /// Baseline form height that the four-step layout shrinks from. SchwenkenInit and SwLoad
        /// adjust it whenever they add or remove the swivel group's height.
        /// </summary>
        private int initialSizeHeigth;

        // Zusaetzliche Schwenk-Gruppe unter Step1 (siehe SchwenkenInit)
        private const int SW_HEIGHT = 112;             // Hoehe der Schwenk-Gruppe inkl. Abstand
        /// <summary>
        /// Each timer tick resends the swivel setpoint, so while a direction is active the device
        /// gets a fresh value about this often.
        /// </summary>
        private const int SW_PERIOD_MS = 300;          // Periode des internen Sollwert-Timers
        private GroupBox gBSchwenken;
        private NumericUpDown nudSwU;
        private Button btnSwPlus, btnSwMinus, btnSwZero, btnSwStop;
        private Label lbSwState;
        private System.Windows.Forms.Timer tmSw;
        /// <summary>
        /// The value 2 must never be multiplied into a voltage, so SwMilliVolt handles it first and
        /// returns 0.
        /// </summary>
        private int swDir = 0;                         // 0 = Stopp, +1/-1/2 = Endlage/Null
        /// <summary>
        /// Set once SwProbe has actually queried the device, so the firmware probe runs only once
        /// per form.
        /// </summary>
        private bool swProbed = false;
        /// <summary>
        /// True only when the probe reply holds "#ABGL" and a non-zero a101 value. It enables the
        /// swivel buttons and is checked before every lock, unlock and setpoint write.
        /// </summary>
        private bool swSupported = false;
        /// <summary>
        /// Digits read after "a101=" in the probe reply. They are sent as the parameter id in
        /// "s&lt;swA101&gt;=&lt;mV&gt;".
        /// </summary>
        private string swA101 = "";
        /// <summary>
        /// Changes only on a confirming "#LOC on" or "#LOC off" reply, or on "lock=1" in the probe.
        /// A lock command that gets no reply leaves it unchanged.
        /// </summary>
        private bool swLocked = false;                 // Freigabe intern gesperrt (Magnet stromlos)
        /// <summary>
        /// The safety prompt is shown until it is answered Yes once, and not again while this form
        /// stays open.
        /// </summary>
        private bool swConfirmed = false;
        /// <summary>
        /// Set when SwStart opened the connection itself. SwStopInternal(true) or the closing
        /// handler then calls ExitComm for it.
        /// </summary>
        private bool swOwnConn = false;
        /// <summary>
        /// True while a calibration step runs. It blocks SwStart and SwTick, because the step pumps
        /// messages (DoEvents, message boxes) and a timer write would mix into the step's serial
        /// replies.
        /// </summary>
        private bool swStepRunning = false;
        /// <summary>
        /// Guards SwTick against re-entry, since SwSendValue can show a modal message box that
        /// keeps the timer firing.
        /// </summary>
        private bool swBusy = false;

        // Wurde im Abgleich bereits ein Schritt gestartet, wird beim Schliessen
        // eines unvollstaendigen Abgleichs nachgefragt.
        private bool calibStepStarted = false;

        // Konfigurations-Sicherung fuer die "Voraussetzungen" (Regelparameter aus
        // der Pruefung): alter Wert wird vor dem Aendern gemerkt
        // und beim Schliessen des Fensters zurueckgeschrieben.
        private class CalibSaved
        {
            /// <summary>
            /// ComID used to find the project entry again and as the id for DownloadParameter.
            /// </summary>
            public string ComId;
            public string Name;
            /// <summary>
            /// Value before the change; CalibRestoreList writes it back.
            /// </summary>
            public string Value;
            public string Format;
            /// <summary>
            /// Fixed value that the rule requires, written by CalibAutoSetRules.
            /// </summary>
            public string Target;
        }
        /// <summary>
        /// Parameters changed by CalibAutoSetRules, in write order. Restores walk it backwards, and
        /// CalibRestoreSilent and CalibRestoreOnClose always clear it.
        /// </summary>
        private List<CalibSaved> calibSaved = new List<CalibSaved>();
        /// <summary>
        /// Writing the rule values is offered at most once per form, so the recursive re-check in
        /// CheckRules cannot ask again, and a No answer stays final.
        /// </summary>
        private bool calibAutoOffered = false;
        /// <summary>
        /// Filled by CalibRestoreOnClose when values were not written back (declined or failed).
        /// The closing handler shows it before deciding whether to unlock.
        /// </summary>
        private string calibChangedNotRestored = "";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Each step group gBStepN holds a title lbN_1, an instruction lbN_2, a value caption
        /// lbN_3, a measured value lbN_4, a Start button btnStepN, a progress picture and a check
        /// label. The handlers find these by building names from the trailing digit, so the names
        /// must keep this pattern.
        /// </summary>
        private GroupBox gBStep1;
        private Label lb1_1;
        private Button btnStep1;
        private Label lb1_3;
        private Label lb1_2;
        private Label lb1_4;
        private GroupBox groupBox2;
        private Label lb0_2;
        private Label lb0_1;
        private Panel panel1;
        private Label lb0_3;
        private GroupBox gBStep2;
        private Label lb2_4;
        private Label lb2_3;
        private Label lb2_2;
        private Label lb2_1;
        private Button btnStep2;
        private GroupBox gBStep3;
        private Label lb3_4;
        private Label lb3_3;
        private Label lb3_2;
        private Label lb3_1;
        private Button btnStep3;
        private GroupBox gBStep4;
        private Label lb4_4;
        private Label lb4_3;
        private Label lb4_2;
        private Label lb4_1;
        private Button btnStep4;
        private GroupBox gBStep5;
        private Label lb5_4;
        private Label lb5_3;
        private Label lb5_2;
        private Label lb5_1;
        private Button btnStep5;
        /// <summary>
        /// Shown while a step runs and passed to HCSCOM.bReadString during the reads. It sits at
        /// the same spot as the matching lbCalibrated check label.
        /// </summary>
        private PictureBox pBStepProgress1;
        private Label lbCalibrated1;
        private PictureBox pBStepProgress2;
        private PictureBox pBStepProgress3;
        private PictureBox pBStepProgress4;
        private PictureBox pBStepProgress5;
        private Label lbCalibrated2;
        private Label lbCalibrated3;
        private Label lbCalibrated4;
        private Label lbCalibrated5;

        /// <summary>
        /// The order matters. Controls must exist before the height is captured and labels
        /// translated. SchwenkenInit comes last because it moves the step groups and replaces
        /// initialSizeHeigth.
        /// </summary>
        public CalibrateForm(CData _cData, ListViewItem activeRow)
        {
            cData = _cData;
            InitializeComponent();

            // Height before the swivel group is added; SchwenkenInit overwrites it with the
            // enlarged height.
            initialSizeHeigth = this.Size.Height;

            pBStepProgress1.Visible = false;
            pBStepProgress2.Visible = false;
            pBStepProgress3.Visible = false;
            pBStepProgress4.Visible = false;
            pBStepProgress5.Visible = false;

            lbCalibrated1.Visible = false;
            lbCalibrated2.Visible = false;
            lbCalibrated3.Visible = false;
            lbCalibrated4.Visible = false;
            lbCalibrated5.Visible = false;   

            // The window icon is read from App.ico in the program's directory.
            Icon icon = new Icon(cData.GetExecPath() + "App.ico");      // MainformIcon
            this.Icon = icon;

            // Labels start with the four-step texts. CheckRules translates again with 5 when a
            // matching rule sets five steps.
            Translate(4);
            // CalibrateState is 1 here, so the default branch runs and only Step 1 can start.
            UpdateControls();

            SchwenkenInit();
        }

        /// <summary>
        /// Enables only the current step's Start button and focuses it. btnStep1 is never disabled
        /// here, so the sequence can always restart from Step 1.
        /// </summary>
        private void UpdateControls()
        {
            switch (CalibrateState)
            {
                case 2:
                    btnStep2.Enabled = true;
                    btnStep3.Enabled = false;
                    btnStep4.Enabled = false;
                    btnStep5.Enabled = false;
                    btnStep2.Focus();
                    break;
                case 3:
                    btnStep2.Enabled = false;
                    btnStep3.Enabled = true;
                    btnStep4.Enabled = false;
                    btnStep5.Enabled = false;
                    btnStep3.Focus();
                    break;
                case 4:
                    btnStep2.Enabled = false;
                    btnStep3.Enabled = false;
                    btnStep4.Enabled = true;
                    btnStep5.Enabled = false;
                    btnStep4.Focus();
                    break;
                case 5:
                    btnStep2.Enabled = false;
                    btnStep3.Enabled = false;
                    btnStep4.Enabled = false;
                    btnStep5.Enabled = true;
                    btnStep5.Focus();

                    // In four-step mode, state 5 means the fourth step just finished, so the
                    // closing action runs here even though btnStep5 was enabled above.
                    if (cData.calibrateSteps == 4)
                    {
                        ShowUserInfo();
                        btnStep1.Focus();
                    }
                    break;
                // Reached after the fifth step in five-step mode; every later step button is
                // disabled.
                case 6:
                    btnStep2.Enabled = false;
                    btnStep3.Enabled = false;
                    btnStep4.Enabled = false;
                    btnStep5.Enabled = false;
                    ShowUserInfo();
                    btnStep1.Focus();
                    break;
                // Covers state 1 and any other value. It clears the value and check markers of
                // steps 2 to 5; Step 1's own markers are managed by the click handler.
                default:
                    btnStep2.Enabled = false;
                    btnStep3.Enabled = false;
                    btnStep4.Enabled = false;
                    btnStep5.Enabled = false;
                    lb2_4.Visible = false;
                    lb3_4.Visible = false;
                    lb4_4.Visible = false;
                    lb5_4.Visible = false;
                    lbCalibrated1.Visible = false;
                    lbCalibrated2.Visible = false;
                    lbCalibrated3.Visible = false;
                    lbCalibrated4.Visible = false;
                    lbCalibrated5.Visible = false;
                    btnStep1.Focus();
                    break;
            }
        }

        /// <summary>
        /// The message box is modal, so the markers are cleared and the calibration data read back
        /// only after the user confirms.
        /// </summary>
        private void ShowUserInfo()
        {
            MessageBox.Show(this, cData.translationZENMEZO.TranslateText("NewStartNecessary"), cData.translationZENMEZO.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            lbCalibrated1.Visible = false;
            lbCalibrated2.Visible = false;
            lbCalibrated3.Visible = false;
            lbCalibrated4.Visible = false;
            lbCalibrated5.Visible = false;   

            lb1_4.Visible = false;
            lb2_4.Visible = false;
            lb3_4.Visible = false;
            lb4_4.Visible = false;
            lb5_4.Visible = false;

            UploadCalibdata();
        }

        /// <summary>
        /// Reads back from the device every project entry beyond column 1 that carries any
        /// calibration flag and is loadable. A failed read ends the loop through status in its
        /// condition.
        /// </summary>
        private void UploadCalibdata()
        {
            bool status = true;

            for (int ii = 0; ii < cData.AktPrjItems.Count && status; ii++)
            {
                if (cData.AktPrjItems[ii].Column > 1 &&
                    (cData.AktPrjItems[ii].Calibrate.value ||
                     cData.AktPrjItems[ii].Calibdata.value ||
                     cData.AktPrjItems[ii].Calibok.value ||
                     cData.AktPrjItems[ii].Calibupload.value) &&
                     cData.AktPrjItems[ii].IsLoadable()
                    )
                {
                    CProjectEntry tmpPrjEntry = cData.AktPrjItems[ii];
                    status = cData.Comm.UploadParameter(ref tmpPrjEntry, false);
                    // Marked as not edited, so the refreshed list does not show the freshly read
                    // value as a user change.
                    cData.AktPrjItems[ii].NotEdited = true;
                }
            }
            // The parameter list is rebuilt once after all reads rather than per entry.
            cData.ParamList.AddItemsToList(cData.ParType, true);
        }

        /// <summary>
        /// Returns false when the monitor or plotter window is open, or when the copy dialog is
        /// cancelled. When CheckCalibOk reports false, no dialog appears and the result stays true.
        /// </summary>
        public bool StartCalibOk()
        {
            bool result = true;

            using (CalibrateCopyForm copyForm = new CalibrateCopyForm(cData))
            {
                if (!cData.dlgFrmMonitor.Visible && !cData.dlgPlotterForm.Visible)
                {
                    // DownloadRequest stays set only around the copy check and dialog, and is
                    // reset right after them.
                    cData.DownloadRequest = true;

                    if (copyForm.CheckCalibOk())
                    {
                        copyForm.StartPosition = FormStartPosition.CenterParent;
                        DialogResult dlgRes = copyForm.ShowDialog();

                        if (dlgRes == DialogResult.Cancel)
                        {
                            result = false;
                        }
                    }
                    cData.DownloadRequest = false;
                }
                else
                {
                    string text = cData.translationZENMEZO.TranslateText("NotStartableWhenMonitorOrOsziVisible");
                    MessageBox.Show(text, "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the active row's Calibrate string. For example "CALIBRATE, P1==0, P2=1" becomes
        /// "P1==0,P2=1" after removing spaces and the prefix, is split into two rules, and "==" is
        /// turned into "=". This yields ruleComId {P1,P2} and RuleValue("0"), RuleValue("1"). With
        /// fewer than two entries the arrays are left as they were.
        /// </summary>
        public void GetRules()
        {
            string rulestr = cData.AktPrjItems[cData.ActiveRowIndex].Calibrate.str.Replace(" ", "").Replace("CALIBRATE,", "");
            string[] rulesArray = rulestr.Split(new char[] { ',' });

            if (rulesArray.Length > 1)
            {
                ruleComId = new string[rulesArray.Length];
                ruleValue = new RuleValue[rulesArray.Length];

                for (int ii = 0; ii < rulesArray.Length; ii++)
                {
                    rulesArray[ii] = rulesArray[ii].Replace("==", "=");
                    string[] elements = rulesArray[ii].Split(new char[] { '=' });
                    ruleComId[ii] = elements[0];
                    // An entry without '=' has no elements[1], and the index throws.
                    ruleValue[ii] = new RuleValue(elements[1]);
                }
            }
        }

        /// <summary>
        /// Most labels use their control Name as the translation key. Every value caption shares
        /// the key "lbx_Value", and the value labels are blanked.
        /// </summary>
        private void Translate(int calibrateSteps)
        {
            Text = cData.translationZENMEZO.TranslateText(Text);

            btnStep1.Text = cData.translationZENMEZO.TranslateText(btnStep1.Text);
            btnStep2.Text = cData.translationZENMEZO.TranslateText(btnStep2.Text);
            btnStep3.Text = cData.translationZENMEZO.TranslateText(btnStep3.Text);
            btnStep4.Text = cData.translationZENMEZO.TranslateText(btnStep4.Text);
            btnStep5.Text = cData.translationZENMEZO.TranslateText(btnStep5.Text);

            lb0_1.Text = lb0_1.Name;
            lb0_1.Text = cData.translationZENMEZO.TranslateText(lb0_1.Text);
            lb0_2.Text = lb0_2.Name;
            lb0_2.Text = cData.translationZENMEZO.TranslateText(lb0_2.Text);
            lb0_3.Text = lb0_3.Name;
            lb0_3.Text = cData.translationZENMEZO.TranslateText(lb0_3.Text);

            lb1_1.Text = lb1_1.Name;
            lb1_1.Text = cData.translationZENMEZO.TranslateText(lb1_1.Text);
            lb1_2.Text = lb1_2.Name;
            lb1_2.Text = cData.translationZENMEZO.TranslateText(lb1_2.Text);
            lb1_3.Text = cData.translationZENMEZO.TranslateText("lbx_Value");
            lb1_4.Text = "";

            lb2_1.Text = lb2_1.Name;
            lb2_1.Text = cData.translationZENMEZO.TranslateText(lb2_1.Text);
            lb2_2.Text = lb2_2.Name;
            lb2_2.Text = cData.translationZENMEZO.TranslateText(lb2_2.Text);
            lb2_3.Text = cData.translationZENMEZO.TranslateText("lbx_Value");
            lb2_4.Text = "";

            lb3_1.Text = lb3_1.Name;
            lb3_1.Text = cData.translationZENMEZO.TranslateText(lb3_1.Text);
            lb3_2.Text = lb3_2.Name;
            lb3_2.Text = cData.translationZENMEZO.TranslateText(lb3_2.Text);
            lb3_3.Text = cData.translationZENMEZO.TranslateText("lbx_Value");
            lb3_4.Text = "";

            string pointname = "";
            // In five-step mode, step 4 tries keys with the suffix "bi". A result starting with
            // "?" counts as untranslated, and both labels then fall back to the plain keys.
            if (calibrateSteps == 5)
            {
                pointname = "bi";
            }

            lb4_1.Text = cData.translationZENMEZO.TranslateText(lb4_1.Name + pointname);
            lb4_2.Text = cData.translationZENMEZO.TranslateText(lb4_2.Name + pointname);
            if (lb4_1.Text.StartsWith("?") || lb4_2.Text.StartsWith("?"))
            {
                lb4_1.Text = cData.translationZENMEZO.TranslateText(lb4_1.Name);
                lb4_2.Text = cData.translationZENMEZO.TranslateText(lb4_2.Name);
            }
            lb4_3.Text = cData.translationZENMEZO.TranslateText("lbx_Value");
            lb4_4.Text = "";

            lb5_1.Text = lb5_1.Name;
            lb5_1.Text = cData.translationZENMEZO.TranslateText(lb5_1.Text);
            lb5_2.Text = lb5_2.Name;
            lb5_2.Text = cData.translationZENMEZO.TranslateText(lb5_2.Text);
            lb5_3.Text = cData.translationZENMEZO.TranslateText("lbx_Value");
            lb5_4.Text = "";
        }

        /// <summary>
        /// Releases the designer container; the runtime-created swivel controls belong to Controls
        /// and are disposed with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The step number is the last character of the button name, so "btnStep3" gives "3". The
        /// step runs only if CheckRules passes; it then sends the start command, waits for the
        /// result and advances CalibrateState on success.
        /// </summary>
        private void btnStep_ClickInner(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            string btnNumber = btn.Name.Substring(btn.Name.Length - 1, 1); // btnStep2 --> 2

            GroupBox gb = GetGroupbox(btnNumber);
            Label lb = GetValueLabel(btnNumber);

            // Step 1 always restarts the sequence. The state is reset and the other Start buttons
            // disabled even before the rules are checked.
            if (btnNumber == "1")
            {
                CalibrateState = 1;
                UpdateControls();
            }

            if (CheckRules())
            {
                bool temporaryOpen = false;
                List<string> answers = new List<string>();
                string answer = "";

                // The progress picture is shown and the old marker hidden only in this branch,
                // where the handler opens its own connection.
                if (!cData.OnlineModus)
                {
                    if (!cData.Comm.InitComm()) return;
                    temporaryOpen = true;

                    DisableCalibrated();
                    EnableProgress();
                    lb.Visible = false;
                    Application.DoEvents();
                }

                bool status = false;
                
                string strCalCmd = cData.ParComId;
                // Sends "s ", the ParComId, a space, the step number and a carriage return. For
                // step 3 that is "s " + ParComId + " 3\r".
                if (cData.HCSCOM.bWriteString("s " + strCalCmd + " " + btnNumber + "" + (char)13, 0))
                {
                    status = bReadString(ref answer);
                    // An immediate "ok" carries the value after the first 'k'. For example "ok
                    // 512" splits into "o" and " 512", and " 512" goes to the value label.
                    if (answer.Contains("ok"))
                    {
                        string[] elements = answer.Split(new char[] { 'k' });
                        lb.Text = elements[1];
                    }
                    else if (answer.Contains("fail"))
                    {
                        status = false;
                        string text = cData.translationZENMEZO.TranslateText("LVDTfail");
                        MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // The long read loop runs only when the first reply was neither a finished "ok"
                // nor a "fail". The read timeout is set to 1 second here and restored afterwards.
                if (status && !answer.Contains("ok"))
                {
                    uint uiSecTimeout = cData.HCSCOM.UiTimeOut;     // save UiTimeout

                    // dtNow holds the deadline (now plus 30 s) and dtEnd the current time. The
                    // loop runs until the time passes the deadline or a read fails.
                    DateTime dtNow = DateTime.Now;
                    DateTime dtEnd = DateTime.Now;
                    dtNow = dtNow.AddMilliseconds(30000);

                    cData.HCSCOM.UiTimeOut = 1000;  //1 sec TimeOut
                    while (dtNow > dtEnd && status)
                    {
                        RefreshProgress();
                        status = bReadString(ref answer);
                        if (status)
                        {
                            // Every line is kept, because "warn" and "fail" take their details
                            // from the line before them, and the exception dump lists them all.
                            answers.Add(answer);
                            try
                            {
                                // Progress lines show their value live. For example "Abgleich:
                                // 512\n" puts " 512" in the label.
                                if (answer.Contains("Abgleich"))
                                {
                                    string[] elements = answer.Split(new char[] { ':' });
                                    lb.Text = elements[1].Replace("\n", "");
                                    lb.Visible = true;
                                    lb.Refresh();
                                }

                                // On "ok" the value is taken from the preceding "Abgleich" line if
                                // there is one. The break leaves status true, so the step counts
                                // as done.
                                if (answer.Contains("ok"))
                                {
                                    if (answers.Count > 1 && answers[answers.Count - 2].Contains("Abgleich"))
                                    {
                                        string[] elements = answers[answers.Count - 2].Split(new char[] { ':' });
                                        lb.Text = elements[1].Replace("\n", ""); ;
                                    }
                                    break;
                                }
                                else if (answer.Contains("warn"))
                                {
                                    string text = answers[answers.Count - 2];
                                    text = text.Replace(" ", "");
                                    text = text.Replace("Abgleich:W", "");
                                    text = text.Replace("\n", "");
                                    text = "WARN" + text;

                                    text = cData.translationZENMEZO.TranslateText(text);
                                    if(text.StartsWith("?"))
                                    {
                                        text = cData.translationZENMEZO.TranslateText("LVDTwarn");
                                    }

                                    MessageBox.Show(text, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    break;
                                }
                                else if (answer.Contains("fail"))
                                {
                                    status = false;
                                    string text = answers[answers.Count - 2];
                                    text = text.Replace(" ", "");
                                    text = text.Replace("Abgleich:F", "");
                                    text = text.Replace("\n", "");
                                    text = "FAIL" + text;

                                    text = cData.translationZENMEZO.TranslateText(text);
                                    if (text.StartsWith("?"))
                                    {
                                        text = cData.translationZENMEZO.TranslateText("LVDTfail");
                                    }

                                    MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    break;
                                }
                            }
                            catch (Exception exc)
                            {
                                string tmpString = "\n";
                                foreach (string item in answers)
                                {
                                    tmpString = tmpString + item + "\n";
                                }
                                MessageBox.Show(exc + tmpString, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                throw;
                            }
                        }
                        // The clock is sampled after each read, so time spent blocked in a read
                        // counts toward the 30 seconds. If the window runs out without a final
                        // reply, status is still true and the step counts as done.
                        dtEnd = DateTime.Now;
                    }

                    // Start calibration and watch if calibration was finished after 30 seconds
                    cData.HCSCOM.UiTimeOut = uiSecTimeout;      // restore UiTimeout
                }

                if (temporaryOpen)
                {
                    cData.Comm.ExitComm();
                }

                DisableProgress();

                // Marks the step that just ran, since CalibrateState still holds its number here,
                // and then moves on to the next one.
                if (status)
                {
                    EnableCalibrated();
                    GetValueLabel(btnNumber).Visible = true;
                    CalibrateState++;
                }
                UpdateControls();
            }
        }
		
		/// <summary>
		/// Repaints the active step's progress picture while the read loop keeps the UI thread
		/// busy.
		/// </summary>
		private void RefreshProgress()
        {
            if (CalibrateState == 1) pBStepProgress1.Refresh();
            if (CalibrateState == 2) pBStepProgress2.Refresh();
            if (CalibrateState == 3) pBStepProgress3.Refresh();
            if (CalibrateState == 4) pBStepProgress4.Refresh();
            if (CalibrateState == 5) pBStepProgress5.Refresh();
        }

        /// <summary>
        /// Reads up to 80 characters ending at a carriage return and passes the active step's
        /// progress picture to the reader. A state outside 1 to 5 reads nothing and returns false.
        /// </summary>
        private bool bReadString(ref string answer)
        {
            bool status = false;

            if (CalibrateState == 1) status = cData.HCSCOM.bReadString(ref answer, 80, (char)13, pBStepProgress1);
            if (CalibrateState == 2) status = cData.HCSCOM.bReadString(ref answer, 80, (char)13, pBStepProgress2);
            if (CalibrateState == 3) status = cData.HCSCOM.bReadString(ref answer, 80, (char)13, pBStepProgress3);
            if (CalibrateState == 4) status = cData.HCSCOM.bReadString(ref answer, 80, (char)13, pBStepProgress4);
            if (CalibrateState == 5) status = cData.HCSCOM.bReadString(ref answer, 80, (char)13, pBStepProgress5);

            return status;
        }

        /// <summary>
        /// Shows the check mark of the step named by CalibrateState.
        /// </summary>
        private void EnableCalibrated()
        {
            if (CalibrateState == 1) lbCalibrated1.Visible = true;
            if (CalibrateState == 2) lbCalibrated2.Visible = true;
            if (CalibrateState == 3) lbCalibrated3.Visible = true;
            if (CalibrateState == 4) lbCalibrated4.Visible = true;
            if (CalibrateState == 5) lbCalibrated5.Visible = true;   

        }

        /// <summary>
        /// Hides all progress pictures at once, because the step that ran may no longer match
        /// CalibrateState.
        /// </summary>
        private void DisableProgress()
        {
            pBStepProgress1.Visible = false;
            pBStepProgress2.Visible = false;
            pBStepProgress3.Visible = false;
            pBStepProgress4.Visible = false;
            pBStepProgress5.Visible = false;
        }

        private void EnableProgress()
        {
            if (CalibrateState == 1) pBStepProgress1.Visible = true;
            if (CalibrateState == 2) pBStepProgress2.Visible = true;
            if (CalibrateState == 3) pBStepProgress3.Visible = true;
            if (CalibrateState == 4) pBStepProgress4.Visible = true;
            if (CalibrateState == 5) pBStepProgress5.Visible = true;
        }

        private void DisableCalibrated()
        {
            if (CalibrateState == 5) lbCalibrated5.Visible = false;
            if (CalibrateState == 4) lbCalibrated4.Visible = false;
            if (CalibrateState == 3) lbCalibrated3.Visible = false;
            if (CalibrateState == 2) lbCalibrated2.Visible = false;
            if (CalibrateState == 1) lbCalibrated1.Visible = false;
        }

        /// <summary>
        /// Each top-level control is cast to GroupBox in the loop. Only group boxes are added to
        /// the form (the designer ones and gBSchwenken), so the cast holds.
        /// </summary>
        private GroupBox GetGroupbox(string btnNumber)
        {
            foreach (GroupBox gb in Controls)
            {
                if (gb.Name == "gBStep" + btnNumber)
                {
                    return gb;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the value label "lb&lt;n&gt;_4" found inside any group box, or null.
        /// </summary>
        private Label GetValueLabel(string btnNumber)
        {
            foreach (GroupBox gb in Controls)
            {
                foreach (Control ctrl in gb.Controls)
                {
                    Label lb = ctrl as Label;

                    if (lb != null)
                    {
                        if (lb.Name == "lb" + btnNumber + "_4") return lb;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true in simulation or when there are no rules. Otherwise it reads each rule's
        /// parameter from the device and checks it against the allowed values. A matching value can
        /// set cData.calibrateSteps. For mismatches it either sets the values and checks again, or
        /// shows an error.
        /// </summary>
        public bool CheckRules()
        {
            bool status = false;

            if (cData.Simulate == true)
            {
                status = true;
            }
            else
            {
                if (ruleComId != null)
                {
                    bool temporaryOpen = false;
                    string diff = "";

                    if (!cData.OnlineModus)
                    {
                        if (!cData.Comm.InitComm()) return false;
                        temporaryOpen = true;
                    }

                    string failedRuleNames = "";
                    List<int> failedIdx = new List<int>();

                    // status starts false, so a first rule whose ComID matches no project entry is
                    // reported as unreadable.
                    for (int ii = 0; ii < ruleComId.Length; ii++)
                    {
                        string name = "";
                        string value = "";

                        for (int jj = 0; jj < cData.AktPrjItems.Count; jj++)
                        {
                            if (ruleComId[ii] == cData.AktPrjItems[jj].ComID)
                            {
                                CProjectEntry tmpPrjEntry = cData.AktPrjItems[jj];
                                status = cData.Comm.UploadParameter(ref tmpPrjEntry, false);
                                if (status)
                                {
                                    name = cData.AktPrjItems[jj].Name;

                                    try
                                    {
                                    string cvt_str = ConvertToDouble(cData.AktPrjItems[jj].Value);
                                    // The value is truncated to an integer text. For example
                                    // "12,7" becomes 12.7 and then "12", and "-0,5" becomes "0".
                                    value = ((int)Convert.ToDouble(cvt_str)).ToString();
                                    }
                                    catch (Exception)
                                    {
                                        string strError = cData.translationZENMEZO.TranslateText("Error");
                                        string strTmp = string.Format("Could not convert Double in CheckRules!\nValue = \"{0}\"", cData.AktPrjItems[jj].Value);

                                        string tmpDecSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                                        string tmpGrpSep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
                                        strTmp = string.Format("{0}\nDecimalseparator: \"{1}\"\nGroupseparator: \"{2}\"\nName: \"{3}\"", strTmp, tmpDecSep, tmpGrpSep, name);

                                        MessageBox.Show(strTmp, strError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        // A value that cannot be parsed is reported with the
                                        // culture's separators and then compared as "0".
                                        value = "0";
                                    }
                                }
                                break;
                            }
                        }

                        // The break stops checking further rules; diff keeps the mismatches
                        // collected before it.
                        if (!status)
                        {
                            string text = cData.translationZENMEZO.TranslateText("Error");
                            MessageBox.Show("Could not read rule!", text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        }

                        bool valueExist = false;
                        string tmpValues = "";
                        // tmpValues gathers the allowed values tested before a match. For example,
                        // allowed {"0","1"} and a read "2" add the line " Name != 0/1" to diff.
                        for (int jj = 0; jj < ruleValue[ii].values.Length; jj++)
                        {
                            if (ruleValue[ii].values[jj] == value)
                            {
                                if (ruleValue[ii].steps[jj] != 0)
                                {
                                    cData.calibrateSteps = ruleValue[ii].steps[jj];
                                }
                                valueExist = true;
                                break;
                            }
                            else
                            {
                                if (jj == 0) tmpValues += ruleValue[ii].values[jj];
                                else tmpValues += ("/" + ruleValue[ii].values[jj]);
                            }
                        }

                        if (!valueExist)
                        {
                            diff += string.Format(" {0} != {1}", name, tmpValues) + "\n";
                            failedIdx.Add(ii);
                        }
                    }

                    // CalibAutoSetRules returns true only after writing the values, and the nested
                    // check then re-reads them. In the nested call the offer flag is already set,
                    // so it cannot offer again. If the check still fails, the changes are undone
                    // without asking.
                    if (diff != "" && CalibAutoSetRules(failedIdx))
                    {
                        // Voraussetzungen automatisch gesetzt (alter Wert wird beim
                        // Schliessen des Fensters zurueckgeschrieben): Pruefung wiederholen
                        status = CheckRules();
                        if (!status) CalibRestoreSilent();
                    }
                    else if (diff != "")
                    {
                        string tmpString = cData.translationZENMEZO.TranslateText("Error");
                        string tmpError = cData.translationZENMEZO.TranslateText("RuleInvalid") + "\n\n";
                        tmpError += diff;

                        MessageBox.Show(tmpError, tmpString, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        status = false;
                    }
                    else
                    {
                        // The step groups are 64 px tall at a 66 px pitch, so hiding Step 5
                        // shrinks the form by 66 px from the baseline; a baseline of 600 gives
                        // 534.
                        if (cData.calibrateSteps == 4)      // B-Injection
                        {
                            gBStep5.Hide();
                            int calibHeigth = initialSizeHeigth - 66;
                            Size = new Size(this.Width, calibHeigth);
                        }
                        else
                        {
                            Translate(cData.calibrateSteps);
                        }
                    }

                    if (temporaryOpen)
                    {
                        cData.Comm.ExitComm();
                    }
                }
                else
                {
                    status = true;
                }
            }
            return status;
        }

        /// <summary>
        /// Turns '.', ',' and ';' into the current culture's decimal separator before parsing.
        /// Under a comma culture "1.5" becomes "1,5", while "1.000,5" becomes "1,000,5" and fails
        /// to parse.
        /// </summary>
        private string ConvertToDouble(string value)
        {
            string tmpSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            value = value.Replace(".", tmpSeparator);
            value = value.Replace(",", tmpSeparator);
            value = value.Replace(";", tmpSeparator);

            return value;
        }

        // ---------------------------------------------------------------
        // Schwenk-Gruppe unter Step1
        // Mit dieser Funktion wird die Pumpe manuell in die beiden
        // Endlagen (+U, -U) und in die Nulllage (0 V) geschwenkt:
        //   - NumericUpDown U   = Schwenkwinkelsollwert (Parameter a101):
        //     s a101=<mV> = Endlage 1, -<mV> = Endlage 2, 0 = Nulllage.
        //   - Stopp             = Freigabe wieder intern sperren.
        // Freigabe intern: "o unlock" gibt sie frei, "o lock" sperrt wieder.
        // Ohne a102-Unterstuetzung der Firmware wird die Gruppe ausgeblendet.
        // Die Gruppe ist eine eigene Group-Box unter "Step 1", der Rest des
        // Fensters rueckt nach unten.
        // ---------------------------------------------------------------
        private string ST(string key, string en, string de, string fr)
        {
            // If the translation lookup throws, the German text is used.
            try { return cData.translationZENMEZO.Text(key, en, de, fr); } catch (Exception) { return de; }
        }

        /// <summary>
        /// Moves every step group down by SW_HEIGHT and puts the swivel group, 108 px tall, into
        /// Step 1's old slot, so Step 1 sits 4 px below it. Ends by wiring the timer and the Load
        /// and FormClosing handlers.
        /// </summary>
        private void SchwenkenInit()
        {
            // Die Schwenk-Gruppe wird als eigene Group-Box direkt unter "Step 1"
            // gelegt, die Schritt-Gruppen ruecken dafuer nach unten.
            foreach (Control c in Controls)
                if (c is GroupBox && c.Name.StartsWith("gBStep")) c.Top += SW_HEIGHT;

            gBSchwenken = new GroupBox();
            gBSchwenken.Name = "gBSchwenken";
            gBSchwenken.Text = ST("CalSwTitle", "Use this function to swivel the pump manually to the end positions", "Pumpe mit dieser Funktion manuell in die Endpositionen schwenken", "Utiliser cette fonction pour faire pivoter manuellement la pompe en butée");
            gBSchwenken.SetBounds(gBStep1.Left, gBStep1.Top - SW_HEIGHT, gBStep1.Width, 108);
            gBSchwenken.Anchor = gBStep1.Anchor;

            Label lbU = new Label();
            lbU.Text = ST("CalSwU", "Swivel angle setpoint U [V]:", "Schwenkwinkelsollwert U [V]:", "Consigne d'angle de pivotement U [V] :");
            lbU.SetBounds(12, 24, 168, 18);
            lbU.AutoEllipsis = true;

            nudSwU = new NumericUpDown();
            nudSwU.DecimalPlaces = 3;
            nudSwU.Minimum = decimal.Zero;
            // The scale arguments fix the range. With scale 3 the maximum 9999 is 9.999 V; the
            // increment 1 with scale 1 is 0.1 V.
            nudSwU.Maximum = new decimal(9999, 0, 0, false, 3);      // 9,999 V
            nudSwU.Increment = new decimal(1, 0, 0, false, 1);
            nudSwU.SetBounds(182, 21, 70, 22);
            try
            {
                decimal su;          // letzter eingegebener Wert (persistent)
                // The last value is restored from UserSettings key "CalSwU". A comma is turned
                // into a point and the text parsed invariantly, so "2,5" gives 2.5. Values outside
                // 0 to 9.999 are ignored.
                if (decimal.TryParse(UserSettings.Get("CalSwU", "0").Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out su)
                    && su >= decimal.Zero && su <= new decimal(9999, 0, 0, false, 3)) nudSwU.Value = su;
            }
            catch (Exception) { }

            btnSwPlus = new Button();
            btnSwPlus.Text = ST("CalSwPlus", "+U (end position 1)", "+U (Endposition 1)", "+U (butée 1)");
            btnSwPlus.SetBounds(12, 50, 136, 28);
            // +U, -U and 0 V map to directions 1, -1 and 2, which SwMilliVolt turns into +U, -U
            // and 0 mV.
            btnSwPlus.Click += delegate { SwStart(1); };

            btnSwMinus = new Button();
            btnSwMinus.Text = ST("CalSwMinus", "-U (end position 2)", "-U (Endposition 2)", "-U (butée 2)");
            btnSwMinus.SetBounds(154, 50, 136, 28);
            btnSwMinus.Click += delegate { SwStart(-1); };

            btnSwZero = new Button();
            btnSwZero.Text = ST("CalSwZero", "0 V (zero position)", "0 V (Nullposition)", "0 V (position zéro)");
            btnSwZero.SetBounds(296, 50, 136, 28);
            btnSwZero.Click += delegate { SwStart(2); };

            btnSwStop = new Button();
            btnSwStop.Text = ST("CalSwStop", "Stop (locked)", "Stopp (gesperrt)", "Arrêt (verrouillé)");
            btnSwStop.SetBounds(438, 50, 136, 28);
            btnSwStop.Click += delegate { SwStop(); };

            lbSwState = new Label();
            lbSwState.SetBounds(12, 84, gBSchwenken.Width - 24, 18);
            lbSwState.AutoEllipsis = true;

            gBSchwenken.Controls.AddRange(new Control[] { lbU, nudSwU, btnSwPlus, btnSwMinus, btnSwZero, btnSwStop, lbSwState });
            Controls.Add(gBSchwenken);

            // Hoehe des Fensters um den Platz der Gruppe vergroessern
            Size = new Size(Width, Height + SW_HEIGHT);
            // The baseline is taken again so the four-step shrink in CheckRules starts from the
            // enlarged height.
            initialSizeHeigth = Size.Height;

            // The timer is only created here; SwStart starts it after the first accepted setpoint.
            tmSw = new System.Windows.Forms.Timer();
            tmSw.Interval = SW_PERIOD_MS;
            tmSw.Tick += SwTick;
            Load += SwLoad;
            FormClosing += SwFormClosing;
            // Runs before the probe, with swSupported false, so the buttons start disabled until
            // Load has probed.
            SwUpdateUi();
        }

        // einmalig: Firmware-Check (ist der Sollwert-Parameter a101 da)
        // und den Sperrzustand lesen
        private void SwProbe()
        {
            // When simulating or offline it returns without setting swProbed, so a later call can
            // still probe.
            if (swProbed || cData.Simulate || !cData.OnlineModus) return;
            swProbed = true;

            try
            {
                string res = SwSend("o ?");
                // Tags are searched only after "#ABGL". For example "#ABGL lock=1 a101=42" gives
                // swLocked true and swA101 "42".
                int start = res.IndexOf("#ABGL");
                if (start >= 0)
                {
                    swLocked = res.IndexOf("lock=1", start) >= 0;

                    int p = res.IndexOf("a101=", start);
                    if (p >= 0)
                    {
                        p += "a101=".Length;
                        int e = p;
                        while (e < res.Length && Char.IsDigit(res[e])) e++;
                        swA101 = res.Substring(p, e - p);
                    }
                }
                swSupported = start >= 0 && swA101 != "" && swA101 != "0";
            }
            catch (Exception)
            {
                swSupported = false;
            }
        }

        // intern sperren (Magnet stromlos) - Rueckmeldung "#LOC on"
        private bool SwLock()
        {
            // The lock state changes only on the confirming reply. The return value is the lock
            // state after the command, and false when unsupported or offline.
            if (!swSupported || !cData.OnlineModus) return false;
            if (SwSend("o lock").Contains("#LOC on")) swLocked = true;
            return swLocked;
        }

        // intern freigeben - Rueckmeldung "#LOC off"
        private bool SwUnlock()
        {
            // Returns true only when the device confirmed the release, or was already known
            // unlocked.
            if (!swSupported || !cData.OnlineModus) return false;
            if (SwSend("o unlock").Contains("#LOC off")) swLocked = false;
            return !swLocked;
        }

        /// <summary>
        /// On Load it probes and locks an unlocked device, so the form always starts with the
        /// enable locked. Exceptions are swallowed. If the firmware lacks support, the group is
        /// removed again and the layout and baseline shifted back.
        /// </summary>
        private void SwLoad(object sender, EventArgs e)
        {
            bool tempOpen = false;
            try
            {
                if (!cData.Simulate)
                {
                    if (!cData.OnlineModus)
                    {
                        if (cData.Comm.InitComm()) tempOpen = true;
                    }
                    SwProbe();
                    if (swSupported && !swLocked) SwLock();
                }
            }
            catch (Exception) { }
            finally
            {
                if (tempOpen) cData.Comm.ExitComm();
            }

            if (!swSupported)
            {
                // Gruppe komplett ausblenden, Abgleich unveraendert
                gBSchwenken.Visible = false;
                foreach (Control c in Controls)
                    if (c is GroupBox && c.Name.StartsWith("gBStep")) c.Top -= SW_HEIGHT;
                Size = new Size(Width, Height - SW_HEIGHT);
                initialSizeHeigth -= SW_HEIGHT;
            }
            SwUpdateUi();
        }

        /// <summary>
        /// Returns early before SchwenkenInit has built the controls. The status text shows, in
        /// order of priority: unsupported, active voltage, locked, nothing.
        /// </summary>
        private void SwUpdateUi()
        {
            if (gBSchwenken == null) return;      // Aufruf vor Anlage der Bedienelemente

            btnSwPlus.Enabled = swSupported;
            btnSwMinus.Enabled = swSupported;
            btnSwZero.Enabled = swSupported;
            btnSwStop.Enabled = swSupported;
            nudSwU.Enabled = swSupported;

            // aktive Richtung gruen hervorheben
            Button[] dirButtons = new Button[] { btnSwPlus, btnSwMinus, btnSwZero };
            int[] dirs = new int[] { 1, -1, 2 };
            for (int ii = 0; ii < dirButtons.Length; ii++)
            {
                bool active = swDir == dirs[ii];
                dirButtons[ii].BackColor = active ? System.Drawing.Color.LightGreen : SystemColors.Control;
                // A custom BackColor only shows with visual styles off, so the active button
                // switches them off and the others switch them back on.
                dirButtons[ii].UseVisualStyleBackColor = !active;
            }

            if (!swSupported)
            {
                lbSwState.ForeColor = SystemColors.GrayText;
                lbSwState.Text = ST("CalSwNotSupported", "Not supported by this firmware.", "Von dieser Firmware nicht unterstützt.", "Non pris en charge par ce firmware.");
            }
            else if (swDir != 0)
            {
                lbSwState.ForeColor = System.Drawing.Color.DarkGreen;
                lbSwState.Text = String.Format(ST("CalSwActive", "active: {0} V", "aktiv: {0} V", "actif : {0} V"), SwValueText());
            }
            else if (swLocked)
            {
                lbSwState.ForeColor = SystemColors.ControlText;
                lbSwState.Text = ST("CalSwLocked", "Enable internally locked - the solenoid is de-energised.", "Freigabe intern gesperrt - Magnet stromlos.", "Validation verrouillée en interne - électroaimant hors tension.");
            }
            else
            {
                lbSwState.ForeColor = SystemColors.ControlText;
                lbSwState.Text = "";
            }
        }

        // Schwenk-Sollwert in mV aus der Richtung (+, -) und dem Feld U
        // Endlage 1(+) = +U<mV>, Endlage 2(-) = -U<mV>, Nulllage = 0 V
        private int SwMilliVolt()
        {
            // Example: U = 2.345 and direction -1 give 2345 multiplied by -1, which is -2345 mV. U
            // has three decimals, so the rounding is exact.
            if (swDir == 2) return 0;
            return (int)Math.Round(nudSwU.Value * 1000) * swDir;
        }

        // Schwenk-Sollwert als Text "+U" / "-U" / "0" in V (3 Nachkommastellen)
        private string SwValueText()
        {
            // -2345 mV is shown as "-2.345" with the current culture's decimal separator, and 0 mV
            // as "0.000".
            int mv = SwMilliVolt();
            return (mv > 0 ? "+" : (mv < 0 ? "-" : "")) + ((decimal)Math.Abs(mv) / 1000).ToString("0.000");
        }

        /// <summary>
        /// Order of steps: confirm safety once, open a connection if offline, remember U, unlock,
        /// check for a fault or missing enable, then send the setpoint. Every failure after the
        /// connection is opened goes through SwStopInternal(true), which locks again and closes the
        /// connection.
        /// </summary>
        private void SwStart(int dir)
        {
            if (!swSupported || swStepRunning) return;
            // Both end positions need a voltage above zero; the zero position needs none.
            if (dir != 2 && nudSwU.Value <= decimal.Zero)
            {
                MessageBox.Show(this, ST("CalSwEnterU", "Please enter the voltage U first.", "Bitte zuerst die Spannung U eingeben.", "Veuillez d'abord saisir la tension U."), gBSchwenken.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                nudSwU.Focus();
                return;
            }
            if (!swConfirmed)
            {
                string warn = ST("CalSwSafety", "The enable is released and the pump is swivelled under open-loop control. Pressure and flow are not controlled.\r\nOn Stop, loss of connection or closing the window the enable is locked internally again (solenoid de-energised).\r\n\r\nSecure the machine, nobody in the danger zone. Continue?", "Die Freigabe wird freigegeben und die Pumpe gesteuert geschwenkt. Druck und Volumenstrom werden dabei nicht geregelt.\r\nBei Stopp, Verbindungsabbruch oder Schließen des Fensters wird die Freigabe wieder intern gesperrt (Magnet stromlos).\r\n\r\nAnlage sichern, niemand im Gefahrenbereich. Fortfahren?", "La validation est libérée et la pompe pivote en commande directe. La pression et le débit ne sont pas régulés.\r\nEn cas d'arrêt, de perte de liaison ou de fermeture de la fenêtre, la validation est à nouveau verrouillée en interne (électroaimant hors tension).\r\n\r\nSécuriser l'installation, personne dans la zone dangereuse. Continuer ?");
                // No is the default button, so pressing Enter does not start swivelling.
                if (MessageBox.Show(this, warn, ST("CalSwSafetyTitle", "Safety notice", "Sicherheitshinweis", "Consigne de sécurité"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    return;
                swConfirmed = true;
            }

            if (!cData.OnlineModus)
            {
                if (!cData.Comm.InitComm()) return;
                swOwnConn = true;
            }

            // letzten Schwenk-Sollwert merken (Dezimalpunkt / InvariantCulture)
            try
            {
                // Saved invariantly, so "2.500" parses again under any culture.
                UserSettings.Set("CalSwU", nudSwU.Value.ToString("0.000", CultureInfo.InvariantCulture));
                UserSettings.Save();
            }
            catch (Exception) { }

            // gesperrt: Freigabe intern freigeben
            if (swLocked && !SwUnlock())
            {
                SwStopInternal(true);
                MessageBox.Show(this, ST("CalSwNoAnswer", "The device did not confirm the setpoint. Swivelling has been stopped.", "Das Gerät hat den Sollwert nicht bestätigt. Das Schwenken wurde beendet.", "Le composant n'a pas confirmé la consigne. Le pivotement a été arrêté."), gBSchwenken.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string reason = SwBlockReason();
            if (reason != "")        // z.B. Stoerung aktiv oder Freigabe fehlt
            {
                SwStopInternal(true);
                MessageBox.Show(this, reason, gBSchwenken.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            swDir = dir;
            // The timer starts only after the device accepted the first value; on failure
            // SwSendValue has already stopped everything.
            if (SwSendValue()) tmSw.Start();
            SwUpdateUi();
        }

        // Schwenk-Sollwert senden; bei Fehler alles stoppen und melden
        private bool SwSendValue()
        {
            // For example swA101 "42", U 1.5 and direction +1 send "s42=1500". The reply must
            // contain "ok".
            string res = SwSend("s" + swA101 + "=" + SwMilliVolt());
            if (res.Contains("ok")) return true;

            SwStopInternal(true);
            string msg;
            // #0005 = Schwenken vom Geraet nicht zugelassen
            if (res.Contains("#0005"))
                msg = ST("CalSwNotAllowed", "The device does not allow swivelling. Required: C1.00 = 0, C2.00 = 0, C6.00 = 0 and C1.26 = 0.", "Das Gerät lässt das Schwenken nicht zu. Voraussetzung: C1.00 = 0, C2.00 = 0, C6.00 = 0 und C1.26 = 0.", "Le composant n'autorise pas le pivotement. Conditions : C1.00 = 0, C2.00 = 0, C6.00 = 0 et C1.26 = 0.");
            else
                msg = ST("CalSwNoAnswer", "The device did not confirm the setpoint. Swivelling has been stopped.", "Das Gerät hat den Sollwert nicht bestätigt. Das Schwenken wurde beendet.", "Le composant n'a pas confirmé la consigne. Le pivotement a été arrêté.");
            MessageBox.Show(this, msg, gBSchwenken.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        /// <summary>
        /// Resends the setpoint so the device keeps getting fresh values while swivelling. A fault
        /// or missing enable is shown in red, but swivelling is not stopped here.
        /// </summary>
        private void SwTick(object sender, EventArgs e)
        {
            if (swDir == 0 || swStepRunning || swBusy) return;      // schwenkt gerade nicht
            swBusy = true;
            try
            {
                if (SwSendValue())
                {
                    SwUpdateUi();
                    string reason = SwBlockReason();
                    if (reason != "")
                    {
                        lbSwState.ForeColor = System.Drawing.Color.Red;
                        lbSwState.Text = reason;
                    }
                }
            }
            finally
            {
                swBusy = false;
            }
        }

        private void SwStop() { SwStopInternal(true); }

        /// <summary>
        /// The timer stops first so no tick resends after the stop. The closing handler passes
        /// false so the connection stays open for the restore and unlock, and closes it in its own
        /// finally.
        /// </summary>
        private void SwStopInternal(bool closeOwnConn)
        {
            tmSw.Stop();
            swDir = 0;
            try { if (swSupported && cData.OnlineModus) SwLock(); } catch (Exception) { }
            if (swOwnConn && closeOwnConn)
            {
                swOwnConn = false;
                try { cData.Comm.ExitComm(); } catch (Exception) { }
            }
            SwUpdateUi();
        }

        // Beim Schliessen des Fensters:
        //   - unvollstaendiger Abgleich: Rueckfrage, "Nein" laesst das Fenster offen
        //   - Schwenken stoppen, Freigabe intern sperren
        //   - fuer die Voraussetzungen geaenderte Parameter zurueckschreiben
        //   - Freigabe wieder freigeben (ggf. mit Rueckfrage)
        //   - eigene Verbindung wieder schliessen
        private void SwFormClosing(object sender, FormClosingEventArgs e)
        {
            // Example: five-step mode with CalibrateState 3 gives "2 of 5". In four-step mode the
            // state reaches 5 after the last step, which counts as complete.
            int calibSteps = cData.calibrateSteps == 5 ? 5 : 4;
            int finishedSteps = CalibrateState - 1;
            if (calibStepStarted && finishedSteps < calibSteps && e.CloseReason == CloseReason.UserClosing)
            {
                string msg = String.Format(ST("CalIncomplete", "The calibration is not complete ({0} of {1} steps done).\r\nThe device stays in calibration mode: the Enable LED flashes and the pump does not control until all steps have been run from Step 1.\r\n\r\nClose anyway?", "Der Abgleich ist nicht abgeschlossen ({0} von {1} Schritten erledigt).\r\nDas Gerät bleibt im Abgleichmodus: Die Enable-LED blinkt und die Pumpe regelt nicht, bis alle Schritte ab Step 1 durchlaufen sind.\r\n\r\nTrotzdem schließen?", "L'étalonnage n'est pas terminé ({0} étapes sur {1} effectuées).\r\nLe composant reste en mode étalonnage : la LED Enable clignote et la pompe ne régule pas tant que toutes les étapes n'ont pas été effectuées à partir de Step 1.\r\n\r\nFermer quand même ?"), finishedSteps, calibSteps);
                // No is the default; it cancels the close and leaves the form and device as they
                // are.
                if (MessageBox.Show(this, msg, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            bool ownOpen = false;
            try
            {
                // A connection is opened only when there is something to lock or unlock.
                if (swSupported && !cData.OnlineModus && cData.Comm.InitComm()) ownOpen = true;
                if (swDir != 0 || swSupported) SwStopInternal(false);
                bool restored = CalibRestoreOnClose();
                // Unlocks without asking when nothing was changed or everything was written back.
                // Otherwise the user decides, and No leaves the device locked.
                if (swSupported && swLocked && cData.OnlineModus)
                {
                    // Wurden die Voraussetzungen nicht zurueckgesetzt, vor dem
                    // Freigeben nachfragen.
                    bool unlockIt = true;
                    if (!restored && calibChangedNotRestored != "")
                    {
                        unlockIt = MessageBox.Show(this, ST("CalUnlockAsk", "The device is still set to open-loop control:", "Das Gerät steht noch auf gesteuert:", "Le composant est encore en commande directe :") + "\r\n\r\n" + calibChangedNotRestored + "\r\n" + ST("CalUnlockAsk2", "Release the enable now? The pump then follows the analog setpoint. With No the device stays locked (display Loc) until it is switched off and on.", "Freigabe jetzt wieder freigeben? Die Pumpe folgt dann dem Analogsollwert. Bei Nein bleibt das Gerät gesperrt (Anzeige Loc), bis es aus- und eingeschaltet wird.", "Libérer la validation maintenant ? La pompe suit alors la consigne analogique. Avec Non, le composant reste verrouillé (affichage Loc) jusqu'à sa mise hors/sous tension."), CalibTitle(),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                    }
                    if (unlockIt) SwUnlock();
                }
            }
            catch (Exception) { }
            finally
            {
                // A connection opened by SwStart is closed here together with the one opened while
                // closing.
                if (swOwnConn) { swOwnConn = false; ownOpen = true; }
                if (ownOpen && cData.OnlineModus) cData.Comm.ExitComm();
            }
        }

        // Grund, warum die Pumpe nicht schwenkt (Stoerung / Enable fehlt),
        // sonst Leerstring
        private string SwBlockReason()
        {
            // Returns "" on any exception, when simulating or offline, and when the status read
            // fails, so a missing answer never blocks swivelling.
            try
            {
                if (cData.Simulate || !cData.OnlineModus) return "";
                byte b = 0;
                System.Threading.Thread.Sleep(5);                       // Antwortdaten abwarten
                // Leftover bytes are drained first so the status reply is not mixed with older
                // input.
                while (cData.HCSCOM.bReadByte(ref b)) { }               // alte Reste raus

                string updateReg = "", contReg = "", dbgFailReg = "";
                if (!cData.Comm.ReadStatus("9998", ref updateReg, ref contReg, ref dbgFailReg)) return "";
                // The three registers arrive as hex text. For example contReg "0002" sets bit
                // value 2, the fault flag, and dbgFailReg "1F" gives fault 31.
                int update = Convert.ToInt32(updateReg, 16);
                int cont = Convert.ToInt32(contReg, 16);
                int fail = Convert.ToInt32(dbgFailReg, 16);

                if ((cont & 2) != 0)           // Stoerung aktiv
                {
                    string key = "MonitorError_" + fail.ToString();
                    string text = cData.translationZENMEZO.TranslateText(key);
                    // If the translation still contains the key it is treated as missing, and the
                    // device description is used. Text after the first '#' is dropped.
                    if (text.IndexOf(key) != -1) text = cData.GetDescription(key, true);
                    text = text.Split(new char[] { '#' })[0].Trim();
                    return String.Format(ST("CalSwFault", "Fault {0}: {1}", "Störung {0}: {1}", "Défaut {0} : {1}"), fail, text);
                }
                // Bit value 64 of the update register clear means the enable is missing.
                if ((update & 64) == 0)
                    return ST("CalSwNoEnable", "Enable missing - the pump does not swivel.", "Freigabe (Enable) fehlt – die Pumpe schwenkt nicht.", "Validation (Enable) absente - la pompe ne pivote pas.");
            }
            catch (Exception) { }
            return "";
        }

        // sendet eine Zeile und liest die Antwort bis zum Zeilenende
        private string SwSend(string cmd)
        {
            // Drains pending input, sends the command as ASCII with a carriage return, and
            // collects bytes for at most 400 ms. It returns whatever arrived, possibly empty, so
            // callers only test for the text they expect.
            byte b = 0;
            while (cData.HCSCOM.bReadByte(ref b)) { }
            byte[] outdata = System.Text.Encoding.ASCII.GetBytes(cmd + "\r");
            cData.HCSCOM.bWriteRaw(outdata, outdata.Length);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            DateTime end = DateTime.Now.AddMilliseconds(400);
            while (DateTime.Now < end)
            {
                bool got = false;
                while (cData.HCSCOM.bReadByte(ref b)) { sb.Append((char)b); got = true; }
                string s = sb.ToString();
                int start = s.IndexOf('#');
                if (start < 0) start = s.IndexOf("ok");
                // The reply counts as complete once a '#' or "ok" appears with a CR or LF after
                // it, for example "x #LOC on\r".
                if (start >= 0 && s.IndexOfAny(new char[] { '\r', (char)0x0A }, start) > start)
                {
                    // Antwort-Ende = Zeilenende
                    break;
                }
                // Waits 10 ms only when no byte came in this round, so a busy stream is read
                // without delay.
                if (!got) System.Threading.Thread.Sleep(10);
            }
            return sb.ToString();
        }
        /// <summary>
        /// When swivelling is supported, a step starts only while a direction is active, because
        /// the enable stays locked otherwise. The finally clears swStepRunning even if the step
        /// throws. The setpoint is then resent at once instead of waiting for the next tick.
        /// </summary>
        private void btnStep_Click(object sender, EventArgs e)
        {
            if (swSupported && swDir == 0)
            {
                MessageBox.Show(this, ST("CalSwFirst", "The enable is locked. First move to the position with +U, -U or 0 V, then press Start.", "Die Freigabe ist gesperrt. Zuerst mit +U, -U oder 0 V die Position anfahren, dann Start drücken.", "La validation est verrouillée. Atteindre d'abord la position avec +U, -U ou 0 V, puis appuyer sur Start."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            calibStepStarted = true;
            swStepRunning = true;
            try { btnStep_ClickInner(sender, e); }
            finally { swStepRunning = false; }

            if (swDir != 0) SwTick(null, null);   // Sollwert nach dem Schritt erneut senden
        }

        // Voraussetzungen (Regel-Bausteine) mit einem Klick umstellen (online);
        // die alten Werte gehen beim Schliessen des Fensters wieder zurueck
        private bool CalibAutoSetRules(List<int> failed)
        {
            // Runs once per form, never in simulation. Only failed rules with one fixed, non-empty
            // allowed value and an existing project entry qualify. Saved values come from the
            // entries as CheckRules just read them.
            if (calibAutoOffered || failed == null || failed.Count == 0 || cData.Simulate) return false;
            calibAutoOffered = true;

            List<CalibSaved> todo = new List<CalibSaved>();
            foreach (int ii in failed)
            {
                if (ruleValue[ii].values.Length != 1 || ruleValue[ii].values[0] == "") continue;  // nur feste Vorgaben
                CProjectEntry item = CalibFindEntry(ruleComId[ii]);
                if (item == null) continue;    // Parameter nicht vorhanden -> von Hand
                CalibSaved s = new CalibSaved();
                s.ComId = item.ComID; s.Name = item.Name; s.Value = item.Value; s.Format = item.Format;
                s.Target = ruleValue[ii].values[0];
                todo.Add(s);
            }
            if (todo.Count == 0) return false;

            SwProbe();   // ist die Schwenk-Gruppe unterstuetzt

            StringBuilder sb = new StringBuilder();
            // Each line reads "    Name:   old  ->  new", for example "    P1:   1  ->  0".
            foreach (CalibSaved it in todo) sb.Append("    " + it.Name + ":   " + it.Value + "  ->  " + it.Target + "\r\n");
            string q = ST("CalRulesAsk", "For the calibration the following parameters must be changed:", "Für den Abgleich müssen folgende Parameter geändert werden:", "Pour l'étalonnage, les paramètres suivants doivent être modifiés :") + "\r\n\r\n" + sb.ToString() + "\r\n";
            if (swSupported)
                q += ST("CalRulesLock", "Before that the enable is locked internally, the solenoid stays de-energised.", "Vorher wird die Freigabe intern gesperrt, der Magnet bleibt stromlos.", "Auparavant, la validation est verrouillée en interne, l'électroaimant reste hors tension.") + "\r\n";
            else
                q += ST("CalRulesWarn", "WARNING: after the change the valve/pump follows the analog setpoint directly and may move. Set the setpoint to 0 or secure the machine.", "ACHTUNG: Nach der Umstellung folgt Ventil/Pumpe direkt dem Analogsollwert und kann sich bewegen. Sollwert auf 0 bringen bzw. Maschine sichern.", "ATTENTION : après la modification, la vanne/pompe suit directement la consigne analogique et peut bouger. Mettre la consigne à 0 ou sécuriser la machine.") + "\r\n";
            q += "\r\n" + ST("CalRulesAsk2", "Change them now? The original values will be restored when the calibration window is closed.", "Jetzt umstellen? Die ursprünglichen Werte werden beim Schließen des Abgleichfensters wiederhergestellt.", "Les modifier maintenant ? Les valeurs d'origine seront rétablies à la fermeture de la fenêtre d'étalonnage.");
            if (MessageBox.Show(q, CalibTitle(), MessageBoxButtons.YesNo, swSupported ? MessageBoxIcon.Question : MessageBoxIcon.Warning) != DialogResult.Yes) return false;

            // With swivel support the enable is locked before any value is written; if the lock is
            // not confirmed, nothing is written.
            if (swSupported && !SwLock()) return false;   // erst sperren - dann umstellen

            List<CalibSaved> done = new List<CalibSaved>();
            foreach (CalibSaved s in todo)
            {
                // The first failed write undoes the values already written, in reverse order, and
                // nothing is added to calibSaved.
                if (!cData.Comm.DownloadParameter(s.ComId, s.Target, s.Format, true, true))
                {
                    CalibRestoreList(done);
                    CalibRefreshList(done);
                    return false;
                }
                done.Add(s);
            }
            calibSaved.AddRange(done);
            CalibRefreshList(done);

            return true;         // Pruefung wiederholen
        }

        private string CalibTitle() { return ST("CalRulesTitle", "Calibration prerequisites", "Voraussetzungen für den Abgleich", "Conditions préalables à l'étalonnage"); }

        /// <summary>
        /// Returns the first entry with that ComID, or null.
        /// </summary>
        private CProjectEntry CalibFindEntry(string comId)
        {
            for (int jj = 0; jj < cData.AktPrjItems.Count; jj++)
                if (cData.AktPrjItems[jj].ComID == comId) return cData.AktPrjItems[jj];
            return null;
        }

        // Liste der gesicherten Werte fuer die Meldungen
        private string CalibSavedList()
        {
            // Each line reads "    Name = old value".
            StringBuilder sb = new StringBuilder();
            foreach (CalibSaved s in calibSaved) sb.Append("    " + s.Name + " = " + s.Value + "\r\n");
            return sb.ToString();
        }

        // schreibt die gesicherten Werte in umgekehrter Reihenfolge zurueck
        private bool CalibRestoreList(List<CalibSaved> list)
        {
            // A failed or throwing write only clears ok; the remaining entries are still written
            // back.
            bool ok = true;
            for (int mm = list.Count - 1; mm >= 0; mm--)
            {
                try
                {
                    if (!cData.Comm.DownloadParameter(list[mm].ComId, list[mm].Value, list[mm].Format, true, true)) ok = false;
                }
                catch (Exception) { ok = false; }
            }
            return ok;
        }

        // liest die betroffenen Parameter neu und aktualisiert die Parameterliste
        private void CalibRefreshList(List<CalibSaved> list)
        {
            // Each parameter is read back and marked unedited, then the list is rebuilt once.
            // Exceptions are swallowed.
            try
            {
                foreach (CalibSaved s in list)
                {
                    CProjectEntry item = CalibFindEntry(s.ComId);
                    if (item != null)
                    {
                        cData.Comm.UploadParameter(ref item, false);
                        item.NotEdited = true;
                    }
                }
                cData.ParamList.AddItemsToList(cData.ParType, true);
            }
            catch (Exception) { }
        }

        // Voraussetzungen ohne Rueckfrage zuruecksetzen (Pruefung trotz
        // Umstellung fehlgeschlagen)
        private void CalibRestoreSilent()
        {
            // Undoes the values without asking, after the re-check failed despite the change. The
            // unlock happens only after a full restore, and the list is cleared in every case.
            if (calibSaved.Count == 0) return;
            bool ok = CalibRestoreList(calibSaved);
            CalibRefreshList(calibSaved);
            if (!ok) MessageBox.Show(ST("CalRestoreFailed", "Not all settings could be restored. Please check:", "Nicht alle Einstellungen konnten wiederhergestellt werden. Bitte prüfen:", "Tous les réglages n'ont pas pu être rétablis. Veuillez vérifier :") + "\r\n\r\n" + CalibSavedList(),
                CalibTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (swLocked) SwUnlock();       // Pumpe wieder regelbar
            calibSaved.Clear();
        }

        // Schreibt die fuer die Voraussetzungen geaenderten Parameter beim
        // Schliessen nach Rueckfrage zurueck. Nicht zurueckgesetzte Werte
        // werden in calibChangedNotRestored gemerkt.
        private bool CalibRestoreOnClose()
        {
            // Returns true when nothing was changed. Yes writes back, opening a connection if
            // offline. No without swivel support shows a reminder to reset by hand. Anything not
            // restored ends up in calibChangedNotRestored, and calibSaved is always cleared.
            calibChangedNotRestored = "";
            if (calibSaved.Count == 0) return true;
            string list = CalibSavedList();
            bool ok = false;
            DialogResult dr = MessageBox.Show(this, ST("CalRestoreAsk", "Restore the settings changed for the calibration?", "Die für den Abgleich geänderten Einstellungen wiederherstellen?", "Rétablir les réglages modifiés pour l'étalonnage ?") + "\r\n\r\n" + list,
                CalibTitle(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            if (dr == DialogResult.Yes)
            {
                bool ownOpen = false;
                Cursor = Cursors.WaitCursor;
                try
                {
                    if (!cData.OnlineModus) ownOpen = cData.Comm.InitComm();
                    if (cData.OnlineModus)
                    {
                        ok = CalibRestoreList(calibSaved);
                        CalibRefreshList(calibSaved);
                    }
                }
                catch (Exception) { ok = false; }
                finally
                {
                    if (ownOpen) cData.Comm.ExitComm();
                    Cursor = Cursors.Default;
                }
                if (!ok) MessageBox.Show(this, ST("CalRestoreFailed", "Not all settings could be restored. Please check:", "Nicht alle Einstellungen konnten wiederhergestellt werden. Bitte prüfen:", "Tous les réglages n'ont pas pu être rétablis. Veuillez vérifier :") + "\r\n\r\n" + list,
                    CalibTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (!swSupported)
            {
                MessageBox.Show(this, ST("CalRestoreHint", "Please re-activate the following settings:", "Bitte folgende Einstellungen wieder aktivieren:", "Veuillez réactiver les réglages suivants :") + "\r\n\r\n" + list,
                    CalibTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            if (!ok) calibChangedNotRestored = list;
            calibSaved.Clear();
            return ok;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout: the header group sits at the top, and the step groups are 64 px tall at
        /// a 66 px pitch starting at y = 98. Every Start button is wired to btnStep_Click. Each
        /// step's progress picture and check label overlap at the same spot.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalibrateForm));
            this.gBStep1 = new System.Windows.Forms.GroupBox();
            this.pBStepProgress1 = new System.Windows.Forms.PictureBox();
            this.lb1_3 = new System.Windows.Forms.Label();
            this.lb1_2 = new System.Windows.Forms.Label();
            this.lb1_1 = new System.Windows.Forms.Label();
            this.btnStep1 = new System.Windows.Forms.Button();
            this.lbCalibrated1 = new System.Windows.Forms.Label();
            this.lb1_4 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lb0_3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lb0_2 = new System.Windows.Forms.Label();
            this.lb0_1 = new System.Windows.Forms.Label();
            this.gBStep2 = new System.Windows.Forms.GroupBox();
            this.pBStepProgress2 = new System.Windows.Forms.PictureBox();
            this.lb2_4 = new System.Windows.Forms.Label();
            this.lb2_3 = new System.Windows.Forms.Label();
            this.lb2_2 = new System.Windows.Forms.Label();
            this.lb2_1 = new System.Windows.Forms.Label();
            this.btnStep2 = new System.Windows.Forms.Button();
            this.lbCalibrated2 = new System.Windows.Forms.Label();
            this.gBStep3 = new System.Windows.Forms.GroupBox();
            this.lbCalibrated3 = new System.Windows.Forms.Label();
            this.pBStepProgress3 = new System.Windows.Forms.PictureBox();
            this.lb3_4 = new System.Windows.Forms.Label();
            this.lb3_3 = new System.Windows.Forms.Label();
            this.lb3_2 = new System.Windows.Forms.Label();
            this.lb3_1 = new System.Windows.Forms.Label();
            this.btnStep3 = new System.Windows.Forms.Button();
            this.gBStep4 = new System.Windows.Forms.GroupBox();
            this.pBStepProgress4 = new System.Windows.Forms.PictureBox();
            this.lb4_4 = new System.Windows.Forms.Label();
            this.lb4_3 = new System.Windows.Forms.Label();
            this.lb4_2 = new System.Windows.Forms.Label();
            this.lb4_1 = new System.Windows.Forms.Label();
            this.btnStep4 = new System.Windows.Forms.Button();
            this.lbCalibrated4 = new System.Windows.Forms.Label();
            this.gBStep5 = new System.Windows.Forms.GroupBox();
            this.pBStepProgress5 = new System.Windows.Forms.PictureBox();
            this.lb5_4 = new System.Windows.Forms.Label();
            this.lb5_3 = new System.Windows.Forms.Label();
            this.lb5_2 = new System.Windows.Forms.Label();
            this.lb5_1 = new System.Windows.Forms.Label();
            this.btnStep5 = new System.Windows.Forms.Button();
            this.lbCalibrated5 = new System.Windows.Forms.Label();
            this.gBStep1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.gBStep2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress2)).BeginInit();
            this.gBStep3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress3)).BeginInit();
            this.gBStep4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress4)).BeginInit();
            this.gBStep5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress5)).BeginInit();
            this.SuspendLayout();
            // 
            // gBStep1
            // 
            this.gBStep1.Controls.Add(this.pBStepProgress1);
            this.gBStep1.Controls.Add(this.lb1_3);
            this.gBStep1.Controls.Add(this.lb1_2);
            this.gBStep1.Controls.Add(this.lb1_1);
            this.gBStep1.Controls.Add(this.btnStep1);
            this.gBStep1.Controls.Add(this.lbCalibrated1);
            this.gBStep1.Controls.Add(this.lb1_4);
            this.gBStep1.Location = new System.Drawing.Point(8, 98);
            this.gBStep1.Name = "gBStep1";
            this.gBStep1.Size = new System.Drawing.Size(595, 64);
            this.gBStep1.TabIndex = 0;
            this.gBStep1.TabStop = false;
            this.gBStep1.Text = "Step1";
            // 
            // pBStepProgress1
            // 
            this.pBStepProgress1.Image = ((System.Drawing.Image)(resources.GetObject("pBStepProgress1.Image")));
            this.pBStepProgress1.Location = new System.Drawing.Point(550, 20);
            this.pBStepProgress1.Name = "pBStepProgress1";
            this.pBStepProgress1.Size = new System.Drawing.Size(32, 32);
            this.pBStepProgress1.TabIndex = 7;
            this.pBStepProgress1.TabStop = false;
            // 
            // lb1_3
            // 
            this.lb1_3.Location = new System.Drawing.Point(440, 24);
            this.lb1_3.Name = "lb1_3";
            this.lb1_3.Size = new System.Drawing.Size(70, 23);
            this.lb1_3.TabIndex = 3;
            this.lb1_3.Text = "Wert:";
            this.lb1_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb1_2
            // 
            this.lb1_2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb1_2.Location = new System.Drawing.Point(100, 35);
            this.lb1_2.Name = "lb1_2";
            this.lb1_2.Size = new System.Drawing.Size(337, 24);
            this.lb1_2.TabIndex = 2;
            this.lb1_2.Text = "Set the sensor to end position 1, then press \"Start\"";
            this.lb1_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb1_1
            // 
            this.lb1_1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb1_1.Location = new System.Drawing.Point(100, 12);
            this.lb1_1.Name = "lb1_1";
            this.lb1_1.Size = new System.Drawing.Size(337, 23);
            this.lb1_1.TabIndex = 1;
            this.lb1_1.Text = "Range Check Side 1 (Reset last setting)";
            this.lb1_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnStep1
            // 
            this.btnStep1.Location = new System.Drawing.Point(16, 22);
            this.btnStep1.Name = "btnStep1";
            this.btnStep1.Size = new System.Drawing.Size(75, 28);
            this.btnStep1.TabIndex = 0;
            this.btnStep1.Text = "Start";
            this.btnStep1.UseVisualStyleBackColor = true;
            this.btnStep1.Click += new System.EventHandler(this.btnStep_Click);
            // 
            // lbCalibrated1
            // 
            this.lbCalibrated1.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated1.Image")));
            this.lbCalibrated1.Location = new System.Drawing.Point(550, 20);
            this.lbCalibrated1.Name = "lbCalibrated1";
            this.lbCalibrated1.Size = new System.Drawing.Size(40, 32);
            this.lbCalibrated1.TabIndex = 7;
            this.lbCalibrated1.Visible = false;
            // 
            // lb1_4
            // 
            this.lb1_4.Location = new System.Drawing.Point(510, 24);
            this.lb1_4.Name = "lb1_4";
            this.lb1_4.Size = new System.Drawing.Size(35, 23);
            this.lb1_4.TabIndex = 4;
            this.lb1_4.Text = "nix";
            this.lb1_4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lb0_3);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.lb0_2);
            this.groupBox2.Controls.Add(this.lb0_1);
            this.groupBox2.Location = new System.Drawing.Point(8, 2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(595, 94);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // lb0_3
            // 
            this.lb0_3.Location = new System.Drawing.Point(100, 64);
            this.lb0_3.Name = "lb0_3";
            this.lb0_3.Size = new System.Drawing.Size(485, 23);
            this.lb0_3.TabIndex = 6;
            this.lb0_3.Text = "If the calibration process is not proper done, the error \"--23\" will appear.";
            this.lb0_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Location = new System.Drawing.Point(21, 26);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(48, 48);
            this.panel1.TabIndex = 5;
            // 
            // lb0_2
            // 
            this.lb0_2.Location = new System.Drawing.Point(100, 39);
            this.lb0_2.Name = "lb0_2";
            this.lb0_2.Size = new System.Drawing.Size(485, 26);
            this.lb0_2.TabIndex = 2;
            this.lb0_2.Text = "For the hole process, please disable the \"closed loop\" Mode, f.e. C1.00 = 0";
            this.lb0_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb0_1
            // 
            this.lb0_1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb0_1.ForeColor = System.Drawing.Color.Red;
            this.lb0_1.Location = new System.Drawing.Point(100, 16);
            this.lb0_1.Name = "lb0_1";
            this.lb0_1.Size = new System.Drawing.Size(394, 23);
            this.lb0_1.TabIndex = 1;
            this.lb0_1.Text = "Attention, for safety reason !!!";
            this.lb0_1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // gBStep2
            // 
            this.gBStep2.Controls.Add(this.pBStepProgress2);
            this.gBStep2.Controls.Add(this.lb2_4);
            this.gBStep2.Controls.Add(this.lb2_3);
            this.gBStep2.Controls.Add(this.lb2_2);
            this.gBStep2.Controls.Add(this.lb2_1);
            this.gBStep2.Controls.Add(this.btnStep2);
            this.gBStep2.Controls.Add(this.lbCalibrated2);
            this.gBStep2.Location = new System.Drawing.Point(8, 164);
            this.gBStep2.Name = "gBStep2";
            this.gBStep2.Size = new System.Drawing.Size(595, 64);
            this.gBStep2.TabIndex = 2;
            this.gBStep2.TabStop = false;
            this.gBStep2.Text = "Step2";
            // 
            // pBStepProgress2
            // 
            this.pBStepProgress2.Image = ((System.Drawing.Image)(resources.GetObject("pBStepProgress2.Image")));
            this.pBStepProgress2.Location = new System.Drawing.Point(550, 20);
            this.pBStepProgress2.Name = "pBStepProgress2";
            this.pBStepProgress2.Size = new System.Drawing.Size(32, 32);
            this.pBStepProgress2.TabIndex = 8;
            this.pBStepProgress2.TabStop = false;
            // 
            // lb2_4
            // 
            this.lb2_4.Location = new System.Drawing.Point(510, 27);
            this.lb2_4.Name = "lb2_4";
            this.lb2_4.Size = new System.Drawing.Size(35, 23);
            this.lb2_4.TabIndex = 4;
            this.lb2_4.Text = "nix";
            this.lb2_4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb2_3
            // 
            this.lb2_3.Location = new System.Drawing.Point(440, 27);
            this.lb2_3.Name = "lb2_3";
            this.lb2_3.Size = new System.Drawing.Size(70, 23);
            this.lb2_3.TabIndex = 3;
            this.lb2_3.Text = "Wert:";
            this.lb2_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb2_2
            // 
            this.lb2_2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb2_2.Location = new System.Drawing.Point(100, 35);
            this.lb2_2.Name = "lb2_2";
            this.lb2_2.Size = new System.Drawing.Size(337, 24);
            this.lb2_2.TabIndex = 2;
            this.lb2_2.Text = "Set the sensor to end position 1, then press \"Start\"";
            this.lb2_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb2_1
            // 
            this.lb2_1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb2_1.Location = new System.Drawing.Point(100, 12);
            this.lb2_1.Name = "lb2_1";
            this.lb2_1.Size = new System.Drawing.Size(337, 23);
            this.lb2_1.TabIndex = 1;
            this.lb2_1.Text = "Range Check Side 1 (Reset last setting)";
            this.lb2_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnStep2
            // 
            this.btnStep2.Location = new System.Drawing.Point(16, 27);
            this.btnStep2.Name = "btnStep2";
            this.btnStep2.Size = new System.Drawing.Size(75, 28);
            this.btnStep2.TabIndex = 0;
            this.btnStep2.Text = "Start";
            this.btnStep2.UseVisualStyleBackColor = true;
            this.btnStep2.Click += new System.EventHandler(this.btnStep_Click);
            // 
            // lbCalibrated2
            // 
            this.lbCalibrated2.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated2.Image")));
            this.lbCalibrated2.Location = new System.Drawing.Point(550, 20);
            this.lbCalibrated2.Name = "lbCalibrated2";
            this.lbCalibrated2.Size = new System.Drawing.Size(40, 32);
            this.lbCalibrated2.TabIndex = 9;
            this.lbCalibrated2.Visible = false;
            // 
            // gBStep3
            // 
            this.gBStep3.Controls.Add(this.lbCalibrated3);
            this.gBStep3.Controls.Add(this.pBStepProgress3);
            this.gBStep3.Controls.Add(this.lb3_4);
            this.gBStep3.Controls.Add(this.lb3_3);
            this.gBStep3.Controls.Add(this.lb3_2);
            this.gBStep3.Controls.Add(this.lb3_1);
            this.gBStep3.Controls.Add(this.btnStep3);
            this.gBStep3.Location = new System.Drawing.Point(8, 230);
            this.gBStep3.Name = "gBStep3";
            this.gBStep3.Size = new System.Drawing.Size(595, 64);
            this.gBStep3.TabIndex = 3;
            this.gBStep3.TabStop = false;
            this.gBStep3.Text = "Step3";
            // 
            // lbCalibrated3
            // 
            this.lbCalibrated3.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated3.Image")));
            this.lbCalibrated3.Location = new System.Drawing.Point(550, 20);
            this.lbCalibrated3.Name = "lbCalibrated3";
            this.lbCalibrated3.Size = new System.Drawing.Size(40, 32);
            this.lbCalibrated3.TabIndex = 10;
            this.lbCalibrated3.Visible = false;
            // 
            // pBStepProgress3
            // 
            this.pBStepProgress3.Image = ((System.Drawing.Image)(resources.GetObject("pBStepProgress3.Image")));
            this.pBStepProgress3.Location = new System.Drawing.Point(550, 20);
            this.pBStepProgress3.Name = "pBStepProgress3";
            this.pBStepProgress3.Size = new System.Drawing.Size(32, 32);
            this.pBStepProgress3.TabIndex = 9;
            this.pBStepProgress3.TabStop = false;
            // 
            // lb3_4
            // 
            this.lb3_4.Location = new System.Drawing.Point(510, 27);
            this.lb3_4.Name = "lb3_4";
            this.lb3_4.Size = new System.Drawing.Size(35, 23);
            this.lb3_4.TabIndex = 4;
            this.lb3_4.Text = "nix";
            this.lb3_4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb3_3
            // 
            this.lb3_3.Location = new System.Drawing.Point(440, 27);
            this.lb3_3.Name = "lb3_3";
            this.lb3_3.Size = new System.Drawing.Size(70, 23);
            this.lb3_3.TabIndex = 3;
            this.lb3_3.Text = "Wert:";
            this.lb3_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb3_2
            // 
            this.lb3_2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb3_2.Location = new System.Drawing.Point(100, 35);
            this.lb3_2.Name = "lb3_2";
            this.lb3_2.Size = new System.Drawing.Size(337, 24);
            this.lb3_2.TabIndex = 2;
            this.lb3_2.Text = "Set the sensor to end position 1, then press \"Start\"";
            this.lb3_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb3_1
            // 
            this.lb3_1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb3_1.Location = new System.Drawing.Point(100, 12);
            this.lb3_1.Name = "lb3_1";
            this.lb3_1.Size = new System.Drawing.Size(337, 23);
            this.lb3_1.TabIndex = 1;
            this.lb3_1.Text = "Range Check Side 1 (Reset last setting)";
            this.lb3_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnStep3
            // 
            this.btnStep3.Location = new System.Drawing.Point(16, 22);
            this.btnStep3.Name = "btnStep3";
            this.btnStep3.Size = new System.Drawing.Size(75, 28);
            this.btnStep3.TabIndex = 0;
            this.btnStep3.Text = "Start";
            this.btnStep3.UseVisualStyleBackColor = true;
            this.btnStep3.Click += new System.EventHandler(this.btnStep_Click);
            // 
            // gBStep4
            // 
            this.gBStep4.Controls.Add(this.pBStepProgress4);
            this.gBStep4.Controls.Add(this.lb4_4);
            this.gBStep4.Controls.Add(this.lb4_2);
            this.gBStep4.Controls.Add(this.lb4_1);
            this.gBStep4.Controls.Add(this.btnStep4);
            this.gBStep4.Controls.Add(this.lbCalibrated4);
            this.gBStep4.Controls.Add(this.lb4_3);
            this.gBStep4.Location = new System.Drawing.Point(8, 296);
            this.gBStep4.Name = "gBStep4";
            this.gBStep4.Size = new System.Drawing.Size(595, 64);
            this.gBStep4.TabIndex = 4;
            this.gBStep4.TabStop = false;
            this.gBStep4.Text = "Step4";
            // 
            // pBStepProgress4
            // 
            this.pBStepProgress4.Image = ((System.Drawing.Image)(resources.GetObject("pBStepProgress4.Image")));
            this.pBStepProgress4.Location = new System.Drawing.Point(550, 20);
            this.pBStepProgress4.Name = "pBStepProgress4";
            this.pBStepProgress4.Size = new System.Drawing.Size(32, 32);
            this.pBStepProgress4.TabIndex = 10;
            this.pBStepProgress4.TabStop = false;
            // 
            // lb4_4
            // 
            this.lb4_4.Location = new System.Drawing.Point(510, 27);
            this.lb4_4.Name = "lb4_4";
            this.lb4_4.Size = new System.Drawing.Size(35, 23);
            this.lb4_4.TabIndex = 4;
            this.lb4_4.Text = "nix";
            this.lb4_4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb4_3
            // 
            this.lb4_3.Location = new System.Drawing.Point(440, 27);
            this.lb4_3.Name = "lb4_3";
            this.lb4_3.Size = new System.Drawing.Size(70, 23);
            this.lb4_3.TabIndex = 3;
            this.lb4_3.Text = "Wert:";
            this.lb4_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb4_2
            // 
            this.lb4_2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb4_2.Location = new System.Drawing.Point(100, 35);
            this.lb4_2.Name = "lb4_2";
            this.lb4_2.Size = new System.Drawing.Size(337, 24);
            this.lb4_2.TabIndex = 2;
            this.lb4_2.Text = "Set the sensor to end position 1, then press \"Start\"";
            this.lb4_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb4_1
            // 
            this.lb4_1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb4_1.Location = new System.Drawing.Point(100, 12);
            this.lb4_1.Name = "lb4_1";
            this.lb4_1.Size = new System.Drawing.Size(337, 23);
            this.lb4_1.TabIndex = 1;
            this.lb4_1.Text = "Range Check Side 1 (Reset last setting)";
            this.lb4_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnStep4
            // 
            this.btnStep4.Location = new System.Drawing.Point(16, 22);
            this.btnStep4.Name = "btnStep4";
            this.btnStep4.Size = new System.Drawing.Size(75, 28);
            this.btnStep4.TabIndex = 0;
            this.btnStep4.Text = "Start";
            this.btnStep4.UseVisualStyleBackColor = true;
            this.btnStep4.Click += new System.EventHandler(this.btnStep_Click);
            // 
            // lbCalibrated4
            // 
            this.lbCalibrated4.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated4.Image")));
            this.lbCalibrated4.Location = new System.Drawing.Point(550, 20);
            this.lbCalibrated4.Name = "lbCalibrated4";
            this.lbCalibrated4.Size = new System.Drawing.Size(40, 32);
            this.lbCalibrated4.TabIndex = 11;
            this.lbCalibrated4.Visible = false;
            // 
            // gBStep5
            // 
            this.gBStep5.Controls.Add(this.pBStepProgress5);
            this.gBStep5.Controls.Add(this.lb5_4);
            this.gBStep5.Controls.Add(this.lb5_3);
            this.gBStep5.Controls.Add(this.lb5_2);
            this.gBStep5.Controls.Add(this.lb5_1);
            this.gBStep5.Controls.Add(this.btnStep5);
            this.gBStep5.Controls.Add(this.lbCalibrated5);
            this.gBStep5.Location = new System.Drawing.Point(8, 362);
            this.gBStep5.Name = "gBStep5";
            this.gBStep5.Size = new System.Drawing.Size(595, 64);
            this.gBStep5.TabIndex = 5;
            this.gBStep5.TabStop = false;
            this.gBStep5.Text = "Step5";
            // 
            // pBStepProgress5
            // 
            this.pBStepProgress5.Image = ((System.Drawing.Image)(resources.GetObject("pBStepProgress5.Image")));
            this.pBStepProgress5.Location = new System.Drawing.Point(550, 20);
            this.pBStepProgress5.Name = "pBStepProgress5";
            this.pBStepProgress5.Size = new System.Drawing.Size(32, 32);
            this.pBStepProgress5.TabIndex = 10;
            this.pBStepProgress5.TabStop = false;
            // 
            // lb5_4
            // 
            this.lb5_4.Location = new System.Drawing.Point(510, 27);
            this.lb5_4.Name = "lb5_4";
            this.lb5_4.Size = new System.Drawing.Size(35, 23);
            this.lb5_4.TabIndex = 4;
            this.lb5_4.Text = "nix";
            this.lb5_4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb5_3
            // 
            this.lb5_3.Location = new System.Drawing.Point(440, 27);
            this.lb5_3.Name = "lb5_3";
            this.lb5_3.Size = new System.Drawing.Size(70, 23);
            this.lb5_3.TabIndex = 3;
            this.lb5_3.Text = "Wert:";
            this.lb5_3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb5_2
            // 
            this.lb5_2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb5_2.Location = new System.Drawing.Point(100, 35);
            this.lb5_2.Name = "lb5_2";
            this.lb5_2.Size = new System.Drawing.Size(337, 24);
            this.lb5_2.TabIndex = 2;
            this.lb5_2.Text = "Set the sensor to end position 1, then press \"Start\"";
            this.lb5_2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lb5_1
            // 
            this.lb5_1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lb5_1.Location = new System.Drawing.Point(100, 12);
            this.lb5_1.Name = "lb5_1";
            this.lb5_1.Size = new System.Drawing.Size(337, 23);
            this.lb5_1.TabIndex = 1;
            this.lb5_1.Text = "Range Check Side 1 (Reset last setting)";
            this.lb5_1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnStep5
            // 
            this.btnStep5.Location = new System.Drawing.Point(16, 22);
            this.btnStep5.Name = "btnStep5";
            this.btnStep5.Size = new System.Drawing.Size(75, 28);
            this.btnStep5.TabIndex = 0;
            this.btnStep5.Text = "Start";
            this.btnStep5.UseVisualStyleBackColor = true;
            this.btnStep5.Click += new System.EventHandler(this.btnStep_Click);
            // 
            // lbCalibrated5
            // 
            this.lbCalibrated5.Image = ((System.Drawing.Image)(resources.GetObject("lbCalibrated5.Image")));
            this.lbCalibrated5.Location = new System.Drawing.Point(550, 20);
            this.lbCalibrated5.Name = "lbCalibrated5";
            this.lbCalibrated5.Size = new System.Drawing.Size(40, 32);
            this.lbCalibrated5.TabIndex = 11;
            this.lbCalibrated5.Visible = false;
            // 
            // CalibrateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 432);
            this.Controls.Add(this.gBStep5);
            this.Controls.Add(this.gBStep4);
            this.Controls.Add(this.gBStep3);
            this.Controls.Add(this.gBStep2);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.gBStep1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CalibrateForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CalibrateForm";
            this.gBStep1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.gBStep2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress2)).EndInit();
            this.gBStep3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress3)).EndInit();
            this.gBStep4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress4)).EndInit();
            this.gBStep5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pBStepProgress5)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
