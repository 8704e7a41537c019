/*
 * Holds the shared state of one session: the active and default configurations, the selected
 * parameter row, the monitor and plotter channel tables, dialog references and the communication
 * objects. It also supplies the helpers that read, translate and format parameter values. Most
 * Par* properties, the Is* checks and ParamType read AktPrjItems at activeRowIndex, so
 * GetActiveRow, or code that sets ActiveRowIndex, must run before them. AktPrjItems in turn
 * follows AktKonfig.selectedKonfig. ComID lookups set DeactivateVisibleFlag for a moment so that
 * IsVisible also matches hidden entries, then restore the earlier flag. Received and edited values
 * are shaped by numeric format codes and returned with ',' replaced by '.'.
 */
using DormeVex.Com;
using DormeVex.Forms;
using DormeVex.Print;
using DormeVex.Trans;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace DormeVex.Data
{
    public class CData
    {
        /// <summary>
        /// Kinds returned by ParamType for the active row. Calibrate is checked before the
        /// format-based kinds, and any format code not listed falls back to Text.
        /// </summary>
        public enum ParameterType { Enum, Text, Group, Calibrate, GroupTable }

        /// <summary>
        /// Serial port wrapper created in the constructor and exposed read-only through HCSCOM.
        /// </summary>
        private RS232 m_HCSCOM;
        private FrmChoosePort m_dlgFrmChoosePort;
        private FrmTerminal m_dlgFrmTerminal;
        public DormeVex.Forms.FrmOptions dlgFrmOptions;
        public FrmMonitor dlgFrmMonitor;
        public FirmwareDownload DlgFirmwareDownload;
        public FrmProduction dlgFrmProduction;
        public PlotterForm dlgPlotterForm;
        public CTranslation translationZENMEZO;
        /// <summary>
        /// Alias that returns the same CTranslation instance as translationZENMEZO, so text loaded
        /// through either name is visible through both.
        /// </summary>
        public CTranslation translationHCS { get { return translationZENMEZO; } }
        public CParam m_Param;
        public CParamList ParamList;
        public ZENMEZOAppl zenmezoAppl;
        /// <summary>
        /// Alias for zenmezoAppl; both names refer to the same main form object.
        /// </summary>
        public ZENMEZOAppl hcsAppl { get { return zenmezoAppl; } }
        /// <summary>
        /// Index into AktPrjItems used by every Par* property, ParamType and GetDescription.
        /// GetActiveRow sets it through its search loop, and MonitorItems changes it only briefly.
        /// </summary>
        private int activeRowIndex;
        public MonitorThread threadMonitor;
        public ComManager Comm;
        public bool Simulate = false;
        public string IdTypeRaw = "";
        public string AppNumber = "";
        public string AppActive = "";
        /// <summary>
        /// Read once when the object is built. Only the stored text "1" shows legacy devices; any
        /// other value, including the default "0", hides them.
        /// </summary>
        public bool ShowLegacy = (UserSettings.Get("ShowLegacyDevices", "0") == "1");

        /// <summary>
        /// Returns true when legacy devices are shown or applConfig does not exist yet; otherwise
        /// the answer comes from applConfig.IsNewDevice. The null case matters because objects
        /// built in the constructor before applConfig run while it is still null.
        /// </summary>
        public bool IsTypeShown(string type, string alias)
        {
            return !(!ShowLegacy && applConfig != null) || applConfig.IsNewDevice(type, alias);
        }

        public bool showTracer = false;
        /// <summary>
        /// monitorComIds through monitorMax are parallel arrays filled by MonitorItems. Index k of
        /// each array describes the same monitor entry, and monitorItemsLength holds their common
        /// length.
        /// </summary>
        public string[] monitorComIds;
        public string[] monitorUnits;
        public string[] monitorFormats;
        public SkalIds[] monitorSkalId1;
        public SkalIds[] monitorSkalId2;
        public string[] monitorMin;
        public string[] monitorMax;
        private string[] monitorItems;
        public int monitorItemsLength;
        public CProjectSettings ProjectSettings;
        public CParamEntries ParamEntries;
        public CKonfigEntries KonfigEntries;
        public CProjectEntries ProjectEntries;
        /// <summary>
        /// Stored as given by callers; nothing here derives it from DefaultKonfig.
        /// </summary>
        public CProjectEntries DefaultProjectEntries { get; set; }
        // current parameters
        public NewKonfig DefaultKonfig;
        /// <summary>
        /// Working configuration built in the constructor from the current DefaultKonfig reference.
        /// Its selectedKonfig picks the entry whose projectItems AktPrjItems returns.
        /// </summary>
        public NewKonfig AktKonfig;
        public PrintSupport printSupport;
        public ApplConfig applConfig;
        public UserConfig userConfig;
        public string ComPort;
        public bool  defaultFile;
        private ParamHistory history;
        public ParamHistory History
        {
            get {
                // Created on first access and reused afterwards, so ParamHistory is built only
                // when something asks for it, and always with this instance.
                if (history == null)
                    history = new ParamHistory(this);

                return history;
            }
        }
             
        public string newType;
        public PasswordDlg passwordDlg;
        public decimal TimeUpDown { get; set; }
        /// <summary>
        /// Starts at -1 and is only stored and returned by ParType; it is separate from the
        /// ParamType() method, which computes the kind from the active row.
        /// </summary>
        private int parType = -1;
        public bool MirrorFunction = false;

        /// <summary>
        /// Set to "-" by the constructor together with defaultFile = true, marking the state with
        /// no project file loaded.
        /// </summary>
        string fileName = "";
        private bool deactivateVisibleFlag = false;
        private bool refresh;

        public bool DeactivateVisibleFlag
        {
            // this flag, prevent normal reaction for
            // items that are non visible (e.g. ParList)
            // on monitor it gives error (if all dac channels are not used)
            get
            {
                return deactivateVisibleFlag;
            }
            set
            {
                deactivateVisibleFlag = value;
            }
        }
        /// <summary>
        /// Backed by mirrorData, declared further down with a default of false.
        /// </summary>
        public bool MirrorData
        {
            get
            {
                return mirrorData;
            }
            set
            {
                mirrorData = value;
            }
        }

        // Sets the OsziEnable flag. 
        // In addition, enables or disables the Oszi button in the main Form
        public bool OsziEnable
        {
            get { return osziEnable; }
            set
            {
                // zenmezoAppl must already have its toolbar created before this is set.
                zenmezoAppl.TB_OSZI.Enabled = value;
                // The toolbar button is changed first, so zenmezoAppl and its TB_OSZI must exist;
                // if either is null the setter throws before osziEnable is stored.
                osziEnable = value;
            }
        }

        /// <summary>
        /// Starts empty; nothing in this class fills it.
        /// </summary>
        public List<CKonfigEntries> FilterList = new List<CKonfigEntries>();

        public List<NewFilter> NewFilters = new List<NewFilter>();

        /// <summary>
        /// Holds whatever version text a caller stores; nothing in this class reads or sets it.
        /// </summary>
        private string versionBeforeUpload;
        public string VersionBeforeUpload
        {
            get
            {
                return versionBeforeUpload;
            }
            set
            {
                versionBeforeUpload = value;
            }
        }
        private bool osziEnable;
        /// <summary>
        /// Plotter channel descriptions. Each item's yAxis is an index into axisItems, as
        /// FillChannelMinMax relies on.
        /// </summary>
        private ChannelItem[] channelItems;
        public ChannelItem[] ChannelItems
        {
            get { return channelItems; }
            set { channelItems = value;}
        }

        public YAxisItem[] axisItems;
        public Label[] channelColorItems;
        public DigitalChannelKonfig dC;

        /// <summary>
        /// Builds one label per axis item, numbered from 1. Three axis items give {"y1","y2","y3"}.
        /// Throws if axisItems has not been assigned.
        /// </summary>
        public string[] yAxisStrings()
        {
            string[] yAxises = new string[axisItems.Length];
            for (int i = 0; i < yAxises.Length; i++)
            {
                yAxises[i] = "y" + (i +1).ToString();
            }
            return yAxises;
        }
        /// <summary>
        /// Uses the same numbering as yAxisStrings for one zero-based index; index 0 gives "y1" and
        /// index 4 gives "y5".
        /// </summary>
        public string yAxisString(int index)
        {
            return "y" + (index + 1).ToString();
        }

        /// <summary>
        /// Project items of the selected configuration entry. A selectedKonfig of -1 or one past
        /// the end of Entrys makes every Par* property throw when it reads this list.
        /// </summary>
        public List<CProjectEntry> AktPrjItems
        {
            get
            {
                return this.AktKonfig.Entrys[this.AktKonfig.selectedKonfig].projectItems;
            }
        }
        public List<CProjectEntry> DefaultPrjItems
        {
            get
            {
                // Indexes DefaultKonfig.Entrys with AktKonfig's selection, so both item lists
                // refer to the same entry position.
                return this.DefaultKonfig.Entrys[this.AktKonfig.selectedKonfig].projectItems;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public bool Refresh
        {
            get
            {
                return refresh;
            }
            set
            {
                refresh = value;
            }
        }

        /// <summary>
        /// Each Is* property recomputes ParamType on every read, so its answer follows the current
        /// activeRowIndex.
        /// </summary>
        public bool IsEnum
        {
            get
            {
                return ParamType() == ParameterType.Enum;
            }
        }

        public bool IsText
        {
            get
            {
                return ParamType() == ParameterType.Text;
            }
        }

        public bool IsGroup
        {
            get
            {
                return ParamType() == ParameterType.Group;
            }
        }

        public bool IsCalibrate
        {
            get
            {
                return ParamType() == ParameterType.Calibrate;
            }
        }

        public bool IsGroupTable
        {
            get
            {
                return ParamType() == ParameterType.GroupTable;
            }
        }

        /// <summary>
        /// Takes the first selected row of LVParameter. It sets ActiveRowIndex to the first visible
        /// project item whose Name equals the row's second column. Returns null, leaving
        /// ActiveRowIndex untouched, when nothing is selected.
        /// </summary>
        public ListViewItem GetActiveRow()
        {
            ListView.SelectedListViewItemCollection selectedItems = zenmezoAppl.LVParameter.SelectedItems;
            if (selectedItems.Count == 0)
                return null;

            ListViewItem row = selectedItems[0];
            // The property itself is the loop counter. If no item matches, the loop ends with
            // ActiveRowIndex equal to AktPrjItems.Count.
            for (ActiveRowIndex = 0; ActiveRowIndex < AktPrjItems.Count; ActiveRowIndex++)
            {
                // SubItems[1] is the row's second column. Hidden items with the same name are
                // passed over because of the IsVisible test.
                if (AktPrjItems[ActiveRowIndex].Name == row.SubItems[1].Text && AktPrjItems[ActiveRowIndex].IsVisible())
                    break;
            }
            return row;
        }

        private void InitDezimalSeperator()
        {
            string decimalSeperator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            this.decimalSeperator = decimalSeperator;

            string testValue = "5" + decimalSeperator + "23";

            try
            {
                double testResult = Convert.ToDouble(testValue);
            }
            catch (FormatException)
            {
                this.decimalSeperator = ",";
            }
        }

        /// <summary>
        /// Creates the communication, parameter, translation, monitor and configuration objects,
        /// each given this instance. applConfig and userConfig are created after m_Param, the
        /// translation object and the monitor thread. Code reached from those earlier constructors
        /// therefore still sees applConfig as null.
        /// </summary>
        public CData(ZENMEZOAppl _zenmezoAppl, string _ProjectFile, bool tracer)
        {
            zenmezoAppl = _zenmezoAppl;
            if (tracer)
            {
                showTracer = true;
            }

            m_HCSCOM = new RS232(this);
            Comm = new ComManager(this);

            m_Param = new CParam(this);
            translationZENMEZO = new CTranslation(this);
            threadMonitor = new MonitorThread(this);

            applConfig = new ApplConfig(this);
            userConfig = new UserConfig(this);

            // We need to create the DEFAULT.DAT, if it doesn't exist
            // this needs to stay inside the CTOR, not only for import Dat-File
            m_Param.CreateDefaultDat();

            // ToUpper makes the extension test case-insensitive: "trace.osz" is stored in OsziFile
            // and _ProjectFile is cleared.
            if (_ProjectFile.ToUpper().EndsWith(".OSZ"))
            {
                OsziFile = _ProjectFile;
                _ProjectFile = "";
            }

            // Starts in the "no file loaded" state; FileName and SetImportFileName change fileName
            // later.
            defaultFile = true;
            fileName = "-";

            AktKonfig = new NewKonfig(this, this.DefaultKonfig);

            // Translation data comes from files next to the executable. The two text files are
            // added with different boolean flags, then the parameter translations follow.
            // GetDescription and the combo lists depend on this data.
            translationZENMEZO.AddTextData(GetExecPath() + "TransText.txt", true);
            translationZENMEZO.AddTextData(GetExecPath() + "UpdateText.txt", false);
            translationZENMEZO.AddTransParData();

            ParamList = new CParamList(this);

            // Sets the separator that FormatEditValue, MonitorMin, MonitorMax and
            // setDecimalSeperator substitute for '.'.
            InitDezimalSeperator();

            // Assigned through the dlgFrmChoosePort property, which stores it in
            // m_dlgFrmChoosePort.
            dlgFrmChoosePort = new FrmChoosePort(this);

            // GetZoomValue multiplies by ZoomFactor, so with this default a value of 3 becomes
            // 300.
            ZoomFactor = 100.0;
            NewFontSize = 8.25;
            SwitchBaudrate = true;
        }

        // Destructor
        ~CData()
        {


            // Runs on the finalizer thread when the object is collected. It stops the monitor
            // sequence if a monitor thread was created.
            if (threadMonitor != null)
                threadMonitor.StopSequence();
        }

        public RS232 HCSCOM
        {
            get
            {
                return m_HCSCOM;
            }
        }
      
        public FrmChoosePort dlgFrmChoosePort
        {
            get
            {
                return m_dlgFrmChoosePort; 
            }
            set
            {
                m_dlgFrmChoosePort = value;
            }
        }

        public FrmTerminal dlgFrmTerminal
        {
            get
            {
                return m_dlgFrmTerminal;
            }
            set
            {
                m_dlgFrmTerminal = value;
            }
        }


        public int ActiveRowIndex
        {
            get
            {
                return activeRowIndex;
            }
            set
            {
                activeRowIndex = value;
            }
        }

        public string ParUnit
        {
            get
            {
                return AktPrjItems[activeRowIndex].Unit;
            }
        }
        /// <summary>
        /// Maps a minimum of "off" to "0", ignoring case and surrounding spaces. Other text is
        /// returned unchanged, so Convert.ToInt32(ParMin) works for "off" entries.
        /// </summary>
        public string ParMin
        {
            get
            {
                if (AktPrjItems[activeRowIndex].Min.ToLower().Trim() == "off")
                    return "0";
                else
                    return AktPrjItems[activeRowIndex].Min;                
            }
        }
        /// <summary>
        /// Maps "off" to "0" and "on" to "1" so enum ranges can be computed numerically. For
        /// example, a Max of " ON " gives "1".
        /// </summary>
        public string ParMax
        {
            get
            {
                if (AktPrjItems[activeRowIndex].Max.ToLower().Trim() == "off")
                    return "0";
                else if( AktPrjItems[activeRowIndex].Max.ToLower().Trim() == "on")
                    return "1";
                else
                    return AktPrjItems[activeRowIndex].Max;
            }
        }
        public string ParValue
        {
            get {
                return AktPrjItems[activeRowIndex].Value;
            }
            set
            {
                // Writes straight into the active project item, so the change is visible through
                // AktPrjItems at once.
                AktPrjItems[activeRowIndex].Value = value;                
            }
        }

        /// <summary>
        /// GetDescription clears and sets this flag on the active item around its ParComboTexts
        /// call, so the value can change during that call.
        /// </summary>
        public bool ParIsNewParameter
        {
            get
            {
                return AktPrjItems [activeRowIndex].IsNewParameter;
            }
            set
            {
                AktPrjItems[activeRowIndex].IsNewParameter = value;
            }
        }
        public bool ParNotEdited
        {
            get
            {
                return AktPrjItems [activeRowIndex].NotEdited;
            }
            set
            {
                AktPrjItems[activeRowIndex].NotEdited = value;
            }
        }

        public string ParName
        {
            get
            {
                return AktPrjItems[activeRowIndex].Name;                
            }
        }
        public string ParRelation
        {
            get
            {
                return AktPrjItems[activeRowIndex].Relation;
            }
        }

        public string ParTransID
        {
            get
            {
                // Returns the item Name, which ParComboTexts and GetDescription use as the base of
                // translation keys such as Name + ",ParList".
                string name = AktPrjItems[activeRowIndex].Name;
                return name;
            }
        }

        public string ParComId
        {
            get
            {
                return AktPrjItems[activeRowIndex].ComID;
            }
        }
        public string ParFormat
        {
            get
            {
                return AktPrjItems[activeRowIndex].Format;
            }
        }
        public string ParDescription
        {
            get
            {
                return GetDescription(AktPrjItems[activeRowIndex].Name);
            }
        }
        /// <summary>
        /// Returns the '@'-separated translation text stored under the active parameter's
        /// ",ParList" key. A new enum parameter whose Max exceeds the piece count of its list gets
        /// "?". When the relation, with spaces removed, is "E20" and the entry with ComID 115 holds
        /// "1", the C1.09 and C2.09 list keys are swapped.
        /// </summary>
        public string ParComboTexts
        {
            get
            {
                // New parameters may have no translation in an older
                // translation file. In this case it is better, that no combobox values
                // is deliverd
                if (ParIsNewParameter && IsEnum)
                {
                    // The piece count includes the empty ends around the first and last '@'.
                    // "@a@b@" gives 4 pieces, so Max 3 passes and Max 5 returns "?". A non-numeric
                    // Max throws here.
                    if (Convert.ToInt32(ParMax) >
                        GetDescription(ParTransID + ",ParList").Split('@').Length)
                        return "?";
                }

                string par = ",ParList";
                string transId = ParTransID + par;
                if (ParRelation.Replace(" ", "") == "E20")
                {
                    // ComID 115 is looked up with DeactivateVisibleFlag set, so a hidden entry
                    // also counts. The earlier flag is restored right after the lookup.
                    var oldDeactiv = DeactivateVisibleFlag;
                    this.DeactivateVisibleFlag = true;
                    var entryCommutationDevice = GetValidEntryByNumber(115);
                    this.DeactivateVisibleFlag = oldDeactiv;
                    // When no entry exists, GetValidEntryByNumber has already shown its error box
                    // and returned null. The list key then stays as built from ParTransID.
                    if (entryCommutationDevice != null)
                    {
                        if (entryCommutationDevice.Value == "1")
                        {
                            if (ParTransID == "C1.09")
                            {
                                transId = "C2.09" + par;
                            }
                            if (ParTransID == "C2.09")
                            {
                                transId = "C1.09" + par;
                            }
                        }
                    }
                }

                return GetDescription(transId);
            }
        }

        public string[] ParComboTextItems
        {
            get
            {
                // Drops the first and last pieces of the '@'-split text, which are the empty ends
                // around the enclosing '@' characters. "@0#A@1#B@" gives {"0#A","1#B"}.
                string[] Items = ParComboTexts.Split('@');

                // Text with no '@' gets a generated list "i#i = i" for every value from 0 to Max
                // minus Min. Max "3" with Min "1" gives "@0#0 = 0@1#1 = 1@2#2 = 2@", which is
                // three items.
                if (Items.Length == 1)
                {
                    // Generate minimumy necessary fake list
                    string fakeList = "@";
                    int range = Convert.ToInt32(ParMax) - Convert.ToInt32(ParMin);
                    // Ranges over 50 show a message and throw ArgumentOutOfRangeException, so no
                    // generated list is returned.
                    CheckRange(ref range);

                    for (int i = 0; i <= range; i++)
                    {
                        fakeList += i.ToString() + "#" + i.ToString() + " = " + i.ToString() + "@";
                    }

                    Items = fakeList.Split('@');
                }

                // Text with exactly one '@', such as "a@b", splits into two pieces and yields an
                // empty array.
                string[] comboItems = new string[Items.Length - 2];
                for (int i = 1; i < Items.Length - 1; i++)
                {
                    comboItems[i - 1] = Items[i];
                }
                return comboItems;
            }
        }

        /// <summary>
        /// Allows generated lists of up to 51 entries (range 0 to 50). A range of 51 or more shows
        /// the message box and then throws.
        /// </summary>
        private void CheckRange(ref int range)
        {
            if (range > 50)
            {
                MessageBox.Show("Enum range exceeds 50.\nWrong format.\nFunction:  ParComboTextItems()", "Fatal error");
                // to avoid fatal endless loop
                range = 0;
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Plain stored value starting at -1, not computed from the active row; the ParamType()
        /// method does that.
        /// </summary>
        public int ParType
        {
            get
            {
                return parType;
            }
            set
            {
                parType = value;
            }
        }
               
                
        /// <summary>
        /// Reads oPModeID of the selected entry, or of entry 0 when selectedKonfig is -1 or past
        /// the end of Entrys. The value is only tested with Convert.ToInt32. Non-integer text shows
        /// an error box, and the same text is still returned.
        /// </summary>
        public string OPModeId
        {
            get
            {
                string opModeID = "95";
                if (AktKonfig.selectedKonfig == -1 || this.AktKonfig.selectedKonfig > this.AktKonfig.Entrys.Count - 1)
                {
                    opModeID = this.AktKonfig.Entrys[0].oPModeID;

                }
                else
                {
                    opModeID = this.AktKonfig.Entrys[this.AktKonfig.selectedKonfig].oPModeID;
                }

                try
                {
                    int test = Convert.ToInt32(opModeID);
                }
                catch (Exception)
                {
                    string message = String.Format("OPMode invalid: \"{0}\"", opModeID);
                    MessageBox.Show(zenmezoAppl, message, translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return opModeID;
            }
        }

        /// <summary>
        /// Resolves a translation by trying keys from most to least specific. It stops at the first
        /// result that does not start with '?'. Example: device type "DAC/X" with an empty
        /// translation type, Name "E1.03" and version "2" tries "DAC_XE1.03,V2", then "DAC_XE1.03",
        /// then "TRANSPARE1.03".
        /// </summary>
        public string GetDescription(string Name, bool noCidValue = false)
        {
            // Unless noCidValue is set, a Cid condition on the active row can redirect the key to
            // the Cid's token through GetTransId. Hint keys are excluded. The active row decides
            // this, not the Name passed in.
            if (!noCidValue && AktPrjItems[this.activeRowIndex].Cid.value && !Name.Contains("Hint"))
            {
                Name = GetTransId(Name, AktPrjItems[this.activeRowIndex].Cid);
            }

            string type = AktKonfig.Entrys[AktKonfig.selectedKonfig].device.Type.ToUpper();
            // '/' in the device type is replaced by '_' before it becomes a key prefix. The
            // translation type is only upper-cased.
            type = type.Replace("/", "_");
            string typeTranslate = AktKonfig.Entrys[AktKonfig.selectedKonfig].device.TranslationType.ToUpper();

            string extendedName = type + Name;
            string extendedNameVersion = extendedName + ",V" + AktKonfig.Entrys[AktKonfig.selectedKonfig].Version;
            string translationType = typeTranslate + Name + ",V" + AktKonfig.Entrys[AktKonfig.selectedKonfig].Version;

            // The result starts as "?", so the type-plus-translation-type key runs only when both
            // types are equal and non-empty. Each later key is tried only while the result still
            // begins with '?'.
            string description = "?";
            if (typeTranslate != "" && type == typeTranslate)
            {
                description = translationZENMEZO.TranslatePar(translationType);
            }
            if (description[0] == '?')
            {
                description = translationZENMEZO.TranslatePar(extendedNameVersion);
            }
            if (description[0] == '?' && typeTranslate != "")
            { 
                description = translationZENMEZO.TranslatePar(typeTranslate + Name);
            }
            if (description[0] == '?')
            {
                description = translationZENMEZO.TranslatePar(extendedName);
            }
            //Copy of default translation TRANSPAR.TXT
            if (description[0] == '?')
            {
                // Last fallback: the part of TRANSPARFILE before its first '.' is used as the key
                // prefix.
                description = translationZENMEZO.TranslatePar(TRANSPARFILE.Split('.')[0] + Name);
            }
            try
            {
                // For a new enum parameter, returns "?" + Name when Max exceeds the ParList piece
                // count; E1.03 returns "nix" instead. Any exception, such as from a non-numeric
                // Max, is swallowed and the description found above is returned.
                if (ParIsNewParameter && IsEnum)
                {
                    {
                        // ParList of a new parameter may be empty, so the conversion to Int32 could fail
                        // avoided by ParIsNewParameter = false; and back true
                        ParIsNewParameter = false;
                        int nrOfValuesInComboBox = ParComboTexts.Split('@').Length;
                        ParIsNewParameter = true;
                        if (Convert.ToInt32(ParMax) > nrOfValuesInComboBox)
                        {
                            if (Name == "E1.03")
                                return "nix";
                            return "?" + Name;
                        }
                    }
                }
            }
            catch (Exception) {}
                
            return description;
        }

        /// <summary>
        /// Reads the value of the entry whose ComID is cid.comId, hidden entries included, and
        /// compares it with cid.compareValue using cid.op. On a match the key becomes
        /// cid.transToken, keeping a ",ParList" suffix when the name had one. Example: op
        /// greaterEqual, compareValue 2, value "3" and name "X,ParList" give transToken +
        /// ",ParList".
        /// </summary>
        private string GetTransId(string name, Ctrls cid)
        {
            // this whole function operates on the non-visible items. Because ParList is constructed from this list
            var oldDeactiv = this.DeactivateVisibleFlag;
            this.DeactivateVisibleFlag = true;
            string value = GetValidEntryByNumber(cid.comId).Value;
            this.DeactivateVisibleFlag = oldDeactiv;
            if (value == "off") value = "0";
            // Only "off" is mapped before conversion. Other non-numeric text, or a number outside
            // the Int16 range, makes Convert.ToInt16 throw.
            int intVal = Convert.ToInt16(value);

            if (cid.op == Operator.equal && intVal == cid.compareValue
                || cid.op == Operator.greaterEqual && intVal >= cid.compareValue
                || cid.op == Operator.lowerEqual && intVal <= cid.compareValue)
            {
                if (name.Contains("ParList"))
                {
                    name = cid.transToken + ",ParList";
                }
                else
                {
                    name = cid.transToken;
                }
            }
            return name;
        }


        // Get the path of this executable file
        public string GetExecPath()
        {
            // Appends the directory separator so callers can add a file name directly, as in
            // GetExecPath() + "SaveDir.tmp".
            return Application.StartupPath + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Collects visible items whose name starts with D (any case) and has '.' at index 2 or 3,
        /// such as "D1.05" or "D12.01". Their ComID, unit, format, scaling ids and limits are
        /// copied into the monitor* arrays. Returns "Name  description" texts, or null with
        /// monitorItemsLength set to 0 when nothing matches.
        /// </summary>
        public string[] MonitorItems()
        {
            // Counts the same list AktPrjItems returns, so index i means the same item in both.
            int desiredItems = AktKonfig.Entrys[AktKonfig.selectedKonfig].projectItems.Count;
            string[] tempItems = new string[desiredItems];
            string[] tempComIds = new string[desiredItems];
            string[] tempUnits = new string[desiredItems];
            string[] tempFormats = new string[desiredItems];
            SkalIds[] tempSkalIds1 = new SkalIds[desiredItems];
            SkalIds[] tempSkalIds2 = new SkalIds[desiredItems];
            string[] tempMins = new string[desiredItems];
            string[] tempMaxs = new string[desiredItems];
            int j = 0;
            for (int i = 0; i < desiredItems; i++)
            {
                if (AktPrjItems[i].Name.ToUpper().StartsWith("D") &&
                    (AktPrjItems[i].Name[2] == '.' || AktPrjItems[i].Name[3] == '.') &&
                    AktPrjItems[i].IsVisible())
                {
                    // GetDescription reads Cid and new-parameter data from activeRowIndex. The
                    // index is pointed at item i for this call and then restored.
                    int temp = activeRowIndex;
                    this.activeRowIndex = i;
                    tempItems[j] = AktPrjItems[i].Name + "  " + GetDescription(AktPrjItems[i].Name);
                    this.activeRowIndex = temp;
                    tempComIds[j] = AktPrjItems[i].ComID;
                    tempUnits[j] = AktPrjItems[i].Unit;
                    tempFormats[j] = AktPrjItems[i].Format;
                    tempSkalIds1[j] = AktPrjItems[i].SkalId1;
                    tempSkalIds2[j] = AktPrjItems[i].SkalId2;
                    tempMins[j] = AktPrjItems[i].Min;
                    tempMaxs[j] = AktPrjItems[i].Max;
                    j++;
                }
            }

            // When nothing matches, the monitor* arrays keep their earlier contents; only
            // monitorItemsLength is reset.
            if (j == 0)
            {
                monitorItemsLength = 0;
                return null; // no proper entries found
            }
            // else

            monitorItems = new string[j];
            monitorComIds = new string[j];
            monitorUnits = new string[j];
            monitorFormats = new string[j];
            monitorSkalId1 = new SkalIds[j];
            monitorSkalId2 = new SkalIds[j];
            monitorMin = new string[j];
            monitorMax = new string[j];

            // The temp arrays were filled from index 0 without gaps. The null check therefore
            // copies exactly their first j entries.
            for (int i = 0, j1 = 0; i < tempItems.Length; i++)
            {
                if (tempItems[i] != null)
                {
                    monitorItems[j1] = tempItems[i];
                    monitorComIds[j1] = tempComIds[i];
                    monitorUnits[j1] = tempUnits[i];
                    monitorFormats[j1] = tempFormats[i];
                    monitorSkalId1[j1] = tempSkalIds1[i];
                    monitorSkalId2[j1] = tempSkalIds2[i];
                    monitorMin[j1] = tempMins[i];
                    monitorMax[j1] = tempMaxs[i];
                    j1++;
                }
            }
            monitorItemsLength = monitorItems.Length;
            return monitorItems;
        }

        /// <summary>
        /// Set by SetSelectedColumn from the selected entry's device type; IsDac5 compares against
        /// it.
        /// </summary>
        public string Type 
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public string SerialNo
        {
            get
            {
                return serialNo;
            }
            set
            {
                serialNo = value;
            }
        }
             
        private string serialNo;
        private string version;
        private string type;

        public bool IsValidCidChecking { get; set; } = false; // optimization for cid checking 
        public bool UploadMandatory { get; set; } = false; 
        public bool MiNewWhileReading { get; set; } = false;

        /// <summary>
        /// Starts at -1; this class only stores the value for callers.
        /// </summary>
        public int SelectedImportKonfigEntry = -1;

        public string AliasType = "";

       
        public double ZoomFactor { get; set; }
        public double NewFontSize { get; set; }

        public DateTime startDate;
        public DateTime stoppDate;

        public int OldTrackBarValue { get; set; }
        public bool Delayed { get; set; }
        public bool OsziVisible { get; internal set; }
        public bool SwitchBaudrate { get; set; }
        /// <summary>
        /// True for device type "DAC-4A" or alias type "DAC-5"; both values come from
        /// SetSelectedColumn.
        /// </summary>
        public bool IsDac5 => Type == "DAC-4A" || this.AliasType == "DAC-5";

        public string Baudrate { get; set; }
        public string Minsample { get; set; }
        public bool ActivateEnable { get; set; }
        public bool RefreshAction { get; set; }
        public bool NewOszi { get; set; }
        public int calibrateSteps;

        /// <summary>
        /// Copies the serial number, type, alias, version and mirror flag of the selected
        /// configuration entry into the session fields, then records the selection in
        /// ProjectSettings. UploadMandatory becomes true on every call.
        /// </summary>
        public void SetSelectedColumn()
        {
            UploadMandatory = true;
            SerialNo = AktKonfig.Entrys[AktKonfig.selectedKonfig].Serial.ToString();
            Type = AktKonfig.Entrys[AktKonfig.selectedKonfig].device.Type;
            AliasType = AktKonfig.Entrys[AktKonfig.selectedKonfig].device.AliasType;
            version = AktKonfig.Entrys[AktKonfig.selectedKonfig].Version;
            MirrorFunction = AktKonfig.Entrys[AktKonfig.selectedKonfig].MirrorFunction;

            ProjectSettings.projectSelection = AktKonfig.selectedKonfig;

            // Runs after the fields above are updated, so the status bar is refreshed after the
            // new entry's values are stored.
            zenmezoAppl.SetStatusBar();

            // The entry's operating-mode index comes from OPModeId, which may show an error box
            // for non-numeric text. The mirror menu items are then enabled only when the entry has
            // MirrorFunction.
            AktKonfig.Entrys[AktKonfig.selectedKonfig].SetOpModeIndex(OPModeId);
            zenmezoAppl.MI_DownloadMirror.Enabled = MirrorFunction;
            zenmezoAppl.MI_UploadMirror.Enabled = MirrorFunction;
        }

        /// <summary>
        /// Drops one leading and one trailing CRLF, removes the remaining CR characters and splits
        /// on LF. "\r\nA\r\nB\r\n" gives {"A","B"}, while an inner blank line stays as an empty
        /// string.
        /// </summary>
        public string[] SplitLines(string _stream)
        {
            if (_stream.StartsWith("\r\n"))
                _stream = _stream.Substring(2);
            if (_stream.EndsWith("\r\n"))
                _stream = _stream.Substring(0,_stream.Length-2);
            
            _stream = _stream.Replace("\r", "");
            return _stream.Split('\n');
        }

        public string FormatReceiveValue(string value, string format)
        {
            // Every 'w' becomes '0' before dispatch. EPC devices use the EPC3 table; every other
            // DeviceType, including the default Invalid, uses the DAC/DMA table.
            value = value.Replace("w", "0");
            string formattedValue;
            if (DeviceType == DeviceTypeEnum.EPC)
            {
                formattedValue = FormatReceiveValueEPC3(value, format);
            }
            else
            {
                formattedValue = FormatReceiveValueDAC_DMA(value, format);
            }
            return formattedValue;
        }

        public string FormatReceiveValueEPC3(string value, string format)
        {
            double convertedValue;
            int formatAsNumber = Convert.ToInt32(format);
            switch (formatAsNumber)
            {
                case 0:
                case 10:
                case 40:
                    convertedValue = Convert.ToDouble(value);
                    value = String.Format("{0:F0}", convertedValue);
                    break;
                case 1:
                case 41:
                    convertedValue = Convert.ToDouble(value) / 10.0;
                    value = String.Format("{0:F1}", convertedValue);
                    break;
                case 2:
                case 12:
                case 20:
                case 42:
                    convertedValue = Convert.ToDouble(value) / 100.0;
                    value = String.Format("{0:F2}", convertedValue);
                    break;
                case 3:
                case 13:
                case 18:
                case 43:
                case 58:
                    convertedValue = Convert.ToDouble(value) / 1000.0;
                    value = String.Format("{0:F3}", convertedValue);
                    break;
                case 4:
                case 14:
                case 19:
                case 44:
                case 59:
                    convertedValue = Convert.ToDouble(value) / 10000.0;
                    value = String.Format("{0:F4}", convertedValue);
                    break;
                case 5:
                case 6:
                case 7:
                case 15:
                case 16:
                case 17:
                    // Convert.ToInt16 accepts only integer text within -32768 to 32767, so these
                    // formats throw on anything else. Format 60 below allows the Int32 range.
                    value = Convert.ToInt16(value).ToString();
                    break;
                case 60:
                    value = Convert.ToInt32(value).ToString();
                    break;
                case 30: // Dummy Num "Zahl"
                    break;
                // Unknown codes show an error box and return the text unchanged, apart from the
                // separator replacement.
                default:
                    MessageBox.Show(zenmezoAppl, "FormatReceiveValueEPC3,  Format wird nicht unterstützt: " + formatAsNumber.ToString(), translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
            // String.Format uses the current culture, so a ',' decimal separator is turned back
            // into '.' in the returned text.
            value = value.Replace(',', '.');
            return value;
        }

        /// <summary>
        /// Uses the same scaling scheme as the EPC3 table with a different code set. Codes 0, 7, 8,
        /// 9 and 40 print unscaled, and 0 and 9 treat empty text as "0". Code 10 accepts decimal or
        /// hexadecimal, and codes 11 to 13 map a hexadecimal count onto 0 to 10.
        /// </summary>
        public string FormatReceiveValueDAC_DMA(string value, string format)
        {
            double convertedValue;
            int formatAsNumber = Convert.ToInt32(format);
            switch (formatAsNumber)
            {
                case 40:
                    convertedValue = Convert.ToDouble(value);
                    value = String.Format("{0:F0}", convertedValue);
                    break;
                case 1:
                case 41:
                    convertedValue = Convert.ToDouble(value) / 10.0;
                    value = String.Format("{0:F1}", convertedValue);
                    break;
                case 2:
                case 42:
                    convertedValue = Convert.ToDouble(value) / 100.0;
                    value = String.Format("{0:F2}", convertedValue);
                    break;
                case 3:
                case 18:
                case 43:
                case 58:
                    // Text starting with 'w' is returned as received for these codes.
                    if (!value.StartsWith("w"))
                    {
                        convertedValue = Convert.ToDouble(value) / 1000.0;
                        value = String.Format("{0:F3}", convertedValue);
                    }
                    break;
                case 4:
                case 44:
                case 59:
                    convertedValue = Convert.ToDouble(value) / 10000.0;
                    value = String.Format("{0:F4}", convertedValue);
                    break;
                case 5:
                case 6:
                case 60:
                    value = Convert.ToInt16(value).ToString();
                    break;
                case 7:
                case 8:
                    convertedValue = Convert.ToDouble(value);
                    value = String.Format("{0:F0}", convertedValue);
                    break;
                case 0:
                case 9:
                    if (value == "")
                    {
                        value = "0";
                    }
                    convertedValue = Convert.ToDouble(value);
                    value = String.Format("{0:F0}", convertedValue);
                    break;
                case 10:
                    // possible values : decimal or hex
                    try
                    {
                        // Decimal text is tried first, so "10" stays 10 and is never read as
                        // hexadecimal. Otherwise the text is parsed in base 16, where the "0x"
                        // prefix is accepted: "1A" gives 26.
                        convertedValue = Convert.ToInt32(value);
                    }
                    catch (Exception) // we try to convert hex to integer
                    {
                        int value1 = Convert.ToInt16("0x" + value, 16);
                        convertedValue = value1;
                    }
                    value = String.Format("{0:F0}", convertedValue);
                    break;
                case 11:
                case 12:
                case 13:
                    // A hexadecimal count is scaled so that 16383 maps to 10.0: "3FFF" gives 10.0
                    // and "2000" (8192) about 5.0. Base-16 Int16 parsing reads "8000" to "FFFF" as
                    // negative, so "FFFF" is -1. Text containing '.' gives 0.0.
                    string[] splitResult = value.Split('.');
                    if (splitResult.Length == 1)
                    {
                        int num = Convert.ToInt16("0x" + value, 16);
                        convertedValue = ((double)num) / 16383.0 * 10.0;
                    }
                    else
                    {
                        convertedValue = 0.0;
                    }

                    // Codes 11, 12 and 13 differ only in the number of decimals printed: one, two
                    // or three.
                    if (formatAsNumber == 11)
                    {
                        value = String.Format("{0:F1}", convertedValue);
                    }
                    if (formatAsNumber == 12)
                    {
                        value = String.Format("{0:F2}", convertedValue);
                    }
                    if (formatAsNumber == 13)
                    {
                        value = String.Format("{0:F3}", convertedValue);
                    }
                    break;
                case 17:
                    value = Convert.ToInt16(value).ToString();
                    break;
                default:
                    MessageBox.Show(zenmezoAppl, "FormatReceiveValueDAC_DMA,  Format wird nicht unterstützt: " + formatAsNumber.ToString(), translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
            value = value.Replace(',', '.');
            return value;    
        }

        /// <summary>
        /// Normalizes user input. Empty text becomes "0", and both ',' and '.' are replaced by the
        /// culture separator so either form parses; unparsable text counts as 0. outValue receives
        /// the parsed number before rounding. Example: "1,5" with format 2 sets outValue to 1.5 and
        /// returns "1.50".
        /// </summary>
        public string FormatEditValue(string value, string format, ref double outValue)
        {
            double convertedValue = 0;
            if (value == "")
            {
                value = "0";
            }
            value = value.Replace(',', '.');
            value = value.Replace('.', decimalSeperator[0]);
            try
            {
                convertedValue = Convert.ToDouble(value);
            }
            catch (FormatException)
            {
                convertedValue = 0f;
            }
            outValue = convertedValue;
            // Codes 100 and 101 return an empty string. Codes not listed keep the normalized input
            // text, which still gets ',' replaced by '.' below.
            switch (Convert.ToInt32(format))
            {
                case 0:
                case 9:
                case 40:
                case 60:
                    value = String.Format("{0:F0}", convertedValue);
                    break;
                case 1:
                case 41:
                    value = String.Format("{0:F1}", convertedValue);
                    break;
                case 2:
                case 42:
                    value = String.Format("{0:F2}", convertedValue);
                    break;
                case 3:
                case 18:
                case 43:
                case 58:
                case 1000:
                    value = String.Format("{0:F3}", convertedValue);
                    break;
                case 4:
                case 44:
                case 59:
                    value = String.Format("{0:F4}", convertedValue);
                    break;
                case 100:
                case 101:
                    value = "";
                    break;
            }

            value = value.Replace(',', '.');
            return value;
        }
        
        /// <summary>
        /// Linear search by ComID text over all items, hidden ones included. Returns the first
        /// match's Name, or "" when there is none.
        /// </summary>
        public string GetParNameByNumber(int number)
        {
            for (int i = 0; i < AktPrjItems.Count; i++)
            {
                if (AktPrjItems[i].ComID == number.ToString())
                {
                    return AktPrjItems[i].Name;
                }
            }
            return "";
        }
        /// <summary>
        /// Searches items in column 2 or higher that pass IsVisible and carry the ComID, and each
        /// match replaces the previous one. The search stops early only at an entry whose Cid
        /// condition holds, so if none holds the last match is returned.
        /// </summary>
        public CProjectEntry GetValidEntryByNumber(int number, bool showMessage = true)
        {
            CProjectEntry cEntry = null;
            for (int i = 0; i < AktPrjItems.Count; i++)
            {
                if (AktPrjItems[i].Column > 1 && AktPrjItems[i].IsVisible())
                    if (AktPrjItems[i].ComID == number.ToString())
                    {
                        cEntry = AktPrjItems[i];
                        // The comId check prevents an entry whose condition refers to its own
                        // ComID from calling this method on itself again.
                        if (cEntry.Cid.value && cEntry.Cid.comId != number) // otherwise, recursion might happen
                        {
                            // The recursive call shows its own error box if the controlling ComID
                            // is missing.
                            var cEntry1 = GetValidEntryByNumber(cEntry.Cid.comId);
                            // A value of "off" counts as 0. Convert.ToInt16 throws on other text, and
                            // cEntry1 is null when the controlling ComID is not found.
                            string cidValue = cEntry1.Value;
                            if (cidValue == "off") cidValue = "0";
                            int intVal = Convert.ToInt16(cidValue);
                            bool check = cEntry.Cid.op == Operator.equal && intVal == cEntry.Cid.compareValue
                                         || cEntry.Cid.op == Operator.greaterEqual && intVal >= cEntry.Cid.compareValue
                                         || cEntry.Cid.op == Operator.lowerEqual && intVal <= cEntry.Cid.compareValue;
                            if (check) break;
                        }
                    }
            }
            //check if cEntry exists but is invisible
            if (cEntry == null)
            {
                var oldDeactiv = this.DeactivateVisibleFlag;
                this.DeactivateVisibleFlag = true;
                for (int i = 0; i < AktPrjItems.Count; i++)
                {
                    if (AktPrjItems[i].Column > 1 && AktPrjItems[i].IsVisible())
                        if (AktPrjItems[i].ComID == number.ToString())
                        {
                            cEntry = AktPrjItems[i];
                        }
                }
                this.DeactivateVisibleFlag = oldDeactiv;
            }
            // Both operands are plain bools, so the non-short-circuit & gives the same result as
            // &&. The box appears only when showMessage is true.
            if (cEntry == null & showMessage == true)
            {
                MessageBox.Show(zenmezoAppl, String.Format("ComID: {0} not valid.", number), translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return cEntry;
        }

        /// <summary>
        /// Get the visible entry with the given parameter number that has no relation
        /// or whose relation to parameter 115 matches the given value
        /// </summary>
        /// <param name="comId">desired parameter number</param>
        /// <param name="e00Value">compare value of the relation</param>
        /// <returns>Matching entry or Null</returns>
        public CProjectEntry GetCx09(int comId, int e00Value)
        {
            // IsValidCidChecking stays true only for the length of this search and is reset on
            // each return path.
            IsValidCidChecking = true;
            for (int i = 0; i < AktPrjItems.Count; i++)
            {
                if (AktPrjItems[i].Column > 1 && AktPrjItems[i].IsVisible())
                    if (AktPrjItems[i].ComID == comId.ToString())
                    {
                        if (AktPrjItems[i].Relation == "")
                        {
                            IsValidCidChecking = false;
                            return AktPrjItems[i];
                        }
                        if (AktPrjItems[i].Cid.comId == 115 && AktPrjItems[i].Cid.compareValue == e00Value)// O1 or O2
                        {
                            IsValidCidChecking = false;
                            return AktPrjItems[i];
                        }
                    }
            }
            IsValidCidChecking = false;
            return null;
        }

        /// <summary>
        /// The Calibrate flag wins over the format, so format "6" with Calibrate set is Calibrate.
        /// Otherwise formats "5" to "8" are Enum, "100" is Group, "101" is GroupTable, and anything
        /// else is Text.
        /// </summary>
        public ParameterType ParamType()
        {
            if (AktPrjItems[activeRowIndex].Calibrate.value)
            {
                return ParameterType.Calibrate;
            }
            if (AktPrjItems[activeRowIndex].Format == "5" || AktPrjItems[activeRowIndex].Format == "6"
               || AktPrjItems[activeRowIndex].Format == "7" || AktPrjItems[activeRowIndex].Format == "8")
            {
                return ParameterType.Enum;
            }
            if (AktPrjItems[activeRowIndex].Format == "100")
            {
                return ParameterType.Group;
            }
            if (AktPrjItems[activeRowIndex].Format == "101")
            {
                return ParameterType.GroupTable;
            }
            return ParameterType.Text;
        }

        public bool CheckEnable()
        {
            string Answer = "";
            string reason = "";
            string reasonNr = "";
            bool open = false;
            int status;
            bool open1 = false;
            // When offline, communication is opened here, and open1 records that it must be closed
            // before returning.
            if (!this.OnlineModus)
            {
                open = this.Comm.InitComm();
                open1 = open;
            }

            // Checked again after InitComm, so the status read happens only if OnlineModus is true
            // at this point. Otherwise the InitComm result is returned.
            if (this.OnlineModus)
            {
                open = this.Comm.ReadStatus("9998", ref Answer, ref reason, ref reasonNr);
                if (open == true)
                {
                    // The status answer is parsed as hexadecimal: "41" gives 0x41 = 65, whose 0x40
                    // bit is set. With ActivateEnable true, that shows the ResetEnable message and
                    // returns false.
                    status = Convert.ToInt16("0x" + Answer, 16);
                    if ((status & 0x40) > 0 && this.ActivateEnable)
                    {
                        MessageBox.Show(zenmezoAppl, this.translationZENMEZO.TranslateText("ResetEnable"), this.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        open = false;
                    }
                }
            }

            // Only a connection opened by this call is closed; a connection that was already
            // online stays open.
            if (open1)
                this.Comm.ExitComm();

            return open;
        }

        /// <summary>
        /// Removes CR and TAB characters and cuts each line from its first "//", even one inside
        /// quoted text, then drops lines that end up empty. withCRLF true joins the remaining lines
        /// with no separator; false ends each line with CRLF. "a // x\n\n b" with false gives "a
        /// \r\n b\r\n".
        /// </summary>
        public void RemoveComments(ref string All, bool withCRLF)
        {
            All = All.Replace("\r", "");  // remove CR
            var splitted = All.Split('\n');
            StringBuilder sb = new StringBuilder("");

            for (int j = 0; j < splitted.Length; j++)
            {
                string line = splitted[j].Replace("\n", "");    // remove LF
                line = line.Replace("\t", "");     // remove TABs
                int pos = line.IndexOf("//");
                if (pos != -1)                    // find comment
                {
                    string result = line.Remove(pos, line.Length - pos);    // delete comment
                    if (result != "")
                    {
                        if (!withCRLF)
                        {
                            sb.Append(result + "\r\n");    // add the string  without comment
                        }
                        else
                        {
                            sb.Append(result);    // add the string  without comment
                        }
                    }
                }
                else
                {
                    if (line != "")
                    {
                        if (!withCRLF)
                        {
                            sb.Append(line + "\r\n");
                        }
                        else
                        {
                            sb.Append(line);
                        }
                    }
                }
            }
            All = sb.ToString();
        }


        /// <summary>
        /// Unedited and unchanged rows get normal window colors and a regular font. Rows with
        /// notEdited false get gray text on light gray in bold italic. Rows that are unedited but
        /// changed only turn the text red, keeping the background and font.
        /// </summary>
        public void ViewRowAttribute(ListViewItem row, bool notEdited, bool changed)
        {
            Font font = row.Font;
            if (notEdited && !changed)
            {
                row.BackColor = SystemColors.Window;
                row.ForeColor = SystemColors.WindowText;
                font = new Font(font.FontFamily, font.Size, FontStyle.Regular);
            }
            else if (!notEdited)
            {
                row.BackColor = Color.LightGray;
                row.ForeColor = Color.Gray;
                font = new Font(font.FontFamily, font.Size, FontStyle.Bold | FontStyle.Italic);
            }
            else if (changed)     // red color indicates changed parameter
            {
                row.ForeColor = Color.Red;
            }

            // The font is reassigned in every case; for the red case it is the row's unchanged
            // font.
            row.Font = font;
        }

        public void SetImportFileName()
        {
            string exeDirectory = Environment.CurrentDirectory;
            // Uses the process's current directory, which can differ from the startup folder
            // returned by GetExecPath.
            FileName = Path.Combine(exeDirectory, "Import.dat");
        }

        public void FillChannelMinMax()
        {
            // Copies each channel's y-axis limits into the plotter channel at the same index,
            // stopping at the shorter of channelItems and the plotter's channel list.
            // dlgPlotterForm and axisItems must already exist.
            for (int i = 0; i < channelItems.Length && i < dlgPlotterForm.plotter.Channels.Count; i++)
            {
                dlgPlotterForm.plotter.Channels[i].MaximumValue = (float)axisItems[channelItems[i].yAxis].max;
                dlgPlotterForm.plotter.Channels[i].MinimumValue = (float)axisItems[channelItems[i].yAxis].min;
            }
        }

        /// <summary>
        /// Only chooses the number of decimals and applies no scaling. 11 gives one decimal, 12 and
        /// 20 two, 13 and 18 three, 14 and 19 four, and any other code none, so 2.6 with format 0
        /// gives "3".
        /// </summary>
        public string GetFormattedText(string format, double text)
        {
            string formattedString;
            switch (Convert.ToInt32(format))
            {
                case 11:
                    formattedString = String.Format("{0:F1}", text);
                    break;
                case 12:
                case 20:
                    formattedString = String.Format("{0:F2}", text);
                    break;
                case 13:
                case 18:
                    formattedString = String.Format("{0:F3}", text);
                    break;
                case 14:
                case 19:
                    formattedString = String.Format("{0:F4}", text);
                    break;
                default:
                    formattedString = String.Format("{0:F0}", text);
                    break;
            }
            return formattedString;
        }

        /// <summary>
        /// Reads a monitor entry's limit, so MonitorItems must have filled monitorMin first. Text
        /// with a "0x" or "0X" prefix is parsed as 16-bit hexadecimal ("0x7F" gives 127). Other
        /// text is parsed as decimal, with ',' or '.' accepted.
        /// </summary>
        public double MonitorMin(int index)
        {
            string min = monitorMin[index];
            min = min.Replace(',', '.');
            min = min.Replace('.', decimalSeperator[0]);
            if (min.StartsWith("0x") || min.StartsWith("0X"))
            {
                return Convert.ToInt16(min, 16);
            }
            return Convert.ToDouble(min);
        }
        
        public double MonitorMax(int index)
        {
            // Same parsing as MonitorMin, applied to monitorMax.
            string max = monitorMax[index];
            max = max.Replace(',', '.');
            max = max.Replace('.', decimalSeperator[0]);
            if (max.StartsWith("0x") || max.StartsWith("0X"))
            {
                return Convert.ToInt16(max, 16);
            }
            return Convert.ToDouble(max);
        }

        /// <summary>
        /// Converts ',' or '.' to the culture separator. This is the opposite direction to the
        /// Format* methods, which return text with '.'.
        /// </summary>
        public string setDecimalSeperator(string value)
        {
            value = value.Replace(',', '.');
            value = value.Replace('.', decimalSeperator[0]);
            return value;
        }

        /// <summary>
        /// BIN expects a byte (0 to 255) and returns eight binary digits. HEX prints uppercase with
        /// a 0x prefix, so "255" gives "0xFF". Any other unit returns the raw text.
        /// </summary>
        public string GetDisplayValue(string rawValue, string unit)
        {
            if (unit == "BIN")
            {
                return dec2bin(Convert.ToByte(rawValue));
            }
            else if (unit == "HEX")
            {
                return String.Format("0x{0:X}", Convert.ToInt32(rawValue));
            }
            else
            {
                return rawValue;
            }
        }

        /// <summary>
        /// Always produces exactly eight characters, most significant bit first: 5 gives "00000101"
        /// and 255 gives "11111111".
        /// </summary>
        public string dec2bin(byte Bytewert)
        {
            //Zweierpotenzen (von rechts nach links) in ein Array schreiben 
            byte[] dualZiffer = new byte[] { 128, 64, 32, 16, 8, 4, 2, 1 };
            byte[] zweierArray = new byte[8];
            string dual = string.Empty;

            //Schleife soviele Male durchlaufen lassen wie es Stellen im Dualwert gibt
            for (int Stelle = 0; Stelle < 8; Stelle++)
            {
                //Wenn die Potenz der aktuellen Stelle kleiner ist als der zu wandelnde Wert, wird die betreffende Stelle
                //im Array mit 1 gekennzeichnet, der Potenzwert also abgezogen.
                if (Bytewert >= dualZiffer[Stelle])
                {
                    zweierArray[Stelle] = 1;
                    Bytewert -= dualZiffer[Stelle];
                }
                dual += Convert.ToString(zweierArray[Stelle]);
            }
            return dual;
        }

        /// <summary>
        /// Returns the first line of SaveDir.tmp in the startup folder, or the Data subfolder path
        /// when the file cannot be opened. An empty file makes ReadLine return null.
        /// </summary>
        public string ReadInitialDirectory()
        {
            StreamReader fin = null;
            string initialDirectory = "";
            try
            {
                fin = new StreamReader(GetExecPath() + "SaveDir.tmp");
            }
            catch (Exception)
            {
                initialDirectory = GetExecPath() + "Data";
            }
            if (fin != null)
            {
                initialDirectory = fin.ReadLine();
                fin.Close();
            }
            return initialDirectory;
        }

        /// <summary>
        /// Overwrites SaveDir.tmp with a single line. If the file cannot be opened, the exception
        /// is swallowed and nothing is written.
        /// </summary>
        public void WriteInitialDirectory(string path)
        {
            StreamWriter fout = null;
            try
            {
                fout = new StreamWriter(GetExecPath() + "SaveDir.tmp");
            }
            catch (Exception)
            {}
            if (fout != null)
            {
                fout.WriteLine(path);
                fout.Close();
            }
        }
    
        public string DEFAULTFILE = "DEFAULT.DAT";
        /// <summary>
        /// GetDescription uses the part before the first '.' ("TRANSPAR") as its last fallback key
        /// prefix.
        /// </summary>
        public string TRANSPARFILE = "TRANSPAR.TXT";
        public string filesFound = "";

        public bool DownloadRequest = false;

        private bool onlineRequest = false;
        public bool OnlineRequest
        {
            get
            {
                // Reads and writes lock on this instance, the same monitor used by any other code
                // that locks on this CData object.
                lock (this)
                {
                    return onlineRequest;
                }
            }
            set
            {
                lock (this)
                {
                    onlineRequest = value;
                }
            }
        }
        /// <summary>
        /// CheckEnable reads this flag to decide whether to open communication itself.
        /// </summary>
        public bool OnlineModus = false;
        bool mirrorData = false;

        public int GetZoomValue(int value)
        {
            // Multiplies by ZoomFactor and truncates toward zero: with the default 100.0, 3 gives
            // 300; with 1.25, 7 gives 8.
            return (int)(value * ZoomFactor);
        }

        public string GetUpdateConfigFileName()
        {
            return GetExecPath() + "Update.config";
        }

        public bool downloadData = false;
        public bool storeNecessary = false;
        public bool opModeChanged = false;
        public bool avoidParameterUpload = false;

        /// <summary>
        /// Replaced by InitDezimalSeperator in the constructor. Substitutions use only its first
        /// character.
        /// </summary>
        public string decimalSeperator = ".";
        public bool import = false;
        public bool newDeviceLoaded = false;
        public string newDeviceVersion = "";

        public MonitorError dlgMonitorError = null;

        private int levelReached = 0;
        public int LevelReached
        {
            get
            {
                return levelReached;
            }
            set
            {
                // The new level is stored first. TB_EPCERROR is then enabled only when the level
                // reaches applConfig.epcErrorLevel, and only while MI_PASSWORD is enabled and
                // applConfig exists. Example: with epcErrorLevel 2, level 1 disables the button
                // and level 3 enables it.
                this.levelReached = value;
                if (zenmezoAppl.MI_PASSWORD.Enabled && applConfig != null)
                {
                    zenmezoAppl.TB_EPCERROR.Enabled = levelReached >= applConfig.epcErrorLevel;
                }
            }
        }

        public string EditedPassWord = "";
        /// <summary>
        /// Defaults to Invalid, which FormatReceiveValue handles with the DAC/DMA table.
        /// </summary>
        public DeviceTypeEnum DeviceType { get; set; } = DeviceTypeEnum.Invalid;

        /// <summary>
        /// Patch device if MireDor is downgrading
        /// </summary>
        public string PatchDeviceType(string defDeviceType)
        {
            // Either the configured DAC5 name or the literal "DAC5" is replaced by
            // applConfig.patchDac5, and likewise for DMA3. Both checks run in turn, so a DAC5
            // result equal to a DMA3 name is replaced again.
            if (applConfig.DAC5 == defDeviceType || defDeviceType == "DAC5")
            {
                defDeviceType = applConfig.patchDac5;
            }
            if (applConfig.DMA3 == defDeviceType || defDeviceType == "DMA3")
            {
                defDeviceType = applConfig.patchDma3;
            }
            return defDeviceType;
        }

        /// <summary>
        /// Set by the constructor when the given file ends in .OSZ; otherwise it stays empty.
        /// </summary>
        public string OsziFile = "";

        /// <summary>
        /// Starts at 8; this class only stores it and the related OsziTooManyChannels flag.
        /// </summary>
        public int OsziChannelLimit = 8;
        public bool OsziTooManyChannels = false;

        public string OsziEchoMissing = "";

        public bool chineseVersion = false;


        public string ProjectFile = "";
    }
}
