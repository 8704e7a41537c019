using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Auswahl und Suche der seriellen Schnittstelle.
	///
	/// Test eines Ports: mit 19200 8N1 oeffnen, "@id" senden und die Antwort auswerten.
	/// Antwortet kein Geraet, wird mit "@pcon" umgeschaltet, "@id" wiederholt und danach
	/// "@pcoff" gesendet.
	///
	/// Art der Verbindung laut PNPDeviceID:
	///     VID_0483&amp;PID_5740  ->  USB
	///     sonst              ->  UART
	/// </summary>
	public class FrmChoosePort : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox gbxPort;
		private System.Windows.Forms.ComboBox cbPort;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnSearchAll;
		private System.Windows.Forms.Label lbStatus;
		private System.Windows.Forms.PictureBox pbWait;
		private System.Windows.Forms.Timer tmWait;
		private System.ComponentModel.Container components = null;

		private CData cData;

		// Timeouts
		private const int ID_TIMEOUT_MS = 600;			// Wartezeit auf die Antwort von @id
		private const int PCON_WAIT_MS = 300;			// Wartezeit nach @pcon
		private const int SCAN_MAX_MS = 8000;			// Abbruch der Suche
		private const int WAIT_DOTS = 8;

		// state der PortItems
		//   0  unbekannt (nicht geprueft, belegt oder Antwort ohne bekannten Typ)
		//   1  HCS-Geraet gefunden (DevType/Serial gesetzt)
		//   2  kein Geraet oder nicht verfuegbar
		private const int ST_INFO = 0;
		private const int ST_HCS = 1;
		private const int ST_NONE = 2;

		// Art der Verbindung
		public const int CONN_NONE = 0;
		public const int CONN_USB = 1;
		public const int CONN_UART = 2;

		private int[] iaPorts = new int[256];

		private List<PortItem> items = new List<PortItem>();
		private static Dictionary<string, bool> hiddenPorts = new Dictionary<string, bool>();

		// Suche: worker-Thread schreibt nur ueber BeginInvoke in WinForms-Felder,
		// der Abbruch geschieht immer vom UI-Thread aus.
		private Thread scanThread = null;
		private volatile bool scanStop = false;
		private volatile int scanGen = 0;
		private bool scanPending = false;
		private bool searching = false;
		private int scanStart = 0;
		private int waitStep = 0;
		private string selPort = null;
		private bool userSelected = false;
		private int lang = 1;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_cData"></param>
		public FrmChoosePort(CData _cData)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			cData = _cData;

			//---------------- read parameter from application configuration ---------------------------
			cData.applConfig.ReadConfig();

			FillPortList();

			this.Text = "Interface";

			btnOk.Text = "OK";
			btnCancel.Text = "Cancel";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Noch laufende Suche beenden, sonst haelt sie offene COM-Ports.
				StopScan();

				if (tmWait != null) { tmWait.Stop(); tmWait.Dispose(); tmWait = null; }
				if(components != null) {components.Dispose();}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbxPort = new System.Windows.Forms.GroupBox();
			this.cbPort = new System.Windows.Forms.ComboBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnSearchAll = new System.Windows.Forms.Button();
			this.lbStatus = new System.Windows.Forms.Label();
			this.pbWait = new System.Windows.Forms.PictureBox();
			this.tmWait = new System.Windows.Forms.Timer();
			this.gbxPort.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxPort
			// 
			this.gbxPort.Controls.Add(this.cbPort);
			this.gbxPort.Location = new System.Drawing.Point(12, 6);
			this.gbxPort.Name = "gbxPort";
			this.gbxPort.Size = new System.Drawing.Size(356, 59);
			this.gbxPort.TabIndex = 0;
			this.gbxPort.TabStop = false;
			this.gbxPort.Text = "Port";
			// 
			// cbPort
			// 
			this.cbPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbPort.Location = new System.Drawing.Point(12, 23);
			this.cbPort.Name = "cbPort";
			this.cbPort.Size = new System.Drawing.Size(332, 24);
			this.cbPort.DropDownWidth = 460;
			this.cbPort.TabIndex = 0;
			this.cbPort.SelectionChangeCommitted += new System.EventHandler(this.cbPort_SelectionChangeCommitted);
			// 
			// pbWait
			//
			this.pbWait.Location = new System.Drawing.Point(14, 72);
			this.pbWait.Name = "pbWait";
			this.pbWait.Size = new System.Drawing.Size(80, 12);
			this.pbWait.Visible = false;
			this.pbWait.Paint += new System.Windows.Forms.PaintEventHandler(this.pbWait_Paint);
			// 
			// tmWait
			//
			this.tmWait.Interval = 120;
			this.tmWait.Tick += new System.EventHandler(this.tmWait_Tick);
			// 
			// lbStatus
			//
			this.lbStatus.AutoSize = false;
			this.lbStatus.Location = new System.Drawing.Point(12, 70);
			this.lbStatus.Name = "lbStatus";
			this.lbStatus.Size = new System.Drawing.Size(356, 18);
			this.lbStatus.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lbStatus.Text = "";
			// 
			// btnSearchAll
			//
			this.btnSearchAll.Location = new System.Drawing.Point(12, 94);
			this.btnSearchAll.Name = "btnSearchAll";
			this.btnSearchAll.Size = new System.Drawing.Size(160, 27);
			this.btnSearchAll.TabIndex = 3;
			this.btnSearchAll.Text = "Alle Ports durchsuchen";
			this.btnSearchAll.Click += new System.EventHandler(this.btnSearchAll_Click);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(182, 94);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(278, 94);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FrmChoosePort
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(380, 130);
			this.ControlBox = false;
			this.Controls.Add(this.pbWait);
			this.Controls.Add(this.lbStatus);
			this.Controls.Add(this.btnSearchAll);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.gbxPort);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.ImeMode = System.Windows.Forms.ImeMode.Katakana;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmChoosePort";
			this.ShowInTaskbar = false;
			this.Text = "Interface";
			this.gbxPort.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region eventhandling
		/// <summary>
		/// Abbruch
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			StopScan();
			ShowList(cData.ComPort);
			this.Hide();
		}

		/// <summary>
		/// Uebernahme des gesuchten Ports
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			StopScan();
			PortItem sel = cbPort.SelectedItem as PortItem;
			if (sel != null)
			{
				cData.ComPort = sel.Port;
				cData.applConfig.WriteConfig();

				if (sel.State == ST_HCS && sel.DevType != "")
				{
					UserSettings.Set("LastDeviceType", sel.DevType);
					UserSettings.Set("LastDeviceSerial", sel.Serial);
					UserSettings.Set("LastDevicePort", sel.Port);
					UserSettings.Save();
				}
			}

			cData.hcsAppl.SetStatusBar();
			this.Hide();
		}
		#endregion

		/// <summary>
		/// Schnittstellenliste neu aufbauen.
		/// Der Test beginnt erst beim Anzeigen des Fensters, siehe OnVisibleChanged.
		/// </summary>
		public void FillComboBox()
		{
			FillPortList();
			scanPending = true;
		}

		/// <summary>
		/// Alle vorhandenen COM-Bezeichnungen aufzaehlen.
		/// Die Liste zeigt die Namen sofort, die Geraete werden im Hintergrund geprueft.
		/// </summary>
		private void FillPortList()
		{
			StopScan();
			try { lang = cData.ProjectSettings.projectLanguage; }
			catch (Exception) { lang = 1; }
			btnSearchAll.Text = T("PortSearchSearchAllPorts", "Search all ports", "Alle Ports durchsuchen", "Rechercher tous les ports");
			lbStatus.Text = "";
			userSelected = false;

			string[] adapters = SerialPort.GetPortNames();
			List<string> rawports = new List<string>();
			foreach (string port in adapters)
			{
				// Nachgestellte Zeichen alter .NET-Versionen entfernen (vgl. HCSMessage).
				string portname = string.Empty;
				foreach (char ch in port)
				{
					int index = Convert.ToInt32(ch);
					// Only ASCII characters (below 0x80) are kept; for example "COM3" followed by a
					// trailing non-ASCII byte becomes "COM3".
					if (index < 0x80) { portname += ch.ToString(); }
				}
				// Duplicates and ports hidden by an earlier scan are dropped; the hidden check is
				// by upper case, since ApplyHide stores keys that way.
				if (portname != "" && !rawports.Contains(portname) && !hiddenPorts.ContainsKey(portname.ToUpper())) { rawports.Add(portname); }
			}
			rawports.Sort(ComparePorts);

			items.Clear();
			foreach (string port in rawports) { items.Add(new PortItem(port)); }
			// On first use with no stored port, the lowest sorted port becomes the default.
			if (items.Count > 0 && cData.ComPort == null) { cData.ComPort = items[0].Port; }
			ShowList(cData.ComPort);
		}

		/// <summary>
		/// Numerische Sortierung, damit "COM2" vor "COM10" steht.
		/// </summary>
		private static int ComparePorts(string a, string b)
		{
			int ia, ib;
			// Both names must be "COM" plus a number to compare numerically, so COM2 sorts before
			// COM10; anything else falls back to an ordinal case-insensitive comparison.
			if (a.StartsWith("COM") && b.StartsWith("COM") && int.TryParse(a.Substring(3), out ia) && int.TryParse(b.Substring(3), out ib)) { return ia.CompareTo(ib); }
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Schnittstellen werden im Setup teils in Grossschrift gefuehrt (z.B. "COM4").
		/// </summary>
		private static bool SamePort(string a, string b)
		{
			return a != null && b != null && String.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;
		}

		private PortItem FindItem(string port)
		{
			foreach (PortItem item in items) { if (SamePort(item.Port, port)) { return item; } }
			return null;
		}

		private void ShowList(string select)
		{
			cbPort.BeginUpdate();
			cbPort.Items.Clear();
			int index = -1;
			for (int i = 0; i < items.Count; i++)
			{
				cbPort.Items.Add(items[i]);
				// Only the first match is selected; a null or unknown select leaves SelectedIndex
				// at -1.
				if (index < 0 && SamePort(items[i].Port, select)) { index = i; }
			}
			cbPort.SelectedIndex = index;
			cbPort.EndUpdate();
		}

		private string T(string key, string en, string de, string fr)
		{
			if (cData != null && cData.translationHCS != null) { return cData.translationHCS.Text(key, en, de, fr); }
			// Fallback when no translation table exists: 1 gives German, 2 French, anything else
			// English.
			if (lang == 1) { return de; } if (lang == 2) { return fr; } return en;
		}

		private void cbPort_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// User-Auswahl muss bestehen bleiben; auch wenn die Suche noch laeuft
			userSelected = true;
		}

		private void btnSearchAll_Click(object sender, EventArgs e)
		{
			StartScan(true);
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (this.Visible)
			{
				if (scanPending) { scanPending = false; StartScan(false); }
			}
			else
			{
				StopScan();
			}
		}

		#region Suche und Wartetext
		private void SetSearching(bool on)
		{
			searching = on;
			cbPort.Enabled = !on;
			btnOk.Enabled = !on;
			btnSearchAll.Enabled = !on;
			pbWait.Visible = on;
			if (on)
			{
				// Statustext neben der Animation
				lbStatus.Location = new Point(pbWait.Right + 8, 70);
				// The label shifts right of the 80-pixel animation and shrinks to keep a 12-pixel
				// right margin.
				lbStatus.Width = ClientSize.Width - lbStatus.Left - 12;
				lbStatus.Text = T("PortSearchSearchingForDevices", "Searching for devices ...", "Suche Geräte ...", "Recherche des appareils ...");
				cbPort.BeginUpdate();
				cbPort.Items.Clear();
				// The list holds only this placeholder while searching, so the user cannot pick a
				// port whose state is still changing.
				cbPort.Items.Add(T("PortSearchSearchingForDevices", "Searching for devices ...", "Suche Geräte ...", "Recherche des appareils ..."));
				cbPort.SelectedIndex = 0;
				cbPort.EndUpdate();
				UseWaitCursor = true;
				// The cancel button keeps the normal cursor so it still looks clickable during the
				// search.
				btnCancel.UseWaitCursor = false;
				waitStep = 0;
				scanStart = Environment.TickCount;
				tmWait.Start();
			}
			else
			{
				tmWait.Stop();
				UseWaitCursor = false;
				lbStatus.Location = new Point(12, 70);
				lbStatus.Width = ClientSize.Width - 24;
			}
		}

		private void tmWait_Tick(object sender, EventArgs e)
		{
			waitStep++;
			pbWait.Invalidate();
			if (searching && Environment.TickCount - scanStart > SCAN_MAX_MS)
			{
				// The overall limit is enforced on the UI thread: setting scanStop makes Ask loops
				// and ScanProc exit, and bumping scanGen discards probe results that still arrive.
				scanStop = true;
				scanGen++;	// laufende Einzel-Tests ignorieren
				FinishScan();
			}
		}

		private void pbWait_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			int head = waitStep % WAIT_DOTS;
			for (int i = 0; i < WAIT_DOTS; i++)
			{
				int alpha;
				// The distance behind the head sets brightness: the head at 255, the two trailing
				// dots at 150 and 90, all others at 40.
				switch ((i - head + WAIT_DOTS) % WAIT_DOTS)
				{
					case 0: alpha = 255; break;
					case 7: alpha = 150; break;
					case 6: alpha = 90; break;
					default: alpha = 40; break;
				}
				using (SolidBrush br = new SolidBrush(Color.FromArgb(alpha, 0, 90, 170)))
				{
					e.Graphics.FillEllipse(br, i * 10 + 1, 2, 7, 7);
				}
			}
		}

		/// <summary>
		/// Suche aller Schnittstellen im Hintergrund. Ein worker-Thread liest die
		/// Geraeteliste und prueft jeden Port in einem eigenen Thread.
		/// </summary>
		private void StartScan(bool all)
		{
			StopScan();

			// Vorauswahl merken
			PortItem current = cbPort.SelectedItem as PortItem;
			// Falls back to the configured port when the list shows no port item, as during a
			// search placeholder.
			selPort = (current != null) ? current.Port : cData.ComPort;

			List<string> ports = new List<string>();
			foreach (PortItem item in items) { ports.Add(item.Port); }
			// With no ports no search starts, so SetSearching is never turned on and nothing needs
			// finishing.
			if (ports.Count == 0) { return; }

			scanStop = false;
			// The generation is captured before the thread starts; any later StopScan or timeout
			// bumps scanGen, so results posted under this value are dropped by the Apply methods.
			int gen = scanGen;
			// The port used in online mode is passed so the scan does not open it.
			string online = cData.OnlineModus ? cData.ComPort : null;
			bool searchAll = all;
			SetSearching(true);
			scanThread = new Thread(delegate() { ScanProc(ports, searchAll, gen, online); });
			scanThread.IsBackground = true;
			scanThread.Name = "Portsuche";
			scanThread.Start();
		}

		private void StopScan()
		{
			scanStop = true;
			scanGen++;
			Thread t = scanThread;
			scanThread = null;
			// Waits at most 2000 ms for the worker; it may still be joining probes afterwards, but
			// its posts carry an old generation and are ignored.
			if (t != null && t.IsAlive) { t.Join(2000); }
			if (searching) { SetSearching(false); }
		}

		private bool Stopped(int gen)
		{
			// True once a stop was requested or a newer scan has started, so a worker of an older
			// scan winds down on its own.
			return scanStop || gen != scanGen;
		}

		/// <summary>
		/// worker-Thread: Zuordnung Port -> Geraetename und PNPDeviceID lesen, versteckte
		/// Ports ausblenden und die uebrigen je in einem eigenen Thread pruefen.
		/// Wartet auf alle Pruefungen und meldet dann das Ende.
		/// </summary>
		private void ScanProc(List<string> ports, bool all, int gen, string online)
		{
			try
			{
				Dictionary<string, string[]> win = ReadPnpNames();
				List<Thread> probes = new List<Thread>();
				foreach (string port in ports)
				{
					if (Stopped(gen)) { break; }
					string name = "";
					string id = "";
					string[] pair;
					// Ports without a PnP entry keep empty name and id and are treated as unknown
					// adapters.
					if (win.TryGetValue(port.ToUpper(), out pair))
					{
						name = pair[0];
						id = pair[1];
						if (IsHidden(name, id)) // Bluetooth- und AMT-Ports auslassen
						{
							PostHide(gen, port);
							continue;
						}
						PostUpdate(gen, port, name, null, ST_INFO, null, null);
					}
					// Excluded ports get no update and stay in ST_INFO with whatever name they
					// had.
					if (IsExcluded(name, id))
					{
						// ausgenommene Ports nicht pruefen
					}
					else if (!all && !IsKnownAdapter(id))
					{
						// ohne "Alle Ports" nur bekannte Adapter pruefen
					}
					else if (SamePort(port, online))
					{
						// im Onlinebetrieb nicht antasten
						PostUpdate(gen, port, null, AddText(name, T("PortSearchConnected", "(connected)", "(verbunden)", "(connecté)")), ST_INFO, null, null);
					}
					else
					{
						// Copies for the closure, since name and id are reassigned on every loop
						// pass.
						string pname = name;
						string pid = id;
						Thread probe = new Thread(delegate()
						{
							string devType, serial;
							int state;
							string info = ProbePort(port, pname, gen, out state, out devType, out serial);
							if (info != null && state == ST_HCS)
							{
								string conn = ConnText(pid);
								if (conn != "") { info = info + "  [" + conn + "]"; }
							}
							if (info != null) { PostUpdate(gen, port, null, info, state, devType, serial); }
						});
						probe.IsBackground = true;
						probe.Name = "Portsuche " + port;
						probes.Add(probe);
						probe.Start();
					}
				}
				// auf alle Pruefungen warten
				foreach (Thread probe in probes) { probe.Join(); }
			}
			catch (Exception)
			{
				// Ausleseproblem, Liste bleibt stehen
			}
			// Always posted, even after an exception, so searching mode is left and the list
			// rebuilt.
			PostDone(gen);
		}

		private static string AddText(string name, string text)
		{
			return (name != "") ? name + " " + text : text;
		}

		/// <summary>
		/// COM-Port -> (Gerätename ohne Port-Angabe, PNPDeviceID).
		/// </summary>
		private static Dictionary<string, string[]> ReadPnpNames()
		{
			Dictionary<string, string[]> names = new Dictionary<string, string[]>();
			try
			{
				using (ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
				using (ManagementObjectCollection col = search.Get())
				{
					foreach (ManagementBaseObject obj in col)
					{
						string caption = Convert.ToString(obj["Name"]);
						string id = Convert.ToString(obj["PNPDeviceID"]);

						// Picks the port from a caption such as "USB Serial Device (COM7)" and
						// keeps the text before the bracket as the name.
						Match match = Regex.Match(caption, @"\((COM\d+)\)", RegexOptions.IgnoreCase);
						if (match.Success)
						{
							string port = match.Groups[1].Value.ToUpper();
							// On duplicate port names the first WMI entry wins.
							if (!names.ContainsKey(port)) { names.Add(port, new string[] { caption.Substring(0, match.Index).Trim(), id }); }
						}
						obj.Dispose();
					}
				}
			}
			catch (Exception) { }
			return names;
		}
		private static bool IsKnownAdapter(string id)
		{
			string pid = id.ToUpper();
			// Without "search all ports", only ids containing one of these vendor or product codes
			// are probed.
			return pid.Contains("VID_0483&PID_5740") || pid.Contains("VID_10C4") || pid.Contains("VID_0403");
		}

		/// <summary>
		/// Anzeigetext der Verbindungsart: USB oder UART, ohne Kennung leer.
		/// </summary>
		private string ConnText(string id)
		{
			int kind = ConnKind(id);
			if (kind == CONN_USB) { return T("PortSearchConnUsb", "USB", "USB", "USB"); }
			if (kind == CONN_UART) { return T("PortSearchConnUart", "UART", "UART", "UART"); }
			return "";
		}

		/// <summary>VID_0483&amp;PID_5740 ist USB, jede andere Kennung UART, ohne Kennung CONN_NONE.</summary>
		private static int ConnKind(string id)
		{
			string pid = (id == null) ? "" : id.ToUpper();
			if (pid == "") { return CONN_NONE; }
			return (pid.Contains("VID_0483&PID_5740")) ? CONN_USB : CONN_UART;
		}

		/// <summary>
		/// Runs a WMI query on each call; any failure or unknown port gives CONN_NONE.
		/// </summary>
		public static int PortConnKind(string port)
		{
			try
			{
				if (port == null || port.Trim() == "") { return CONN_NONE; }
				string[] pair;
				if (ReadPnpNames().TryGetValue(port.Trim().ToUpper(), out pair))
				{
					return ConnKind(pair[1]);
				}
			}
			catch (Exception) { }
			return CONN_NONE;
		}

		private static bool IsHidden(string name, string id)
		{
			string pid = id.ToUpper();
			string caption = name.ToUpper();
			return pid.StartsWith("BTHENUM") || caption.Contains("BLUETOOTH") || caption.Contains("ACTIVE MANAGEMENT TECHNOLOGY");
		}

		/// <summary>
		/// Ausgenommen sind versteckte Ports und alle VID_0483-Ports ausser PID_5740.
		/// </summary>
		private static bool IsExcluded(string name, string id)
		{
			string pid = id.ToUpper();
			if (IsHidden(name, id)) { return true; }
			// VID_0483 devices other than PID_5740 are never probed, even when searching all
			// ports.
			if (pid.Contains("VID_0483") && !pid.Contains("PID_5740")) { return true; }
			return false;
		}
		#endregion

		#region CheckPort-Methodik
		/// <summary>
		/// HCS-Test eines Ports. state ist ST_HCS (devType/serial gesetzt), ST_NONE oder ST_INFO.
		/// Rueckgabe: Info fuer die Liste, null = abgebrochen.
		/// </summary>
		private string ProbePort(string port, string name, int gen, out int state, out string devType, out string serial)
		{
			state = ST_INFO;
			devType = "";
			serial = "";

			SerialPort sp = null;
			try
			{
				// 19200 8N1, Handshake None, Read-Timeout 50 ms
				sp = new SerialPort(port, 19200, Parity.None, 8, StopBits.One);
				sp.Handshake = Handshake.None;
				sp.DtrEnable = false;
				sp.RtsEnable = false;
				sp.ReadTimeout = 50;
				sp.WriteTimeout = PCON_WAIT_MS;
				// Einzelbyteweise decoden, sonst kann ein UTF-8-Mehrbytezeichen am Ende einer ID
				// dauerhaft aufgeschoben werden.
				sp.Encoding = Encoding.GetEncoding(28591);
				sp.Open();
			}
			catch (UnauthorizedAccessException)
			{
				ClosePort(sp);
				// A port held by another program stays ST_INFO, not ST_NONE, so FinishScan does
				// not treat the configured port as having no device.
				return AddText(name, T("PortSearchInUse", "(in use)", "(belegt)", "(occupé)"));
			}
			catch (Exception)
			{
				ClosePort(sp);
				state = ST_NONE;
				return AddText(name, T("PortSearchNotAvailable", "(not available)", "(nicht verfügbar)", "(indisponible)"));
			}

			try
			{
				// Zuerst @id
				bool anyRx = false;
				string rx = Ask(sp, "@id\r", ID_TIMEOUT_MS, gen, ref anyRx);
				string info = ParseId(rx, out devType, out serial);

				// Ohne gueltige ID: mit @pcon umschalten, @id wiederholen, danach @pcoff
				if (info == null && !Stopped(gen))
				{
					Ask(sp, "@pcon\r", PCON_WAIT_MS, gen, ref anyRx);

					rx = Ask(sp, "@id\r", ID_TIMEOUT_MS, gen, ref anyRx);
					info = ParseId(rx, out devType, out serial);

					// Sent even when the repeated @id fails, so the device leaves the mode @pcon
					// switched on; errors are ignored.
					try { sp.Write("@pcoff\r"); Thread.Sleep(100); } catch (Exception) { }
				}

				if (info != null)
				{
					state = ST_HCS;
					return info;
				}
				// Checked after a valid answer, so an ID found just before a stop still counts.
				if (Stopped(gen))
				{
					// Abgebrochen: nichts ändern
					return null;
				}
				// Some bytes came back but no line parsed as an ID: ST_INFO, not a confirmed
				// non-device.
				if (anyRx)
				{
					return AddText(name, T("PortSearchRespondsTypeUnknown", "(responds, type unknown)", "(antwortet, Typ unbekannt)", "(répond, type inconnu)"));
				}
				// Keine Antwort innerhalb der Zeit
				state = ST_NONE;
				return AddText(name, T("PortSearchNoDevice", "(no device)", "(kein Gerät)", "(aucun appareil)"));
			}
			catch (Exception)
			{
				// Gestoert, nicht sicher ein HCS
				state = ST_NONE;
				return AddText(name, T("PortSearchNoDevice", "(no device)", "(kein Gerät)", "(aucun appareil)"));
			}
			finally
			{
				ClosePort(sp);
			}
		}

		/// <summary>
		/// Port schliessen und freigeben, Fehler dabei ignorieren.
		/// </summary>
		private static void ClosePort(SerialPort sp)
		{
			if (sp == null) { return; }
			try { if (sp.IsOpen) { sp.Close(); } } catch (Exception) { }
			try { sp.Dispose(); } catch (Exception) { }
		}

		/// <summary>
		/// Empfangspuffer leeren, Befehl senden und bis zum Timeout lesen. Liegt eine
		/// vollstaendige Antwort vor und ist der Kanal 80 ms ruhig, endet das Warten frueher.
		/// </summary>
		private string Ask(SerialPort sp, string cmd, int timeoutMs, int gen, ref bool anyRx)
		{
			StringBuilder sb = new StringBuilder();
			try
			{
				// Empfangspuffer leeren, dann senden
				sp.DiscardInBuffer();
				sp.Write(cmd);
			}
			catch (Exception) { return ""; }

			int start = Environment.TickCount;
			int lastRx = start;
			while (Environment.TickCount - start < timeoutMs && !Stopped(gen))
			{
				int n = 0;
				try
				{
					n = sp.BytesToRead;
					if (n > 0)
					{
						sb.Append(sp.ReadExisting());
						lastRx = Environment.TickCount;
						anyRx = true;
						// sofort weiterlesen
						continue;
					}
				}
				catch (Exception) { break; }

				// Antwort vollstaendig (mindestens 5 '>') und seit 80 ms nichts mehr empfangen:
				// nicht bis zum Timeout warten.
				if (CountChar(sb.ToString(), '>') >= 5 && Environment.TickCount - lastRx > 80)
				{
					break;
				}
				Thread.Sleep(20);
			}
			return sb.ToString();
		}

		private static int CountChar(string s, char c)
		{
			int n = 0;
			foreach (char ch in s) { if (ch == c) { n++; } }
			return n;
		}

		/// <summary>
		/// HCS-Antwort auf @id auswerten: eine Zeile mit mindestens 6 durch '>' getrennten
		/// Feldern; Feld 1 ist der Typ, Feld 3 die Seriennummer, Feld 4 die Version (z.B. "7,92").
		/// </summary>
		private string ParseId(string answer, out string devType, out string serial)
		{
			devType = "";
			serial = "";
			if (string.IsNullOrEmpty(answer)) { return null; }

			string[] blocks = answer.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string block in blocks)
			{
				string[] fields = block.Split(new char[] { '>' });
				if (fields.Length < 6) { continue; }
				string type = fields[1].Trim();
				string version = fields[4].Trim();
				// Limits type to 24 and version to 12 printable characters so line noise that
				// happens to hold five '>' is rejected.
				if (type == "" || type.Length > 24) { continue; }
				if (version == "" || version.Length > 12) { continue; }
				// druckbares ASCII
				bool ok = true;
				foreach (char ch in (type + version)) { if (ch < 32 || ch > 126) { ok = false; break; } }
				if (!ok) { continue; }

				devType = type;
				serial = fields[3].Trim();
				// Anzeigename ueber PatchDeviceType, devType bleibt unveraendert
				try
				{
					string patched = cData.PatchDeviceType(type);
					if (!String.IsNullOrEmpty(patched)) { type = patched; }
				}
				catch (Exception) { }
				// A version of "7,92" is shown as "V7.92".
				return type + "  V" + version.Replace(',', '.');
			}
			return null;
		}
		#endregion

		#region Post an die WinForms-Seite (UI- Thread)
		private delegate void UpdateDelegate(int gen, string port, string name, string info, int state, string devType, string serial);
		private delegate void HideDelegate(int gen, string port);
		private delegate void DoneDelegate(int gen);

		private void Post(Delegate d, params object[] args)
		{
			// Posts are dropped once the window is gone, since BeginInvoke needs a live handle.
			try { if (this.IsHandleCreated && !this.IsDisposed) { this.BeginInvoke(d, args); } }
			catch (Exception) { }
		}

		private void PostUpdate(int gen, string port, string name, string info, int state, string devType, string serial)
		{
			Post(new UpdateDelegate(ApplyUpdate), gen, port, name, info, state, devType, serial);
		}
		private void PostHide(int gen, string port)
		{
			Post(new HideDelegate(ApplyHide), gen, port);
		}

		private void PostDone(int gen)
		{
			Post(new DoneDelegate(ApplyDone), gen);
		}

		private void ApplyHide(int gen, string port)
		{
			if (!hiddenPorts.ContainsKey(port.ToUpper())) { hiddenPorts.Add(port.ToUpper(), true); }
			// Hidden ports are remembered in the static set even for a stale generation, so later
			// FillPortList calls leave them out in any open dialog.
			if (gen != scanGen) { return; }
			PortItem item = FindItem(port);
			if (item != null) { items.Remove(item); }
		}

		private void ApplyUpdate(int gen, string port, string name, string info, int state, string devType, string serial)
		{
			// Results of an aborted or superseded scan must not touch the list, which may already
			// belong to a newer scan.
			if (gen != scanGen) { return; }
			PortItem item = FindItem(port);
			if (item == null) { return; }
			if (name != null) { item.Name = name; }
			if (info != null)
			{
				item.State = state;
				item.DevType = (devType != null) ? devType : "";
				item.Serial = (serial != null) ? serial : "";
				item.Info = info;
			}
		}

		private PortItem FindLastDevice()
		{
			string type = UserSettings.Get("LastDeviceType", "");
			string serial = UserSettings.Get("LastDeviceSerial", "");
			if (type == "") { return null; }

			foreach (PortItem item in items)
			{
				if (item.State == ST_HCS && item.DevType == type && item.Serial == serial) { return item; }
			}
			return null;
		}

		private void ApplyDone(int gen)
		{
			if (gen != scanGen) { return; }
			scanThread = null;
			FinishScan();
		}

		/// <summary>
		/// Alle fertig (oder abgebrochen): Auswahl gemaess Vorauswahl setzen
		/// </summary>
		private void FinishScan()
		{
			if (!searching) { return; }
			// FinishScan runs both from ApplyDone and from the timeout; scanStop is only set on
			// the timeout or stop path, so it tells whether every port was probed.
			bool completed = !scanStop;
			SetSearching(false);

			string sel = selPort;
			string found = null;
			int count = 0;
			foreach (PortItem item in items)
			{
				if (item.State == ST_HCS) { count++; if (found == null) { found = item.Port; } }
			}

			// Ohne Benutzerauswahl einen gefundenen HCS vorziehen, wenn der eingestellte
			// Port fehlt oder kein Geraet hat.
			if (!userSelected && found != null)
			{
				PortItem curItem = FindItem(cData.ComPort);
				if (curItem == null || curItem.State == ST_NONE)
				{
					sel = found;
				}
				// Zuletzt verwendetes Geraet bevorzugen
				PortItem lastDevice = FindLastDevice();
				// Overrides even a configured port that has a device, as long as the stored type
				// and serial match a found item.
				if (lastDevice != null) { sel = lastDevice.Port; }
			}

			ShowList(sel);
			// If the preselected port vanished, the first entry is chosen so OK always has an
			// item.
			if (cbPort.SelectedIndex < 0 && cbPort.Items.Count > 0) { cbPort.SelectedIndex = 0; }

			if (count > 0)
			{
				lbStatus.Text = String.Format(T("PortSearch0HCSDeviceSFound", "{0} HCS device(s) found.", "{0} HCS-Gerät(e) gefunden.", "{0} appareil(s) HCS trouvé(s)."), count);
			}
			else
			{
				lbStatus.Text = T("PortSearchNoHCSDeviceFound", "No HCS device found.", "Kein HCS-Gerät gefunden.", "Aucun appareil HCS trouvé.");
			}
			if (!completed) { lbStatus.Text += " " + T("PortSearchSearchIncomplete", "(search incomplete)", "(Suche nicht vollständig)", "(recherche incomplète)"); }
		}
		#endregion

		#region Translate
		public void Translate()
		{
			this.Text = cData.translationHCS.TranslateText(this.Text);
			gbxPort.Text = cData.translationHCS.TranslateText(gbxPort.Text);
			btnOk.Text = cData.translationHCS.TranslateText(btnOk.Text);
			btnCancel.Text = cData.translationHCS.TranslateText(btnCancel.Text);
		}
		#endregion

		private class PortItem
		{
			public string Port;
			public string Name = "";
			public string Info = "";
			public int State = ST_INFO;
			public string DevType = "";
			public string Serial = "";

			public PortItem(string port) { Port = port; }

			public override string ToString()
			{
				string text = (Info != "") ? Info : Name;
				// Info from the probe replaces the PnP name when present; with neither only the
				// port is shown.
				return (text != "") ? Port + " – " + text : Port;
			}
		}
	}
}
