using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace DormeVex.Forms
{
	/// <summary>
	/// Splash screen that runs on its own STA thread with its own message loop, so it keeps fading
	/// and sweeping while the main thread is busy starting up.
	/// </summary>
	public class FrmSplashScreen : System.Windows.Forms.Form
	{
		//===================================================================
		//
		// Splash-Screen: Logo, Version links unten,
		// Ladebalken gestaltet als waagrechter Lichtstreifen am unteren Rand.
		// Der laufende Fortschritt wird nicht gespiegelt; solange das Hauptfenster
		// noch nicht sichtbar ist, gleitet dort ein weicher Glanzstreifen von links
		// nach rechts. Sobald das Hauptfenster erscheint, blendet das Bild aus.
		//
		//===================================================================

		// Farben: dunkles Blau für die Grundlinie, weiches Himmelblau für den Lichtstreifen.
		private static readonly Color ClrLine = Color.FromArgb(0, 70, 140);    // Grundlinie
		/// <summary>
		/// The sweep fades from fully transparent to this colour and back, so only its centre
		/// reaches full strength.
		/// </summary>
		private static readonly Color ClrSweep = Color.FromArgb(80, 190, 255); // Lichtstreifen (weiches Himmelblau)

		// Einblenden/Ausblenden & Mindestsichtbarkeit (Millisekunden)
		private const int FADE_IN_MS = 300;
		private const int FADE_OUT_MS = 250;
		/// <summary>
		/// Also the upper bound for how long DialogShow blocks waiting for the splash window.
		/// </summary>
		private const int MIN_VISIBLE_MS = 2000;   // Mindestens so lange sichtbar
		private const int SWEEP_MS = 1200;         // Umlaufzeit des Lichtstreifens
		private const int SWEEP_WIDTH = 160;
		private const int LINE_HEIGHT = 3;         // Ladebalken-Höhe (unten)
		/// <summary>
		/// Class style that gives the borderless window a system drop shadow.
		/// </summary>
		private const int CS_DROPSHADOW = 0x00020000; // Windows-Schatten

		// Splash-Bild im Programmordner.
		// Diese Reihenfolge gewinnt, wenn mehrere Logo-Dateien im Programmordner liegen.
		private static readonly string[] SplashNames = { "Splash", "Logo" };
		/// <summary>
		/// Extensions are tried in this order for each name before moving on to the next name.
		/// </summary>
		private static readonly string[] SplashExts = { ".jpg", ".jpeg", ".png", ".bmp" };

		private System.Drawing.Bitmap bmp;
		private System.Drawing.Font fntBuild;  // Versionsschild links unten
		private string buildText = "";         // z. B. "Build 1.2.3"

		private System.Windows.Forms.Timer timer;
		private int startTick;                 // Start des Auftritts (Einblenden + Lichtstreifen)
		// Ab diesem Zeitpunkt läuft das Ausblenden, -1 solange das Bild aufpoppt.
		private int fadeOutStart = -1;

		public static FrmSplashScreen frm;
		static System.Threading.Thread splashThread;
		/// <summary>
		/// Signalled once the splash has appeared, or once its thread ends, so DialogShow never
		/// waits longer than MIN_VISIBLE_MS.
		/// </summary>
		static System.Threading.ManualResetEvent shown = new System.Threading.ManualResetEvent(false);
		// Tick des ersten Aufpoppens, damit Abort() den Mindestzeitraum einplanen kann.
		static int showTick;

		public FrmSplashScreen()
		{
			SetStyle(ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);

			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			Name = "FrmSplashScreen";
			// Fenstertitel = Name der Programmdatei ohne Endung.
			Text = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
			// Starts invisible; timer_Tick raises it during the fade-in.
			Opacity = 0;

			try { Icon = new Icon(Path.Combine(Application.StartupPath, "App.ico")); }
			catch (Exception) { }  // Ladefehler ist nicht fatal

			// Throws if no logo file exists; the thread procedure catches that and the splash is
			// simply not shown.
			LoadLogo();

			try { buildText = "Build " + Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
			catch (Exception) { buildText = ""; }
			fntBuild = SplashFont(9f);

			timer = new Timer();
			timer.Interval = 15;
			timer.Tick += new EventHandler(timer_Tick);
		}

		// Splash-Bild laden. Gesucht werden im Programmordner:
		//   1. Splash.* 
		//   2. Logo.*
		private void LoadLogo()
		{
			string path = null;
			foreach (string baseName in SplashNames)
			{
				foreach (string ext in SplashExts)
				{
					string candidate = Path.Combine(Application.StartupPath, baseName + ext);
					if (File.Exists(candidate)) { path = candidate; break; }
				}
				if (path != null) break;
			}
			// Without an image there is nothing to size the window to, so the splash gives up.
			if (path == null) throw new FileNotFoundException("Splash/Logo");

			// Bytes einlesen (Datei danach nicht gesperrt)
			Image full;
			// The image is read from a byte copy and redrawn into its own bitmap before the stream
			// closes, so the file on disk is never held open.
			using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
			{
				full = Image.FromStream(ms);
				try
				{
					// Anzeigegröße einmalig erzeugen: hochwertige Skalierung,
					// höchstens 90 % des Arbeitsbereichs.
					Rectangle wa = Screen.PrimaryScreen.WorkingArea;
					// Example: a 2000×1000 image on a 1600×900 working area gives k =
					// min(1440/2000, 810/1000) = 0.72, so the result is 1440×720.
					double k = Math.Min(1.0, Math.Min(wa.Width * 0.9 / full.Width,
						wa.Height * 0.9 / full.Height));   // niemals vergrößern
					// At least 1 pixel, so a tiny scale factor cannot produce an invalid bitmap
					// size.
					int w = Math.Max(1, (int)Math.Round(full.Width * k));
					int h = Math.Max(1, (int)Math.Round(full.Height * k));
					bmp = new Bitmap(w, h);
					using (Graphics g = Graphics.FromImage(bmp))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.PixelOffsetMode = PixelOffsetMode.HighQuality;
						g.DrawImage(full, 0, 0, w, h);
					}
				}
				finally { full.Dispose(); }
			}
			ClientSize = new Size(bmp.Width, bmp.Height);
		}

		// Bevorzugt UI-Schrift (Segoe UI), sonst Tahoma
		private static System.Drawing.Font SplashFont(float size)
		{
			System.Drawing.Font f = new System.Drawing.Font("Segoe UI", size, System.Drawing.FontStyle.Regular);
			// Windows substitutes another font when the requested one is missing; the name check
			// detects that substitution.
			if (f.Name == "Segoe UI") return f;
			f.Dispose();
			return new System.Drawing.Font("Tahoma", size, System.Drawing.FontStyle.Regular);
		}

		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get
			{
				System.Windows.Forms.CreateParams cp = base.CreateParams;
				cp.ClassStyle |= CS_DROPSHADOW;   // floatender Windows-Schatten
				return cp;
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Fade-in and sweep are timed from here, not from construction, so loading time does
			// not eat into the animation.
			startTick = Environment.TickCount;   // Zeitablauf ab erstem Aufpoppen
			timer.Start();
			shown.Set();                          // DialogShow darf zurückkehren
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			int W = ClientSize.Width, H = ClientSize.Height;
			// Logo füllt den Client-Bereich
			if (bmp != null)
				g.DrawImage(bmp, 0, 0, W, H);

			Rectangle lineRect = new Rectangle(0, H - LINE_HEIGHT, W, LINE_HEIGHT);

			// Grundlinie unten
			using (SolidBrush lb = new SolidBrush(ClrLine))
				g.FillRectangle(lb, lineRect);

			// Lichtstreifen: gleitet Links→Rechts, wiederholt sich bis zum Ausblenden.
			// Nur zeichnen, solange nicht ausgeblendet wird.
			if (fadeOutStart < 0)
			{
				int elapsed = Environment.TickCount - startTick;
				// The sweep travels W + 2×SWEEP_WIDTH, so it starts fully off the left edge and
				// ends fully off the right. Example: W = 600 and elapsed = 600 ms give 0.5 × 920 −
				// 160 = 300.
				int pos = (int)((elapsed % SWEEP_MS) / (double)SWEEP_MS * (W + 320)) - SWEEP_WIDTH;
				Rectangle sweepRect = new Rectangle(pos, H - LINE_HEIGHT, SWEEP_WIDTH, LINE_HEIGHT);
				// The brush rectangle is one pixel wider on each side so the gradient does not
				// wrap at the edges of the sweep.
				using (LinearGradientBrush sb = new LinearGradientBrush(
					new Rectangle(pos - 1, H - LINE_HEIGHT, SWEEP_WIDTH + 2, LINE_HEIGHT),
					Color.Transparent, Color.Transparent, LinearGradientMode.Horizontal))
				{
					ColorBlend cb = new ColorBlend(3);
					cb.Colors = new Color[] { Color.FromArgb(0, ClrSweep), ClrSweep,
						Color.FromArgb(0, ClrSweep) };
					cb.Positions = new float[] { 0.0f, 0.5f, 1.0f };
					sb.InterpolationColors = cb;
					g.FillRectangle(sb, sweepRect);
				}
			}

			if (buildText != "")
			{
				SizeF ts = g.MeasureString(buildText, fntBuild);
				float tx = 10f;
				float ty = H - LINE_HEIGHT - ts.Height - 6;
				// Dunkler Schatten + helle Schrift → auf Hellblau und im dunklen Rand lesbar
				using (SolidBrush shadow = new SolidBrush(Color.FromArgb(140, 0, 0, 0)))
				using (SolidBrush tb = new SolidBrush(Color.FromArgb(235, 255, 255, 255)))
				{
					g.DrawString(buildText, fntBuild, shadow, tx + 1, ty + 1);
					g.DrawString(buildText, fntBuild, tb, tx, ty);
				}
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			int now = Environment.TickCount;

			// Fallback: after 15 s the fade-out starts even if no main window has been detected.
			if (fadeOutStart < 0 && now - startTick > MAX_VISIBLE_MS)
			{
				BeginFadeOut();   // sicherheitshalber (falls Idle-Abort ausfällt)
			}

			if (fadeOutStart < 0)
			{
				// Einblenden
				if (Opacity < 0.999)
				{
					// Linear bis knapp unter voll deckend.
					Opacity = Math.Min(0.999, (now - startTick) / (double)FADE_IN_MS);
				}
			}
			else
			{
				// Ausblenden
				double f = (now - fadeOutStart) / (double)FADE_OUT_MS;
				// The form closes only when the fade-out is complete; Close ends Application.Run
				// on the splash thread. A form that a modal dialog keeps disabled ignores Close
				// (Mono), so the timer goes on and the next tick tries again; Dispose stops it
				// once Close has taken effect.
				if (f >= 1.0)
				{
					Close();
					return;
				}
				Opacity = Math.Max(0.0, 0.999 * (1.0 - f));
			}
			// Only the bottom strip changes between ticks, so only that strip is repainted.
			Invalidate(new Rectangle(0, ClientSize.Height - LINE_HEIGHT, ClientSize.Width, LINE_HEIGHT));
		}

		// Einschweben vorbei: Bild ausblenden (sobald das Hauptfenster sichtbar ist)
		private void BeginFadeOut()
		{
			// Guard so repeated calls do not restart the fade-out.
			if (fadeOutStart < 0)
			{
				fadeOutStart = Environment.TickCount;
				// Full repaint so the sweep disappears from the strip at once.
				Invalidate();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (timer != null) { timer.Stop(); timer.Dispose(); timer = null; }
				if (bmp != null) { bmp.Dispose(); bmp = null; }
				if (fntBuild != null) { fntBuild.Dispose(); fntBuild = null; }
			}
			base.Dispose(disposing);
		}

		// ---------------- Steuerung (statisch) ----------------------------

		// Sichtbar machen; BLOCKIERT (höchstens 2 s), bis Fenster erzeugt und Einblendvorgang begonnen.
		public static void DialogShow()
		{
			try
			{
				// Reset so that a second DialogShow waits again instead of returning on the
				// earlier signal.
				shown.Reset();
				showTick = Environment.TickCount;
				splashThread = new System.Threading.Thread(new System.Threading.ThreadStart(SplashThreadProc));
				splashThread.IsBackground = true;
				splashThread.Name = "Splash";
				// STA is required for a thread that hosts Windows Forms.
				splashThread.SetApartmentState(System.Threading.ApartmentState.STA);
				splashThread.Start();
				shown.WaitOne(MIN_VISIBLE_MS, false);   // spätestens 2 s auf Arbeitsthread warten
			}
			catch (Exception) { }
		}

		// Eigener Thread mit eigener Nachrichtenschleife
		private static void SplashThreadProc()
		{
			try
			{
				frm = new FrmSplashScreen();
				Application.Run(frm);   // kehrt erst mit Close() zurück
			}
			catch (Exception) { }
			finally
			{
				frm = null;
				// Also releases DialogShow when construction failed and OnShown never ran.
				shown.Set();   // für den Fall, dass Show() nie auslöste
			}
		}

		// Ausblenden anstoßen. Wartet zunächst die Mindestsicht von 2 s ab.
		public static void Abort()
		{
			try
			{
				// TickCount differences stay correct across wrap-around in int arithmetic.
				// Example: shown 500 ms ago gives a wait of 1500 ms.
				int wait = MIN_VISIBLE_MS - (Environment.TickCount - showTick);
				if (wait > 0)
				{
					// Blocks the calling thread, usually the main UI thread, for the remaining
					// minimum display time.
					System.Threading.Thread.Sleep(wait);
				}
				if (frm == null) return;
				if (!waitingForMain)
				{
					waitingForMain = true;
					// Idle is raised on the thread that calls Abort, so the scan for the main
					// window runs there once its message loop is idle.
					System.Windows.Forms.Application.Idle += new EventHandler(MainThread_Idle);
				}
			}
			catch (Exception) { }
		}

		// Sobald ein Fenster außer dem Splash sichtbar ist, ausblenden
		private static void MainThread_Idle(object sender, EventArgs e)
		{
			System.Windows.Forms.Form main = null;
			try
			{
				foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
				{
					if (!(f is FrmSplashScreen) && f.Visible && f.IsHandleCreated)
					{
						main = f;
						break;
					}
				}
			}
			catch (Exception) { main = null; }

			if (main == null) return;

			// A new delegate to the same static method compares equal, so this removes the handler
			// that was added.
			System.Windows.Forms.Application.Idle -= new EventHandler(MainThread_Idle);
			waitingForMain = false;
			try
			{
				main.Activate();
				// Read once into a local because the splash thread sets frm to null when it ends.
				FrmSplashScreen sp = frm;   // Race: Splash kann schon geschlossen sein
				if (sp != null && sp.IsHandleCreated && !sp.IsDisposed)
				{
					// The splash form belongs to the splash thread, so its fade-out is started
					// through that thread's message loop.
					sp.BeginInvoke(new System.Windows.Forms.MethodInvoker(sp.BeginFadeOut));
				}
			}
			catch (Exception) { }
		}

		private static bool waitingForMain = false;

		// Spätestens nach 15 s ausblenden
		private const int MAX_VISIBLE_MS = 15000;
	}
}
