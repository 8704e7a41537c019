using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DormeVex;
using DormeVex.Data;
using Xunit;

namespace DormeVex.Tests
{
    // Starts the real main window once, as Main does, on its own UI thread in the program folder
    // (the test output folder, where the build copies the program files). Tests run their code on
    // that thread through Ui(...), as the program's own handlers run.
    public sealed class AppFixture : IDisposable
    {
        public ZENMEZOAppl Form;
        public CData Data;
        public readonly string ExeDir = Application.StartupPath;
        private readonly Thread uiThread;

        public AppFixture()
        {
            // The one-time "new version" warning is modal; a matching Version.tmp keeps it closed.
            File.WriteAllText(Path.Combine(ExeDir, "Version.tmp"), Application.ProductVersion);
            Exception error = null;
            var ready = new ManualResetEvent(false);
            uiThread = new Thread(() =>
            {
                try
                {
                    Form = new ZENMEZOAppl("");
                    Data = Field<CData>(Form, "cData");
                    Form.Shown += (s, e) => ready.Set();
                    // A dialog that no test answers would hang the run: after 20 s it is closed.
                    var since = new Dictionary<Form, DateTime>();
                    var watchdog = new System.Windows.Forms.Timer { Interval = 1000 };
                    watchdog.Tick += (s, e) =>
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
                        {
                            if (!since.ContainsKey(f)) since[f] = DateTime.Now;
                            else if (DateTime.Now - since[f] > TimeSpan.FromSeconds(20))
                            {
                                Console.WriteLine("Unanswered dialog closed: " + f.Text + " " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                                since.Remove(f);
                                f.DialogResult = DialogResult.Cancel;
                            }
                        }
                        foreach (Form f in since.Keys.Where(f => !f.Visible).ToList()) since.Remove(f);
                    };
                    watchdog.Start();
                    Application.Run(Form);
                }
                catch (Exception ex) { error = ex; ready.Set(); }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.IsBackground = true;
            uiThread.Start();
            if (!ready.WaitOne(TimeSpan.FromMinutes(2)) || error != null)
                throw new InvalidOperationException("The main window did not start", error);
        }

        public T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }
        public void Ui(Action a) { Form.Invoke(a); }

        // Runs a call on the UI thread and answers each modal dialog it opens, in order, with the next
        // answer (each gets the dialog's form), as a user would.
        public void UiAnswering(Action action, params Action<Form>[] answers)
        {
            Ui(() =>
            {
                int next = 0;
                var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>().Where(f => f.Visible));
                var timer = new System.Windows.Forms.Timer { Interval = 150 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.Visible && f.Modal && seen.Add(f) && next < answers.Length) answers[next++](f);
                };
                timer.Start();
                try { action(); } finally { timer.Dispose(); }
            });
        }

        // Double-clicks a row of the parameter list, as the user does, and answers what it opens.
        public void EditRow(string name, params Action<Form>[] answers)
        {
            UiAnswering(() =>
            {
                Form.LVParameter.SelectedItems.Clear();
                Form.LVParameter.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == name).Selected = true;
                Call(Form, "lVParameter_DoubleClick", Form.LVParameter, EventArgs.Empty);
            }, answers);
        }

        // A new dataset of the first shipped version, without the question for unsaved changes.
        public void NewDataset()
        {
            UiAnswering(() => { Data.storeNecessary = false; Form.MI_New_Click(null, null); });
        }

        // Waits until done() or the time is up; on the UI thread the UI runs meanwhile.
        public bool Until(Func<bool> done, int ms)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done() && DateTime.Now < end; Thread.Sleep(20))
                if (!Form.InvokeRequired) Application.DoEvents();
            return done();
        }

        public static Action<Form> Press(DialogResult result) { return f => f.DialogResult = result; }

        public static T Field<T>(object target, string name)
        {
            Type t = target.GetType();
            while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) == null) t = t.BaseType;
            return (T)t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        // Invokes a private member of an object of the program (a handler as its control calls it).
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(target, args);
        }

        public void Dispose()
        {
            try { Ui(() => { Form.Dispose(); }); } catch (Exception) { }
        }
    }

    // The device stand-in (stubs/device.py) on a socat pty pair whose program end is tty, which is the
    // program's port until Dispose; the run needs stubs/ptyline.so in LD_PRELOAD so that SerialPort
    // opens the pty.
    public sealed class StandIn : IDisposable
    {
        private readonly AppFixture app;
        private readonly string tty, oldPort;
        private readonly Process link, device;

        public StandIn(AppFixture app, string tty, string options)
        {
            Assert.Contains("ptyline", Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "");
            this.app = app;
            this.tty = tty;
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "stubs", "device.py"))) stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            string end = tty.Replace("/dev/", Path.GetTempPath() + "device-");
            link = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + tty + " pty,raw,echo=0,link=" + end) { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(end) && File.Exists(tty)); i++) Thread.Sleep(100);
            device = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --def \"{2}\" {3}",
                Path.Combine(stubs, "stubs", "device.py"), end, Path.Combine(app.ExeDir, "DMA-3.DEF"), options)) { UseShellExecute = false });
            Thread.Sleep(700);
            oldPort = app.Ui(() => app.Data.ComPort);
            app.Ui(() => app.Data.ComPort = tty);
        }

        public void Dispose()
        {
            app.Ui(() => app.Data.ComPort = oldPort);
            foreach (Process p in new[] { device, link })
                if (p != null) { try { p.Kill(); p.WaitForExit(); } catch (Exception) { } }
            File.Delete(tty);   // socat, killed, leaves its link
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
