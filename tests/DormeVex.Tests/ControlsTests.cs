/*
 * Tests the small controls and forms of the running main window in the shared "App" fixture. Tests
 * that need a device create a StandIn on a per-process pseudo-terminal, which Dispose removes
 * after the test. Each test drives the real handlers through Call or the UI thread, as a click or
 * keystroke would. Any test that changes shared state, such as the zoom, window bounds or
 * language, restores it in a finally block.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Controls;
using DormeVex.Data;
using DormeVex.Forms;
using Xunit;
using static DormeVex.Tests.AppFixture;

namespace DormeVex.Tests
{
    // The small controls and forms: zoom slider, window state, monitor lamps, terminal, version list,
    // About box and quick guide, each as the program uses it.
    [Collection("App")]
    public class ControlsTests : IDisposable
    {
        /// <summary>
        /// The last digit is the process id modulo 10, e.g. id 1237 gives /dev/ttyUSB47, so
        /// processes whose ids end in different digits use different links.
        /// </summary>
        private static readonly string Tty = "/dev/ttyUSB4" + (Process.GetCurrentProcess().Id % 10);
        private readonly AppFixture app;
        private StandIn standIn;
        public ControlsTests(AppFixture fixture) { app = fixture; }

        /// <summary>
        /// xUnit disposes the test class after each test, so a StandIn made by a test puts the old
        /// port back and ends its processes before the next test runs.
        /// </summary>
        public void Dispose()
        {
            if (standIn != null) standIn.Dispose();
        }

        [Fact]
        public void ZoomSliderStartsAt100AndScalesTheListFont()
        {
            app.Ui(() =>
            {
                TrackBar bar = app.Form.excelTrackBarSizeControl.ExcelTrackBar;
                // The window is shared by every test in the collection, so the slider goes back to
                // 100 whatever the asserts do.
                try
                {
                    bar.Value = 150;
                    Assert.Equal("150 %", app.Form.excelTrackBarSizeControl.LabelPercent.Text);
                    // 8.25 × 1.5 = 12.375 points, compared to two decimal places.
                    Assert.Equal(8.25 * 1.5, Field<ListView>(app.Form, "lVParameter").Font.Size, 2);
                }
                finally { bar.Value = 100; }
            });
        }

        [Fact]
        public void MainWindowBoundsAreSavedOnCloseAndRestoredOnScreen()
        {
            app.Ui(() =>
            {
                FormStateSaver saver = Field<FormStateSaver>(app.Form, "formStateSaver");
                Rectangle old = app.Form.Bounds;
                try
                {
                    app.Form.Bounds = new Rectangle(30, 40, 850, 620);
                    // The closing handler is called directly, so the window stays open;
                    // Cancel=false makes it write the bounds to the settings file.
                    Call(saver, "FormToSave_FormClosing", app.Form, new FormClosingEventArgs(CloseReason.UserClosing, false));
                    Assert.Contains("ZENMEZOAppl.Bounds=30,40,850,620", File.ReadAllText(UserSettings.FileName));
                    // A close cancelled by the quit question saves nothing.
                    app.Form.Bounds = new Rectangle(0, 0, 700, 500);
                    Call(saver, "FormToSave_FormClosing", app.Form, new FormClosingEventArgs(CloseReason.UserClosing, true));
                    // Loading again must restore 30,40,850,620, which shows that the cancelled
                    // close did not write 0,0,700,500.
                    Call(saver, "FormToSave_Load", app.Form, EventArgs.Empty);
                    Assert.Equal(new Rectangle(30, 40, 850, 620), app.Form.Bounds);

                    // Bounds off every screen are pulled back into the working area.
                    UserSettings.Set("ZENMEZOAppl.Bounds", "9000,9000,850,620");
                    Call(saver, "FormToSave_Load", app.Form, EventArgs.Empty);
                    // The check fails unless the whole rectangle lies inside the working area of
                    // the screen nearest to it.
                    Assert.True(Screen.GetWorkingArea(app.Form.Bounds).Contains(app.Form.Bounds));
                }
                finally { app.Form.Bounds = old; }
            });
        }

        [Fact]
        public void MonitorLampsAndValuesFollowTheDeviceAsTheListShowsThem()
        {
            standIn = new StandIn(app, Tty, "");
            FrmMonitor monitor = app.Data.dlgFrmMonitor;
            // Private field names of the nine lamp controls on the monitor form.
            string[] lamps = { "ucledSP1", "ucledSP2", "ucledSP3", "ucledSP4", "ucledPLUS", "ucledMINUS", "ucledIO1", "ucledIO2", "ucledIO3" };
            // The state is a snapshot such as "020000200|12.5": each lamp's SetImage value in lamp
            // order, then "|" and the value label's text.
            Func<string> state = () => app.Ui(() => string.Join("", lamps.Select(l => Field<UCLEDBottom>(monitor, l).SetImage)) + "|" + Field<Label>(monitor, "lbValue").Text);
            // This handler opens the monitor; the finally block calls it a second time, as a
            // second menu click would.
            app.Ui(() => Call(app.Form, "MI_Monitor_Click", null, EventArgs.Empty));
            try
            {
                // One 8 s deadline covers both waits below.
                DateTime end = DateTime.Now.AddSeconds(8);
                string first = null;
                // This polls every 300 ms until at least one lamp is not 0 and the value label is
                // not empty.
                while (DateTime.Now < end && (first == null || first.StartsWith("000000000") || first.EndsWith("|"))) { Thread.Sleep(300); first = state(); }
                Assert.Contains("2", first.Split('|')[0]);        // the stand-in always sets some inputs
                while (DateTime.Now < end && state().Split('|')[0] == first.Split('|')[0]) Thread.Sleep(300);
                string next = state();
                Assert.NotEqual(first.Split('|')[0], next.Split('|')[0]);
                // The value must also differ between the two snapshots.
                Assert.NotEqual(first.Split('|')[1], next.Split('|')[1]);

                // D1.03 and D1.05 show the device's answer as the parameter list formats it.
                ComboBox shownItem = Field<ComboBox>(monitor, "cBDisplayValue");
                foreach (string name in new[] { "D1.03", "D1.05" })
                {
                    // A single UI call selects the first monitor item whose name starts with the
                    // parameter name and reads the format at the same index.
                    string format = app.Ui(() => app.Data.monitorFormats[shownItem.SelectedIndex = Array.FindIndex(app.Data.MonitorItems(), i => i.StartsWith(name))]);
                    string[] read = { "NC", null };     // "NC" while a read is under way
                    // the first reads may still be the previous item's answer, which this format may not take
                    Func<bool> agree = () => { try { return read[0] != "NC" && app.Data.FormatReceiveValueDAC_DMA(read[0], format) == read[1]; } catch (FormatException) { return false; } };
                    // This polls for up to 4 s, reading the raw answer and the label together so
                    // that they belong to the same update.
                    for (end = DateTime.Now.AddSeconds(4); DateTime.Now < end && !agree(); Thread.Sleep(300))
                        read = app.Ui(() => new[] { Field<string>(monitor, "DisplayValue"), Field<Label>(monitor, "lbValue").Text });
                    // After a timeout this repeats the comparison so that the failure shows both
                    // values.
                    Assert.Equal(app.Data.FormatReceiveValueDAC_DMA(read[0], format), read[1]);
                }
            }
            finally { app.Ui(() => Call(app.Form, "MI_Monitor_Click", null, EventArgs.Empty)); }
        }

        [Fact]
        public void TerminalShowsTheDeviceAnswersAndPausesAndClears()
        {
            standIn = new StandIn(app, Tty, "");
            string typed = null, command = null, paused = null, cleared = null;
            // The terminal opens as a modal dialog, so the steps run in the answer, on the UI
            // thread, while it is open.
            app.UiAnswering(() => Call(app.Form, "MI_Terminal_Click", null, EventArgs.Empty), f =>
            {
                UCTerminal term = Field<UCTerminal>(f, "ucTerminal");
                TextBox screen = (TextBox)term.Controls[0];
                // Each character goes through the KeyPress handler, as typing would.
                Action<string> type = text => { foreach (char c in text) Call(term, "tbScreen_KeyPress", screen, new KeyPressEventArgs(c)); };
                MenuItem[] menu = f.Menu.MenuItems.Cast<MenuItem>().ToArray();
                type("g9998\r");
                // Until pumps messages here, so the device's answer can arrive while this runs on
                // the UI thread.
                app.Until(() => screen.Text.Contains("g9998;a9998;"), 3000);
                typed = screen.Text;
                menu.First(m => m.Text == "@pcon").PerformClick();      // a command of the command menu
                app.Until(() => screen.Lines.Contains("@pcon"), 3000);
                // A condition that never holds just pumps the UI for 300 ms, so that anything
                // following the command's line arrives before the snapshot.
                app.Until(() => false, 300);
                command = screen.Text;
                menu[1].PerformClick();                                  // pause
                type("g9998\r");
                // For 1 s while paused, neither the echo nor an answer may reach the screen; the
                // assert below compares the two texts.
                app.Until(() => false, 1000);
                paused = screen.Text;
                // The second click ends the pause before the clear.
                menu[1].PerformClick();
                menu[2].PerformClick();                                  // clear
                cleared = screen.Text;
                // Closing the dialog lets the menu handler return, so UiAnswering finishes.
                f.Close();
            });
            Assert.Contains("g9998\r\ng9998;a9998;", typed);            // the echo, then the answer
            // The command must stand as a whole line of the screen.
            Assert.Contains("@pcon", command.Split(new[] { "\r\n" }, StringSplitOptions.None));
            Assert.Equal(command, paused);
            Assert.Equal("", cleared);
        }

        [Fact]
        public void VersionInfoListsBuildAndDefinitionAndCopiesThem()
        {
            app.Ui(() =>
            {
                using (FrmVersionInfo f = new FrmVersionInfo(app.Data))
                {
                    // This handler copies the version table to the clipboard as tab-separated
                    // rows.
                    Call(f, "menuItem1_Click", null, EventArgs.Empty);
                    string[] rows = Clipboard.GetText().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    // The first row's text before its last tab must be exactly "Build", a tab and
                    // the program version.
                    Assert.Equal("Build\t" + Application.ProductVersion, rows[0].Substring(0, rows[0].LastIndexOf('\t')));
                    Assert.NotEqual("-", rows[0].Split('\t')[2]);       // the version of TransText.txt
                    // The first definition file in the program folder names the row looked for.
                    string def = Path.GetFileNameWithoutExtension(Directory.GetFiles(app.ExeDir, "*.DEF")[0]);
                    Assert.Contains(rows, r => r.StartsWith(def + "\t") && r.Split('\t').Length == 3 && r.Split('\t')[1] != "-");
                }
            });
        }

        [Fact]
        public void InfoBoxShowsTheTextsOfUserConfig()
        {
            app.Ui(() =>
            {
                using (FrmInfo f = new FrmInfo(app.Data))
                {
                    // Only the form's direct child controls are searched.
                    string[] texts = f.Controls.Cast<Control>().Select(c => c.Text).ToArray();
                    UserConfig uc = app.Data.userConfig;
                    Assert.Contains(uc.title, texts);
                    // The trailing newlines of the info text are not part of the label's text.
                    Assert.Contains(uc.info.TrimEnd('\n'), texts);
                    Assert.Contains(uc.version, texts);
                    Assert.Contains("Build  " + Application.ProductVersion, texts);
                }
            });
        }

        [Fact]
        public void QuickGuideOpensTheGuideOfTheLanguage()
        {
            app.Ui(() =>
            {
                int lang = app.Data.ProjectSettings.projectLanguage;
                app.Data.translationZENMEZO.SetLanguage(1);                  // German
                Call(app.Form, "MI_QuickGuide_Click", null, EventArgs.Empty);
                // The call returns with the guide open, so it is found among the open forms.
                Form guide = Application.OpenForms.Cast<Form>().First(f => f is FrmQuickGuide);
                try
                {
                    Assert.Equal("Kurzanleitung_D.html", Field<string>(guide, "resName"));
                    // The guide must show the file's content unchanged.
                    Assert.Equal(File.ReadAllText(Path.Combine(app.ExeDir, "Kurzanleitung_D.html")), Field<string>(guide, "html"));
                }
                finally { guide.Close(); app.Data.translationZENMEZO.SetLanguage(lang); }
            });
        }
    }
}
