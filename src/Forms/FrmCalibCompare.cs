/*
 * Compares one calibration parameter's values as read from the card with those in the loaded
 * dataset, and lets the user copy them in either direction. The constructor builds the controls
 * and calls FindGroup to collect the entries involved, and the Shown event then runs the first
 * ReadCard. ReadCard fills cardValues in the same order as group, and Fill compares each pair
 * after Norm, updating the list, the summary label, lastDiff and lastDiffNames. FileToCard writes
 * the values, re-reads the card and reports from lastDiff. CardToFile copies the card values into
 * the entries. Every card access is wrapped in Connect and Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
    /// <summary>
    /// Vergleich der Abgleichwerte eines Parameters: Was steht in der Karte, was
    /// im geladenen Hex-Datensatz. Zwei Richtungen: Datei in die Karte
    /// schreiben oder die Werte der Karte in den Datensatz holen.
    /// </summary>
    public class FrmCalibCompare : Form
    {
        private readonly CData cData;
        /// <summary>
        /// Entries in the order FindGroup found them; cardValues index i always refers to group[i].
        /// </summary>
        private readonly List<CProjectEntry> group = new List<CProjectEntry>();
        private readonly string calibComId;
        private readonly string calibName;
        /// <summary>
        /// Stays null until the first ReadCard runs. After that it has one slot per group entry,
        /// and a null slot means that parameter could not be read.
        /// </summary>
        private string[] cardValues;
        /// <summary>
        /// Both fields are set by Fill and read by FileToCard after it re-reads the card.
        /// </summary>
        private int lastDiff = 0;
        private string lastDiffNames = "";

        private readonly ListView lv;
        private readonly Label lbInfo;
        private readonly Button btnRead;
        private readonly Button btnToCard;
        private readonly Button btnToFile;
        private readonly Button btnClose;

        public FrmCalibCompare(CData _cData, string _calibComId, string _calibName)
        {
            cData = _cData;
            calibComId = _calibComId;
            calibName = _calibName;
            // A missing or unreadable icon file is ignored, and the form keeps its default icon.
            try { Icon = new Icon(cData.GetExecPath() + "App.ico"); } catch (Exception) { }

            Text = T("CalCmpTitle", "Calibration values", "Abgleichwerte", "Valeurs d'étalonnage") + " - " + calibName;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(720, 400);
            MinimumSize = new Size(560, 300);

            lv = new ListView();
            lv.View = View.Details;
            lv.FullRowSelect = true;
            lv.GridLines = true;
            lv.HideSelection = false;
            lv.SetBounds(8, 8, 704, 300);
            lv.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lv.Columns.Add(T("CalCmpParam", "Parameter", "Parameter", "Paramètre"), 80);
            lv.Columns.Add(T("CalCmpMeaning", "Meaning", "Bedeutung", "Signification"), 300);
            lv.Columns.Add(T("CalCmpCard", "Card", "Karte", "Carte"), 90, HorizontalAlignment.Right);
            lv.Columns.Add(T("CalCmpFile", "File", "Datei", "Fichier"), 90, HorizontalAlignment.Right);
            // The fifth, untitled column holds the translated equal/different status.
            lv.Columns.Add("", 110);

            lbInfo = new Label();
            lbInfo.SetBounds(8, 314, 704, 20);
            lbInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lbInfo.Font = new Font(Font, FontStyle.Bold);

            // The buttons sit at x 8, 156, 304 and 572 on the row MakeButton places them in.
            btnRead = MakeButton(T("CalCmpRead", "Read card", "Karte neu lesen", "Relire la carte"), 8);
            btnToCard = MakeButton(T("CalCmpToCard", "File -> card", "Datei -> Karte", "Fichier -> carte"), 156);
            btnToFile = MakeButton(T("CalCmpToFile", "Card -> file", "Karte -> Datei", "Carte -> fichier"), 304);
            btnClose = MakeButton(T("CalCmpClose", "Close", "Schließen", "Fermer"), 572);
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Together with CancelButton, Escape closes the dialog.
            btnClose.DialogResult = DialogResult.Cancel;
            CancelButton = btnClose;

            btnRead.Click += (s, e) => { ReadCard(); };
            btnToCard.Click += (s, e) => { FileToCard(); };
            btnToFile.Click += (s, e) => { CardToFile(); };

            Controls.AddRange(new Control[] { lv, lbInfo, btnRead, btnToCard, btnToFile, btnClose });

            // The group must exist before the first read. The read itself waits for Shown, so the
            // window is already visible while the wait cursor shows.
            FindGroup();
            Shown += (s, e) => { ReadCard(); };
        }

        private Button MakeButton(string text, int x)
        {
            Button b = new Button();
            b.Text = text;
            // The row at y 344 lies near the bottom of the 400-pixel client area, and the bottom
            // anchor keeps it there when the form is resized.
            b.SetBounds(x, 344, 140, 30);
            b.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            return b;
        }

        /// <summary>
        /// Übersetzung mit explizit angegebenen Texten je Sprache. Schlägt die
        /// Übersetzung fehl, wird der deutsche Text verwendet.
        /// </summary>
        private string T(string key, string en, string de, string fr)
        {
            // Any exception from the translation lookup falls back to the German text.
            try { return cData.translationHCS.Text(key, en, de, fr); }
            catch (Exception) { return de; }
        }

        /// <summary>
        /// Alle Abgleichschritte, die dieselben Werte haben: der Paar-Parameter
        /// für beide Werte und die 2-Punkt-Parameter (Calibdata).
        /// </summary>
        private void FindGroup()
        {
            // First pass: the calibration step is the entry whose Calibok flag is set and whose
            // first comma-separated part, with "CALIBOK==" removed, equals calibComId. For
            // example, "CALIBOK==X1,..." matches "X1". Only the first match is used.
            string calibrateId = null;
            foreach (CProjectEntry a in cData.AktPrjItems)
            {
                if (a.Calibok.value && a.Calibok.str.Split(',')[0].Replace("CALIBOK==", "").Trim() == calibComId)
                {
                    calibrateId = a.ComID;
                    break;
                }
            }
            // Without a match the group stays empty, and Fill then shows the "no calibration
            // values" message.
            if (calibrateId == null) return;

            foreach (CProjectEntry a in cData.AktPrjItems)
            {
                // Entries with the Calibrate flag never join the group, even if their ComID
                // matches.
                if (a.Calibrate.value) continue;
                bool isMember = (a.ComID == calibrateId);
                // An entry also belongs to the group if any of its Calibdata items starts with the
                // calibration ComID followed by "&".
                if (!isMember && a.Calibdata.value)
                {
                    foreach (string s in a.Calibdata.str.Split(','))
                    {
                        if (s.Trim().StartsWith(calibrateId + "&")) { isMember = true; break; }
                    }
                }
                // The Contains check keeps an entry from being listed twice.
                if (isMember && !group.Contains(a)) group.Add(a);
            }
        }

        /// <summary>
        /// Normalisierung fürs Vergleichen: "1,234" und "1.234" und "1.2340"
        /// sind dieselben Werte.
        /// </summary>
        private static string Norm(string v)
        {
            if (v == null) return "";
            // Commas become dots, and the text is parsed with the invariant culture. "0.######"
            // drops trailing zeros and rounds to six decimals, so "1,2340" gives "1.234" and
            // "1.23456789" gives "1.234568". Text that does not parse is compared trimmed, with
            // commas replaced.
            string s = v.Trim().Replace(',', '.');
            double d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d.ToString("0.######", CultureInfo.InvariantCulture);
            return s;
        }

        private string Meaning(CProjectEntry e)
        {
            try
            {
                string desc = cData.GetDescription(e.Name, true);
                // A description that is empty, equals the name or starts with "?" counts as no
                // meaning. Otherwise only the text before the first '#' is shown.
                if (string.IsNullOrEmpty(desc) || desc.Trim() == e.Name.Trim() || desc.StartsWith("?")) return "";
                return desc.Split('#')[0].Trim();
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// Karte auslesen. Die Verbindung wird nur für die Dauer der Abfrage
        /// gehalten.
        /// </summary>
        private void ReadCard()
        {
            // Reallocated on every read, so values from an earlier read never carry over.
            cardValues = new string[group.Count];
            // An empty group needs no connection, so the list is filled at once.
            if (group.Count == 0) { Fill(); return; }

            bool connected = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                // If Connect throws because the port would not open, the catch below swallows it.
                // All slots stay null, so every row shows "?" and counts as different.
                connected = Connect();
                for (int i = 0; i < group.Count; i++)
                {
                    CProjectEntry tmp = new CProjectEntry(group[i]);
                    // The upload goes through tmp rather than group[i]. The uploaded value is
                    // stored only when the call reports success, and otherwise the slot gets null.
                    // An exception part-way through leaves the remaining slots null.
                    cardValues[i] = cData.Comm.UploadParameter(ref tmp, false) ? tmp.Value : null;
                }
            }
            catch (Exception) { }
            finally
            {
                // The link is closed only if this call opened it, so an online session that
                // already existed stays open.
                if (connected) Disconnect();
                Cursor = Cursors.Default;
            }
            Fill();
        }

        private void Fill()
        {
            lv.BeginUpdate();
            lv.Items.Clear();
            int diff = 0;
            lastDiffNames = "";
            for (int i = 0; i < group.Count; i++)
            {
                CProjectEntry e = group[i];
                // "?" marks an unread value. It never counts as equal, so it always adds to the
                // difference count.
                string card = (cardValues != null && cardValues[i] != null) ? cardValues[i] : "?";
                string file = e.Value;
                bool equal = (card != "?") && (Norm(card) == Norm(file));
                if (!equal)
                {
                    diff++;
                    // These comma-separated names go into the FileToCard warning.
                    lastDiffNames += (lastDiffNames.Length > 0 ? ", " : "") + e.Name;
                }

                ListViewItem li = new ListViewItem(e.Name);
                li.SubItems.Add(Meaning(e));
                li.SubItems.Add(card);
                li.SubItems.Add(file);
                li.SubItems.Add(equal ? T("CalCmpEqual", "equal", "gleich", "identique") : T("CalCmpDiff", "different", "verschieden", "différent"));
                // Without this, the per-subitem colors below would be overridden by the item's own
                // style.
                li.UseItemStyleForSubItems = false;
                if (!equal)
                {
                    // Subitem 2 is the card column, 3 the file column and 4 the status.
                    li.SubItems[4].ForeColor = Color.Red;
                    li.SubItems[2].BackColor = Color.MistyRose;
                    li.SubItems[3].BackColor = Color.MistyRose;
                }
                else
                {
                    li.SubItems[4].ForeColor = Color.DarkGreen;
                }
                lv.Items.Add(li);
            }
            lastDiff = diff;
            lv.EndUpdate();

            if (group.Count == 0)
            {
                lbInfo.ForeColor = SystemColors.GrayText;
                lbInfo.Text = T("CalCmpNoData", "No calibration values are defined for this parameter.", "Für diesen Parameter sind keine Abgleichwerte definiert.", "Aucune valeur d'étalonnage n'est définie pour ce paramètre.");
            }
            else if (diff == 0)
            {
                lbInfo.ForeColor = Color.DarkGreen;
                lbInfo.Text = T("CalCmpAllEqual", "Card and file match.", "Karte und Datei stimmen überein.", "La carte et le fichier concordent.");
            }
            else
            {
                lbInfo.ForeColor = Color.Red;
                lbInfo.Text = String.Format(T("CalCmpSummary", "{0} of {1} values differ.", "{0} von {1} Werten verschieden.", "{0} valeurs sur {1} différentes."), diff, group.Count);
            }

            bool haveGroup = (group.Count > 0);
            btnToCard.Enabled = haveGroup;
            // After any ReadCard, cardValues is non-null even if every slot is null. CardToFile
            // then skips the null slots.
            btnToFile.Enabled = haveGroup && (cardValues != null);
        }

        private void FileToCard()
        {
            // The default button is No, so pressing Enter does not write to the card.
            if (MessageBox.Show(this, T("CalCmpAskToCard", "Write the calibration values from the file into the card?", "Abgleichwerte aus der Datei in die Karte schreiben?", "Écrire les valeurs d'étalonnage du fichier dans la carte ?"), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            bool connected = false;
            bool ok = true;
            Cursor = Cursors.WaitCursor;
            try
            {
                connected = Connect();
                foreach (CProjectEntry e in group)
                {
                    // The first failed download stops the remaining writes and marks the operation
                    // as failed.
                    if (!cData.Comm.DownloadParameter(e.ComID, e.Value, e.Format, true, true)) { ok = false; break; }
                }
            }
            catch (Exception) { ok = false; }
            finally
            {
                if (connected) Disconnect();
                Cursor = Cursors.Default;
            }

            // The re-read verifies the write, and its Fill sets lastDiff and lastDiffNames for the
            // messages below. A write failure is reported ahead of any difference.
            ReadCard();
            if (!ok)
            {
                MessageBox.Show(this, T("CalCmpWriteFailed", "Writing to the card failed.", "Schreiben in die Karte fehlgeschlagen.", "L'écriture dans la carte a échoué."), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (lastDiff == 0)
            {
                MessageBox.Show(this, T("CalCmpWritten", "Calibration values written to the card and checked.", "Abgleichwerte in die Karte geschrieben und geprüft.", "Valeurs d'étalonnage écrites dans la carte et vérifiées."), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, String.Format(T("CalCmpNotTaken", "The card did not accept {0} value(s): {1}", "Die Karte hat {0} Wert(e) nicht übernommen: {1}", "La carte n'a pas accepté {0} valeur(s) : {1}"), lastDiff, lastDiffNames), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Werte der Karte in den Datensatz holen. Danach als Datei speichern.
        /// </summary>
        private void CardToFile()
        {
            if (cardValues == null) return;
            if (MessageBox.Show(this, T("CalCmpAskToFile", "Take the calibration values from the card into the dataset? Save the file afterwards.", "Abgleichwerte der Karte in den Datensatz übernehmen? Danach die Datei speichern.", "Reprendre les valeurs d'étalonnage de la carte dans le jeu de données ? Enregistrer ensuite le fichier."), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            for (int i = 0; i < group.Count; i++)
            {
                // Slots that could not be read keep the file value.
                if (cardValues[i] != null) group[i].Value = cardValues[i];
            }
            try
            {
                // Marks the dataset as needing a save and rebuilds the parameter list. Errors here
                // are ignored, and Fill then recompares, so rows taken from the card show as
                // equal.
                cData.storeNecessary = true;
                cData.ParamList.AddItemsToList(cData.ParType, true);
            }
            catch (Exception) { }
            Fill();
        }

        /// <summary>
        /// Verbindung zur Karte mit 19200 Baud herstellen. Im Simulationsmodus
        /// oder bei bestehender Verbindung passiert nichts. Rückgabe: ob
        /// ein echter Verbindungsaufbau erfolgt ist, damit der aufrufer sie
        /// danach wieder abbauen kann.
        /// </summary>
        private bool Connect()
        {
            // Returns false without touching the port, so the caller will not disconnect
            // afterwards.
            if (cData.Simulate || cData.OnlineModus) return false;
            cData.HCSCOM.Close();
            cData.HCSCOM.SetPortParameter(cData.ComPort, 19200, 0, 8, 0);
            // The exception message is the port name. Every caller catches it.
            if (cData.HCSCOM.bOpen() == false) throw new Exception(cData.ComPort);
            string str = "";
            // The reply read into str is not checked. The configured wait time follows before the
            // link is treated as online.
            cData.HCSCOM.bWriteString("@pcon\r", 0);
            cData.HCSCOM.bReadString(ref str, 6, 13, null);
            System.Threading.Thread.Sleep(cData.applConfig.WaitTime);
            // Marks the link as online until Disconnect clears it.
            cData.OnlineModus = true;
            return true;
        }

        private void Disconnect()
        {
            // Errors on close are ignored, and OnlineModus is cleared in every case.
            try { cData.HCSCOM.Close(); } catch (Exception) { }
            cData.OnlineModus = false;
        }
    }
}
