/*
 * Fills and maintains the parameter ListView of the main window. The constructor configures the
 * view, creates six columns and keeps the description column sized to the remaining width on each
 * resize. AddItemsToList rebuilds the rows from cData.AktPrjItems for one column or for all of
 * them: it uses GetValue for the displayed text, clamps values to their limits and collects
 * referenced hint files that are missing, which ShowMissingHints lists in one shared non-modal
 * dialog. SaveActualItems and SetChangedItems form a pair: the first takes a snapshot of every
 * displayed name and value, and the second marks rows whose value now differs from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
namespace DormeVex.Data
{
    #region " CParamList "

    /// <summary>
    /// Beschreibung der Klasse CParamList.
    /// </summary>
    public class CParamList
    {
        /// <summary>
        /// Shared application data; every method reaches the list control and the parameter items
        /// through it.
        /// </summary>
        private CData cData;
        /// <summary>
        /// Number of file lines the missing-hint dialog shows before its list scrolls.
        /// </summary>
        private const int HINT_MAX_LINES = 8;
        /// <summary>
        /// Zero-width first column. It holds the position key that the ascending sort orders by.
        /// </summary>
        private ColumnHeader cHDummy = new ColumnHeader();
        private ColumnHeader cHName = new ColumnHeader();
        private ColumnHeader cHValue = new ColumnHeader();
        private ColumnHeader cHUnit = new ColumnHeader();
        private ColumnHeader cHDescription = new ColumnHeader();
        private ColumnHeader cHHint = new ColumnHeader();
        /// <summary>
        /// Name-to-value snapshot written by SaveActualItems and compared by SetChangedItems.
        /// </summary>
        private System.Collections.Hashtable allItems = new System.Collections.Hashtable();
        /// <summary>
        /// ParType in effect before SaveActualItems switched to the all-columns view;
        /// SetChangedItems restores it.
        /// </summary>
        private int savedParType = 0;

        #region " CParamList(CData) "

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="_cData">CData: </param>
        public CParamList(CData _cData)
        {
            
            // The list is configured and gets its Resize handler before the columns are added, and
            // AddColumns then runs the resize once itself.
            cData = _cData;
            InitList();
            AddColumns();
        }
        #endregion

        #region " InitList() "

        private void InitList()
        {
            cData.zenmezoAppl.LVParameter.Dock = DockStyle.Fill;
            cData.zenmezoAppl.LVParameter.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            cData.zenmezoAppl.LVParameter.FullRowSelect = true;
            cData.zenmezoAppl.LVParameter.GridLines = true;
            cData.zenmezoAppl.LVParameter.View = View.Details;
            // The handler keeps the description column filling the width left by the fixed
            // columns.
            cData.zenmezoAppl.LVParameter.Resize += new EventHandler(lVPar_Resize);
        }
        #endregion

        #region " AddColumns() "

        private void AddColumns()
        {
            cHDummy.Text = "" ;
            cHName.Text = "Name" ;
            cHName.TextAlign = HorizontalAlignment.Left ;
            cHValue.Text = "Value";
            cHValue.TextAlign = HorizontalAlignment.Center ;
            cHUnit.Text = "Unit";
            cHUnit.TextAlign = HorizontalAlignment.Center ;
            cHDescription.Text = "Description";
            cHDescription.TextAlign = HorizontalAlignment.Left;
            cHHint.Text = "?";
            cHHint.TextAlign = HorizontalAlignment.Center;

            // Fixed widths: 50 + 65 + 50 + 25 = 190 pixels, which lVPar_Resize subtracts. The
            // description width is set there, not here.
            cHDummy.Width = 0;
            cHName.Width = 50;
            cHValue.Width = 65;
            cHUnit.Width = 50;
            cHHint.Width = 25;

            // Existing columns are cleared first so that a second call does not add them twice.
            cData.zenmezoAppl.LVParameter.Columns.Clear();
            cData.zenmezoAppl.LVParameter.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                                       this.cHDummy,
                                                                                                       this.cHName,
                                                                                                       this.cHValue,
                                                                                                       this.cHUnit,
                                                                                                       this.cHDescription,
                                                                                                       this.cHHint});
            // Called directly, with null arguments the handler never reads, to size the
            // description column before the first real resize event.
            lVPar_Resize(null, null);
            cData.zenmezoAppl.LVParameter.Refresh();
        }
        #endregion

        #region " lVPar_Resize "

        /// <summary>
        /// Gives the description column whatever is left after the other columns, a 3-pixel margin
        /// and the control's non-client area, with a floor of 60. Example: width 600 and client
        /// width 583 give 600 − 190 − 3 − 17 = 390.
        /// </summary>
        private void lVPar_Resize(object sender, EventArgs e)
        {
            int width = cData.zenmezoAppl.LVParameter.Width - cHName.Width - cHValue.Width - cHUnit.Width - cHHint.Width ;
            // Outer width minus client width covers the border and a visible vertical scrollbar.
            int difference = cData.zenmezoAppl.LVParameter.Width - cData.zenmezoAppl.LVParameter.ClientSize.Width ;
            width -= 3;
            width -= difference ;

            if (width < 60)
                cHDescription.Width = 60;
            else 
                cHDescription.Width = width;
        }
        #endregion

        #region " AddItemsToList(Int32, bool) "
        /// <summary>
        /// fills the list in the specified mode
        /// </summary>
        /// <param name="parType">Int32: </param>
        public void AddItemsToList(Int32 parType, bool buildTree)
        {
            // Rebuilds the list. parType -1 shows every visible item with Column above 1; any
            // other value shows only that column. Items named "X" are left out, and so are P106
            // and P107 after a P97 with value "2". buildTree has the main window rebuild its tree
            // first.
            var missingHints = new System.Collections.Generic.List<string>();
            //Create the ListView Items to fill in

            ListViewItem tmpItem;
            string tmpValue;

            //Parameter P97
            bool P106P107Allowed = true;

            //First View
            string description = "";
            string unit = "";

            // An index beyond the item count falls back to the first row.
            if (cData.ActiveRowIndex > cData.AktPrjItems.Count)
            {
                cData.ActiveRowIndex = 0;
            }

            if(buildTree)
            {
                cData.zenmezoAppl.BuildNewTree();
            }

            //First clear list
            cData.zenmezoAppl.LVParameter.Items.Clear();
            // Rows sort by their first text, the position key, so the order in which they are
            // added does not matter.
            cData.zenmezoAppl.LVParameter.Sorting = SortOrder.Ascending;
            cData.DeactivateVisibleFlag = false;
            for (int row_i = 0; row_i < cData.AktPrjItems.Count; row_i++)
            {
                //just attach parameter who suit constraints
                int paramTypeParameter = parType;
                // && binds tighter than ||, so this reads (parType == -1 && Column > 1) || Column
                // == parType, and the visibility test applies to both cases.
                if ((paramTypeParameter == -1 && cData.AktPrjItems[row_i].Column > 1 || cData.AktPrjItems[row_i].Column == paramTypeParameter) && cData.AktPrjItems[row_i].IsVisible())
                {
                    //special case p97 p106 p107
                    if (cData.AktPrjItems[row_i].ComID == 97.ToString())
                    {
                        // A P97 equal to "2" suppresses P106 and P107 only for rows that come
                        // after it in AktPrjItems.
                        if (cData.AktPrjItems[row_i].Value == "2")
                        {
                            P106P107Allowed = false;
                        }
                    }
                    if ((cData.AktPrjItems[row_i].ComID == 106.ToString()
                        || cData.AktPrjItems[row_i].ComID == 107.ToString()) && !P106P107Allowed)
                        continue;

                    //Get Value
                    tmpValue = GetValue(row_i);
                    //Get Position
                    string position = string.Format("{0:D2}{1:D2}",
                                                        cData.AktPrjItems[row_i].Column,
                                                        cData.AktPrjItems[row_i].Row);

                    // The position key is the two-digit column followed by the two-digit row.
                    // Column 3, row 7 gives "0307", so rows sort by column, then by row.
                    string hintMarker = "";
                    // A lookup result starting with "?" means no hint is configured; otherwise the
                    // result is a path relative to the executable folder.
                    string candidateHintPath = cData.GetDescription(cData.AktPrjItems[row_i].Name + ",Hint", false);
                    if (!candidateHintPath.StartsWith("?"))
                    {
                        candidateHintPath = cData.GetExecPath() + candidateHintPath;
                        if (System.IO.File.Exists(candidateHintPath))
                        {
                            // A check mark in the last column, with the full path as tooltip,
                            // shows that the hint file exists.
                            hintMarker = "√";
                        }
                        else
                        {
                            // A missing path is reported only once per process, compared
                            // case-insensitively through upper-casing, because reportedHints is
                            // static.
                            if (!reportedHints.ContainsKey(candidateHintPath.ToUpper()))
                            {
                                reportedHints.Add(candidateHintPath.ToUpper(), true);
                                missingHints.Add(candidateHintPath);
                            }
                        }
                    }

                    // Items named "X" get no row, although their hint path was already checked
                    // above.
                    if (cData.AktPrjItems[row_i].Name != "X")
                    {
                        //Get Description
                        description = cData.GetDescription(cData.AktPrjItems[row_i].Name, false);
                        // A description starting with "?" blanks the unit as well.
                        if (description != null && description.StartsWith("?"))
                        {
                            unit = "";
                        }
                        else
                        {
                            unit = cData.AktPrjItems[row_i].Unit;
                        }

                        //Produce the ListItem for the ListView.Add to Listview
                        tmpItem = new ListViewItem(new string[] { position,
                                                                      cData.AktPrjItems[row_i].Name,
                                                                      tmpValue,	//Value
                                                                      unit,
                                                                      description,
                                                                      hintMarker }, -1);

                        if (hintMarker != "")
                        {
                            tmpItem.ToolTipText = candidateHintPath;
                        }

                        //Set value in min/max range

                        double minValue = 0;
                        double maxValue = 0;
                        double value = 0;

                        // Min, Max and Value are converted to numbers with the item's format
                        // before the clamp.
                        cData.FormatEditValue(cData.AktPrjItems[row_i].Min, cData.AktPrjItems[row_i].Format, ref minValue);
                        cData.FormatEditValue(cData.AktPrjItems[row_i].Max, cData.AktPrjItems[row_i].Format, ref maxValue);
                        cData.FormatEditValue(cData.AktPrjItems[row_i].Value, cData.AktPrjItems[row_i].Format, ref value);

                        // A value above Max is replaced by the Max text and marked changed. The
                        // row built above still shows the text read before the clamp.
                        if (value > maxValue)
                        {
                            cData.AktPrjItems[row_i].Value = cData.AktPrjItems[row_i].Max;
                            cData.AktPrjItems[row_i].Changed = true;
                        }

                        // Both checks use the original number, so if Min exceeds Max, a value
                        // between them ends up set to Min.
                        if (value < minValue)
                        {
                            cData.AktPrjItems[row_i].Value = cData.AktPrjItems[row_i].Min;
                            cData.AktPrjItems[row_i].Changed = true;
                        }

                        //Hightlight read only or changed items
                        cData.ViewRowAttribute(tmpItem,
                                               cData.AktPrjItems[row_i].NotEdited,
                                               cData.AktPrjItems[row_i].Changed);

                        // The hint column uses a bold font of 30 points scaled by ZoomFactor.
                        System.Drawing.Font oldFont = tmpItem.SubItems[5].Font;
                        Font newFont = new Font(oldFont.FontFamily, (float)(30f * cData.ZoomFactor), FontStyle.Bold);
                        tmpItem.SubItems[5].Font = newFont;

                        // With a production edit list, only items whose ComID is listed appear.
                        // Without one, rows appear only outside ProductionMode.
                        if(cData.applConfig.productionModeEditItems != null)
                        {
                            foreach(string tmp in cData.applConfig.productionModeEditItems)
                            {
                                if(cData.AktPrjItems[row_i].ComID == tmp)
                                {
                                    cData.zenmezoAppl.LVParameter.Items.Add(tmpItem);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (!cData.applConfig.ProductionMode)
                            {
                                cData.zenmezoAppl.LVParameter.Items.Add(tmpItem);
                            }
                        }

                    }
                }
            }
            //Add 2 empty entries because of horizontalbar
            cData.zenmezoAppl.LVParameter.Items.Add(new ListViewItem(new string[] { "9999",
                                                                                "",
                                                                                "",
                                                                                "",
                                                                                "",
                                                                                ""}, -1));
            // Both blank rows carry "9999", so the ascending sort keeps them after every real
            // position key.
            cData.zenmezoAppl.LVParameter.Items.Add(new ListViewItem(new string[] { "9999",
                                                                                "",
                                                                                "",
                                                                                "",
                                                                                "",
                                                                                ""}, -1));
            // Called with null sender and arguments once all rows are in place; the missing-hint
            // dialog comes last.
            cData.zenmezoAppl.ExcelTrackBarOnScroll(null, null);
            ShowMissingHints(missingHints);
        }

        /// <summary>
        /// Paths already shown in a dialog, keyed in upper case. The field is static, so it lasts
        /// for the whole process and is shared by all CParamList instances.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, bool> reportedHints =
            new System.Collections.Generic.Dictionary<string, bool>();

        // Localized label: uses the translation if available, otherwise the project language
        // with the given fixed texts.
        private string HintT(string key, string en, string de, string fr)
        {
            // The translation object takes precedence; the project language is read only when
            // there is none.
            if (cData != null && cData.translationZENMEZO != null) return cData.translationZENMEZO.Text(key, en, de, fr);
            int language = 1; // fall back to German
            // If reading projectLanguage throws, German stays selected. 2 means French and any
            // other value means English.
            try { language = cData.ProjectSettings.projectLanguage; } catch (Exception) { language = 1; }
            if (language == 1) return de;
            if (language == 2) return fr;
            return en;
        }

        // One non-modal dialog collecting all missing hint files; it resizes itself to its content.
        private static System.Collections.Generic.List<string> hintFiles = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Static controls: one dialog is reused across calls and instances until closing it
        /// disposes it.
        /// </summary>
        private static System.Windows.Forms.Form hintForm = null;
        private static System.Windows.Forms.Label hintHead = null;
        private static System.Windows.Forms.Label hintList = null;
        private static System.Windows.Forms.Panel hintScroll = null;
        private static System.Windows.Forms.Panel hintBottom = null;
        private static System.Windows.Forms.Button hintOk = null;
        private static System.Windows.Forms.PictureBox hintIcon = null;
        /// <summary>
        /// Adds the given paths to the shared dialog and resizes it. A null or empty list does
        /// nothing.
        /// </summary>
        private void ShowMissingHints(System.Collections.Generic.List<string> files)
        {
            if (files == null || files.Count == 0) return;
            try
            {
                string execPath = cData.GetExecPath();
                // A closed dialog is disposed, so the next call builds a new one and starts the
                // list afresh.
                bool firstTime = hintForm == null || hintForm.IsDisposed;
                if (firstTime)
                {
                    // hintFiles is cleared only together with a new dialog, so while the dialog
                    // stays open, later calls add to its list.
                    hintFiles.Clear();
                    hintForm = new System.Windows.Forms.Form();
                    hintForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                    hintForm.MinimizeBox = false;
                    hintForm.MaximizeBox = false;
                    hintForm.ShowInTaskbar = false;
                    hintForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                    hintForm.Font = System.Drawing.SystemFonts.MessageBoxFont;
                    hintForm.BackColor = System.Drawing.Color.White;
                    hintForm.Text = cData.translationZENMEZO.TranslateText("Info");

                    hintIcon = new System.Windows.Forms.PictureBox();
                    hintIcon.Image = System.Drawing.SystemIcons.Information.ToBitmap();
                    hintIcon.Size = new System.Drawing.Size(32, 32);
                    hintIcon.Location = new System.Drawing.Point(22, 22);

                    hintHead = new System.Windows.Forms.Label();
                    hintHead.AutoSize = true;
                    hintHead.Location = new System.Drawing.Point(66, 22);

                    hintScroll = new System.Windows.Forms.Panel();
                    hintScroll.AutoScroll = true;
                    hintScroll.BackColor = System.Drawing.Color.White;
                    hintList = new System.Windows.Forms.Label();
                    hintList.AutoSize = true;
                    hintList.Location = new System.Drawing.Point(0, 0);
                    hintScroll.Controls.Add(hintList);

                    hintBottom = new System.Windows.Forms.Panel();
                    hintBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
                    hintBottom.Height = 42;
                    hintBottom.BackColor = System.Drawing.SystemColors.Control;
                    hintOk = new System.Windows.Forms.Button();
                    hintOk.Text = "OK";
                    hintOk.Size = new System.Drawing.Size(88, 26);
                    hintOk.UseVisualStyleBackColor = true;
                    // The OK button is also the Accept and Cancel button, so Enter and Escape
                    // close the dialog too.
                    hintOk.Click += (s, e) => hintForm.Close();
                    hintBottom.Controls.Add(hintOk);

                    hintForm.Controls.Add(hintIcon);
                    hintForm.Controls.Add(hintHead);
                    hintForm.Controls.Add(hintScroll);
                    hintForm.Controls.Add(hintBottom);
                    hintForm.AcceptButton = hintOk;
                    hintForm.CancelButton = hintOk;
                }

                foreach (string file in files)
                {
                    // Paths under the executable folder are shown relative to it, compared without
                    // regard to case.
                    string display = file;
                    if (execPath != null && execPath != "" &&
                        file.StartsWith(execPath, System.StringComparison.OrdinalIgnoreCase))
                    {
                        display = file.Substring(execPath.Length);
                    }
                    hintFiles.Add(display);
                }

                // The header switches between a singular text and a plural text that includes the
                // count.
                hintHead.Text = hintFiles.Count == 1
                    ? HintT("HintFileInformationFileNotFound", "Information file not found:", "Hinweis-Datei nicht gefunden:", "Fichier d'information introuvable :")
                    : string.Format(HintT("HintFileInformationFilesNotFound0", "Information files not found ({0}):", "Hinweis-Dateien nicht gefunden ({0}):", "Fichiers d'information introuvables ({0}) :"), hintFiles.Count);
                hintList.Text = string.Join(Environment.NewLine, hintFiles.ToArray());
                // size: grow with the content up to a cap, scroll beyond it
                int lineHeight = hintList.Font.Height;
                // Example: a 15-pixel font caps the list at 15 × 8 + 4 = 124 pixels. Three paths
                // fit without scrolling; twenty paths scroll.
                int maxVisible = Math.Min(hintList.PreferredHeight, lineHeight * HINT_MAX_LINES + 4);
                bool hasScroll = hintList.PreferredHeight > maxVisible;
                // A scrolling list gets room for the scrollbar plus 4 pixels, and the width never
                // exceeds 640.
                int maxWidth = Math.Min(hintList.PreferredWidth + (hasScroll ? System.Windows.Forms.SystemInformation.VerticalScrollBarWidth + 4 : 0), 640);
                int listTop = hintHead.Top + hintHead.PreferredHeight + 4;
                hintScroll.Location = new System.Drawing.Point(66, listTop);
                hintScroll.Size = new System.Drawing.Size(maxWidth, maxVisible);
                // Leaves 24 pixels right of the wider of header and list, and 22 pixels below the
                // lower of icon and list.
                int contentWidth = Math.Max(hintHead.Left + hintHead.PreferredWidth, hintScroll.Right) + 24;
                int contentHeight = Math.Max(hintIcon.Bottom, hintScroll.Bottom) + 22;
                // The form is at least 300 pixels wide, and its height adds the 42-pixel button
                // bar.
                hintForm.ClientSize = new System.Drawing.Size(Math.Max(contentWidth, 300), contentHeight + hintBottom.Height);
                // OK sits 12 pixels from the right and is centered vertically: (42 − 26) / 2 = 8.
                hintOk.Location = new System.Drawing.Point(hintBottom.ClientSize.Width - hintOk.Width - 12, (hintBottom.Height - hintOk.Height) / 2);
                // Placement and Show happen only for a new dialog; later calls only update its
                // text and size.
                if (firstTime)
                {
                    // The dialog is centered over the main window's bounds.
                    System.Drawing.Rectangle mainBounds = cData.zenmezoAppl.Bounds;
                    hintForm.Location = new System.Drawing.Point(
                        mainBounds.Left + (mainBounds.Width - hintForm.Width) / 2,
                        mainBounds.Top + (mainBounds.Height - hintForm.Height) / 2);
                    hintForm.Show(cData.zenmezoAppl); // stays above the main window without blocking it
                    hintOk.Focus();
                }
            }
            catch (Exception)
            {
                // hint info must never break the parameter list refresh
            }
        }
        /// <summary>
        /// Returns the display value of the parameter in the given row
        /// </summary>
        public string GetValue (int Row)
        {
            // Returns the text for the value column. As side effects it sets ActiveRowIndex to Row
            // and may set the item's Unit to "A".
            string tmpValue = cData.AktPrjItems[Row].Value;

            //Get Value (received from device)
            
            
            cData.ActiveRowIndex = Row;
            // Enum formats: "6" maps "0" or "off" to "off" and passes other values through; "5"
            // maps every value to "off" or "on"; any other format is looked up in
            // ParComboTextItems.
            if (cData.IsEnum)
            {
                if (cData.AktPrjItems[Row].Format == "6")
                {
                    if (tmpValue == "0" || tmpValue.ToLower().Trim() == "off")
                    {
                        tmpValue = "off";
                    }
                }
                else
                {
                    if (cData.AktPrjItems[Row].Format == "5")
                    {
                        if (tmpValue == "0" || tmpValue.ToLower().Trim() == "off")
                        {
                            tmpValue = "off";
                        }
                        else
                        {
                            tmpValue = "on";
                        }
                    }
                    else
                    {
                        for (int i = 0; i < cData.ParComboTextItems.Length; i++)
                        {
                            string[] list = cData.ParComboTextItems[i].Split('#');
                            // A combo entry matches only when its text ends in " A". The displayed
                            // value drops the first 3 characters and the " A", and the item's unit
                            // is set to "A". An item without '#' has no text and never matches.
                            if (list.Length < 2) continue;
                            // Example: entry "3#xx 10 A" with value "3". pos is 5, which equals
                            // the text length 7 minus 2, so the value becomes the 2 characters
                            // from index 3, "10".
                            int pos = list[1].IndexOf(" A");
                            if(list[0].Trim() == tmpValue && pos == list[1].Length - 2)
                            {
                                tmpValue = list[1].Substring(3, pos - 3);
                                cData.AktPrjItems[Row].Unit = "A";
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                
                //remove some not necessary chars
                tmpValue = cData.GetDisplayValue (tmpValue, cData.AktPrjItems[Row].Unit);
            }

            //check if decimal seperator is OK for actual DacCulture
            tmpValue = tmpValue.Replace(',','.');
            // Commas become dots first, then every dot becomes the culture separator. For example,
            // "1,5" stays "1,5" with separator "," and becomes "1.5" with ".".
            tmpValue = tmpValue.Replace('.',cData.decimalSeperator[0]);

            return tmpValue;
        }
        #endregion

        #region " SaveActualItems() "

        /// <summary>
        /// Prepare before download
        /// </summary>
        public void SaveActualItems()
        {
            // Switches to the all-columns view, rebuilding the tree, and records the displayed
            // name and value of each row.
            savedParType = cData.ParType;
            cData.ParType = -1;
            AddItemsToList(-1, true);

            int cnt = cData.zenmezoAppl.LVParameter.Items.Count;
            allItems.Clear();
            for (int i = 0; i < cnt; i++)
            {
                // The blank "9999" rows have empty names and are skipped.
                if (cData.zenmezoAppl.LVParameter.Items[i].SubItems[1].Text != "")
                {
                    // Hashtable.Add throws on a repeated key, so displayed names must be unique.
                    allItems.Add(cData.zenmezoAppl.LVParameter.Items[i].SubItems[1].Text, cData.zenmezoAppl.LVParameter.Items[i].SubItems[2].Text);
                }
            }
        }
        #endregion

        #region " SetChangedItems() "

        /// <summary>
        /// Switch back to previous and set only changed items
        /// </summary>
        public void SetChangedItems(bool saveStateBeforeDownload)
        {
            // Compares the current rows with the snapshot by name and paints rows with a different
            // value red. Names missing from the snapshot are ignored.
            int cnt = cData.zenmezoAppl.LVParameter.Items.Count;
            bool isFirst = false;
            for (int i = 0; i < cnt; i++)
            {
                if (allItems.ContainsKey(cData.zenmezoAppl.LVParameter.Items[i].SubItems[1].Text))
                {
                    if ((string)allItems[cData.zenmezoAppl.LVParameter.Items[i].SubItems[1].Text] != cData.zenmezoAppl.LVParameter.Items[i].SubItems[2].Text)
                    {
                        cData.zenmezoAppl.LVParameter.Items[i].ForeColor = Color.Red;
                        isFirst = true;
                    }
                }
            }
            // The view returns to the saved ParType only when nothing differs; otherwise the
            // all-columns view with its red rows stays. storeNecessary is cleared unless
            // saveStateBeforeDownload is set.
            if (!isFirst)
            {
                cData.ParType = savedParType;
                AddItemsToList(cData.ParType, true);
                if (!saveStateBeforeDownload)
                {
                    cData.storeNecessary = false;
                }
            }
        }
        #endregion
    }
    #endregion
}
