using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using DormeVex.Data;
using DormeVex.Forms;
using DormeVex.Forms.Graph;

namespace DormeVex.Com
{
    public class ComManager
    {
        public string comError = "";
        private CData cData;
        private bool versionIsDifferent = false;
        private double[] scalingValues = new double[4];
        private bool cancel = false;
        private int errorCounter = 0;
        public System.DateTime StartOsziTimeNow = System.DateTime.Now;

        #region Oszi streaming (linebuffered, framed-answer mode)
        // While the oscilloscope is streaming, incoming bytes are split on '\n' into complete lines.
        // Lines starting with " a;" or " a " are oscilloscope data lines, everything else is an answer
        // (for example to a parameter set) and is kept separately for the caller.
        private Queue<string> osziLines = new Queue<string>();
        private StringBuilder osziRx = new StringBuilder();
        private byte[] osziChunk = new byte[4096];
        private object osziLock = new object();

        // answers that are not oscilloscope data lines, collected while the oscilloscope is streaming
        private Queue<string> osziAnswers = new Queue<string>();

        // bounded diagnostics of the oscilloscope pipe: the last lines sent/received. When a parameter
        // set fails while the oscilloscope is running, this is written to OsziPara.log.
        private List<string> osziDiag = new List<string>();

        // the info about unanswered parameter sets during a running oscilloscope is shown once per run
        public bool OsziParaUnsupportedShown = false;
        #endregion

        private string lastIdAnswer = "";
        private string lastAppStateId = null;  // last reported id answer, to avoid repeated queries

        public int DownloadCount = 0;

        public ComManager(CData _cData)
        {
            this.cData = _cData;
        }

        public bool VersionIsDifferent
        {
            get { return versionIsDifferent; }
            set { versionIsDifferent = value; }
        }

        public bool InitComm()
        {
            return InitComm(cData.zenmezoAppl);
        }

        public bool InitComm(IWin32Window parent)
        {
            bool ok = false;
            bool opened = false;
            string protocolCommand = "@pcon\r";
            string answer = "";
            versionIsDifferent = false;

            cData.HCSCOM.SetPortParameter(cData.ComPort, 19200, 0, 8, 0);
            ok = cData.HCSCOM.bOpen();
            if (cData.Simulate)
                ok = true;

            if (ok)
            {
                opened = true;
                cData.HCSCOM.bWriteString(protocolCommand, 0);
                ok = cData.HCSCOM.bReadString(ref answer, protocolCommand.Length, 13, null);
                Thread.Sleep(cData.applConfig.WaitTime);

                if (ok || cData.Simulate)
                {
                    ok = ReadVersion();

                    if (ok && !cData.Simulate && lastIdAnswer != lastAppStateId)
                    {
                        QueryAppState();
                        lastAppStateId = lastIdAnswer;
                    }
                }

                if (!ok && !VersionIsDifferent)
                {
                    MessageBox.Show(parent, cData.translationZENMEZO.TranslateText("ReadVersion"),
                        cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                versionIsDifferent = false;
            }

            if (ok)
            {
                cData.OnlineModus = true;
            }
            else
            {
                if (!opened)
                {
                    string err = string.Format(cData.translationZENMEZO.TranslateText("PortOpen"), cData.ComPort);
                    MessageBox.Show(parent, err, cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                ExitComm();
            }

            cData.zenmezoAppl.SetStatusBar();

            if (ok)
            {
                if (!cData.Simulate)
                {
                    ok = TryBaudrateSwitching();
                }
            }
            return ok;
        }

        private bool TryBaudrateSwitching()
        {
            bool ok;
            string valBaudrate = "";
            string commBaudrate = cData.Baudrate;

            if (!cData.SwitchBaudrate || commBaudrate == "19200")
            {
                return true;
            }

            string protocolCommand = "@Baud " + commBaudrate + "\r";
            string answer = "";
            string baudcommand = "";
            cData.Delayed = true;
#if DEBUG
            double ms1, ms2, ms3, ms4;
            System.DateTime now = System.DateTime.Now;
#endif
            cData.HCSCOM.bWriteString(protocolCommand, 0);
#if DEBUG
            ms1 = (System.DateTime.Now - now).TotalMilliseconds;
#endif
            cData.HCSCOM.Close();
#if DEBUG
            ms2 = (System.DateTime.Now - now).TotalMilliseconds;
#endif

            cData.HCSCOM.SetPortParameter(cData.ComPort, Convert.ToInt32(commBaudrate), 0, 8, 0);
#if DEBUG
            ms3 = (System.DateTime.Now - now).TotalMilliseconds;
#endif
            ok = cData.HCSCOM.bOpen();
#if DEBUG
            ms4 = (System.DateTime.Now - now).TotalMilliseconds;
#endif

            if (ok)
            {
                ok = cData.HCSCOM.bReadString(ref valBaudrate, protocolCommand.Length, 13, null);

                if (ok && valBaudrate.Contains("yxc"))
                {
                    answer = valBaudrate.Replace("\n", "\r");
                    ok = cData.HCSCOM.bWriteString(answer, 0);
#if DEBUG
                    ms2 = (System.DateTime.Now - now).TotalMilliseconds;
#endif
                }
                else
                {
                    string mess = String.Format("Baudrate {0} not valid.\n{1} switch to Baudrate 19200.\nTry again.",
                        commBaudrate, Path.GetFileNameWithoutExtension(Application.ExecutablePath));
                    MessageBox.Show(null, mess, cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    ExitComm();
                    cData.SwitchBaudrate = false;
                }
            }
            else
            {
                string mess = String.Format("Could not open Comport with Baudrate: {0}.\n{1} switch to Baudrate 19200.\nTry again.",
                    commBaudrate, Path.GetFileNameWithoutExtension(Application.ExecutablePath));
                MessageBox.Show(null, mess, cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                ExitComm();
                cData.SwitchBaudrate = false;
            }

            cData.Delayed = false;
            return ok;
        }

        public bool InitTerminal()
        {
            bool ok = false;
            string protocolCommand = "@termon\r";
            string answer = "";

            cData.HCSCOM.bWriteString(protocolCommand, 0);
            ok = cData.HCSCOM.bReadString(ref answer, protocolCommand.Length, 13, null);
            Thread.Sleep(cData.applConfig.WaitTime);

            return ok;
        }

        public bool ExecuteCommand(string command)
        {
            bool ok = false;
            string cmd = command + "\r";
            string answer = "";

            cData.HCSCOM.bWriteString(cmd, 0);
            // We need the response to tell whether the command was accepted or not
            ok = cData.HCSCOM.bReadString(ref answer, cmd.Length, 13, null);

            return ok;
        }

        /// <summary>
        /// Asks the card for its application state ("@info") and reports it to the status bar.
        /// </summary>
        public void QueryAppState()
        {
            QueryAppState(false);
        }

        /// <summary>
        /// As QueryAppState, but with force=true the query is done for every card type.
        /// </summary>
        public void QueryAppState(bool force)
        {
            string ver = "";
            string act = "";
            try
            {
                string typeRaw = cData.IdTypeRaw.ToUpper();
                if (force || typeRaw == "DAC-5" || typeRaw == "DMA-3")
                {
                    // first drop everything the card sent since the last contact
                    byte b = 0;
                    while (cData.HCSCOM.bReadByte(ref b)) { }

                    // the reply is read until the closing question shows up, but 3 s max.
                    byte[] q = System.Text.Encoding.ASCII.GetBytes("@info\r");
                    cData.HCSCOM.bWriteRaw(q, q.Length);
                    StringBuilder rx = new StringBuilder();
                    DateTime until = DateTime.Now.AddMilliseconds(3000);
                    while (DateTime.Now < until)
                    {
                        bool had = false;
                        while (cData.HCSCOM.bReadByte(ref b)) { rx.Append((char)b); had = true; }
                        if (rx.ToString().IndexOf("to finish", StringComparison.OrdinalIgnoreCase) >= 0)
                            break;
                        if (!had) System.Threading.Thread.Sleep(20);
                    }

                    // answer the closing question with Return
                    q = System.Text.Encoding.ASCII.GetBytes("\r");
                    cData.HCSCOM.bWriteRaw(q, q.Length);
                    System.Threading.Thread.Sleep(150);
                    while (cData.HCSCOM.bReadByte(ref b)) { }  // drain the echo, so it can't reach the next reply

                    string s = rx.ToString();
                    int i = s.IndexOf("File info STM32 firmware", StringComparison.OrdinalIgnoreCase);
                    if (i >= 0)
                    {
                        // "App :" with the blank - plain "App" would also match the neighbouring word
                        ver = InfoValue(s, i, "App :");
                        if (ver == "") ver = InfoValue(s, i, "App:"); // or without blank?
                        act = InfoValue(s, i, "Activ:");
                    }
                }
            }
            catch (Exception) { ver = ""; act = ""; }

            try
            {
                cData.zenmezoAppl.SetAppState(ver, act);
            }
            catch (Exception) { }
        }

        public static string InfoValue(string s, int from, string key)
        {
            int i = s.IndexOf(key, from, StringComparison.OrdinalIgnoreCase);
            if (i < 0) return "";
            i += key.Length;
            int e = s.IndexOfAny(new char[] { '\r', '\n' }, i);
            return (e > i ? s.Substring(i, e - i) : s.Substring(i)).Trim();
        }

        public void ExitComm()
        {
            if (cData.Baudrate != "19200")
            {
                cData.Delayed = true;
                string protocolCommand = "@Baud\r";
                cData.HCSCOM.bWriteString(protocolCommand, 0);
                //The device don't answer any characters
                cData.Delayed = false;
            }
            cData.HCSCOM.Close();
            cData.OnlineModus = false;
        }

        private bool ReadVersion()
        {
            bool ok = false;
            string send = "@id\r";

            if (cData.downloadData)
                CheckAndAdaptEKB();

            ok = GetReadVersion(send);
            return ok;
        }

        private bool GetReadVersion(string send)
        {
            bool ok = GetFormattedReadVersion(send);
            if (ok)
            {
                if (cData.downloadData && cData.SerialNo == "-1")
                {
                    MessageBox.Show(cData.zenmezoAppl, cData.translationZENMEZO.TranslateText("IllegalSerialNumber"),
                        cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    versionIsDifferent = true;
                    return false;
                }
            }

            if (!ok && !versionIsDifferent && !cancel)
            {
                cData.HCSCOM.Close();
                cData.HCSCOM.bOpen();
                ok = GetFormattedReadVersion(send);
                if (!ok && !versionIsDifferent && !cancel)
                {
                    cData.HCSCOM.Close();
                    cData.HCSCOM.bOpen();
                    ok = GetFormattedReadVersion(send);
                }
            }
            return ok;
        }

        private bool GetFormattedReadVersion(string send)
        {
            bool ok;
            string answer = "";

            if (cData.Simulate)
            {
                answer = "1   >DLVDT>1>1000 >1,00*  >0,01 >------------x--->95 >DLVDT";
                ok = true;
            }
            else
            {
                cData.HCSCOM.bWriteString(send, 0);
                ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
                Thread.Sleep(cData.applConfig.WaitTime);
            }
            if (ok)
            {
                try
                {
                    if (ok)
                    {
                        if (null != answer)
                        {
                            string[] seps = answer.Split('>');
                            if ((null != seps) && (seps.Length > 5))
                                cData.IdTypeRaw = seps[1].Trim(); // has to be on that place of answer
                            lastIdAnswer = answer;
                            if ((null != seps) && (seps.Length > 5))
                            {
                                CKonfigEntry readedEntry = new CKonfigEntry(cData, answer);

                                if (cData.DownloadRequest && IsVersionDifferent(readedEntry.Version))
                                {
                                    string devName = GetDefDeviceType(cData, readedEntry);
                                    if (devName == null)
                                    {
                                        devName = readedEntry.device.Type;
                                        devName = cData.PatchDeviceType(devName);
                                    }
                                    string msg = string.Format(cData.translationZENMEZO.TranslateText("VersionWarning"),
                                        devName
                                        + " V" + readedEntry.Version, cData.Type
                                        + " V" + cData.Version, "\n");
                                    MessageBox.Show(cData.zenmezoAppl, msg,
                                        cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    ok = false;
                                    versionIsDifferent = true;
                                }
                                else
                                {
                                    ok = cData.AktKonfig.Select(new NewKonfEntry(cData, readedEntry), out cancel);
                                    if (!cData.defaultFile)
                                    {
                                        if (!ok)
                                        {
                                            cData.MiNewWhileReading = true;
                                            cData.zenmezoAppl.MI_New_Click(null, null);
                                            cData.MiNewWhileReading = false;
                                            ok = cData.AktKonfig.Select(new NewKonfEntry(cData, readedEntry), out cancel);
                                        }
                                    }
                                }

                                if (ok)
                                {
                                    cData.SerialNo = readedEntry.Serial.ToString();
                                    readedEntry.device.Type = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].device.Type;
                                    cData.Type = readedEntry.device.Type;
                                    cData.AliasType = readedEntry.device.AliasType;
                                    cData.Version = readedEntry.Version;
                                }
                            }
                            else
                            {
                                ok = false;
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ok = false;
                    MessageBox.Show("Exception in GetFormattedReadVersion" + ex.ToString(), "Error");
                }
            }
            return ok;
        }

        private string GetDefDeviceType(CData cData, CKonfigEntry entry)
        {
            string defDeviceType = "";
            string deviceType = entry.device.Type.Substring(0, 3).ToUpper();
            string version = entry.Version;

            defDeviceType = FindDefDeviceType();
            if (defDeviceType == "")
            {
                version = version.Substring(0, version.Length - 1) + "*";
                defDeviceType = FindDefDeviceType();
            }
            return defDeviceType;

            string FindDefDeviceType()
            {
                foreach (CKonfigEntry item in cData.DefaultKonfig.Entrys)
                {
                    if (item.device.Type.ToUpper().StartsWith(deviceType) && item.Version == version)
                    {
                        defDeviceType = item.device.Type;
                    }
                }
                return defDeviceType;
            }
        }

        private bool IsVersionDifferent(string loggedVersion)
        {
            bool versionDifferent = false;
            string newVersion = loggedVersion.Substring(0, loggedVersion.Length - 1) + "*";

            if (cData.FileName != "-")
            {
                string version = cData.Version.Substring(0, cData.Version.Length - 1) + "*";
                cData.Version = version;
                cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].Version = version;
            }

            if (cData.Version != loggedVersion &&
                  cData.Version != newVersion &&
                  cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].Version != newVersion)
            {
                versionDifferent = true;
            }

            return versionDifferent;
        }

        public bool ReadDisplayParameter(string Number, ref string value)
        {
            bool ok = false;
            string answer = "";
            string send = "g" + Number + "\r";

            cData.HCSCOM.bWriteString(send, 0);
            ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
            if (ok && answer.Length > 0)
            {
                if (answer[0] == (char)27)
                {
                    ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
                }
            }

            if (ok)
            {
                if (null != answer)
                {
                    string[] seps = answer.Split(';');
                    if (1 == seps.Length) //remove 'ESC' on relay devices
                    {
                        if (answer.EndsWith("\r"))
                        {
                            answer = answer.Substring(0, answer.Length - 1);
                        }

                        seps = answer.Split(' ');
                        if ((null != seps) && (seps.Length > 6))
                        {
                            value = seps[2];
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                    else
                    {
                        if ((null != seps) && (seps.Length > 10))
                        {
                            value = seps[5];
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                }
            }
            return ok;
        }

        public bool ReadStatus(string Number, ref string Input, ref string Output, ref string ErrorNo)
        {
            bool ok = true;
            string answer = "";
            string send = "g" + Number + "\r";
            int count = 0;

            while (!answer.StartsWith("g") || !ok)
            {
                if (count++ > 3)
                {
                    break;
                }
                cData.HCSCOM.bWriteString(send, 0);
                ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
            }
            if (!ok)
                answer = "";

            if (ok)
            {
                if (null != answer)
                {
                    string[] seps = answer.Split(';');
                    if (1 == seps.Length)
                    {
                        if (answer.EndsWith("\n\r") || answer.EndsWith("\n"))
                        {
                            answer = answer.Replace("\n", "");
                            answer = answer.Replace("\r", "");
                        }
                        seps = answer.Split(' ');
                    }
                    if (ok && (null != seps) && (seps.Length >= 5))
                    {
                        Input = seps[2];
                        Output = seps[3];
                        ErrorNo = seps[4];
                    }
                    else
                    {
                        ok = false;
                    }
                }
            }
            return ok;
        }

        public bool DownloadParameter(string Number, string value, string format, bool withUpload, bool withExitComm = true)
        {
            bool ok = false;
            string answer = "";
            bool isOnline = false;

            bool downloadE20 = false;

            if (Number == "0") return true;

            if (cData.OnlineModus == false)
            {
                cData.Comm.InitComm();
                isOnline = true;
            }

            if (cData.OnlineModus == true)
            {
                if (Number == "111" && !cData.applConfig.suspendMessage)
                {
                    format = "6";
                }
                if (Number == 98.ToString() || Number == 155.ToString())
                {
                    // E 01 ,E 04 solenoid selection has changed
                    DownloadSolenoidSelection(cData.GetValidEntryByNumber(Convert.ToInt32(Number), true));
                }

                Number = ConvertToBackgroundValue(Number);
                value = FormatSendString(value, format);

                string mirror = "s";
                if (cData.MirrorData)
                {
                    mirror = "m";
                }
                string send = mirror + Number + "=" + value.ToString() + "\r";

                // get actual value now BEFORE any Upload is done (E00 Upload would loose the changed value)
                if (Number == cData.OPModeId.ToString()) //OpMode Back
                {
                    bool deact = cData.DeactivateVisibleFlag;
                    cData.DeactivateVisibleFlag = true;
                    CProjectEntry entry = cData.GetValidEntryByNumber(Convert.ToInt32(Number), true);
                    cData.DeactivateVisibleFlag = deact;
                    bool eval = cData.Comm.UploadParameter(ref entry, false);
                    if (entry.Value != value.ToString())
                    {
                        cData.opModeChanged = true;
                    }
                }

                int newE20 = 0;
                if (Number == 115.ToString())
                {
                    downloadE20 = GetE20Difference(ref newE20);
                }

                ok = SetDownloadParameter(answer, Number, send);
                if (ok) DownloadCount++;

                if (downloadE20)
                {
                    UploadE20Dependencies(newE20);
                }
                if (ok)
                {
                    if (Number == 50.ToString())
                    {
                        Download_C1_09();
                    }
                    if (Number == 77.ToString())
                    {
                        Download_C2_09();
                    }

                }

                if (ok & withUpload)
                {
                    CProjectEntry entry = cData.GetValidEntryByNumber(Convert.ToInt32(Number), false);
                    if (entry != null && entry.UploadId.value)
                    {
                        bool deact = cData.DeactivateVisibleFlag;
                        cData.DeactivateVisibleFlag = true;

                        foreach (int id in entry.UploadId.comIdsMultiple)
                        {
                            CProjectEntry upEntry = cData.GetValidEntryByNumber(id, true);
                            UploadParameter(ref upEntry, false);
                        }
                        cData.DeactivateVisibleFlag = deact;

                    }
                }

                if (!ok)
                {
                    MessageBox.Show(cData.zenmezoAppl, cData.translationZENMEZO.TranslateText("SetParameter") + " (ID " + Number.ToString() + ")",
                        cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            if (isOnline & withExitComm)
            {
                cData.Comm.ExitComm();
            }
            return ok;
        }

        // Sends one parameter set and gets its answer. While the oscilloscope is streaming, the answer
        // is taken from the continuously read stream (see StreamCommand); if the card does not answer,
        // an info is shown once per oscilloscope run.
        private bool SetDownloadParameter(string answer, string Number, string send)
        {
            bool ok = false;
            if (OsziStreaming)
            {
                // two tries
                for (int i = 0; i < 2 && !ok; i++)
                    ok = StreamCommand(send, out answer, 1500);
                if (!ok && !OsziParaUnsupportedShown)
                {
                    OsziParaUnsupportedShown = true;
                    MessageBox.Show(cData.zenmezoAppl,
                        cData.translationZENMEZO.Text("OsziParaUnsupported",
                            "The card did not answer while the oscilloscope is running. Probably its firmware does not support changing parameters during the oscilloscope. Please stop the oscilloscope first.",
                            "Die Karte hat bei laufendem Oszi nicht geantwortet. Vermutlich unterstützt ihre Firmware das Ändern von Parametern während des Oszi nicht. Bitte zuerst das Oszi stoppen.",
                            "La carte n'a pas répondu pendant que l'oscilloscope fonctionne. Son firmware ne prend probablement pas en charge la modification de paramètres pendant l'oscilloscope. Veuillez d'abord arrêter l'oscilloscope."),
                        cData.translationZENMEZO.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return ok;
            }

            // oscilloscope sampling and parameter set share the port under osziLock
            lock (osziLock)
            {

                for (int retry = 0; retry < 3; retry++)
                {
                    cData.HCSCOM.bWriteString(send, 0); //set value
                    // The device is sending answer after write the parameter to EEprom --> wait very long

                    if (Number == cData.OPModeId.ToString()) // OP Mode Back
                    {
                        uint saveTimeOut = cData.HCSCOM.UiTimeOut;
                        cData.HCSCOM.UiTimeOut = 5000;
                        ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
                        cData.HCSCOM.UiTimeOut = saveTimeOut;
                    }
                    else
                    {
                        ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
                    }
                    if (ok)
                    {
                        break;
                    }
                    else
                    {
                        cData.HCSCOM.Close();
                        cData.HCSCOM.bOpen();
                    }
                }

            }  // osziLock

            return ok;
        }

        // some values representend in the treeview are different from the
        // values written in device (mostly application data is written to the device
        private string ConvertToBackgroundValue(string Number)
        {
            int num = Convert.ToInt32(Number);
            //On relay the "VSet-node" is automatically adapted, whether the visible parameters are visible or not
            //so mute this protection
            int saveLevel = cData.LevelReached;
            try
            {
                cData.LevelReached = 10;
                if (num > 155 && num < 160)
                {
                    num -= 57;
                    CProjectEntry entry = cData.GetValidEntryByNumber(155, true); // Solenoid selection
                    num = ((Convert.ToInt32(entry.Value) - 1) * 4) + num + 26;
                }
                // CCD value
                if (num > 98 && num < 103)
                {
                    CProjectEntry entry = cData.GetValidEntryByNumber(98, true); // Deadtime selection
                    num = ((Convert.ToInt32(entry.Value) - 1) * 4) + num + 26;
                }
            }
            catch (Exception ex)
            {
                string msg = String.Format("ConvertToBackgroundValue(Parameternummer: {0})\n\n{1})", Number, ex);
                MessageBox.Show(msg, "Error");
            }
            finally
            {
                cData.LevelReached = saveLevel;
            }
            return num.ToString();
        }

        private void DownloadSolenoidSelection(CProjectEntry entry)
        {
            string oldValue = "";
            if (cData.avoidParameterUpload) return;

            oldValue = entry.Value;
            if (UploadParameter(ref entry, false))
            {
                if (oldValue != entry.Value)
                {
                    CProjectEntry[] pEntry = new CProjectEntry[4];

                    for (int i = 0; i < 4; i++)
                    {
                        pEntry[i] = cData.GetValidEntryByNumber(Convert.ToInt32(entry.ComID) + 1 + i, false);

                    }

                    if (!(pEntry[0] == null && pEntry[1] == null && pEntry[2] == null && pEntry[3] == null))
                    {
                        MessageBox.Show(cData.zenmezoAppl, cData.translationZENMEZO.TranslateText("ChangingE03"),
                            cData.translationZENMEZO.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                        int num = ((Convert.ToInt32(oldValue) - 1) * 4) + 125;
                        entry.Value = oldValue; // restore value during change of options

                        for (int i = 0; i < 4; i++)
                        {
                            if (pEntry[i] != null)
                            {
                                pEntry[i].ComID = num.ToString();
                                UploadParameter(ref pEntry[i], false);
                                pEntry[i].ComID = (Convert.ToInt32(entry.ComID) + 1 + i).ToString();
                            }
                            num++;
                        }
                    }
                }
            }
        }

        private bool GetE20Difference(ref int newE20)
        {
            string oldValue = "";
            bool oldFlag = cData.DeactivateVisibleFlag;

            cData.DeactivateVisibleFlag = true;
            CProjectEntry entry = cData.GetValidEntryByNumber(115, true); // Solenoid selection
            cData.DeactivateVisibleFlag = oldFlag;
            if (cData.avoidParameterUpload || entry == null) return false;
            oldValue = entry.Value;
            if (UploadParameter(ref entry, false))
            {
                if (oldValue != entry.Value)
                {
                    newE20 = Convert.ToInt32(oldValue);
                    return true;
                }
            }
            return false;
        }

        private void UploadE20Dependencies(int newE20)
        {
            if (cData.applConfig.suspendMessage) return;

            CProjectEntry entry = cData.GetValidEntryByNumber(115, true); // Solenoid selection
            if (cData.avoidParameterUpload || entry == null) return;

            string msg = cData.translationZENMEZO.TranslateText("ParamE20");
            MessageBox.Show(cData.zenmezoAppl, msg, cData.translationZENMEZO.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);

            entry = cData.GetCx09(50, newE20);
            entry.NotEdited = true;
            UploadParameter(ref entry, false);

            entry = cData.GetCx09(77, newE20);
            if (entry != null)
            {
                entry.NotEdited = true;
                UploadParameter(ref entry, false);
            }

            entry = cData.GetValidEntryByNumber(67, true);
            entry.NotEdited = true;
            UploadParameter(ref entry, false);

            entry = cData.GetValidEntryByNumber(94, true);
            if (entry != null)
            {
                entry.NotEdited = true;
                UploadParameter(ref entry, false);
            }
        }

        private void Download_C1_09()
        {
            if (cData.applConfig.suspendMessage) return;

            string value = "";
            CProjectEntry entry = cData.GetValidEntryByNumber(50, true); // CCD-09 selection
            if (cData.avoidParameterUpload) return;

            value = entry.Value;
            string msg;
            if (entry.UploadId.value)
            {
                msg = cData.translationZENMEZO.TranslateText("ParamCx_09");
                CProjectEntry AEntry = cData.GetValidEntryByNumber(entry.UploadId.comId, true);
                UploadParameter(ref AEntry, false);
            }
            else
            {
                msg = AdaptInfoAnUpload(value, 236);
            }

            MessageBox.Show(cData.zenmezoAppl, msg, cData.translationZENMEZO.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            entry = cData.GetValidEntryByNumber(67, true); // CCD-09 value
            UploadParameter(ref entry, false);
        }

        private string AdaptInfoAnUpload(string newValue, int id)
        {
            string msg = cData.translationZENMEZO.TranslateText("ParamCx_09");
            if (newValue == "18" || newValue == "19" || newValue == "20")
            {
                msg = msg.Replace("C1.26", "C1.26 + C1.39");
                msg = msg.Replace("C2.26", "C2.26 + C2.39");
                CProjectEntry entry = cData.GetValidEntryByNumber(id, true);
                UploadParameter(ref entry, false);
            }
            return msg;
        }

        private void Download_C2_09()
        {
            if (cData.applConfig.suspendMessage) return;

            string value = "";
            CProjectEntry entry = cData.GetValidEntryByNumber(77, true); // CCD-09 selection
            if (cData.avoidParameterUpload) return;

            value = entry.Value;
            string msg;
            if (entry.UploadId.value)
            {
                msg = cData.translationZENMEZO.TranslateText("ParamCx_09");
                CProjectEntry AEntry = cData.GetValidEntryByNumber(entry.UploadId.comId, true);
                UploadParameter(ref AEntry, false);
            }
            else
            {
                msg = AdaptInfoAnUpload(value, 237);
            }

            MessageBox.Show(cData.zenmezoAppl, msg, cData.translationZENMEZO.TranslateText("Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);

            entry = cData.GetValidEntryByNumber(94, true); // CCD-09 value
            UploadParameter(ref entry, false);
        }

        private string FormatSendString(string value, string format)
        {
            string ret = "";
            int x = Convert.ToInt32(format);
            switch (x)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 12:
                case 13:
                case 14:
                case 18:
                case 19:
                case 20:
                case 41:
                case 42:
                case 43:
                case 44:
                case 58:
                case 59:
                    string[] seps = value.Split('.');
                    for (int i = 0; i < seps.Length; i++)
                        ret += seps[i];
                    break;

                case 5:
                case 6:
                    if (value.ToLower() == "off")
                    {
                        ret = "0";
                    }
                    else
                    {
                        if (value.ToLower() == "on")
                        {
                            ret = "1";
                        }
                        else
                        {
                            ret = value;
                        }
                    }
                    break;

                case 7:
                case 8: 
                case 9:
                case 10:
                case 11:
                case 15:
                case 16:
                case 17:
                case 21:
                default:
                    ret = value;
                    break;
            }

            return ret;
        }

        public bool UploadParameterList(bool password, bool withExitComm = true)
        {
            bool ok = false;

            cData.History.Clear();
            TreeNode selectedNode = cData.zenmezoAppl.treeView.SelectedNode;
            cData.VersionBeforeUpload = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].Version;
            cData.DownloadRequest = false;

            if (cData.OnlineModus == false)
            {
                Cursor actCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                ok = cData.Comm.InitComm();
                Cursor.Current = actCursor;
            }

            if (cData.OnlineModus == true)
            {
                if (cData.newDeviceLoaded == false)
                {
                    if (!cData.Simulate)
                    {
                        if (cData.zenmezoAppl.MI_PASSWORD.Enabled)
                        {
                            UploadPasswordsToParameterlist();
                        }
                        ok = UploadAllValidParameters();
                    }
                }
            }

            if (cData.OnlineModus & withExitComm)
            {
                cData.Comm.ExitComm();
            }
            cData.newDeviceLoaded = false;
            cData.storeNecessary = true;

            // restore last selection
            if (selectedNode != null)
            {
                for (TreeNode node = cData.zenmezoAppl.treeView.Nodes[0]; node.NextVisibleNode != null; node = node.NextVisibleNode)
                {
                    if (node.NextVisibleNode.Text == selectedNode.Text)
                    {
                        cData.zenmezoAppl.treeView.SelectedNode = node.NextVisibleNode;
                        break;
                    }
                }
            }

            cData.UploadMandatory = false;
            return ok;
        }

        private bool UploadPasswordsToParameterlist() //must be in the given order
        {
            int numberOfPasswrds = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.Length;
            int savedCheckLevelReached = cData.LevelReached;
            bool ok = true;

            cData.LevelReached = 10;
            for (int i = 0; i < numberOfPasswrds; i++)
            {
                int comId = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.PWDComId(i);
                CProjectEntry entry = cData.GetValidEntryByNumber(comId, true);
                ok = UploadParameter(ref entry, true);
                if (!ok)
                {
                    break;
                }
            }
            cData.LevelReached = savedCheckLevelReached;
            return ok;
        }

        public bool ComparePasswords()
        {
            int numberOfPasswrds = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.Length;
            int savedCheckLevelReached = cData.LevelReached;
            bool ok = true;

            cData.LevelReached = 10;

            string[] zenmezoValues = new string[numberOfPasswrds];
            string[] deviceValues = new string[numberOfPasswrds];

            for (int i = 0; i < numberOfPasswrds; i++)
            {
                int comId = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.PWDComId(i);
                CProjectEntry entry = cData.GetValidEntryByNumber(comId, true);
                zenmezoValues[i] = entry.Value;

                CProjectEntry cEntry = new CProjectEntry(entry);
                ok = UploadParameter(ref cEntry, true);
                deviceValues[i] = cEntry.Value;

                if (!ok)
                {
                    break;
                }
            }

            if (ok)
            {
                for (int i = 0; i < numberOfPasswrds; i++)
                {
                    if (zenmezoValues[i] != deviceValues[i])
                    {
                        string append = "\r\rZENMEZO: " + zenmezoValues[i] + "  Device: " + deviceValues[i];
                        MessageBox.Show(cData.zenmezoAppl, cData.translationZENMEZO.TranslateText("PassWordsNotEqual") + append,
                            cData.translationZENMEZO.TranslateText("Error"));
                        ok = false;
                        break;
                    }
                }
            }
            cData.LevelReached = savedCheckLevelReached;
            return ok;
        }

        public bool UploadNewDevice()
        {
            bool more = true;
            string protocolCommand = "g9999\r";
            string answer = "";
            string answerList = "";

            if (!cData.Simulate)
            {
                cData.HCSCOM.bWriteString(protocolCommand, 0);
                Cursor.Current = Cursors.WaitCursor;
                while (more)
                {
                    more = cData.HCSCOM.bReadString(ref answer, 80, 13, null);
                    if (more) answerList = answerList + answer + "\r";
                }
            }
            else
            {
                answerList = GetSimulatedStream();
            }
            Cursor.Current = Cursors.Default;

            if (answerList == "")
            {
                MessageBox.Show(cData.zenmezoAppl, cData.translationZENMEZO.TranslateText("ReadParamList"), cData.translationZENMEZO.TranslateText("Error"));
                cData.ParamEntries = new CParamEntries(cData, null, false);
            }
            else
            {
                cData.ParamEntries = new CParamEntries(cData, answerList, true);
                cData.ParamList.AddItemsToList(cData.ParType, true);
                more = true;
            }
            cData.newDeviceLoaded = more;

            return more;
        }

        private bool UploadAllValidParameters()
        {
            bool ok = true;
            int saveLevel = cData.LevelReached;

            cData.LevelReached = 10;
            cData.OnlineRequest = true;
            Thread.Sleep(50);

            Cursor.Current = Cursors.WaitCursor;

            //First find operating mode ControllerType and Firmware
            for (int row = 0; row < cData.AktPrjItems.Count & ok; row++)
            {
                if (cData.AktPrjItems[row].Column > 1 &&
                    cData.AktPrjItems[row].IsLoadable() &&
                    cData.AktPrjItems[row].ComID == cData.OPModeId)
                {
                    CProjectEntry e = cData.AktPrjItems[row];
                    bool isScaling = cData.AktPrjItems[row].Name.Equals("E 00");
                    string scalingModeValueFromConnectedDevice = String.Empty;
                    if (isScaling)
                    {
                        scalingModeValueFromConnectedDevice = cData.AktPrjItems[row].Value;
                    }
                    ok = UploadParameter(ref e, false);

                    // reset currently selected operation mode; needed for routines like IsScaling()
                    cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].SetOpModeIndex(cData.OPModeId);
                    
                    // if scaling setting changed after reading from device we need to set default factory / ZENMEZO default 
                    if (isScaling && e.Value != scalingModeValueFromConnectedDevice)
                    {
                        // set default only but do not store; GUI will show row as NotEdited
                        cData.dlgPlotterForm.plotterSettings.CreateDefaultChannelAndAxisItems();
                    }
                    cData.AktPrjItems[row].NotEdited = true;
                    break;
                }
            }

            //Upload servoparameter depending first
            List<int> servoIds = new List<int>();
            for (int row = 0; row < cData.AktPrjItems.Count; row++)
            {
                if (cData.AktPrjItems[row].Cid.comId != 0)
                {
                    if (!servoIds.Contains(cData.AktPrjItems[row].Cid.comId) && 
                        cData.AktPrjItems[row].Cid.comId.ToString() != cData.OPModeId)
                    {
                        servoIds.Add(cData.AktPrjItems[row].Cid.comId);
                    }
                }
            }
            for (int row = 0; row < cData.AktPrjItems.Count & ok; row++)
            {
                if (cData.AktPrjItems[row].IsLoadable() &&
                    servoIds.Contains(Convert.ToInt32(cData.AktPrjItems[row].ComID)))
                {
                    CProjectEntry e = cData.AktPrjItems[row];
                    ok = UploadParameter(ref e, false);
                }
            }

            for (int row = 0; row < cData.AktPrjItems.Count & ok; row++)
            {
                if (cData.AktPrjItems[row].IsLoadable())
                {
                    CProjectEntry e = cData.AktPrjItems[row];
                    ok = UploadParameter(ref e, false);

                    cData.AktPrjItems[row].NotEdited = true;
                }
            }
            Cursor.Current = Cursors.Default;
            cData.LevelReached = 0;
            if (cData.passwordDlg != null)
            {
                cData.passwordDlg.SetPasswordLevel();
            }

            cData.ParamList.AddItemsToList(cData.ParType, true);
            cData.OnlineRequest = false;

            return ok;
        }

        public bool DownloadAllValidParameters()
        {
            DialogResult dlgRes = DialogResult.No;
            bool ok = true;

            cData.DownloadRequest = true;
            cData.OnlineRequest = true;
            Thread.Sleep(50);

            bool isOnline = false;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // do not set opMode via cData because Parameter.cs will store opMode change to the file, which is not desired!
                if (cData.OnlineModus == false)
                {
                    cData.Comm.InitComm();
                    isOnline = true;
                }

                if (cData.OnlineModus == true && cData.CheckEnable())
                {
                    dlgRes = MessageBox.Show(cData.zenmezoAppl, cData.translationZENMEZO.TranslateText("OverwriteAll"),
                        cData.translationZENMEZO.TranslateText("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dlgRes == DialogResult.Yes)
                    {
                        //first operMode has to be set
                        for (int row = 0; row < cData.AktPrjItems.Count; row++)
                        {
                            if (cData.AktPrjItems[row].Column > 1 &&
                                cData.AktPrjItems[row].IsLoadable() &&
                                cData.AktPrjItems[row].ComID == cData.OPModeId) // OpMode Back
                            {
                                string val = cData.AktPrjItems[row].Value;
                                DownloadParameter(cData.AktPrjItems[row].ComID, val, cData.AktPrjItems[row].Format, false);

                                cData.AktPrjItems[row].NotEdited = true;
                                cData.AktPrjItems[row].Value = val; // to avoid calling entry.SetOpModeiIndex()
                                break;
                            }
                        }


                        cData.avoidParameterUpload = true;
                        //first E20 has to be set
                        for (int row = 0; row < cData.AktPrjItems.Count; row++)
                        {
                            if (cData.AktPrjItems[row].Column > 1 &&
                                cData.AktPrjItems[row].IsLoadable() &&
                                cData.AktPrjItems[row].ComID == (115).ToString()) // E20
                            {
                                string val = cData.AktPrjItems[row].Value;
                                DownloadParameter(cData.AktPrjItems[row].ComID, val, cData.AktPrjItems[row].Format, false);

                                cData.AktPrjItems[row].NotEdited = true;
                                cData.AktPrjItems[row].Value = val; // to avoid calling entry.SetOpModeiIndex()
                                break;
                            }
                        }

                        List<int> uploadIds = new List<int>();
                        for (int row = 0; row < cData.AktPrjItems.Count; row++)
                        {
                            if (cData.AktPrjItems[row].UploadId.value)
                            {
                                if (cData.AktPrjItems[row].IsVisible())
                                {
                                    foreach (var id in cData.AktPrjItems[row].UploadId.comIdsMultiple)
                                    {
                                        uploadIds.Add(id); // dependent entries are not downloaded but only uploaded
                                    }
                                }
                            }
                        }
                        string downloadAllInfo = "";
                        for (int row = 0; row < cData.AktPrjItems.Count & ok; row++)
                        {
                            if (IsUploadId(row, uploadIds))
                            {
                                continue; // do not download dependent entries 
                            }

                            if (cData.AktPrjItems[row].Column > 1 &&
                                cData.AktPrjItems[row].IsLoadable() &&
                                !cData.AktPrjItems[row].Calibdata.value &&
                                !cData.AktPrjItems[row].Calibok.value &&
                                !cData.AktPrjItems[row].Calibrate.value &&
                                !cData.AktPrjItems[row].Calibupload.value &&
                                cData.AktPrjItems[row].ComID != cData.OPModeId && // OpMode Back
                                cData.AktPrjItems[row].ComID != (115).ToString()) // E20
                            {
                                string val = cData.AktPrjItems[row].Value;
                                if (cData.AktPrjItems[row].Downloadall.value)
                                {
                                    string downloadAllValue = cData.AktPrjItems[row].Downloadall.str.Replace(" ", "");
                                    downloadAllValue = downloadAllValue.Replace("DOWNLOADALL=", "");
                                    if (val == "off")
                                    {
                                        val = "0";
                                    }
                                    if (val == "on")
                                    {
                                        val = "1";
                                    }
                                    if (downloadAllValue != val)
                                    {
                                        downloadAllInfo += cData.AktPrjItems[row].Name + " = " + downloadAllValue + "\n";
                                    }
                                    val = downloadAllValue;
                                }
                                ok = DownloadParameter(cData.AktPrjItems[row].ComID, val, cData.AktPrjItems[row].Format, false);

                                cData.AktPrjItems[row].NotEdited = true;
                                cData.AktPrjItems[row].Value = val; // to avoid calling entry.SetOpModeiIndex()
                            }
                        }

                        if (ok)
                        {
                            bool eval = cData.DeactivateVisibleFlag;
                            cData.DeactivateVisibleFlag = true;
                            foreach (var id in uploadIds)//upload dependent parameters correctly
                            {
                                CProjectEntry entry = cData.GetValidEntryByNumber(id, true);
                                UploadParameter(ref entry, false);
                            }
                            cData.DeactivateVisibleFlag = eval;
                        }

                        if (downloadAllInfo != "")
                        {
                            string title = cData.translationZENMEZO.TranslateText("Info");
                            string msg = cData.translationZENMEZO.TranslateText("ParameterSetTo") + "\n\n";
                            msg += downloadAllInfo;
                            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        ok = false;
                    }
                }
                Cursor.Current = Cursors.Default;
            }
            catch (Exception e)
            {
                if (isOnline)
                {
                    cData.Comm.ExitComm();
                }
                string msg = "Download parameter failed!\nPlease try again.\n\n" + e.ToString();
                MessageBox.Show(cData.zenmezoAppl, msg, cData.translationZENMEZO.TranslateText("Error"),
                     MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            cData.DownloadRequest = false;
            cData.OnlineRequest = false;
            cData.avoidParameterUpload = false;

            // if downloaded, the calib data has to be read again
            if (dlgRes == DialogResult.Yes)
            {
                cData.zenmezoAppl.LVParameter.SuspendLayout();
                cData.ParamList.SaveActualItems();
                bool oldVal = cData.storeNecessary;
                UploadParameterList(false, false);
                cData.ParamList.SetChangedItems(oldVal);
                cData.zenmezoAppl.LVParameter.ResumeLayout();
            }

            if (isOnline)
            {
                cData.Comm.ExitComm();
            }
            return ok;
        }

        private bool IsUploadId(int Row, List<int> uploadIds)
        {
            bool isUploadId = false;
            foreach (var id in uploadIds)
            {
                if (id.ToString() == cData.AktPrjItems[Row].ComID)
                {
                    isUploadId = true;
                    break;
                }
            }
            return isUploadId;
        }

        private void CheckAndAdaptEKB()
        {
            string send = "@eid\r";
            string answer = "";

            cData.HCSCOM.bWriteString(send, 0);
            bool ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);

            if (ok && answer.Contains("EKB-4"))
            {
                send = "@id\r";
                cData.HCSCOM.bWriteString(send, 0);
                ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);

                if (ok)
                {
                    string[] arrayAnswer;
                    arrayAnswer = answer.Split(new char[] { '>' });

                    if ((null != arrayAnswer) && (arrayAnswer.Length > 5))
                    {
                        string deviceType = arrayAnswer[1].Trim();
                        string deviceVersion = arrayAnswer[4].Trim();

                        if (deviceType != cData.AliasType || deviceVersion != cData.Version)
                        {
                            send = "s 9991 " + cData.AliasType + "\r";
                            cData.HCSCOM.bWriteString(send, 0);
                            ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);

                            if (ok)
                            {
                                if (cData.Version.Length < 6)
                                    send = " " + cData.Version.Substring(0, 1) + cData.Version.Substring(2, 2);
                                else
                                    send = cData.Version.Substring(0, 2) + cData.Version.Substring(3, 2);

                                send = "s 9990 " + send + "\r";
                                cData.HCSCOM.bWriteString(send, 0);
                                ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
                            }
                        }

                    }
                }
            }
        }

        public bool UploadParameter(ref CProjectEntry entry, bool resetOsziChannels = true)
        {
            bool ok = false;
            string send = "";
            string answer = "";
            string Number = "";
            bool isOnline = false;

            if (entry == null)
            {
                return ok;
            }

            if (entry.ComID == "0")
                return true;

            if (cData.OnlineModus == false)
            {
                cData.Comm.InitComm();
                isOnline = true;
            }

            if (cData.OnlineModus == true)
            {
                try
                {
                    Number = entry.ComID;
                    if (Number == cData.OPModeId && cData.VersionBeforeUpload != cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].Version & resetOsziChannels)
                    {
                        cData.ChannelItems = null;
                    }

                    if (entry.Column > 1)
                    {
                        Number = ConvertToBackgroundValue(Number);
                    }

                    send = "g" + Number + "\r";
                    
                    if (entry.Column > 1)
                    {
                        //UploadParameter
                        ok = GetUploadParameter(ref answer, ref entry, cData.MirrorData, send);
                    }
                    else
                    {
                        // read back value
                        string hexVal = "0";
                        int num = Convert.ToInt32(entry.ComID);
                        ok = cData.Comm.ReadDisplayParameter(entry.ComID, ref hexVal);

                        hexVal = hexVal.Replace("w", "0"); // Because "Up" and "Down" can't be used at Extensions
                        cData.dlgFrmMonitor.AktSkalId1 = new SkalIds();

                        if (num < cData.monitorSkalId1.Length)
                        {
                            cData.dlgFrmMonitor.AktSkalId1 = cData.monitorSkalId1[num - 1];
                        }
                        if (num < cData.monitorSkalId2.Length)
                        {
                            cData.dlgFrmMonitor.AktSkalId2 = cData.monitorSkalId2[num - 1];
                        }
                        double scVal = cData.Comm.GetScalingBase(cData.dlgFrmMonitor.AktSkalId1, cData.dlgFrmMonitor.AktSkalId2, num, ComManager.ScalingTarget.Monitor);

                        int iVal = 0;
                        if (cData.DeviceType == DeviceTypeEnum.EPC)
                        {
                            switch (entry.Format)
                            {
                                case "10": //400
                                case "12": //1PWM
                                case "13": //4Pwm
                                case "14": //0-4.2
                                case "17": //Percent
                                case "18": //Diameter
                                case "19": //Ang
                                case "20": //Ohm
                                case "21": //Bin
                                case "22": //4-20
                                    iVal = Convert.ToInt32(hexVal);
                                    scVal = 16.383;
                                    break;
                                default:
                                    iVal = Convert.ToInt16("0x" + hexVal, 16);
                                    break;
                            }
                        }
                        else //DLV-It
                        {
                            if (entry.Format == "18" || entry.Format == "19" || Convert.ToInt32(entry.Format) > 39)
                            {
                                try
                                {
                                    iVal = Convert.ToInt16(hexVal);
                                    scVal = 16.383;
                                }
                                catch (Exception excep)
                                {
                                    string mess = String.Format("Parameter: {0}\n" +
                                        "Can not convert DisplayValue \"{1}\" to \"Int16\"\n\n", entry.Name, hexVal)
                                        + excep.ToString();
                                    MessageBox.Show(cData.zenmezoAppl, mess, cData.translationZENMEZO.TranslateText("Error"),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                iVal = Convert.ToInt16("0x" + hexVal, 16);
                            }
                        }

                        double d = (double)iVal / 16383 * scVal;
                        string sVal = "0.0";
                        if (entry.Format == "10")
                        {
                            d *= 1000;
                            sVal = String.Format("{0:F0}", d);
                        }
                        if (entry.Format == "11")
                        {
                            d *= 100;
                            sVal = String.Format("{0:F1}", d);
                        }
                        if (entry.Format == "12" || entry.Format == "20")
                        {
                            d *= 10;
                            sVal = String.Format("{0:F2}", d);
                        }
                        if (entry.Format == "13" || entry.Format == "18" || entry.Format == "19")
                        {
                            sVal = String.Format("{0:F3}", d);
                        }
                        if (entry.Format == "14")
                        {
                            sVal = String.Format("{0:F4}", d);
                        }
                        if (entry.Format == "17" || entry.Format == "21")
                        {
                            sVal = String.Format("{0}", iVal);
                        }
                        if (entry.Format == "40" || entry.Format == "0")
                        {
                            sVal = String.Format("{0}", iVal);
                        }
                        if (entry.Format == "41" || entry.Format == "1")
                        {
                            sVal = String.Format("{0:F1}", (double)iVal / 10);
                        }
                        if (entry.Format == "42" || entry.Format == "2")
                        {
                            sVal = String.Format("{0:F2}", (double)iVal / 100);
                        }
                        if (entry.Format == "43" || entry.Format == "3")
                        {
                            sVal = String.Format("{0:F3}", (double)iVal / 1000);
                        }
                        if (entry.Format == "44" || entry.Format == "4")
                        {
                            sVal = String.Format("{0:F4}", (double)iVal / 10000);
                        }
                        entry.Value = sVal;

                    }

                    if (!ok)
                    {
                        comError = answer;
                    }
                }
                catch (Exception e)
                {
                    string msg = "";
                    msg = msg + entry.ToString() + "\nSend: " + send + " Number: " + Number + "\n";
                    msg += "<" + answer + ">\n\nUpload parameter failed!\nPlease try again.\n\n" + e.ToString();
                    MessageBox.Show(cData.zenmezoAppl, msg, cData.translationZENMEZO.TranslateText("Error"),
                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            if (isOnline)
            {
                cData.Comm.ExitComm();
            }

            return ok;
        }

        private bool GetUploadParameter(ref string answer, ref CProjectEntry entry, bool readMirror, string send)
        {
            bool ok = GetFormattedUploadParameter(ref answer, ref entry, readMirror, send);
            if (!ok && OsziStreaming)
            {
                return GetFormattedUploadParameter(ref answer, ref entry, readMirror, send, true);
            }
            else if (!ok)
            {
                cData.HCSCOM.Close();
                cData.HCSCOM.bOpen();
                ok = GetFormattedUploadParameter(ref answer, ref entry, readMirror, send);
                if (!ok)
                {
                    cData.HCSCOM.Close();
                    cData.HCSCOM.bOpen();
                    ok = GetFormattedUploadParameter(ref answer, ref entry, readMirror, send, true);
                }
            }
            return ok;
        }

        private bool GetFormattedUploadParameter(ref string answer, ref CProjectEntry entry, bool readMirror, string send, bool errorMessage=false)
        {
            bool ok;
            string[] arrayAnswer;

            if (OsziStreaming)
            {
                // while the oscilloscope is streaming, the answer is taken from the continuously read stream
                ok = StreamCommand(send, out answer, 1500);
            }
            else
            {
                lock (osziLock)
                {
                    cData.HCSCOM.bWriteString(send, 0);
                    ok = cData.HCSCOM.bReadString(ref answer, 80, 13, null);

                }  // osziLock
            }

            if (ok)
            {
                try
                {
                    if (cData.DeviceType == DeviceTypeEnum.DAC4)
                    {
                        arrayAnswer = answer.Split(' ');
                        if (cData.MirrorData)
                        {
                            entry.Value = cData.FormatReceiveValue(arrayAnswer[3], entry.Format);
                        }
                        else
                        {
                            entry.Value = cData.FormatReceiveValue(arrayAnswer[2], entry.Format);
                        }
                    }
                    else
                    {
                        arrayAnswer = answer.Split(';');
                        if (readMirror)
                        {
                            entry.Value = cData.FormatReceiveValue(arrayAnswer[6], entry.Format);
                        }
                        else
                        {
                            entry.Value = cData.FormatReceiveValue(arrayAnswer[5], entry.Format);
                        }
                    }
                }
                catch (Exception)
                {
                    ok = false;
                }
            }

            if(!ok & errorMessage)
            {
                string msg = "Parameter:\t"  + entry.Name + "\rTransmitted:\t" + send;
                msg += "Received:\t" + answer + "\r";
                string dName = cData.PatchDeviceType(cData.DeviceType.ToString());
                msg += "Detected Device:\t" + dName;
                MessageBox.Show("Could not read parameter!\r\r" + msg, "Error");
            }

            return ok;
        }

        private string GetSimulatedStream()
        {
            string AnswerList = "";
            StreamReader file = new StreamReader(cData.GetExecPath() + "ReadedParamsDLVIT.dat");
            AnswerList = file.ReadToEnd();
            return AnswerList;
        }

        public bool SetOsziParameters(Plotter plotter, bool start = false)
        {
            bool ok = false;
            string send;
            string answer = "";

            if (cData.NewOszi) return SetOsziParametersWithSampleTime(plotter, start);

            send = "d";
            int sentCount;
            for (int i = 0; i < plotter.Channels.Count; i++)
            {
                if (plotter.Channels[i].Enabled)
                {
                    if (i < cData.monitorItemsLength)
                    {
                        send = send + " " + cData.monitorComIds[plotter.Channels[i].SelectedValue].ToString();
                    }
                    else
                    {
                        send += (" " + 9998.ToString()); // digital port is not part of monitorItems
                        break;
                    }
                }
            }
            send = OsziCompact(send) + "\r";
            sentCount = OsziCountAddresses(send);

            if (cData.HCSCOM.bWriteString(send, 0))
            {
                ok = cData.HCSCOM.bReadString(ref answer, 99, 13, null);
            }

            if (ok)
            {
                OsziCheckEcho(answer, sentCount, send, plotter);
                if (cData.OsziTooManyChannels) ok = false;
                scalingValues = new double[plotter.Channels.Count];
                for (int i = 0; i < plotter.Channels.Count & i < scalingValues.Length; i++)
                {
                    SetScalingForChannel(plotter, i);
                }
            }
            return ok;
        }

        public bool SetOsziParametersWithSampleTime(Plotter plotter, bool start = false)
        {
            bool ok = false;
            string send;
            string answer = "";
            int sentCount = 0;
#if DEBUG
            double ms2;
#endif
            send = "c " + plotter.PlotRate.ToString() + " ";
            for (int i = 0; i < plotter.Channels.Count; i++)
            {
                if (plotter.Channels[i].Enabled)
                {
                    if (i < cData.monitorItemsLength)
                    {
                        send = send + " " + cData.monitorComIds[plotter.Channels[i].SelectedValue].ToString();
                    }
                    else
                    {
                        send += (" " + 9998.ToString()); // digital port is not part of monitorItems
                        break;
                    }
                }
            }
            send = OsziCompact(send) + "\r";
            sentCount = OsziCountAddresses(send);

#if DEBUG
            ms2 = (System.DateTime.Now - StartOsziTimeNow).TotalMilliseconds;
#endif
            if (cData.HCSCOM.bWriteString(send, 0))
            {
                ok = cData.HCSCOM.bReadString(ref answer, 99, 13, null);
            }
#if DEBUG
            ms2 = (System.DateTime.Now - StartOsziTimeNow).TotalMilliseconds;
#endif
            if (ok)
            {
                OsziCheckEcho(answer, sentCount, send, plotter);
                if (cData.OsziTooManyChannels) ok = false;
                scalingValues = new double[plotter.Channels.Count];
                for (int i = 0; i < plotter.Channels.Count & i < scalingValues.Length; i++)
                {
                    SetScalingForChannel(plotter, i);
                }
            }

            if (ok & start & !cData.OsziTooManyChannels)
            {
                ok = StartOszi_New();
            }

            return ok;
        }

        // display name of an oscilloscope channel by its COM id
        private string OsziNameForId(string id, Plotter plotter)
        {
            if (id == 9998.ToString()) return "Digital";
            try
            {
                for (int i = 0; i < plotter.Channels.Count && i < cData.ChannelItems.Length && i < cData.monitorItemsLength; i++)
                {
                    if (cData.monitorComIds[plotter.Channels[i].SelectedValue] == id) return cData.ChannelItems[i].name;
                }
            }
            catch (Exception) { }
            return id;
        }

        // number of channel addresses in an oscilloscope channel selection command
        private static int OsziCountAddresses(string send)
        {
            // the eventually preceding "c <sample rate>" is a command, not a channel
            string[] p = send.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int n = p.Length > 0 && p[0] == "c" ? 2 : 1;
            return Math.Max(0, p.Length - n);
        }

        // reduces the channel selection to single spaces, so the echo of the card can be compared
        // against what was sent
        private static string OsziCompact(string send)
        {
            string[] p = send.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", p);
        }

        // Compares the echo of the card with the sent channel selection. Channels missing in the echo
        // are remembered in OsziEchoMissing; otherwise the number of echoed values (4 and up) is
        // remembered as OsziChannelLimit.
        private void OsziCheckEcho(string answer, int sentCount, string send, Plotter plotter)
        {
            cData.OsziTooManyChannels = false;
            cData.OsziEchoMissing = "";
            if (string.IsNullOrEmpty(answer)) return;

            int echoed;
            try
            {
                // preferred: address by address in the echo table
                string[] sentParts = send.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int skip = sentParts.Length > 0 && sentParts[0] == "c" ? 2 : 1;
                int echoIdx = answer.LastIndexOf("a;");
                if (echoIdx >= 0)
                {
                    string[] vals = answer.Substring(echoIdx + 2).Split(';');
                    List<string> missing = new List<string>();
                    for (int i = skip; i < sentParts.Length; i++)
                    {
                        int vi = i - skip;
                        string v = vi < vals.Length ? vals[vi].Trim() : "";
                        if (v != sentParts[i]) missing.Add(OsziNameForId(sentParts[i], plotter));
                    }
                    if (missing.Count > 0)
                    {
                        cData.OsziEchoMissing = string.Join(", ", missing.ToArray());
                        cData.OsziTooManyChannels = true;
                        return;
                    }
                }
            }
            catch (Exception) { }

            echoed = 0;
            foreach (string tok in answer.Split(';'))
            {
                string t = tok.Trim();
                int v;
                if (t.Length > 0 && int.TryParse(t, out v)) echoed++;
            }
            if (echoed < 4) return;
            cData.OsziChannelLimit = Math.Min(8, echoed);
            if (sentCount > echoed) cData.OsziTooManyChannels = true;
        }

        private bool StartOszi_New()
        {
            bool ok = false;
            string answer = "";

            if (cData.HCSCOM.bWriteString("b\r", 0))
            {
                ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
            }

            OsziRxClear(); // drop stale data lines of the previous run

            return ok;
        }

        public bool StoppOszi_New()
        {
            bool ok = false;
            string answer = "";

            if (cData.HCSCOM.bWriteString("q\r", 0))
            {
                // the answer is not read
            }

            return ok;
        }

        public void SetScalingForChannel(Plotter plotter, int channel)
        {
            double s;
            if (channel < cData.monitorItemsLength)
            {
                int num = Convert.ToInt32(cData.monitorComIds[plotter.Channels[channel].SelectedValue]);
                s = GetScalingBase(cData.monitorSkalId1[plotter.Channels[channel].SelectedValue],
                                                cData.monitorSkalId2[plotter.Channels[channel].SelectedValue],
                                                num, ComManager.ScalingTarget.Oszi);
            }
            else
            {
                s = 1.0;
            }
            scalingValues[channel] = s;
        }

        //osziState: Default osziState = 2; At Logger set to 1:
        public bool ReadOsziValues(ref int time, ref double[] values, ref int digitalValues, Plotter plotter, int osziState)
        {
            bool ok = false;
            string answer = "";

            cData.OnlineRequest = true;

            if (cData.NewOszi)
            {
                ok = GetOsziValuesNew(out answer, plotter.PlotRate);
            }
            else
            {
                lock (osziLock)
                {
                    ok = GetOsziValues(ref answer);
                }  // osziLock
            }

            if (ok)
            {
                string[] sepsAnswer = answer.Split(';');
                if (sepsAnswer.Length > 3)
                {
                    errorCounter++;
                    time = Convert.ToInt32(sepsAnswer[1], 16); // ms time is hexval  e.g. 42F1

                    int valIndex = 1;
                    int dataIndex = 0;
                    try
                    {
                        for (int loop = 0; loop < plotter.Channels.Count; loop++)
                        {
                            valIndex++;
                            if (plotter.Channels[loop].Enabled)
                            {
                                string val;
                                if (osziState == 2) // remove string end
                                {
                                    val = sepsAnswer[valIndex].Substring(0, sepsAnswer[valIndex].Length - 1);
                                }
                                else
                                {
                                    val = sepsAnswer[valIndex];
                                }

                                int sampleFormat=0;
                                if (cData.ChannelItems[loop].channelStyle == ChannelStyle.Analog)
                                { 
                                    sampleFormat = Convert.ToInt32(cData.monitorFormats[plotter.Channels[loop].SelectedValue]);
                                }
                                int sVal;

                                if (sampleFormat < 40 && sampleFormat != 17 && sampleFormat != 21)
                                {
                                    sVal = Convert.ToInt16(val, 16);
                                }
                                else
                                {
                                    sVal = Convert.ToInt32(val);
                                }
                                if (cData.ChannelItems[loop].channelStyle == ChannelStyle.Digital)
                                {
                                    digitalValues = sVal;
                                    break;
                                }
                                else if (sampleFormat == 0 || sampleFormat == 17 || sampleFormat == 21 || sampleFormat == 40 || sampleFormat == 42)
                                {
                                    double dMax = Convert.ToInt32(cData.monitorMax[plotter.Channels[loop].SelectedValue]);
                                    values[dataIndex++] = Convert.ToDouble(sVal) / dMax * scalingValues[loop];
                                }
                                else
                                {
                                    if (sampleFormat < 40)
                                    {
                                        values[dataIndex++] = Convert.ToDouble(sVal) / 16383 * scalingValues[loop];
                                    }
                                    else
                                    {
                                        values[dataIndex++] = Convert.ToDouble(sVal) / 1000;
                                    }
                                }
                            }
                            else
                            {
                                valIndex--;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //double check of values for running threads
                    }
                }
                else
                {
                    ok = false;
                }
            }// End if ok

            cData.OnlineRequest = false;
            return ok;
        }

        private bool GetOsziValues(ref string answer)
        {
            bool ok = false;
            cData.Delayed = true;

            if (cData.HCSCOM.bWriteString("r\r", 0))
            {
                ok = cData.HCSCOM.bReadString(ref answer, 50, 13, null);
                // com error reading a value
                if (answer == "")
                {
                    cData.HCSCOM.Close(); //Open port again
                    cData.HCSCOM.bOpen();
                }
            }
            cData.Delayed = false;
            return ok;
        }
        
        // Discards all buffered oscilloscope lines and answers.
        public void OsziRxClear()
        {
            lock (osziLock)
            {
                osziLines.Clear();
                osziAnswers.Clear();
                osziRx.Length = 0;
                OsziParaUnsupportedShown = false;
            }
        }

        public bool OsziStreaming
        {
            get { return cData.NewOszi && cData.dlgPlotterForm != null && cData.dlgPlotterForm.plotter.CurrentState == Plotter.PlotterState.Running; }
        }

        // Sends a command while the oscilloscope is streaming and waits for its answer among the
        // non-data lines of the stream. A "g<n>" request is accepted by the matching "a<n>" line,
        // any other command by an "ok" or "#" answer.
        private bool StreamCommand(string send, out string answer, int timeoutMs)
        {
            lock (osziLock) { osziAnswers.Clear(); }
            OsziDiagAdd("-> " + send.Trim());
            byte[] buf = new byte[send.Length];
            for (int i = 0; i < send.Length; i++) buf[i] = (byte)send[i];
            if (!cData.HCSCOM.bWriteRaw(buf, buf.Length))
            {
                answer = "";
                return false;
            }
            string req = send.Trim();
            string num = req.Length > 1 && req[0] == 'g' ? req.Substring(1).Trim() : null;

            int start = Environment.TickCount;
            while (Environment.TickCount - start < timeoutMs)
            {
                lock (osziLock)
                {
                    OsziFill();
                    while (this.osziAnswers.Count > 0)
                    {
                        string a = osziAnswers.Dequeue();
                        string at = a.TrimStart(new char[] { ' ', ';' });
                        bool accepted = num != null
                            ? (at.StartsWith("a" + num + ";") || at.StartsWith("a" + num + " ")
                                || a.IndexOf(";a" + num + ";") >= 0 || a.IndexOf(" a" + num + " ") >= 0)
                            : (a.IndexOf("ok") >= 0 || a.TrimStart().StartsWith("#"));
                        if (accepted)
                        {
                            answer = a + "\n";
                            return true;
                        }
                    }
                }
                if (cData.zenmezoAppl != null && !cData.zenmezoAppl.InvokeRequired) Application.DoEvents();
                Thread.Sleep(2);
            }
            answer = "";
            OsziDiagWrite(send);
            return false;
        }

        // last oscilloscope pipe lines for diagnosis
        private void OsziDiagAdd(string line)
        {
            osziDiag.Add(System.DateTime.Now.ToString("HH:mm:ss.fff") + "  " + line);
            if (osziDiag.Count > 60) osziDiag.RemoveAt(0);
        }
        private void OsziDiagWrite(string send)
        {
            try
            {
                string p = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "OsziPara.log");
                try
                {
                    using (new FileStream(p, FileMode.Append, FileAccess.Write)) { }  // writability test
                }
                catch (Exception)
                {
                    // the program directory may be read-only - take the config location instead
                    string d = Path.GetDirectoryName(DormeVex.Data.UserSettings.FileName);
                    Directory.CreateDirectory(d);
                    p = Path.Combine(d, "OsziPara.log");
                }
                List<string> lines = new List<string>();
                lines.Add("==== " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  keine Antwort auf: " + send.Trim()
                    + "   Oszi-Zeilen im Puffer: " + osziLines.Count.ToString());
                lock (osziLock) lines.AddRange(osziDiag);
                File.AppendAllText(p, string.Join("\r\n", lines.ToArray()) + "\r\n", Encoding.UTF8);
            }
            catch (Exception) { }
        }

        // Reads the available card data and splits it into lines: oscilloscope data lines (" a;", " a ")
        // go to the line queue, everything else goes to the answer queue.
        private void OsziFill()
        {
            lock (osziLock) { OsziFillLocked(); }
        }
        private void OsziFillLocked()
        {
            for (int round = 0; round < 64; round++)
            {
                int n = cData.HCSCOM.ReadAvailable(osziChunk);
                if (n <= 0) return;
                for (int i = 0; i < n; i++)
                {
                    char c = (char)osziChunk[i];
                    if (c == '\n')
                    {
                        if (osziRx.Length > 0)
                        {
                            string line = osziRx.ToString();
                            if (line.StartsWith(" a;") || line.StartsWith(" a "))
                                osziLines.Enqueue(line);
                            else
                            {
                                osziAnswers.Enqueue(line); // any other answer for the reply path
                                OsziDiagAdd("<- " + line);
                            }
                        }
                        osziRx.Length = 0;
                    }
                    else if (c != '\r' && c != 0)
                    {
                        osziRx.Append(c);
                        if (osziRx.Length > 400) osziRx.Length = 0; // garbage without '\n' - start over
                    }
                }
                if (n < osziChunk.Length) return;
            }
        }

        // number of oscilloscope data lines waiting to be read
        public int OsziPending
        {
            get { lock (osziLock) { OsziFillLocked(); return osziLines.Count; } }
        }

        // one oscilloscope data line per call, waits at most the port timeout past the sample time
        private bool GetOsziValuesNew(out string answer, int sampleTime)
        {
            bool ok = false;
            cData.Delayed = false; //you don't have to wait
            int start = Environment.TickCount;

            answer = "";
            ok = false;
            for (; ; )
            {
                lock (osziLock) { OsziFillLocked(); if (osziLines.Count > 0) { answer = osziLines.Dequeue() + "\n"; ok = true; break; } }
                if ((uint)(Environment.TickCount - start) >= cData.HCSCOM.UiTimeOut + sampleTime) break;
                Thread.Sleep(1);
            }

            if (answer != "" && answer != "" && answer != "q")
            {
                string[] arr = answer.Split(';');
                string val = arr[1];
                int sVal = Convert.ToInt32(val, 16); // ms time is hexval  e.g. 42F1
            }

            cData.Delayed = false;

            return ok;
        }

        public double GetScalingBase(SkalIds aktSkalId1, SkalIds aktSkalId2, int aktComId, ComManager.ScalingTarget target)
        {

            double scaling = 10.0; // use default scaling to 10.0
            if (cData.DeviceType == DeviceTypeEnum.DAC5)
            {
                return scaling;
            }

            if (aktSkalId1.value)
            {
                if (aktSkalId1.target == ComManager.ScalingTarget.All || aktSkalId1.target == target)
                {
                    CProjectEntry entry = cData.GetValidEntryByNumber(aktSkalId1.comId, true);

                    if (ParType(entry) == CData.ParameterType.Text)
                    {
                        scaling = GetTextScaling(aktSkalId1.comId, scaling, entry);
                    }
                    else // enum
                    {
                        scaling = GetEnumScaling(aktSkalId1.comId, scaling);
                    }
                }
            }
            if (aktSkalId2.value)
            {
                if (aktSkalId2.target == ComManager.ScalingTarget.All || aktSkalId2.target == target)
                {
                    CProjectEntry entry = cData.GetValidEntryByNumber(aktSkalId2.comId, true);

                    if (ParType(entry) == CData.ParameterType.Text)
                    {
                        scaling = GetTextScaling(aktSkalId2.comId, scaling, entry);
                    }
                    else // enum
                    {
                        scaling = GetEnumScaling(aktSkalId2.comId, scaling);
                    }
                }
            }
            return scaling;
        }

        private CData.ParameterType ParType(CProjectEntry entry)
        {
            if (entry.Format == "5" || entry.Format == "6" || entry.Format == "7" || entry.Format == "8")
            {
                return CData.ParameterType.Enum;
            }
            else
                return CData.ParameterType.Text;
        }

        private double GetEnumScaling(int comId, double scaling)
        {
            bool ok;
            string value = "";

            ok = cData.Comm.ReadDisplayParameter(comId.ToString(), ref value);
            if (!ok)
            {
                Thread.Sleep(20);
                ok = cData.Comm.ReadDisplayParameter(comId.ToString(), ref value);
            }
            if (ok)
            {
                //Scaling from description
                string name = "E 03";    //Solenoid selection = Type 
                for (int row = 0; row < cData.AktPrjItems.Count; row++)
                {
                    if (comId.ToString() == cData.AktPrjItems[row].ComID)
                    {
                        name = cData.AktPrjItems[row].Name;
                        break;
                    }
                }

                string entryName = name + ",ParList";
                string[] seps = cData.GetDescription(entryName, true).Split('@');
                value = value.TrimStart('0');
                string scalingString = "";
                for (int i = 0; i < seps.Length; i++)
                {
                    if (seps[i].StartsWith(value + "#" + value))//Description has to be written this way
                    {
                        scalingString = seps[i].Substring(6, 6);
                        break;
                    }
                }
                if (scalingString == "")
                {
                    throw new InvalidDataException("\n\nNo scaling values available for parameter:   " + entryName + "\n");
                }
                cData.FormatEditValue(scalingString, 1000.ToString(), ref scaling);
            }

            return scaling;
        }

        private double GetTextScaling(int comId, double scaling, CProjectEntry entry)
        {
            //UpLoad scaling Parameters in background
            cData.Comm.UploadParameter(ref entry, false);

            //normal text -> e.g. Millivolt -> 3.8
            if (entry.Value != "0")
            {
                string tmp = entry.Value.Replace(',', '.');
                tmp = tmp.Replace('.', cData.decimalSeperator[0]);
                double result = Convert.ToDouble(tmp);
                scaling *= result;
            }
            return scaling;
        }

        public enum ScalingTarget
        {
            All = 0,
            Monitor = 1,
            Oszi = 2,
        }
    }
}
