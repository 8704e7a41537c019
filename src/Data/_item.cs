/*
 * Holds the records for plot channels, Y axes and device configuration entries, and converts them
 * to and from text lines. ChannelItem and YAxisItem write pipe-separated lines with ToString and
 * read them back with CopyItemFromString. CKonfigEntry parses one semicolon-separated
 * configuration line, and CKonfigEntries and NewKonfig build one entry for each line that
 * CData.SplitLines returns. NewKonfig groups its entries by device type into NewFilter and
 * Versions records and fills the type and version combo boxes of cData.hcsAppl. It also matches a
 * given entry's version and type against its list, and adds a new entry after the user agrees when
 * nothing matches. Most of the selection results (newDeviceVersion, newType, DeviceType, FileName)
 * are written into the shared CData object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Data
{
    [Serializable]
    public class ChannelItem
    {
        public string number;
        public string rawName;
        public string name;
        public System.Drawing.Color color;
        public int parameter;
        private Double offset;
        public double input;
        public double output;
        public string unit;
        public int yAxis;
        public bool visible;
        public ChannelStyle channelStyle;

        public Double Offset
        {
            set { offset = value; }
            get { return offset; }
        }
        
        /// <summary>
        /// Turns the one-based text in number into a zero-based index, e.g. "3" gives 2; a number
        /// that is not numeric makes Convert.ToInt32 throw.
        /// </summary>
        public int ChannelNo
        {
            get
            {
                return Convert.ToInt32(this.number) - 1;
            }
        }

        /// <summary>
        /// Color.ToString gives text such as "Color [Red]"; removing "Color" and the brackets
        /// leaves " Red" with its leading space, and an unnamed colour gives "A=255, R=..."
        /// instead.
        /// </summary>
        public string ColorString
        {
            get
            {
                string tempColor = color.ToString().Replace("Color", "").Replace("[", "").Replace("]", "");
                return tempColor;
            }
        }

        public string VisibleString
        {
            get
            {
                if (visible == true)
                {
                    return "ja";
                }
                else
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// Fields are padded so that lines line up, and CopyItemFromString trims them again. The
        /// decimals use the current culture's separator through "{0:F3}", so 1.5 may be written as
        /// "1,500".
        /// </summary>
        public override string ToString()
        {
            string tempString = this.number.ToString() + "|" +
                                this.name.PadRight(20) + "|" +
                                this.color.A.ToString().PadRight(3) + "|" +
                                this.color.R.ToString().PadRight(3) + "|" +
                                this.color.G.ToString().PadRight(3) + "|" +
                                this.color.B.ToString().PadRight(3) + "|" +
                                this.parameter.ToString().PadRight(3) + "|" +
                                string.Format("{0:F3}", this.offset).PadRight(7) + "|" +
                                string.Format("{0:F3}", this.input).PadRight(7) + "|" +
                                string.Format("{0:F3}", this.output).PadRight(7) + "|" +
                                this.unit.ToString().PadRight(3) + "|" +
                                this.yAxis.ToString() + "|" +
                                this.visible.ToString();

            return tempString;
        }

        /// <summary>
        /// The line must hold at least thirteen fields, or the indexing throws. Number and name are
        /// only end-trimmed, so the padding that ToString adds to name is removed again.
        /// </summary>
        public void CopyItemFromString(string line, string decimalSeparator)
        {
            string[] tempLineArr = line.Split('|');
            this.number = tempLineArr[0].TrimEnd();
            this.name = tempLineArr[1].TrimEnd();
            this.color = System.Drawing.Color.FromArgb(Convert.ToInt32(tempLineArr[2].Trim()), Convert.ToInt32(tempLineArr[3].Trim()), Convert.ToInt32(tempLineArr[4].Trim()), Convert.ToInt32(tempLineArr[5].Trim()));
            this.parameter = Convert.ToInt32(tempLineArr[6].Trim());
            // Any '.' in the text is first turned into the caller's decimal separator, and
            // ConvertToDouble then falls back to '.' if the culture still rejects the text.
            this.offset = ConvertToDouble(tempLineArr[7].Trim().Replace(".", decimalSeparator));
            this.input = ConvertToDouble(tempLineArr[8].Trim().Replace(".", decimalSeparator));
            this.output = ConvertToDouble(tempLineArr[9].Trim().Replace(".", decimalSeparator));
            this.unit = tempLineArr[10];
            this.yAxis = Convert.ToInt32(tempLineArr[11].Trim());
            // Only the exact text "True", as written by bool.ToString, sets visible; any other
            // value, including "true", gives false.
            this.visible = (tempLineArr[12] == "True");
        }

        /// <summary>
        /// Parses with the current culture first; if that throws, it swaps ',' for '.' and tries
        /// once more, and a second failure is passed on to the caller.
        /// </summary>
        private double ConvertToDouble(string value)
        {
            double doubleValue = 0.0;
            try
            {
                doubleValue = Convert.ToDouble(value);
            }
            catch (Exception)
            {
                value = value.Replace(",", ".");
                doubleValue = Convert.ToDouble(value);
            }
            return doubleValue;
        }
    }

    /// <summary>
    /// One Y axis; min and max start at -10 to 10, and the ...BeforeZoom fields hold a copy of that
    /// range beside them.
    /// </summary>
    [Serializable]
    public class YAxisItem
    {
        public string AxisName;
        public double min = -10;
        public double max = 10;
        public double minBeforeZoom = -10;
        public double maxBeforeZoom = 10;
        public bool zoomVirgin = true;
        public string unit = "V";
        public bool visible = false;
        public int decimals = 1;

        /// <summary>
        /// Writes name, decimals, min, max, unit and visible in that order, which is the order
        /// CopyItemFromString reads back; the zoom fields are not written.
        /// </summary>
        public override string ToString()
        {
            string tempString = this.AxisName + "|" +
                                this.decimals.ToString() + "|" +
                                string.Format("{0:F3}", this.min).PadRight(7) + "|" +
                                string.Format("{0:F3}", this.max).PadRight(7) + "|" +
                                this.unit.PadRight(5) + "|" +
                                this.visible.ToString();
            return tempString;
        }

        /// <summary>
        /// AxisName is taken without trimming, which matches ToString because ToString does not pad
        /// it. decimals goes through Convert.ToInt16, so values outside the Int16 range throw.
        /// </summary>
        public void CopyItemFromString(string line, string decimalSeparator)
        {
            string[] tempLineArr = line.Split('|');
            AxisName = tempLineArr[0];
            decimals = Convert.ToInt16(tempLineArr[1].Trim());
            min = ConvertToDouble(tempLineArr[2].Trim().Replace(".", decimalSeparator));
            max = ConvertToDouble(tempLineArr[3].Trim().Replace(".", decimalSeparator));
            unit = tempLineArr[4].Trim();
            visible = (tempLineArr[5] == "True"); 
        }

        private double ConvertToDouble(string value)
        {
            double doubleValue = 0.0;
            try
            {
                doubleValue = Convert.ToDouble(value);
            }
            catch (Exception)
            {
                value = value.Replace(",", ".");
                doubleValue = Convert.ToDouble(value);
            }
            return doubleValue;
        }
    }

    /// <summary>
    /// Array-based list of configuration entries, one for each line of the text it is given.
    /// </summary>
    public class CKonfigEntries
    {
        private CData cData;
        public CKonfigEntry[] Entry;
        private string alternativeSelection;
        private bool zeroVersionSelection = true;

        public CKonfigEntries(CData _cData, String _stream)
        {
            cData = _cData;
            String[] line = cData.SplitLines(_stream);
            Entry = new CKonfigEntry[line.Length];
            for (int i = 0; i < Entry.Length; i++)
                Entry[i] = new CKonfigEntry(cData, line[i]);
        }

        public int Length
        {
            get { return Entry.Length; }
        }
        
        /// <summary>
        /// Appends the entries of addEntries after the existing ones and shifts their Column
        /// numbers by the last existing entry's Column. For example, a last Column of 3 and added
        /// Columns 1 and 2 give 4 and 5. The appended objects are the same instances, so their
        /// Column values change inside addEntries as well.
        /// </summary>
        public void Add(CKonfigEntries addEntries)
        {
            int iEntries = Entry.Length;
            int iAddEntries = addEntries.Length;
            int iTotalLen = iEntries + iAddEntries;
            CKonfigEntry[] tempEntryArr = new CKonfigEntry[iTotalLen];

            for (int i = 0; i < tempEntryArr.Length; i++)
            {
                if (i < iEntries)
                {
                    tempEntryArr[i] = Entry[i];
                }
                else
                {
                    tempEntryArr[i] = addEntries.Entry[i - iEntries];
                    tempEntryArr[i].Column = tempEntryArr[iEntries - 1].Column + (addEntries.Entry[i - iEntries].Column);
                    tempEntryArr[i].ColumnString = tempEntryArr[i].Column.ToString();
                }
            }
            Entry = tempEntryArr;
        }

        /// <summary>
        /// Returns the index of the first entry whose major version, the part before the first
        /// comma, equals cData.newDeviceVersion, or -1.
        /// </summary>
        public int GetMajorVersionValidKonfig()
        {
            int retValue = -1;
            // Indexes AktKonfig.Entrys with this array's bounds, so both lists must be at least as
            // long. Every entry is checked.
            for (int i = 0; i < Entry.Length; i++)
            {
                if (cData.AktKonfig.Entrys[i].Version.Split(',')[0] == cData.newDeviceVersion)
                {
                    retValue = i;
                    break;
                }
            }

            return retValue;
        }    
    }

    /// <summary>
    /// One device configuration, parsed from a text line or copied from another entry.
    /// </summary>
    public class CKonfigEntry
    {
        public int Column = 1;
        public string ColumnString;
        public DeviceTypes device = new DeviceTypes();
        public int OsziMode;
        public int Serial;
        private string version;
        public string Dummy;
        public string ValidLEDs;
        public string oPModeID;
        private CData cData;
        public bool MirrorFunction = false;
        public string baudrate = "19200";
        public string minsample = "20";
        public bool ActivateEnable = true;
        public bool hidden = false;

        public PwdEntries pwdEntries = new PwdEntries();
        
        /// <summary>
        /// Copy constructor. device gets its own DeviceTypes object with copied strings, but
        /// pwdEntries is the same object as in newEntry, and cData is not copied and stays null.
        /// </summary>
        public CKonfigEntry(CKonfigEntry newEntry)
        {
            ColumnString = newEntry.ColumnString;
            Column = newEntry.Column;
            device.Type = newEntry.device.Type;
            device.AliasType = newEntry.device.AliasType; // V2.0.11.1028
            device.TranslationType = newEntry.device.TranslationType;
            OsziMode = newEntry.OsziMode;
            Serial = newEntry.Serial;
            Version = newEntry.Version;
            Dummy = newEntry.Dummy;
            ValidLEDs = newEntry.ValidLEDs;
            oPModeID = newEntry.oPModeID;
            MirrorFunction = newEntry.MirrorFunction;
            baudrate = newEntry.baudrate; // V2.0.11.1028
            minsample = newEntry.minsample; // V2.0.11.1028
            ActivateEnable = newEntry.ActivateEnable;
            hidden = newEntry.hidden;
            pwdEntries = newEntry.pwdEntries;
        }
        
        /// <summary>
        /// Parses a line in which both '&gt;' and ';' separate fields. The fields are, in order:
        /// column, type, oszi mode, serial, version, dummy, LEDs, op mode id, alias with an
        /// optional ",HIDDEN", mirror flag, translation type, baud rate, min sample and activate
        /// flag. The first six fields are needed, and the later ones fall back to defaults when
        /// they are missing.
        /// </summary>
        public CKonfigEntry(CData _cData, String Item)
        {
            cData = _cData;
            Item = Item.Replace('>', ';');
            String[] entry = Item.Split(';');
            ColumnString = entry[0].Trim();
            // A first field ending in "@id" is not numeric, so ColumnString is set to "0" and
            // Column keeps its default of 1.
            if (!ColumnString.EndsWith("@id"))
            {
                Column = Convert.ToInt32(entry[0].Trim());
            }
            else
            {
                ColumnString = "0";
            }
            device.Type = entry[1].Trim();
            device.TranslationType = "";

            // The default translation type is the file name of cData.FileName up to its first '.',
            // so ".../ABC.DET" gives "ABC", unless that name is "-". Any exception here shows a
            // message box and leaves TranslationType empty.
            try // V2.0.10.1028 Add
            {
                string[] iniFileArr = cData.FileName.Split(System.IO.Path.DirectorySeparatorChar);
                string fileName = iniFileArr[iniFileArr.Length-1];
                string iniFileName = (fileName.Split('.'))[0];
                if (iniFileName != "-")
                {
                    device.TranslationType = iniFileName;   // V2.0.10.1028  imported DET-name
                }
            }
            catch (Exception)
            {
                MessageBox.Show("device.TranslationType not valid.", "Error");
            }
            OsziMode = Convert.ToInt32(entry[2].Trim());
            try
            {
                // A serial field that holds a space carries two values. The space becomes ';' and
                // the whole line is rebuilt: a field holding ';' adds its first two parts, empty
                // fields are dropped, and the result is split again. For example "1;T;0;123
                // 10,05;x" becomes 1, T, 0, 123, 10,05, x and a trailing empty field, so version
                // and dummy move one place up.
                if (entry[3].Trim().Contains(" "))
                {
                    entry[3] = entry[3].Trim().Replace(" ", ";");
                    String temp = String.Empty;
                    for (int i = 0; i < entry.Length; i++)
                    {
                        if (entry[i].Contains(";"))
                        {
                            string[] testStr = entry[i].Split(';');
                            temp += testStr[0] + ";";
                            temp += testStr[1] + ";";
                        }
                        else
                        {
                            if (entry[i] != "")
                            {
                                temp += entry[i] + ";";
                            }
                        }
                    }
                    entry = temp.Split(';');
                }
                Serial = Convert.ToInt32(entry[3].Trim());
            }
            catch (Exception)
            {
                // Any failure in the rebuild or in the number conversion leaves the serial at -1
                // and parsing goes on.
                Serial = -1;
            }
            Version = entry[4].Trim();
            Dummy = entry[5].Trim();
            // Without a seventh field the LED string is sixteen 'x'. Otherwise it is padded with
            // '-' up to sixteen characters, so "xx1" becomes "xx1" followed by thirteen dashes,
            // and longer text is kept as it is.
            if (entry.Length < 7)
            {
                ValidLEDs = "xxxxxxxxxxxxxxxx";
            }
            else
            {
                ValidLEDs = entry[6].Trim();
                while (ValidLEDs.Length < 16)
                {
                    ValidLEDs += "-";
                }
            }
            // A missing or empty op mode id falls back to "95".
            if (entry.Length < 8)
            {
                oPModeID = "95";
            }
            else
            {
                oPModeID = entry[7].Trim();
                if (oPModeID == "")
                {
                    oPModeID = "95";
                }
            }
            // The alias defaults to the type. The form "Name, HIDDEN" gives the alias "Name" and
            // marks the entry hidden, and any other second part still cuts the alias at the comma
            // but leaves hidden false.
            if (entry.Length < 9)   // 2.0.10.1028
            {
                device.AliasType = device.Type;
            }
            else
            {
                device.AliasType = entry[8].Trim();
                if (device.AliasType == "")
                {
                    device.AliasType = device.Type;
                }
                else // V2.0.10.1028
                {
                    string[] sArr = device.AliasType.Split(',');                
                    if(sArr.Length > 1)                    
                    {
                        device.AliasType = sArr[0].Trim();
                        hidden = (sArr[1].Trim() == "HIDDEN");
                    }                         
                }
            }
            // Types starting with "DAC-4" always get the mirror function. For other types the
            // tenth field turns it on unless that field is empty or "0".
            if (device.Type.StartsWith("DAC-4"))
            {
                MirrorFunction = true;
            }
            else
            {
                if (entry.Length >= 10)  // V2.0.11.1028
                {
                    string temp = entry[9].Trim();
                    if (temp != "" && temp != "0")
                    {
                        MirrorFunction = true;
                    }
                }
            }
            // A non-empty eleventh field overrides the translation type taken from the file name
            // above.
            if (entry.Length >= 11 && entry[10].Trim() != string.Empty)  // V2.0.11.1028
            {
                device.TranslationType = entry[10].Trim();   // Translation type override
            }
            if (entry.Length >= 12 && entry[11].Trim() != string.Empty)  // V2.0.11.1028
            {
                baudrate = entry[11].Trim();
            }
            if (entry.Length >= 13 && entry[12].Trim() != string.Empty)  // V2.0.11.1028
            {
                minsample = entry[12].Trim();
            }
            // Only an exact "0" in the fourteenth field turns ActivateEnable off; any other
            // non-empty text keeps it true.
            if(entry.Length >= 14 && entry[13].Trim() != string.Empty)  // V2.0.11.1028
            {
                string temp = entry[13].Trim();
                if (temp == "0")
                {
                    ActivateEnable = false;
                }
            }
        }

        public String Version
        {
            set
            {
                version = value;
            }
            get
            {
                return version;
            }
        }

        public override String ToString()
        {
            return "V " + Version;
        }

        public String ToVersion()
        {
            return "V" + Version;
        }

        /// <summary>
        /// Replaces the last character of ToVersion with '*', so "V10,05" becomes "V10,0*"; IsValid
        /// uses this to match list entries whose version ends in '*'.
        /// </summary>
        public String ToVersionWithAsterisk()
        {
            String tempString = this.ToVersion();
            tempString = tempString.Substring(0, tempString.Length - 1) + "*";
            return tempString;
        }

        /// <summary>
        /// Drops the last character, removes the first comma (or the first '.' if there is no
        /// comma) and adds one leading zero when fewer than four characters are left. For example
        /// "10,051" gives "1005", and "9,05x" gives "905" and then "0905".
        /// </summary>
        public string GetVersionId()
        {
            String tempString = Version.Substring(0, Version.Length - 1);
            int separatorIndex = tempString.IndexOf(',');
            if (separatorIndex == -1)
            {
                separatorIndex = tempString.IndexOf('.');
            }
            tempString = tempString.Substring(0, separatorIndex) + tempString.Substring(separatorIndex + 1, tempString.Length - separatorIndex - 1);
            if (tempString.Length < 4)
            {
                tempString = "0" + tempString;
            }
            return tempString;
        }
    }

    /// <summary>
    /// Configuration entry that also carries its project items and the op mode index found for it.
    /// </summary>
    public class NewKonfEntry : CKonfigEntry
    {
        public List<CProjectEntry> projectItems = new List<CProjectEntry>();
        public int opModeIndex = -1;
        private CData cData;

        /// <summary>
        /// Copies only the base fields; projectItems starts empty, and NewKonfig's copy constructor
        /// fills it afterwards.
        /// </summary>
        public NewKonfEntry(CData _cData, CKonfigEntry newEntry) : base(newEntry)
        {
            cData = _cData;
        }
        
        public NewKonfEntry(CData _cData, String Item) : base(_cData, Item)
        {
            if(_cData == null) throw new NullReferenceException();

            cData = _cData;
        }

        /// <summary>
        /// Looks for the first project item whose ComID equals opModeId and whose first ValidInMode
        /// mask is not sixteen dashes, and takes its Value as the index. It returns silently with
        /// -1 when there is no cData or there are no project items.
        /// </summary>
        public void SetOpModeIndex(string opModeId)
        {
            this.opModeIndex = -1;
            if (cData == null || cData.AktPrjItems.Count == 0)  // V3.0.23.1202
            {
                return;
            }
            for (int i = 0; i < cData.AktPrjItems.Count; i++)
            {
                if (cData.AktPrjItems[i].ComID == opModeId)
                {
                    if (cData.AktPrjItems[i].ValidInMode[0] != "----------------")  // V3.0.16.1109
                    {
                        opModeIndex = Convert.ToInt32(cData.AktPrjItems[i].Value);
                        break;
                    }
                }
            }
            // Reaching this point means project items exist but none of them matched, so an error
            // dialog names the op mode id.
            if (opModeIndex == -1)
            {
                string str = cData.translationHCS.TranslateText("ParameterDataIncomplete");
                string str2;
                if (str.StartsWith("?"))    // missing translation
                {
                    string id = str;
                    str = "Parameterdata incomplete.\nPlease execute  [File] [Import data]  to use this version.";
                    str += string.Format("\n\nTranslation-ID:  \"{0}\"", id);
                }
                str2 = string.Format("OPMode invalid:  {0}", opModeId);

                MessageBox.Show(cData.hcsAppl, str2, cData.translationHCS.TranslateText("Error"), 
                                               MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Ordered list of NewKonfEntry records. It drives the type and version combo boxes and keeps
    /// the selection state that IsValid hands on to AddVersions.
    /// </summary>
    public class NewKonfig
    {
        private CData cData;
        public List<NewKonfEntry> Entrys = new List<NewKonfEntry>();
        private string alternativeSelection;
        private bool zeroVersionSelection = true;
        /// <summary>
        /// Index into cData.AktKonfig.Entrys that SetSelectedKonfig finds from the two combo box
        /// selections, or -1.
        /// </summary>
        public int selectedKonfig = -1;
        /// <summary>
        /// Set to a matched entry's hidden flag only while IsValid calls SelectFilterType, so
        /// AddVersions run during that time also lists hidden versions.
        /// </summary>
        private bool hidden = false;

        /// <summary>
        /// A null or empty stream gives an empty list; otherwise there is one entry for each line.
        /// </summary>
        public NewKonfig(CData _cData, String _stream)
        {
            cData = _cData;

            if (String.IsNullOrEmpty(_stream))
            {
                return;
            }

            String[] line = cData.SplitLines(_stream);

            for (int i = 0; i < line.Length; i++)
            {
                Entrys.Add(new NewKonfEntry(cData, line[i]));
            }
        }

        /// <summary>
        /// Deep copy: each entry is rebuilt through the copy constructor, and each of its project
        /// items is copied with CProjectEntry's copy constructor, so changes do not reach
        /// defaultKonfig.
        /// </summary>
        public NewKonfig(CData _cData, NewKonfig defaultKonfig)
        {
            cData = _cData;

            for (int i = 0; i < defaultKonfig.Entrys.Count; i++)
            {
                NewKonfEntry tempEntry = new NewKonfEntry(cData, defaultKonfig.Entrys[i]);
                foreach(CProjectEntry tempProjectEntry in defaultKonfig.Entrys[i].projectItems)
                {
                    tempEntry.projectItems.Add(new CProjectEntry(tempProjectEntry));
                }
                Entrys.Add(tempEntry);
            }
        }

        /// <summary>
        /// Stores the major version (the text before the first comma) and the type in cData, where
        /// GetMajorVersionValidKonfig reads newDeviceVersion.
        /// </summary>
        public void SetNewVersionAndType(NewKonfEntry entry)
        {
            cData.newDeviceVersion = entry.Version.Split(',')[0];
            cData.newType = entry.device.Type;
        }

        /// <summary>
        /// Matches entry.device.Type against each list entry's AliasType. The first pass needs
        /// exactly the same version, and the second also accepts the list version with its last
        /// character as '*'. Because of the first pass, an exact "10,05" wins over an earlier
        /// "10,0*". On a match it selects that type and version in hcsAppl.
        /// </summary>
        private bool IsValid(NewKonfEntry _entry)
        {
            bool validKonfigEntry = false;
            // Search for exact match
            for (int i = 0; i < Entrys.Count; i++)
            {
                if (_entry.ToVersion() == Entrys[i].ToVersion() && _entry.device.Type == Entrys[i].device.AliasType)// V2.0.11.1028 AliasType
                {
                    hidden = Entrys[i].hidden;
                    // While SelectFilterType runs, zeroVersionSelection is false so that
                    // AddVersions picks alternativeSelection and not index 0; both flags are put
                    // back afterwards.
                    zeroVersionSelection = false;
                    alternativeSelection = Entrys[i].Version;
                    cData.hcsAppl.SelectFilterType(Entrys[i].device.Type);
                    zeroVersionSelection = true;
                    // On Mono a version missing from the list (e.g. "10,00*") would clear the selection.
                    if (cData.hcsAppl.cBVersion.Items.Contains(Entrys[i].Version)) cData.hcsAppl.cBVersion.SelectedItem = Entrys[i].Version;
                    hidden = false;
                    return true;
                }
            }

            for (int i = 0; i < Entrys.Count; i++)
            {
                if ((_entry.ToVersion() == Entrys[i].ToVersion() || _entry.ToVersionWithAsterisk() == Entrys[i].ToVersion()) && _entry.device.Type == Entrys[i].device.AliasType)// V2.0.11.1028 AliasType
                {
                    hidden = Entrys[i].hidden;
                    zeroVersionSelection = false;
                    alternativeSelection = Entrys[i].Version;
                    cData.hcsAppl.SelectFilterType(Entrys[i].device.Type);
                    zeroVersionSelection = true;
                    // On Mono a version missing from the list (e.g. "10,00*") would clear the selection.
                    if (cData.hcsAppl.cBVersion.Items.Contains(Entrys[i].Version)) cData.hcsAppl.cBVersion.SelectedItem = Entrys[i].Version;
                    hidden = false;
                    validKonfigEntry = true;
                    break;
                }
            }
            return validKonfigEntry;
        }

        /// <summary>
        /// Sets cData.DeviceType from the type prefix and the version numbers. "10,05" gives major
        /// 10 and revision 5. A version without a comma, a revision shorter than two characters or
        /// non-numeric text leaves Invalid, and so does an unknown prefix.
        /// </summary>
        private void GetEntryVersion(CKonfigEntry entry)
        {
            cData.DeviceType = DeviceTypeEnum.Invalid;
            try
            {
                string deviceVersion = entry.Version.Split(',')[0];
                string revision = entry.Version.Split(',')[1].Substring(0, 2);
                int deviceVersionValue = Convert.ToInt32(deviceVersion);
                int revisionValue = Convert.ToInt32(revision);

                // This test comes first, so "DMA-3", "DMA-2a" and "DAC-4a" become DAC5 before the
                // plain "DMA" and "DAC" checks below.
                if (entry.device.Type.Contains("DAC-5") || entry.device.Type.StartsWith("DMA-3") || entry.device.Type.StartsWith("DMA-2a")
                    || entry.device.Type.StartsWith("DAC-4a")) // V2.0.11.1028 add various typetexts
                {
                    cData.DeviceType = DeviceTypeEnum.DAC5;
                }
                else
                {
                    if (entry.device.Type.StartsWith("DMA"))
                    {
                        // A DMA entry counts as DAC4 only when both numbers are low, e.g. "10,03";
                        // "10,05" and "11,01" give DMA.
                        if ((deviceVersionValue < 11) && (revisionValue < 4))
                        {
                            cData.DeviceType = DeviceTypeEnum.DAC4;
                        }
                        else
                        {
                            cData.DeviceType = DeviceTypeEnum.DMA;
                        }
                    }
                    else
                    {
                        if (entry.device.Type.StartsWith("DAC"))
                        {
                            cData.DeviceType = DeviceTypeEnum.DAC4;
                        }
                        else
                        {
                            if (entry.device.Type.StartsWith("EPC"))
                            {
                                cData.DeviceType = DeviceTypeEnum.EPC;
                            }
                            else
                            {
                                if (entry.device.Type.StartsWith("OPHAT"))
                                {
                                    cData.DeviceType = DeviceTypeEnum.OPHAT;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                cData.DeviceType = DeviceTypeEnum.Invalid;
            }
        }

        /// <summary>
        /// Rebuilds cData.NewFilters and the type combo box from Entrys. Runs of neighbouring
        /// entries with the same type form one NewFilter, so the same type appearing again after
        /// another type gets a second filter. The alias of a filter comes from its first entry.
        /// </summary>
        public void AddFilters(ComboBox cBFilter)
        {
            NewFilter entry = null;
            cData.NewFilters.Clear();
            cBFilter.Items.Clear();
            for (int i = 0; i < this.Entrys.Count; i++)
            {
               if (i == 0 || (i > 0 && Entrys[i].device.Type != Entrys[i - 1].device.Type))
                {
                    // A type goes into the combo box only if cData.IsTypeShown accepts it, but
                    // every group still gets a NewFilter so that AddVersions can find it.
                    if (cData.IsTypeShown(Entrys[i].device.Type, Entrys[i].device.AliasType)) cBFilter.Items.Add(Entrys[i].device.Type);    // V2.0.11.1028

                    entry = new NewFilter(Entrys[i].device.Type, Entrys[i].Version, Entrys[i].hidden);
                    entry.alias = Entrys[i].device.AliasType;   // V2.0.11.1028
                    cData.NewFilters.Add(entry);
                }
                else
                {
                    entry.versions.Add(new Versions(this.Entrys[i].Version, Entrys[i].hidden));
                }
            }
            // If no type passed IsTypeShown, all filter types are listed so the box is not left
            // empty.
            if (cBFilter.Items.Count == 0)  // V2.0.11.1028
            {
                foreach (NewFilter newFilter in cData.NewFilters) cBFilter.Items.Add(newFilter.type);
            }
            cBFilter.SelectedIndex = 0;
            cBFilter.DropDownWidth = cBFilter.Size.Width;
            // The plotter's visible channel list is reset and, when channel items exist, starts
            // again with only the first channel.
            cData.dlgPlotterForm.plotter.axisLineXandY.yChannelsVisible.Clear();
            if (cData.ChannelItems != null) // 2.0.14: build first time, if not already done in hcsAppl.cBFilter_SelectedIndexChanged
            {
                cData.dlgPlotterForm.plotter.axisLineXandY.yChannelsVisible.Add(cData.ChannelItems[0]);
            }
        }

        /// <summary>
        /// Returns true when the entry is found by IsValid, or when the user accepts it as a new
        /// device and the upload succeeds. cancel is set only when the user refuses, and a
        /// non-default file returns false without asking.
        /// </summary>
        public bool Select(NewKonfEntry entry, out bool cancel)
        {
            bool retValue = false;
            cancel = false;

            GetEntryVersion(entry);

            if (IsValid(entry) == true)
            {
                retValue = true;
            }
            else
            {
                if (!cData.defaultFile)  // V2.0.10.1028
                {
                    return false;
                }
                string typeStr = cData.PatchDeviceType(entry.device.Type);
                entry.device.Type = typeStr;
                String msgStr = String.Format(cData.translationHCS.TranslateText("NewDeviceFound"), entry.device.Type, entry.Version);
                DialogResult dialRes = MessageBox.Show(cData.hcsAppl, msgStr, cData.translationHCS.TranslateText("Question"), 
                                                              MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (dialRes == DialogResult.Yes)
                {
                    // A new entry's type gets its version added and commas removed, so "DMA-3"
                    // with "10,05" becomes "DMA-3-1005". That name is then selected, and its
                    // version is the last one in the list.
                    entry.device.Type += "-" + entry.Version;
                    entry.device.Type = entry.device.Type.Replace(",", "");
                    entry.OsziMode = 0;
                    Entrys.Add(entry);
                    SetNewVersionAndType(entry);
                    AddFilters(cData.hcsAppl.cBFilter);
                    cData.hcsAppl.SelectFilterType(entry.device.Type);
                    cData.hcsAppl.cBVersion.SelectedIndex = cData.hcsAppl.cBVersion.Items.Count - 1;
                    retValue = cData.Comm.UploadNewDevice();
                    if (retValue == true)
                    {
                         // 2.0.14:  default ini file should be available
                        string dataPath = cData.GetExecPath() + "Data" + System.IO.Path.DirectorySeparatorChar;
                        if (!System.IO.Directory.Exists(dataPath))
                        {
                            System.IO.Directory.CreateDirectory(dataPath);
                        }
                        // After a successful upload the data are written to Data/<type>.dat under
                        // the executable path, with '*' removed from the name. The file is also
                        // copied to <type>.DET beside the executable when that file does not exist
                        // yet.
                        cData.FileName = dataPath + entry.device.Type + ".dat";
                        cData.FileName = cData.FileName.Replace("*", "");
                        cData.m_Param.WriteData(cData.FileName, cData.AktKonfig.selectedKonfig, cData.AktKonfig.selectedKonfig);

                        string filenameIni = cData.GetExecPath() + entry.device.Type + ".DET";
                        filenameIni = filenameIni.Replace("*", "");
                        if (!System.IO.File.Exists(filenameIni))
                            System.IO.File.Copy(cData.FileName, filenameIni);
                    }
                }
                else
                {
                    retValue = false;
                    cancel = true;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the row whose version and alias match. If there is none, it retries with the
        /// last character of the version replaced by '*', e.g. "10,05" becomes "10,0*", and returns
        /// -1 when that fails too.
        /// </summary>
        public int GetVersionEntryRow(string version, string alias) // V2.0.11.1028 AliasType
        {
            int index = -1;
            // try exact match
            for(int i = 0; i < Entrys.Count; i++)
            {
                if (Entrys[i].Version == version && Entrys[i].device.AliasType == alias)
                {
                    index = i;
                    break;
                }
            }
            // try asterisk match
            if ( index == -1)
            {
                version = version.Substring(0, version.Length - 1) + "*";
                for (int i = 0; i < Entrys.Count; i++)
                {
                    if (Entrys[i].Version == version && Entrys[i].device.AliasType == alias)
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// projectSelection indexes Entrys, and the one-based Column becomes the zero-based
        /// ValidColumn. The same number is used as the version box index when it is in range;
        /// otherwise the first version is chosen.
        /// </summary>
        public void SetDefaultKonfigColumn()
        {
            cData.ProjectEntries.ValidColumn = Entrys[cData.ProjectSettings.projectSelection].Column - 1;
            AddFilters(cData.hcsAppl.cBFilter);
            if (cData.ProjectSettings.projectSelection < cData.hcsAppl.cBVersion.Items.Count) cData.hcsAppl.cBVersion.SelectedIndex = cData.ProjectSettings.projectSelection;
            else if (cData.hcsAppl.cBVersion.Items.Count > 0) cData.hcsAppl.cBVersion.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the versions of the filter whose type is selected. Hidden versions are skipped
        /// unless the temporary hidden flag or cData.ShowLegacy is set.
        /// </summary>
        public void AddVersions(ComboBox filters, ComboBox versions)
        {
            string type = filters.SelectedItem.ToString();
            versions.Items.Clear();
            foreach (NewFilter entry in cData.NewFilters)
            {
                if (entry.type == type)
                {
                    foreach (Versions version in entry.versions)
                    {
                        if (!version.hidden||hidden||cData.ShowLegacy) {
                            versions.Items.Add(version.version);
                        }
                    }
                    break;
                }
            }

            if (zeroVersionSelection)
            {
                versions.SelectedIndex = 0;
            }
            else
            {
                versions.SelectedItem = alternativeSelection;
            }
        }

        /// <summary>
        /// Works only when the list holds exactly one entry. It looks for a default entry with the
        /// same version, matching by type first, then by alias, then by version alone. The first
        /// hit in a pass copies the translation type, and the alias and version passes also copy
        /// the device type.
        /// </summary>
        public void SetDefaultTypeAndTranslationType()
        {
            if (this.Entrys.Count != 1) return;
            bool entrieFound = false;
            for (int i = 0; i < cData.DefaultKonfig.Entrys.Count; i++)
            {
                if (this.Entrys[0].Version == cData.DefaultKonfig.Entrys[i].Version && this.Entrys[0].device.Type == cData.DefaultKonfig.Entrys[i].device.Type)
                {
                    this.Entrys[0].device.TranslationType = cData.DefaultKonfig.Entrys[i].device.TranslationType;// V2.0.11.1028
                    entrieFound = true;
                    break;
                }
            }
            if (!entrieFound)
            {
                for (int i = 0; i < cData.DefaultKonfig.Entrys.Count; i++)
                {
                    if (this.Entrys[0].Version == cData.DefaultKonfig.Entrys[i].Version && this.Entrys[0].device.AliasType == cData.DefaultKonfig.Entrys[i].device.AliasType)// V2.0.11.1028
                    {
                        this.Entrys[0].device.Type = cData.DefaultKonfig.Entrys[i].device.Type; // V2.0.11.1028
                        this.Entrys[0].device.TranslationType = cData.DefaultKonfig.Entrys[i].device.TranslationType;// V2.0.11.1028
                        entrieFound = true;
                        break;
                    }
                }
                if (!entrieFound)
                {
                    for (int i = 0; i < cData.DefaultKonfig.Entrys.Count; i++)
                    {
                        if (this.Entrys[0].Version == cData.DefaultKonfig.Entrys[i].Version)
                        {
                            this.Entrys[0].device.Type = cData.DefaultKonfig.Entrys[i].device.Type; // V2.0.11.1028
                            this.Entrys[0].device.TranslationType = cData.DefaultKonfig.Entrys[i].device.TranslationType;// V2.0.10.1028
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the entry in cData.AktKonfig whose type and version equal the two combo box
        /// selections. With no break the last match wins, and if nothing matches, selectedKonfig
        /// keeps its previous value.
        /// </summary>
        public void SetSelectedKonfig()
        {
            if (cData.hcsAppl.cBFilter.SelectedItem == null || cData.hcsAppl.cBVersion.SelectedItem == null)
            {
                selectedKonfig = -1;
            }
            else
            {
                string tempFilterString = cData.hcsAppl.cBFilter.SelectedItem.ToString();
                string tempVersionString = cData.hcsAppl.cBVersion.SelectedItem.ToString();

                for (int i = 0; i < cData.AktKonfig.Entrys.Count; i++)
                {
                    if (cData.AktKonfig.Entrys[i].device.Type == tempFilterString && cData.AktKonfig.Entrys[i].Version == tempVersionString)
                    {
                        selectedKonfig = i;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One type in the filter box with all of its versions, in the order AddFilters met them.
    /// </summary>
    public class NewFilter
    {
        public string type;
        public string alias = "";   // V2.0.11.1028
        public List<Versions> versions = new List<Versions>();

        public NewFilter(string typ, string version, bool hidden)
        {
            type = typ;
            versions.Add(new Versions(version, hidden));
        }
    }

    public class Versions
    {
        public string version;
        public bool hidden;

        public Versions(string _version, bool _hidden)
        {
            version = _version;
            hidden = _hidden;
        }
    }

    /// <summary>
    /// Type is the name shown in the filter box, AliasType is the name used for matching in IsValid
    /// and GetVersionEntryRow, and TranslationType comes from the file name or the override field.
    /// </summary>
    public class DeviceTypes
    {
        public string Type;
        public string AliasType;
        public string TranslationType;
    }
}
