/*
 * Holds the helpers for updating parameter files and reading user texts. UpdateParameterfile reads
 * a semicolon-separated update table into UpdateTable rows, each of which may carry
 * ManipulationItem groups. Its lookup methods then search those rows for an old configuration
 * entry and record the first match in FoundConfig. UserConfig reads title, info and version texts
 * from User.config in the program folder as soon as it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace DormeVex.Data
{
	public class OptimizeFileData
	{
		CData cData;

		public OptimizeFileData(CData _cData)
		{
			cData = _cData;
		}

        public void ClearOverhead()
        {
        }
	} // OptimizeFileData


    public class UpdateParameterfile : IDisposable
    {
        CData cData;
        /// <summary>
        /// Rows are added in file order by ReadConfigFile, so every lookup returns the earliest
        /// matching row.
        /// </summary>
        public List<UpdateTable> updateTable = new List<UpdateTable>();

        /// <summary>
        /// Set only when a lookup succeeds. A failed lookup leaves the previous match in place, so
        /// callers should check the returned bool first.
        /// </summary>
        public UpdateTable FoundConfig;
        public UpdateParameterfile(CData _cData)
        {
            cData = _cData;
        }

        public void Dispose()
        {

        }

        public void ReadConfigFile()
        {
            StreamReader sr = new StreamReader(cData.GetUpdateConfigFileName());
            string sg = sr.ReadToEnd();
            // Line feeds are removed before splitting on carriage returns, so both CRLF and a lone
            // CR end a line.
            sg = sg.Replace("\n", "");
            string[] lines = sg.Split('\r');
            foreach (string line in lines)
            {
                UpdateTable newTableItem = new UpdateTable();
                // Comment lines, blank lines and lines with fewer than six fields return false and
                // are skipped.
                if (newTableItem.ReadLine(line))
                {
                    updateTable.Add(newTableItem);
                }
            }
        }

        public bool OldTypeExists(NewKonfEntry oldEntry)
        {
            foreach (UpdateTable tableItem in updateTable)
            {
                // A row matches when its old type equals either the device type or its alias type.
                if (tableItem.OldType == oldEntry.device.Type || tableItem.OldType == oldEntry.device.AliasType)
                {
                    FoundConfig = tableItem;
                    return true;
                }
            }
            return false;
        }

        public bool OldTypeAndVersionExists(NewKonfEntry oldEntry)
        {
            foreach (UpdateTable tableItem in updateTable)
            {
                if (tableItem.OldType == oldEntry.device.Type || tableItem.OldType == oldEntry.device.AliasType)
                {
                    // The type must match and the old software version must equal the entry's
                    // version exactly.
                    if (tableItem.OldSw == oldEntry.Version)
                    {
                        FoundConfig = tableItem;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool VersionExistsInTable(NewKonfEntry oldEntry)
        {
            foreach (UpdateTable tableItem in updateTable)
            {
                // The device type is ignored here; only the version is compared.
                if (tableItem.OldSw == oldEntry.Version)
                {
                    // Rows whose new version is empty, including a field written as "-", do not
                    // count as a match.
                    if (tableItem.NewSw != String.Empty)
                    {
                        FoundConfig = tableItem;
                        return true;
                    }
                }
            }
            return false;
        }
    } // UpdateParameterfile


    public class UpdateTable
    {
        public string OldType;
        public string NewType;
        public string OldSw;
        public string NewSw;
        public string TranslationInfo;
        public string FileExtension;

        public List<ManipulationItem> ManipulateItems = new List<ManipulationItem>();

        public bool ReadLine(string line)
        {
            // Lines whose trimmed text starts with "//" are comments.
            if (line.Trim().StartsWith("//"))
            {
                return false;
            }
            string[] items = line.Split(';');
            if (items.Length < 6)
            {
                return false;
            }

            // Spaces, dashes and tabs are trimmed from both ends of each field, so a field holding
            // only "-" becomes an empty string.
            OldType = items[0].Trim(' ', '-', '\t');
            OldSw = items[1].Trim(' ', '-', '\t');
            NewType = items[2].Trim(' ', '-', '\t');
            NewSw = items[3].Trim(' ', '-', '\t');
            TranslationInfo = items[4].Trim(' ', '-', '\t');
            FileExtension = items[5].Trim(' ', '-', '\t');
            // The seventh field is optional; without it the row has no manipulations.
            if (items.Length <= 6 || items[6].Trim().Length <= 0)
            {
                // no curly brackets '{' or '}' in last line
                return true;
            }

            // Splitting "{12,=,5},{13,+,1}" on '}' gives "{12,=,5", ",{13,+,1" and "". After
            // removing spaces and braces, these become "12,=,5", "13,+,1" and an empty piece,
            // which is skipped.
            string[] mlines = items[6].Split('}');
            foreach (string mline in mlines)
            {
                string massage = mline.Trim().Replace(" ", "").Replace(",{", "").Replace("{", "").Replace("},", "").Replace("}", "");
                if (massage != "" && massage != ",")
                {
                    // Each group is read as com ID, operator and value, in that order, separated
                    // by commas.
                    string comId = massage.Split(',')[0].Trim();
                    string strOperator = massage.Split(',')[1].Trim();
                    string strValue = massage.Split(',')[2].Trim();

                    ManipulationItem newManipulation = new ManipulationItem();
                    newManipulation.ComId = comId;
                    newManipulation.Operator = strOperator;
                    newManipulation.ManipulateValue = strValue;
                    ManipulateItems.Add(newManipulation);
                }
            }
            return true;
        }
    } // UpdateTable


    public class ManipulationItem
    {
        public string ComId;
        public string Operator;
        public string ManipulateValue;
    } // ManipulationItem


    // *****************
    // * UserConfig *
    // *****************
    public class UserConfig
    {
        CData cData;
        const string CONFIGFILE = "User.config";
        const string APPLICATIONTITLE = "APPLICATIONTITLE:";
        const string INFOTEXT = "INFOTEXT:";
        const string VERSIONTEXT = "VERSIONTEXT:";

        public string title = "";
        public string info = "";
        public string version = "";

        public UserConfig(CData _cData)
        {
            cData = _cData;

            ReadUserConfig();
        }

        public void ReadUserConfig()
        {
            try
            {
                // An exception here, for example when the file is missing, is caught below and
                // leaves the fields unchanged.
                StreamReader sr = new StreamReader(cData.GetExecPath() + CONFIGFILE, Encoding.UTF8);
                if (sr != null)
                {
                    string line = sr.ReadToEnd();
                    string[] lines = line.Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Trailing carriage returns are stripped so marker lines compare exactly
                        // against the constants.
                        if (lines[i].EndsWith("\r"))
                        {
                            lines[i] = lines[i].Substring(0, lines[i].Length - 1);
                        }
                    }

                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Each marker must stand alone on its own line, and its value is taken
                        // from the line that follows.
                        switch (lines[i])
                        {
                            case APPLICATIONTITLE:
                                title = lines[i + 1];
                                break;
                            case INFOTEXT:
                                // All lines up to the VERSIONTEXT marker are collected, each
                                // followed by "\n". The loop leaves i on the line before that
                                // marker, so the for loop's increment reaches it and the version
                                // is then read.
                                while (lines[i + 1] != VERSIONTEXT)
                                {
                                    info += lines[i + 1] + "\n";
                                    i++;
                                }
                                break;
                            case VERSIONTEXT:
                                version = lines[i + 1];
                                break;
                        }
                    }
                    sr.Close();
                }
            }
            catch (Exception)
            {
            }
        }

    } // UserConfig



}
