/*
 * Lets the user edit all parameters of one group entry at once in a grid, where each column is a
 * parameter base name and each row one numbered set of it. The constructor takes the group entry
 * from the active project row and collects its member entries, either by the ComID range in its
 * control text or by the invisible rows that follow it. FillGrid then maps each entry to a cell
 * and records a baseline value. Each finished cell edit is checked against the entry's min and
 * max, and any invalid cell blocks OK and Download. Download writes changed or not-yet-downloaded
 * values to the device and moves the baseline, while OK stores the remaining edits in the entries
 * as not downloaded and updates the group row; the arrays initValues, valid, editable, gridRow and
 * gridCol are indexed by position in entries and shared by all grid methods.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Threading;
using DormeVex.Data;

namespace DormeVex.Forms
{
    /// <summary>
    /// Editor for a whole parameter group. The parameters of the group are
    /// recognized from the ComID range of the group entry. The parameters are
    /// shown as columns, the sets (Satz 1, Satz 2, ...) as rows.
    /// Only the edits are downloaded.
    /// </summary>
    public class FrmGroupEdit : Form
    {
        /// <summary>
        /// Passed as one of the label texts to the translation lookup that builds row labels such
        /// as the set word followed by "001".
        /// </summary>
        private const string SET_TEXT = "Satz";

        // Desktop theme colors
        private static readonly Color ClrBack = Color.White;
        private static readonly Color ClrLine = Color.FromArgb(229, 229, 229);
        private static readonly Color ClrHeaderText = Color.FromArgb(96, 96, 96);
        private static readonly Color ClrMuted = Color.FromArgb(160, 160, 160);
        private static readonly Color ClrSelect = Color.FromArgb(204, 228, 247);
        private static readonly Color ClrHover = Color.FromArgb(229, 241, 251);
        private static readonly Color ClrInfo = Color.FromArgb(247, 247, 247);
        /// <summary>
        /// Background of grid slots that no entry occupies; such cells stay read-only.
        /// </summary>
        private static readonly Color ClrEmpty = Color.FromArgb(245, 245, 245);
        private static readonly Color ClrPending = Color.FromArgb(255, 244, 206);   // edited, not downloaded
        private static readonly Color ClrNotLoaded = Color.FromArgb(235, 235, 235); // not downloaded yet
        /// <summary>
        /// Background and text color of a cell whose value failed CheckValue.
        /// </summary>
        private static readonly Color ClrErrorBack = Color.FromArgb(253, 231, 233);
        private static readonly Color ClrError = Color.FromArgb(196, 43, 28);
        private static readonly Color ClrAccent = Color.FromArgb(0, 103, 192);
        private static readonly Color ClrAccentHover = Color.FromArgb(0, 90, 170);
        private static readonly Color ClrButtonBorder = Color.FromArgb(204, 204, 204);

        private CData cData;
        /// <summary>
        /// List row of the group in the main view; OK passes it to ViewRowAttribute to restyle it.
        /// </summary>
        private ListViewItem activeRow;
        /// <summary>
        /// The group entry itself; its control text holds the ComID range and its NotEdited flag is
        /// set on OK.
        /// </summary>
        private CProjectEntry header;
        /// <summary>
        /// Member parameters of the group; the index into this list is the key of every
        /// per-parameter array below.
        /// </summary>
        private List<CProjectEntry> entries = new List<CProjectEntry>();

        private string[] initValues;     // value last downloaded (grid baseline)
        /// <summary>
        /// False while a cell holds text that is not a number or lies outside min..max; any false
        /// disables OK and Download.
        /// </summary>
        private bool[] valid;
        /// <summary>
        /// False for enum formats; such cells are read-only, show the stored value unformatted, and
        /// are skipped by range display, defaults, downloads and OK.
        /// </summary>
        private bool[] editable;
        private int[] gridRow;           // parameter -> grid row (its set)
        private int[] gridCol;           // parameter -> grid column (the parameter)
        /// <summary>
        /// Sized rows by grid columns; column 0 is the set label column and always holds -1.
        /// </summary>
        private int[,] cellEntry;        // (row,column) -> parameter, -1 = empty
        /// <summary>
        /// Set once any value reached the device, so OK and Cancel mark the project as needing to
        /// be stored even if nothing else changed.
        /// </summary>
        private bool downloaded = false;

        private DataGridView grid;
        private Button btnOk;
        private Button btnCancel;
        private Button btnDefault;
        private Button btnDownload;
        private Label lbRange;
        private Label lbHelp;
        private Panel pnlInfo;
        private ToolTip toolTip;

        private Font fntUi;
        private Font fntUiBold;
        private Font fntGrid;
        private Font fntHeader;

        /// <summary>
        /// Fixed sizes in pixels; FitToGrid derives the grid and dialog size from them.
        /// </summary>
        private const int COL_SET_WIDTH = 70;
        private const int COL_VALUE_WIDTH = 88;
        private const int ROW_HEIGHT = 28;
        private const int HEADER_HEIGHT = 36;

        public FrmGroupEdit(CData _cData, ListViewItem _activeRow)
        {
            cData = _cData;
            activeRow = _activeRow;
            // The dialog edits the group at cData.ActiveRowIndex, which must be a valid index into
            // AktPrjItems.
            header = cData.AktPrjItems[cData.ActiveRowIndex];

            // Order matters: CollectEntries needs header, and the controls must exist before
            // Translate and FillGrid use them.
            CollectEntries();

            InitializeComponent();
            // A missing or unreadable icon file is ignored and the default icon stays.
            try { Icon = new Icon(cData.GetExecPath() + "App.ico"); }
            catch (Exception) { }
            Translate();
            FillGrid();
        }

        /// <summary>
        /// Finds the parameters of the group: parsed from the ComID range in
        /// the control field of the group entry.
        /// When the range is missing, the invisible rows following the group
        /// entry are taken.
        /// </summary>
        private void CollectEntries()
        {
            int from, to;
            if (ParseRange(header.ControlText, out from, out to))
            {
                // Scans the whole project, not only the rows after the group, so the group entry
                // itself is taken too if its own ComID lies in the range and it is loadable.
                for (int i = 0; i < cData.AktPrjItems.Count; i++)
                {
                    CProjectEntry e = cData.AktPrjItems[i];
                    int id;
                    // Entries whose ComID is not an integer can't fall in a numeric range and are
                    // skipped.
                    if (!int.TryParse(e.ComID, out id)) continue;
                    if (id >= from && id <= to && e.IsLoadable())
                        entries.Add(e);
                }
            }
            else
            {
                // Without a range, the block of invisible rows directly below the group forms the
                // group; the first visible row ends it, while non-loadable rows inside the block
                // are skipped without ending it.
                for (int i = cData.ActiveRowIndex + 1; i < cData.AktPrjItems.Count; i++)
                {
                    CProjectEntry e = cData.AktPrjItems[i];
                    if (!e.Invisible.value)
                        break;
                    if (e.IsLoadable())
                        entries.Add(e);
                }
            }
        }

        /// <summary>
        /// Parses a range out of the control field, e.g. "8900-9000"; several
        /// ranges may be separated by '#' or ',', the first valid one is taken.
        /// Returns false when no valid range is in it.
        /// </summary>
        private static bool ParseRange(string control, out int from, out int to)
        {
            from = 0;
            to = 0;
            if (string.IsNullOrEmpty(control)) return false;
            // Example: "8900-9000#9100-9200" gives 8900 and 9000. A piece like "-5-10" splits into
            // three parts and is skipped, so negative bounds never match, and "9000-8900" is
            // skipped because from exceeds to.
            string[] ranges = control.Split(new char[] { '#', ',' });
            for (int i = 0; i < ranges.Length; i++)
            {
                string[] fromTo = ranges[i].Trim().Split(new char[] { '-' });
                if (fromTo.Length == 2 &&
                    int.TryParse(fromTo[0].Trim(), out from) &&
                    int.TryParse(fromTo[1].Trim(), out to) &&
                    from <= to)
                    return true;
            }
            // TryParse may have set from before a later check failed, so both are reset before
            // reporting failure.
            from = 0;
            to = 0;
            return false;
        }

        /// <summary>
        /// Splits "anr001" into the base name "anr" and the set number "001";
        /// names without a trailing number get an empty set number.
        /// </summary>
        private static void SplitName(string name, out string baseName, out string setNo)
        {
            // Walks back over trailing digits: "anr_012" stops at n=4, giving set number "012"
            // and, after trimming '_', base "anr".
            int n = name.Length;
            while (n > 0 && char.IsDigit(name[n - 1])) n--;
            setNo = name.Substring(n);
            baseName = name.Substring(0, n).TrimEnd(new char[] { '_', '.', ' ' });
            // A name of digits only such as "123", or one like "_1" whose base trims to nothing,
            // becomes its own column with no set number.
            if (baseName == "")
            {
                baseName = name;
                setNo = "";
            }
        }

        /// <summary>
        /// Positions here suit the default 760x590 client size; FitToGrid resizes the grid and
        /// dialog once the rows and columns are known.
        /// </summary>
        private void InitializeComponent()
        {
            grid = new DataGridView();
            btnOk = new Button();
            btnCancel = new Button();
            btnDefault = new Button();
            btnDownload = new Button();
            lbRange = new Label();
            lbHelp = new Label();
            pnlInfo = new Panel();
            toolTip = new ToolTip();

            fntUi = UiFont(9F, FontStyle.Regular);
            fntUiBold = UiFont(9F, FontStyle.Bold);
            fntGrid = UiFont(10.5F, FontStyle.Regular);
            fntHeader = UiFont(10F, FontStyle.Regular);
            ((System.ComponentModel.ISupportInitialize)(grid)).BeginInit();
            this.SuspendLayout();

            this.Font = fntUi;
            this.BackColor = ClrBack;

            // grid
            grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grid.Location = new Point(12, 12);
            grid.Size = new Size(736, 452);
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.AllowUserToOrderColumns = false;
            grid.RowHeadersVisible = false;
            grid.MultiSelect = false;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            grid.BackgroundColor = ClrBack;
            grid.BorderStyle = BorderStyle.None;
            grid.Font = fntGrid;
            grid.GridColor = ClrLine;
            grid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            grid.EnableHeadersVisualStyles = false;
            grid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            grid.ColumnHeadersHeight = HEADER_HEIGHT;
            grid.ColumnHeadersDefaultCellStyle.BackColor = ClrBack;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = ClrHeaderText;
            grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = ClrBack;
            grid.ColumnHeadersDefaultCellStyle.SelectionForeColor = ClrHeaderText;
            grid.ColumnHeadersDefaultCellStyle.Font = fntHeader;
            grid.ColumnHeadersDefaultCellStyle.Padding = new Padding(4, 0, 8, 0);
            grid.DefaultCellStyle.BackColor = ClrBack;
            grid.DefaultCellStyle.ForeColor = SystemColors.WindowText;
            grid.DefaultCellStyle.SelectionBackColor = ClrSelect;
            grid.DefaultCellStyle.SelectionForeColor = SystemColors.WindowText;
            grid.DefaultCellStyle.Padding = new Padding(4, 0, 8, 0);
            grid.RowTemplate.Height = ROW_HEIGHT;
            grid.CellEndEdit += new DataGridViewCellEventHandler(grid_CellEndEdit);
            grid.CurrentCellChanged += new EventHandler(grid_CurrentCellChanged);
            grid.DataError += new DataGridViewDataErrorEventHandler(grid_DataError);

            // info block below the grid: range of the current parameter and its help text
            pnlInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlInfo.Location = new Point(12, 472);
            pnlInfo.Size = new Size(736, 62);
            pnlInfo.BackColor = ClrInfo;
            lbRange.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lbRange.Location = new Point(10, 7);
            lbRange.Size = new Size(716, 18);
            lbRange.Font = fntUiBold;
            lbRange.AutoEllipsis = true;
            lbRange.Text = "";
            lbHelp.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lbHelp.Location = new Point(10, 26);
            lbHelp.Size = new Size(716, 32);
            lbHelp.ForeColor = ClrHeaderText;
            lbHelp.AutoEllipsis = true;
            lbHelp.Text = "";
            pnlInfo.Controls.Add(lbRange);
            pnlInfo.Controls.Add(lbHelp);

            // buttons
            btnDefault.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnDefault.Location = new Point(12, 546);
            btnDefault.Size = new Size(320, 32);
            btnDefault.TextAlign = ContentAlignment.MiddleLeft;
            btnDefault.Text = "SetDefault";
            btnDefault.Click += new EventHandler(btnDefault_Click);

            btnDownload.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnDownload.Location = new Point(432, 546);
            btnDownload.Size = new Size(100, 32);
            btnDownload.Text = "Download";
            btnDownload.Click += new EventHandler(btnDownload_Click);

            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.Location = new Point(540, 546);
            btnOk.Size = new Size(100, 32);
            btnOk.Text = "OK";
            btnOk.Click += new EventHandler(btnOk_Click);

            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new Point(648, 546);
            btnCancel.Size = new Size(100, 32);
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            StyleButton(btnDownload, false);
            StyleButton(btnOk, true);
            StyleButton(btnCancel, false);
            StyleButton(btnDefault, false);
            btnDefault.FlatAppearance.BorderSize = 0;
            btnDefault.BackColor = ClrBack;
            btnDefault.ForeColor = ClrAccent;

            this.ClientSize = new Size(760, 590);
            this.MinimumSize = new Size(600, 420);
            this.Controls.Add(grid);
            this.Controls.Add(pnlInfo);
            this.Controls.Add(btnDefault);
            this.Controls.Add(btnDownload);
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);
            this.CancelButton = btnCancel;
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = header.Name;

            ((System.ComponentModel.ISupportInitialize)(grid)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Replaces the placeholder button texts set in InitializeComponent with translated ones;
        /// the default button also gets its text as a tooltip.
        /// </summary>
        private void Translate()
        {
            this.Text = header.Name;
            btnOk.Text = cData.translationHCS.TranslateText("OK");
            btnCancel.Text = cData.translationHCS.TranslateText("Cancel");
            btnDownload.Text = cData.translationHCS.TranslateText("Download");
            btnDefault.Text = cData.translationHCS.TranslateText("SetDefault");
            toolTip.SetToolTip(btnDefault, cData.translationHCS.TranslateText("SetDefault"));
        }

        /// <summary>
        /// Segoe UI with Tahoma as fallback.
        /// </summary>
        private static Font UiFont(float size, FontStyle style)
        {
            // When Segoe UI is not installed the created font falls back to another family and
            // reports that name, so the comparison detects it and Tahoma is used instead.
            Font f = new Font("Segoe UI", size, style);
            if (f.Name == "Segoe UI")
                return f;
            f.Dispose();
            return new Font("Tahoma", size, style);
        }

        private void StyleButton(Button b, bool primary)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.Font = fntUi;
            b.UseVisualStyleBackColor = false;
            b.FlatAppearance.BorderSize = 1;
            b.FlatAppearance.MouseOverBackColor = primary ? ClrAccentHover : ClrHover;
            b.FlatAppearance.MouseDownBackColor = primary ? ClrAccentHover : ClrSelect;
            // The primary flag is kept in Tag because ApplyButtonColors is also reached from the
            // EnabledChanged handler, which only has the button.
            b.Tag = primary;
            ApplyButtonColors(b);
            // Colors are applied again whenever Enabled changes, so a disabled primary button
            // loses its accent fill and a disabled normal button gets muted text.
            b.EnabledChanged += new EventHandler(button_EnabledChanged);
        }

        private void button_EnabledChanged(object sender, EventArgs e)
        {
            ApplyButtonColors((Button)sender);
        }

        private static void ApplyButtonColors(Button b)
        {
            // btnDefault has its border set to 0 after styling, so neither branch touches it later
            // and it keeps its white back and accent text whether enabled or not.
            if (b.Tag is bool && (bool)b.Tag && b.Enabled)
            {
                b.BackColor = ClrAccent;
                b.ForeColor = Color.White;
                b.FlatAppearance.BorderColor = ClrAccent;
            }
            else if (b.FlatAppearance.BorderSize > 0)
            {
                b.BackColor = ClrBack;
                b.ForeColor = b.Enabled ? SystemColors.ControlText : ClrMuted;
                b.FlatAppearance.BorderColor = ClrButtonBorder;
            }
        }

        #region Grid

        /// <summary>
        /// Runs once from the constructor: assigns every entry a grid row and column, builds
        /// columns and rows, then fills the cells and their baselines. Example: anr001, anr002,
        /// vel001, vel002 give columns anr and vel (grid columns 1 and 2) and rows "001" and "002".
        /// </summary>
        private void FillGrid()
        {
            int count = entries.Count;
            initValues = new string[count];
            valid = new bool[count];
            editable = new bool[count];
            gridRow = new int[count];
            gridCol = new int[count];

            // the sets (Satz 1, Satz 2, ...) stand in single rows...
            List<string> rowKeys = new List<string>();
            List<string> rowLabels = new List<string>();
            // ... the parameters of the group in single columns
            List<string> colNos = new List<string>();
            List<string> colLabels = new List<string>();
            List<string> colUnits = new List<string>();
            // Maps the key "setNo|column" to an entry index; used to detect two entries that would
            // land in the same cell.
            Dictionary<string, int> cellOf = new Dictionary<string, int>();

            for (int i = 0; i < count; i++)
            {
                string baseName;
                string setNo;
                SplitName(entries[i].Name, out baseName, out setNo);

                int col = colNos.IndexOf(baseName);
                if (col < 0)
                {
                    colNos.Add(baseName);
                    // The unit of the first entry with a base name becomes the unit in that
                    // column's header.
                    colUnits.Add(entries[i].Unit);
                    col = colNos.Count - 1;
                }

                // A duplicate, e.g. "anr_1" and "anr1" both giving base "anr" and set "1", gets
                // the row key "#" plus its full name, so it sits alone in a row labeled with that
                // name.
                string rowKey = setNo;
                // a cell that is already taken starts a new row
                if (cellOf.ContainsKey(rowKey + "|" + col.ToString()))
                    rowKey = "#" + entries[i].Name;

                int row = rowKeys.IndexOf(rowKey);
                if (row < 0)
                {
                    // Entries without a set number share the row keyed by an empty string and get
                    // an empty label.
                    rowKeys.Add(rowKey);
                    if (rowKey.StartsWith("#"))
                        rowLabels.Add(entries[i].Name);
                    else
                        rowLabels.Add(setNo == "" ? "" : cData.translationHCS.Text("GroupEditSet", "Set", SET_TEXT, "Jeu") + " " + setNo);
                    row = rowKeys.Count - 1;
                }

                cellOf[rowKey + "|" + col.ToString()] = i;
                gridRow[i] = row;
                // Grid column 0 holds the set labels, so parameter columns are shifted by one.
                gridCol[i] = col + 1;
            }

            // build grid
            grid.Columns.Clear();
            grid.Rows.Clear();
            // Column 0 is read-only and keeps its colors when selected, so it reads as a row
            // header while RowHeadersVisible is off.
            grid.Columns.Add("colSet", "");
            grid.Columns[0].ReadOnly = true;
            grid.Columns[0].Width = COL_SET_WIDTH;
            grid.Columns[0].DefaultCellStyle.BackColor = ClrBack;
            grid.Columns[0].DefaultCellStyle.ForeColor = ClrHeaderText;
            grid.Columns[0].DefaultCellStyle.SelectionBackColor = ClrBack;
            grid.Columns[0].DefaultCellStyle.SelectionForeColor = ClrHeaderText;
            for (int prm = 0; prm < colNos.Count; prm++)
            {
                string header = colNos[prm];
                if (!string.IsNullOrEmpty(colUnits[prm]))
                    header += " [" + colUnits[prm] + "]";
                grid.Columns.Add("col" + prm.ToString(), header);
                grid.Columns[prm + 1].Width = COL_VALUE_WIDTH;
                grid.Columns[prm + 1].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                grid.Columns[prm + 1].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            for (int i = 0; i < grid.Columns.Count; i++)
                grid.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;

            // ToolTips over the parameter headers: the help text
            // (the same text that is shown at the bottom of the dialog)
            for (int i = 0; i < count; i++)
            {
                // Each column gets the help text of its first entry that has one; an entry with
                // empty help leaves the column open for the next.
                int col = gridCol[i];
                if (col > 0 && col < grid.Columns.Count && string.IsNullOrEmpty(grid.Columns[col].ToolTipText))
                    grid.Columns[col].ToolTipText = HelpText(entries[i].Name);
            }

            // Every cell starts as an empty read-only slot with -1 in cellEntry; only cells that
            // receive an entry below are opened, so gaps such as a set with vel but no anr stay
            // gray and can't be edited.
            cellEntry = new int[rowKeys.Count, grid.Columns.Count];
            for (int r = 0; r < rowKeys.Count; r++)
            {
                grid.Rows.Add();
                grid.Rows[r].Cells[0].Value = rowLabels[r];
                for (int col = 0; col < grid.Columns.Count; col++)
                {
                    cellEntry[r, col] = -1;
                    if (col > 0)
                    {
                        grid.Rows[r].Cells[col].ReadOnly = true;
                        grid.Rows[r].Cells[col].Style.BackColor = ClrEmpty;
                        grid.Rows[r].Cells[col].Style.SelectionBackColor = ClrEmpty;
                    }
                }
            }

            // parameters -> cells
            double factor = 0;
            for (int i = 0; i < count; i++)
            {
                CProjectEntry e = entries[i];
                editable[i] = !IsEnumFormat(e.Format);
                // For editable entries the string from FormatEditValue is both the shown value and
                // the baseline IsPending compares against; the number it puts in factor is not
                // used here.
                initValues[i] = editable[i] ? cData.FormatEditValue(e.Value, e.Format, ref factor) : e.Value;
                valid[i] = true;
                cellEntry[gridRow[i], gridCol[i]] = i;

                DataGridViewCell cell = CellOf(i);
                cell.Value = initValues[i];
                cell.ReadOnly = !editable[i];
                // MarkCell sets the normal colors first; entries not yet on the device then get
                // the not-loaded background, which stays until the cell is marked again after an
                // edit, a default or a download.
                MarkCell(i);

                if (!e.NotEdited)
                    cell.Style.BackColor = ClrNotLoaded; // not downloaded to the device yet
            }

            // ShowRange returns at once for an empty group, so this message stays; otherwise
            // selecting the first entry's cell makes the info block show its range.
            if (count == 0)
            {
                lbRange.ForeColor = ClrError;
                lbRange.Text = cData.translationHCS.Text("GroupEditNoParametersFound", "No parameters found in the group (check the ComID range in the DEF).", "Keine Parameter in der Gruppe gefunden (ComID-Bereich in der DEF prüfen).", "Aucun paramètre trouvé dans le groupe (vérifier la plage ComID dans le DEF).");
            }
            else
                grid.CurrentCell = CellOf(0);

            FitToGrid();
            UpdateButtons();
            ShowRange();
        }

        /// <summary>
        /// Fits the grid and the dialog to the size of the content (column
        /// widths are fixed, only the height and the width follow the rows and
        /// columns); a scroll bar is left only when the rows do not fit on the
        /// screen.
        /// </summary>
        private void FitToGrid()
        {
            // Example with 3 parameter columns and 4 rows: width 2 + 70 + 3*88 = 336, height 36 +
            // 4*28 + 2 = 150, frame 8 + 62 + 12 + 32 + 12 = 126.
            int width = 2;
            for (int i = 0; i < grid.Columns.Count; i++)
                width += grid.Columns[i].Width;

            int height = HEADER_HEIGHT + grid.Rows.Count * ROW_HEIGHT + 2;
            int frame = 8 + pnlInfo.Height + 12 + btnOk.Height + 12;
            // The grid may use the screen working area minus the frame, the title bar and fixed
            // margins; taller content is clamped, to no less than 150, and the scroll bar width is
            // added.
            int maxGrid = Screen.FromControl(this).WorkingArea.Height
                - 80 - 12 - frame - SystemInformation.CaptionHeight;
            if (height > maxGrid)
            {
                height = Math.Max(150, maxGrid);
                width += SystemInformation.VerticalScrollBarWidth;
            }

            // Keeps room for the default button and the three right-hand buttons: 320 + 3*108 + 36
            // = 680, so the example's client width is 680 rather than 336 + 24 = 360.
            int minWidth = btnDefault.Width + 3 * (btnOk.Width + 8) + HEADER_HEIGHT;
            this.ClientSize = new Size(Math.Max(width + 24, minWidth), 12 + height + frame);
            grid.Size = new Size(width, height);
            // The minimum size is 600x420 unless the fitted window is smaller, in which case the
            // fitted size is the minimum.
            this.MinimumSize = new Size(Math.Min(this.Width, 600), Math.Min(this.Height, 420));
        }

        private static bool IsEnumFormat(string format)
        {
            // Entries with these format codes are shown read-only and left out of range display,
            // checks and downloads.
            return format == "5" || format == "6" || format == "7" || format == "8";
        }

        private DataGridViewCell CellOf(int index)
        {
            return grid.Rows[gridRow[index]].Cells[gridCol[index]];
        }

        private int CurrentEntry()
        {
            // Returns -1 when no cell is current, for the set label column and for empty slots, so
            // callers clear the info block.
            if (grid.CurrentCell == null) return -1;
            int row = grid.CurrentCell.RowIndex;
            int col = grid.CurrentCell.ColumnIndex;
            if (row < 0 || col < 0 || row >= cellEntry.GetLength(0) || col >= cellEntry.GetLength(1))
                return -1;
            return cellEntry[row, col];
        }

        private void grid_CurrentCellChanged(object sender, EventArgs e)
        {
            ShowRange();
        }

        /// <summary>
        /// Description of one parameter; empty when none is found.
        /// </summary>
        private string HelpText(string name)
        {
            // A description starting with "?" or equal to "not found", or any exception from the
            // lookup, yields an empty text, so tooltips and the help label stay blank.
            try
            {
                string text = cData.GetDescription(name, true);
                if (string.IsNullOrEmpty(text) || text.StartsWith("?") || text == "not found")
                    return "";
                return text;
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// Range and help text of the current parameter.
        /// </summary>
        private void ShowRange()
        {
            if (entries.Count == 0) return;
            int index = CurrentEntry();
            if (index < 0)
            {
                lbRange.Text = "";
                lbHelp.Text = "";
                return;
            }
            CProjectEntry e = entries[index];
            lbHelp.Text = HelpText(e.Name);
            string unit = string.IsNullOrEmpty(e.Unit) ? "" : " " + e.Unit;
            // Builds e.g. "<row label>  ·  <name>:   <min> <unit>  . . .  <max> <unit>"; read-only
            // entries show only row label and name.
            string info = grid.Rows[gridRow[index]].Cells[0].Value + "  ·  " + e.Name;
            if (editable[index])
            {
                double factor = 0;
                info += ":   " + cData.FormatEditValue(e.Min, e.Format, ref factor) + unit +
                    "  . . .  " + cData.FormatEditValue(e.Max, e.Format, ref factor) + unit;
            }
            lbRange.Text = info;
            // The label turns red while the current cell's value is invalid.
            lbRange.ForeColor = valid[index] ? SystemColors.ControlText : ClrError;
        }

        /// <summary>
        /// Checks the value against the range of the parameter;
        /// returns the value in the form it is stored in, so that a change is
        /// detected even when only the input form differed.
        /// </summary>
        private bool CheckValue(int index, string text, out string formatted)
        {
            CProjectEntry e = entries[index];
            formatted = text;
            double number;
            // A comma is taken as decimal separator by turning it into a point, so "1,5" parses as
            // 1.5; text that still isn't a number fails and formatted keeps the raw text.
            if (!double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return false;
            double factor = 0, min = 0, max = 0;
            // The string becomes the cell value, and the number FormatEditValue puts in factor is
            // compared with min and max obtained the same way, both bounds inclusive.
            formatted = cData.FormatEditValue(number.ToString(CultureInfo.InvariantCulture), e.Format, ref factor);
            cData.FormatEditValue(e.Min, e.Format, ref min);
            cData.FormatEditValue(e.Max, e.Format, ref max);
            return factor >= min && factor <= max;
        }

        private void grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            // Only cells mapped to an editable entry are checked; all others are read-only.
            int index = cellEntry[e.RowIndex, e.ColumnIndex];
            if (index < 0 || !editable[index])
                return;

            string formatted;
            // On success the cell shows the formatted text, so retyping the baseline in another
            // form is not pending; on failure the typed text stays and is marked red.
            if (CheckValue(index, CellText(index), out formatted))
            {
                valid[index] = true;
                CellOf(index).Value = formatted;
            }
            else
                valid[index] = false;
            MarkCell(index);
            UpdateButtons();
            ShowRange();
        }

        private void grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Keeps the grid from throwing on a data error; values are checked in CellEndEdit
            // instead.
            e.ThrowException = false;
        }

        private void MarkCell(int index)
        {
            DataGridViewCell cell = CellOf(index);
            if (!valid[index])
            {
                cell.Style.ForeColor = ClrError;
                cell.Style.BackColor = ClrErrorBack;
                cell.Style.SelectionForeColor = ClrError;
                return;
            }
            bool pending = IsPending(index);
            // a zero value is shown in gray
            Color color = SystemColors.WindowText;
            // Read-only entries and unchanged zero values get muted text; a pending zero keeps
            // normal text so the edit stays visible.
            if (!editable[index] || (!pending && IsZero(CellText(index))))
                color = ClrMuted;
            cell.Style.ForeColor = color;
            cell.Style.SelectionForeColor = SystemColors.WindowText;
            cell.Style.BackColor = pending ? ClrPending : ClrBack;
        }

        private static bool IsZero(string text)
        {
            double v;
            return double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float,
                CultureInfo.InvariantCulture, out v) && v == 0;
        }

        private bool IsPending(int index)
        {
            // Plain string comparison with the baseline, which works because CheckValue stores
            // edits in the same formatted form.
            return CellText(index) != initValues[index];
        }

        private string CellText(int index)
        {
            object v = CellOf(index).Value;
            return v == null ? "" : v.ToString();
        }

        private bool AllValid()
        {
            // True for an empty group, so OK stays enabled then.
            for (int i = 0; i < valid.Length; i++)
                if (!valid[i]) return false;
            return true;
        }

        private void UpdateButtons()
        {
            bool canDownload = AllValid();
            btnOk.Enabled = canDownload;
            // Download also needs at least one entry, while OK can still close an empty dialog.
            btnDownload.Enabled = canDownload && entries.Count > 0;
        }

        private void btnDefault_Click(object sender, EventArgs e)
        {
            // Commits a cell still being edited before the values are replaced.
            grid.EndEdit();
            for (int i = 0; i < entries.Count; i++)
            {
                if (!editable[i]) continue;
                string defValue = GetDefaultValue(entries[i]);
                // Entries without a default in a matching configuration keep their current value.
                if (defValue == null) continue;
                double factor = 0;
                CellOf(i).Value = cData.FormatEditValue(defValue, entries[i].Format, ref factor);
                string formatted;
                // A default outside the entry's min..max is marked invalid and blocks OK and
                // Download like a typed value.
                valid[i] = CheckValue(i, CellText(i), out formatted);
                MarkCell(i);
            }
            UpdateButtons();
            ShowRange();
        }

        private string GetDefaultValue(CProjectEntry entry)
        {
            for (int i = 0; i < cData.DefaultKonfig.Entrys.Count; i++)
            {
                // Only default configurations with the version of the selected active
                // configuration and the same device type are searched; the first entry with equal
                // ComID and name supplies the value, and null means none matched.
                if (cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].Version == cData.DefaultKonfig.Entrys[i].Version &&
                    cData.Type == cData.DefaultKonfig.Entrys[i].device.Type)
                {
                    List<CProjectEntry> prmItems = cData.DefaultKonfig.Entrys[i].projectItems;
                    for (int y = 0; y < prmItems.Count; y++)
                        if (prmItems[y].ComID == entry.ComID && prmItems[y].Name == entry.Name)
                            return prmItems[y].Value;
                }
            }
            return null;
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            // Commits a pending cell edit so it is checked and downloaded.
            grid.EndEdit();
            if (!AllValid()) return;

            Cursor.Current = Cursors.WaitCursor;
            btnDownload.Enabled = false;
            btnOk.Enabled = false;
            // Waits until no other online request is running, at most 5 s, then claims the flag;
            // this blocks the UI thread while waiting.
            for (int waited = 0; cData.OnlineRequest && waited < 5000; waited += 50)
                Thread.Sleep(50);
            // After at most 100 waits of 50 ms the flag is taken even if the other request is
            // still running.
            cData.OnlineRequest = true;
            bool downOK = true;
            int failed = -1;
            bool initOK = false;
            try
            {
                // A link is opened only when not already online and not simulating, and only then
                // closed in finally; if opening fails, the return still runs finally, which frees
                // the flag and re-enables the buttons, and no message is shown.
                if (!cData.OnlineModus && !cData.Simulate)
                {
                    initOK = cData.Comm.InitComm(this);
                    if (!initOK) return;
                }

                // only edited values and values not downloaded yet
                for (int i = 0; i < entries.Count; i++)
                {
                    if (!editable[i]) continue;
                    // Skips values equal to the baseline that are already on the device; an entry
                    // not yet downloaded is sent even when unchanged.
                    if (!IsPending(i) && entries[i].NotEdited) continue;
                    downOK = cData.Comm.DownloadParameter(entries[i].ComID, CellText(i), entries[i].Format, false, true);
                    // Stops at the first failure; entries sent before it keep their new baseline,
                    // so a retry sends only the rest.
                    if (!downOK)
                    {
                        failed = i;
                        break;
                    }
                    // downloaded
                    initValues[i] = CellText(i);
                    // The sent text becomes the entry's value and the entry is flagged as
                    // downloaded.
                    entries[i].Value = initValues[i];
                    entries[i].NotEdited = true;
                    // Remembers that the device changed, for OK and Cancel.
                    downloaded = true;
                    MarkCell(i);
                }
            }
            finally
            {
                if (initOK)
                    cData.Comm.ExitComm();
                cData.OnlineRequest = false;
                Cursor.Current = Cursors.Default;
                UpdateButtons();
            }

            // The error names the first entry that failed.
            if (failed >= 0)
            {
                string msg = cData.translationHCS.TranslateText("Error") + ": " + entries[failed].Name + " (ComID " + entries[failed].ComID + ")";
                MessageBox.Show(this, msg, cData.translationHCS.TranslateText("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region OK / Cancel

        private void btnOk_Click(object sender, EventArgs e)
        {
            grid.EndEdit();
            // Closing with OK is refused while any cell is invalid.
            if (!AllValid()) return;

            bool changed = false;
            bool allLoaded = true;
            for (int i = 0; i < entries.Count; i++)
            {
                if (!editable[i]) continue;
                // Pending edits are stored in the entry but flagged as not downloaded; Download is
                // still needed to reach the device.
                if (IsPending(i))
                {
                    // edited here, to be written to the device with Download
                    entries[i].Value = CellText(i);
                    entries[i].NotEdited = false;
                    changed = true;
                }
                // Any editable entry left not downloaded, edited now or earlier, makes the whole
                // group count as not loaded.
                if (!entries[i].NotEdited)
                    allLoaded = false;
            }
            // The group row is updated only when this dialog changed something; otherwise its
            // state and the store flag stay as they were.
            if (changed || downloaded)
            {
                header.NotEdited = allLoaded;
                cData.ViewRowAttribute(activeRow, allLoaded, false);
                cData.storeNecessary = true;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel drops edits that were not downloaded, but values already sent changed the
            // entries, so the project still has to be stored; the group row's state is not updated
            // here.
            if (downloaded)
                cData.storeNecessary = true;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion
    }
}
