/*
 * Shows an HTML quick guide from the program folder in a single non-modal window that is reused
 * across calls. ShowGuide creates the window on first use or after it was closed. Otherwise it
 * reloads the requested file into the existing window and brings it forward. LoadGuide falls back
 * through two fixed guide files to an inline error page, and it keeps the loaded text and name for
 * printing and for OpenInBrowser.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DormeVex.Forms
{
    // Kurzanleitung als eigenständiges Fenster (nicht-modal): das Hauptprogramm bleibt
    // parallel bedienbar, die Anleitung steht als Merkblatt/Druckblatt daneben bereit.
    public class FrmQuickGuide : Form
    {
        /// <summary>
        /// The one open guide window; once the user closes it, it is disposed, and the next
        /// ShowGuide builds a new one.
        /// </summary>
        private static FrmQuickGuide instance = null;

        public static void ShowGuide(IWin32Window owner, Data.CData cData, string fileName)
        {
            if (instance == null || instance.IsDisposed)
            {
                instance = new FrmQuickGuide(cData);
                instance.LoadGuide(fileName);
                instance.Show(owner);
            }
            else
            {
                instance.LoadGuide(fileName);
                if (instance.WindowState == FormWindowState.Minimized) instance.WindowState = FormWindowState.Normal;
                instance.Activate();
            }
        }

        private readonly Data.CData cData;
        private readonly WebBrowser wb = new WebBrowser();
        private readonly ToolStrip ts = new ToolStrip();
        /// <summary>
        /// Text and file name currently shown; LoadGuide compares against them, and OpenInBrowser
        /// uses them to find or recreate the file.
        /// </summary>
        private string html = "";
        private string resName = "";

        private FrmQuickGuide(Data.CData _cData)
        {
            this.cData = _cData;
            Text = T("QuickGuide", "Quick guide", "Kurzanleitung", "Guide rapide");
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(960, 760);
            ShowInTaskbar = true;
            try
            {
                Icon = new Icon(cData.GetExecPath() + "App.ico");
            }
            catch (Exception) { }

            ts.GripStyle = ToolStripGripStyle.Hidden;
            ToolStripButton bn = new ToolStripButton(T("QuickGuidePrint", "Print ...", "Drucken ...", "Imprimer ..."));
            // Printing goes through the embedded browser's own print dialog for the loaded page.
            bn.Click += delegate { wb.ShowPrintDialog(); };
            ToolStripButton bb = new ToolStripButton(T("QuickGuideBrowser", "Open in browser", "Im Browser öffnen", "Ouvrir dans le navigateur"));
            bb.Click += delegate { OpenInBrowser(); };
            ts.Items.Add(bn);
            ts.Items.Add(new ToolStripSeparator());
            ts.Items.Add(bb);

            wb.Dock = DockStyle.Fill;
            wb.AllowWebBrowserDrop = false;
            wb.IsWebBrowserContextMenuEnabled = true;
            wb.ScriptErrorsSuppressed = true;
            Controls.Add(wb);
            Controls.Add(ts);
        }

        private string T(string key, string en, string de, string fr)
        {
            try { return cData.translationHCS.Text(key, en, de, fr); }
            catch (Exception) { return de; }
        }

        private static string GuidePath(string fileName)
        {
            return Path.Combine(Application.StartupPath, fileName);
        }

        private static string ReadResource(string fileName)
        {
            try
            {
                string p = GuidePath(fileName);
                // Returns null when the file is missing or cannot be read, which drives the
                // fallback chain in LoadGuide.
                if (File.Exists(p)) return File.ReadAllText(p, Encoding.UTF8);
            }
            catch (Exception) { }
            return null;
        }

        private void LoadGuide(string fileName)
        {
            string h = ReadResource(fileName);
            if (h == null)
            {
                // Fallback order is the requested file, then Kurzanleitung_GB.html, then
                // Kurzanleitung_D.html.
                fileName = "Kurzanleitung_GB.html";
                h = ReadResource(fileName);
            }
            if (h == null)
            {
                fileName = "Kurzanleitung_D.html";
                h = ReadResource(fileName);
            }
            // If no file is found, fileName stays at the last fallback, so the error page names
            // that path, HTML-escaped.
            if (h == null)
                h = "<html><body style=\"font-family:Segoe UI,Arial\">" +
                    "<p><b>Kurzanleitung nicht gefunden / Quick guide not found:</b></p>" +
                    "<p>" + GuidePath(fileName).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</p>" +
                    "<p>Bitte Programm neu installieren. / Please reinstall the program.</p></body></html>";
            // Skipping an identical load avoids reassigning DocumentText, which would reload the
            // page.
            if (h == html && resName == fileName) return;
            html = h;
            resName = fileName;
            wb.DocumentText = html;
        }

        private void OpenInBrowser()
        {
            try
            {
                string path = GuidePath(resName);
                // When no file exists at the guide path, as with the inline error page, the
                // current HTML is written to the temp folder under the executable's name, an
                // underscore and resName, with a UTF-8 byte order mark.
                if (!File.Exists(path))
                {
                    path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Application.ExecutablePath) + "_" + resName);
                    File.WriteAllText(path, html, new UTF8Encoding(true));
                }
                // Mono cannot shell-open a document; on Unix the desktop's opener does it.
                if (Environment.OSVersion.Platform == PlatformID.Unix) System.Diagnostics.Process.Start("xdg-open", "\"" + path + "\"");
                else System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                // Any failure to write the file or launch the viewer is shown as a message rather
                // than passed on.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
