/*
 * Shows the parameter change history held in cData.History as a list and lets the user move the
 * dataset to any recorded state. Fill rebuilds the list from History.Steps and Position each time.
 * Row 0 stands for the initial state and row n for Steps[n-1], so a row index is also a jump
 * target. Jump, Undo and Redo all go through Do, which calls History.JumpTo and then refills the
 * list. CopyToDescription appends the applied changes to the main window's description text box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DormeVex.Forms
{
    public class FrmHistory : Form
    {
        /// <summary>
        /// Shared data object that supplies the history, the translations, the executable path and
        /// the main window's description box.
        /// </summary>
        private readonly Data.CData cData;
        private readonly ListView lv = new ListView();
        private readonly Button btnJump = new Button();
        private readonly Button btnUndo = new Button();
        private readonly Button btnRedo = new Button();
        private readonly Button btnClose = new Button();
        private readonly Button btnToDesc = new Button();
        private readonly Label lbInfo = new Label();
        /// <summary>
        /// Set by Do after any jump attempt, including one whose card write failed, so the opener
        /// can tell after closing whether the dataset may differ.
        /// </summary>
        public bool ValuesChanged = false;

        public FrmHistory(Data.CData _cData)
        {
            this.cData = _cData;
            Text = T("HistTitle", "Change history", "Änderungsverlauf", "Historique des modifications");
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(720, 420);
            MinimizeBox = false;
            ShowInTaskbar = false;
            try
            {
                Icon = new Icon(cData.GetExecPath() + "App.ico");
            }
            catch (Exception) { }

            lv.View = View.Details;
            lv.FullRowSelect = true;
            lv.HideSelection = false;
            lv.MultiSelect = false;
            lv.Location = new Point(8, 8);
            // The list leaves 80 pixels at the bottom, with the detail label 68 pixels up and the
            // button row 34 pixels up; the anchors keep this layout when the window is resized.
            lv.Size = new Size(ClientSize.Width - 16, ClientSize.Height - 80);
            lv.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lv.Columns.Add("#", 40);
            lv.Columns.Add(T("HistColTime", "Time", "Zeit", "Heure"), 70);
            lv.Columns.Add(T("HistColChange", "Change", "Änderung", "Modification"), 480);
            lv.Columns.Add(T("HistColCard", "Card", "Karte", "Carte"), 90);
            // Double-clicking a row jumps to it, while a plain selection change only updates the
            // detail label.
            lv.DoubleClick += delegate { Jump(); };
            lv.SelectedIndexChanged += delegate { ShowDetails(); };

            lbInfo.Location = new Point(8, ClientSize.Height - 68);
            lbInfo.Size = new Size(ClientSize.Width - 16, 30);
            lbInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            int by = ClientSize.Height - 34;
            SetupButton(btnJump, T("HistJump", "Go to this state", "Zu diesem Stand", "Aller à cet état"), 8, by, 150);
            SetupButton(btnUndo, T("HistUndo", "Undo", "Rückgängig", "Annuler"), 166, by, 120);
            SetupButton(btnRedo, T("HistRedo", "Redo", "Wiederholen", "Rétablir"), 294, by, 120);
            SetupButton(btnClose, T("HistClose", "Close", "Schließen", "Fermer"), ClientSize.Width - 128, by, 120);
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            SetupButton(btnToDesc, T("HistToDesc", "Copy to description", "In Beschreibung übernehmen", "Copier dans la description"), 422, by, 162);
            btnToDesc.Click += delegate { CopyToDescription(); };
            Controls.Add(btnToDesc);

            btnJump.Click += delegate { Jump(); };
            // Undo and Redo move one position; at either end the target falls outside
            // 0..Steps.Count and Do ignores it.
            btnUndo.Click += delegate { Do(cData.History.Position - 1); };
            btnRedo.Click += delegate { Do(cData.History.Position + 1); };
            btnClose.Click += delegate { Close(); };
            CancelButton = btnClose;

            Controls.Add(lv);
            Controls.Add(lbInfo);
            Controls.Add(btnJump);
            Controls.Add(btnUndo);
            Controls.Add(btnRedo);
            Controls.Add(btnClose);

            Fill();
        }

        /// <summary>
        /// Looks up a UI string by key with English, German and French defaults; if the lookup
        /// throws, the German text is used.
        /// </summary>
        private string T(string key, string en, string de, string fr)
        {
            try { return cData.translationHCS.Text(key, en, de, fr); }
            catch (Exception) { return de; }
        }

        private static void SetupButton(Button b, string text, int x, int y, int w)
        {
            b.Text = text;
            b.Location = new Point(x, y);
            b.Size = new Size(w, 26);
            b.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        }

        private void Fill()
        {
            Data.ParamHistory h = cData.History;
            lv.BeginUpdate();
            lv.Items.Clear();
            // Row 0 is a fixed entry for the state before any step, so row index i matches history
            // position i.
            ListViewItem start = new ListViewItem("0");
            start.SubItems.Add("");
            start.SubItems.Add(T("HistStart", "Initial state (before the first change)", "Ausgangszustand (vor der ersten Änderung)", "État initial (avant la première modification)"));
            start.SubItems.Add("");
            lv.Items.Add(start);
            for (int i = 0; i < h.Steps.Count; i++)
            {
                Data.ParamHistoryStep s = h.Steps[i];
                ListViewItem it = new ListViewItem((i + 1).ToString());
                it.SubItems.Add(s.Time.ToString("HH:mm:ss"));
                it.SubItems.Add(s.Summary);
                it.SubItems.Add(s.Online ? T("HistCardYes", "written", "geschrieben", "écrite") : T("HistCardNo", "offline", "offline", "hors ligne"));
                // Steps at or after Position are not currently applied and are greyed, e.g. with
                // Position 2, rows 1 and 2 stay black and rows 3 onward are grey.
                if (i >= h.Position) it.ForeColor = Color.Gray;
                lv.Items.Add(it);
            }
            int pos = h.Position;
            // The row at the current position is bolded, selected and scrolled into view; the
            // guard skips this when Position has no matching row.
            if (pos < lv.Items.Count)
            {
                lv.Items[pos].Font = new Font(lv.Font, FontStyle.Bold);
                lv.Items[pos].Selected = true;
                lv.Items[pos].EnsureVisible();
            }
            lv.EndUpdate();
            btnUndo.Enabled = h.CanUndo;
            btnRedo.Enabled = h.CanRedo;
            btnToDesc.Enabled = (h.Position > 0);
            ShowDetails();
        }

        private void CopyToDescription()
        {
            Data.ParamHistory h = cData.History;

            // The description box is reached through the main application object; if that access
            // throws, tb stays null and the user gets the nothing-to-copy message.
            TextBox tb = null;
            try { tb = cData.hcsAppl.tB_Description; }
            catch (Exception) { }
            if (tb == null || !tb.Enabled || h.Position == 0)
            {
                MessageBox.Show(this, T("HistToDescEmpty", "There are no changes to copy.", "Es gibt keine Änderungen zum Übernehmen.", "Aucune modification à copier."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Bestehendes Beschreibungs-Format: eine Änderung pro Zeile.
            // Bereits enthaltene Zeilen werden nicht doppelt eingetragen.
            System.Collections.Generic.Dictionary<string, bool> existing = new System.Collections.Generic.Dictionary<string, bool>();
            // Existing lines are keyed trimmed, so lines added by an earlier copy, which carry a
            // two-space indent, still match.
            foreach (string ln in tb.Lines) existing[ln.Trim()] = true;

            System.Text.StringBuilder added = new System.Text.StringBuilder();
            // The header is built first but reaches the text box only if at least one new line
            // follows it.
            added.Append(T("HistToDescHead", "Changes", "Änderungen", "Modifications") + " " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + ":");
            int cnt = 0;
            // Only steps before Position, the ones currently applied, are copied; undone steps are
            // left out.
            for (int i = 0; i < h.Position; i++)
            {
                Data.ParamHistoryStep s = h.Steps[i];
                for (int j = 0; j < s.Changes.Count; j++)
                {
                    Data.ParamHistoryChange c = s.Changes[j];
                    // Each change becomes one line with the step time, name, old value and new
                    // value; a step not written to the card gets the offline marker, so the same
                    // change online and offline gives two distinct lines.
                    string line = s.Time.ToString("dd.MM. HH:mm:ss") + "  " + c.Name + ": " + c.OldValue + " -> " + c.NewValue;
                    if (!s.Online) line += "  (" + T("HistCardNo", "offline", "offline", "hors ligne") + ")";
                    if (existing.ContainsKey(line.Trim())) continue;
                    // Adding the line to the set also drops repeats within this same copy run.
                    existing[line.Trim()] = true;
                    added.Append("\r\n  " + line);
                    cnt++;
                }
            }
            if (cnt == 0)
            {
                MessageBox.Show(this, T("HistToDescNone", "All changes are already in the description.", "Alle Änderungen stehen bereits in der Beschreibung.", "Toutes les modifications figurent déjà dans la description."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // An empty char array makes TrimEnd strip trailing whitespace, so the new block is
            // joined to the existing text with exactly one line break.
            string cur = tb.Text.TrimEnd(new char[0]);
            tb.Text = (cur.Length > 0 ? cur + "\r\n" : "") + added.ToString();
            tb.SelectionStart = tb.Text.Length;
            tb.ScrollToCaret();
            MessageBox.Show(this, string.Format(T("HistToDescDone", "{0} change(s) copied to the description. They are saved with the parameter file.", "{0} Änderung(en) in die Beschreibung übernommen. Sie werden mit dem Parameterfile gespeichert.", "{0} modification(s) copiée(s) dans la description. Elles sont enregistrées avec le fichier de paramètres."), cnt), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ShowDetails()
        {
            if (lv.SelectedIndices.Count == 0) { lbInfo.Text = ""; return; }
            int n = lv.SelectedIndices[0];
            // Row 0, the initial state, has no step to show; row n maps to Steps[n-1], so
            // selecting row 3 lists the changes of Steps[2] joined by semicolons.
            if (n < 1 || n > cData.History.Steps.Count) { lbInfo.Text = ""; return; }
            Data.ParamHistoryStep s = cData.History.Steps[n - 1];
            string t = "";
            for (int i = 0; i < s.Changes.Count; i++)
            {
                if (i > 0) t += ";   ";
                t += s.Changes[i].Name + ": " + s.Changes[i].OldValue + " -> " + s.Changes[i].NewValue;
            }
            lbInfo.Text = t;
        }

        private void Jump()
        {
            if (lv.SelectedIndices.Count == 0) return;
            Do(lv.SelectedIndices[0]);
        }

        private void Do(int target)
        {
            // Targets outside 0..Steps.Count and the current position are ignored, so Undo or Redo
            // clicks at the boundaries do nothing.
            if (target < 0 || target > cData.History.Steps.Count) return;
            if (target == cData.History.Position) return;
            // A false result brings up a warning that the dataset was changed but its values were
            // not written to the card.
            bool ok = cData.History.JumpTo(target, this);
            if (!ok)
            {
                MessageBox.Show(this, T("HistCardFail", "The values could not be written to the card. The dataset was changed.", "Die Werte konnten nicht in die Karte geschrieben werden. Der Datensatz wurde geändert.", "Les valeurs n'ont pas pu être écrites dans la carte. Le jeu de données a été modifié."), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // The list is rebuilt after every jump attempt so the grey rows, the bold row and the
            // button states follow the new Position.
            ValuesChanged = true;
            Fill();
        }
    }
}
