using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Forms;
using Xunit;

namespace DormeVex.Tests
{
    // File -> Print (PrintSupport) and the oscilloscope's File -> Print to the CUPS PDF printer (scripts/printer.sh), read back with pdftotext.
    [Collection("App")]
    public class PrintTests
    {
        private readonly AppFixture app;
        public PrintTests(AppFixture app) { this.app = app; }

        private static string PdfDir()
        {
            string user = Environment.UserName;
            string line = File.ReadAllLines("/etc/passwd").First(l => l.StartsWith(user + ":"));
            return Path.Combine(line.Split(':')[5], "PDF");
        }

        private static string[] Pdfs()
        {
            return Directory.Exists(PdfDir()) ? Directory.GetFiles(PdfDir(), "*.pdf") : new string[0];
        }

        // Runs print and returns the text of the PDF that it writes.
        private static string Printed(Action print)
        {
            string[] before = Pdfs();
            print();
            string pdf = null;
            for (int i = 0; i < 60 && pdf == null; i++)
            {
                Thread.Sleep(500);
                pdf = Pdfs().Except(before).FirstOrDefault();
            }
            Assert.NotNull(pdf);
            Thread.Sleep(1000);
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        // The description holds a word longer than a printed line.
        [Fact]
        public void FilePrintWritesTheParameterListWithDescription()
        {
            string word = new string('x', 95);
            string description = null;
            app.Ui(() => { description = app.Form.tB_Description.Text; app.Form.tB_Description.Text = "Wiring: " + word; });
            try
            {
                string text = Printed(() => app.UiAnswering(() => AppFixture.Call(app.Form, "MI_Print_Click", null, EventArgs.Empty),
                    f => f.AcceptButton.PerformClick(), AppFixture.Press(DialogResult.Yes)));
                Assert.Contains("C1.01", text);
                Assert.Contains("5.000", text);
                Assert.Contains("Description", text);
                Assert.Contains("Wiring:", text);
                Assert.Contains(word.Substring(0, 60), text);
            }
            finally { app.Ui(() => app.Form.tB_Description.Text = description); }
        }

        // The oscilloscope's File -> Print copies its window from the screen; here the window reaches
        // past the screen's lower edge, as it does where the program puts it after a few dialogs.
        // Mono's print preview prints its pages when it is first painted: it is closed once they are printed.
        [Fact]
        public void OscilloscopePrintWritesTheDeviceLineWhenTheWindowReachesPastTheScreen()
        {
            PlotterForm pf = app.Data.dlgPlotterForm;
            app.Ui(() => { pf.Show(); pf.Location = new Point(154, Screen.FromControl(pf).Bounds.Bottom - pf.Height / 2); });
            int printed = Pdfs().Length;
            try
            {
                string text = Printed(() => app.UiAnswering(() => AppFixture.Call(pf, "MI_Print_Click", null, EventArgs.Empty),
                    f => f.AcceptButton.PerformClick(), f => { app.Until(() => Pdfs().Length > printed, 30000); f.DialogResult = DialogResult.Cancel; }));
                Assert.Contains(app.Data.Type + " V " + app.Data.Version, text);
            }
            finally { app.Ui(() => pf.Hide()); }
        }
    }
}
