/*
 * Loads and saves the application's settings as a fixed sequence of KEY:value text lines beside
 * the executable, and decides whether a device counts as new. ReadConfig reads the lines by
 * position, fills in defaults, turns them into public flags and values, and pushes port, timeout
 * and language into the shared CData object; any failure while reading sends it to WriteConfig,
 * which regenerates the file. WriteConfig rebuilds every line from the current state in the same
 * order, so the read and write sequences must stay aligned. A separate Port.config holds the COM
 * port and, when it can be read, overrides the port taken from the main file.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DormeVex.Data
{
    public class ApplConfig
    {
        // local data
        private CData cData = null;
        /// <summary>
        /// Older file name that is only read, never written; once WriteConfig runs, the settings
        /// land in CONFIGFILE2, which then takes precedence on later reads.
        /// </summary>
        private const string CONFIGFILE1 = "DormeVex.config";
        private const string CONFIGFILE2 = "Application.config";
        /// <summary>
        /// Static, so setting it suppresses writing for every instance: WriteConfig returns at once
        /// and neither the main file nor Port.config is touched.
        /// </summary>
        public static bool BlockWrite = false;

        private const string LANGUAGE = "LANGUAGE:";
        private string language = null;

        private const string PORT = "PORT:";
        private string comPort = null;
        private const string COMPORTFILE = "Port.config";

        private const string TIMEOUT = "TIMEOUT:";
        private string timeOut = null;
        private const string DELAY = "DELAY:";
        private string delay = null;
        private const string OSZI = "OSZI:";
        private string oszi = null;
        private const string EPCERROR = "EPCERROR:";
        private string epcError = null;
        private const string EPCDELETE = "EPCDELETE:";
        private string epcDelete = null;
        private const string SUSPEND_E20_CX09_MESSAGES = "SUSPEND_E20_CX09_MESSAGES:";
        private string suspendMessages = null;
        private const string PRODUCTION = "PRODUCTION:";
        private string production = null;
        private const string DECMONITOR = "DECMONITOR:";
        private string decmonitor = null;
        private const string PWMIRROR = "PWMIRROR";
        public string pwMirror = null;
        /// <summary>
        /// This prefix has no colon, unlike most others; StripPrefix and the read path add or split
        /// on the colon themselves.
        /// </summary>
        private const string ADDLANGUAGES = "ADDLANGUAGES";		// Weitere Sprachen e.g. Espanol=espanol.lng;English=english.lng

		private const string NEWDEVICES = "NEWDEVICES:";
		public const string NEWDEVICES_DEFAULT = "DMA-3;DAC-5;DAP-2";

		private const string BOOTPW = "BOOTPW:";

		private int waitTime = 0;
        /// <summary>
        /// Stays null unless production mode is on and the first listed item is not "1"; callers
        /// must handle null.
        /// </summary>
        public string[] productionModeEditItems = null;

        /// <summary>
        /// An empty or blank list treats every device as new. Otherwise alias must equal an entry
        /// exactly (case-insensitive, trimmed), while type only needs to start with one. With the
        /// default list, type "DAC-5X" matches via "DAC-5", but "DMA-22" matches nothing and
        /// returns false.
        /// </summary>
        public bool IsNewDevice(string type, string alias)
        {
			if (String.IsNullOrEmpty(newDevices) || newDevices.Trim() == "") return true;
			foreach (string d in newDevices.Split(';'))
			{
				string d1 = d.Trim();
				// Skips empty segments such as the one produced by a trailing ';'.
				if (d1 == "") continue;
				if (alias != null && String.Compare(alias.Trim(), d1, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (type != null && type.Trim().StartsWith(d1, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
        }

		/// <summary>
		/// Overwritten by ReadConfig on a successful read; a file line of just "NEWDEVICES:" yields
		/// an empty string, which makes IsNewDevice return true for everything.
		/// </summary>
		public string newDevices = NEWDEVICES_DEFAULT;

		public string DAC5 = "DAC-5";
		public string DMA3 = "DMA-3";
		public string addLanguages = "";


        // Patch 
        public string patchDac5 = "";
        public string patchDma3 = "";
        public string bootPw = "";

        // Oszi available
        public bool osziVisible = false;

        // Panel EPC-Fehler-Meldung
        public bool epcErrorVisible = false;
        public int epcErrorLevel = 0;
        public int epcErrorDeleteLevel = 0;

        // Panel ProductionMode
        private bool productionMode = false;
        public bool ProductionMode { get { return productionMode; } }

        public bool decmonitorMode = false;

        public bool suspendMessage = false;

        /// <summary>
        /// Adds a fixed 10 to the configured delay: "DELAY:50" gives 60. WriteConfig stores the raw
        /// waitTime, so the 10 is not added twice across a save and reload.
        /// </summary>
        public int WaitTime { get { return waitTime + 10; } }

        public ApplConfig(CData _cData)
        {
            cData = _cData;
        }
        public void ReadConfig()
        {

            // Lines are read purely by position, not by key; a missing line shifts nothing, but a
            // reordered file assigns values to the wrong settings. ReadLine returns null past the
            // end of the file, which is what the null checks below treat as "absent".
            try
            {
                FileInfo fi = new FileInfo(cData.GetExecPath() + CONFIGFILE1);
                FileInfo fi2 = new FileInfo(cData.GetExecPath() + CONFIGFILE2);
                StreamReader file = null;
                // DormeVex.config is read only when Application.config is absent. If neither file
                // exists, the StreamReader throws, and the catch below writes a fresh
                // Application.config.
                if (fi.Exists && !fi2.Exists)
                {
                    file = new StreamReader(cData.GetExecPath() + CONFIGFILE1);
                }
                else
                {
                    file = new StreamReader(cData.GetExecPath() + CONFIGFILE2);
                }
                if (file != null)
                {
                    language = file.ReadLine();
                    comPort = file.ReadLine();
                    // Only language and port are validated by prefix; the other lines are split on
                    // ':' and trusted to carry a value after it.
                    if (language == null || !language.StartsWith(LANGUAGE)) language = "LANGUAGE:0";
                    if (comPort == null || !comPort.StartsWith(PORT)) comPort = "PORT:COM1";
                    timeOut = file.ReadLine();
                    delay = file.ReadLine();
                    oszi = file.ReadLine();
                    epcError = file.ReadLine();
                    epcDelete = file.ReadLine();
                    suspendMessages = file.ReadLine();
                    production = file.ReadLine();
                    decmonitor = file.ReadLine();
                    pwMirror = file.ReadLine();
                    addLanguages = file.ReadLine();
                    patchDac5 = file.ReadLine();
                    patchDma3 = file.ReadLine();
					string f0 = file.ReadLine();
					string fl = file.ReadLine();
					// The last two lines are boot password then device list, matching the final
					// two WriteLine calls in WriteConfig.
					newDevices = (fl != null && fl.StartsWith(NEWDEVICES)) ? fl.Substring(NEWDEVICES.Length).Trim() : NEWDEVICES_DEFAULT;
					file.Close();

					bootPw = (f0 != null && f0.StartsWith(BOOTPW)) ? f0.Substring(BOOTPW.Length).Trim() : "";

                    if (timeOut == null)
                    {
                        timeOut = "TIMEOUT:200";
                    }
                    if (delay == null)
                    {
                        delay = "DELAY:50";
                    }
                    if (oszi == null)
                    {
                        oszi = "OSZI:0";
                    }
                    else
                    {
                        // Each split keeps only element [1], the text between the first and second
                        // colon. A line with no colon makes [1] throw, which sends control to the
                        // catch below.
                        string[] strArray = oszi.Split(new Char[] { ':' });
                        if (strArray[1] != "0")
                        {
                            osziVisible = true;
                        }
                    }

                    if (epcError == null)
                    {
                        epcError = "EPCERROR:0";
                    }
                    else
                    {
                        string[] strArray = epcError.Split(new Char[] { ':' });
                        if (strArray[1] != "0")
                        {
                            epcErrorVisible = true;
                            // Maps the first letter of the value to a level by its distance from
                            // 'A': "EPCERROR:A" gives 1, "EPCERROR:c" gives 3.
                            epcErrorLevel = (strArray[1].ToUpper()[0] - 65) + 1;
                        }
                    }

                    if (epcDelete == null)
                    {
                        epcDelete = "EPCDELETE:0";
                    }
                    else
                    {
                        string[] strArray = epcDelete.Split(new Char[] { ':' });
                        if (strArray[1] != "0")
                        {
                            // Same letter-to-level rule as epcErrorLevel, but it does not touch
                            // epcErrorVisible.
                            epcErrorDeleteLevel = (strArray[1].ToUpper()[0] - 65) + 1;
                        }
                    }

                    if (suspendMessages == null)
                    {
                        suspendMessages = "SUSPEND_E20_CX09_MESSAGES:0";
                    }
                    else
                    {
                        string[] strArray = suspendMessages.Split(new Char[] { ':' });
                        if (strArray[1] != "0")
                        {
                            // The flags in this method are only ever set to true, never reset, so
                            // a second ReadConfig call cannot turn one off.
                            suspendMessage = true;
                        }
                    }


                    if (production == null)
                    {
                        production = "PRODUCTION:0";
                    }
                    else
                    {
                        string[] strArray = production.Split(new Char[] { ':' });
                        if (strArray[1].Trim() != "0")
                        {
                            productionMode = true;
                            // Spaces are removed before splitting, so "PRODUCTION: 2, 5" yields
                            // items "2" and "5"; a first item of "1" turns production mode on but
                            // leaves productionModeEditItems null.
                            string[] editItems = strArray[1].Replace(" ", "").Split(new Char[] { ',' });
                            if (editItems[0] != "1")
                            {
                                productionModeEditItems = new string[editItems.Length];
                                int i = 0;
                                foreach (string item in editItems)
                                {
                                    productionModeEditItems[i++] = item;

                                }
                            }
                        }
                    }
                    if (decmonitor == null)
                    {
                        decmonitor = "DECMONITOR:0";
                    }
                    else
                    {
                        string[] strArray = decmonitor.Split(new Char[] { ':' });
                        if (strArray[1].Trim() != "0")
                        {
                            decmonitorMode = true;
                        }
                    }
                    // After this block pwMirror holds just the value, not the "PWMIRROR:" prefix;
                    // WriteConfig adds the prefix back.
                    if (pwMirror != null)
                    {
                        string[] strArray = pwMirror.Split(new Char[] { ':' });
                        if (strArray[1].Trim() != "")
                        {
                            pwMirror = strArray[1].Trim();
                        }
                        else
                        {
                            pwMirror = "";
                        }
                    }
                    else
                    {
                        pwMirror = "";
                    }
                    if (addLanguages != null && addLanguages.StartsWith(ADDLANGUAGES))
                    {
                        string[] strArray = addLanguages.Split(new Char[] { ':' });
                        if (strArray[1].Trim() != "")
                        {
                            addLanguages = strArray[1].Trim();
                        }
                        else
                        {
                            addLanguages = "";
                        }
                    }
                    else
                    {
                        // no additional languages
                        addLanguages = "";
                    }
                    // A line such as "DAC-5:DAC-4(A)" keeps the text after the colon; a missing,
                    // mismatched or empty line falls back to "DAC-4(A)".
                    if (patchDac5 != null && patchDac5.StartsWith(DAC5))
                    {
                        string[] strArray = patchDac5.Split(new Char[] { ':' });
                        if (strArray[1].Trim() != "")
                        {
                            patchDac5 = strArray[1].Trim();
                        }
                        else
                        {
                            patchDac5 = "DAC-4(A)";
                        }
                    }
                    else
                    {
                        patchDac5 = "DAC-4(A)";
                    }
                    if (patchDma3 != null && patchDma3.StartsWith(DMA3))
                    {
                        string[] strArray = patchDma3.Split(new Char[] { ':' });
                        if (strArray[1].Trim() != "")
                        {
                            patchDma3 = strArray[1].Trim();
                        }
                        else
                        {
                            patchDma3 = "DMA-22(A)";
                        }
                    }
                    else
                    {
                        patchDma3 = "DMA-22(A)";
                    }

                    // Language is only applied when cData.defaultFile is set; WriteConfig always
                    // saves projectLanguage rather than this field.
                    if (cData.defaultFile)
                    {
                        int lang = Convert.ToInt32(language.Split(new Char[] { ':' })[1]);
                        if (lang == -1)
                        {
                            lang = 0;
                            // Removes the last folder segment to reach the parent of the
                            // executable folder. With "C:\App\bin\" the split gives "C:", "App",
                            // "bin", "", element Length-2 is "bin", and removing "\bin" leaves
                            // "C:\App\".
                            string[] strArray = cData.GetExecPath().Split(new Char[] { Path.DirectorySeparatorChar });
                            string execFolder = cData.GetExecPath().Replace(Path.DirectorySeparatorChar + strArray[strArray.Length - 2], "");
                            FileInfo fl1 = new FileInfo(execFolder + "german.lng");
                            FileInfo fl2 = new FileInfo(execFolder + "french.lng");
                            // german.lng takes precedence over french.lng; with neither present
                            // the language stays 0.
                            if (fl1.Exists)
                            {
                                lang = 1;
                            }
                            else
                            {
                                if (fl2.Exists)
                                {
                                    lang = 2;
                                }
                            }
                        }
                        cData.ProjectSettings.projectLanguage = lang;
                    }
                    cData.ComPort = comPort.Split(new Char[] { ':' })[1];
                    // Timeout and delay are parsed here, after all other lines; a non-numeric
                    // value throws and sends control to the catch with later steps skipped.
                    cData.HCSCOM.UiTimeOut = Convert.ToUInt32(timeOut.Split(new Char[] { ':' })[1]);
                    waitTime = Convert.ToInt32(delay.Split(new Char[] { ':' })[1]);
                }
                else
                {
                    cData.ComPort = null;
                }
            }
            catch (Exception)
            {
                // Any failure while reading or parsing ends up here. The port is set to COM1 and
                // the config is written from the current values, with defaults for unusable lines.
                cData.ComPort = "COM1";
                // OrDefault keeps a line only if it has a colon, otherwise writes KEY:0.
                // StripPrefix removes prefixes from lines that were read raw before the failure,
                // so WriteConfig does not write "PWMIRROR:PWMIRROR:...". Because WriteConfig also
                // rewrites Port.config with COM1, the port file read below then yields COM1.
                oszi = OrDefault(oszi, OSZI);
                epcError = OrDefault(epcError, EPCERROR);
                epcDelete = OrDefault(epcDelete, EPCDELETE);
                suspendMessages = OrDefault(suspendMessages, SUSPEND_E20_CX09_MESSAGES);
                production = OrDefault(production, PRODUCTION);
                decmonitor = OrDefault(decmonitor, DECMONITOR);
                pwMirror = StripPrefix(pwMirror, PWMIRROR);
                addLanguages = StripPrefix(addLanguages, ADDLANGUAGES);
                patchDac5 = StripPrefix(patchDac5, DAC5);
                patchDma3 = StripPrefix(patchDma3, DMA3);
                WriteConfig();
            }

            // Port-File einlesen
            try
            {
                // A missing port file makes the StreamReader throw, which is swallowed, leaving
                // the port from the main file. An empty file gives a null line, the Split throws,
                // and cData.ComPort also stays unchanged.
                FileInfo fi = new FileInfo(cData.GetExecPath() + COMPORTFILE);
                if (fi != null)
                {
                    StreamReader file = new StreamReader(cData.GetExecPath() + COMPORTFILE);
                    if (file != null)
                    {
                        comPort = file.ReadLine();
                        file.Close();
                        cData.ComPort = comPort.Split(new Char[] { ':' })[1];
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public void WriteConfig()
        {
            if (BlockWrite) return;
            try
            {
                // Lines are built in memory in exactly the order ReadConfig expects them; adding a
                // setting means adding it at the same position in both methods.
                StringWriter file = new StringWriter();
                if (file != null)
                {
                    file.WriteLine(LANGUAGE + cData.ProjectSettings.projectLanguage.ToString());
                    file.WriteLine(PORT + cData.ComPort);
                    // Timeout, delay and language come from the live objects, not from the strings
                    // read at startup, so runtime changes to them are saved.
                    file.WriteLine(TIMEOUT + cData.HCSCOM.UiTimeOut.ToString());
                    file.WriteLine(DELAY + waitTime.ToString());
                    file.WriteLine(oszi);
                    file.WriteLine(epcError);
                    file.WriteLine(epcDelete);
                    file.WriteLine(suspendMessages);
                    file.WriteLine(production);
                    file.WriteLine(decmonitor);
                    file.WriteLine("PWMIRROR:" + pwMirror);
                    file.WriteLine("ADDLANGUAGES:" + addLanguages);
                    file.WriteLine(DAC5 + ":" + patchDac5);
                    file.WriteLine(DMA3 + ":" + patchDma3);
                    file.WriteLine(BOOTPW + bootPw);
					file.WriteLine(NEWDEVICES + newDevices);

                    // now write file in MireDor-Directory
                    string oldfile = cData.GetExecPath() + CONFIGFILE2;
                    string newfile = oldfile + ".tmp";
                    StreamWriter f = new StreamWriter(newfile); ;
                    f.Write(file.ToString());
                    f.Close();
                    File.Copy(newfile, oldfile, true);
                    File.Delete(newfile);
                }
            }
            catch (Exception)
            {
                // A failed main file write shows an error dialog but does not stop the port file
                // write that follows.
                MessageBox.Show(cData.zenmezoAppl,
                                        cData.translationZENMEZO.TranslateText("WriteFile") + " " + cData.GetExecPath() + CONFIGFILE2,
                                        cData.translationZENMEZO.TranslateText("Error"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Stop);
            }

            // Port-File schreiben
            try
            {
                // Port.config is rewritten on every save, so it mirrors cData.ComPort and
                // overrides the main file on the next ReadConfig.
                StreamWriter file = new StreamWriter(cData.GetExecPath() + COMPORTFILE);
                if (file != null)
                {
                    file.WriteLine(PORT + cData.ComPort);
                    file.Close();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// "OSZI" with a null line, or a line with no colon, becomes "OSZI0"; a line such as
        /// "OSZI:1" is kept as is.
        /// </summary>
        private static string OrDefault(string line, string prefix)
        {
            return (line == null || line.IndexOf(':') < 0) ? prefix + "0" : line;
        }

        /// <summary>
        /// Returns the text between the first and second colon, trimmed, only when the value starts
        /// with prefix plus ':'; anything else, including null, is returned unchanged.
        /// </summary>
        private static string StripPrefix(string value, string prefix)
        {
            if (value != null && value.StartsWith(prefix + ":"))
            {
                return value.Split(new Char[] { ':' })[1].Trim();
            }
            return value;
        }
    }
}
