/*
 * Runs an oscilloscope window that polls a device through cData.Comm on a System.Timers.Timer,
 * writes each reading into the Plotter control's channels and mirrors the values onto an optional
 * digital display. buttonStart_Click probes the device, attaches one of two Elapsed handlers and
 * takes a first reading as the time baseline. Each timer cycle then switches the timer off, reads,
 * draws and switches it on again in a finally. buttonStop_Click waits on the shared timerBusy
 * counter before closing the session. Recordings are saved to or read from a binary .osz file with
 * a sibling .dao parameter file, or exported as CSV. Channel, axis, speed and time settings are
 * kept per device type and version in a text file and re-applied when the window is shown.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Hashtable = System.Collections.Hashtable;
using DictionaryEntry = System.Collections.DictionaryEntry;
using DormeVex.Forms.Graph;
using System.Drawing.Printing;
using DormeVex.Data;
using DormeVex.Properties;

namespace DormeVex.Forms
{
	/// <summary>
	/// Oscilloscope window: records and plots the channels of the device.
	/// </summary>
	public class PlotterForm : Form
	{
		/// <summary>
		/// Bit field of the digital inputs filled by ReadOsziValues; each digital channel takes its
		/// own bit out of it with its channelMask.
		/// </summary>
		private int actualValueDigital = 0;

        /// <summary>
        /// AutoReset is switched off in the constructor, so each Elapsed runs exactly one cycle on
        /// a thread-pool thread. The next cycle is scheduled only when a handler sets Enabled back
        /// to true at the end of the previous one.
        /// </summary>
        public System.Timers.Timer plotterTimer = new System.Timers.Timer();
        private int timeCount = 0;
        /// <summary>
        /// Snapshot of the first four channels' ranges, taken in the constructor once their default
        /// settings are in place.
        /// </summary>
        private double[] initialMinimums = new double[4];
		private double[] initialMaximums = new double[4];

        public DormeVex.Data.CData cData;
        /// <summary>
        /// Analog readings filled by ReadOsziValues, packed in the order of the enabled analog
        /// channels and consumed through the running index jj.
        /// </summary>
        private double[] actualValues = new double[8];
        public  PlotterSettings plotterSettings;
        /// <summary>
        /// Last device time counter value, kept in unwrapped form; each cycle measures its time
        /// step against it and detects a counter overflow from it.
        /// </summary>
        private int startTime = 0;

        /// <summary>
        /// The four arrays below are indexed by visible-curve position 0 to 7: entries 0 to 3 hold
        /// the designer controls, entries 4 to 7 are created in Oszi8LegendInit.
        /// </summary>
        public System.Windows.Forms.Label[] yAxisLabels = new System.Windows.Forms.Label[8];
        public System.Windows.Forms.Label[] labelColors = new System.Windows.Forms.Label[8];
        public System.Windows.Forms.Button[] btnChannels = new System.Windows.Forms.Button[8];
        public System.Windows.Forms.Panel[] legendPanels = new System.Windows.Forms.Panel[8];
        /// <summary>
        /// Switches WritePlotterFile between the binary .osz layout and CSV; MI_SaveCSV_Click sets
        /// it only for the duration of its SaveFile call.
        /// </summary>
        bool saveCSVFile = false;
		public MainMenu MenuBar;
		private MenuItem MI_File;
		private MenuItem MI_Open;
		private MenuItem MI_Channels;
		private MenuItem MI_YAxis;
		private MenuItem menuItem1;
		/// <summary>
		/// Menu item per visible-curve position: 0 to 3 are the designer items on the menu bar, 4
		/// to 7 sit inside the MI_ChMore submenu.
		/// </summary>
		public MenuItem[] MI_Chs = new System.Windows.Forms.MenuItem[8];
		public MenuItem MI_Ch1;
		public MenuItem MI_Ch2;
		public MenuItem MI_Ch3;
		public MenuItem MI_Ch4;
		public MenuItem MI_ChMore;
        /// <summary>
        /// Copied from the selected configuration entry's OsziMode at start and passed unchanged to
        /// every ReadOsziValues call.
        /// </summary>
        private int osziState;
        private int timerBusy = 0;          //counts re-entrant Timer callbacks; decremented in finally so the count can never leak
        private bool stopFromTimer = false; //set while StopPlotterWithMessage is appended to a failing timer cycle (which already maintains timerBusy, so these must not double-count)
        private bool osziDraining = false;  //set while pending readings are drained; suppresses the display update per reading
        private bool osziFromFile = false;  //the curves were loaded from a plotter file
        private bool osziApplying = false;  //set while saved settings are applied
        /// <summary>
        /// PlotterForm_VisibleChanged compares this with OsziSettingsKey, so saved settings are
        /// applied again only after the selected configuration changes.
        /// </summary>
        private string appliedKey = null;   //configuration whose saved settings were applied last
        private bool osziNoFallback = false; //no settings of another firmware version are taken
  
        private Panel panelPlotter;
        public Label lbYName1;
		private Button btnCh4;
		private Button btnCh3;
		private Button btnCh2;
		private Button btnCh1;
		private Panel pLegende4;
        private Label yAxisLabel4;
        private Label labelColor4;
        private Panel pLegende3;
        private Label yAxisLabel3;
        private Label labelColor3;
        private Panel pLegende2;
        private Label yAxisLabel2;
        private Label labelColor2;
        private Panel pLegende1;
        private Label yAxisLabel1;
        private Label labelColor1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lbTimeScale;
        private System.Windows.Forms.NumericUpDown timeUpDown;
        public System.Windows.Forms.Button buttonStart;
        public System.Windows.Forms.Button buttonStop;
        public System.Windows.Forms.NumericUpDown speedUpDown;
        private Button btnZoomAus;
        private Label lbSampleRate;
        public Plotter plotter;
		private Panel panel1;
        private ToolBar toolBar;
		private Panel panel2;
        public Label lbYName2;
		public Label lbYName4;
		public Label lbYName3;
		public Panel pLegende;
		private MenuItem MI_Print;
		private Image imageToPrint;
		private Button btnZoomPositiv;
		private Button btnZoomNegativ;
		private ImageList imgList;
		private CheckBox cBRoll;
		private Label lbVersionInfo;
		private Label lbDevice;
		public GroupBox gBDescription;
		public TextBox tB_Description;
		private MenuItem MI_Description;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Device type of the recorded data, filled when a file is opened
        /// </summary>
        public string Type;
        private MenuItem MI_SaveAs;
        private MenuItem MI_SaveCSV;
        private MenuItem menuItem3;
        /// <summary>
        /// Hardware version of the recorded data, filled when a file is opened
        /// </summary>
        public string Version;
        public DormeVex.Forms.DigitalDisplayForm digitalDisplay;
        /// <summary>
        /// aktIndex and aktChannel carry arguments to the parameterless UpdateDigitalDisplay. The
        /// timer thread writes them and then calls Invoke, which blocks until the UI thread has run
        /// the call, so the values stay stable for that call.
        /// </summary>
        private int aktIndex = 0;
        private Button btnDigitalDisplay;
        private int aktChannel;
        /// <summary>
        /// Value of nowTime taken when a channel still had no points; subtracting it makes each
        /// recording's curves start at time 0.
        /// </summary>
        private int timeElapsedOffset = 0;
        private MenuItem MI_Default;
		/// <summary>
		/// Designer values of the two spin boxes, captured in OsziSettingsInit before any saved
		/// settings change them. They serve as fallbacks in ApplyOsziSettings and as the target of
		/// ResetOsziToDefault.
		/// </summary>
		private decimal defaultSpeed;
		private decimal defaultTime;
        #region dlg handling
        /// <summary>
        /// The order of steps matters. InitializeComponent creates the controls. OsziSettingsInit
        /// captures the designer spin box values and creates MI_Default, which Translate later
        /// renames. The btnChannels/yAxisLabels/labelColors slots 0 to 3 must be filled before
        /// Oszi8LegendInit reads btnChannels[0..3]. plotterSettings must exist before Translate,
        /// because Translate calls its SetLegendText.
        /// </summary>
        public PlotterForm(DormeVex.Data.CData _cData)
		{
            InitializeComponent();
			// Runs right after InitializeComponent so that defaultSpeed and defaultTime still hold
			// the designer values (20 ms and 2 s) before anything changes the spin boxes.
			OsziSettingsInit();
            plotter.cData = _cData;
            cData = _cData;
            //channel label initialization only once.
            btnChannels[0] = btnCh1;
            btnChannels[1] = btnCh2;
            btnChannels[2] = btnCh3;
            btnChannels[3] = btnCh4;
            yAxisLabels[0] = yAxisLabel1;
            yAxisLabels[1] = yAxisLabel2;
            yAxisLabels[2] = yAxisLabel3;
            yAxisLabels[3] = yAxisLabel4;
            labelColors[0] = labelColor1;
            labelColors[1] = labelColor2;
            labelColors[2] = labelColor3;
            labelColors[3] = labelColor4;
            //8-channel legend: reuse the four legend panels, add four more (designer clones) and build a menu for the up to eight visible curves
            Oszi8LegendInit();
            // Only channel 0 starts enabled; channels 1 to 3 get their colours and names now, so
            // they are ready when they are switched on later.
            plotter.Channels[0].Enabled = true;
			plotter.Channels[0].YAxisName = "";
			plotter.Channels[0].ChannelColor = Color.Red;
			plotter.Channels[0].YName = "y1";
			plotter.Channels[1].Enabled = false;
			plotter.Channels[1].YAxisName = "";
			plotter.Channels[1].ChannelColor = Color.Blue;
			plotter.Channels[1].YName = "y2";
			plotter.Channels[2].Enabled = false;
			plotter.Channels[2].YAxisName = "";
			plotter.Channels[2].ChannelColor = Color.Green;
			plotter.Channels[2].YName = "y3";
			plotter.Channels[3].Enabled = false;
			plotter.Channels[3].YAxisName = "";
			plotter.Channels[3].ChannelColor = Color.Purple;
			plotter.Channels[3].YName = "y4";

			#region timer init
			// Initializing values
			plotter.ActiveMinValue = plotter.Channels[0].MinimumValue;
			plotter.ActiveMaxValue = plotter.Channels[0].MaximumValue;

            plotterTimer.AutoReset = false;
            plotterTimer.Enabled = false;

            // Resets the minimum to 20 before the spin box value is turned into the timer interval
            // and the plot rate.
            SpeedUpDownMinimumtoDefault();
            plotterTimer.Interval = (double)speedUpDown.Value;
			plotter.PlotRate = (int)speedUpDown.Value;            
            #endregion
			// State changes of the plotter are passed on to plotterSettings through
			// plotter_PlotterStateChanged.
			plotter.PlotterStateChanged += new DormeVex.Forms.Graph.Plotter.PlotterEventHandler(plotter_PlotterStateChanged);
			yAxisLabel1.Text = plotter.ActiveChannel.YAxisName;
			labelColor1.ForeColor = plotter.ActiveChannel.ChannelColor;

            //Data Initialization
            initialMinimums[0] = plotter.Channels[0].MinimumValue;
            initialMinimums[1] = plotter.Channels[1].MinimumValue;
            initialMinimums[2] = plotter.Channels[2].MinimumValue;
            initialMinimums[3] = plotter.Channels[3].MinimumValue;
            initialMaximums[0] = plotter.Channels[0].MaximumValue;
            initialMaximums[1] = plotter.Channels[1].MaximumValue;
            initialMaximums[2] = plotter.Channels[2].MaximumValue;
            initialMaximums[3] = plotter.Channels[3].MaximumValue;

            //Set App icon
            Icon icon = new Icon(cData.GetExecPath() + "App.ico");
            this.Icon = icon;

            plotterSettings = new PlotterSettings(this);
			// Worked example: a 1920x1040 working area gives a 1770x940 window; a 1024x700 area
			// gives the fixed 990x710.
			this.Size = new System.Drawing.Size (Screen.PrimaryScreen.WorkingArea.Width > 1024 ? Screen.PrimaryScreen.WorkingArea.Width - 150 : 990, Screen.PrimaryScreen.WorkingArea.Height > 740 ? Screen.PrimaryScreen.WorkingArea.Height - 100 : 710);
            // Called last, because it needs plotterSettings and MI_Default, which are both created
            // above.
            this.Translate();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called with disposing true; the
            // base class disposes the controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region dlg layout
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlotterForm));
			this.MenuBar = new System.Windows.Forms.MainMenu(this.components);
			this.MI_File = new System.Windows.Forms.MenuItem();
			this.MI_Open = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.MI_SaveAs = new System.Windows.Forms.MenuItem();
			this.MI_SaveCSV = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.MI_Print = new System.Windows.Forms.MenuItem();
			this.MI_Channels = new System.Windows.Forms.MenuItem();
			this.MI_YAxis = new System.Windows.Forms.MenuItem();
			this.MI_Ch1 = new System.Windows.Forms.MenuItem();
			this.MI_Ch2 = new System.Windows.Forms.MenuItem();
			this.MI_Ch3 = new System.Windows.Forms.MenuItem();
			this.MI_Ch4 = new System.Windows.Forms.MenuItem();
			this.MI_Description = new System.Windows.Forms.MenuItem();
			this.panelPlotter = new System.Windows.Forms.Panel();
			this.gBDescription = new System.Windows.Forms.GroupBox();
			this.tB_Description = new System.Windows.Forms.TextBox();
			this.pLegende = new System.Windows.Forms.Panel();
			this.btnCh1 = new System.Windows.Forms.Button();
			this.pLegende1 = new System.Windows.Forms.Panel();
			this.yAxisLabel1 = new System.Windows.Forms.Label();
			this.labelColor1 = new System.Windows.Forms.Label();
			this.pLegende2 = new System.Windows.Forms.Panel();
			this.yAxisLabel2 = new System.Windows.Forms.Label();
			this.labelColor2 = new System.Windows.Forms.Label();
			this.pLegende3 = new System.Windows.Forms.Panel();
			this.yAxisLabel3 = new System.Windows.Forms.Label();
			this.labelColor3 = new System.Windows.Forms.Label();
			this.pLegende4 = new System.Windows.Forms.Panel();
			this.yAxisLabel4 = new System.Windows.Forms.Label();
			this.labelColor4 = new System.Windows.Forms.Label();
			this.btnCh4 = new System.Windows.Forms.Button();
			this.btnCh2 = new System.Windows.Forms.Button();
			this.btnCh3 = new System.Windows.Forms.Button();
			this.lbYName4 = new System.Windows.Forms.Label();
			this.lbYName3 = new System.Windows.Forms.Label();
			this.lbYName2 = new System.Windows.Forms.Label();
			this.lbYName1 = new System.Windows.Forms.Label();
			this.plotter = new DormeVex.Forms.Graph.Plotter();
			this.lbSampleRate = new System.Windows.Forms.Label();
			this.imgList = new System.Windows.Forms.ImageList(this.components);
			this.speedUpDown = new System.Windows.Forms.NumericUpDown();
			this.buttonStop = new System.Windows.Forms.Button();
			this.buttonStart = new System.Windows.Forms.Button();
			this.timeUpDown = new System.Windows.Forms.NumericUpDown();
			this.lbTimeScale = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnDigitalDisplay = new System.Windows.Forms.Button();
			this.lbDevice = new System.Windows.Forms.Label();
			this.lbVersionInfo = new System.Windows.Forms.Label();
			this.cBRoll = new System.Windows.Forms.CheckBox();
			this.btnZoomNegativ = new System.Windows.Forms.Button();
			this.btnZoomPositiv = new System.Windows.Forms.Button();
			this.btnZoomAus = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.panelPlotter.SuspendLayout();
			this.gBDescription.SuspendLayout();
			this.pLegende.SuspendLayout();
			this.pLegende1.SuspendLayout();
			this.pLegende2.SuspendLayout();
			this.pLegende3.SuspendLayout();
			this.pLegende4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.speedUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.timeUpDown)).BeginInit();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// MenuBar
			// 
			this.MenuBar.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_File,
            this.MI_Channels,
            this.MI_YAxis,
            this.MI_Ch1,
            this.MI_Ch2,
            this.MI_Ch3,
            this.MI_Ch4,
            this.MI_Description});
			// 
			// MI_File
			// 
			this.MI_File.Index = 0;
			this.MI_File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_Open,
            this.menuItem1,
            this.MI_SaveAs,
            this.MI_SaveCSV,
            this.menuItem3,
            this.MI_Print});
			this.MI_File.Text = "File";
			// 
			// MI_Open
			// 
			this.MI_Open.Index = 0;
			this.MI_Open.Text = "Open";
			this.MI_Open.Click += new System.EventHandler(this.MI_Open_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// MI_SaveAs
			// 
			this.MI_SaveAs.Index = 2;
			this.MI_SaveAs.Text = "Save as";
			this.MI_SaveAs.Click += new System.EventHandler(this.MI_SaveAs_Click);
			// 
			// MI_SaveCSV
			// 
			this.MI_SaveCSV.Index = 3;
			this.MI_SaveCSV.Text = "SaveCSV";
			this.MI_SaveCSV.Click += new System.EventHandler(this.MI_SaveCSV_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 4;
			this.menuItem3.Text = "-";
			// 
			// MI_Print
			// 
			this.MI_Print.Index = 5;
			this.MI_Print.Text = "Print";
			this.MI_Print.Click += new System.EventHandler(this.MI_Print_Click);
			// 
			// MI_Channels
			// 
			this.MI_Channels.Index = 1;
			this.MI_Channels.Text = "Channels";
			this.MI_Channels.Click += new System.EventHandler(this.MI_Channels_Click);
			// 
			// MI_YAxis
			// 
			this.MI_YAxis.Index = 2;
			this.MI_YAxis.Text = "Y-Axis";
			this.MI_YAxis.Click += new System.EventHandler(this.MI_YAxis_Click);
			// 
			// MI_Ch1
			// 
			this.MI_Ch1.Index = 3;
			this.MI_Ch1.Text = "Ch1";
			this.MI_Ch1.Click += new System.EventHandler(this.MI_Ch1_Click);
			// 
			// MI_Ch2
			// 
			this.MI_Ch2.Index = 4;
			this.MI_Ch2.Text = "Ch2";
			this.MI_Ch2.Click += new System.EventHandler(this.MI_Ch2_Click);
			// 
			// MI_Ch3
			// 
			this.MI_Ch3.Index = 5;
			this.MI_Ch3.Text = "Ch3";
			this.MI_Ch3.Click += new System.EventHandler(this.MI_Ch3_Click);
			// 
			// MI_Ch4
			// 
			this.MI_Ch4.Index = 6;
			this.MI_Ch4.Text = "Ch4";
			this.MI_Ch4.Click += new System.EventHandler(this.MI_Ch4_Click);
			// 
			// MI_Description
			// 
			this.MI_Description.Index = 7;
			this.MI_Description.Text = "Beschreibung";
			this.MI_Description.Click += new System.EventHandler(this.MI_Description_Click);
			// 
			// panelPlotter
			// 
			this.panelPlotter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelPlotter.Controls.Add(this.gBDescription);
			this.panelPlotter.Controls.Add(this.pLegende);
			this.panelPlotter.Controls.Add(this.lbYName4);
			this.panelPlotter.Controls.Add(this.lbYName3);
			this.panelPlotter.Controls.Add(this.lbYName2);
			this.panelPlotter.Controls.Add(this.lbYName1);
			this.panelPlotter.Controls.Add(this.plotter);
			this.panelPlotter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelPlotter.Location = new System.Drawing.Point(0, 0);
			this.panelPlotter.Name = "panelPlotter";
			this.panelPlotter.Size = new System.Drawing.Size(1085, 390);
			this.panelPlotter.TabIndex = 0;
			// 
			// gBDescription
			// 
			this.gBDescription.Controls.Add(this.tB_Description);
			this.gBDescription.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.gBDescription.Location = new System.Drawing.Point(0, 298);
			this.gBDescription.Name = "gBDescription";
			this.gBDescription.Size = new System.Drawing.Size(1083, 90);
			this.gBDescription.TabIndex = 175;
			this.gBDescription.TabStop = false;
			this.gBDescription.Text = "Description";
			// 
			// tB_Description
			// 
			this.tB_Description.Dock = DockStyle.Fill;
			this.tB_Description.Location = new System.Drawing.Point(3, 16);
			this.tB_Description.Multiline = true;
			this.tB_Description.Name = "tB_Description";
			this.tB_Description.ScrollBars = ScrollBars.Both;
			this.tB_Description.Size = new System.Drawing.Size(1077, 71);
			this.tB_Description.TabIndex = 0;
			// 
			// pLegende
			// 
			this.pLegende.AccessibleRole = System.Windows.Forms.AccessibleRole.Equation;
			this.pLegende.Controls.Add(this.btnCh1);
			this.pLegende.Controls.Add(this.pLegende1);
			this.pLegende.Controls.Add(this.pLegende2);
			this.pLegende.Controls.Add(this.pLegende3);
			this.pLegende.Controls.Add(this.pLegende4);
			this.pLegende.Controls.Add(this.btnCh4);
			this.pLegende.Controls.Add(this.btnCh2);
			this.pLegende.Controls.Add(this.btnCh3);
			this.pLegende.Location = new System.Drawing.Point(324, 0);
			this.pLegende.Name = "pLegende";
			this.pLegende.Size = new System.Drawing.Size(696, 50);
			this.pLegende.TabIndex = 174;
			this.pLegende.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pLegende_MouseDown);
			// 
			// btnCh1
			// 
			this.btnCh1.AutoEllipsis = true;
			this.btnCh1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCh1.Location = new System.Drawing.Point(0, 27);
			this.btnCh1.Name = "btnCh1";
			this.btnCh1.Size = new System.Drawing.Size(90, 23);
			this.btnCh1.TabIndex = 166;
			this.btnCh1.Text = "y1 [bar]";
			this.btnCh1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnCh1.Click += new System.EventHandler(this.btnCh1_Click);
			// 
			// pLegende1
			// 
			this.pLegende1.Controls.Add(this.yAxisLabel1);
			this.pLegende1.Controls.Add(this.labelColor1);
			this.pLegende1.Location = new System.Drawing.Point(0, 0);
			this.pLegende1.Name = "pLegende1";
			this.pLegende1.Size = new System.Drawing.Size(156, 29);
			this.pLegende1.TabIndex = 158;
			// 
			// yAxisLabel1
			// 
			this.yAxisLabel1.AutoSize = true;
			this.yAxisLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.yAxisLabel1.Location = new System.Drawing.Point(30, 6);
			this.yAxisLabel1.Name = "yAxisLabel1";
			this.yAxisLabel1.Size = new System.Drawing.Size(40, 12);
			this.yAxisLabel1.TabIndex = 1;
			this.yAxisLabel1.Text = "Legende";
			// 
			// labelColor1
			// 
			this.labelColor1.BackColor = System.Drawing.Color.Lime;
			this.labelColor1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelColor1.Location = new System.Drawing.Point(0, 12);
			this.labelColor1.Name = "labelColor1";
			this.labelColor1.Size = new System.Drawing.Size(18, 3);
			this.labelColor1.TabIndex = 0;
			// 
			// pLegende2
			// 
			this.pLegende2.Controls.Add(this.yAxisLabel2);
			this.pLegende2.Controls.Add(this.labelColor2);
			this.pLegende2.Location = new System.Drawing.Point(180, 0);
			this.pLegende2.Name = "pLegende2";
			this.pLegende2.Size = new System.Drawing.Size(156, 29);
			this.pLegende2.TabIndex = 159;
			// 
			// yAxisLabel2
			// 
			this.yAxisLabel2.AutoSize = true;
			this.yAxisLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.yAxisLabel2.Location = new System.Drawing.Point(30, 6);
			this.yAxisLabel2.Name = "yAxisLabel2";
			this.yAxisLabel2.Size = new System.Drawing.Size(40, 12);
			this.yAxisLabel2.TabIndex = 1;
			this.yAxisLabel2.Text = "Legende";
			// 
			// labelColor2
			// 
			this.labelColor2.BackColor = System.Drawing.Color.Lime;
			this.labelColor2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelColor2.Location = new System.Drawing.Point(0, 12);
			this.labelColor2.Name = "labelColor2";
			this.labelColor2.Size = new System.Drawing.Size(18, 3);
			this.labelColor2.TabIndex = 0;
			this.labelColor2.Text = "__";
			// 
			// pLegende3
			// 
			this.pLegende3.Controls.Add(this.yAxisLabel3);
			this.pLegende3.Controls.Add(this.labelColor3);
			this.pLegende3.Location = new System.Drawing.Point(360, 0);
			this.pLegende3.Name = "pLegende3";
			this.pLegende3.Size = new System.Drawing.Size(156, 29);
			this.pLegende3.TabIndex = 160;
			// 
			// yAxisLabel3
			// 
			this.yAxisLabel3.AutoSize = true;
			this.yAxisLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.yAxisLabel3.Location = new System.Drawing.Point(30, 6);
			this.yAxisLabel3.Name = "yAxisLabel3";
			this.yAxisLabel3.Size = new System.Drawing.Size(40, 12);
			this.yAxisLabel3.TabIndex = 1;
			this.yAxisLabel3.Text = "Legende";
			// 
			// labelColor3
			// 
			this.labelColor3.BackColor = System.Drawing.Color.Lime;
			this.labelColor3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelColor3.Location = new System.Drawing.Point(0, 12);
			this.labelColor3.Name = "labelColor3";
			this.labelColor3.Size = new System.Drawing.Size(18, 3);
			this.labelColor3.TabIndex = 0;
			this.labelColor3.Text = "__";
			// 
			// pLegende4
			// 
			this.pLegende4.Controls.Add(this.yAxisLabel4);
			this.pLegende4.Controls.Add(this.labelColor4);
			this.pLegende4.Location = new System.Drawing.Point(540, 0);
			this.pLegende4.Name = "pLegende4";
			this.pLegende4.Size = new System.Drawing.Size(156, 29);
			this.pLegende4.TabIndex = 161;
			// 
			// yAxisLabel4
			// 
			this.yAxisLabel4.AutoSize = true;
			this.yAxisLabel4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.yAxisLabel4.Location = new System.Drawing.Point(30, 6);
			this.yAxisLabel4.Name = "yAxisLabel4";
			this.yAxisLabel4.Size = new System.Drawing.Size(40, 12);
			this.yAxisLabel4.TabIndex = 1;
			this.yAxisLabel4.Text = "Legende";
			// 
			// labelColor4
			// 
			this.labelColor4.BackColor = System.Drawing.Color.Lime;
			this.labelColor4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelColor4.Location = new System.Drawing.Point(0, 12);
			this.labelColor4.Name = "labelColor4";
			this.labelColor4.Size = new System.Drawing.Size(18, 3);
			this.labelColor4.TabIndex = 0;
			this.labelColor4.Text = "__";
			// 
			// btnCh4
			// 
			this.btnCh4.AutoEllipsis = true;
			this.btnCh4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCh4.Location = new System.Drawing.Point(540, 27);
			this.btnCh4.Name = "btnCh4";
			this.btnCh4.Size = new System.Drawing.Size(90, 23);
			this.btnCh4.TabIndex = 169;
			this.btnCh4.Text = "y1 [bar]";
			this.btnCh4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnCh4.Click += new System.EventHandler(this.btnCh4_Click);
			// 
			// btnCh2
			// 
			this.btnCh2.AutoEllipsis = true;
			this.btnCh2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCh2.Location = new System.Drawing.Point(180, 27);
			this.btnCh2.Name = "btnCh2";
			this.btnCh2.Size = new System.Drawing.Size(90, 23);
			this.btnCh2.TabIndex = 167;
			this.btnCh2.Text = "y1 [bar]";
			this.btnCh2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnCh2.Click += new System.EventHandler(this.btnCh2_Click);
			// 
			// btnCh3
			// 
			this.btnCh3.AutoEllipsis = true;
			this.btnCh3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnCh3.Location = new System.Drawing.Point(360, 27);
			this.btnCh3.Name = "btnCh3";
			this.btnCh3.Size = new System.Drawing.Size(90, 23);
			this.btnCh3.TabIndex = 168;
			this.btnCh3.Text = "y1 [bar]";
			this.btnCh3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnCh3.Click += new System.EventHandler(this.btnCh3_Click);
			// 
			// lbYName4
			// 
			this.lbYName4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbYName4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbYName4.Location = new System.Drawing.Point(216, 15);
			this.lbYName4.Name = "lbYName4";
			this.lbYName4.Size = new System.Drawing.Size(48, 24);
			this.lbYName4.TabIndex = 173;
			this.lbYName4.Text = "4";
			this.lbYName4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbYName3
			// 
			this.lbYName3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbYName3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbYName3.Location = new System.Drawing.Point(150, 15);
			this.lbYName3.Name = "lbYName3";
			this.lbYName3.Size = new System.Drawing.Size(48, 24);
			this.lbYName3.TabIndex = 172;
			this.lbYName3.Text = "3";
			this.lbYName3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbYName2
			// 
			this.lbYName2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbYName2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbYName2.Location = new System.Drawing.Point(84, 15);
			this.lbYName2.Name = "lbYName2";
			this.lbYName2.Size = new System.Drawing.Size(48, 24);
			this.lbYName2.TabIndex = 171;
			this.lbYName2.Text = "2";
			this.lbYName2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lbYName1
			// 
			this.lbYName1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbYName1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbYName1.Location = new System.Drawing.Point(18, 15);
			this.lbYName1.Name = "lbYName1";
			this.lbYName1.Size = new System.Drawing.Size(48, 24);
			this.lbYName1.TabIndex = 170;
			this.lbYName1.Text = "1";
			this.lbYName1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// plotter
			// 
			this.plotter.ActiveMaxValue = 0F;
			this.plotter.ActiveMinValue = 0F;
			this.plotter.ActiveOffset = 0F;
			this.plotter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.plotter.BackColor = System.Drawing.SystemColors.Control;
			this.plotter.CompressedMode = false;
			this.plotter.CurrentState = DormeVex.Forms.Graph.Plotter.PlotterState.Reset;
			this.plotter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.plotter.GraduationsX = 5;
			this.plotter.GraduationsY = 5;
			this.plotter.GraphArea = new System.Drawing.Rectangle(220, 60, 833, 197);
			this.plotter.GraphAreaColor = System.Drawing.Color.White;
			this.plotter.GraphMarginBottom = 40;
			this.plotter.GraphMarginLeft = 220;
			this.plotter.GraphMarginRight = 30;
			this.plotter.GraphMarginTop = 60;
			this.plotter.GridlineColor = System.Drawing.Color.LightGray;
			this.plotter.Gridlines = DormeVex.Forms.Graph.GridStyles.Grid;
			this.plotter.Location = new System.Drawing.Point(0, 0);
			this.plotter.Name = "plotter";
			this.plotter.PlotRate = 100;
			this.plotter.Size = new System.Drawing.Size(1083, 297);
			this.plotter.TabIndex = 0;
			this.plotter.TimeDisplayStyle = DormeVex.Forms.Graph.TimeAxisStyle.SecondWithUnitDisplay;
			this.plotter.TotalTimeElapsed = 0;
			this.plotter.Transparency = 100;
			this.plotter.ValueFormat = "{0:F}";
			this.plotter.XAxisColor = System.Drawing.Color.Black;
			this.plotter.XRange = System.TimeSpan.Parse("00:00:02");
			this.plotter.YAxisColor = System.Drawing.Color.Black;
			// 
			// lbSampleRate
			// 
			this.lbSampleRate.Location = new System.Drawing.Point(379, 5);
			this.lbSampleRate.Name = "lbSampleRate";
			this.lbSampleRate.Size = new System.Drawing.Size(120, 26);
			this.lbSampleRate.TabIndex = 156;
			this.lbSampleRate.Text = "SampleRate";
			this.lbSampleRate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// imgList
			// 
			this.imgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgList.ImageStream")));
			this.imgList.TransparentColor = System.Drawing.Color.Lime;
			this.imgList.Images.SetKeyName(0, "ZoomAus.bmp");
			this.imgList.Images.SetKeyName(1, "ZoomPositiv.bmp");
			this.imgList.Images.SetKeyName(2, "ZoomNegativ.bmp");
			// 
			// speedUpDown
			// 
			this.speedUpDown.Location = new System.Drawing.Point(506, 8);
			this.speedUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.speedUpDown.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.speedUpDown.Name = "speedUpDown";
			this.speedUpDown.Size = new System.Drawing.Size(60, 20);
			this.speedUpDown.TabIndex = 157;
			this.speedUpDown.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.speedUpDown.ValueChanged += new System.EventHandler(this.speedUpDown_ValueChanged);
			// 
			// buttonStop
			// 
			this.buttonStop.Enabled = false;
			this.buttonStop.Location = new System.Drawing.Point(96, 6);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new System.Drawing.Size(78, 26);
			this.buttonStop.TabIndex = 154;
			this.buttonStop.Text = "Stop";
			this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
			// 
			// buttonStart
			// 
			this.buttonStart.Location = new System.Drawing.Point(11, 6);
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.Size = new System.Drawing.Size(78, 26);
			this.buttonStart.TabIndex = 153;
			this.buttonStart.Text = "Start";
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// timeUpDown
			// 
			this.timeUpDown.Location = new System.Drawing.Point(728, 8);
			this.timeUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.timeUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.timeUpDown.Name = "timeUpDown";
			this.timeUpDown.Size = new System.Drawing.Size(60, 20);
			this.timeUpDown.TabIndex = 158;
			this.timeUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.timeUpDown.ValueChanged += new System.EventHandler(this.timeUpDownValueChanged);
			// 
			// lbTimeScale
			// 
			this.lbTimeScale.Location = new System.Drawing.Point(601, 5);
			this.lbTimeScale.Name = "lbTimeScale";
			this.lbTimeScale.Size = new System.Drawing.Size(120, 26);
			this.lbTimeScale.TabIndex = 159;
			this.lbTimeScale.Text = "TimeScale";
			this.lbTimeScale.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(572, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 23);
			this.label1.TabIndex = 160;
			this.label1.Text = "ms";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(794, 6);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 23);
			this.label3.TabIndex = 161;
			this.label3.Text = "s";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnDigitalDisplay);
			this.panel1.Controls.Add(this.lbDevice);
			this.panel1.Controls.Add(this.lbVersionInfo);
			this.panel1.Controls.Add(this.cBRoll);
			this.panel1.Controls.Add(this.btnZoomNegativ);
			this.panel1.Controls.Add(this.btnZoomPositiv);
			this.panel1.Controls.Add(this.label3);
			this.panel1.Controls.Add(this.lbSampleRate);
			this.panel1.Controls.Add(this.timeUpDown);
			this.panel1.Controls.Add(this.lbTimeScale);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.btnZoomAus);
			this.panel1.Controls.Add(this.buttonStop);
			this.panel1.Controls.Add(this.buttonStart);
			this.panel1.Controls.Add(this.speedUpDown);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.toolBar);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(1085, 423);
			this.panel1.TabIndex = 1;
			// 
			// btnDigitalDisplay
			// 
			this.btnDigitalDisplay.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.btnDigitalDisplay.Image = global::DormeVex.Properties.Resources.Multimeter;
			this.btnDigitalDisplay.Location = new System.Drawing.Point(337, 6);
			this.btnDigitalDisplay.Name = "btnDigitalDisplay";
			this.btnDigitalDisplay.Size = new System.Drawing.Size(40, 26);
			this.btnDigitalDisplay.TabIndex = 167;
			this.btnDigitalDisplay.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnDigitalDisplay.Click += new System.EventHandler(this.btnDigitalDisplayClick);
			// 
			// lbDevice
			// 
			this.lbDevice.Location = new System.Drawing.Point(984, 5);
			this.lbDevice.Name = "lbDevice";
			this.lbDevice.Size = new System.Drawing.Size(132, 13);
			this.lbDevice.TabIndex = 166;
			this.lbDevice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lbVersionInfo
			// 
			this.lbVersionInfo.Location = new System.Drawing.Point(984, 20);
			this.lbVersionInfo.Name = "lbVersionInfo";
			this.lbVersionInfo.Size = new System.Drawing.Size(132, 13);
			this.lbVersionInfo.TabIndex = 165;
			this.lbVersionInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cBRoll
			// 
			this.cBRoll.Location = new System.Drawing.Point(865, 8);
			this.cBRoll.Name = "cBRoll";
			this.cBRoll.Size = new System.Drawing.Size(90, 20);
			this.cBRoll.TabIndex = 164;
			this.cBRoll.Text = "Refresh";
			this.cBRoll.UseVisualStyleBackColor = true;
			this.cBRoll.CheckedChanged += new System.EventHandler(this.cBRoll_CheckedChanged);
			// 
			// btnZoomNegativ
			// 
			this.btnZoomNegativ.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btnZoomNegativ.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnZoomNegativ.ImageIndex = 2;
			this.btnZoomNegativ.ImageList = this.imgList;
			this.btnZoomNegativ.Location = new System.Drawing.Point(274, 6);
			this.btnZoomNegativ.Name = "btnZoomNegativ";
			this.btnZoomNegativ.Size = new System.Drawing.Size(27, 26);
			this.btnZoomNegativ.TabIndex = 163;
			this.btnZoomNegativ.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnZoomNegativ.Click += new System.EventHandler(this.btnZoomNegativ_Click);
			// 
			// btnZoomPositiv
			// 
			this.btnZoomPositiv.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btnZoomPositiv.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnZoomPositiv.ImageIndex = 1;
			this.btnZoomPositiv.ImageList = this.imgList;
			this.btnZoomPositiv.Location = new System.Drawing.Point(239, 6);
			this.btnZoomPositiv.Name = "btnZoomPositiv";
			this.btnZoomPositiv.Size = new System.Drawing.Size(27, 26);
			this.btnZoomPositiv.TabIndex = 162;
			this.btnZoomPositiv.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnZoomPositiv.Click += new System.EventHandler(this.btnZoomPositiv_Click);
			// 
			// btnZoomAus
			// 
			this.btnZoomAus.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btnZoomAus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnZoomAus.ImageIndex = 0;
			this.btnZoomAus.ImageList = this.imgList;
			this.btnZoomAus.Location = new System.Drawing.Point(204, 6);
			this.btnZoomAus.Name = "btnZoomAus";
			this.btnZoomAus.Size = new System.Drawing.Size(28, 26);
			this.btnZoomAus.TabIndex = 156;
			this.btnZoomAus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnZoomAus.Click += new System.EventHandler(this.btnZoomAus_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.panelPlotter);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 33);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(1085, 390);
			this.panel2.TabIndex = 11;
			// 
			// toolBar
			// 
			this.toolBar.AllowDrop = true;
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.ButtonSize = new System.Drawing.Size(75, 27);
			this.toolBar.DropDownArrows = true;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(1085, 33);
			this.toolBar.TabIndex = 10;
			// 
			// PlotterForm
			// 
			this.ClientSize = new System.Drawing.Size(1085, 423);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.MenuBar;
			this.MinimumSize = new System.Drawing.Size(840, 462);
			this.Name = "PlotterForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Oscilloscope";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PlotterForm_Closing);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlotterForm_FormClosing);
			this.Load += new System.EventHandler(this.PlotterFormLoad);
			this.VisibleChanged += new System.EventHandler(this.PlotterForm_VisibleChanged);
			this.Resize += new System.EventHandler(this.PlotterForm_Resize);
			this.panelPlotter.ResumeLayout(false);
			this.gBDescription.ResumeLayout(false);
			this.gBDescription.PerformLayout();
			this.pLegende.ResumeLayout(false);
			this.pLegende1.ResumeLayout(false);
			this.pLegende1.PerformLayout();
			this.pLegende2.ResumeLayout(false);
			this.pLegende2.PerformLayout();
			this.pLegende3.ResumeLayout(false);
			this.pLegende3.PerformLayout();
			this.pLegende4.ResumeLayout(false);
			this.pLegende4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.speedUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.timeUpDown)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        #region user code
        /// <summary>
        /// Translates the window title, menus, labels, buttons and the plotter's context menu.
        /// File, Open, SaveAs and SaveAsCSV use fixed keys. The others use the control's current
        /// Text as the key, so their result depends on those texts still being the designer strings
        /// when this runs.
        /// </summary>
        public void Translate()
        {
            //layout
            this.Text = cData.translationHCS.TranslateText(this.Text);
            MI_File.Text = cData.translationHCS.TranslateText("File");
            MI_Open.Text = cData.translationHCS.TranslateText("Open");
            MI_SaveAs.Text = cData.translationHCS.TranslateText("SaveAs");
            MI_SaveCSV.Text = cData.translationHCS.TranslateText("SaveAsCSV");

            MI_Channels.Text = cData.translationHCS.TranslateText(MI_Channels.Text);
            
            MI_YAxis.Text = cData.translationHCS.TranslateText(MI_YAxis.Text);           
            MI_Description.Text = cData.translationHCS.TranslateText(MI_Description.Text);
            MI_Default.Text = cData.translationHCS.Text("OsziDefault", "Default settings", "Standardeinstellungen", "Paramètres par défaut");
            //plotterforms
            plotterSettings.SetLegendText();
            MI_Print.Text = cData.translationHCS.TranslateText(MI_Print.Text);
            lbSampleRate.Text = cData.translationHCS.TranslateText(lbSampleRate.Text);
			lbTimeScale.Text = cData.translationHCS.TranslateText(lbTimeScale.Text);
			buttonStart.Text = cData.translationHCS.TranslateText(buttonStart.Text);
			buttonStop.Text = cData.translationHCS.TranslateText(buttonStop.Text);

			gBDescription.Text = cData.translationHCS.TranslateText(gBDescription.Text);
			// The plotter's context-menu items are translated the same way, keyed by their current
			// text.
			for (int i=0;i<plotter.contextMenuStrip.Items.Count;i++)
			{
				plotter.contextMenuStrip.Items[i].Text = cData.translationHCS.TranslateText(plotter.contextMenuStrip.Items[i].Text);
			}
		}

        /// <summary>
        /// Sets the minimum back to 20, the designer value, which allows sample intervals down to
        /// 20 ms again.
        /// </summary>
        public void SpeedUpDownMinimumtoDefault()
        {
            speedUpDown.Minimum = 20;             
        }

        /// <summary>
        /// Raises the minimum to the device's minimum sample time. If the current value lies below
        /// it, NumericUpDown lifts the value to the new minimum, and speedUpDown_ValueChanged then
        /// updates the timer interval and the plot rate.
        /// </summary>
        public void SpeedUpDownMinimumtoMinsampleValue()
        {
            // Minsample is text; ConvertToDouble first adapts its decimal separator, so a value
            // such as "0,5" or "0.5" parses under the current culture.
            speedUpDown.Minimum = (decimal)ConvertToDouble(cData.Minsample);
        }      
        #endregion

        #region timer fun
        /// <summary>
        /// The spin box value in milliseconds becomes both the timer interval and PlotRate.
        /// buttonStart_Click also calls this directly with null arguments.
        /// </summary>
        private void speedUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			//set new interval
			plotterTimer.Interval = (double)speedUpDown.Value;
			plotter.PlotRate = (int)speedUpDown.Value;
		}

		/// <summary>
		/// Starting takes two communication sessions. The first probes with
		/// SetOsziParametersWithSampleTime; its result sets NewOszi and chooses which Elapsed
		/// handler is attached. The second sets the parameters and takes a first reading, whose
		/// device time becomes startTime. A null sender skips the confirmation that existing points
		/// will be discarded.
		/// </summary>
		public void buttonStart_Click(object sender, System.EventArgs e)
		{
            // The time width is handed to cData before any communication starts.
            cData.TimeUpDown = timeUpDown.Value;
            bool ok;

			// The warning is shown only when the active channel already holds points and the call
			// came from a control; Cancel leaves everything unchanged.
			if (plotter.ActiveChannel.Points.Count != 0 && sender != null)
			{
				string s = "StartDeletesOsziData";
				string s1 = cData.translationHCS.TranslateText("Warning");
				s = cData.translationHCS.TranslateText(s);
				DialogResult result = System.Windows.Forms.MessageBox.Show(s, s1, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

				if (result == DialogResult.Cancel)
				{
					return;
				}
			}

            // First start request with a new type of Oszi
            cData.OsziTooManyChannels = false;   //only reset a "too many channels" alert
            // && short-circuits: the probe runs only if InitComOszi succeeded. A failed session or
            // a rejected probe both give ok false, which selects the cycle handler for the older
            // device. The session is closed right after in either case.
            ok = InitComOszi() && (cData.Comm.SetOsziParametersWithSampleTime(plotter, false));
            cData.Comm.ExitComm();

            // NewOszi is read again in TimerElapsedWorker, which then skips the extra status read.
            cData.NewOszi = ok;
            if (cData.OsziTooManyChannels)
            {
                ShowOsziTooManyChannels();
            }
            else
            {
                if (cData.NewOszi)
                {
                    // Removing both handlers first keeps exactly one Elapsed handler, whichever
                    // path ran at the last start; removing an unattached handler does nothing.
                    plotterTimer.Elapsed -= new System.Timers.ElapsedEventHandler(plotterTimer_Elapsed);
                    plotterTimer.Elapsed -= new System.Timers.ElapsedEventHandler(plotterTimer_Elapsed_New);
                    plotterTimer.Elapsed += new System.Timers.ElapsedEventHandler(plotterTimer_Elapsed_New);
                    plotterTimer.Interval = 1; // 1 ms is a sufficient start value, but it doesn't matter
                    plotter.PlotRate = 1;
                }
                else
                {
                    plotterTimer.Elapsed -= new System.Timers.ElapsedEventHandler(plotterTimer_Elapsed_New);
                    plotterTimer.Elapsed -= new System.Timers.ElapsedEventHandler(plotterTimer_Elapsed);
                    plotterTimer.Elapsed += new System.Timers.ElapsedEventHandler(plotterTimer_Elapsed);
                    // The older device path paces its readings with the timer interval taken from
                    // the spin box.
                    plotterTimer.Interval = (double)speedUpDown.Value;
                    plotter.PlotRate = (int)speedUpDown.Value;
                }

                // Pushes the spin box values into the timer, the plot rate and XRange for both
                // branches. The interval is replaced by 0.1 ms before the timer is enabled, and
                // each cycle sets PlotRate from the device times.
                speedUpDown_ValueChanged(null, null);
                timeUpDownValueChanged(null, null);
                // Closes the timer and discards all points. Afterwards every channel is empty, so
                // the first reading resets timeElapsedOffset and the curves start at time 0.
                ResetAction();           
                // The mode of the selected configuration entry is fixed for the whole recording.
                osziState = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].OsziMode;
                // Controls that would change the setup are locked while recording.
                // buttonStop_Click, or the failure branch below, unlocks them again.
                buttonStart.Enabled = false;
                cBRoll.Enabled = false;
                btnZoomAus.Hide();
                btnZoomPositiv.Hide();
                btnZoomNegativ.Hide();
                UpdateMenu(false); 
                // Both flags stay set for the whole start sequence and are cleared at its end,
                // whether or not the start succeeded.
                cData.DownloadRequest = true;
                cData.Delayed = true;
                // Sets the time reference that plotterTimer_Elapsed_New_Inner compares against
                // when it decides whether to send the software trigger after 900 ms.
                cData.Comm.StartOsziTimeNow = System.DateTime.Now; //Reset timestamp for first time readout
                cData.startDate = System.DateTime.Now;
                // Start Communication
                if (cData.Simulate || 
                    ((InitComOszi()) &&
                     (cData.Comm.SetOsziParameters(plotter, true)) &&
                     (cData.Comm.ReadOsziValues(ref startTime, ref actualValues, ref actualValueDigital, plotter, osziState))))
                {
                    plotterTimer.Interval = 0.1;   // very short run-up, so the Timer delay is ~0
                    plotterTimer.Enabled = true;
                    plotter.Start();
                    buttonStop.Enabled = true;
                }
                else
                {
                   // The device may report a channel limit during this second session as well. The
                   // session is closed before the message is shown.
                   if (cData.OsziTooManyChannels)
                   {
                       cData.Comm.ExitComm();           //do not start with a communication error flag
                       ShowOsziTooManyChannels();
                   }
                    // Failure path: the controls are unlocked again, and buttonStop stays disabled
                    // because nothing is running.
                    buttonStart.Enabled = true;
                    btnZoomAus.Show();
                    btnZoomPositiv.Show();
                    btnZoomNegativ.Show();
                    UpdateMenu(true);
                }

                // Cleared on both the success and the failure path.
                cData.Delayed = false;
                cData.DownloadRequest = false;
            }
        }

        /// <summary>
        /// Returns true only when InitComm succeeds, the serial number is unchanged and no upload
        /// is pending. Example: if a different card is now connected, the serial number changes.
        /// The user is told to upload, the session is closed, the previous serial number is
        /// restored, and the result is false.
        /// </summary>
        private bool InitComOszi()
        {
            bool ok = false;
            string serialNo = cData.SerialNo;

            if (cData.Comm.InitComm(this)) 
            {
                // UploadMandatory is set by OpenPlotterFile after a .dao file is loaded, so a
                // start after opening a recording takes this branch.
                if ((cData.SerialNo != serialNo) || cData.UploadMandatory)
                {
                    System.Windows.Forms.MessageBox.Show(this, cData.translationHCS.TranslateText("ExecuteUpload"), "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    cData.Comm.ExitComm();
                    cData.SerialNo = serialNo;
                }
                else
                {
                    cData.hcsAppl.SetStatusBar();
                    ok = true;
                }
            }
            return ok;
        }

		/// <summary>
		/// The null checks cover items created at run time: MI_Chs[4..7] and MI_ChMore come from
		/// Oszi8LegendInit, and MI_Default from OsziSettingsInit.
		/// </summary>
		private void UpdateMenu(bool enabled)
		{
			MI_File.Enabled = enabled;
			MI_Channels.Enabled = enabled;
			MI_YAxis.Enabled = enabled;
            MI_Default.Enabled = enabled;
            for (int i = 0; i < MI_Chs.Length; i++) { if (MI_Chs[i] != null) MI_Chs[i].Enabled = enabled; }
            if (MI_ChMore != null) MI_ChMore.Enabled = enabled;
        }
        
        /// <summary>
        /// The order of steps is needed. The timer is switched off, and the plotter is set to
        /// Stopped, which makes a running cycle return or skip its restart. WaitForTimerIdle lets
        /// any cycle still inside finish. Only then is the device stopped and the session closed,
        /// so no cycle uses the connection after it is closed. This method is also called with null
        /// arguments from StopPlotterWithMessage and from the closing and hiding handlers.
        /// </summary>
        public void buttonStop_Click(object sender, System.EventArgs e)
		{
            plotterTimer.Enabled = false;
            //Stop plotter drawing
            plotter.Stop();
            //Let any plotterTimer_Elapsed that already passed its testing point (and might have loaded a fresh reading) run to completion.
            //Otherwise its remainder would overwrite CurrentValue/TotalTimeElapsed/digital display after the final sample and leave a jump in the curve.
            WaitForTimerIdle();
            //Stop the oscilloscope running on the device
            cData.Comm.StoppOszi_New();
            //Close the comm session
            cData.Comm.ExitComm();

            buttonStop.Enabled = false;
			// While RefreshAction is set, Start stays disabled after the stop.
			if (!cData.RefreshAction)
			{
				buttonStart.Enabled = true;
			} 
			cBRoll.Enabled = true;
			btnZoomAus.Show();
			btnZoomPositiv.Show();
			btnZoomNegativ.Show();
			UpdateMenu(true);
		}

        private void ResetAction()
        {
            // Close, unlike Enabled = false, also ends a timer whose last cycle switched it off: setting
            // the interval at the start would otherwise raise one more Elapsed, a second cycle.
            plotterTimer.Close();
            //Reset plotter so that every data point will be discarded			
            plotter.Reset();
        }

        /// <summary>
        /// Both wrappers share the timerBusy counter, so WaitForTimerIdle covers whichever handler
        /// buttonStart_Click attached.
        /// </summary>
        private void plotterTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Called by the Timer thread: keep the re-entrance count balanced in all paths so it can never get stuck > 0 and block WaitForTimerIdle
            System.Threading.Interlocked.Increment(ref timerBusy);
            try { plotterTimer_Elapsed_Inner(sender, e); }
            finally { System.Threading.Interlocked.Decrement(ref timerBusy); }
        }

        private void plotterTimer_Elapsed_New(object sender, System.Timers.ElapsedEventArgs e)
        {
            // See plotterTimer_Elapsed
            System.Threading.Interlocked.Increment(ref timerBusy);
            try { plotterTimer_Elapsed_New_Inner(sender, e); }
            finally { System.Threading.Interlocked.Decrement(ref timerBusy); }
        }

        /// <summary>
        /// Wait until no Timer callback is in flight (timerBusy == 0), so the caller can act on a fully consistent state.
        /// </summary>
        private void WaitForTimerIdle()
        {
            if (stopFromTimer) return;   //StopPlotterWithMessage is appended to a failing timer cycle; that cycle still maintains timerBusy until its own finally lets go, a wait here would deadlock
            DateTime deadline = DateTime.Now.AddMilliseconds(3000);   //safety bound (~3 s) so a missed decrement can never hang the UI
            // DoEvents lets the UI thread handle messages while it waits. A cycle can block in
            // this.Invoke until the UI thread runs its display update; without message handling
            // here, that cycle could not finish and the wait would only end at the 3 s limit.
            while (System.Threading.Thread.VolatileRead(ref timerBusy) > 0 && DateTime.Now < deadline)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Cycle for the older device path: one reading per Elapsed. The reading is written into
        /// the enabled channels, pushed to the digital display and drawn.
        /// </summary>
        private void plotterTimer_Elapsed_Inner(object sender, System.Timers.ElapsedEventArgs e)
        {
            int currOszTimeValue = 0;
            Boolean ok = false;

            // AutoReset is off, so each Elapsed runs one cycle; the timer is switched off here as
            // well and switched on again only in the finally, which starts the next cycle.
            plotterTimer.Enabled = false;
            //Don't do anything if plotter is stopped
            if (plotter.CurrentState == DormeVex.Forms.Graph.Plotter.PlotterState.Stopped)
            {
                // Leave plotterTimer disabled, pendings actions will abort this timer in a smooth way. 
                // There's no need to restart it here!
                return;
            }            
            try
            {
                #region Simulation
                // Simulation: each enabled channel gets a value computed from the time since
                // cData.startDate, which is reset while the channel has no points.
                if (cData.Simulate)
                {
                    ok = true;
                    for (int k = 0; k < plotter.Channels.Count; k++)
                    {
                        if (plotter.Channels[k].Enabled)
                        {
                            //store actual time for later use
                            if (plotter.Channels[k].Points.Count == 0)
                            {
                                cData.startDate = System.DateTime.Now;
                            }
                            cData.stoppDate = System.DateTime.Now;
                            TimeSpan ts = cData.stoppDate - cData.startDate;
                            plotter.Channels[k].TotalTimeElapsed = (int)ts.TotalMilliseconds;

                            // the first cData.monitorItemsLength number of channels are analog signals, the others are digital signals
                            if (k < cData.monitorItemsLength)
                            {
                                // for the analog signals generate a changing value for testing purposes
                                float value = (float)(ts.TotalMilliseconds) / 100;
                                // Worked example: 2300 ms gives 23, then 9, then -5, so channel k
                                // shows -5 + k. The loop keeps values within -9 and 5 before the
                                // channel offset k is added.
                                while (value > 5)
									value -= 14;
								plotter.Channels[k].CurrentValue = value+k;
                            }
                            else
                            {
                                // for the digital signals generate an continuous-on/off signal, a different frequency for each digital signal
                                float value = plotter.Channels[k].TotalTimeElapsed % (k * 80);
                                if (value > (k * 40))
                                {
                                    plotter.Channels[k].CurrentValue = 1;
                                }
                                else
                                {
                                    plotter.Channels[k].CurrentValue = 0;
                                }
                            }
                        }    // if (plotter.Channels[k].Enabled)
                    }
                    timeCount += 38;
                }
                #endregion
                else
                {
                    // read the values of the Oszi
                    ok = cData.Comm.ReadOsziValues(ref currOszTimeValue, ref actualValues, ref actualValueDigital, plotter, osziState);
                    // The user may have stopped the plotter while the read was in progress.
                    // Returning here skips drawing; the finally sees Stopped and does not restart
                    // the timer.
                    if (plotter.CurrentState == DormeVex.Forms.Graph.Plotter.PlotterState.Stopped) { return; }
                    //else CurrentState is "Running" ...
                    cData.stoppDate = System.DateTime.Now;

                    #region TimeStamp
                    if (ok)
                    {
                        //Handle overflow of device time value
                        while (currOszTimeValue <= startTime) { currOszTimeValue += 65535; }
                        //Set plotter interval to read values as fast as possible
                        plotter.PlotRate = System.Convert.ToInt32((currOszTimeValue - startTime) * 2.048);
                        //Set actual starting value
                        startTime = currOszTimeValue;
                        
                        int jj = 0; //counter for read data 

                        // startTime keeps growing across overflows (for example 131000 after two),
                        // so nowTime keeps increasing for the whole recording.
                        int nowTime = (int)(startTime * 2.048);
                        
                        plotter.TotalTimeElapsed = nowTime;

                        // set actual values for each activated channel
                        for (int k = 0; k < plotter.Channels.Count; k++)
                        {
                            if (plotter.Channels[k].Enabled)
                            {
                                //store first time for later use
                                if (plotter.Channels[k].Points.Count == 0) { timeElapsedOffset = nowTime; }
                                //calculate and set the elapsed time of the actual channel
                                plotter.Channels[k].TotalTimeElapsed = nowTime - timeElapsedOffset;

                                // the analogue signals come first, the remainder are digital signals
                                if (k < cData.monitorItemsLength)
                                {
                                    //write the actual value read from the device
                                    plotter.Channels[k].CurrentValue = (float)actualValues[jj++];
                                }
                                else
                                {
                                    //for the digital signals
                                    int channelNumber = k - cData.monitorItemsLength;
                                    // The channel's mask bit is reduced to 0 or 1.
                                    int actualValue = actualValueDigital & cData.dC.digitalChannels[channelNumber].channelMask;
                                    actualValue = (actualValue > 0) ? 1 : 0;
                                    
                                    // For this mask bit, when it is set, a status read is made and
                                    // the hex text returned in id_hhlm is parsed; Convert with
                                    // base 16 accepts the 0x prefix. The parsed value is shifted
                                    // above bit 15 and ORed in, so the curve value carries it in
                                    // its upper bits. Example: id_hhlm "3" gives 0x30001.
                                    if ((cData.dC.digitalChannels[channelNumber].channelMask == 0x200) && (actualValue == 1))
                                    {
                                        string bexvalue = string.Empty;
                                        string comm_status = string.Empty;
                                        string id_hhlm = string.Empty;
                                        
                                        cData.Comm.ReadStatus("9998", ref bexvalue, ref comm_status, ref id_hhlm);
                                        
                                        int logic = Convert.ToInt16("0x" + id_hhlm, 16);
                                        
                                        actualValue |= logic << 16;
                                    }
                                    
                                    //write the actual value
                                    plotter.Channels[k].CurrentValue = actualValue;
                                }
                            }    // if (plotter.Channels[k].Enabled)
                        }    // for (int k = 0; k < plotter.Channels.Count; k++)
                    }    // if (ok)
                    #endregion
                }

                //set values for the AnzeigeMWE
                //chose always the actual selected channels and pipe the values to the corresponding channel display
                //first ever generate counter{aktChannel} which counts the actual displays to fill
                aktChannel = 0;
                // aktChannel counts the enabled channels, so the n-th enabled channel goes to
                // display n, whatever its channel number.
                for (int k = 0; k < plotter.Channels.Count; k++)
				{
					if (plotter.Channels[k].Enabled)
					{
                        aktIndex = k;   // global index since we can't pass arguments because of Invoke.
						
                        // Do not call SetUnit automatically; otherwise this would cause a flickering every plotter cycle.

						this.Invoke(new MethodInvoker(this.UpdateDigitalDisplay));
                        aktChannel++; 
					}
				}   //for channel counter

                plotter.UpdateDisplay();
            }
            finally
            {
                // A stopped plotter leaves the timer off. A good cycle schedules the next one. A
                // failed cycle hands the stop and the error message to the UI thread, and the
                // timer stays off.
                if (plotter.CurrentState != Plotter.PlotterState.Stopped)
                {
                    if (ok)
                    {
                        //Restart timer for next cycle
                        plotterTimer.Enabled = true;
                    }
                    else
                    {
                        // Should only be called once!!
                        this.Invoke(new MethodInvoker(this.StopPlotterWithMessage)); 
                    }
                }
            }
        }

        /// <summary>
        /// Cycle for the newer device path. One reading is taken, sending the software trigger if
        /// more than 900 ms have passed, and then readings the device still has pending are
        /// drained. The digital displays are updated once with the last values and the plot is
        /// redrawn. Restart and error handling in the finally match the older cycle.
        /// </summary>
        private void plotterTimer_Elapsed_New_Inner(object sender, System.Timers.ElapsedEventArgs e)
        {
            plotterTimer.Enabled = false;
            //Don't do anything if plotter is stopped
            if (plotter.CurrentState == DormeVex.Forms.Graph.Plotter.PlotterState.Stopped)
            {
                // Leave plotterTimer disabled, pendings actions will abort this timer in a smooth way. 
                // There's no need to restart it here!
                return;
            }

            bool ok = true;
            try
            {
               double ms = (DateTime.Now - cData.Comm.StartOsziTimeNow).TotalMilliseconds;
                // Example: 950 ms since StartOsziTimeNow gives true. SendTrigger resets that time
                // stamp, so the next trigger goes out after another 900 ms.
                bool sendTrigger = (ms > 900) ? true : false;                       

                int decreaseInterval = 1;

                if (plotter.PlotRate < 60)
                {
                    decreaseInterval++;
                }
                if (plotter.PlotRate < 30)
                {
                    decreaseInterval++;
                }
                if (plotter.PlotRate < 25)
                {
                    decreaseInterval++;
                }
                if (plotter.PlotRate < 16)
                {
                    decreaseInterval++;
                }
                if (plotter.PlotRate < 14)
                {
                    decreaseInterval++;
                }

                //=== read one reading, then drain whatever the device still has pending (bounded to 5000 readings per call).
                //    osziDraining suppresses the display update for every single reading.
                osziDraining = true;
                try
                {
                    ok = TimerElapsedWorker(sendTrigger);
                    int poll = 0;
                    // Draining ends on a failed reading, a stop, an empty device queue, or after
                    // 5000 extra readings in this call. Only the first reading may send the
                    // trigger.
                    while (ok && plotter.CurrentState != Plotter.PlotterState.Stopped && cData.Comm.OsziPending > 0 && poll++ < 5000)
                    {
                        ok = TimerElapsedWorker(false);
                    }
                }
                finally { osziDraining = false; }

                // One display update with the values of the last reading replaces the updates that
                // were skipped while draining.
                if (ok && !(plotter.CurrentState == Plotter.PlotterState.Stopped))
                {
                    UpdateDigitalDisplays();
                }

                decreaseInterval = 0;

                plotter.UpdateDisplay();

                if (plotter.PlotRate < 25)
                {
                    plotter.UpdateDisplay();
                }
            }
            finally
            {
                if (plotter.CurrentState != Plotter.PlotterState.Stopped)
                {
                    if (ok)
                    {                        
                        //Restart timer for next cycle
                        plotterTimer.Enabled = true;
                    }
                    else
                    {
                        // Should only be called once!!
                        this.Invoke(new MethodInvoker(this.StopPlotterWithMessage));
                    }
                }
            }
        }

        /// <summary>
        /// Writes 't' followed by a carriage return (13) as raw bytes, then restarts the 900 ms
        /// trigger interval from this write.
        /// </summary>
        private void SendTrigger() // software trigger
        {
            cData.HCSCOM.bWriteRaw(new byte[] { (byte)'t', 13 }, 2);
            System.Diagnostics.Debug.WriteLine("\t\t\t\tEnd write trigger:    " + Convert.ToString((System.DateTime.Now - cData.Comm.StartOsziTimeNow).TotalMilliseconds));
            cData.Comm.StartOsziTimeNow = DateTime.Now;
        }

        /// <summary>
        /// Processes one reading the same way as plotterTimer_Elapsed_Inner, with three
        /// differences. The trigger is sent right after the read. The status read runs only on the
        /// older device path. The displays are updated only when not draining. The returned ok
        /// drives the drain loop and the restart decision of the caller.
        /// </summary>
        private bool TimerElapsedWorker(bool sendTrigger = false)
        {
            int currOszTimeValue = 0;
            Boolean ok = false;

            #region Simulation
            if (cData.Simulate)
            {
                ok = true;
                for (int k = 0; k < plotter.Channels.Count; k++)
                {
                    if (plotter.Channels[k].Enabled)
                    {
                        //store actual time for later use
                        if (plotter.Channels[k].Points.Count == 0)
                        {
                            cData.startDate = System.DateTime.Now;
                        }
                        cData.stoppDate = System.DateTime.Now;
                        TimeSpan ts = cData.stoppDate - cData.startDate;
                        plotter.Channels[k].TotalTimeElapsed = (int)ts.TotalMilliseconds;

                        // the first cData.monitorItemsLength number of channels are analog signals, the others are digital signals
                        if (k < cData.monitorItemsLength)
                        {
                            // for the analog signals generate a changing value for testing purposes
                            float value = (float)(ts.TotalMilliseconds) / 100;
                            while (value > 5)
                                value -= 14;
                            plotter.Channels[k].CurrentValue = value + k;
                        }
                        else
                        {
                            // for the digital signals generate an continuous-on/off signal, a different frequency for each digital signal
                            float value = plotter.Channels[k].TotalTimeElapsed % (k * 80);
                            if (value > (k * 40))
                            {
                                plotter.Channels[k].CurrentValue = 1;
                            }
                            else
                            {
                                plotter.Channels[k].CurrentValue = 0;
                            }
                        }
                    }    // if (plotter.Channels[k].Enabled)
                }
                timeCount += 38;
            }
            #endregion
            else
            {
                // read the values of the Oszi
                ok = cData.Comm.ReadOsziValues(ref currOszTimeValue, ref actualValues, ref actualValueDigital, plotter, osziState);
                // The trigger is sent after the read and before the stop check, so it also goes
                // out when a stop arrived during the read.
                if (sendTrigger)
                {
                    SendTrigger();
                }
                // ok is returned unchanged; the caller's loop also checks the plotter state, so no
                // further reading follows.
                if (plotter.CurrentState == DormeVex.Forms.Graph.Plotter.PlotterState.Stopped) { return ok; }
                //else CurrentState is "Running" ...
                cData.stoppDate = System.DateTime.Now;

                #region TimeStamp
                // The overflow handling, time scaling and channel filling below match
                // plotterTimer_Elapsed_Inner step by step.
                if (ok)
                {
                    //Handle overflow of device time value
                    while (currOszTimeValue <= startTime) { currOszTimeValue += 65535; }
                    //Set plotter interval to read values as fast as possible
                    plotter.PlotRate = System.Convert.ToInt32((currOszTimeValue - startTime) * 2.048);
                    //Set actual starting value
                    startTime = currOszTimeValue;

                    int jj = 0; //counter for read data 

                    int nowTime = (int)(startTime * 2.048);

                    plotter.TotalTimeElapsed = nowTime;

                    // set actual values for each activated channel
                    for (int k = 0; k < plotter.Channels.Count; k++)
                    {
                        if (plotter.Channels[k].Enabled)
                        {
                            //store first time for later use
                            if (plotter.Channels[k].Points.Count == 0) { timeElapsedOffset = nowTime; }
                            //calculate and set the elapsed time of the actual channel
                            plotter.Channels[k].TotalTimeElapsed = nowTime - timeElapsedOffset;

                            // the analogue signals come first, the remainder are digital signals
                            if (k < cData.monitorItemsLength)
                            {
                                //write the actual value read from the device
                                plotter.Channels[k].CurrentValue = (float)actualValues[jj++];
                            }
                            else
                            {
                                //for the digital signals
                                int channelNumber = k - cData.monitorItemsLength;
                                int actualValue = actualValueDigital & cData.dC.digitalChannels[channelNumber].channelMask;
                                actualValue = (actualValue > 0) ? 1 : 0;

                                if ((cData.dC.digitalChannels[channelNumber].channelMask == 0x200) && (actualValue == 1))
                                {
                                    string bexvalue = string.Empty;
                                    string comm_status = string.Empty;
                                    string id_hhlm = string.Empty;
                                    if (!cData.NewOszi) //only the old oscilloscope reads the IO status with an extra command
                                    {
                                        cData.Comm.ReadStatus("9998", ref bexvalue, ref comm_status, ref id_hhlm);
                                        int logic = Convert.ToInt16("0x" + id_hhlm, 16);
                                        actualValue |= logic << 16;
                                    }
                                }

                                //write the actual value
                                plotter.Channels[k].CurrentValue = actualValue;
                            }
                        }    // if (plotter.Channels[k].Enabled)
                    }    // for (int k = 0; k < plotter.Channels.Count; k++)
                }    // if (ok)
                #endregion
            }
            // While draining, the caller makes a single display update afterwards instead.
            if (!osziDraining)
            {
                UpdateDigitalDisplays();
            }
            return ok;
        }

        /// <summary>
        /// Runs on the timer thread. Each enabled channel causes one blocking Invoke that passes
        /// its value to display position aktChannel.
        /// </summary>
        private void UpdateDigitalDisplays()
        {
            //set values for the AnzeigeMWE
            //chose always the actual selected channels and pipe the values to the corresponding channel display
            //first ever generate counter{aktChannel} which counts the actual displays to fill
            aktChannel = 0;
            for (int k = 0; k < plotter.Channels.Count; k++)
            {
                if (plotter.Channels[k].Enabled)
                {
                    aktIndex = k;   // global index since we can't pass arguments because of Invoke.

                    // Do not call SetUnit automatically; otherwise this would cause a flickering every plotter cycle.

                    this.Invoke(new MethodInvoker(this.UpdateDigitalDisplay));
                    aktChannel++;
                }
            }   //for channel counter
        }

        /// <summary>
        /// Runs on the UI thread and reads the aktChannel and aktIndex values the timer thread set
        /// just before its Invoke.
        /// </summary>
        private void UpdateDigitalDisplay()
        {
            // just to pass from a delegate (void function without any argument).
            UpdateDigitalDisplay(aktChannel, aktIndex, (double)plotter.Channels[aktIndex].CurrentValue);
        }

        /// <summary>
        /// Returns early while there is no digital display or no channel items. Positions 4 and up
        /// go through the Displays array, and only as far as it reaches; positions 0 to 3 use
        /// Display1 to Display4. A position of 4 or more beyond the array matches no case and
        /// changes nothing. The format comes from the channel's axis decimals; for example, 2
        /// decimals turn 3.14159 into "3.14".
        /// </summary>
        public void UpdateDigitalDisplay(int channel, int index, double value)
        {
            
            if (digitalDisplay == null || cData.ChannelItems == null) { return; }

            // channels beyond the fourth only as far as the digital display has displays for them
            if (channel >= 4 && channel < digitalDisplay.Displays.Length)
            {
                // Unit and decimals come from the y-axis assigned to the channel item at index,
                // not from the display position.
                digitalDisplay.Displays[channel].SetUnit = cData.axisItems[cData.ChannelItems[index].yAxis].unit;
                string fOut = "{0:F" + cData.axisItems[cData.ChannelItems[index].yAxis].decimals.ToString() + "}";
                digitalDisplay.Displays[channel].SetValue = String.Format(fOut, value);
            }
            else
            {            
                switch (channel)
                {
                    case 0:
                        digitalDisplay.Display1.SetUnit = cData.axisItems[cData.ChannelItems[index].yAxis].unit;
                        int d1 = cData.axisItems[cData.ChannelItems[index].yAxis].decimals;
                        String fOut1 = "{0:F" + d1.ToString() + "}";
                        digitalDisplay.Display1.SetValue = String.Format(fOut1, value);
                        Debug.WriteLine("DigitValue1:  " + String.Format(fOut1, value));
                        break;
                    case 1:
                        digitalDisplay.Display2.SetUnit = cData.axisItems[cData.ChannelItems[index].yAxis].unit;
                        int d2 = cData.axisItems[cData.ChannelItems[index].yAxis].decimals;
                        String fOut2 = "{0:F" + d2.ToString() + "}";
                        digitalDisplay.Display2.SetValue = String.Format(fOut2, value);
                        break;
                    case 2:
                        digitalDisplay.Display3.SetUnit = cData.axisItems[cData.ChannelItems[index].yAxis].unit;
                        int d3 = cData.axisItems[cData.ChannelItems[index].yAxis].decimals;
                        String fOut3 = "{0:F" + d3.ToString() + "}";
                        digitalDisplay.Display3.SetValue = String.Format(fOut3, value);
                        break;
                    case 3:
                        digitalDisplay.Display4.SetUnit = cData.axisItems[cData.ChannelItems[index].yAxis].unit;
                        int d4 = cData.axisItems[cData.ChannelItems[index].yAxis].decimals;
                        String fOut4 = "{0:F" + d4.ToString() + "}";
                        digitalDisplay.Display4.SetValue = String.Format(fOut4, value);
                        break;
                }
            }
        }

        /// <summary>
        /// Reached through Invoke from a failing cycle, which still counts in timerBusy while it
        /// waits. stopFromTimer makes WaitForTimerIdle skip its wait, and the finally clears the
        /// flag again. The message box opens on the UI thread, so the failing cycle's Invoke
        /// returns only after the user closes it.
        /// </summary>
        private void StopPlotterWithMessage()
        {
            stopFromTimer = true;
            try { this.buttonStop_Click(null, null); }
            finally { stopFromTimer = false; }
            System.Windows.Forms.MessageBox.Show(this, cData.translationHCS.TranslateText("CommunicationError"), cData.translationHCS.TranslateText("Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }

		#endregion

		/// <summary>
		/// Passes each plotter state change on to plotterSettings.
		/// </summary>
		private void plotter_PlotterStateChanged(object sender, DormeVex.Forms.Graph.PlotterEventArgs e)
		{
			plotterSettings.UpdatePlotterStateChanged();
		}
        #region plotter form events
        /// <summary>
        /// Cancels the close and only hides the window, so the same form object is reused.
        /// Recording is stopped and the main window's controls are enabled again. A null e is
        /// accepted for direct calls. Hide raises VisibleChanged, whose handler saves the
        /// oscilloscope settings.
        /// </summary>
        public void PlotterForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (e != null) { e.Cancel = true; }
            this.buttonStop_Click(null, null);
            this.Hide();
            cData.hcsAppl.cBFilter.Enabled = true;
            cData.hcsAppl.cBVersion.Enabled = true;
            cData.hcsAppl.TB_MONITOR.Enabled = true;
            cData.hcsAppl.TB_DOWNLOAD.Enabled = true;
            cData.hcsAppl.TB_UPLOAD.Enabled = true;
            cData.hcsAppl.MI_Monitor.Enabled = true;
            cData.hcsAppl.MI_Download.Enabled = true;
            cData.hcsAppl.MI_Upload.Enabled = true;
            //hide the digital display
            cData.hcsAppl.DigitalDisplayHide();
        }

        /// <summary>
        /// The settings dialog loads first, then the channel buttons are highlighted and the build
        /// and device labels are filled.
        /// </summary>
        private void PlotterFormLoad(object sender, System.EventArgs e)
        {
            plotterSettings.PlotterFormLoad();
            UpdateButtonStyle();
            UpdateDeviceAndBuildState();
        }

        /// <summary>
        /// Fills the build label from the application version and the device label from cData.Type
        /// and cData.Version, both at 7 point size.
        /// </summary>
        public void UpdateDeviceAndBuildState()
        {
            lbVersionInfo.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lbVersionInfo.Text = "Build  " + Application.ProductVersion;
            lbDevice.Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lbDevice.Text = cData.Type + "  V " + cData.Version;
        }

        /// <summary>
        /// Turns the number of seconds into an "hh:mm:ss" XRange. Example: 75 gives "01:" and "15",
        /// which parses as 00:01:15; 1000 gives 00:16:40. The range is also copied to savedXRange
        /// before the scroll bar is recalculated.
        /// </summary>
        private void timeUpDownValueChanged(object sender, System.EventArgs e)
        {
            cData.TimeUpDown = timeUpDown.Value;
            int time = (int)timeUpDown.Value;
            string min = "00:";
            string sec = string.Format("{0:D2}", time);
            if (time > 59)
            {
                //time in min:
                min = string.Format("{0:D2}:", ((int)(time / 60)));
                sec = string.Format("{0:D2}", time - ((int)(time / 60)) * 60);
            }
            plotter.XRange = System.TimeSpan.Parse("00:" + min + sec);
            plotter.savedXRange = plotter.XRange;
            plotter.SetHScrollBar();
            plotter.Refresh();
        }

        private void PlotterForm_Resize(object sender, System.EventArgs e)
        {
            plotter.Refresh();
        }
        #endregion
        #region menu items
        /// <summary>
        /// The settings dialog is reloaded and translated every time before it opens modally, so it
        /// shows the current channel state.
        /// </summary>
        private void MI_Channels_Click(object sender, System.EventArgs e)
		{
			plotterSettings.PlotterFormLoad();
			plotterSettings.Translate();
			plotterSettings.ShowDialog(this);
			this.Refresh();
		}

		/// <summary>
		/// The channel list is refreshed before the axis dialog opens, and the legend texts
		/// afterwards, because axis changes alter units and names.
		/// </summary>
		private void MI_YAxis_Click(object sender, System.EventArgs e)
		{
			plotterSettings.FillChannelList(false);
			AxisSettings dlg = new AxisSettings(this);
			dlg.ShowDialog(this);
			plotterSettings.SetLegendText();
			this.Refresh();
		}

		/// <summary>
		/// The flag makes SaveFile write CSV and is reset once SaveFile returns.
		/// </summary>
		private void MI_SaveCSV_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.SaveFileDialog saveDlg = new System.Windows.Forms.SaveFileDialog();

			// set filter for save dialog
			saveDlg.DefaultExt = "csv";
			saveDlg.Filter = "Plotter files (*.csv)|*.csv|All files (*.*)|*.*";
			saveCSVFile = true;
			SaveFile(saveDlg);
			saveCSVFile = false;
		}

		private void MI_SaveAs_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.SaveFileDialog saveDlg = new System.Windows.Forms.SaveFileDialog();

            // set filter for save dialog
			saveDlg.DefaultExt = "osz";
			saveDlg.Filter = "Plotter files (*.osz)|*.osz|All files (*.*)|*.*";
			SaveFile(saveDlg);
        }

		/// <summary>
		/// Remembers the chosen directory, writes the plotter file, then writes the current
		/// configuration's parameters to a .dao file beside it and makes that .dao the current
		/// file. Example: run.osz gives run.dao, while run.csv gives run.csv.dao. Write errors are
		/// caught here and shown in a message.
		/// </summary>
		private void SaveFile(System.Windows.Forms.SaveFileDialog saveDlg)
		{
			//set initial path for save dialog
            saveDlg.InitialDirectory = cData.ReadInitialDirectory();
			saveDlg.RestoreDirectory = false;

			//open save file dialog
			DialogResult result = saveDlg.ShowDialog();

			if (result == DialogResult.OK)
            {
                //read path from selected file to set as initail directory for save dialog
                String path = System.IO.Path.GetDirectoryName(saveDlg.FileName);
                cData.WriteInitialDirectory(path);

				//save configuration			
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					
					WritePlotterFile(saveDlg.FileName);

					String daoFile = saveDlg.FileName.Replace(".osz", "") + ".dao";
                    cData.m_Param.WriteData(daoFile, cData.AktKonfig.selectedKonfig, cData.AktKonfig.selectedKonfig);
                    cData.applConfig.WriteConfig();

                    // write file name to status bar
                    cData.FileName = daoFile;                    
                    cData.hcsAppl.SetStatusBar();
                    
                    Cursor.Current = Cursors.Default;
	
				}catch (Exception e){
					MessageBox.Show("Can't write Plotter file!  " + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
			}
		}

		/// <summary>
		/// Binary layout: the filter text and version strings, speed and time as decimals, the
		/// channel count and channel strings, the axis count and axis strings, and the sample
		/// count. Each sample is the time and value of the first visible channel, followed by the
		/// value of each further visible channel. After that come an "@" marker and the description
		/// lines. ReadPlotterFile reads the same order back.
		/// </summary>
		private void WritePlotterFile(string fileName)
		{			
			if (!saveCSVFile)
			{
				Stream saveConfigFile = new FileStream(fileName, FileMode.Create);

				if (saveConfigFile != null)
				{
					BinaryWriter bw = new BinaryWriter(saveConfigFile);

					string s = cData.hcsAppl.cBFilter.SelectedItem.ToString();
					bw.Write(s);
					bw.Write(cData.Version);
					bw.Write(speedUpDown.Value);
					bw.Write(timeUpDown.Value);
					bw.Write((int)cData.ChannelItems.Length);
					for (int k = 0; k < (int)cData.ChannelItems.Length; k++)
					{
						// The locale decimal separator is replaced with "." so the file reads the
						// same under any culture; ReadPlotterFile passes the separator to
						// CopyItemFromString.
						bw.Write(cData.ChannelItems[k].ToString().Replace(cData.decimalSeperator,"."));
					}
					bw.Write((int)cData.axisItems.Length);
					for (int k = 0; k < (int)cData.axisItems.Length; k++)
					{
						bw.Write(cData.axisItems[k].ToString().Replace(cData.decimalSeperator, "."));
					}
					//get points from all active channels
					int channelNo = 0;
					// The sample count is taken from the first channel that has points.
					for (int k = 0; k < plotter.Channels.Count; k++)
					{
						if (plotter.Channels[k].Points.Count > 0) 
						{
							channelNo = plotter.Channels[k].Points.Count;
							break;
						}
					}
					bw.Write(channelNo);
					try
					{
						for (int i = 0; i < channelNo; i++)
						{
							HcsPoints[] hcsPoints = new HcsPoints[cData.ChannelItems.Length];
							int l = 0;
							for (int k = 0; k < plotter.Channels.Count && k < cData.ChannelItems.Length; k++)
							{
								if (cData.ChannelItems[k].visible)
								{
									// A visible channel with a different number of points gets a
									// filler point at i times the speed with value 0, so every row
									// keeps the same number of columns. Example: speed 20 and i =
									// 3 give X = 60.
									if (plotter.Channels[k].Points.Count == channelNo) hcsPoints[l++] = ((HcsPoints)plotter.Channels[k].Points[i]);
									else hcsPoints[l++] = new HcsPoints(i * (float)speedUpDown.Value, 0, 0);
								}
							}
							//write used points				
							bw.Write(hcsPoints[0].X);
							bw.Write(hcsPoints[0].Y);
							for (int k = 1; k < l && k < cData.ChannelItems.Length; k++)
							{
								bw.Write(hcsPoints[k].Y);
							}
						}
					}
					catch (Exception e)
					{
						MessageBox.Show("Can't write Plotter Points!  " + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					// ReadPlotterFile reads the first string after the points as this marker and
					// discards it before collecting the description.
					bw.Write("@");
					if (tB_Description.Lines != null)
					{
						for (int l = 0; l < tB_Description.Lines.Length; l++)
						{
							bw.Write(string.Format("{0}", tB_Description.Lines[l]));
						}
					}
					saveConfigFile.Close();
				}
			}
			else
			{
				//csv-File
				StreamWriter sw = new StreamWriter(fileName);
				if (sw != null)
				{
                    // calculate n of visible channels to comprise 'time channel' as well
                    int visibleChannels = 0;
                    for (int k = 0; k < plotter.Channels.Count; k++)
                    {
                        if (cData.ChannelItems[k].visible) { visibleChannels++; }
                    }
					// The header lists the visible channel names; the next two rows hold the start
					// date and the number of points.
					sw.Write("Timestamp;Milliseconds");
					for (int i = 0; i < ((int)cData.ChannelItems.Length); i++)
                    {
                        if (cData.ChannelItems[i].visible) sw.Write(";" + cData.ChannelItems[i].name);
					}
					sw.WriteLine();

					//get points from all active channels
					int channelNo = 0;
					for (int k = 0; k < plotter.Channels.Count; k++)
					{
						if (plotter.Channels[k].Points.Count != 0) 
						{
							channelNo = plotter.Channels[k].Points.Count;
							break;
						}
					}
					sw.WriteLine(cData.startDate.ToShortDateString() + "  @ Startdatum");
					sw.WriteLine(channelNo.ToString() + "  @ Anzahl Grafikpunkte");
					for (int i = 0; i < channelNo; i++)
					{
						HcsPoints[] hcsPoints = new HcsPoints[plotter.Channels.Count];
						int n = 0;
						for (int k = 0; k < plotter.Channels.Count; k++)
						{
						    if (cData.ChannelItems[k].visible)
						    {
							    if (plotter.Channels[k].Points.Count == channelNo)	hcsPoints[n++] = ((HcsPoints)plotter.Channels[k].Points[i]);
							    else hcsPoints[n++] = new HcsPoints(i * (float)speedUpDown.Value, 0, 0);
						    }
						}
						// The wall-clock time is the start date plus X milliseconds. Example: a
						// start at 10:00:00 and X = 1250 give 10:00:01 followed by ":250",
						// formatted in the current culture.
						DateTime dd = cData.startDate.AddMilliseconds(hcsPoints[0].X);
						string s = dd.ToLongTimeString()+":"+dd.Millisecond;
						sw.Write(s.PadRight(14));
						// Column widths: the time in ms with 0 decimals padded to 6 characters,
						// each value with 7 decimals padded to 11.
						sw.Write(";{0};{1}", hcsPoints[0].X.ToString("F0").PadLeft(6), hcsPoints[0].Y.ToString("F7").PadLeft(11));
						for (int k = 1; k < n; k++)
						{
							sw.Write(";{0}",hcsPoints[k].Y.ToString("F7").PadLeft(11));
						}
						sw.WriteLine();
					}
					
					sw.Close();
				}
			}
		}

		/// <summary>
		/// Legend texts are set with the true argument before the dialog opens and set again
		/// afterwards. The plotter is marked Running after a successful load and set to Stopped
		/// once DoEvents has handled pending messages.
		/// </summary>
		private void MI_Open_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog();

			// set filter for open dialog
			openDlg.Filter = "Plotter files (*.osz)|*.osz|All files (*.*)|*.*";

			//set initial path for open dialog
			openDlg.InitialDirectory = cData.ReadInitialDirectory();
			openDlg.RestoreDirectory = false;
			plotterSettings.SetLegendText(true);
			
			// open file dialog
			DialogResult result = openDlg.ShowDialog();
			if (result == DialogResult.OK)
			{
                //read path from selected file to set as initail directory for open dialog
                String path = System.IO.Path.GetDirectoryName(openDlg.FileName);
                cData.WriteInitialDirectory(path);

				OpenPlotterFile(openDlg.FileName);
				plotter.CurrentState = Plotter.PlotterState.Running;
			}

			plotterSettings.SetLegendText();
			Application.DoEvents();
			plotter.CurrentState = Plotter.PlotterState.Stopped;
		}

		/// <summary>
		/// A .dao file with the same name is loaded through the main window. UploadMandatory is
		/// then set, so the next start makes InitComOszi ask for an upload. Without a .dao file the
		/// main window's open dialog is shown instead. Any exception while reading ends in a "No
		/// valid Plotter file" message.
		/// </summary>
		public void OpenPlotterFile(string fileName)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

                //==== searching for adequate *.dao file
                String daoFile = fileName.Replace(".osz", ".dao");
                if (File.Exists(daoFile))
                {
                    cData.hcsAppl.OpenFile(daoFile);
                    cData.hcsAppl.SetStatusBar();
                    UpdateDeviceAndBuildState();
                    cData.UploadMandatory = true;
                }
                else
                {
                    //=== open original file dialog to search for dao file                    
                    cData.hcsAppl.MI_Open_Click(null, null);
                }
                ReadPlotterFile(fileName, false);
				Cursor.Current = Cursors.Default;
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show("No valid Plotter file! " + e.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}
		}

        /// <summary>
        /// With typeAndVersion true, only Type and Version are read. Otherwise the type's first
        /// three characters and the version without its last character are compared with the
        /// current ones. Example: current "1.23" and file "1.24" share "1.2", so reading continues.
        /// On a difference the main window switches to the file's type and version and default
        /// channel and axis items are created.
        /// </summary>
        public void ReadPlotterFile(string fileName, bool typeAndVersion)
        {
            float time2;
            int elementCount = 0, channelsCount = 0, axisCount = 0;

            Stream openConfigFile = new FileStream(fileName, FileMode.Open);
            if (openConfigFile != null && openConfigFile.Length != 0)
            {
                BinaryReader br = new BinaryReader(openConfigFile);
                this.Type = br.ReadString();
                this.Version = br.ReadString();
                if (typeAndVersion)
                {
                    openConfigFile.Close();
                    // in this case only the device type and version are filled.
                    return;
                }
                // check version (sometimes the build is written into the file, sometimes not, so compare only the prefix)
                int n = cData.Version.Length - 1;
                bool adaptFilterType = ((cData.Type.Substring(0, 3) != this.Type.Substring(0, 3)) || (cData.Version.Substring(0, n) != this.Version.Substring(0, n)));
                if (adaptFilterType)
                {
                    cData.hcsAppl.SelectFilterType(this.Type);
                    cData.hcsAppl.cBVersion.SelectedItem = this.Version;
                    // for experiments the firmware has a "*" instead of a final number
                    if (cData.hcsAppl.cBVersion.SelectedItem.ToString() != this.Version)
                    {
                        // Example: if "1.24" is not in the version list, "1.2*" is selected
                        // instead.
                        string s = Version.Substring(0, Version.Length - 1) + "*";
                        cData.hcsAppl.cBVersion.SelectedItem = s;
                    }
                    this.plotterSettings.CreateDefaultChannelAndAxisItems();
                    UpdateDeviceAndBuildState();
                }
                // Checked again after the switch; a version mismatch shows the warning and stops
                // before any settings or points are read.
                if (cData.Version.Substring(0, n) != this.Version.Substring(0, n))
                {
                    String s1 = String.Format(cData.translationHCS.TranslateText("VersionWarning"), (this.Type + "  V " + this.Version), (cData.Type + "  V " + cData.Version), "\n");
                    MessageBox.Show(cData.hcsAppl, s1, cData.translationHCS.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    openConfigFile.Close();
                    return;
                }

                // Setting the spin boxes raises their ValueChanged handlers, so the timer interval
                // and XRange follow the file. A value outside the range throws, and
                // OpenPlotterFile catches it.
                speedUpDown.Value = br.ReadDecimal();
                timeUpDown.Value = br.ReadDecimal();
                cData.TimeUpDown = timeUpDown.Value;
                channelsCount = br.ReadInt32();
                // The file's channel and axis items replace the current ones completely.
                cData.ChannelItems = new DormeVex.Data.ChannelItem[channelsCount];
                for (int i = 0; i < channelsCount; i++)
                {
                    cData.ChannelItems[i] = new DormeVex.Data.ChannelItem();
                    cData.ChannelItems[i].CopyItemFromString(br.ReadString(), cData.decimalSeperator);
                }
                axisCount = br.ReadInt32();
                cData.axisItems = new DormeVex.Data.YAxisItem[axisCount];
                for (int i = 0; i < axisCount; i++)
                {
                    cData.axisItems[i] = new DormeVex.Data.YAxisItem();
                    cData.axisItems[i].CopyItemFromString(br.ReadString(), cData.decimalSeperator);
                }
                // A channel whose axis is named "DigitalAxisName" is marked as digital.
                for (int i = 0; i < channelsCount; i++)
                {
                    int yAxis = cData.ChannelItems[i].yAxis;
                    if (cData.axisItems[yAxis].AxisName == "DigitalAxisName")
                    {
                        cData.ChannelItems[i].channelStyle = DormeVex.Data.ChannelStyle.Digital;
                    }
                }
                elementCount = br.ReadInt32();
                // Marks the curves as loaded from a file. SaveOsziSettings then skips saving and
                // VisibleChanged skips re-applying, so the recording's setup does not overwrite
                // the saved configuration settings.
                this.osziFromFile = true;
                plotterSettings.FillChannelList(false);
                this.plotter.SetChannel(plotter.ActiveChannelIndex);
                if (elementCount > 0)
                {
                    int lastTime = 0;
                    time2 = 0;
                    // Old points are cleared only for the first channelsCount plotter channels.
                    for (int channel = 0; channel < channelsCount; channel++)
                    {
                        //Delete old points
                        plotter.Channels[channel].Points.Clear();
                    }
                    for (int j = 0; j < elementCount; j++)
                    {
                        // For each sample, one time is read, then one value per visible channel in
                        // ChannelItems order, matching the order WritePlotterFile used.
                        time2 = br.ReadSingle();
                        for (int i = 0; i < cData.ChannelItems.Length; i++)
                        {
                            if (cData.ChannelItems[i].visible)
                            {
                                plotter.Channels[i].Points.Add(j, new HcsPoints(time2, br.ReadSingle()));
                            }
                        }
                    }
                    // The time of the last sample becomes the elapsed time of every channel and of
                    // the plotter, which is then stopped and drawn in compressed mode.
                    lastTime = (int)time2;
                    for (int channel = 0; channel < channelsCount; channel++)
                    {
                        plotter.Channels[channel].TotalTimeElapsed = lastTime;
                    }

                    plotter.Stop();
                    plotter.TotalTimeElapsed = lastTime;
                    plotter.CompressedMode = true;
                    plotter.UpdateDisplay();
                }

                // The first string after the points is the "@" marker. The loop then reads strings
                // until the end of the stream throws and ends it. Empty lines are dropped.
                // Example: "a", "" and "b" give the lines "a" and "b".
                String comLine = "";
                try
                {
                    comLine = br.ReadString();
                }
                catch (Exception)
                {
                }
                String s2 = "";
                while (comLine != null)
                {
                    try
                    {
                        comLine = br.ReadString();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    if (comLine != "")
                    {
                        s2 = s2 + comLine + "\n";
                    }
                }
                if (s2 != "")
                {
                    s2 = s2.Substring(0, s2.Length - 1);
                    tB_Description.Lines = s2.Split('\n');
                }

                speedUpDown.Focus();
                timeUpDown.Focus();
                openConfigFile.Close();
                plotter.SetFirstVisibleActive();
                plotter.SetChannel(plotter.ActiveChannelIndex);
                UpdateButtonStyle();
                plotter.Refresh();
            }
        }

        double ConvertToDouble(string value)
        {
            value = cData.setDecimalSeperator(value);
            return Convert.ToDouble(value);
        }

        #endregion

        /// <summary>
        /// The dialog gets the array element by reference, so it edits the channel item in place.
        /// Afterwards the list is rebuilt, and a warning is shown when more than four axes are
        /// visible.
        /// </summary>
        private void EditChannel(int index)
		{
            ChannelEditDlg dlg = new ChannelEditDlg(cData, ref cData.ChannelItems[index], index, true);
			dlg.ShowDialog(this);
			
			plotterSettings.FillChannelList(false);
			if (plotterSettings.CountVisibleAxes() > 4) plotterSettings.ShowTooManyAxes();
		}

        #region multi-channel legend (up to 8 curves)
        /// <summary>
        /// Builds the legend/menu for eight curves: panels 5-8 (clones of the designer panel 4, plus a button each)
        /// are added to pLegende, the MI_Chs array maps every index onto its menu item, channels above four go into
        /// the "..." submenu. Indices 0-3 keep their designer objects so nothing changes for 4-channel devices.
        /// </summary>
        private void Oszi8LegendInit()
        {
            legendPanels[0] = pLegende1;
            legendPanels[1] = pLegende2;
            legendPanels[2] = pLegende3;
            legendPanels[3] = pLegende4;
            MI_Chs[0] = MI_Ch1; MI_Chs[1] = MI_Ch2; MI_Chs[2] = MI_Ch3; MI_Chs[3] = MI_Ch4;
            // The designer buttons keep their own click handlers. The Tag values 0 to 3 make the
            // slots match the clones, whose click handler btnChX_Click reads the position from
            // Tag.
            for (int j = 0; j < 4; j++) btnChannels[j].Tag = j;
            //clone pLegende4 and build a button for indices 4-7
            for (int i = 4; i < 8; i++)
            {
                // Each clone copies size, colours, fonts and positions from legend slot 4. Its
                // location is set later by LayoutLegend.
                Panel lp = new Panel();
                lp.Size = pLegende4.Size;
                lp.BackColor = pLegende4.BackColor;
                Label lab = new Label();
                lab.BackColor = labelColor4.BackColor;
                lab.Font = labelColor4.Font;
                lab.Location = labelColor4.Location;
                lab.Size = labelColor4.Size;
                Label axl = new Label();
                axl.AutoSize = true;
                axl.Font = yAxisLabel4.Font;
                axl.Location = yAxisLabel4.Location;
                axl.ForeColor = yAxisLabel4.ForeColor;
                lp.Controls.Add(axl);
                lp.Controls.Add(lab);
                Button b = new Button();
                b.AutoEllipsis = true;
                b.Font = btnCh4.Font;
                b.Size = btnCh4.Size;
                b.TextAlign = btnCh4.TextAlign;
                b.FlatStyle = btnCh4.FlatStyle;
                b.UseVisualStyleBackColor = btnCh4.UseVisualStyleBackColor;
                b.Tag = i;
                b.Click += new EventHandler(btnChX_Click);
                pLegende.Controls.Add(lp);
                pLegende.Controls.Add(b);
                // The clones stay hidden until LayoutLegend shows them for more than four curves.
                lp.Visible = false;
                b.Visible = false;
                legendPanels[i] = lp;
                labelColors[i] = lab;
                yAxisLabels[i] = axl;
                btnChannels[i] = b;
            }
            //menu entries: Ch5-Ch8 collected in a "..." submenu, the parent itself invisible
            MI_ChMore = new MenuItem("...");
            for (int i = 4; i < 8; i++)
            {
                // idx gives each lambda its own copy. Capturing i directly would share the single
                // loop variable, and every item would then see 8.
                int idx = i;
                MI_Chs[i] = new MenuItem("Ch" + (i + 1).ToString(), new EventHandler((s, e) => { EditVisibleChannel(idx); }));
                MI_ChMore.MenuItems.Add(MI_Chs[i]);
            }
            MI_ChMore.Visible = false;
            // The position comes from IndexOf, not from the designer index, because
            // OsziSettingsInit has already inserted MI_Default after Y-Axis.
            MenuBar.MenuItems.Add(MenuBar.MenuItems.IndexOf(MI_Ch4) + 1, MI_ChMore);   //next to the Ch1-Ch4 menu items
        }

        /// <summary>
        /// Places the legend panels evenly over the same span as the designer legend: panels 156 px wide on a
        /// 180 px grid (same layout as ever for <= 4 channels), more than four at 90 px pitch and 88 px wide;
        /// unused panels beyond the first four are hidden.
        /// </summary>
        public void LayoutLegend(int n)
        {
            // Example: n = 6 gives a pitch of 90, panels at x = 0, 90 … 450 with width 88, slots 6
            // and 7 hidden, and a legend width of max(696, 540) = 696. n = 8 gives 720. n = 3
            // gives a pitch of 180 and width 156, with slots 0 to 3 visible.
            int pitch = (n <= 4) ? 180 : 90;
            for (int i = 0; i < 8; i++)
            {
                legendPanels[i].Location = new Point(i * pitch, 0);
                legendPanels[i].Visible = (i < 4) || (i < n);
                legendPanels[i].Width = (n <= 4) ? 156 : 88;
                // Buttons are only moved here; their visibility is not changed.
                btnChannels[i].Location = new Point(i * pitch, 27);
            }
            pLegende.Width = Math.Max(696, n * pitch);
        }

        /// <summary>
        /// k is a visible-curve position. A position beyond the visible curves is ignored;
        /// otherwise it is turned into the channel number and that channel is edited.
        /// </summary>
        private void EditVisibleChannel(int k)
        {
            if (k >= plotter.axisLineXandY.yChannelsVisible.Count) return;
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[k]).ChannelNo;
            EditChannel(ch);
            UpdateButtonStyle();
            this.Refresh();
        }

        private void btnChX_Click(object sender, EventArgs e)
        {
            // The Tag set in Oszi8LegendInit holds the visible-curve position of the clicked
            // button.
            int k = (int)((Control)sender).Tag;
            if (k >= plotter.axisLineXandY.yChannelsVisible.Count) return;
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[k]).ChannelNo;
            plotter.SetChannel(ch);
            UpdateButtonStyle();
        }

        /// <summary>
        /// When OsziEchoMissing is set, the message names the channels the card did not accept.
        /// Otherwise it states the channel limit, and plotterSettings deselects channels down to
        /// that limit.
        /// </summary>
        private void ShowOsziTooManyChannels()
        {
            if (!string.IsNullOrEmpty(cData.OsziEchoMissing))
            {
                MessageBox.Show(this, string.Format(cData.translationHCS.Text("OsziCmdTooLong", "The card did not accept all selected channels (command line too long for this firmware). Not accepted: {0}. Please deselect channels.", "Die Karte hat nicht alle gewählten Kanäle übernommen (Befehlszeile zu lang für diesen Firmwarestand). Nicht übernommen: {0}. Bitte Kanäle abwählen.", "La carte n'a pas accepté tous les canaux sélectionnés (ligne de commande trop longue pour ce firmware). Non acceptés : {0}. Veuillez désélectionner des canaux."), cData.OsziEchoMissing), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                MessageBox.Show(this, string.Format(cData.translationHCS.Text("OsziTooManyCh", "This card supports only {0} oscilloscope channels (the digital signals count as one channel). Please deselect channels.", "Diese Karte unterstützt im Oszi nur {0} Kanäle (die Digitalsignale zählen zusammen als ein Kanal). Bitte Kanäle abwählen.", "Cette carte ne prend en charge que {0} canaux d'oscilloscope (les signaux numériques comptent pour un canal). Veuillez désélectionner des canaux."), cData.OsziChannelLimit), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                plotterSettings.CheckForMaximum();   //deselect from the bottom up down to the card's limit
            }
        }
        #endregion

        /// <summary>
        /// Menu items Ch1 to Ch4 edit visible-curve positions 0 to 3, not fixed channel numbers.
        /// </summary>
        private void MI_Ch1_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)this.plotter.axisLineXandY.yChannelsVisible[0]).ChannelNo;
            EditChannel(ch);
			UpdateButtonStyle();
			this.Refresh();
		}

		private void MI_Ch2_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)this.plotter.axisLineXandY.yChannelsVisible[1]).ChannelNo;
            EditChannel(ch);
			UpdateButtonStyle();
			this.Refresh();
		}

		private void MI_Ch3_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[2]).ChannelNo;
            EditChannel(ch);
			UpdateButtonStyle();
			this.Refresh();
		}

		private void MI_Ch4_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[3]).ChannelNo;
            EditChannel(ch);
			UpdateButtonStyle();
			this.Refresh();
		}

		/// <summary>
		/// Highlights the button whose visible-curve position maps to the active channel and resets
		/// the others, for the first AnalogChannelsVisible positions.
		/// </summary>
		private void UpdateButtonStyle()
		{
            for (int i = 0, n = plotter.axisLineXandY.AnalogChannelsVisible; i < n; i++)
			{
                if (((ChannelItem)plotter.axisLineXandY.yChannelsVisible[i]).ChannelNo == plotter.ActiveChannelIndex)
                {
                    btnChannels[i].BackColor = Color.DarkGray;
                }
                else
                {
                    btnChannels[i].BackColor = System.Drawing.SystemColors.Control;
                }
			}
            cData.dlgPlotterForm.plotterSettings.SetLegendText();   //otherwise stays highlighted if not active
		}

		private void btnCh1_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[0]).ChannelNo;
			plotter.SetChannel(ch);
			UpdateButtonStyle();
		}

		private void btnCh2_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[1]).ChannelNo;
            plotter.SetChannel(ch);
			UpdateButtonStyle();
		}

		private void btnCh3_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[2]).ChannelNo;
            plotter.SetChannel(ch);
			UpdateButtonStyle();
		}

		private void btnCh4_Click(object sender, System.EventArgs e)
		{
            int ch = ((ChannelItem)plotter.axisLineXandY.yChannelsVisible[3]).ChannelNo;
            plotter.SetChannel(ch);
			UpdateButtonStyle();
		}

        #region print
        /// <summary>
        /// The screen is captured first, while the window is still on screen. The print dialog then
        /// selects the printer, and a preview is shown after OK.
        /// </summary>
        private void MI_Print_Click(object sender, System.EventArgs e)
        {
            PrintDocument pd = GetPrintScreen();
            PrintDialog pdlg = new PrintDialog();
            pdlg.UseEXDialog = true;
            pdlg.PrinterSettings = new PrinterSettings();

            pdlg.Document = pd;
            DialogResult result = pdlg.ShowDialog();
            if (result == DialogResult.OK)
            {
                System.Windows.Forms.PrintPreviewDialog ppvwdlg = new PrintPreviewDialog();
                ppvwdlg.Document = pd;
                ppvwdlg.Icon = new Icon(cData.GetExecPath() + "App.ico");
                result = ppvwdlg.ShowDialog();
            }
        }

        /// <summary>
        /// PageBounds is in hundredths of an inch, and the integer division drops the remainder
        /// before scaling to points. Example: A4 at 827 x 1169 gives 8 x 72 = 576 and 11 x 72 =
        /// 792, and after the margins 473.95 x 689.95 remain.
        /// </summary>
        private void pdoc_PrintPage(object sender, PrintPageEventArgs ev)
        {
            double x, y, width, height;

            Graphics g = ev.Graphics;
            g.PageUnit = GraphicsUnit.Point;
            width = ((ev.PageBounds.Width / 100)) * 72;
            height = ((ev.PageBounds.Height / 100)) * 72;
            double margin = 51.023622047244096;   // 18 mm in points
            width -= 2 * margin;
            height -= 2 * margin;

            // draw logo
            Bitmap bm = (Bitmap)cData.hcsAppl.iLLogo.Images[0];
            // The logo is right-aligned: its left edge is 1.1 logo widths inside the right margin.
            g.DrawImage(bm, (int)(margin + width - 1.1 * bm.Width), (int)margin, bm.Width, bm.Height);

            // draw print information
            string strDate = DateTime.Now.ToString();
            string s1 = cData.translationHCS.TranslateText("Druckdatum") + ":   " + strDate;
            g.DrawString(s1, new Font("Arial", 10), new SolidBrush(Color.Black), (float)margin, (float)margin);

            int offsetPos = (int)margin + 13;
            g.DrawString(this.lbVersionInfo.Text, new Font("Arial", 10), (Brush)new SolidBrush(Color.Black), (float)margin, (float)offsetPos);
            offsetPos += 13;
            g.DrawString(this.lbDevice.Text, new Font("Arial", 10), (Brush)new SolidBrush(Color.Black), (float)margin, (float)offsetPos);
            offsetPos += 19;

            // draw horizontal line
            g.DrawLine(new Pen(Color.Black, 1), (float)margin, offsetPos, (float)(margin + width), offsetPos);
            offsetPos += 13;

            // calculate available space for the image and the description
            x = (double)margin;
            y = (double)offsetPos;
            // Continuing the A4 example: offsetPos reaches 51 + 13 + 13 + 19 + 13 = 109, so 689.95
            // - 109 + 76.5 = 657.45 points remain for the image and the description.
            height = height - offsetPos + 1.5 * margin;

            // draw plotter screen image
            double factorWidth = (double)imageToPrint.Width;
            double factorHeight = (double)imageToPrint.Height;
            // Shrinks in 1% steps until the image fits. Example: a 1770 pixel wide capture needs
            // about 132 steps to fit into 473.95.
            while ((factorWidth > width) || (factorHeight > height))
            {
                factorWidth *= 0.99;
                factorHeight *= 0.99;
            }
            ev.Graphics.DrawImage(imageToPrint, (int)x, (int)y, (int)factorWidth, (int)factorHeight);
            offsetPos += (int)factorHeight + 10;

            // draw description
            g.DrawString(cData.translationHCS.TranslateText(this.gBDescription.Text) + ":", new Font("Arial", 10, FontStyle.Underline), new SolidBrush(Color.Black), (float)margin, (float)offsetPos);
            offsetPos += 15;
            // Each description line moves down 12 points.
            for (int i = 0; i < tB_Description.Lines.Length; ++i)
            {
                g.DrawString(tB_Description.Lines[i], new Font("Arial", 10), new SolidBrush(Color.Black), (float)margin, (float)offsetPos);
                offsetPos += 12;
            }
            offsetPos += 7;

            // draw horizontal line
            g.DrawLine(new Pen(Color.Black, 1), (float)margin, offsetPos, (float)(margin + width), offsetPos);
        }

        /// <summary>
        /// Shows the preview directly, without a printer selection.
        /// </summary>
        private void MI_PrintPreview_Click(object sender, System.EventArgs e)
        {
            PrintDocument pd = GetPrintScreen();

            System.Windows.Forms.PrintPreviewDialog ppvwdlg = new PrintPreviewDialog();
            ppvwdlg.Document = pd;
            ppvwdlg.ShowDialog();
        }

        /// <summary>
        /// The bitmap has the size of the whole window. Only the part on its screen is copied, to
        /// its own offset. Example: a 1000x800 window at x = -100 on a screen starting at 0 copies
        /// the on-screen rectangle from x = 0 into the bitmap at x = 100, and the left strip stays
        /// empty.
        /// </summary>
        private PrintDocument GetPrintScreen()
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(pdoc_PrintPage);

            imageToPrint = new Bitmap(this.Width, this.Height);
            // The pause lets the print dialog vanish before the screen region of the form is
            // copied; only the part of the form that lies on its screen is copied, to the same place.
            Rectangle onScreen = Rectangle.Intersect(new Rectangle(this.Location, this.Size), Screen.FromControl(this).Bounds);
            using (Graphics g = Graphics.FromImage(imageToPrint)) { System.Threading.Thread.Sleep(300); g.CopyFromScreen(onScreen.Location, new Point(onScreen.X - this.Left, onScreen.Y - this.Top), onScreen.Size); }

            return pd;
        }
        #endregion

        #region zoom
        /// <summary>
        /// The three zoom buttons forward to the plotter's zoom handlers and redraw it.
        /// </summary>
        private void btnZoomAus_Click(object sender, EventArgs e)
        {
            this.plotter.ZoomAusClick(null, null);
            this.plotter.Refresh();
        }

        private void btnZoomPositiv_Click(object sender, EventArgs e)
        {
            this.plotter.ZoomPositivClick(null, null);
            this.plotter.Refresh();
        }

        private void btnZoomNegativ_Click(object sender, EventArgs e)
        {
            this.plotter.ZoomNegativClick(null, null);
            this.plotter.Refresh();
        }
        #endregion

        /// <summary>
        /// The roll setting is kept in cData.Refresh.
        /// </summary>
        private void cBRoll_CheckedChanged(object sender, System.EventArgs e)
		{
			cData.Refresh = cBRoll.Checked;
		}
        #region description
		/// <summary>
		/// The dialog edits a copy of the description lines. The lines are copied back after the
		/// dialog closes, whichever way it was closed.
		/// </summary>
		private void MI_Description_Click(object sender, System.EventArgs e)
		{
            using (PrintDescription dlg = new PrintDescription(cData))
            {
                dlg.tB_Description.Lines = tB_Description.Lines;
                dlg.tB_Description.SelectedText = "";
                dlg.ShowDialog();
                tB_Description.Lines = dlg.tB_Description.Lines;
            }
        }
        #endregion
		/// <summary>
		/// Analog curves are laid out in one column up to four, otherwise in two columns. Examples:
		/// 1 curve gives a height of 120, 3 or 6 curves give 280, 8 curves give 360. With no analog
		/// curve the display is hidden and its button disabled.
		/// </summary>
		public void SetDigitalDisplaySize()
		{
            int i = plotter.axisLineXandY.AnalogChannelsVisible;
			if (digitalDisplay != null)
			{
				if (i > 0)
				{
					btnDigitalDisplay.Enabled = true;
					int n = (i <= 4) ? i : (i + 1) / 2;
					digitalDisplay.Height=120 + (n - 1) * 80;
					digitalDisplay.HideUnused(i);
				}
				else
				{
					digitalDisplay.Hide();
					btnDigitalDisplay.Enabled = false;
				}
			}
		}

        /// <summary>
        /// A running recording is stopped before the settings are saved, so the saved state is the
        /// final one.
        /// </summary>
        private void PlotterForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.plotter.CurrentState == Plotter.PlotterState.Running) { this.buttonStop_Click(null, null); }
            SaveOsziSettings();
        }

        /// <summary>
        /// On hiding, recording is stopped and the settings are saved. On showing, saved settings
        /// are applied only when the curves did not come from a file, nothing is running, channel
        /// items exist and the configuration differs from the last one applied; the list, legend
        /// and plot are then rebuilt.
        /// </summary>
        private void PlotterForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible) 
            {
                if (this.plotter.CurrentState == Plotter.PlotterState.Running) { this.buttonStop_Click(null, null); }
                SaveOsziSettings();
            }
            else if (!osziFromFile && plotter.CurrentState != Plotter.PlotterState.Running && cData.ChannelItems != null && OsziSettingsKey() != appliedKey)
            {
                if (ApplyOsziSettings())
                {
                    plotterSettings.FillChannelList(false);
                    plotterSettings.SetLegendText();
                    plotter.SetChannel(plotter.ActiveChannelIndex);
                    plotter.Refresh();
                }
            }
        }

        /// <summary>
        /// Shows or hides the digital display through the main window, depending on whether it
        /// exists and is visible.
        /// </summary>
        private void btnDigitalDisplayClick(object sender, EventArgs e)
        {
            if (digitalDisplay == null)
            {
                cData.hcsAppl.DigitalDisplayShow();
            }
            else
            {
                if (digitalDisplay.Visible)
                {
                    cData.hcsAppl.DigitalDisplayHide();
                }
                else
                {
                    cData.hcsAppl.DigitalDisplayShow();
                }
            }
        }

        private void pLegende_MouseDown(object sender, MouseEventArgs e)
        {
        }

        #region Oszi settings persistence

        /// <summary>Stores the designer defaults and adds the "Default settings" menu item.</summary>
        private void OsziSettingsInit()
        {
            // Runs before anything changes the spin boxes, so the designer values (20 ms and 2 s)
            // become the defaults.
            defaultSpeed = this.speedUpDown.Value;
            defaultTime = this.timeUpDown.Value;

            //"Default settings" menu item, just right of Y-Axis in the channel editing row of the menu bar
            MI_Default = new MenuItem("Default settings", new EventHandler(MI_Default_Click));
            int iy = MenuBar.MenuItems.IndexOf(MI_YAxis);
            // Inserted by position next to Y-Axis; Translate sets its text later.
            MenuBar.MenuItems.Add(iy + 1, MI_Default);
        }

        /// <summary>Current configuration of device and firmware behind the selected Filter/Version entries.</summary>
        private string OsziSettingsKey()
        {
            // Prefers the text of the main window's filter and version selections, and falls back
            // to cData.Type and cData.Version. Returns null if either part is still empty.
            // Example: type "Type A" and version "2.1" give "Type A_2.1".
            string type = null, version = null;
            try
            {
                if (cData.hcsAppl != null && cData.hcsAppl.cBFilter.SelectedItem != null && cData.hcsAppl.cBVersion.SelectedItem != null)
                {
                    type = cData.hcsAppl.cBFilter.SelectedItem.ToString();
                    version = cData.hcsAppl.cBVersion.SelectedItem.ToString();
                }
            }
            catch (Exception) { type = null; }
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(version))
            {
                type = cData.Type;
                version = cData.Version;
            }
            if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(version)) return null;
            return type + "_" + version;
        }

        private string OsziSettingsFile()
        {
            // Characters that are invalid in file names, as well as '*' and spaces, become '_'.
            // Example: "Type A_2.1*" gives Type_A_2.1_.txt in an "Oszi" folder beside the user
            // settings file.
            if (cData == null) return null;
            string key = OsziSettingsKey();
            if (key == null) return null;
            foreach (char c in Path.GetInvalidFileNameChars()) key = key.Replace(c, '_');
            key = key.Replace('*', '_').Replace(' ', '_');
            string dir = Path.Combine(Path.GetDirectoryName(UserSettings.FileName), "Oszi");
            return Path.Combine(dir, key + ".txt");
        }

        /// <summary>
        /// Saves the current channels (in file/channel order of the device), zoom areas and speed/time to the current configuration.
        /// </summary>
        public void SaveOsziSettings()
        {
            try
            {
                // Nothing is written while the curves come from a file, while ApplyOsziSettings is
                // running, or while there are no channel or axis items. All errors are swallowed.
                if (osziFromFile || osziApplying || cData.ChannelItems == null || cData.axisItems == null || cData.ChannelItems.Length == 0) return;
                string file = OsziSettingsFile();
                if (file == null) return;
                var lines = new System.Collections.Generic.List<string>();
                // Line format: a header line, then speed and time in invariant culture, then one
                // CH line per channel and one AX line per axis.
                lines.Add("HCSOSZI|1");
                lines.Add("SPEED|" + speedUpDown.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                lines.Add("TIME|" + timeUpDown.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                for (int i = 0; i < cData.ChannelItems.Length; i++)
                    lines.Add("CH|" + cData.ChannelItems[i].ToString().Replace(cData.decimalSeperator, "."));
                for (int i = 0; i < cData.axisItems.Length; i++)
                {
                    YAxisItem h = cData.axisItems[i];
                    double min = h.min, max = h.max;
                    // A zoomed axis is saved with its unzoomed range and restored right after.
                    // Example: zoomed to 0..5 with 0..10 before the zoom is saved as 0..10 and
                    // left at 0..5.
                    if (!h.zoomVirgin) { h.min = h.minBeforeZoom; h.max = h.maxBeforeZoom; }
                    lines.Add("AX|" + h.ToString().Replace(cData.decimalSeperator, "."));
                    h.min = min; h.max = max;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllLines(file, lines.ToArray(), System.Text.Encoding.UTF8);
            }
            catch (Exception) { }
        }

        /// <summary>Applies the saved oscilloscope settings of the current configuration, if there are any (or of another version of the same card).</summary>
        /// <returns>True if settings were found and applied.</returns>
        public bool ApplyOsziSettings()
        {
            // appliedKey is set before anything is found, so VisibleChanged does not retry the
            // same configuration even when no file exists.
            osziFromFile = false;
            appliedKey = OsziSettingsKey();
            try
            {
                string file = OsziSettingsFile();
                // Whether the file belongs to this exact version is decided before the fallback
                // may replace it with another version's file.
                bool sameVersion = file != null && File.Exists(file);
                if (file != null && !File.Exists(file) && !osziNoFallback) file = FindOsziSettingsOtherVersion(file);
                if (file == null || !File.Exists(file)) return false;
                if (cData.ChannelItems == null || cData.axisItems == null) return false;
                string[] lines = File.ReadAllLines(file, System.Text.Encoding.UTF8);
                if (lines.Length == 0 || !lines[0].StartsWith("HCSOSZI|")) return false;
                var saved = new System.Collections.Generic.List<ChannelItem>();
                var savedAx = new System.Collections.Generic.List<YAxisItem>();
                // Speed and time fall back to the designer values when their lines are missing.
                decimal speed = defaultSpeed, timeWidth = defaultTime;
                foreach (string l in lines)
                {
                    if (l.StartsWith("SPEED|")) speed = decimal.Parse(l.Substring(6), System.Globalization.CultureInfo.InvariantCulture);
                    else if (l.StartsWith("TIME|")) timeWidth = decimal.Parse(l.Substring(5), System.Globalization.CultureInfo.InvariantCulture);
                    else if (l.StartsWith("CH|")) { var ch = new ChannelItem(); ch.CopyItemFromString(l.Substring(3), cData.decimalSeperator); saved.Add(ch); }
                    else if (l.StartsWith("AX|")) { var ax = new YAxisItem(); ax.CopyItemFromString(l.Substring(3), cData.decimalSeperator); savedAx.Add(ax); }
                }
                // the saved order wins if it is unchanged; a changed order (other card, firmware update) is matched by channel name instead
                bool positional = sameVersion && saved.Count == cData.ChannelItems.Length && savedAx.Count > 0;
                // Each saved channel must point to an existing saved axis and carry the same
                // parameter as the channel at the same index. Example: with an equal count but a
                // different parameter at index 2, name matching is used instead.
                for (int i = 0; positional && i < saved.Count; i++)
                {
                    if (saved[i].yAxis < 0 || saved[i].yAxis >= savedAx.Count) { positional = false; break; }
                    if (saved[i].parameter != cData.ChannelItems[i].parameter) { positional = false; break; }
                }
                if (positional)
                {
                    // Position match: the saved style, axis and visibility are copied; the unit is
                    // copied only for analog channels. The axes are replaced by the saved ones,
                    // with the saved range as the unzoomed state.
                    for (int i = 0; i < saved.Count; i++)
                    {
                        ChannelItem c = cData.ChannelItems[i];
                        c.color = saved[i].color;
                        c.Offset = saved[i].Offset;
                        c.input = saved[i].input;
                        c.output = saved[i].output;
                        c.yAxis = saved[i].yAxis;
                        c.visible = saved[i].visible;
                        if (c.channelStyle == ChannelStyle.Analog) c.unit = saved[i].unit.TrimEnd();
                    }
                    for (int i = 0; i < savedAx.Count; i++)
                    {
                        YAxisItem a = savedAx[i];
                        a.minBeforeZoom = a.min; a.maxBeforeZoom = a.max;
                        a.zoomVirgin = true;
                    }
                    cData.axisItems = savedAx.ToArray();
                }
                else
                {
                    // match by name (by parameter for unnamed channels) and assign the saved styling
                    var used = new bool[saved.Count];
                    int found = 0;
                    for (int i = 0; i < cData.ChannelItems.Length; i++)
                    {
                        ChannelItem c = cData.ChannelItems[i];
                        int s = FindOsziChannel(saved, used, c);
                        if (s < 0) continue;
                        used[s] = true; found++;
                        c.color = saved[s].color;
                        c.visible = saved[s].visible;
                    }
                    if (found == 0) return false;
                    // match the axes by unit
                    var axUsed = new bool[savedAx.Count];
                    // Axes are paired by trimmed unit, ignoring case. Each saved axis is used
                    // once, and the first unused match wins. Example: two "bar" axes on each side
                    // pair up in order.
                    for (int i = 0; i < cData.axisItems.Length; i++)
                    {
                        string unit = cData.axisItems[i].unit == null ? "" : cData.axisItems[i].unit.Trim();
                        for (int j = 0; j < savedAx.Count; j++)
                        {
                            if (axUsed[j]) continue;
                            if (string.Compare(savedAx[j].unit == null ? "" : savedAx[j].unit.Trim(), unit, StringComparison.OrdinalIgnoreCase) != 0) continue;
                            axUsed[j] = true;
                            ApplyOsziAxis(cData.axisItems[i], savedAx[j], false);
                            break;
                        }
                    }
                }
                // Set while the spin boxes change, so any SaveOsziSettings call during this step
                // returns early; the finally clears it.
                osziApplying = true;
                // Out-of-range saved values are skipped instead of being assigned, so a changed
                // spin box range cannot throw here.
                if (speed >= speedUpDown.Minimum && speed <= speedUpDown.Maximum) speedUpDown.Value = speed;
                if (timeWidth >= timeUpDown.Minimum && timeWidth <= timeUpDown.Maximum)
                {
                    timeUpDown.Value = timeWidth;
                    cData.TimeUpDown = timeWidth;
                }
                // The list of visible curves is rebuilt in channel order from the new visibility
                // flags.
                plotter.axisLineXandY.yChannelsVisible.Clear();
                for (int i = 0; i < cData.ChannelItems.Length; i++)
                    if (cData.ChannelItems[i].visible) plotter.axisLineXandY.yChannelsVisible.Add(cData.ChannelItems[i]);
                return true;
            }
            catch (Exception) { return false; }
            finally { osziApplying = false; }
        }

        /// <summary>Axis limits can differ from the design default: the saved values win.</summary>
        private static void ApplyOsziAxis(YAxisItem d, YAxisItem a, bool withUnitAndVisible)
        {
            // An empty or inverted saved range is ignored. Example: min 5 and max 5 leave the axis
            // unchanged.
            if (a.max <= a.min) return;
            d.min = a.min;
            d.max = a.max;
            // the saved range is the unzoomed state
            d.minBeforeZoom = a.min;
            d.maxBeforeZoom = a.max;
            d.zoomVirgin = true;
            d.decimals = a.decimals;
            // Unit and visibility are copied only on request; the call in ApplyOsziSettings passes
            // false.
            if (withUnitAndVisible)
            {
                d.unit = a.unit;
                d.visible = a.visible;
            }
        }

        /// <summary>Finds the saved channel with the same name; unnamed channels are matched by their parameter.</summary>
        /// <returns>Index in the saved list, or -1.</returns>
        private static int FindOsziChannel(System.Collections.Generic.List<ChannelItem> saved, bool[] used, ChannelItem d)
        {
            // A named channel matches only an unused saved channel with the same trimmed name,
            // ignoring case, and returns -1 without one. A channel without a name matches the
            // first unused saved channel with the same parameter.
            string name = d.name == null ? "" : d.name.Trim();
            for (int i = 0; i < saved.Count; i++)
            {
                if (used[i] || name.Length == 0) continue;
                string savedName = saved[i].name == null ? "" : saved[i].name.Trim();
                if (string.Compare(savedName, name, StringComparison.OrdinalIgnoreCase) == 0) return i;
            }
            if (name.Length == 0)
            {
                for (int i = 0; i < saved.Count; i++)
                {
                    if (!used[i] && saved[i].parameter == d.parameter) return i;
                }
            }
            return -1;
        }

        /// <summary>Looks for a saved file of the same card but another firmware version and returns the closest one
        /// (the highest one below the current version, else the lowest above).</summary>
        private string FindOsziSettingsOtherVersion(string file)
        {
            // Lists the files that share the card's prefix and reads the version from the rest of
            // each name. It returns the highest version below the current one, otherwise the
            // lowest above. Example: for current 1.9.9 with files 1.9.7, 1.9.8 and 1.10, 1.9.8 is
            // chosen. Returns null when nothing is found or on any error.
            try
            {
                string dir = Path.GetDirectoryName(file);
                if (!Directory.Exists(dir)) return null;
                // card prefix: the key is type + "_" + version
                string type = null;
                try { if (cData.hcsAppl != null && cData.hcsAppl.cBFilter.SelectedItem != null) type = cData.hcsAppl.cBFilter.SelectedItem.ToString(); }
                catch (Exception) { }
                if (string.IsNullOrEmpty(type)) type = cData.Type;
                if (string.IsNullOrEmpty(type)) return null;
                foreach (char c in Path.GetInvalidFileNameChars()) type = type.Replace(c, '_');
                type = type.Replace('*', '_').Replace(' ', '_');
                string prefix = type + "_";
                string current = Path.GetFileNameWithoutExtension(file).Substring(prefix.Length);
                string below = null, belowVer = null, above = null, aboveVer = null;
                foreach (string f in Directory.GetFiles(dir, prefix + "*.txt"))
                {
                    string v = Path.GetFileNameWithoutExtension(f).Substring(prefix.Length);
                    int cmp = CompareVersion(v, current);
                    if (cmp == 0) continue;
                    if (cmp < 0) { if (belowVer == null || CompareVersion(v, belowVer) > 0) { below = f; belowVer = v; } }
                    else { if (aboveVer == null || CompareVersion(v, aboveVer) < 0) { above = f; aboveVer = v; } }
                }
                return below != null ? below : above;
            }
            catch (Exception) { return null; }
        }

        /// <summary>Numeric-aware comparison of firmware version names (e.g. 1.9.11 > 1.9.9.1 > 1.9.9.0 > 1.9.8.1).</summary>
        private static int CompareVersion(string a, string b)
        {
            // Runs of digits are compared as numbers, using at most 18 digits; other characters
            // are compared ignoring case. Example: "1.10" against "1.9" compares 10 with 9 and
            // returns 1. When one name is a prefix of the other, the longer one is greater: "1.9"
            // against "1.9.1" returns -1.
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    long na = long.Parse(a.Substring(si, Math.Min(i - si, 18))), nb = long.Parse(b.Substring(sj, Math.Min(j - sj, 18)));
                    if (na != nb) return na < nb ? -1 : 1;
                }
                else
                {
                    int cmp = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (cmp != 0) return cmp;
                    i++; j++;
                }
            }
            return (a.Length - i).CompareTo(b.Length - j);
        }

        /// <summary>Falls back onto the design defaults and deletes the saved settings.</summary>
        private void MI_Default_Click(object sender, EventArgs e)
        {
            // ResetOsziToDefault shows a confirmation with this window as its owner.
            ResetOsziToDefault(this);
        }

        /// <summary>
        /// Returns false unless the user confirms; No is the preselected answer. The saved file is
        /// deleted (errors ignored) and both spin boxes are clamped to the designer defaults.
        /// Default channel and axis items are created with osziNoFallback set, so an
        /// ApplyOsziSettings call made during that step skips the other-version fallback. The list,
        /// legend and plot are then rebuilt.
        /// </summary>
        public bool ResetOsziToDefault(IWin32Window owner)
        {
            if (System.Windows.Forms.MessageBox.Show(owner, cData.translationHCS.Text("OsziDefaultAsk", "Reset channels, axes and colours of the oscilloscope to the default settings?", "Kanäle, Achsen und Farben des Oszi auf die Standardeinstellungen zurücksetzen?", "Réinitialiser les canaux, axes et couleurs de l'oscilloscope aux paramètres par défaut ?"), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return false;
            try
            {
                string file = OsziSettingsFile();
                if (file != null && File.Exists(file)) File.Delete(file);
            }
            catch (Exception) { }
            osziFromFile = false;
            speedUpDown.Value = Math.Max(speedUpDown.Minimum, Math.Min(speedUpDown.Maximum, defaultSpeed));
            timeUpDown.Value = Math.Max(timeUpDown.Minimum, Math.Min(timeUpDown.Maximum, defaultTime));
            cData.TimeUpDown = timeUpDown.Value;
            // "Default settings" really means the design defaults
            osziNoFallback = true;
            try { plotterSettings.CreateDefaultChannelAndAxisItems(); }
            finally { osziNoFallback = false; }
            plotterSettings.FillChannelList(false);
            plotterSettings.SetLegendText();
            plotter.SetChannel(plotter.ActiveChannelIndex);
            plotter.Refresh();
            this.Refresh();
            return true;
        }
        #endregion
    }
}
