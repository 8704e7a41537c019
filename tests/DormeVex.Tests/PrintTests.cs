using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DormeVex.Tests
{
    // File -> Print through PrintSupport to the CUPS PDF printer (scripts/printer.sh), read back with pdftotext.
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

        [Fact]
        public void FilePrintWritesTheParameterListWithDescription()
        {
            string dir = PdfDir();
            string[] before = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.pdf") : new string[0];
            app.UiAnswering(() => AppFixture.Call(app.Form, "MI_Print_Click", null, EventArgs.Empty),
                f => f.AcceptButton.PerformClick(), AppFixture.Press(DialogResult.Yes));
            string pdf = null;
            for (int i = 0; i < 60 && pdf == null; i++)
            {
                Thread.Sleep(500);
                if (Directory.Exists(dir)) pdf = Directory.GetFiles(dir, "*.pdf").Except(before).FirstOrDefault();
            }
            Assert.NotNull(pdf);
            Thread.Sleep(1000);
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("C1.01", text);
            Assert.Contains("5.000", text);
            Assert.Contains("Description", text);
        }
    }
}
