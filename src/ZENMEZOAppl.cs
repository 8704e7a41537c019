/*
 * Main window of a Windows Forms tool that edits device parameter sets, keeps them in .dat files
 * and moves them to and from a device over a serial line. The constructor builds the controls and
 * runtime menu entries, then creates the shared CData object that nearly every handler reads and
 * writes. Handlers pass work to cData.Comm for upload and download, cData.m_Param for files and
 * cData.AktKonfig for the type and version chosen in the two combo boxes. Direct port use first
 * stops the background monitor, and parameter edits are wrapped in history snapshots for undo and
 * redo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;


using DormeVex.Controls;
using DormeVex.Data;
using DormeVex.Forms;
using DormeVex.Print;

namespace DormeVex
{
    /// <summary>
    /// Hauptfenster der Anwendung.
    /// </summary>
    public class ZENMEZOAppl : Form
    {   
        /// <summary>
        /// Shared state for the whole form, created inside the constructor's try block only after
        /// InitializeComponent and the Setup calls have run. UpdateHistoryButtons,
        /// ExcelTrackBarOnScroll, TB_LEGACY_CheckedChanged, LegacyText and SetAppState check it for
        /// null because they can be reached earlier. Most other handlers assume it is set.
        /// </summary>
        private CData cData;

        private ToolStripMenuItem menuItem4;

        private ToolStripMenuItem MI_OnlineHelp;
		
        public MenuStrip MenuBar;
        private ToolStripMenuItem MI_File;
        private ToolStripMenuItem MI_New;
        private ToolStripMenuItem MI_Open;
        private ToolStripMenuItem MI_Save;
        private ToolStripSeparator Seperator1;
        private ToolStripMenuItem MI_Print;
        private ToolStripSeparator Seperator2;
        private ToolStripMenuItem MI_Quit;
        private ToolStripMenuItem MI_Online;
        public ToolStripMenuItem MI_Download;
        public ToolStripMenuItem MI_Upload;
        private ToolStripMenuItem MI_Interface;
        private ToolStripMenuItem MI_Terminal;
        private ToolStripSeparator Seperator3;
		public ToolStripMenuItem MI_PASSWORD;
        private ToolStripSeparator Seperator4;
        public ToolStripMenuItem MI_Monitor;
        private ToolStripSeparator Seperator5;
        private ToolStripMenuItem MI_Help;
        private ToolStrip toolBar;
        public TreeView treeView;
        private Panel pOnline;
        public GroupBox gBDescription;
        public TextBox tB_Description;
        private Panel pTestControl;
        private StatusStrip statusBar;
        private Panel pApplication;
        private ToolStripStatusLabel sBPPort;
        private ToolStripStatusLabel sBPVersion;
        private ToolStripStatusLabel sBPSerialNo;
        private ToolStripStatusLabel sBPFile;
        /// <summary>
        /// These four hold the status label texts that InitializeComponent gave the labels ("Ser.
        /// port:", "Version:", "Serial no.:", "File:"). The constructor copies them before the
        /// first SetStatusBar call overwrites the labels, and SetStatusBar then uses them as
        /// translation keys each time it runs.
        /// </summary>
        private string PortText = "";
        private string VersionText = "";
        private string SerialText = "";
        private string FileText = "";

        public ToolStripDropDownButton TB_LANGUAGE;
        private ToolStripSeparator TB_SEPERATOR2;
        private ToolStripSeparator TB_SEPERATOR3;
        public ToolStripControlHost TB_LEGACY;
        public CheckBox CB_LEGACY;
        public ContextMenuStrip cMLanguage;
        private ImageList iLToolBar;
        private ToolStripMenuItem MI_ENGLISH;
        private ToolStripMenuItem MI_GERMAN;
        private ToolStripMenuItem MI_FRANCE;
        private Label lbLogo;
        private ListView lVParameter;
        public ImageList iLLogo;
        private ToolStripSeparator TB_SEPERATOR1;
        private ToolStripMenuItem MI_SAVE_AS;
        public ComboBox cBVersion;
        private ContextMenuStrip cMParamList;
        public ToolStripMenuItem CMI_EditParameter;
        public ToolStripMenuItem CMI_ShowHint;
        private OpenFileDialog openFileDialog;
        private SaveFileDialog saveFileDialog;
        private ToolStripSeparator menuItem2;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem MI_VersionInfo;
        private ToolStripMenuItem MI_Info;
        private ToolStripSeparator menuItem3;
        private ToolStripMenuItem MI_IMPORT_DATA;
        public ToolStripMenuItem MI_UploadMirror;
        public ToolStripMenuItem MI_DownloadMirror;
        public ComboBox cBFilter;
        /// <summary>
        /// Replaced by the label InitializeComponent creates. The constructor writes the simulation
        /// notice into it, and SetupModernLook and UpdateLegacyVisibility position it.
        /// </summary>
        private Label lbSimulate = null;
        /// <summary>
        /// Its CData property stays null after InitializeComponent. The constructor sets it as soon
        /// as cData exists.
        /// </summary>
        private DormeVex.Controls.FormStateSaver formStateSaver;
        /// <summary>
        /// Cleared after the first successful mirror password check in MI_DownloadMirror_Click, so
        /// later mirror downloads in the same run skip the prompt.
        /// </summary>
        private bool checkMirrorPassword = true;
        public ToolStripButton TB_SAVE;
        public ToolStripButton TB_OPEN;
        public ToolStripButton TB_UPLOAD;
        public ToolStripButton TB_DOWNLOAD;
        public ToolStripButton TB_MONITOR;
        public ToolStripButton TB_OSZI;
        public ToolStripButton TB_EPCERROR;
        public ExcelTrackBarControl excelTrackBarSizeControl;
		private Label lbVersionInfo;
        /// <summary>
        /// Makes UpdateHistoryButtons subscribe to cData.History.Changed only on its first call.
        /// Without it, each call would add another handler and the buttons would be refreshed
        /// several times per change.
        /// </summary>
        private bool historyEventSet = false;
        private ToolStripMenuItem MI_UPDATE_PARAMETERFILE;
        private ToolStripMenuItem MI_L1;

        /// <summary>
        /// Lower-case hex SHA-256 that FactoryAppCode compares with the hash of applConfig.bootPw.
        /// Only when the two match is a factory activation code proposed in AskAppCode.
        /// </summary>
        private const string FACTORY_PW_SHA256 = "bd1f3f5ab24571cbaf62d0fbf513a029c1c712edf075fc3bd5dd0483afde5c17";
        /// <summary>
        /// Set by ShowTypeHint on its first call, so the type hint dialog is offered at most once
        /// per run, whether or not it is actually shown.
        /// </summary>
        private bool typeHintShown = false;
        public ToolStripMenuItem MI_FirmwareUpdate;
        public ToolStripMenuItem MI_AppActivate;
        /// <summary>
        /// Cache for PortConnText, keyed by the trimmed upper-case port name, with 1 for USB and 2
        /// for UART. A result of 0 is not stored, so that port is probed again on the next status
        /// bar update.
        /// </summary>
        private Dictionary<string, int> portConn = new Dictionary<string, int>();
        private ToolStripButton TB_UNDO;
        private ToolStripButton TB_REDO;
        private ToolStripButton TB_HISTORY;
        private ToolStripMenuItem MI_QuickGuide;
        private ToolStripSeparator MI_QuickGuideSep;
        private SplitContainer SplitContainer;

        /// <summary>
        /// Builds the window in a fixed order: controls, styling and runtime menu items first, then
        /// cData and the dialogs, then the initial file. Any exception inside the try block shows
        /// the message and ends the process with exit code -1.
        /// </summary>
        public ZENMEZOAppl(string _ProjectFile)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The Setup calls run while cData is still null, so they only build controls. Inside
            // SetupTypeHint, HT fails to reach the translation, falls into its catch and returns
            // the German text for the combo tooltips. SetupHistory adds the undo and redo buttons
            // disabled, and they stay disabled until UpdateHistoryButtons first runs.
            SetupModernLook();

            SetupFirmwareUpdateMenu();
            SetupHistory();
            SetupTypeHint();
            SetupQuickGuide();

            // InitializeComponent has already subscribed ZENMEZOAppl_Closing. On closing, the
            // monitor sequence is therefore stopped first, and only afterwards does this handler
            // ask the save question and possibly cancel.
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
            // Both Scroll and ValueChanged go to the same handler, so one drag can call it twice.
            // ExcelTrackBarOnScroll ignores event calls whose rounded value is unchanged, so the
            // layout is recomputed only once.
            excelTrackBarSizeControl.ExcelTrackBar.Scroll += new EventHandler(this.ExcelTrackBarOnScroll); ;
            excelTrackBarSizeControl.ExcelTrackBar.ValueChanged += new EventHandler(this.ExcelTrackBarOnScroll); ;
            try
            {
                // The splash is shown and the message queue pumped once so that it paints before
                // the CData constructor starts its work.
                DormeVex.Forms.FrmSplashScreen.DialogShow();
                System.Windows.Forms.Application.DoEvents();
                bool simulate = false;
                bool showTracer = false;
                // The first command-line argument may be a keyword instead of a file. "SIMULATE"
                // or "TRACER", in any letter case, sets the matching flag and clears the path so
                // that no project is loaded.
                if (_ProjectFile.ToUpper() == "SIMULATE")
                {
                    simulate = true;
                    _ProjectFile = "";
                }
                if (_ProjectFile.ToUpper() == "SIMULATE")
                {
                    simulate = true;
                    _ProjectFile = "";
                }
                if (_ProjectFile.ToUpper() == "TRACER")
                {
                    showTracer = true;
                    _ProjectFile = "";
                }

                // A path that does not exist is cleared here. CData then starts without a project,
                // and the OpenFile call at the end of the constructor is skipped because the path
                // is now empty.
                if (!File.Exists(_ProjectFile)) _ProjectFile = "";
                cData = new CData(this, _ProjectFile, showTracer);

                // FormStateSaver receives CData only now, because InitializeComponent set it to
                // null.
                formStateSaver.CData = cData;

                // The tracer flag is also passed to the CData constructor. Simulation is applied
                // only after construction, so it cannot influence what CData did while it was
                // being built.
                if (simulate) cData.Simulate = true;
                if (showTracer) cData.showTracer = true;

                // The splash is closed before the dialogs are created, because the warning and
                // error dialogs below are modal and would otherwise appear behind it.
                DormeVex.Forms.FrmSplashScreen.Abort();

                // These dialogs are created once and kept in cData. The menu handlers reuse the
                // same instances on every later showing.
                cData.dlgFrmTerminal = new DormeVex.Forms.FrmTerminal(cData);
                cData.dlgFrmOptions = new DormeVex.Forms.FrmOptions(cData);
				
                cData.dlgFrmMonitor = new DormeVex.Forms.FrmMonitor(cData);
				cData.dlgPlotterForm = new DormeVex.Forms.PlotterForm(cData);
				
                cData.dlgFrmMonitor.StartPosition = FormStartPosition.CenterParent;
                cData.dlgPlotterForm.StartPosition = FormStartPosition.CenterParent;

                // Captured before SetStatusBar replaces the label texts. See the field comment
                // above.
                PortText = this.sBPPort.Text;
                VersionText = this.sBPVersion.Text;
                SerialText = this.sBPSerialNo.Text;
                FileText = this.sBPFile.Text;

                TB_OSZI.Visible = cData.applConfig.osziVisible;

                // The default configuration column has to be set before the status bar and the
                // language. The language index then also decides the text of the legacy switch,
                // and the list of filters decides whether that switch is shown at all.
                cData.AktKonfig.SetDefaultKonfigColumn();
                SetStatusBar();
                cData.translationZENMEZO.SetLanguage(cData.ProjectSettings.projectLanguage);
                SetLegacyButtonText(cData.ProjectSettings.projectLanguage);
                UpdateLegacyVisibility();
                // App.ico is read from the executable's folder. If it is missing, the constructor
                // throws and the catch block ends the process.
                System.Drawing.Icon zenmezoIcon = new System.Drawing.Icon(cData.GetExecPath() + "App.ico");
                this.Icon = zenmezoIcon;

                // The opening warning is shown modally on every start unless WarningInactive
                // reports it as switched off.
                using (DormeVex.Forms.FormOpenWarning openWarning = new DormeVex.Forms.FormOpenWarning(cData))
                {
                    if (openWarning.WarningInactive() == false)
                    {
                        openWarning.ShowDialog();
                    }
                }

                // Logo.bmp is required. Without it the program reports the path and exits with -1
                // before the main window is ever shown.
                string fileName = cData.GetExecPath() + "Logo.bmp";
                if (File.Exists(fileName) == false)
                {
                    MessageBox.Show(string.Format("File:  {0}  does not exist!", fileName), cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    Environment.Exit(-1);
                }
                Bitmap bitmapLogo = new Bitmap(fileName);
                this.iLLogo.Images.Clear();
                // The top-left pixel of the bitmap becomes the transparent colour. The image list
                // is cleared first so that the logo is always at index 0, which the label then
                // uses.
                this.iLLogo.TransparentColor = bitmapLogo.GetPixel(0, 0);
                this.iLLogo.Images.Add(bitmapLogo);
                this.lbLogo.ImageList = this.iLLogo;
                this.lbLogo.ImageIndex = 0;

                this.Text = cData.userConfig.title;

                // The EPC error button may be visible according to the configuration, but it
                // starts disabled. Nothing in this form enables it.
                TB_EPCERROR.Visible = cData.applConfig.epcErrorVisible;
                TB_EPCERROR.Enabled = false;

                // In production mode this hides or disables most of the interface before the
                // window first appears. OpenFile brings back part of it.
                UpdateProductionMode();

                // This seeds VersionBeforeUpload from the selected configuration entry. Upload
                // from the toolbar refreshes the value before each upload.
                cData.VersionBeforeUpload = cData.KonfigEntries.Entry[cData.AktKonfig.selectedKonfig].Version;
                // Checked once at startup. If the update configuration file is added while the
                // program runs, the menu item stays disabled until the next start.
                MI_UPDATE_PARAMETERFILE.Enabled = File.Exists(cData.GetUpdateConfigFileName());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Environment.Exit(-1);
            }

            // These steps run outside the try block and only after it completed, since any failure
            // inside it has already ended the process.
            treeView.ExpandAll();
            treeView.Select();
            lbVersionInfo.Text = "Build  " + Application.ProductVersion;
            // The label text is fixed English, independent of the selected language.
            if (cData.Simulate) lbSimulate.Text = "Simulation active";

            // A non-empty OsziFile means a plotter file was supplied, presumably set inside CData
            // from the start argument. The file is read first to learn the device type and
            // version, which must both be known before the plotter can be opened against the right
            // configuration.
            if (cData.OsziFile !="")
            {
				cData.dlgPlotterForm.ReadPlotterFile(cData.OsziFile, true);
				if (cData.dlgPlotterForm.Type != "" && cData.dlgPlotterForm.Version != "")
				{
					SelectFilterType(cData.dlgPlotterForm.Type);
					cBVersion.SelectedItem = cData.dlgPlotterForm.Version;
					// If the version is not in the list, the last character is replaced by "*" as a
					// fallback. Example: "10,00a" becomes "10,00*".
					if ((string)cBVersion.SelectedItem != cData.dlgPlotterForm.Version)
					{
						// The guard above makes sure Version is not empty, so t is at least 1 and
						// Substring(0, t - 1) is valid. A one-character version turns into just
						// "*".
						int t = cData.dlgPlotterForm.Version.Length;
						cData.dlgPlotterForm.Version = cData.dlgPlotterForm.Version.Substring(0, t - 1) + "*";
						cBVersion.SelectedItem = cData.dlgPlotterForm.Version;
					}
					// The plotter is not visible yet at this point, so StartStopOszi takes its
					// "show" branch and locks the type and version combos before the file is
					// opened.
					StartStopOszi();
					cData.dlgPlotterForm.OpenPlotterFile(cData.OsziFile);
				} else {
					// Without a type and version the plotter file is dropped, and the form carries
					// on as if no file had been given.
					cData.OsziFile = "";
				}
            }
            // A project is opened only for a non-empty path other than "rbd" that does not contain
            // ".OSZ" in any letter case. Plotter files are handled by the block above instead.
            if (_ProjectFile != "" && _ProjectFile != "rbd" && !_ProjectFile.ToUpper().Contains(".OSZ")) OpenFile(_ProjectFile);
            // The null sender forces the zoom layout even when the trackbar value equals
            // cData.OldTrackBarValue, so the initial fonts and column widths are always applied.
            ExcelTrackBarOnScroll(null, EventArgs.Empty);
        }

        /// <summary>
        /// Lädt ein 24px-Icon und setzt es ohne Skalierung (Breit-Buttons behalten den Aspekt).
        /// </summary>
        private void SetWideToolIcon(ToolStripButton button, string name)
        {
            // If the wide icon is missing, the button keeps the image it got through ImageIndex.
            // When the icon exists, scaling is switched off so the wider image is not squeezed
            // into the 24x24 square.
            Image image = DormeVex.Controls.ZenmezoModernLook.Icon(name, 24);
            if (image == null) return;
            button.Image = image;
            button.ImageScaling = ToolStripItemImageScaling.None;
        }

        /// <summary>
        /// Styles the menus and toolbar, embeds the type and version combos and the legacy switch
        /// in the toolbar, and lines up the logo, version and simulation labels with it. This runs
        /// before cData exists.
        /// </summary>
        private void SetupModernLook()
        {
            DormeVex.Controls.ZenmezoModernLook.Apply(MenuBar);
            DormeVex.Controls.ZenmezoModernLook.Apply(toolBar);
            DormeVex.Controls.ZenmezoModernLook.Apply(statusBar);
            DormeVex.Controls.ZenmezoModernLook.Apply(cMLanguage);
            DormeVex.Controls.ZenmezoModernLook.Apply(cMParamList);

            // Toolbar-Bilder aus einem 24er-Satz (Reihenfolge = bisherige Auswahl, UpDown-Indizes 0-11)
            string[] toolBarNames = { "save", "open", null, "upload", "download", "monitor", null, null, null, null, "oszi", "epcerror" };
            // Positions in toolBarNames match the ImageIndex values InitializeComponent gave the
            // buttons (0 save, 1 open, 3 upload, 4 download, 5 monitor, 10 oszi, 11 epcerror).
            // toolBar_ButtonClick dispatches on those same numbers, so the order must not change.
            toolBar.ImageList = DormeVex.Controls.ZenmezoModernLook.BuildImageList(this.iLToolBar, toolBarNames, 24);
            // Upload and Download get their own wide image. toolBar_ButtonClick therefore
            // identifies these two buttons by reference rather than by ImageIndex.
            SetWideToolIcon(TB_UPLOAD, "upload_wide");
            SetWideToolIcon(TB_DOWNLOAD, "download_wide");

            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_New, "new");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Open, "open");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Save, "save");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_SAVE_AS, "saveas");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_IMPORT_DATA, "import");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_UPDATE_PARAMETERFILE, "update");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Print, "print");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Quit, "quit");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Interface, "interface");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_PASSWORD, "password");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Terminal, "terminal");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Monitor, "monitor");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Upload, "upload");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Download, "download");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_UploadMirror, "uploadmirror");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_DownloadMirror, "downloadmirror");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_VersionInfo, "versioninfo");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(MI_Info, "info");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(CMI_EditParameter, "edit");
            DormeVex.Controls.ZenmezoModernLook.SetIcon(CMI_ShowHint, "hint");

            // Kombofelder in den Werkzeugleisten-Stil überführen
            DormeVex.Controls.ZenmezoModernLook.Host(toolBar, cBFilter, false, 12);
            // The combos are now toolbar items. UpdateProductionMode and RefreshFilterLists still
            // work on the ComboBox controls themselves.
            DormeVex.Controls.ZenmezoModernLook.Host(toolBar, cBVersion, false, 4);

            // Alt-Geräte-Schalter am rechten Ende der Auswahl einbetten
            CB_LEGACY = new CheckBox();
            // CB_LEGACY is built here, not in InitializeComponent, so its field stays null until
            // this point. SetLegacyButtonText and UpdateLegacyVisibility return early while it is
            // missing.
            CB_LEGACY.AutoSize = true;
            CB_LEGACY.BackColor = new ZenmezoColorTable().ToolStripGradientBegin;
            // The initial state comes from the user setting "ShowLegacyDevices". The
            // CheckedChanged handler is attached only after Checked is set, so restoring the state
            // neither saves the setting again nor rebuilds the lists.
            CB_LEGACY.Checked = DormeVex.Data.UserSettings.Get("ShowLegacyDevices", "0") == "1";
            CB_LEGACY.Text = "Altgeräte";
            TB_LEGACY = DormeVex.Controls.ZenmezoModernLook.Host(toolBar, CB_LEGACY, false, 10);
            // cData is still null here, so LegacyText falls back to the German text for index 1.
            // The constructor calls SetLegacyButtonText again with the project language later.
            SetLegacyButtonText(1);
            CB_LEGACY.CheckedChanged += new System.EventHandler(this.TB_LEGACY_CheckedChanged);

            // Titel und Firmenlogo oben rechts (ZENMEZO-Auftritt)
            Color toolBarColor = new ZenmezoColorTable().ToolStripGradientBegin;
            this.lbLogo.BackColor = toolBarColor;
            this.lbVersionInfo.BackColor = toolBarColor;
            // Vertical centering on the toolbar. With the InitializeComponent sizes (toolbar at y
            // 24, height 35, logo height 20), Top = 24 + (35 - 20) / 2 = 24 + 7 = 31.
            this.lbLogo.Top = this.toolBar.Top + (this.toolBar.Height - this.lbLogo.Height) / 2;
            this.lbVersionInfo.Top = this.toolBar.Top + (this.toolBar.Height - this.lbVersionInfo.Height) / 2;
            this.lbLogo.BringToFront();
            this.lbVersionInfo.BringToFront();
            // The toolbar is laid out again after the labels are moved, so the hosted items have
            // final bounds before TB_LEGACY.Bounds is read below.
            this.toolBar.PerformLayout();

            // Simulations-Anzeige an das Ende der Geräteauswahl
            this.lbSimulate.BackColor = toolBarColor;
            // The simulation notice sits 10 px to the right of the legacy switch.
            // UpdateLegacyVisibility moves it to the version combo when the switch is hidden.
            this.lbSimulate.Left = this.toolBar.Left + this.TB_LEGACY.Bounds.Right + 10;
            this.lbSimulate.Top = this.toolBar.Top + (this.toolBar.Height - this.lbSimulate.Height) / 2;
            this.lbSimulate.BringToFront();
        }

        /// <summary>
        /// Gives other code access to the parameter list control, which ParamList and the zoom code
        /// fill and resize.
        /// </summary>
        public System.Windows.Forms.ListView LVParameter
        {
            get
            {
                return this.lVParameter;
            }
            set
            {
                this.lVParameter = value;
            }
        }

        /// <summary>
        /// Production mode only ever locks the interface here. Nothing in this method re-enables
        /// anything, and OpenFile later shows the type and version combos and the Download button
        /// again.
        /// </summary>
        private void UpdateProductionMode()
        {
            if (cData.applConfig.ProductionMode)
            {
                this.MI_File.Enabled = false;
                this.MI_Terminal.Enabled = false;
                this.MI_Monitor.Enabled = false;
                this.MI_Upload.Enabled = false;
                this.MI_Download.Enabled = false;
                this.MI_UploadMirror.Enabled = false;
                this.MI_DownloadMirror.Enabled = false;
                this.MI_Help.Enabled = false;

				// Runs after SetupHistory and SetupModernLook, so the hosted combos, the legacy
				// switch and the undo, redo and history buttons are hidden as well. Only Open
				// remains visible.
				foreach (ToolStripItem item in this.toolBar.Items)
				{
				    if (item != this.TB_OPEN) item.Visible = false;
				}
                treeView.Enabled = false;
                this.tB_Description.Enabled = false;
                this.cBVersion.Hide();
                this.cBFilter.Hide();
            }
        }

        ~ZENMEZOAppl()
        {
            cData.threadMonitor.StopSequence();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            cData.applConfig.WriteConfig();
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
		
		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Controller1");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Controller2");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Extended");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("SetValue");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Ramp");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Parametername", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5});
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZENMEZOAppl));
            this.menuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_OnlineHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.treeView = new System.Windows.Forms.TreeView();
            this.pOnline = new System.Windows.Forms.Panel();
            this.gBDescription = new System.Windows.Forms.GroupBox();
            this.tB_Description = new System.Windows.Forms.TextBox();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.sBPPort = new System.Windows.Forms.ToolStripStatusLabel();
            this.sBPVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.sBPSerialNo = new System.Windows.Forms.ToolStripStatusLabel();
            this.sBPFile = new System.Windows.Forms.ToolStripStatusLabel();
            this.MenuBar = new System.Windows.Forms.MenuStrip();
            this.MI_File = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_New = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Save = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_SAVE_AS = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_IMPORT_DATA = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_UPDATE_PARAMETERFILE = new System.Windows.Forms.ToolStripMenuItem();
            this.Seperator1 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_Print = new System.Windows.Forms.ToolStripMenuItem();
            this.Seperator2 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_Quit = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Online = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Interface = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_PASSWORD = new System.Windows.Forms.ToolStripMenuItem();
            this.Seperator3 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_Terminal = new System.Windows.Forms.ToolStripMenuItem();
            this.Seperator4 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_Monitor = new System.Windows.Forms.ToolStripMenuItem();
            this.Seperator5 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_Upload = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Download = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.MI_UploadMirror = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_DownloadMirror = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Help = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_VersionInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_Info = new System.Windows.Forms.ToolStripMenuItem();
            this.toolBar = new System.Windows.Forms.ToolStrip();
            this.TB_SAVE = new System.Windows.Forms.ToolStripButton();
            this.TB_OPEN = new System.Windows.Forms.ToolStripButton();
            this.TB_SEPERATOR1 = new System.Windows.Forms.ToolStripSeparator();
            this.TB_UPLOAD = new System.Windows.Forms.ToolStripButton();
            this.TB_DOWNLOAD = new System.Windows.Forms.ToolStripButton();
            this.TB_MONITOR = new System.Windows.Forms.ToolStripButton();
            this.TB_OSZI = new System.Windows.Forms.ToolStripButton();
            this.TB_EPCERROR = new System.Windows.Forms.ToolStripButton();
            this.TB_SEPERATOR2 = new System.Windows.Forms.ToolStripSeparator();
            this.TB_LANGUAGE = new System.Windows.Forms.ToolStripDropDownButton();
            this.cMLanguage = new System.Windows.Forms.ContextMenuStrip();
            this.MI_ENGLISH = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_GERMAN = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_FRANCE = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_L1 = new System.Windows.Forms.ToolStripMenuItem();
            this.TB_SEPERATOR3 = new System.Windows.Forms.ToolStripSeparator();
            this.iLToolBar = new System.Windows.Forms.ImageList(this.components);
            this.cBVersion = new System.Windows.Forms.ComboBox();
            this.pTestControl = new System.Windows.Forms.Panel();
            this.pApplication = new System.Windows.Forms.Panel();
            this.lVParameter = new System.Windows.Forms.ListView();
            this.cMParamList = new System.Windows.Forms.ContextMenuStrip();
            this.CMI_EditParameter = new System.Windows.Forms.ToolStripMenuItem();
            this.CMI_ShowHint = new System.Windows.Forms.ToolStripMenuItem();
            this.lbLogo = new System.Windows.Forms.Label();
            this.iLLogo = new System.Windows.Forms.ImageList(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.cBFilter = new System.Windows.Forms.ComboBox();
            this.lbVersionInfo = new System.Windows.Forms.Label();
            this.lbSimulate = new System.Windows.Forms.Label();
            this.SplitContainer = new System.Windows.Forms.SplitContainer();
            this.excelTrackBarSizeControl = new DormeVex.Controls.ExcelTrackBarControl();
            this.formStateSaver = new DormeVex.Controls.FormStateSaver();
            this.pOnline.SuspendLayout();
            this.gBDescription.SuspendLayout();
            this.pApplication.SuspendLayout();
            this.SplitContainer.Panel1.SuspendLayout();
            this.SplitContainer.Panel2.SuspendLayout();
            this.SplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "";
            // 
            // MI_OnlineHelp
            // 
            this.MI_OnlineHelp.Text = "";
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeView.Indent = 17;
            this.treeView.ItemHeight = 17;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            treeNode1.Name = "";
            treeNode1.Text = "Controller1";
            treeNode2.Name = "";
            treeNode2.Text = "Controller2";
            treeNode3.Name = "";
            treeNode3.Text = "Extended";
            treeNode4.Name = "";
            treeNode4.Text = "SetValue";
            treeNode5.Name = "";
            treeNode5.Text = "Ramp";
            treeNode6.Name = "";
            treeNode6.Text = "Parametername";
            this.treeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode6});
            this.treeView.Size = new System.Drawing.Size(135, 444);
            this.treeView.TabIndex = 7;
            this.treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeSelect);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // pOnline
            // 
            this.pOnline.Controls.Add(this.gBDescription);
            this.pOnline.Controls.Add(this.statusBar);
            this.pOnline.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pOnline.Location = new System.Drawing.Point(0, 0);
            this.pOnline.Name = "pOnline";
            this.pOnline.Size = new System.Drawing.Size(900, 103);
            this.pOnline.TabIndex = 2;
            // 
            // gBDescription
            // 
            this.gBDescription.Controls.Add(this.tB_Description);
            this.gBDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gBDescription.Location = new System.Drawing.Point(0, 0);
            this.gBDescription.Name = "gBDescription";
            this.gBDescription.Size = new System.Drawing.Size(900, 78);
            this.gBDescription.TabIndex = 1;
            this.gBDescription.TabStop = false;
            this.gBDescription.Text = "Description";
            // 
            // tB_Description
            // 
            this.tB_Description.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tB_Description.Location = new System.Drawing.Point(3, 16);
            this.tB_Description.Multiline = true;
            this.tB_Description.Name = "tB_Description";
            this.tB_Description.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tB_Description.Size = new System.Drawing.Size(894, 59);
            this.tB_Description.TabIndex = 0;
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 78);
            this.statusBar.Name = "statusBar";
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sBPPort,
            this.sBPVersion,
            this.sBPSerialNo,
            this.sBPFile});
            this.statusBar.ShowItemToolTips = true;
            this.statusBar.Size = new System.Drawing.Size(900, 25);
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = 0;
            // 
            // sBPPort
            // 
            this.sBPPort.Name = "sBPPort";
            this.sBPPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.sBPPort.Padding = new System.Windows.Forms.Padding(2, 0, 10, 0);
            this.sBPPort.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.sBPPort.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.sBPPort.Text = "Ser. port:";
            this.sBPPort.Width = 120;
            // 
            // sBPVersion
            // 
            this.sBPVersion.Name = "sBPVersion";
            this.sBPVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.sBPVersion.Padding = new System.Windows.Forms.Padding(2, 0, 10, 0);
            this.sBPVersion.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.sBPVersion.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.sBPVersion.Text = "Version:";
            this.sBPVersion.Width = 120;
            // 
            // sBPSerialNo
            // 
            this.sBPSerialNo.Name = "sBPSerialNo";
            this.sBPSerialNo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.sBPSerialNo.Padding = new System.Windows.Forms.Padding(2, 0, 10, 0);
            this.sBPSerialNo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.sBPSerialNo.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.sBPSerialNo.Text = "Serial no.:";
            this.sBPSerialNo.Width = 120;
            // 
            // sBPFile
            // 
            this.sBPFile.Name = "sBPFile";
            this.sBPFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.sBPFile.Padding = new System.Windows.Forms.Padding(2, 0, 10, 0);
            this.sBPFile.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
            this.sBPFile.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.sBPFile.Text = "File:";
            this.sBPFile.Spring = true;
            // 
            // MenuBar
            // 
            this.MenuBar.Location = new System.Drawing.Point(0, 0);
            this.MenuBar.Name = "MenuBar";
            this.MenuBar.TabIndex = 19;
            this.MenuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MI_File,
            this.MI_Online,
            this.MI_Help});
            // 
            // MI_File
            // 
            this.MI_File.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MI_New,
            this.MI_Open,
            this.MI_Save,
            this.MI_SAVE_AS,
            this.menuItem3,
            this.MI_IMPORT_DATA,
            this.MI_UPDATE_PARAMETERFILE,
            this.Seperator1,
            this.MI_Print,
            this.Seperator2,
            this.MI_Quit});
            this.MI_File.Text = "File";
            // 
            // MI_New
            // 
            this.MI_New.Text = "New";
            this.MI_New.Click += new System.EventHandler(this.MI_New_Click);
            // 
            // MI_Open
            // 
            this.MI_Open.Text = "Open";
            this.MI_Open.Click += new System.EventHandler(this.MI_Open_Click);
            // 
            // MI_Save
            // 
            this.MI_Save.Text = "Save";
            this.MI_Save.Click += new System.EventHandler(this.MI_Save_Click);
            // 
            // MI_SAVE_AS
            // 
            this.MI_SAVE_AS.Text = "Save as";
            this.MI_SAVE_AS.Click += new System.EventHandler(this.MI_SAVE_AS_Click);
            // 
            // MI_IMPORT_DATA
            // 
            this.MI_IMPORT_DATA.Text = "Import data";
            this.MI_IMPORT_DATA.Click += new System.EventHandler(this.MI_IMPORT_DATA_Click);
            // 
            // MI_UPDATE_PARAMETERFILE
            // 
            this.MI_UPDATE_PARAMETERFILE.Text = "UpdateParameterfile";
            this.MI_UPDATE_PARAMETERFILE.Click += new System.EventHandler(this.MI_UPDATE_PARAMETERFILE_DATA_Click);
            // 
            // MI_Print
            // 
            this.MI_Print.Text = "Print";
            this.MI_Print.Click += new System.EventHandler(this.MI_Print_Click);
            // 
            // MI_Quit
            // 
            this.MI_Quit.Text = "Quit";
            this.MI_Quit.Click += new System.EventHandler(this.MI_Beenden_Click);
            // 
            // MI_Help
            // 
            this.MI_Help.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MI_VersionInfo,
            this.MI_Info});
            this.MI_Help.Text = "Help";
            // 
            // MI_Online
            // 
            this.MI_Online.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MI_Interface,
            this.MI_PASSWORD,
            this.Seperator3,
            this.MI_Terminal,
            this.Seperator4,
            this.MI_Monitor,
            this.Seperator5,
            this.MI_Upload,
            this.MI_Download,
            this.menuItem2,
            this.MI_UploadMirror,
            this.MI_DownloadMirror});
            this.MI_Online.Text = "Online";
            // 
            // MI_Interface
            // 
            this.MI_Interface.Text = "Interface";
            this.MI_Interface.Click += new System.EventHandler(this.MI_Interface_Click);
            // 
            // MI_PASSWORD
            //
            this.MI_PASSWORD.Text = "Password";
            this.MI_PASSWORD.Click += new System.EventHandler(this.MI_PASSWORD_Click);
            // 
            // MI_Terminal
            // 
            this.MI_Terminal.Text = "Terminal";
            this.MI_Terminal.Click += new System.EventHandler(this.MI_Terminal_Click);
            // 
            // MI_Monitor
            // 
            this.MI_Monitor.Text = "Monitor";
            this.MI_Monitor.Click += new System.EventHandler(this.MI_Monitor_Click);
            // 
            // MI_Upload
            // 
            this.MI_Upload.Text = "Upload";
            this.MI_Upload.Click += new System.EventHandler(this.MI_Upload_Click);
            // 
            // MI_Download
            // 
            this.MI_Download.Text = "Download";
            this.MI_Download.Click += new System.EventHandler(this.MI_Download_Click);
            // 
            // MI_UploadMirror
            // 
            this.MI_UploadMirror.Text = "UploadMirror";
            this.MI_UploadMirror.Click += new System.EventHandler(this.MI_UploadMirror_Click);
            // 
            // MI_DownloadMirror
            // 
            this.MI_DownloadMirror.Text = "DownloadMirror";
            this.MI_DownloadMirror.Click += new System.EventHandler(this.MI_DownloadMirror_Click);
            // 
            // MI_VersionInfo
            // 
            this.MI_VersionInfo.Text = "VersionInfo";
            this.MI_VersionInfo.Click += new System.EventHandler(this.MI_VersionInfo_Click);
            // 
            // MI_Info
            // 
            this.MI_Info.Text = "Info";
            this.MI_Info.Click += new System.EventHandler(this.MI_Info_Click);
            // 
            // toolBar
            // 
            this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TB_SAVE,
            this.TB_OPEN,
            this.TB_SEPERATOR1,
            this.TB_UPLOAD,
            this.TB_DOWNLOAD,
            this.TB_MONITOR,
            this.TB_OSZI,
            this.TB_EPCERROR,
            this.TB_SEPERATOR2,
            this.TB_LANGUAGE,
            this.TB_SEPERATOR3});
            this.toolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolBar.ImageList = this.iLToolBar;
            this.toolBar.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolBar.Location = new System.Drawing.Point(0, 24);
            this.toolBar.Name = "toolBar";
            this.toolBar.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.toolBar.ShowItemToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(900, 35);
            this.toolBar.TabIndex = 8;
            this.toolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolBar_ButtonClick);
            // 
            // TB_SAVE
            // 
            this.TB_SAVE.ImageIndex = 0;
            this.TB_SAVE.Name = "TB_SAVE";
            this.TB_SAVE.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_SAVE.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            // 
            // TB_OPEN
            // 
            this.TB_OPEN.ImageIndex = 1;
            this.TB_OPEN.Name = "TB_OPEN";
            this.TB_OPEN.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_OPEN.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            // 
            // TB_SEPERATOR1
            // 
            this.TB_SEPERATOR1.Name = "TB_SEPERATOR1";
            // 
            // TB_UPLOAD
            // 
            this.TB_UPLOAD.ImageIndex = 3;
            this.TB_UPLOAD.Name = "TB_UPLOAD";
            this.TB_UPLOAD.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_UPLOAD.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            // 
            // TB_DOWNLOAD
            // 
            this.TB_DOWNLOAD.ImageIndex = 4;
            this.TB_DOWNLOAD.Name = "TB_DOWNLOAD";
            this.TB_DOWNLOAD.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_DOWNLOAD.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            // 
            // TB_MONITOR
            // 
            this.TB_MONITOR.ImageIndex = 5;
            this.TB_MONITOR.Name = "TB_MONITOR";
            this.TB_MONITOR.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_MONITOR.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            // 
            // TB_OSZI
            // 
            this.TB_OSZI.ImageIndex = 10;
            this.TB_OSZI.Name = "TB_OSZI";
            this.TB_OSZI.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_OSZI.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.TB_OSZI.Visible = false;
            // 
            // TB_EPCERROR
            // 
            this.TB_EPCERROR.ImageIndex = 11;
            this.TB_EPCERROR.Name = "TB_EPCERROR";
            this.TB_EPCERROR.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_EPCERROR.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.TB_EPCERROR.Visible = false;
            // 
            // TB_SEPERATOR2
            // 
            this.TB_SEPERATOR2.Name = "TB_SEPERATOR2";
            // 
            // TB_LANGUAGE
            // 
            this.TB_LANGUAGE.DropDown = this.cMLanguage;
            this.TB_LANGUAGE.ImageIndex = 13;
            this.TB_LANGUAGE.Name = "TB_LANGUAGE";
            this.TB_LANGUAGE.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.TB_LANGUAGE.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            // 
            // cMLanguage
            // 
            this.cMLanguage.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MI_ENGLISH,
            this.MI_GERMAN,
            this.MI_FRANCE,
            this.MI_L1});
            this.MI_ENGLISH.Text = "English";
            this.MI_ENGLISH.Click += new System.EventHandler(this.MI_LANGUAGE_Click);
            this.MI_GERMAN.Text = "Deutsch";
            this.MI_GERMAN.Click += new System.EventHandler(this.MI_LANGUAGE_Click);
            this.MI_FRANCE.Text = "France";
            this.MI_FRANCE.Click += new System.EventHandler(this.MI_LANGUAGE_Click);
            this.MI_L1.Text = "Czech";
            this.MI_L1.Click += new System.EventHandler(this.MI_LANGUAGE_Click);
            // 
            // TB_SEPERATOR3
            // 
            this.TB_SEPERATOR3.Name = "TB_SEPERATOR3";
            // 
            // iLToolBar
            // 
            this.iLToolBar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iLToolBar.ImageStream")));
            this.iLToolBar.TransparentColor = System.Drawing.Color.Magenta;
            this.iLToolBar.Images.SetKeyName(0, "");
            this.iLToolBar.Images.SetKeyName(1, "");
            this.iLToolBar.Images.SetKeyName(2, "");
            this.iLToolBar.Images.SetKeyName(3, "");
            this.iLToolBar.Images.SetKeyName(4, "");
            this.iLToolBar.Images.SetKeyName(5, "");
            this.iLToolBar.Images.SetKeyName(6, "");
            this.iLToolBar.Images.SetKeyName(7, "");
            this.iLToolBar.Images.SetKeyName(8, "");
            this.iLToolBar.Images.SetKeyName(9, "");
            this.iLToolBar.Images.SetKeyName(10, "");
            this.iLToolBar.Images.SetKeyName(11, "EPCError.bmp");
            this.iLToolBar.Images.SetKeyName(12, "CZ.bmp");
            this.iLToolBar.Images.SetKeyName(13, "Chinese.bmp");

            // 
			// cBVersion
			// 
			this.cBVersion.ItemHeight = 13;
			this.cBVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cBVersion.Location = new System.Drawing.Point(462, 3);
			this.cBVersion.MaxDropDownItems = 20;
			this.cBVersion.Name = "cBVersion";
			this.cBVersion.Size = new System.Drawing.Size(75, 21);
			this.cBVersion.TabIndex = 14;
			this.cBVersion.SelectedIndexChanged += new System.EventHandler(this.cBVersion_SelectedIndexChanged);
			// 
			// pTestControl
			//
            this.pTestControl.Dock = System.Windows.Forms.DockStyle.Right;
            this.pTestControl.Location = new System.Drawing.Point(900, 28);
            this.pTestControl.Name = "pTestControl";
            this.pTestControl.Size = new System.Drawing.Size(0, 551);
            this.pTestControl.TabIndex = 9;

            // 
            // pApplication
            // 
            this.pApplication.Controls.Add(this.excelTrackBarSizeControl);
            this.pApplication.Controls.Add(this.lVParameter);
            this.pApplication.Controls.Add(this.formStateSaver);
            this.pApplication.Controls.Add(this.treeView);
            this.pApplication.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pApplication.Location = new System.Drawing.Point(0, 0);
            this.pApplication.Name = "pApplication";
            this.pApplication.Size = new System.Drawing.Size(900, 444);
            this.pApplication.TabIndex = 11;
            // 
            // lVParameter
            // 
            this.lVParameter.ContextMenuStrip = this.cMParamList;
            this.lVParameter.HideSelection = false;
            this.lVParameter.Location = new System.Drawing.Point(140, 21);
            this.lVParameter.MultiSelect = false;
            this.lVParameter.Name = "lVParameter";
            this.lVParameter.Size = new System.Drawing.Size(380, 263);
            this.lVParameter.TabIndex = 8;
            this.lVParameter.UseCompatibleStateImageBehavior = false;
            this.lVParameter.DoubleClick += new System.EventHandler(this.lVParameter_DoubleClick);
            this.lVParameter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lVParameter_KeyDown);
            this.lVParameter.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lVParameter_MouseDown);
            this.lVParameter.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listview_MouseMove);
            // 
            // cMParamList
            // 
            this.cMParamList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CMI_EditParameter,
            this.CMI_ShowHint});
            this.cMParamList.Opening += new System.ComponentModel.CancelEventHandler(this.cMParamList_Opening);
            // 
            // CMI_EditParameter
            // 
            this.CMI_EditParameter.Text = "EditParameter";
            this.CMI_EditParameter.Click += new System.EventHandler(this.lVParameter_DoubleClick);
            // 
            // CMI_ShowHint
            // 
            this.CMI_ShowHint.Text = "ShowHint";
            this.CMI_ShowHint.Click += new System.EventHandler(this.CMI_ShowHint_Click);
            // 
            // lbLogo
            // 
            this.lbLogo.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lbLogo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbLogo.Location = new System.Drawing.Point(830, 3);
            this.lbLogo.Name = "lbLogo";
            this.lbLogo.Size = new System.Drawing.Size(55, 20);
            this.lbLogo.TabIndex = 12;
            this.lbLogo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iLLogo
            // 
            this.iLLogo.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iLLogo.ImageStream")));
            this.iLLogo.TransparentColor = System.Drawing.Color.White;
            this.iLLogo.Images.SetKeyName(0, "");

            // 
			// cBFilter
			// 
			this.cBFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cBFilter.DropDownWidth = 138;
			this.cBFilter.Location = new System.Drawing.Point(310, 3);
			this.cBFilter.MaxDropDownItems = 20;
			this.cBFilter.Name = "cBFilter";
			this.cBFilter.Size = new System.Drawing.Size(144, 21);
			this.cBFilter.TabIndex = 15;
			this.cBFilter.SelectedIndexChanged += new System.EventHandler(this.cBFilter_SelectedIndexChanged);

            // 
            // lbVersionInfo
            // 
            this.lbVersionInfo.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.lbVersionInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbVersionInfo.Location = new System.Drawing.Point(715, 3);
            this.lbVersionInfo.Name = "lbVersionInfo";
            this.lbVersionInfo.Size = new System.Drawing.Size(90, 18);
            this.lbVersionInfo.TabIndex = 16;
            this.lbVersionInfo.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lbSimulate
            // 
            this.lbSimulate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbSimulate.ForeColor = System.Drawing.Color.Red;
            this.lbSimulate.Location = new System.Drawing.Point(208, 3);
            this.lbSimulate.Name = "lbSimulate";
            this.lbSimulate.Size = new System.Drawing.Size(94, 19);
            this.lbSimulate.TabIndex = 17;
            this.lbSimulate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SplitContainer
            // 
            this.SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitContainer.Location = new System.Drawing.Point(0, 28);
            this.SplitContainer.Name = "SplitContainer";
            this.SplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // SplitContainer.Panel1
            // 
            this.SplitContainer.Panel1.Controls.Add(this.pApplication);
            this.SplitContainer.Panel1MinSize = 100;
            // 
            // SplitContainer.Panel2
            // 
            this.SplitContainer.Panel2.Controls.Add(this.pOnline);
            this.SplitContainer.Panel2MinSize = 80;
            this.SplitContainer.Size = new System.Drawing.Size(900, 551);
            this.SplitContainer.SplitterDistance = 444;
            this.SplitContainer.TabIndex = 18;
            // 
            // excelTrackBarSizeControl
            // 
            this.excelTrackBarSizeControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.excelTrackBarSizeControl.Location = new System.Drawing.Point(554, 397);
            this.excelTrackBarSizeControl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.excelTrackBarSizeControl.Name = "excelTrackBarSizeControl";
            this.excelTrackBarSizeControl.Size = new System.Drawing.Size(328, 28);
            this.excelTrackBarSizeControl.TabIndex = 10;
            // 
            // formStateSaver
            // 
            this.formStateSaver.CData = null;
            this.formStateSaver.FormToSave = this;
            this.formStateSaver.Location = new System.Drawing.Point(772, 21);
            this.formStateSaver.Name = "formStateSaver";
            this.formStateSaver.Size = new System.Drawing.Size(75, 23);
            this.formStateSaver.TabIndex = 1;
            this.formStateSaver.Text = "formStateSaver";
            // 
            // ZENMEZOAppl
            //
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(900, 610);
			this.Controls.Add(this.SplitContainer);
            this.Controls.Add(this.lbVersionInfo);
            this.Controls.Add(this.lbSimulate);
            this.Controls.Add(this.cBFilter);
            this.Controls.Add(this.lbLogo);
            this.Controls.Add(this.pTestControl);
            this.Controls.Add(this.cBVersion);
            this.Controls.Add(this.toolBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Controls.Add(this.MenuBar);
            this.MainMenuStrip = this.MenuBar;
            this.MinimumSize = new System.Drawing.Size(740, 480);
            this.Name = "ZENMEZOAppl";
            this.Text = "ApplicationTitle";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ZENMEZOAppl_Closing);
            this.pOnline.ResumeLayout(false);
            this.gBDescription.ResumeLayout(false);
            this.gBDescription.PerformLayout();
            this.pApplication.ResumeLayout(false);
            this.SplitContainer.Panel1.ResumeLayout(false);
            this.SplitContainer.Panel2.ResumeLayout(false);
            this.SplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Both calls must happen before the first window is created.
            // SetCompatibleTextRenderingDefault(true) makes the controls draw their text with
            // GDI+.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(true);

            ZENMEZOAppl zenmezoForm;
            // Only the first argument is used. It may be a project file, a plotter file, or the
            // keyword SIMULATE or TRACER, which the constructor interprets.
            if (args.Length == 0)
            {
                zenmezoForm = new ZENMEZOAppl("");
            }
            else
            {
                zenmezoForm = new ZENMEZOAppl(args[0]);
            }

            Application.Run(zenmezoForm);
        }

        #region Firmware-Update

        // ------------------------------------------------------------------
        //   Firmware-Update
        // ------------------------------------------------------------------
        private void SetupFirmwareUpdateMenu()
        {
            // Added at runtime after the designer items of the Online menu, preceded by a
            // separator. The activation item starts hidden, and SetAppState shows it once a locked
            // app is reported.
            this.MI_FirmwareUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_FirmwareUpdate.Name = "MI_FirmwareUpdate";
            this.MI_FirmwareUpdate.Text = "FirmwareUpdate";
            this.MI_FirmwareUpdate.Click += new System.EventHandler(this.MI_FirmwareUpdate_Click);
            DormeVex.Controls.ZenmezoModernLook.SetIcon(this.MI_FirmwareUpdate, "firmware");

            // Unterhalb Upload/Download einfügen
            this.MI_Online.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
            this.MI_Online.DropDownItems.Add(this.MI_FirmwareUpdate);

            this.MI_AppActivate = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_AppActivate.Name = "MI_AppActivate";
            this.MI_AppActivate.Text = "AppActivate";
            this.MI_AppActivate.Visible = false;
            this.MI_AppActivate.Click += new System.EventHandler(this.MI_AppActivate_Click);
            this.MI_Online.DropDownItems.Add(this.MI_AppActivate);
        }

        /// <summary>App-Kennung und Aktivierungszustand vom Monitor übernehmen, ohne dass hier eine gerade genutzte Leitung erneut geöffnet wird.</summary>
        public void SetAppState(string app, string activ)
        {
            // Null arguments are stored as "". The menu item is visible only for a real app number
            // (not null, "" or "0") whose state is not "1". For example app "3" with activ "0"
            // shows it, while activ "1" or app "0" hides it.
            if (this.cData != null) { this.cData.AppNumber = app == null ? "" : app; this.cData.AppActive = activ == null ? "" : activ; }
            if (this.MI_AppActivate != null) this.MI_AppActivate.Visible = app != null && app != "" && app != "0" && activ != "1";
        }

        private string AT(string key, string en, string de, string fr)
        {
            // Same fallback as HT: any exception while reaching the translation, such as cData
            // still being null, returns the German text.
            try { return this.cData.translationZENMEZO.Text(key, en, de, fr); } catch (Exception) { return de; }
        }

        private void MI_AppActivate_Click(object sender, EventArgs e)
        {
            // der Monitor hielte die Leitung zu dieser Zeit noch geöffnet
            this.cData.threadMonitor.StopSequence();
            // The monitor dialog is closed as well, because the port is reopened below with its
            // own parameters.
            this.cData.dlgFrmMonitor.CloseMonitor();

            string code = AskAppCode();
            // A cancelled dialog returns null and the handler stops. The monitor sequence stopped
            // above is not started again here.
            if (code == null) return;

            string msg;
            bool ok = false;
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // The port is closed first so that SetPortParameter works on a closed line, then
                // opened with the same arguments as the terminal and update handlers use.
                this.cData.HCSCOM.Close();
                this.cData.HCSCOM.SetPortParameter(this.cData.ComPort, 19200, 0, 8, 0);
                if (!this.cData.HCSCOM.bOpen())
                {
                    // The "PortOpen" translation is a format string that receives the port name as
                    // {0}.
                    msg = string.Format(this.cData.translationZENMEZO.TranslateText("PortOpen"), this.cData.ComPort);
                }
                else
                {
                    byte b = 0;
                    // Drains any bytes still waiting in the input. Otherwise an old "!ok" already
                    // in the buffer could be taken as the answer to this request.
                    while (this.cData.HCSCOM.bReadByte(ref b)) { }

                    // The request is plain ASCII ending in a carriage return; for code "433" the
                    // bytes sent are "@activ 433\r".
                    byte[] req = System.Text.Encoding.ASCII.GetBytes("@activ " + code + "\r");
                    this.cData.HCSCOM.bWriteRaw(req, req.Length);

                    // Quittung "!ok" abwarten
                    System.Text.StringBuilder rx = new System.Text.StringBuilder();
                    // Polls for up to 5000 ms. Each pass reads all available bytes into rx as
                    // characters, then sleeps 20 ms. The wait ends as soon as "!ok" appears
                    // anywhere in the collected text, even if it was split over several reads.
                    DateTime deadline = DateTime.Now.AddMilliseconds(5000);
                    while (DateTime.Now < deadline && rx.ToString().IndexOf("!ok") < 0)
                    {
                        while (this.cData.HCSCOM.bReadByte(ref b)) rx.Append((char)b);
                        System.Threading.Thread.Sleep(20);
                    }
                    if (rx.ToString().IndexOf("!ok") < 0)
                    {
                        msg = AT("AppActivateNoAnswer", "The device did not confirm the code.", "Das Gerät hat den Code nicht bestätigt.", "Le composant n'a pas confirmé le code.");
                    }
                    else
                    {
                        // After the acknowledgement the state is queried only after a fixed 2.2 s
                        // pause. QueryAppState updates cData.AppActive: "1" counts as success, "0"
                        // as refused, and an empty value leads to the LED hint instead.
                        System.Threading.Thread.Sleep(2200);
                        this.cData.Comm.QueryAppState();
                        ok = this.cData.AppActive == "1";
                        if (this.cData.AppActive == "")
                            msg = AT("AppActivateSentNoState", "The code has been sent. This firmware does not report the activation state: please check the Enable LED (no longer flashing = activated).", "Der Code wurde gesendet. Diese Firmware meldet den Aktivierungszustand nicht: bitte an der Enable-LED prüfen (blinkt nicht mehr = freigeschaltet).", "Le code a été envoyé. Ce firmware n'indique pas l'état d'activation : vérifier la LED Enable (ne clignote plus = activé).");
                        else
                            msg = ok
                                ? AT("AppActivateDone", "The app has been activated.", "Die App ist freigeschaltet.", "L'application est activée.")
                                : AT("AppActivateFailed", "The activation code was not accepted (Activ: 0). Please check the code.", "Der Aktivierungscode wurde nicht angenommen (Activ: 0). Bitte Code prüfen.", "Le code d'activation n'a pas été accepté (Activ : 0). Veuillez vérifier le code.");
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception replaces the message with its own text, and ok stays false, so the
                // warning icon is used.
                msg = ex.Message;
            }
            finally
            {
                // The port is closed on every path, including when it could not be opened or when
                // QueryAppState threw.
                this.cData.HCSCOM.Close();
                this.Cursor = Cursors.Default;
            }
            // The menu item text doubles as the message box title.
            MessageBox.Show(this, msg, this.MI_AppActivate.Text, MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Werkscode für das geladene Paket, aus Seriennummer und App-Kennung.
        /// -1, wenn keine Zuordnung möglich ist (kein passendes Passwort, keine gültige App-Kennung oder Seriennummer).
        /// </summary>
        private int FactoryAppCode()
        {
            // Returns a code only when three checks pass: the configured boot password hashes to
            // FACTORY_PW_SHA256, the app number parses to 1 through 255, and the serial number
            // parses to 0 through 65534. Any failed check or exception gives -1, and AskAppCode
            // then leaves the field empty.
            try
            {
                string pw = this.cData.applConfig == null ? "" : this.cData.applConfig.bootPw;
                if (string.IsNullOrEmpty(pw)) return -1;
                byte[] pwHash = new System.Security.Cryptography.SHA256Managed().ComputeHash(System.Text.Encoding.UTF8.GetBytes(pw));
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Lower-case "x2" formatting matches the stored constant exactly. The comparison
                // is case-sensitive, so the constant must stay lower-case hex.
                foreach (byte by in pwHash) sb.Append(by.ToString("x2"));
                if (sb.ToString() != FACTORY_PW_SHA256) return -1;

                int app, serial;
                // "0", "256" and non-numeric text all return -1. For example "12" passes with app
                // = 12.
                if (!(int.TryParse(this.cData.AppNumber, out app) && app > 0) || app > 255) return -1;
                // 65535 is rejected because the test is >= 0xFFFF, so the highest accepted serial
                // number is 65534.
                if (!(int.TryParse(this.cData.SerialNo, out serial) && serial >= 0) || serial >= 0xFFFF) return -1;
                return AppCodeFor(app, serial);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Aktivierungscode (höchstens 4-stellig) aus App-Kennung und Seriennummer.</summary>
        private static int AppCodeFor(int app, int serial)
        {
            // Worked example for app 1 and serial 100: key = 100 + 11 = 111, so kHi = 0 and kLo =
            // 111, kLoT = 1, kLoO = 11. The result is 111 + 11 + 200 + 111 + 0 + 0 = 433. The
            // terms never exceed 255, 25, 1800, 255, 25 and 9, so the sum stays below 2400 and the
            // code has at most four digits.
            int key = (serial + app * 11) & 0xFFFF;
            int kHi = key / 256, kHiT = kHi / 10, kHiO = kHi % 10;
            int kLo = key % 256, kLoT = kLo % 10, kLoO = kLo / 10;
            return (kLo + kLoO + kLoT * 200 + kLo + kHiT + kHiO) % 10000;
        }

        /// <summary>
        /// Abfrage des Aktivierungscodes.
        /// </summary>
        /// <returns>Den eingegebenen Code oder null, wenn der Dialog abgebrochen wurde.</returns>
        private string AskAppCode()
        {
            // Builds a modal dialog in code that shows the device type, app number and serial
            // number and asks for the code. It returns the trimmed text on OK and null on Cancel,
            // Escape or closing the window.
            using (Form dlg = new Form())
            {
                dlg.Text = AT("FwUpdActivationTitle", "Activation code", "Aktivierungscode", "Code d'activation");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.ClientSize = new System.Drawing.Size(440, 214);

                Label info = new Label();
                info.Text = AT("FwUpdActivationHint", "Request the activation code from ZENMEZO, stating the App identifier and the serial number.", "Den Aktivierungscode bei ZENMEZO anfragen, dabei App-Kennung und Seriennummer angeben.", "Demander le code d'activation à ZENMEZO en indiquant l'identifiant App et le numéro de série.");
                info.SetBounds(12, 12, 416, 36);
                Label lDev = new Label();
                lDev.Text = this.cData.Type;
                lDev.AutoEllipsis = true;
                lDev.SetBounds(12, 52, 416, 18);
                Label lApp = new Label();
                lApp.Text = AT("FwUpdAppIdentifier", "App identifier:", "App-Kennung:", "Identifiant App :") + "   " + this.cData.AppNumber;
                lApp.Font = new Font(dlg.Font, FontStyle.Bold);
                lApp.SetBounds(12, 74, 300, 20);
                Label lSer = new Label();
                lSer.Text = AT("FwUpdSerialNumber", "Serial number:", "Seriennummer:", "Numéro de série :") + "   " + this.cData.SerialNo;
                lSer.Font = new Font(dlg.Font, FontStyle.Bold);
                lSer.SetBounds(12, 96, 300, 20);
                Button copyBtn = new Button();
                copyBtn.Text = AT("FwUpdCopy", "Copy", "Kopieren", "Copier");
                copyBtn.SetBounds(338, 82, 90, 26);
                // Puts the three lines (device type, app line, serial line) on the clipboard
                // separated by CRLF. Clipboard errors are swallowed, so the button then does
                // nothing.
                copyBtn.Click += delegate
                {
                    try { System.Windows.Forms.Clipboard.SetText(lDev.Text + "\r\n" + lApp.Text + "\r\n" + lSer.Text); }
                    catch (Exception) { }
                };
                Label codeLabel = new Label();
                codeLabel.Text = AT("FwUpdActivationCodeLabel", "Activation code:", "Aktivierungscode:", "Code d'activation :");
                codeLabel.SetBounds(12, 136, 150, 20);
                TextBox codeBox = new TextBox();
                // MaxLength 5 allows up to 99999 to be typed. The OK handler narrows the range to
                // 0 through 65535.
                codeBox.MaxLength = 5;
                codeBox.SetBounds(170, 133, 100, 22);
                Label hint = new Label();
                hint.SetBounds(280, 136, 150, 20);
                // When the factory code can be computed it is pre-filled and marked in green.
                // Otherwise the field and the hint stay empty.
                int factory = this.FactoryAppCode();
                if (factory >= 0)
                {
                    codeBox.Text = factory.ToString();
                    hint.Text = AT("AppActivateFactoryProposal", "(factory proposal)", "(Vorschlag Werk)", "(proposition usine)");
                    hint.ForeColor = System.Drawing.Color.DarkGreen;
                }
                Button ok = new Button();
                ok.Text = this.cData.translationZENMEZO.TranslateText("OK");
                ok.SetBounds(242, 176, 90, 28);
                Button cancel = new Button();
                cancel.Text = this.cData.translationZENMEZO.TranslateText("Cancel");
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(338, 176, 90, 28);
                // The OK button has no DialogResult of its own. The dialog closes only when this
                // handler sets DialogResult.OK after the check, so invalid input keeps it open.
                // AcceptButton routes Enter through the same check.
                ok.Click += delegate
                {
                    uint val;
                    // uint.TryParse rejects signs, letters and empty text. For example "70000"
                    // parses but exceeds 0xFFFF and is refused, while "433" passes.
                    if (!uint.TryParse(codeBox.Text.Trim(), out val) || val > 0xFFFF)
                    {
                        MessageBox.Show(dlg, AT("FwUpdActivationCodeInvalid", "Please enter a number (0 to 65535).", "Bitte eine Zahl eingeben (0 bis 65535).", "Veuillez saisir un nombre (0 à 65535)."), dlg.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        codeBox.Focus();
                        return;
                    }
                    dlg.DialogResult = DialogResult.OK;
                };

                dlg.Controls.AddRange(new Control[] { info, lDev, lApp, lSer, copyBtn, codeLabel, codeBox, hint, ok, cancel });
                dlg.AcceptButton = ok;
                dlg.CancelButton = cancel;
                // Focus is set on Shown because the text box cannot take focus before the dialog
                // is visible.
                dlg.Shown += delegate { codeBox.Focus(); };
                // The text is returned rather than the parsed number, so leading zeros are kept; "
                // 0433 " becomes "0433" and is sent that way.
                return dlg.ShowDialog(this) == DialogResult.OK ? codeBox.Text.Trim() : null;
            }
        }

        private void MI_FirmwareUpdate_Click(object sender, EventArgs e)
        {
            // Der Hintergrund-Monitor und ein offener Monitor-Dialog dürfen die
            // serielle Leitung nicht mitbenutzen.
            this.cData.threadMonitor.StopSequence();
            this.cData.dlgFrmMonitor.CloseMonitor();

            // The app number from before the update is kept. If the update is not reported as
            // successful, the state is checked again when either the old or the current app number
            // is known.
            string prvApp = this.cData.AppNumber;
            bool ok = false;
            using (DormeVex.Forms.FrmFirmwareUpdate dlg = new DormeVex.Forms.FrmFirmwareUpdate(this.cData))
            {
                dlg.ShowDialog(this);
                ok = dlg.UpdateSucceeded;
            }

            // Leitung freigeben, danach den Zustand der Anwendung prüfen
            this.cData.HCSCOM.Close();
            // Only a reported success triggers the full refresh with a parameter upload. Otherwise
            // only the app state is queried.
            if (ok) this.RefreshAfterUpdate();
            else if (!string.IsNullOrEmpty(this.cData.AppNumber) || !string.IsNullOrEmpty(prvApp)) this.CheckAppAfterUpdate();
        }

        /// <summary>
        /// Nach erfolgreichem Update auf die Anwendung warten, sichtbare
        /// Parameter neu abfragen und - falls die Anwendung gesperrt ist -
        /// zur Aktivierung aufrufen.
        /// </summary>
        private void RefreshAfterUpdate()
        {
            // cData.AppNumber and AppActive are cleared first, so any non-empty value after a
            // query must come from the restarted device.
            this.Cursor = Cursors.WaitCursor;
            bool connected = false;
            try
            {
                this.cData.AppActive = "";
                this.cData.AppNumber = "";
                // Each attempt closes and reopens the port, waits 300 ms and queries the app
                // state. Failed attempts wait another 700 ms, so roughly one attempt per second is
                // made within the 12 s limit. An exception ends the loop silently, leaving
                // connected false.
                DateTime deadline = DateTime.Now.AddMilliseconds(12000);
                while (DateTime.Now < deadline)
                {
                    this.cData.HCSCOM.Close();
                    this.cData.HCSCOM.SetPortParameter(this.cData.ComPort, 19200, 0, 8, 0);
                    if (this.cData.HCSCOM.bOpen())
                    {
                        System.Threading.Thread.Sleep(300);
                        this.cData.Comm.QueryAppState(true);
                        if (this.cData.AppNumber != "" || this.cData.AppActive != "")
                        {
                            connected = true;
                            break;
                        }
                    }
                    System.Threading.Thread.Sleep(700);
                    // The loop runs on the UI thread. DoEvents keeps the window painting and
                    // responsive during the up to 12 s wait.
                    Application.DoEvents();
                }
            }
            catch (Exception) { }
            finally
            {
                this.cData.HCSCOM.Close();
                // Online mode is switched off together with closing the port. The upload below
                // then has to open its own connection.
                this.cData.OnlineModus = false;
                this.Cursor = Cursors.Default;
            }
            if (connected)
            {
                // sichtbare Parameter der aktuellen Ansicht neu von der Anwendung holen
                this.cData.Comm.UploadParameterList(true, true);
                // Called only after a successful reconnect, so the activation prompt appears only
                // when the device actually answered.
                this.OfferAppActivation();
            }
        }

        /// <summary>
        /// Aktivierungsfrage für die Kundenanwendung, außerhalb des Firmware-Update-Assistenten.
        /// </summary>
        private void OfferAppActivation()
        {
            // Only an app reported as locked ("0") triggers the prompt. An empty AppActive, from
            // firmware that does not report its state, does not. BeginInvoke defers the dialog
            // until the current handler has returned to the message loop.
            if (this.cData.AppNumber != "" && this.cData.AppNumber != "0" && this.cData.AppActive == "0")
                this.BeginInvoke((MethodInvoker)delegate { this.MI_AppActivate_Click(this, EventArgs.Empty); });
        }

        /// <summary>
        /// Zustand der Anwendung abfragen, wenn das Update nicht als erfolgreich
        /// gemeldet wurde, und bei gesperrter Anwendung zur Aktivierung aufrufen.
        /// </summary>
        private void CheckAppAfterUpdate()
        {
            // Same polling loop as RefreshAfterUpdate, but without a parameter upload or a change
            // to online mode. The activation dialog is called directly instead of being deferred.
            this.Cursor = Cursors.WaitCursor;
            try
            {
                this.cData.AppActive = "";
                this.cData.AppNumber = "";
                DateTime deadline = DateTime.Now.AddMilliseconds(12000);
                while (DateTime.Now < deadline)
                {
                    this.cData.HCSCOM.Close();
                    this.cData.HCSCOM.SetPortParameter(this.cData.ComPort, 19200, 0, 8, 0);
                    if (this.cData.HCSCOM.bOpen())
                    {
                        System.Threading.Thread.Sleep(300);
                        this.cData.Comm.QueryAppState(true);
                        if (this.cData.AppNumber != "" || this.cData.AppActive != "") break;
                    }
                    System.Threading.Thread.Sleep(700);
                    Application.DoEvents();
                }
            }
            catch (Exception) { }
            finally
            {
                this.cData.HCSCOM.Close();
                this.Cursor = Cursors.Default;
            }
            if (this.cData.AppNumber != "" && this.cData.AppNumber != "0" && this.cData.AppActive == "0")
                this.MI_AppActivate_Click(this, EventArgs.Empty);
        }

        #endregion

        private void MI_Terminal_Click(object sender, EventArgs e)
        {
            // Periodische Monitor-/Background-Kommunikation darf keine
            // Terminalbytes lesen oder abschneiden.
            this.cData.threadMonitor.StopSequence();
            this.cData.dlgFrmMonitor.CloseMonitor();

            // The port parameters are set without closing the port first. The terminal dialog runs
            // modally on the open line, and the port is closed only after it returns.
            cData.HCSCOM.SetPortParameter(cData.ComPort, 19200, 0, 8, 0);;

			if (cData.HCSCOM.bOpen()) {
                cData.dlgFrmTerminal.StartPosition = FormStartPosition.CenterParent;
				cData.Comm.InitTerminal();
                cData.dlgFrmTerminal.ShowDialog();
                cData.HCSCOM.Close();
            } else {
                // The translated "PortOpen" text receives the port name.
                string txt = string.Format(cData.translationZENMEZO.TranslateText("PortOpen"), cData.ComPort);
                MessageBox.Show(this, txt, cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }

        private void MI_Interface_Click(object sender, EventArgs e)
        {
            cData.dlgFrmChoosePort.StartPosition = FormStartPosition.CenterParent;
            // The port list is refilled before every showing.
            cData.dlgFrmChoosePort.FillComboBox();
            cData.dlgFrmChoosePort.ShowDialog();
        }

        private void MI_Beenden_Click(object sender, EventArgs e)
        {
            // The initial Yes is overwritten at once. Exit happens when ExecuteQuitQuestion
            // returns Yes, either from the answer or because nothing was left unsaved.
            DialogResult dlgResult = DialogResult.Yes;
            dlgResult = ExecuteQuitQuestion();
            
            if (dlgResult == DialogResult.Yes)
            {
                Application.Exit();
            }
        }

        private DialogResult ExecuteQuitQuestion()
        {
            DialogResult dlgResult = DialogResult.Yes;
            // Without unsaved changes this returns Yes without asking. The question does not save
            // anything: Yes lets the caller quit or close, and No makes OnFormClosing cancel.
            if (cData.storeNecessary)
            {
                dlgResult = MessageBox.Show(this, cData.translationZENMEZO.TranslateText("SaveNecessary"),
                                        cData.translationZENMEZO.TranslateText("Question"),
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            return dlgResult;
        }
  
        private void MI_LANGUAGE_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            // The language index is the item's position in cMLanguage: 0 English, 1 German (or
            // Chinese, see SetLanguageIndex), 2 French, 3 the extra language. SetLanguageIndex
            // removes items only from the end, so the first positions never move.
            cData.translationZENMEZO.SetLanguage(cMLanguage.Items.IndexOf(menuItem));
            SetLegacyButtonText(cMLanguage.Items.IndexOf(menuItem));
            // The default plotter channel and axis items are rebuilt after every language change.
            cData.dlgPlotterForm.plotterSettings.CreateDefaultChannelAndAxisItems();
        }

        public void SetLanguageIndex(int index)
        {
            // Without extra languages in the configuration, the fourth menu item is removed. The
            // Count check makes repeated calls harmless once it is gone.
            if (cData.applConfig.addLanguages == "")
            {
                if (cMLanguage.Items.Count > 3)
                {
                    cMLanguage.Items.Remove(cMLanguage.Items[3]);
                }
            }
            else
            {
                string[] extraLanguages  =  cData.applConfig.addLanguages.Split(new char[] { ',' });
                if (extraLanguages.Length > 0)
                {
                    // Only "cs-CZ" is accepted as the first extra language. Any other value
                    // removes the item, reports the value and clears addLanguages, so later calls
                    // take the empty branch and do not show the error again.
                    if (extraLanguages[0].Trim() != "cs-CZ")
                    {
                        if (cMLanguage.Items.Count > 3)
                        {
                            cMLanguage.Items.Remove(cMLanguage.Items[3]);
                            MessageBox.Show(string.Format("Unknown language definition: \"{0}\"\nExpected: \"cs-CZ\"", extraLanguages[0]),
                                            "Error in Application.config");
                            cData.applConfig.addLanguages = "";
                        }
                    }
                }
            }

            // The Chinese build renames the second item and cuts the menu down to its first two
            // entries, so only indices 0 and 1 can be chosen.
            if (cData.chineseVersion)
            {
                this.MI_GERMAN.Text = "Chinese";
                while (cMLanguage.Items.Count > 2)
                {
                    cMLanguage.Items.Remove(cMLanguage.Items[cMLanguage.Items.Count - 1]);
                }
            }

            // Maps the language index to an image position for the language button: 0 → 6, 1 → 7
            // (13 for the Chinese build), 2 → 8, 3 → 12. Any other index uses 6.
            switch (index)
            {
                case 0:
                    TB_LANGUAGE.ImageIndex = 6;
                    break;

                case 1:
                    if (cData.chineseVersion)
                    {
                        TB_LANGUAGE.ImageIndex = 13;
                    }
                    else
                    {
                        TB_LANGUAGE.ImageIndex = 7;
                    }
                    break;

                case 2:
                    TB_LANGUAGE.ImageIndex = 8;
                    break;

                case 3:
                    TB_LANGUAGE.ImageIndex = 12;
                    break;

                default:
                    TB_LANGUAGE.ImageIndex = 6;
                    break;
            }

        }
        
        private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Wenn es schon eine Markierung gibt, diese aufheben und dann die den Eintrag neu markieren.
            if (treeView.SelectedNode == null) return;
            // Resetting the colours of the old node before the selection moves keeps exactly one
            // node highlighted.
            treeView.SelectedNode.BackColor = System.Drawing.Color.White;
            treeView.SelectedNode.ForeColor = System.Drawing.Color.Black;
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Markierung auf den selektierten Eintrag setzen
            if (treeView.SelectedNode == null) return;
            treeView.SelectedNode.BackColor = System.Drawing.Color.DodgerBlue;
            treeView.SelectedNode.ForeColor = System.Drawing.Color.White;

            int oldColumn = cData.ParType;
            // BuildNewTree stores the parameter column number in each child's ImageIndex. The root
            // node has no parent and maps to -1. The list is reloaded only when the column
            // actually changed, for example when moving from column 5 to column 2.
            cData.ParType = (int)treeView.SelectedNode.ImageIndex;
            if (treeView.SelectedNode.Parent == null) cData.ParType = -1;

            if (oldColumn != cData.ParType) cData.ParamList.AddItemsToList(cData.ParType, false);
            // The null sender forces the zoom layout, so the new list rows get the current font
            // and column widths.
            ExcelTrackBarOnScroll(null, EventArgs.Empty);
        }
        
        /// <summary>
        /// Wraps every parameter edit (double-click, Enter key, context menu) in a history step.
        /// The snapshot taken before the edit and whether DownloadCount changed during it are
        /// passed to History.Record, so the history knows if the device was written.
        /// </summary>
        private void lVParameter_DoubleClick(object sender, EventArgs e)
        {
            string[] sjBefore = null;
            int countBefore = 0;
            // If taking the snapshot fails, sjBefore stays null and the edit still runs, but it is
            // not recorded.
            try { sjBefore = cData.History.Snapshot(); countBefore = cData.Comm.DownloadCount; } catch (Exception) { sjBefore = null; }
            try
            {
                lVParameter_DoubleClickInner(sender, e);
            }
            finally
            {
                // Recording runs in finally, so an edit dialog that throws still produces a
                // history entry for whatever changed before the exception.
                if (sjBefore != null)
                {
                    cData.History.Record(sjBefore, cData.Comm.DownloadCount != countBefore);
                }
                UpdateHistoryButtons();
            }
        }

        /// <summary>
        /// Änderungsverlauf: im Haupttoolbar hinter "Download"
        /// </summary>
        private void SetupHistory()
        {
            // Creates undo, redo and history buttons with drawn icons. They go straight after
            // TB_DOWNLOAD; if TB_DOWNLOAD sits at index 4, the separator lands at 5 and the three
            // buttons at 6 to 8.
            this.TB_UNDO = new System.Windows.Forms.ToolStripButton();
            this.TB_UNDO.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TB_UNDO.Image = DrawHistoryIcon(0);
            this.TB_UNDO.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TB_UNDO.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.TB_UNDO.Enabled = false;
            // The click handlers call the same methods as Ctrl+Z and Ctrl+Y, which check CanUndo
            // and CanRedo themselves.
            this.TB_UNDO.Click += new System.EventHandler(delegate { HistoryUndo(); });

            this.TB_REDO = new System.Windows.Forms.ToolStripButton();
            this.TB_REDO.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TB_REDO.Image = DrawHistoryIcon(1);
            this.TB_REDO.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TB_REDO.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.TB_REDO.Enabled = false;
            this.TB_REDO.Click += new System.EventHandler(delegate { HistoryRedo(); });

            this.TB_HISTORY = new System.Windows.Forms.ToolStripButton();
            this.TB_HISTORY.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TB_HISTORY.Image = DrawHistoryIcon(2);
            this.TB_HISTORY.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TB_HISTORY.Margin = new System.Windows.Forms.Padding(1, 1, 1, 1);
            this.TB_HISTORY.Click += new System.EventHandler(delegate { ShowHistory(); });

            int at = this.toolBar.Items.IndexOf(this.TB_DOWNLOAD);
            // If TB_DOWNLOAD is not found, at becomes the last index and the new items are
            // appended at the end.
            if (at < 0) at = this.toolBar.Items.Count - 1;
            this.toolBar.Items.Insert(at + 1, new System.Windows.Forms.ToolStripSeparator());
            this.toolBar.Items.Insert(at + 2, this.TB_UNDO);
            this.toolBar.Items.Insert(at + 3, this.TB_REDO);
            this.toolBar.Items.Insert(at + 4, this.TB_HISTORY);
        }

        /// <summary>
        /// Draws a 24x24 icon in code: kind 2 a clock (circle plus two hands from the centre
        /// 12,12), kind 0 an arc with a left arrowhead, and any other value the mirrored redo arrow
        /// at x = 21.
        /// </summary>
        private static Bitmap DrawHistoryIcon(int kind)
        {
            // kind: 0=Rückgängig, 1=Wiederholen, 2=Verlauf
            Bitmap bmp = new Bitmap(24, 24);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                Color ocean = Color.FromArgb(0x0F, 0x6C, 0xBD);
                using (Pen pen = new Pen(ocean, 2.6f))
                using (System.Drawing.SolidBrush br = new System.Drawing.SolidBrush(ocean))
                {
                    if (kind == 2)
                    {
                        g.DrawEllipse(pen, 3, 3, 18, 18);
                        g.DrawLine(pen, 12, 7, 12, 12);
                        g.DrawLine(pen, 12, 12, 16, 15);
                    }
                    else
                    {
                        bool undo = kind == 0;
                        if (undo) g.DrawArc(pen, 6, 6, 14, 12, 270f, 200f);
                        else      g.DrawArc(pen, 4, 6, 14, 12, 70f, 200f);
                        PointF[] arrow = undo
                            ? new PointF[] { new PointF(3, 7), new PointF(11, 2.5f), new PointF(11, 11.5f) }
                            : new PointF[] { new PointF(21, 7), new PointF(13, 2.5f), new PointF(13, 11.5f) };
                        g.FillPolygon(br, arrow);
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// Returns the translation for key with the three given defaults. Any exception, for
        /// example while cData is still null, returns the German text.
        /// </summary>
        private string HT(string key, string en, string de, string fr)
        {
            try { return cData.translationZENMEZO.Text(key, en, de, fr); }
            catch (Exception) { return de; }
        }

        private void UpdateHistoryButtons()
        {
            // Does nothing until both the buttons and cData exist, so early calls are harmless.
            if (TB_UNDO == null || cData == null) return;
            if (!historyEventSet)
            {
                historyEventSet = true;
                // After this single subscription, every History change updates the buttons,
                // including changes made from FrmHistory.
                cData.History.Changed += new System.EventHandler(delegate { UpdateHistoryButtons(); });
            }
            DormeVex.Data.ParamHistoryStep nextUndo = cData.History.NextUndo;
            DormeVex.Data.ParamHistoryStep nextRedo = cData.History.NextRedo;
            TB_UNDO.Enabled = nextUndo != null;
            TB_REDO.Enabled = nextRedo != null;
            // The tooltip names the next step. For example, with a pending step it reads "Undo
            // (Strg+Z):  " followed by that step's Summary, and with none only "Undo (Strg+Z)".
            TB_UNDO.ToolTipText = HT("HistUndo", "Undo", "Rückgängig", "Annuler") + " (Strg+Z)" + (nextUndo != null ? ":  " + nextUndo.Summary : "");
            TB_REDO.ToolTipText = HT("HistRedo", "Redo", "Wiederholen", "Rétablir") + " (Strg+Y)" + (nextRedo != null ? ":  " + nextRedo.Summary : "");
            TB_HISTORY.ToolTipText = HT("HistTitle", "Change history", "Änderungsverlauf", "Historique des modifications") + " ...";
        }

        /// <summary>
        /// Oberfläche nach Rücksetzen / Vorwärts / Verlauf-Auswahl neu aufbauen.
        /// </summary>
        private void HistoryAfterApply(bool ok)
        {
            // ok is false when the values could not be written to the device. The dataset itself
            // has already been changed, which is what the message tells the user.
            if (!ok)
            {
                MessageBox.Show(this,
                    HT("HistCardFail", "The values could not be written to the card. The dataset was changed.", "Die Werte konnten nicht in die Karte geschrieben werden. Der Datensatz wurde geändert.", "Les valeurs n'ont pas pu être écrites dans la carte. Le jeu de données a été modifié."),
                    "Info", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // The list for the current column is reloaded so that it shows the restored values.
            // Errors while reloading are ignored so that the buttons are still updated.
            try { cData.ParamList.AddItemsToList(cData.ParType, false); }
            catch (Exception) { }
            UpdateHistoryButtons();
        }

        private void HistoryUndo()
        {
            // Undo also runs from Ctrl+Z, so the CanUndo guard keeps an empty history from doing
            // anything.
            if (cData == null || !cData.History.CanUndo) return;
            HistoryAfterApply(cData.History.Undo(this));
        }

        private void HistoryRedo()
        {
            if (cData == null || !cData.History.CanRedo) return;
            HistoryAfterApply(cData.History.Redo(this));
        }

        private void ShowHistory()
        {
            if (cData == null) return;
            using (DormeVex.Forms.FrmHistory dlg = new DormeVex.Forms.FrmHistory(cData))
            {
                dlg.ShowDialog(this);
                // The list is reloaded only when the dialog reports changed values. The buttons
                // are refreshed in every case, because the dialog may have moved the history
                // position.
                if (dlg.ValuesChanged) HistoryAfterApply(true);
            }
            UpdateHistoryButtons();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Ctrl+Z and Ctrl+Y act on the parameter history everywhere except in text boxes and
            // combo boxes, which keep their own editing keys. The keys are consumed even when
            // nothing can be undone. Ctrl+Shift+Z does not match, because keyData then also
            // contains Shift.
            if (!(this.ActiveControl is TextBoxBase) && !(this.ActiveControl is ComboBox))
            {
                if (keyData == (Keys.Z | Keys.Control)) { HistoryUndo(); return true; }
                if (keyData == (Keys.Y | Keys.Control)) { HistoryRedo(); return true; }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private string TypeHintText()
        {
            // Three translated paragraphs joined with blank lines, shown by ShowTypeHint.
            return HT("TypeHint_1",
                      "To communicate with a device you do NOT need to select the exact type or variant (DMA, DAC, DAP ...).",
                      "Zur Kommunikation mit einem Gerät müssen Sie KEINEN genauen Typ bzw. keine Variante (DMA, DAC, DAP ...) auswählen.",
                      "Pour communiquer avec un appareil, il n'est PAS nécessaire de sélectionner le type ou la variante exacte (DMA, DAC, DAP ...).")
                 + "\n\n" + HT("TypeHint_2",
                      "Simply connect the device, select the COM port and choose Upload from device - type and version are detected automatically.",
                      "Einfach das Gerät anschließen, den COM-Port wählen und Upload vom Gerät ausführen - Typ und Version werden automatisch erkannt.",
                      "Raccordez simplement l'appareil, choisissez le port COM et lancez Upload depuis l'appareil - le type et la version sont détectés automatiquement.")
                 + "\n\n" + HT("TypeHint_3",
                      "Selecting type/version here is only needed to create or edit a dataset without a device.",
                      "Die Auswahl von Typ/Version ist nur nötig, um ohne Gerät einen Datensatz anzulegen oder zu bearbeiten.",
                      "La sélection du type/de la version n'est nécessaire que pour créer ou modifier un jeu de données sans appareil.");
        }

        private void SetupTypeHint()
        {
            // leicht verzögerter Tooltip an Typ/Variante, Dauerhinweis beim ersten Wechsel
            try
            {
                // The tooltip is owned by components, which InitializeComponent created, so it is
                // disposed with the form. The tip appears after 600 ms and stays for up to 20 s.
                System.Windows.Forms.ToolTip tip = new System.Windows.Forms.ToolTip(this.components ?? new System.ComponentModel.Container());
                tip.AutoPopDelay = 20000;
                tip.InitialDelay = 600;
                tip.SetToolTip(cBFilter, HT("TypeHintShort",
                    "Not needed for communication: connect device, select COM port, Upload - type/version are detected automatically.",
                    "Für die Kommunikation nicht nötig: Gerät anschließen, COM-Port wählen, Upload - Typ/Version werden automatisch erkannt.",
                    "Inutile pour la communication : raccorder l'appareil, choisir le port COM, Upload - type/version détectés automatiquement."));
                tip.SetToolTip(cBVersion, tip.GetToolTip(cBFilter));
                // SelectionChangeCommitted fires only on changes made by the user, not when code
                // sets SelectedItem. Startup, plotter files and RefreshFilterLists therefore never
                // open the hint.
                cBFilter.SelectionChangeCommitted += new System.EventHandler(delegate { ShowTypeHint(); });
                cBVersion.SelectionChangeCommitted += new System.EventHandler(delegate { ShowTypeHint(); });
            }
            catch (Exception) { }
        }

        private void ShowTypeHint()
        {
            if (typeHintShown || cData == null) return;
            // The flag is set before the setting is checked, so a disabled hint still counts as
            // shown for this run.
            typeHintShown = true;
            if (DormeVex.Data.UserSettings.Get("Hint.TypeSelect", "1") == "0") return;

            using (Form dlg = new Form())
            {
                dlg.Text = HT("TypeHintTitle", "Note", "Hinweis", "Remarque");
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.MinimizeBox = false;
                dlg.MaximizeBox = false;
                dlg.ShowInTaskbar = false;
                dlg.ClientSize = new System.Drawing.Size(520, 210);
                Label text = new Label();
                text.Location = new System.Drawing.Point(14, 12);
                text.Size = new System.Drawing.Size(492, 140);
                text.Text = TypeHintText();
                CheckBox noMore = new CheckBox();
                noMore.Location = new System.Drawing.Point(14, 170);
                noMore.Size = new System.Drawing.Size(320, 24);
                noMore.Text = HT("TypeHintDontShow", "Do not show this note again", "Diesen Hinweis nicht mehr anzeigen", "Ne plus afficher cette remarque");
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.Location = new System.Drawing.Point(420, 168);
                ok.Size = new System.Drawing.Size(86, 28);
                dlg.Controls.Add(text);
                dlg.Controls.Add(noMore);
                dlg.Controls.Add(ok);
                dlg.AcceptButton = ok;
                dlg.ShowDialog(this);
                // Ticking the box writes "0" to "Hint.TypeSelect", which suppresses the dialog in
                // all later runs.
                if (noMore.Checked)
                {
                    DormeVex.Data.UserSettings.Set("Hint.TypeSelect", "0");
                    DormeVex.Data.UserSettings.Save();
                }
            }
        }

        /// <summary>
        /// Kurzanleitung als HTML-Dokument (F1)
        /// </summary>
        private void SetupQuickGuide()
        {
            // Adds the quick guide at the top of the Help menu with F1 as its shortcut, followed
            // by a separator. Visibility is recomputed every time the Help menu opens.
            this.MI_QuickGuide = new System.Windows.Forms.ToolStripMenuItem();
            this.MI_QuickGuide.Name = "MI_QuickGuide";
            this.MI_QuickGuide.Text = "QuickGuide";
            this.MI_QuickGuide.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.MI_QuickGuide.Click += new System.EventHandler(this.MI_QuickGuide_Click);

            this.MI_Help.DropDownItems.Insert(0, this.MI_QuickGuide);
            this.MI_QuickGuideSep = new System.Windows.Forms.ToolStripSeparator();
            this.MI_Help.DropDownItems.Insert(1, this.MI_QuickGuideSep);
            this.MI_Help.DropDownOpening += new System.EventHandler(delegate { UpdateQuickGuideVisible(); });
            UpdateQuickGuideVisible();
        }

        private static bool QuickGuideAvailable()
        {
            // True when at least one "Kurzanleitung_*.html" exists in the startup folder. Any IO
            // error counts as not available.
            try { return System.IO.Directory.GetFiles(System.Windows.Forms.Application.StartupPath, "Kurzanleitung_*.html").Length > 0; }
            catch (Exception) { return false; }
        }

        private void UpdateQuickGuideVisible()
        {
            bool v = QuickGuideAvailable();
            this.MI_QuickGuide.Visible = v;
            // Enabled follows Visible, so F1 does nothing while no guide file exists.
            this.MI_QuickGuide.Enabled = v;
            if (this.MI_QuickGuideSep != null) this.MI_QuickGuideSep.Visible = v;
        }

        private void MI_QuickGuide_Click(object sender, EventArgs e)
        {
            // Checked again at click time, because F1 can fire without the menu having been opened
            // since the files changed.
            if (!QuickGuideAvailable()) { UpdateQuickGuideVisible(); return; }
            // The file name depends on the language; the defaults are _GB, _D and _F.
            string fileName = HT("QuickGuideFile", "Kurzanleitung_GB.html", "Kurzanleitung_D.html", "Kurzanleitung_F.html");
            DormeVex.Forms.FrmQuickGuide.ShowGuide(this, cData, fileName);
        }

        private void lVParameter_DoubleClickInner(object sender, EventArgs e)
        {
            // get active row
            ListViewItem activeRow = cData.GetActiveRow();
            // There is no row to edit, or the row is a "9999" row, which is never edited.
            if (activeRow == null) return;
            if (activeRow.Text == "9999") return;
            // text box or enum edit
            if (cData.IsEnum || cData.IsText)
            {
                FrmParamEdit dlgParam = new FrmParamEdit(cData, activeRow);
                dlgParam.StartPosition = FormStartPosition.CenterParent;
                dlgParam.Translate();
                cData.DownloadRequest = true;
                dlgParam.ShowDialog();
                cData.DownloadRequest = false;
            }
            else
            {
                if (cData.IsGroup) // Gruppe mit Nummer
                {    
                    using (LinEditForm LinForm = new LinEditForm(cData, activeRow))
                    {
                        LinForm.StartPosition = FormStartPosition.CenterParent;
                        LinForm.ShowDialog();
                        // The LinEditForm handlers are removed explicitly before the form is
                        // disposed at the end of the using block.
                        LinForm.RemoveEventHandler();
                    }
                }
                else if (cData.IsGroupTable) // Gruppe
                {
                    using (FrmGroupEdit GroupEditForm = new FrmGroupEdit(cData, activeRow))
                    {
                        GroupEditForm.StartPosition = FormStartPosition.CenterParent;
                        cData.DownloadRequest = true;
                        GroupEditForm.ShowDialog(this);
                        cData.DownloadRequest = false;
                    }
                }
				else
				{
					if (cData.IsCalibrate)
					{
						using (CalibrateForm calibrateForm = new CalibrateForm(cData, activeRow))
						{
							cData.DownloadRequest = true;
							calibrateForm.GetRules();
							// The calibration dialog opens only when both StartCalibOk and
							// CheckRules succeed. In every case DownloadRequest is reset
							// afterwards.
							if (calibrateForm.StartCalibOk())
							{
								if (calibrateForm.CheckRules())
								{
									calibrateForm.StartPosition = FormStartPosition.CenterParent;
									calibrateForm.ShowDialog(this);
								}
							}
							cData.DownloadRequest = false;
						}
					}
					else
					{
						MessageBox.Show(this, "Parameter kann nicht zugeordnet werden.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
					}
				}
            }

            // The plotter gets focus first and this form last, so the main window ends up active
            // after any edit dialog.
            cData.dlgPlotterForm.Focus();
            this.Focus();
        }

        /// <summary>
        /// Opens communication, reads the calibration parameters from the device and checks whether
        /// calibration may start. Wire-break detection is switched off on the user's confirmation.
        /// Sets calibrateSteps and returns true, or shows a warning and returns false.
        /// </summary>
        private bool CheckCalibratePossible(ListViewItem activeRow)
        {
            if (!cData.Comm.InitComm())
            {
                return false;
            }
            // search rules
            CProjectEntry Calib1 = null;
            CProjectEntry Calib2 = null;
            CProjectEntry breakDetect = null;
            string ID;
            string ID1;
            string ID2;
            ID = cData.ParComId;
            // ParComId "236" uses parameters 50 and 67 as companions. Any other ID uses 77 and 94.
            if (ID == "236")
            {
                ID1 = "50";
                ID2 = "67";
            }
            else
            {
                ID1 = "77";
                ID2 = "94";
            }
            for (int i = 0; i < cData.AktPrjItems.Count; i++)
            {
                if (cData.AktPrjItems[i].ComID == ID)
                {
                    Calib1 = cData.AktPrjItems[i];
                    // A failed read stops the whole scan. Entries further down the list stay null,
                    // and the check below reports that calibration is not possible.
                    if (!cData.Comm.UploadParameter(ref Calib1, false))
                    {
                        break;
                    }
                }
                if (cData.AktPrjItems[i].ComID == ID1)
                {
                    Calib2 = cData.AktPrjItems[i];
                    if (!cData.Comm.UploadParameter(ref Calib2, false))
                    {
                        break;
                    }
                }
                if (cData.AktPrjItems[i].ComID == ID2)
                {
                    breakDetect = cData.AktPrjItems[i];
                    if (!cData.Comm.UploadParameter(ref breakDetect, false))
                    {
                        break;
                    }
                }
            }
            // check 
            if (Calib1 == null || Calib2 == null || breakDetect == null || (Calib2.Value != "18" && Calib2.Value != "19" && Calib2.Value != "20"))
            {
                MessageBox.Show(this, cData.translationZENMEZO.TranslateText("CalibrateNotPossible"),
                                      cData.translationZENMEZO.TranslateText("Warning"),
                                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                cData.Comm.ExitComm();
                return false;
            }
            // komplett in Abhängigkeit von break detection off 
            while (breakDetect.Value == "1")
            {
                DialogResult r = MessageBox.Show(this, cData.translationZENMEZO.TranslateText("WireBreakWillBeDeaktivated"),
                                                       cData.translationZENMEZO.TranslateText("Warning"),
                                                       MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (r == DialogResult.Cancel || !cData.Comm.DownloadParameter(breakDetect.ComID, "0", breakDetect.Format, false, true)
                 || !cData.Comm.UploadParameter(ref breakDetect, false))
                {
                    MessageBox.Show(this, cData.translationZENMEZO.TranslateText("CalibrateNotPossible"),
                                          cData.translationZENMEZO.TranslateText("Warning"),
                                          MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    cData.Comm.ExitComm();
                    return false;
                }
            }
            cData.Comm.ExitComm();
            // "18" means five calibration steps, "19" and "20" mean four.
            if (Calib2.Value == "18") cData.calibrateSteps = 5;
            else cData.calibrateSteps = 4;
            return true;

        }

        private void MI_PASSWORD_Click(object sender, EventArgs e)
        {
            // A new password dialog is created on each call and kept in cData. DownloadRequest is
            // true only while it is open.
            cData.passwordDlg = new PasswordDlg(cData, cBVersion);
            cData.passwordDlg.StartPosition = FormStartPosition.CenterParent;
            cData.DownloadRequest = true;
            DialogResult dr = cData.passwordDlg.ShowDialog();
            cData.DownloadRequest = false;
        }

        private void cBFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refills the version combo for the chosen type, then updates the password menu, the
            // plotter defaults and the zoom layout.
            cData.AktKonfig.AddVersions(cBFilter, cBVersion);
            SetPasswordVisible();
            cData.dlgPlotterForm.plotterSettings.CreateDefaultChannelAndAxisItems();
            ExcelTrackBarOnScroll(null, EventArgs.Empty);
        }
        private void SetPasswordVisible()
        {
            // The password menu follows the pwdEntries.IsActive flag of the selected configuration
            // entry.
            if (cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.IsActive)
            {
                cData.zenmezoAppl.MI_PASSWORD.Enabled = true;
            }
            else
            {
                cData.zenmezoAppl.MI_PASSWORD.Enabled = false;
            }
        }


        public void MI_New_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = DialogResult.Yes;
            // An open monitor is closed through the toggle and an open plotter through its closing
            // handler before anything is reset.
            if (cData.dlgFrmMonitor.Visible) StartStopMonitor();
			if (cData.dlgPlotterForm.Visible)  cData.dlgPlotterForm.PlotterForm_Closing(null, null);
            if (cData.storeNecessary)
            {
                dlgResult = MessageBox.Show(this, cData.translationZENMEZO.TranslateText("SaveNecessary"),
                                            cData.translationZENMEZO.TranslateText("Question"),
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            }
            // Yes means the unsaved changes are discarded. No leaves everything, including
            // storeNecessary, unchanged. MI_IMPORT_DATA_Click relies on that to detect a refusal.
            if (dlgResult != DialogResult.Yes) return;
            
            // The language is read before the reset and applied again afterwards, so a new project
            // keeps the current language.
            int oldLang = cData.ProjectSettings.projectLanguage;

            cData.ChannelItems = null;
            // "-" is the no-file marker. MI_Save_Click then switches to Save As, and SetStatusBar
            // in production mode shows "-" for version and serial number.
            cData.FileName = "-";
            SetStatusBar();

            cData.ProjectSettings.projectSelection = 0;
			cData.AktKonfig = new NewKonfig(cData, cData.DefaultKonfig);
			
            cData.AktKonfig.SetDefaultKonfigColumn();
            cData.translationZENMEZO.SetLanguage(oldLang);
            cData.storeNecessary = false;
        }

        public void MI_Open_Click(object sender, EventArgs e)
        {
            // The start folder comes from cData. After a successful choice the new folder is
            // written back, so the next Open or Save As starts there.
            openFileDialog.Filter = "Project files (*.dat)|*.dat|All files (*.*)|*.*";
            openFileDialog.InitialDirectory = cData.ReadInitialDirectory();
            openFileDialog.RestoreDirectory = false;

            DialogResult dr = openFileDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                if (cData.dlgFrmMonitor.Visible) StartStopMonitor();
                string directory = Path.GetDirectoryName(openFileDialog.FileName);
                cData.WriteInitialDirectory(directory);
                OpenFile(openFileDialog.FileName);
                // After a file is opened, StartStopMonitor refuses to start while the plotter is
                // visible until an upload clears this flag.
                cData.UploadMandatory = true;
            }
        }

        public void OpenFile(string filenName)
        {
            try
            {
                cData.ProjectSettings.projectSelection = 0;
                // The file is read into the current selection 0. Password data is then taken from
                // the loaded entries.
                cData.m_Param.ReadDeviceData(filenName, false,true);
                int result = 0;

                cData.m_Param.GetPasswordData(cData.KonfigEntries, cData.ProjectEntries);
                    SetStatusBar();
                    // In production mode, opening a file brings back the type and version combos
                    // and the Download button that UpdateProductionMode hid.
                    if (cData.applConfig.ProductionMode)
                    {
                        cBVersion.Show();
                        cBFilter.Show();
                        this.TB_DOWNLOAD.Visible = true;
                    }
                cData.AktKonfig.SetDefaultTypeAndTranslationType();
                cData.AktKonfig.SetDefaultKonfigColumn();
                cData.translationZENMEZO.SetLanguage(cData.ProjectSettings.projectLanguage);
            }
            catch (Exception)
            {
				// Any failure while loading falls back to a new empty project. If there are
				// unsaved changes, that reset still asks the save question.
				MI_New_Click(null, new EventArgs());
            }
        }

        /// <summary>
        /// Converts a project file to a newer software version. It reads the chosen file, finds the
        /// target configuration named in the update table, carries over and transforms the values,
        /// saves the result under a new name next to the original and opens it.
        /// </summary>
        private void MI_UPDATE_PARAMETERFILE_DATA_Click(object sender, EventArgs e)
        {
            using (UpdateParameterfile updParam = new UpdateParameterfile(cData))
            {
                updParam.ReadConfigFile();
                openFileDialog.Filter = "Project files (*.dat)|*.dat|All files (*.*)|*.*";
                if (openFileDialog.InitialDirectory == "")
                {
                    openFileDialog.InitialDirectory = cData.GetExecPath() + "Data";
                    openFileDialog.RestoreDirectory = false;
                }
                DialogResult dr = openFileDialog.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    cData.ProjectSettings.projectSelection = 0;
                    cData.m_Param.ReadDeviceData(openFileDialog.FileName, false,false);

                    cData.AktKonfig.selectedKonfig = 0;
                    // The remaining branches report why no conversion took place: the type is not
                    // in the table, the type and version are not there, or the table's translation
                    // info.
                    if (updParam.VersionExistsInTable(cData.AktKonfig.Entrys[0]))
                    {
                        NewKonfEntry newConfig = null;
                        foreach(NewKonfEntry konf in cData.DefaultKonfig.Entrys)
                        {
                            // The target must have the table's new software version and a type or
                            // alias type equal to the table's new type. Its project items are
                            // shared with the default configuration rather than rebuilt.
                            if (konf.Version == updParam.FoundConfig.NewSw &&
                               (updParam.FoundConfig.NewType == konf.device.Type ||
                                updParam.FoundConfig.NewType == konf.device.AliasType))
                            {
                                newConfig = new NewKonfEntry(cData, konf);
                                newConfig.projectItems = konf.projectItems;
                                break;
                            }
                        }
                        if (newConfig != null)
                        {
                            foreach(CProjectEntry item in cData.AktKonfig.Entrys[0].projectItems)
                            {
                                bool main = false;
                                foreach(ManipulationItem man in updParam.FoundConfig.ManipulateItems)
                                {
                                    // A ComId of the form "&start" describes a block of IDs, and
                                    // the Operator text holds a sign followed by a count. With
                                    // "&100" and "+5", old IDs 100 through 105 (inclusive) are
                                    // renumbered to 105 through 110, and their values are copied
                                    // unchanged.
                                    if (man.ComId.StartsWith("&"))
                                    {
                                        int start = Convert.ToInt32(man.ComId.Substring(1));
                                        int value = Convert.ToInt32(man.ManipulateValue);
                                        string operat = man.Operator.Substring(0, 1);
                                        int count = Convert.ToInt32(man.Operator.Substring(1));
                                        if ((Convert.ToInt32(item.ComID) >= start) &&
                                            (Convert.ToInt32(item.ComID) <= start + count))
                                        {
                                            int id = Convert.ToInt32(item.ComID) + count;
                                            item.ComID = string.Format("{0}", id);
                                            main = true;
                                            break;
                                        }
                                    }
                                }
                                foreach (CProjectEntry newItem in newConfig.projectItems)
                                {
                                    if (item.ComID == newItem.ComID)
                                    {
                                        if (main)
                                        {
                                            // Renumbered items take over their old value as it is,
                                            // without any arithmetic or reformatting.
                                            newItem.Value = item.Value;
                                            break;
                                        }
                                        // we have found an item
                                        foreach (ManipulationItem man in updParam.FoundConfig.ManipulateItems)
                                        {
                                            if (man.ComId == item.ComID)
                                            {
                                                // manipulation possible
                                                double editValue1 = 0;
                                                // Both values are parsed with the new item's format.
                                                // For "*" with an old value of 2.5 and a
                                                // manipulation value of 2, the item value becomes 5,
                                                // and it is then formatted again below.
                                                cData.FormatEditValue(item.Value, newItem.Format, ref editValue1);
                                                double editValue2 = 0;
                                                cData.FormatEditValue(man.ManipulateValue, newItem.Format, ref editValue2);
                                                if (man.Operator == "*")
                                                {
                                                    double editValue = (double)editValue1 * (double)editValue2;
                                                    item.Value = string.Format("{0}", editValue);
                                                }
                                                if (man.Operator == "+")
                                                {
                                                    double editValue = (double)editValue1 + (double)editValue2;
                                                    item.Value = string.Format("{0}", editValue);
                                                }
                                                if (man.Operator == "-")
                                                {
                                                    double editValue = (double)editValue1 - (double)editValue2;
                                                    item.Value = string.Format("{0}", editValue);
                                                }
                                                if (man.Operator == "=")
                                                {
                                                    item.Value = string.Format("{0}", editValue2);
                                                }
                                                break;
                                            }
                                        }
                                        double value = 0;
                                        // Every matched item passes through FormatEditValue with
                                        // the new format, even when no manipulation applied, so
                                        // all values end up in the target's format.
                                        newItem.Value = cData.FormatEditValue(item.Value, newItem.Format, ref value);
                                    }
                                }
                            }

                            string postfix = cData.translationZENMEZO.TranslateText("Update_" + updParam.FoundConfig.FileExtension);
                            // A translation beginning with '?' is replaced by the fixed postfix
                            // "_new".
                            if (postfix[0] == '?')
                            {
                                postfix = "_new";
                            }
                            // Only the extension of the file name is removed before the suffix is
                            // added.
                            cData.FileName = Path.ChangeExtension(openFileDialog.FileName, null) + postfix + ".dat"; 

                            cData.AktKonfig.Entrys[0] = newConfig;
                            cData.AktKonfig.Entrys[0].projectItems = newConfig.projectItems;

                            DialogResult dlgResult = DialogResult.Yes;
                            if (File.Exists(cData.FileName))
                            {
                                string file = cData.FileName + "\n" + cData.translationZENMEZO.TranslateText("FileExist");
                                dlgResult = MessageBox.Show(file, cData.translationZENMEZO.TranslateText("Warning"),
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                            }
                            if (dlgResult == DialogResult.Yes)
                            {
                                // The existing file is deleted only after the user has agreed to
                                // overwrite it. MI_Save_Click then finds no file and does not ask
                                // a second time.
                                File.Delete(cData.FileName);
                                cData.Version = cData.AktKonfig.Entrys[0].Version;
                                MI_Save_Click(null, null);
                                // The freshly written file is read back so that it becomes the
                                // open project with its new configuration.
                                OpenFile(cData.FileName);
                                string success = cData.translationZENMEZO.TranslateText("Update_success");
                                success = success + "\r" + cData.translationZENMEZO.TranslateText("Update_" + updParam.FoundConfig.TranslationInfo);

                                MessageBox.Show(this, success, cData.translationZENMEZO.TranslateText("Info"),
                                          MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            string target = cData.translationZENMEZO.TranslateText("Update_NoTarget");
                            target = target + " (" + updParam.FoundConfig.NewType + "  V " + updParam.FoundConfig.NewSw + ")";
                            MessageBox.Show(this, target, cData.translationZENMEZO.TranslateText("Info"),
                                      MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                    {
                        if (!updParam.OldTypeExists(cData.AktKonfig.Entrys[0]))
                        {
                            string notFound = cData.translationZENMEZO.TranslateText("Update_NotFound");
                            MessageBox.Show(this, notFound, cData.translationZENMEZO.TranslateText("Info"),
                                      MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            if (!updParam.OldTypeAndVersionExists(cData.AktKonfig.Entrys[0]) && updParam.FoundConfig.OldSw != "")
                            {
                                string notFound = cData.translationZENMEZO.TranslateText("Update_NotFound");
                                MessageBox.Show(this, notFound, cData.translationZENMEZO.TranslateText("Info"),
                                      MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                string update = cData.translationZENMEZO.TranslateText("Update_" + updParam.FoundConfig.TranslationInfo);
                                MessageBox.Show(this, update, cData.translationZENMEZO.TranslateText("Info"),
                                          MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                }
            }
        }

            private void MI_IMPORT_DATA_Click(object sender, EventArgs e)
        {
            // The import starts from a new project. If the user refuses to discard unsaved
            // changes, storeNecessary stays true and the import stops.
            int oldLang = cData.ProjectSettings.projectLanguage;
            MI_New_Click(null, null);
            cData.translationZENMEZO.SetLanguage(oldLang);
            if (cData.storeNecessary)
            {
                return;
            }

            ImportDlg importDlg = new ImportDlg(cData, cBVersion);
            importDlg.StartPosition = FormStartPosition.CenterParent;
            DialogResult dlgResult = importDlg.ShowDialog();
            // Only confirming the import dialog leads on to the file selection.
            if (dlgResult != DialogResult.OK)
            {
                return;
            }
            // Open File
            openFileDialog.Filter = "Project files (*.dat)|*.dat|All files (*.*)|*.*";
            if (openFileDialog.InitialDirectory == "")
            {
                openFileDialog.InitialDirectory = cData.GetExecPath() + "Data";
                openFileDialog.RestoreDirectory = false;
            }
            dlgResult = openFileDialog.ShowDialog();
            if (dlgResult == DialogResult.OK)
            {
                cData.import = true;
                // The device translation type of the current selection is saved before reading and
                // put back afterwards, so the imported data is shown under the type chosen in the
                // import dialog.
                string aliasType = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].device.TranslationType;
                cData.m_Param.ReadDeviceData(openFileDialog.FileName, false, false);
                int result = 0;
                cData.m_Param.GetPasswordData(cData.KonfigEntries, cData.ProjectEntries);
                    // The folder is rebuilt from the path parts. For example "C:\proj\a.dat"
                    // becomes "C:\proj\", which both file dialogs then start from.
                    string[] tmp = openFileDialog.FileName.Split(new Char[] { Path.DirectorySeparatorChar });
                    openFileDialog.InitialDirectory = "";
                    for (int i = 0; i < tmp.Length - 1; i++)
                    {
                        openFileDialog.InitialDirectory = openFileDialog.InitialDirectory + tmp[i] + Path.DirectorySeparatorChar;
                    }
                    saveFileDialog.InitialDirectory = openFileDialog.InitialDirectory;
                    openFileDialog.FileName = "";
                    cData.import = false;
                    SetStatusBar();
                    cData.AktKonfig.SetDefaultKonfigColumn();
                    cData.AktKonfig.Entrys[0].device.TranslationType = aliasType;
                cData.translationZENMEZO.SetLanguage(cData.ProjectSettings.projectLanguage);

                // The imported data is saved at once. While FileName is still "-", this opens the
                // Save As dialog.
                MI_Save_Click(null, null);
                
            }
        }

        private void SetLegacyButtonText(int lng)
        {
            if (this.TB_LEGACY == null || this.CB_LEGACY == null) return;
            this.CB_LEGACY.Text = LegacyText("LegacyDevices", lng, "Legacy", "Altgeräte", "Anciens");
            // The host is made as wide as the text needs plus 4 px and as tall as the version
            // combo, so the switch lines up with the combos whatever the language.
            System.Drawing.Size s = this.CB_LEGACY.PreferredSize;
            this.TB_LEGACY.Size = new System.Drawing.Size(s.Width + 4, this.cBVersion.Height);
            this.CB_LEGACY.Size = this.TB_LEGACY.Size;
            this.TB_LEGACY.ToolTipText = LegacyText("LegacyDevicesTip", lng, "Show legacy devices and older software versions", "Altgeräte und ältere SW-Versionen in der Auswahl anzeigen", "Afficher les anciens composants et versions logicielles");
        }

        /// <summary>
        /// Schalter nur anzeigen, wenn es überhaupt Altgeräte oder alte Versionen gibt
        /// </summary>
        private void UpdateLegacyVisibility()
        {
            // The switch is shown only when at least one type is not a "new device" or at least
            // one version is hidden. Without applConfig, only hidden versions count.
            if (this.TB_LEGACY == null || this.cData == null) return;
            bool legacyFound = false;
            foreach (NewFilter f in cData.NewFilters)
            {
                if (cData.applConfig != null && !cData.applConfig.IsNewDevice(f.type, f.alias)) { legacyFound = true; break; }
                foreach (Versions v in f.versions)
                {
                    if (v.hidden) { legacyFound = true; break; }
                }
                if (legacyFound) break;
            }
            this.TB_LEGACY.Visible = legacyFound;
            // The simulation notice moves 10 px to the right of whichever item is now last: the
            // switch when it is visible, otherwise the version combo.
            lbSimulate.Left = this.toolBar.Left +(legacyFound ?  TB_LEGACY.Bounds.Right: this.cBVersion.Right) + 10;
        }

        private string LegacyText(string key, int lng, string en, string de, string fr)
        {
            try
            {
                // A translation found for the key wins. The Chinese build then falls back to
                // English, and otherwise index 1 gives German, 2 French, and any other index
                // English.
                if (this.cData != null && this.cData.translationZENMEZO != null && this.cData.translationZENMEZO.HasText(key))
                    return this.cData.translationZENMEZO.TranslateText(key);
                if (this.cData != null && this.cData.chineseVersion) return en;
            }
            catch (Exception) { }
            switch (lng)
            {
                case 1: return de;
                case 2: return fr;
            }
            return en;
        }

        public void SelectFilterType(string type)
        {
            // A type that is missing from the combo, for example because it is hidden as a legacy
            // device, is added only when it exists in cData.NewFilters. This lets a plotter file
            // select a hidden type.
            if (type != null && !this.cBFilter.Items.Contains(type))
            {
                bool known = this.cData == null;
                if (this.cData != null) foreach (NewFilter f in this.cData.NewFilters) if (f.type == type) { known = true; break; }
                if (known) this.cBFilter.Items.Add(type);
            }
            this.cBFilter.SelectedItem = type;
        }

        private void TB_LEGACY_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cData == null) return;
            // The state is saved to the user settings immediately, so the next start restores it
            // through SetupModernLook.
            this.cData.ShowLegacy = this.CB_LEGACY.Checked;
            DormeVex.Data.UserSettings.Set("ShowLegacyDevices", this.cData.ShowLegacy ? "1" : "0");
            DormeVex.Data.UserSettings.Save();
            RefreshFilterLists();
        }

        private void RefreshFilterLists()
        {
            object s1 = this.cBFilter.SelectedItem;
            object s2 = this.cBVersion.SelectedItem;
            // The SelectedIndexChanged handlers are detached so that clearing and refilling the
            // combos does not reload the configuration. Removing a new delegate with the same
            // target and method detaches the existing one, and finally reattaches them even after
            // an error.
            this.cBFilter.SelectedIndexChanged -= new System.EventHandler(this.cBFilter_SelectedIndexChanged);
            this.cBVersion.SelectedIndexChanged -= new System.EventHandler(this.cBVersion_SelectedIndexChanged);
            try
            {
                this.cBFilter.BeginUpdate(); this.cBFilter.Items.Clear();
                foreach (NewFilter f in cData.NewFilters)
                {
                    // The current type stays in the list even when the legacy filter would now
                    // hide it, so the selection survives switching legacy off.
                    if (cData.IsTypeShown(f.type, f.alias) || (s1 != null && f.type == s1.ToString()))
                        this.cBFilter.Items.Add(f.type);
                }
                if (s1 != null) this.cBFilter.SelectedItem = s1;
                this.cBFilter.EndUpdate();

                this.cBVersion.BeginUpdate(); this.cBVersion.Items.Clear();
                foreach (NewFilter f in cData.NewFilters)
                {
                    if (s1 != null && f.type == s1.ToString())
                    {
                        foreach (Versions v in f.versions)
                        {
                            // A hidden version is listed only while legacy devices are shown, or
                            // when it is the currently selected one. For example, with legacy off,
                            // the selected hidden version stays and other hidden versions
                            // disappear.
                            if (!(v.hidden && !cData.ShowLegacy) || (s2 != null && v.version == s2.ToString())) this.cBVersion.Items.Add(v.version);
                        }
                        break;
                    }
                }
                if (s2 != null) this.cBVersion.SelectedItem = s2;
                this.cBVersion.EndUpdate();
            }
            catch (Exception) { }
            finally
            {
                this.cBFilter.SelectedIndexChanged += new System.EventHandler(this.cBFilter_SelectedIndexChanged);
                this.cBVersion.SelectedIndexChanged += new System.EventHandler(this.cBVersion_SelectedIndexChanged);
            }
        }

        private void toolBar_ButtonClick(object sender, ToolStripItemClickedEventArgs e)
        {
            // ItemClicked fires for every item on the strip, including the embedded switch, which
            // has no action here.
            if (e.ClickedItem == this.TB_LEGACY) return; // eingebetteter Schalter, kein Button-Code
            // Dispatch uses ImageIndex as set in InitializeComponent: 0 save, 1 open, 3 upload, 4
            // download, 5 monitor, 10 plotter, 11 EPC error. The language button (6 to 8, 12 or
            // 13) and the history buttons match no case and rely on their own handlers.
            int index = e.ClickedItem.ImageIndex;
            if (e.ClickedItem == this.TB_UPLOAD) index = 3;
            else if (e.ClickedItem == this.TB_DOWNLOAD) index = 4;
            switch (index)
            {
                case 0: 
					MI_Save_Click(sender, null);
					break;
                case 1:
					MI_Open_Click(sender, null);
					break;
                case 3:
                    DateTime t0 = DateTime.Now;

                    // The version of the selected entry is stored before the upload, which may
                    // switch the configuration to the version the device reports.
                    cData.VersionBeforeUpload = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].Version;
					
					cData.Comm.UploadParameterList(true, true);
                    OfferAppActivation();

                    DateTime t1 = DateTime.Now;
                    TimeSpan diff = t1 - t0;
                    double millisecondsDifference = diff.TotalMilliseconds;
                    break;
                case 4:  // download button 
                    // In production mode the Download button opens the production dialog instead
                    // of sending the parameters.
                    if (cData.applConfig.ProductionMode)
                    {
                        cData.dlgFrmProduction = new DormeVex.Forms.FrmProduction(cData);
                        cData.dlgFrmProduction.StartPosition = FormStartPosition.CenterParent;
                        cData.dlgFrmProduction.ShowDialog();
                    }
                    else
                    {
                        // downloadData is true only for the duration of the download.
                        cData.downloadData = true;
                        if (!(cData.Comm.DownloadAllValidParameters()))
                        {
                            MessageBox.Show(this, cData.translationZENMEZO.TranslateText("CommunicationError"),
                                  cData.translationZENMEZO.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        cData.downloadData = false;
                    }
                    break;
                case 5:  // monitor button
                    StartStopMonitor();
                    break;
                case 11: // EPC Error
                    StartEpcErrorDlg();
                    break;
                case 10: // plotter button
                    StartStopOszi();
                    break;
            }
        }


        private void StartStopOszi()
        {
            // Toggles the plotter. While it is shown, type, version, monitor, upload and download
            // are disabled in both toolbar and menu, and hiding enables them all again.
            if (cData.dlgPlotterForm.Visible)
            {
                // The digital display is disposed together with hiding the plotter.
                // DigitalDisplayShow builds a new one next time.
                DigitalDisplayHide();
                cData.dlgPlotterForm.Hide();
                cBFilter.Enabled = true;
                cBVersion.Enabled = true;
                TB_MONITOR.Enabled = true;
                MI_Monitor.Enabled = true;
                TB_DOWNLOAD.Enabled = true;
                MI_Download.Enabled = true;
                TB_UPLOAD.Enabled = true;
                MI_Upload.Enabled = true;
                this.Refresh();
            }
            else
            {
                cData.DownloadRequest = true;
                cData.dlgPlotterForm.UpdateDeviceAndBuildState();
                cData.dlgPlotterForm.Show();
                cData.dlgPlotterForm.plotterSettings.SetLegendText();
                cBFilter.Enabled = false;
                cBVersion.Enabled = false;
                TB_MONITOR.Enabled = false;
                MI_Monitor.Enabled = false;
                TB_DOWNLOAD.Enabled = false;
                MI_Download.Enabled = false;
                TB_UPLOAD.Enabled = false;
                MI_Upload.Enabled = false;
                cData.DownloadRequest = false;
            }
        }

        public void DigitalDisplayShow()
        {
            // The digital display is created lazily. After DigitalDisplayHide has disposed it,
            // this creates a fresh instance.
            if(cData.dlgPlotterForm.digitalDisplay == null)
            {
                cData.dlgPlotterForm.digitalDisplay = new DormeVex.Forms.DigitalDisplayForm(cData);
                cData.dlgPlotterForm.SetDigitalDisplaySize();
            }

            cData.dlgPlotterForm.SetDigitalDisplaySize();
            cData.dlgPlotterForm.plotterSettings.SetLegendText();
            cData.dlgPlotterForm.digitalDisplay.Show();
            // TopMost keeps the display above the plotter and the main window.
            cData.dlgPlotterForm.digitalDisplay.TopMost = true;
            cData.dlgPlotterForm.digitalDisplay.Refresh();
            cData.dlgPlotterForm.digitalDisplay.StartPosition = FormStartPosition.CenterParent;
        }

        public void DigitalDisplayHide()
        {
            if (cData.dlgPlotterForm.digitalDisplay != null)
            {
                cData.dlgPlotterForm.digitalDisplay.Hide();
                cData.dlgPlotterForm.digitalDisplay.Dispose();
                cData.dlgPlotterForm.digitalDisplay = null;
            }
        }

        private void StartEpcErrorDlg()
        {
            cData.DownloadRequest = true;
            // In simulation InitComm is skipped and the dialog opens without a device. ExitComm
            // runs on every path, including after a failed InitComm.
            if (cData.Simulate || cData.Comm.InitComm())
            {
                DormeVex.Forms.EpcErrorDlg epcDlg = new DormeVex.Forms.EpcErrorDlg(cData);
                epcDlg.StartPosition = FormStartPosition.CenterParent;
                DialogResult dr = epcDlg.ShowDialog();
            }
            cData.Comm.ExitComm();
            cData.DownloadRequest = false;

        }
        private void StartStopMonitor()
        {
            // Toggles the monitor. Closing it enables the type and version combos and the plotter
            // again.
            if (cData.dlgFrmMonitor.Visible)
            {
                cData.dlgFrmMonitor.CloseMonitor();
                cBFilter.Enabled = true;
                cBVersion.Enabled = true;
                cData.OsziEnable = true;
                return;
            }
            cData.DownloadRequest = true;
            // The serial number is saved so that a different device can be detected after
            // InitComm, which can update cData.SerialNo.
            string oldSerialNo = cData.SerialNo;
            if (cData.Comm.InitComm())
            {
                // With the plotter open, a changed device or a pending mandatory upload blocks the
                // monitor. The user is told to upload, communication ends and the old serial
                // number is shown again.
                if ((cData.SerialNo != oldSerialNo || cData.UploadMandatory)  
                    && cData.dlgPlotterForm.Visible)
                {
                    MessageBox.Show(this, cData.translationZENMEZO.TranslateText("ExecuteUpload"),
                        "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    cData.Comm.ExitComm();
                    cData.SerialNo = oldSerialNo;
                    SetStatusBar();
                }
                else
                {
                    // The owner is set only once. It keeps the monitor above the main window
                    // across later showings.
                    if (cData.dlgFrmMonitor.Owner == null) cData.dlgFrmMonitor.Owner = this;
                    cData.dlgFrmMonitor.Show();
                    cBFilter.Enabled = false;
                    cBVersion.Enabled = false;
                    cData.OsziEnable = false;
                }
            }
            cData.DownloadRequest = false;

        }

        private void MI_SAVE_AS_Click(object sender, EventArgs e)
        {
            saveFileDialog.DefaultExt = "dat";
            saveFileDialog.Filter = "Project files (*.dat)|*.dat|All files (*.*)|*.*";
            saveFileDialog.InitialDirectory = cData.ReadInitialDirectory();
            saveFileDialog.RestoreDirectory = false;

            DialogResult dr = saveFileDialog.ShowDialog();
            if (dr == DialogResult.OK)
            {
                // The same configuration index is passed twice, so only the selected configuration
                // is written.
                cData.m_Param.WriteData(saveFileDialog.FileName, cData.AktKonfig.selectedKonfig, cData.AktKonfig.selectedKonfig);
                cData.applConfig.WriteConfig();
                cData.FileName = saveFileDialog.FileName;
                string directory = Path.GetDirectoryName(saveFileDialog.FileName);
                cData.WriteInitialDirectory(directory);
                SetStatusBar();
                // After Save As the project counts as a named, saved file: no default file and
                // nothing left to store.
                cData.defaultFile = false;
                cData.storeNecessary = false;
            }
        }

        private void ZENMEZOAppl_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
           // Stopping the monitor sequence here runs before OnFormClosing, so it happens even when
           // the user then cancels closing.
           cData.threadMonitor.StopSequence();
        }

        /// <summary>
        /// Schnittstellenart eines COM-Ports für die Statusleiste (USB/UART),
        /// Ergebnis pro Port im Speicher gehalten
        /// </summary>
        private string PortConnText(string port)
        {
            if (string.IsNullOrEmpty(port)) return "";
            // The name is normalised before lookup, so "com3 " and "COM3" share one cache entry.
            string p = port.Trim().ToUpper();
            int kind;
            if (!this.portConn.TryGetValue(p, out kind))
            {
                kind = DormeVex.Forms.FrmChoosePort.PortConnKind(p);
                // Only a known kind is cached. A port whose kind is 0 is probed again on the next
                // status update.
                if (kind != 0) this.portConn[p] = kind;
            }
            if (kind == 1) return AT("PortSearchConnUsb", "USB", "USB", "USB");
            if (kind == 2) return AT("PortSearchConnUart", "UART", "UART", "UART");
            return "";
        }

        public void SetStatusBar()
        {
            sBPPort.Text = cData.translationZENMEZO.TranslateText(PortText) + "   " + cData.ComPort;
            string conn = PortConnText(cData.ComPort);
            // For a USB port the label reads, for example, "Ser. port:   COM3  [USB]". Without a
            // known kind there is no bracket.
            if (conn != "") sBPPort.Text += "  [" + conn + "]";
            // In production mode without a file, version and serial number show "-" instead of
            // stale values.
            if (cData.applConfig.ProductionMode && cData.FileName == "-")
            {
                sBPVersion.Text = cData.translationZENMEZO.TranslateText(VersionText) + "   -";
                sBPSerialNo.Text = cData.translationZENMEZO.TranslateText(SerialText) + "   -";
            }
            else
            {
            // Commas in the version are shown as dots, so "10,00a" appears as "10.00a".
            sBPVersion.Text = cData.translationZENMEZO.TranslateText(VersionText) + "   " + ((cData.Version != null) ? cData.Version.Replace(',', '.') : "");
                sBPSerialNo.Text = cData.translationZENMEZO.TranslateText(SerialText) + "   " + cData.SerialNo;
            }
            sBPFile.Text = cData.translationZENMEZO.TranslateText(FileText) + "   " + cData.FileName;
            // The file label springs to fill the bar and can be cut off. The tooltip shows the
            // full text.
            sBPFile.ToolTipText = sBPFile.Text;
        }


        public void cBVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            // Applies the selected type and version to the configuration and reloads the list for
            // the current column.
            cData.AktKonfig.SetSelectedKonfig();
            cData.SetSelectedColumn();
            int aktParType = cData.ActiveRowIndex;
            cData.ParamList.AddItemsToList(cData.ParType, true);

            // The active row index is restored only for direct calls with a null sender. A
            // selection by the user leaves the index set by the reload.
            if(sender == null)
            {
                cData.ActiveRowIndex = aktParType;
            }

            SetPasswordVisible();
           
            SetOsziVisible();

            SetMonitorVisible();
            // Baud rate, minimum sample and enable activation are copied from the newly selected
            // entry before the plotter adjusts its speed limit and rebuilds its default channels.
            cData.Baudrate = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].baudrate;
            cData.Minsample = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].minsample;
            cData.ActivateEnable = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].ActivateEnable;
            cData.dlgPlotterForm.SpeedUpDownMinimumtoMinsampleValue();
            cData.dlgPlotterForm.plotterSettings.CreateDefaultChannelAndAxisItems();
            ExcelTrackBarOnScroll(null, EventArgs.Empty);
            // Parameters whose name starts with "D" in any letter case and whose ComID is below 22
            // are reset to "0.000" on every version change; ComID "21" is reset, "22" is kept.
            foreach (CProjectEntry CP in cData.AktPrjItems)
            {
                if (CP.Name.ToUpper().StartsWith("D"))
                {
                    int therm = Convert.ToInt32(CP.ComID);
                    if (Convert.ToInt32(CP.ComID) < 22)
                    {
                        CP.Value = "0.000";
                    } 
               }
            }
        }

        private void  SetMonitorVisible()
        {
            // The monitor button is hidden for any type containing "EKB", matched
            // case-sensitively.
            if (cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].device.Type.Contains("EKB"))
            {
                TB_MONITOR.Visible = false;
            }
            else
            {
                TB_MONITOR.Visible = true;
            }
        }

        private void SetOsziVisible()
        {
            // The plotter button requires both a non-zero OsziMode in the selected entry and
            // osziVisible in the application configuration. The result is also kept in
            // cData.OsziVisible.
            if ((cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].OsziMode != 0) && cData.applConfig.osziVisible)
            { 
                 cData.OsziVisible = true;
            }
            else
            {
                cData.OsziVisible = false;
            }
            TB_OSZI.Visible = cData.OsziVisible;
        }

        public void BuildNewTree()
        {
            // One slot per column number 0 to 14. Only columns above 1 that contain a visible item
            // are marked, so slots 0 and 1 never produce a node.
            bool[] parGroups = new bool[15];
            for (int cnt = 0; cnt < parGroups.Length; cnt++)
            {
                parGroups[cnt] = false;
            }
            // All children of the root are removed. The root node itself stays.
            while (treeView.Nodes[0].Nodes.Count > 0)
            {
                treeView.Nodes[0].Nodes[0].Remove();
            }
            for (int i = 0; i < cData.AktPrjItems.Count; i++)
            {
                if (cData.AktPrjItems[i].Column > 1)
                {
                    if (cData.AktPrjItems[i].IsVisible() == false)
                    {
                        continue;
                    }
                    parGroups[cData.AktPrjItems[i].Column] = true;
                }
            }
            for (int j = 0; j < parGroups.Length; j++)
            {
                if (parGroups[j] == false) continue;
                // Each node's caption comes from "ColumnCaption" plus the number, and ImageIndex
                // holds that number for treeView_AfterSelect. Visible items in columns 2 and 5
                // give two nodes with ImageIndex 2 and 5.
                TreeNode node = treeView.Nodes[0].Nodes.Add(cData.GetDescription("ColumnCaption" + j.ToString(), true));
                node.ImageIndex = j;
            }
        }

        private void MI_Download_Click(object sender, EventArgs e)
        {
            // downloadData is true only while DownloadAllValidParameters runs.
            cData.downloadData = true;
            cData.Comm.DownloadAllValidParameters();
            cData.downloadData = false;
        }

        private void MI_Upload_Click(object sender, EventArgs e)
        {
            DateTime t0 = DateTime.Now;

            // After the upload, the activation prompt is deferred when the device reports a locked
            // app.
            cData.Comm.UploadParameterList(true, true);
            OfferAppActivation();

            DateTime t1 = DateTime.Now;
            TimeSpan diff = t1 - t0;
            double millisecondsDifference = diff.TotalMilliseconds;
        }

        private void MI_DownloadMirror_Click(object sender, EventArgs e)
        {
            // The mirror password is asked only when one is configured and it has not yet been
            // passed in this run. A cancelled dialog or a password that does not match the device
            // ends the handler with no download.
            if (cData.applConfig.pwMirror != "" && checkMirrorPassword)
            {
                PasswordMirrorDlg pwDlg = new PasswordMirrorDlg(cData);
                pwDlg.StartPosition = FormStartPosition.CenterParent;
                pwDlg.ShowDialog();
                if (pwDlg.DialogResult == DialogResult.OK)
                {
                    if (!pwDlg.IsDevicePasswordEqual())
                    {
                        return;
                    }
                    checkMirrorPassword = false;
                }
                else
                {
                    return;
                }
            }
            // MirrorData is true only for the duration of the download.
            cData.MirrorData = true;
            cData.Comm.DownloadAllValidParameters();
            cData.MirrorData = false;
        }

        private void MI_UploadMirror_Click(object sender, EventArgs e)
        {
            // The mirror upload asks for no password. MirrorData is true only while it runs.
            cData.MirrorData = true;
            cData.Comm.UploadParameterList(true, true);
            cData.MirrorData = false;
        }

        private void MI_Monitor_Click(object sender, EventArgs e)
        {
            StartStopMonitor();
        }

        public void MI_Save_Click(object sender, EventArgs e)
        {
            // "-" means the project has no file yet, so Save goes through Save As.
            if (cData.FileName == "-")
            {
                MI_SAVE_AS_Click(sender, e);
            }
            else
            {
                DialogResult dlgResult = DialogResult.Yes;
                // A ".dao" name is always saved as ".dat"; "pump.dao" becomes "pump.dat".
                cData.FileName = cData.FileName.Replace(".dao", ".dat");

                // An existing file, which is the usual case when saving again, needs confirmation.
                // Answering No leaves storeNecessary set.
                if (File.Exists(cData.FileName))
                {
                    string file = cData.FileName + " " + cData.translationZENMEZO.TranslateText("FileExist");
                    dlgResult = MessageBox.Show(file, cData.translationZENMEZO.TranslateText("Warning"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                }
                if (dlgResult == DialogResult.Yes)
                {
                    cData.m_Param.WriteData(cData.FileName, cData.AktKonfig.selectedKonfig, cData.AktKonfig.selectedKonfig);
                    cData.applConfig.WriteConfig();
                    cData.zenmezoAppl.SetStatusBar();
                    cData.storeNecessary = false;
                }
            }
        }

        private void MI_Print_Click(object sender, EventArgs e)
        {

            if (cData.printSupport == null)
            {
                // The print helper is created once and kept in cData for later print jobs.
                cData.printSupport = new PrintSupport(cData);
            }
            cData.printSupport.Printing(string.Empty);

        }

        private void MI_Info_Click(object sender, EventArgs e)
        {
            // A new dialog instance is created on each click.
            DormeVex.Forms.FrmInfo f = new DormeVex.Forms.FrmInfo(cData);
            f.StartPosition = FormStartPosition.CenterParent;
            f.ShowDialog();
        }

        private void MI_VersionInfo_Click(object sender, EventArgs e)
        {
            DormeVex.Forms.FrmVersionInfo f = new DormeVex.Forms.FrmVersionInfo(cData);
            f.StartPosition = FormStartPosition.CenterParent;
            f.ShowDialog();
        }


        private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DialogResult dlgResult = ExecuteQuitQuestion();

            // Only No cancels closing. Yes, or having nothing unsaved, lets the form close without
            // saving.
            if (dlgResult == DialogResult.No)
            {
                e.Cancel = true;
            }
        }

        private void lVParameter_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on the parameter list runs the same edit path as a double-click, including the
            // history recording.
            if (e.KeyData == Keys.Return)
            {
                lVParameter_DoubleClick(sender, e);
            }
        }

        private void CMI_ShowHint_Click(object sender, EventArgs e)
        {
            ListViewItem Item = cData.GetActiveRow();
            // The tooltip text of the row holds a file path. Only ".PDF" and ".RTF" endings, in
            // any letter case, open anything.
            if (Item.ToolTipText != "")
            {
                if (Item.ToolTipText.ToUpper().EndsWith(".PDF"))
                {
                    try
                    {
                        // A PDF is opened through the shell. Failures are reported with the path.
                        System.Diagnostics.Process.Start(Item.ToolTipText);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message + ":  \"" + Item.ToolTipText +"\"", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else if (Item.ToolTipText.ToUpper().EndsWith(".RTF"))
                {
                    // An RTF hint opens in a viewer that is not modal, titled with the text of
                    // column 1.
                    RTFViewer dlg = new RTFViewer();
                    dlg.SetTitle(Item.SubItems[1].Text);
                    dlg.LoadFile(Item.ToolTipText);
                    dlg.Show();
                }
            }
        }

        private void cMParamList_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Opening the context menu updates the enabled state of ShowHint before the menu
            // appears.
            cMParamList_Popup(sender, e);
        }

        private void cMParamList_Popup(object sender, EventArgs e)
        {
            ListViewItem Item = cData.GetActiveRow();
            if (Item == null) return;
            // Column 5 holds the hint marker, and an empty text there disables ShowHint. Without
            // an active row the previous state is left as it is.
            string hint = Item.SubItems[5].Text;
            if (hint != "")
            {
                CMI_ShowHint.Enabled = true;
            }
            else
            {
                CMI_ShowHint.Enabled = false;
            }
        }

        /// <summary>
        /// Applies the zoom percentage to the tree and the parameter list. It is called with a null
        /// sender to force a layout, for example after selections and list reloads.
        /// </summary>
        public void ExcelTrackBarOnScroll(object sender, EventArgs e)
        {
            // % auf 5er-Schritte runden
            int trunc = (this.excelTrackBarSizeControl.ExcelTrackBar.Value / 5) * 5;
            // An event call with an unchanged rounded value returns at once. A null sender always
            // passes.
            if (this.cData == null || (trunc == this.cData.OldTrackBarValue && sender != null)) return;
            this.cData.OldTrackBarValue = trunc;

            this.cData.ZoomFactor = trunc / 100.0;
            this.cData.NewFontSize = 8.25 * this.cData.ZoomFactor;

            this.lVParameter.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)this.cData.NewFontSize, System.Drawing.FontStyle.Regular);
            this.treeView.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)(this.cData.NewFontSize * 1.2), System.Drawing.FontStyle.Regular);
            // At 0.85 the tree row height is (int)(21 × 0.85) = 17 and its width is 160 × 0.85 =
            // 136 px. The tree font is 1.2 times the list font.
            this.treeView.ItemHeight = (int)(21 * this.cData.ZoomFactor);
            this.treeView.Width = System.Convert.ToInt32(160 * this.cData.ZoomFactor);

            this.treeView.ExpandAll();

            this.treeView.Refresh();

            System.Drawing.Font headLineFont = new System.Drawing.Font(lVParameter.Font.FontFamily.Name,
                                                                       (float)(30 * this.cData.ZoomFactor),
                                                                       FontStyle.Bold);
            // adjust item size to new font
            for (int i = 0; i < this.lVParameter.Items.Count; i++)
            {
                // Each item gets the new list font explicitly, otherwise existing rows keep their
                // old size.
                this.lVParameter.Items[i].Font = this.lVParameter.Font;
            }

            int client = this.lVParameter.ClientRectangle.Width;
            int treeView = this.ClientSize.Width - this.treeView.Width;

            this.lVParameter.AutoSize = false;
            //  0       1       2       3       4      5
            // Emp  PatNr.X  ColumnCcol PatVal Kommentar Hint

            this.lVParameter.Columns[0].Width = 0;
            // Fixed columns scale with the zoom plus 10 px. At 1.0 they are 60, 75, 60 and 35 px
            // (column 0 stays hidden at 0), and at 0.85 column 1 is Convert.ToInt32(42.5) + 10 =
            // 52, because that call rounds half to even.
            this.lVParameter.Columns[1].Width = System.Convert.ToInt32(50 * this.cData.ZoomFactor) + 10;
            this.lVParameter.Columns[2].Width = System.Convert.ToInt32(65 * this.cData.ZoomFactor) + 10;
            this.lVParameter.Columns[3].Width = System.Convert.ToInt32(50 * this.cData.ZoomFactor) + 10;
            this.lVParameter.Columns[5].Width = System.Convert.ToInt32(25 * this.cData.ZoomFactor) + 10;
            // The comment column takes whatever client width is left. With a 380 px list at 1.0
            // that is 380 − 230 = 150 px.
            this.lVParameter.Columns[4].Width = client - (this.lVParameter.Columns[0].Width +
                                                this.lVParameter.Columns[1].Width +
                                                this.lVParameter.Columns[2].Width +
                                                this.lVParameter.Columns[3].Width +
                                                this.lVParameter.Columns[5].Width);

            // Set current slider value
            this.excelTrackBarSizeControl.LabelPercent.Text = trunc.ToString() + " %";
            this.lVParameter.ShowItemToolTips = true;
            this.lVParameter.Refresh();
        }
        /// <summary>
        /// The last mouse position seen. MouseMove can repeat for an unchanged position, and
        /// comparing against it keeps the hint tooltip from being shown again each time.
        /// </summary>
        Point mLastPos = new Point(-1, -1);
        /// <summary>
        /// Created on first mouse move over the list and reused afterwards.
        /// </summary>
        private ToolTip mTooltip = null;



        private void listview_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo info = lVParameter.HitTest(e.X, e.Y);

            if (this.mTooltip == null)
                this.mTooltip = new ToolTip();

            if (mLastPos != e.Location)
            {
                // The tooltip appears only over a cell showing "√", the hint marker, for 2 s at
                // the cursor.
                if (info.Item != null && info.SubItem.Text == "√")
                {
                    this.mTooltip.ToolTipTitle = this.cData.translationZENMEZO.TranslateText("HintToolTipTitle");
                    this.mTooltip.Show(this.cData.translationZENMEZO.TranslateText("HintToolTipText"),
                                        info.Item.ListView, e.X, e.Y, 2000);
                }
            }
            mLastPos = e.Location;
        }


        private void lVParameter_MouseDown(object sender, MouseEventArgs e)
        {
            System.Windows.Forms.HScrollBar hscroll = sender as System.Windows.Forms.HScrollBar;
            if (hscroll != null)
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
