/*
 * Runs the program's device menus and forms against a device process reached over a serial pty,
 * using the window shared through AppFixture. Each test object starts from a new dataset with
 * LevelReached at 0, and most tests start a StandIn through StartDevice; Dispose stops it and
 * restores the old port. Handlers are invoked by reflection on the UI thread through UiAnswering,
 * which answers each modal dialog in the order it opens. The tests then assert on CData values,
 * parameter list rows or dialog fields. Since every test shares one window and one CData, flags a
 * test changes (Simulate, production mode, defaultFile, tracer) are reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Data;
using DormeVex.Forms;
using Xunit;
using static DormeVex.Tests.AppFixture;

namespace DormeVex.Tests
{
    // The device jobs against the device stand-in (stubs/device.py), which each test starts on a socat
    // pty pair. The test run must have stubs/ptyline.so in LD_PRELOAD (run-tests.sh sets it), so that
    // SerialPort opens the pty.
    [Collection("App")]
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// The process id in the link name keeps concurrent test runs on one machine on distinct
        /// pty paths; StandIn makes the path as a socat link and deletes it on Dispose.
        /// </summary>
        private static readonly string Tty = "/dev/ttyUSB3" + Process.GetCurrentProcess().Id;
        private readonly AppFixture app;
        private StandIn standIn;

        public DeviceTests(AppFixture app)
        {
            this.app = app;
            // a new dataset of the first shipped version, the one the stand-in presents
            app.NewDataset();
            // The password tests expect level 0 at the start; a level raised by an earlier test
            // would already show level-bound rows such as R1.05.
            app.Ui(() => app.Data.LevelReached = 0);
        }

        private ZENMEZOAppl Form { get { return app.Form; } }
        private CData Data { get { return app.Data; } }

        /// <summary>
        /// The options go to the device script as they stand; other tests add a version or serial
        /// to the default.
        /// </summary>
        private void StartDevice(string options = "--app 0") { standIn = new StandIn(app, Tty, options); }

        public void Dispose()
        {
            // standIn stays null in tests that never call StartDevice, such as the simulated one.
            if (standIn != null) standIn.Dispose();
        }

        /// <summary>
        /// Takes the first visible item of that name, so a hidden item with the same name is passed
        /// over; First throws when none matches. Value does not switch threads, so callers wrap it
        /// in app.Ui, while SetValue invokes on its own.
        /// </summary>
        private string Value(string name) { return Data.AktPrjItems.First(p => p.Name == name && p.IsVisible()).Value; }
        private void SetValue(string name, string value) { app.Ui(() => Data.AktPrjItems.First(p => p.Name == name && p.IsVisible()).Value = value); }
        /// <summary>
        /// Column 1 of the parameter list holds the name; a row is listed only when the current
        /// level shows it.
        /// </summary>
        private bool Listed(string name) { return Form.LVParameter.Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == name); }

        /// <summary>
        /// Passes a null sender and EventArgs.Empty, as a menu click would; it runs on the calling
        /// thread, so tests wrap it in UiAnswering or Ui.
        /// </summary>
        private void Call(string handler) { AppFixture.Call(Form, handler, null, EventArgs.Empty); }

        // the open modal dialog (a message box) is answered
        private void Answer(DialogResult result)
        {
            // Used outside UiAnswering, where no timer answers; every visible modal form gets the
            // same result.
            app.Ui(() => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList()) f.DialogResult = result; });
        }

        // the text of a message box (a field of Mono's message box form)
        private static string MessageText(Form box)
        {
            // Collects every private string field of the box's form class, one of which is the
            // message; the field order is not fixed, so tests only check with Contains.
            return string.Join(" ", box.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(box) as string));
        }

        [Fact]
        public void UploadShowsTheDeviceValuesAndDownloadsComeBack()
        {
            StartDevice();
            // 777 is set locally so that the upload visibly replaces it with the device's value
            // 100.
            SetValue("C1.02", "777");
            app.UiAnswering(() => Call("MI_Upload_Click"));
            app.Ui(() => Assert.Equal("100", Value("C1.02")));
            // one value edited and downloaded in the parameter editor, as the user does, while a request
            // that ended in an exception has left the online flag set: the download waits 5 s, not for ever
            app.Ui(() => Data.OnlineRequest = true);
            // EditRow blocks on Form.Invoke, so it runs on a pool thread; if the editor's download
            // waited on the flag for ever, the 30 s Wait fails instead of hanging the test.
            var edit = System.Threading.Tasks.Task.Run(() =>
                app.EditRow("C1.02", f => { Field<TextBox>(f, "tBValue").Text = "321"; Field<Button>(f, "btnDownload").PerformClick(); Field<Button>(f, "btnOk").PerformClick(); }));
            Assert.True(edit.Wait(30000), "the editor's download hangs on the online flag");
            // The editor's download clears the flag that was set by hand before it.
            app.Ui(() => Assert.False(Data.OnlineRequest));
            SetValue("C1.02", "999");
            SetValue("C1.03", "12.5");
            // Download all asks one Yes/No question before sending.
            app.UiAnswering(() => Call("MI_Download_Click"), Press(DialogResult.Yes));
            // 1.0 is set locally so that only a value stored on the device can bring back 12.5 on
            // the next upload; likewise 999 rather than the editor's 321 shows C1.02 came from
            // Download all.
            SetValue("C1.03", "1.0");
            app.UiAnswering(() => Call("MI_Upload_Click"));
            // Download all sent the edited C1.02 as well
            app.Ui(() => { Assert.Equal("999", Value("C1.02")); Assert.Equal("12.5", Value("C1.03")); });
        }

        [Fact]
        public void MirrorDownloadAsksThePasswordOnceAndUsesTheMirrorValues()
        {
            StartDevice();
            app.UiAnswering(() => Call("MI_Upload_Click"));
            SetValue("C1.02", "444");
            // The first mirror download is answered with the password form and then the
            // confirmation; the second gets only the confirmation, which fails if the password is
            // asked again.
            Action<Form> password = f => { Field<TextBox>(f, "tBPassword").Text = "mirror"; Field<Button>(f, "btnOk").PerformClick(); };
            app.UiAnswering(() => Call("MI_DownloadMirror_Click"), password, Press(DialogResult.Yes));
            app.UiAnswering(() => Call("MI_DownloadMirror_Click"), Press(DialogResult.Yes));
            app.UiAnswering(() => Call("MI_Upload_Click"));
            // The normal parameters keep 100 while the mirror upload returns 444, so the mirror
            // download wrote the mirror set only.
            app.Ui(() => Assert.Equal("100", Value("C1.02")));
            app.UiAnswering(() => Call("MI_UploadMirror_Click"));
            app.Ui(() => Assert.Equal("444", Value("C1.02")));
        }

        [Fact]
        public void ProductionDownloadSendsTheParametersOfTheOpenedFile()
        {
            StartDevice();
            // A unique temp name keeps parallel runs from sharing the file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
            SetValue("C1.02", "555");
            // The file holds C1.02 at 555; NewDataset then resets the dataset, so 555 can only
            // come back from the device.
            app.Ui(() => Data.m_Param.WriteData(file, Data.AktKonfig.selectedKonfig, Data.AktKonfig.selectedKonfig));
            app.NewDataset();
            // productionMode is private in ApplConfig and is set by reflection.
            Action<bool> production = on => typeof(ApplConfig).GetField("productionMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Data.applConfig, on);
            app.Ui(() => { Form.OpenFile(file); production(true); });
            var status = new List<string>();
            try
            {
                // the toolbar's Download opens the production form in production mode; parameters, then the mirror alone
                foreach (bool parameter in new[] { true, false })
                    app.UiAnswering(() => AppFixture.Call(Form, "toolBar_ButtonClick", null, new ToolStripItemClickedEventArgs(Form.TB_DOWNLOAD)),
                        f => f.BeginInvoke((Action)(() =>
                        {
                            // The clicks are queued with BeginInvoke, so the answer returns to the
                            // timer tick at once; while btnDownload runs, the tick can still
                            // answer its confirmation with the Yes that follows.
                            Field<CheckBox>(f, "cBParameter").Checked = parameter;
                            Field<CheckBox>(f, "cBMirror").Checked = !parameter;
                            Field<Button>(f, "btnDownload").PerformClick();
                            // The status label is read before Cancel closes the form.
                            status.Add(Field<Label>(f, "lBStatus").Text);
                            Field<Button>(f, "btnCancel").PerformClick();
                        })), Press(DialogResult.Yes));
            }
            finally
            {
                // an opened file ends the offer of new devices (defaultFile) until the next start
                app.Ui(() => { production(false); Data.defaultFile = true; });
                File.Delete(file);
            }
            Assert.All(status, s => Assert.StartsWith("Laden erfolgreich", s));
            // Exactly two statuses prove that both passes, parameters and then mirror, reached the
            // download.
            Assert.Equal(2, status.Count);
            SetValue("C1.02", "1");
            app.UiAnswering(() => Call("MI_Upload_Click"));
            // Setting 1 and uploading yields 555 only if the production download sent the file's
            // value.
            app.Ui(() => Assert.Equal("555", Value("C1.02")));
        }

        [Fact]
        public void PasswordRaisesTheLevelOnlyWhenItMatchesTheDevice()
        {
            StartDevice();
            app.UiAnswering(() => Call("MI_Upload_Click"));
            Action<string> enter = pw => app.UiAnswering(() => Call("MI_PASSWORD_Click"),
                f => { Field<TextBox>(f, "tBPassword").Text = pw; Field<Button>(f, "btnSend").PerformClick(); });
            // 4711 does not match the device, so the level stays 0 and R1.05 stays hidden; 1111
            // raises it to 1 and lists R1.05.
            enter("4711");
            app.Ui(() => { Assert.Equal(0, Data.LevelReached); Assert.False(Listed("R1.05")); });
            enter("1111");
            app.Ui(() => { Assert.Equal(1, Data.LevelReached); Assert.True(Listed("R1.05")); });
        }

        [Fact]
        public void UnknownDeviceIsOfferedAsNewAndLoadsItsListThenNewGoesBack()
        {
            // The device reports version 12,34a; the registered type name ends in -1234a, so the
            // comma is not part of it.
            StartDevice("--app 0 --version 12,34a");
            string type = null;
            try
            {
                // Yes accepts the offer to register the unknown device as a new type.
                app.UiAnswering(() => Call("MI_Upload_Click"), Press(DialogResult.Yes));
                app.Ui(() =>
                {
                    type = Form.cBFilter.Text;
                    Assert.EndsWith("-1234a", type);
                    // the device's raw values, formatted once
                    Assert.Equal("5.000", Value("C1.01"));
                    Assert.Equal("10.0", Value("C1.03"));
                    Assert.Equal("0.0100", Value("C1.05"));
                    // its display values D1.01..D1.05, which the monitor shows
                    Assert.Equal(5, Data.MonitorItems().Length);
                });
                // Registering writes a .DET file for the type into the program folder;
                // RemoveRegistered deletes it and the matching data file.
                Assert.True(File.Exists(Path.Combine(app.ExeDir, type + ".DET")));
                app.UiAnswering(() => Form.MI_New_Click(null, null), Press(DialogResult.Yes));
                // New returns to the shipped type and version.
                app.Ui(() => { Assert.Equal("DMA-3", Form.cBFilter.Text); Assert.Equal("10,00a", Form.cBVersion.Text); });
            }
            finally { RemoveRegistered(type); }
        }

        // the files that registering a new device writes (its type without '*')
        private void RemoveRegistered(string type)
        {
            // Types may carry '*', which the file names leave out.
            File.Delete(Path.Combine(app.ExeDir, type.Replace("*", "") + ".DET"));
            File.Delete(Path.Combine(app.ExeDir, "Data", type.Replace("*", "") + ".dat"));
        }

        [Fact]
        public void SimulatedDeviceIsRegisteredFromItsParameterStream()
        {
            string type = null;
            try
            {
                // With Simulate on, the upload needs no StartDevice; the registered type starts
                // with DLVDT- and has two monitor items.
                app.Ui(() => Data.Simulate = true);
                app.UiAnswering(() => Call("MI_Upload_Click"), Press(DialogResult.Yes));
                app.Ui(() =>
                {
                    type = Form.cBFilter.Text;
                    Assert.StartsWith("DLVDT-", type);
                    Assert.Equal("5.000", Value("C1.01"));
                    Assert.Equal("10.0", Value("C1.03"));
                    Assert.Equal(2, Data.MonitorItems().Length);
                });
            }
            finally
            {
                app.Ui(() => Data.Simulate = false);
                RemoveRegistered(type);
            }
        }

        [Fact]
        public void InterfaceSearchFindsTheDevice()
        {
            StartDevice();
            string found = null;
            app.UiAnswering(() => Call("MI_Interface_Click"), f =>
            {
                // Both rounds share one 20 s deadline. Round 0 waits until btnSearchAll is enabled
                // again, meaning the search started on opening has ended, and then clicks it.
                // Round 1 waits until the button is enabled and the status contains found.
                Button all = Field<Button>(f, "btnSearchAll");
                DateTime end = DateTime.Now.AddSeconds(20);
                for (int round = 0; round < 2; round++)
                {
                    // the search that opening starts ends first, then "Search all ports"
                    while ((!all.Enabled || round == 1 && Field<Label>(f, "lbStatus").Text.IndexOf("found") < 0) && DateTime.Now < end)
                    {
                        // The answer runs inside a timer tick on the UI thread, so DoEvents keeps
                        // the form's search running while it waits.
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                    if (round == 0) all.PerformClick();
                }
                found = string.Join("|", Field<ComboBox>(f, "cbPort").Items.Cast<object>().Select(o => o.ToString()));
                f.DialogResult = DialogResult.Cancel;
            });
            // An entry is the port name, a dash and the device text, ending in the reported
            // version.
            Assert.True(found.Split('|').Any(e => e.StartsWith(Tty + " – ") && e.EndsWith("V10.00a")), found);
        }

        [Fact]
        public void TracerWritesTheTrafficWithTimeStamps()
        {
            StartDevice();
            TextWriter old = Console.Out;
            StringWriter trace = new StringWriter();
            try
            {
                // The tracer writes to the console, so Console.Out is captured for the time
                // InitComm and ExitComm run.
                Console.SetOut(trace);
                app.Ui(() => { Data.showTracer = true; Assert.True(Data.Comm.InitComm()); Data.Comm.ExitComm(); });
            }
            finally { app.Ui(() => Data.showTracer = false); Console.SetOut(old); }
            // Each line must begin with a time stamp of hours, minutes, seconds and milliseconds;
            // \\r in the pattern matches a literal backslash followed by r.
            Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3} RS232 tx @pcon\\r", trace.ToString());
            Assert.Matches(@"RS232 rx @id>DMA-3>", trace.ToString());
        }

        [Fact]
        public void EpcErrorListShowsTheDeviceLogAndDeleteEmptiesIt()
        {
            StartDevice();
            app.UiAnswering(() => Call("MI_Upload_Click"));
            // The error list is opened only after the password 2222 has been accepted.
            app.UiAnswering(() => Call("MI_PASSWORD_Click"),
                f => { Field<TextBox>(f, "tBPassword").Text = "2222"; Field<Button>(f, "btnSend").PerformClick(); });
            int before = -1, after = -1;
            string version = null;
            app.UiAnswering(() => AppFixture.Call(Form, "StartEpcErrorDlg"), f =>
            {
                ListView list = Field<ListView>(f, "lVEpcError");
                before = list.Items.Count;
                version = string.Join("|", list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
                Field<Button>(f, "btnDelete").PerformClick();
                after = list.Items.Count;
                f.DialogResult = DialogResult.Cancel;
            });
            // At least two log entries, with the version in column 2, must be listed before
            // Delete, and none after it.
            Assert.True(before >= 2);
            Assert.Contains("V10.00", version);
            Assert.Equal(0, after);
        }

        [Fact]
        public void CalibrationRunsItsStepsAndTheValuesReadBack()
        {
            StartDevice();
            app.UiAnswering(() => Call("MI_Upload_Click"));
            CalibrateForm form = null;
            app.Ui(() =>
            {
                Form.LVParameter.SelectedItems.Clear();
                Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == "C1.11").Selected = true;
                // The calibration form is built directly for the selected row C1.11; CheckRules
                // must pass after GetRules before it is shown modeless.
                form = new CalibrateForm(Data, Data.GetActiveRow());
                form.GetRules();
                Assert.True(form.CheckRules());
                form.Show();
            });
            try
            {
                // swivel to the zero position (safety question), then the four steps
                app.UiAnswering(() => AppFixture.Call(form, "SwStart", 2), Press(DialogResult.Yes));
                for (int step = 1; step <= 4; step++)
                {
                    // The loop variable is copied so that each lambda keeps its own step number.
                    int s = step;
                    app.UiAnswering(() => Field<Button>(form, "btnStep" + s).PerformClick(), Press(DialogResult.OK));
                    // After steps 1 to 3 the calibrated label shows, and label lb{step}_4 reads
                    // 5.000; step 4 checks C1.12 instead.
                    if (s < 4) app.Ui(() => { Assert.True(Field<Label>(form, "lbCalibrated" + s).Visible); Assert.Equal("5.000", Field<Label>(form, "lb" + s + "_4").Text.Trim()); });
                }
                app.Ui(() => Assert.Equal("5000", Value("C1.12")));
            }
            finally { app.UiAnswering(() => form.Close()); }
        }

        [Fact]
        public void CalibrationCopyWritesTheSetAndTheCompareShowsCardAgainstFile()
        {
            StartDevice();
            app.UiAnswering(() => Call("MI_Upload_Click"));
            // The three values are set locally so that the compare can tell card from file.
            SetValue("C1.13", "3");          // both calibration sets are valid
            SetValue("C1.12", "4321");
            SetValue("C1.14", "1234");
            string[] rows = null;
            app.EditRow("C1.11",
                copy => copy.BeginInvoke((Action)(() =>
                {
                    // The copy form's first copy button is clicked, then the one button in gBCopy
                    // that is none of these three, then End.
                    Button[] buttons = { Field<Button>(copy, "btnCopy1"), Field<Button>(copy, "btnCopy2"), Field<Button>(copy, "btnEnd") };
                    buttons[0].PerformClick();
                    Field<GroupBox>(copy, "gBCopy").Controls.OfType<Button>().Single(b => !buttons.Contains(b)).PerformClick();
                    buttons[2].PerformClick();
                })),
                Press(DialogResult.Yes),
                compare =>
                {
                    // The compare form fills its list in the background; lbInfo turning non-empty
                    // marks the end, and the wait is at most 5 s.
                    app.Until(() => Field<Label>(compare, "lbInfo").Text != "", 5000);
                    // Subitem 1 is dropped, so a row reads as name, then the values of columns 2
                    // and 3, and so on.
                    rows = Field<ListView>(compare, "lv").Items.Cast<ListViewItem>()
                        .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(x => x.Text).Where((x, k) => k != 1))).ToArray();
                    compare.DialogResult = DialogResult.Cancel;
                },
                calibrate => calibrate.DialogResult = DialogResult.Cancel);
            // set 1 (C1.12) went to the card, set 2 (C1.14) not
            Assert.Contains(rows, r => r.StartsWith("C1.12|4321|4321|"));
            Assert.Contains(rows, r => r.StartsWith("C1.14|0|1234|"));
        }

        [Fact]
        public void FirmwareUpdateSendsTheFileAndTheDeviceReportsIt()
        {
            StartDevice();
            // One valid file and one whose checksums no longer fit.
            string good = WriteFirmware(false), bad = WriteFirmware(true);
            FrmFirmwareUpdate form = null;
            try
            {
                app.Ui(() => { form = new FrmFirmwareUpdate(Data); form.Show(); });
                // From the test thread Until only sleeps, and each check invokes on the UI thread;
                // deviceKnown turns true once the form has queried the device.
                Assert.True(app.Until(() => app.Ui(() => Field<bool>(form, "deviceKnown")), 15000));
                app.Ui(() =>
                {
                    form.LoadFile(bad);
                    // A file with a wrong checksum keeps Start disabled.
                    Assert.False(Field<Button>(form, "btnStart").Enabled);
                    form.LoadFile(good);
                    Assert.True(Field<Button>(form, "btnStart").Enabled);
                });
                app.UiAnswering(() => Field<Button>(form, "btnStart").PerformClick(), Press(DialogResult.Yes));
                Assert.True(app.Until(() => form.UpdateSucceeded, 60000));
                Thread.Sleep(1000);
                // After the update a message box is left open; it is answered here because no
                // UiAnswering timer is running.
                Answer(DialogResult.OK);
                Thread.Sleep(2000);
                // A new query must show the updated version 10.01 in the device label.
                app.Ui(() => AppFixture.Call(form, "StartQuery"));
                Assert.True(app.Until(() => app.Ui(() => Field<Label>(form, "lbDevice").Text.Contains("10.01")), 15000));
                // Every non-empty line of the file is one record, and the log must report that
                // count.
                int records = File.ReadAllLines(good).Count(l => l != "");
                app.Ui(() => Assert.Contains("Update: " + records + " records received", Field<TextBox>(form, "tbLog").Text));
            }
            finally
            {
                app.Ui(() => form.Close());
                File.Delete(good);
                File.Delete(bad);
            }
        }

        // an S-record file for the DMA-2(A) firmware of the device, version 10.01, for USB
        private static string WriteFirmware(bool wrongChecksum)
        {
            // rec builds one record line. On a little-endian machine, BitConverter puts the
            // address low byte first, so Take(alen).Reverse() yields its alen low bytes
            // big-endian, followed by the data. The count is body plus one checksum byte, and the
            // checksum is the low byte of the complemented sum of count and body. For example, the
            // S0 header has a 2-byte address of 0 and 13 text bytes, so body is 15 bytes and count
            // is 0x10.
            Func<int, uint, byte[], int, string> rec = (type, adr, data, alen) =>
            {
                byte[] body = BitConverter.GetBytes(adr).Take(alen).Reverse().Concat(data).ToArray();
                int sum = body.Length + 1 + body.Sum(b => b);
                return string.Format("S{0}{1:X2}{2}{3:X2}", type, body.Length + 1, BitConverter.ToString(body).Replace("-", ""), ~sum & 0xFF);
            };
            // The 0x400-byte band holds the type at 0 and the version at 0x100, plus one byte at
            // 0x10F; it is written at ADR_DEVSTRING as 32 records of 32 bytes.
            byte[] band = new byte[0x400];
            Encoding.ASCII.GetBytes("DMA-2(A)").CopyTo(band, 0);
            Encoding.ASCII.GetBytes("10.01").CopyTo(band, 0x100);
            band[0x10F] = 2;
            StringBuilder sb = new StringBuilder(rec(0, 0, Encoding.ASCII.GetBytes("DMA-2(A) test"), 2) + "\r\n");
            for (int a = 0; a < 0x400; a += 32) sb.Append(rec(3, SRecordFile.ADR_DEVSTRING + (uint)a, band.Skip(a).Take(32).ToArray(), 4) + "\r\n");
            // 0x600 bytes of counting data make 48 more records; with the header and the S7 end
            // record, the file has 82 lines.
            for (int a = 0; a < 0x600; a += 32) sb.Append(rec(3, 0x08000000u + (uint)a, Enumerable.Range(a, 32).Select(x => (byte)x).ToArray(), 4) + "\r\n");
            sb.Append(rec(7, 0x08000000u, new byte[0], 4) + "\r\n");
            string text = sb.ToString();
            // Changes the text of the records beginning with this prefix but not their checksum
            // byte, which then no longer matches.
            if (wrongChecksum) text = text.Replace("S3250802010", "S3250802011");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void AppActivationIsOfferedAndEveryCodeIsRefused()
        {
            // another unit (serial), whose inactive app the upload finds and offers to activate at once
            StartDevice("--app 3 --serial 4711");
            // DoEvents lets the activation offer that the upload posts open while the timer still
            // answers; Cancel declines activating now.
            app.UiAnswering(() => { Call("MI_Upload_Click"); Application.DoEvents(); }, Press(DialogResult.Cancel));
            app.Ui(() => Assert.True(Form.MI_AppActivate.Available));
            string message = null;
            // The first dialog gets the code in its first TextBox and is accepted; the second, a
            // message box, is read and closed.
            app.UiAnswering(() => Call("MI_AppActivate_Click"),
                f => { f.Controls.OfType<TextBox>().First().Text = "1822"; f.AcceptButton.PerformClick(); },
                f => { message = MessageText(f); f.DialogResult = DialogResult.OK; });
            Assert.Contains("did not confirm", message);
            // The refused code leaves the activation menu offered and AppActive at 0.
            app.Ui(() => { Assert.True(Form.MI_AppActivate.Available); Assert.Equal("0", Data.AppActive); });
        }
    }
}
