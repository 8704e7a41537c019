/*
 * Shows the plotter's Y axes in a ListView and lets the user edit each axis's decimals, min, max
 * and unit directly in the cells, duplicate or delete the selected axis, reset everything to
 * defaults, or open a detail dialog for one axis. The constructor takes its plotter and data
 * objects from the owning PlotterForm, then builds the extra buttons and the inline editor, then
 * translates the captions; the rows themselves are first filled on Load. Each row's Tag holds its
 * index into cData.axisItems, and that index, not the row position, links a row back to its axis.
 * After edits, duplication, deletion, reset and the detail dialog, the list is rebuilt from the
 * axis array, and axis changes are pushed to the plot through AfterAxisChange.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DormeVex.Data;
using DormeVex.Forms.Graph;

#endregion

namespace DormeVex.Forms
{
	/// <summary>
	/// Einstellungen der Y-Achsen
	/// </summary>
	public class AxisSettings : Form
	{
		private PlotterForm plotterForm;
		private Plotter plotter;
		/// <summary>
		/// Shared data holding axisItems and the translation object, taken from the owning form in
		/// the constructor.
		/// </summary>
		private CData cData;
        private readonly Button btnDup = new Button();
        private readonly Button btnDel = new Button();
        private readonly Button btnDefault = new Button();
        private readonly ColumnHeader colChannels = new ColumnHeader();
        private readonly TextBox tbEdit = new TextBox();
        /// <summary>
        /// Row currently being edited inline, or null when no editor is open.
        /// </summary>
        private ListViewItem editItem = null;
        /// <summary>
        /// Sub-item column being edited (1 to 4), or -1 when no editor is open.
        /// </summary>
        private int editCol = -1;
        /// <summary>
        /// Re-entrancy guard for EndEdit: closing the editor hides the text box and focuses the
        /// list, which can raise tbEdit.Leave and call EndEdit again; while this is set, the nested
        /// call returns true at once.
        /// </summary>
        private bool ending = false;
		private System.Windows.Forms.ListView lVAxisSettings;
		private System.Windows.Forms.ColumnHeader Decimals;
		private System.Windows.Forms.ColumnHeader Min;
		private System.Windows.Forms.ColumnHeader Max;
		private System.Windows.Forms.Button btnEdit;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.ColumnHeader Unit;
		private System.Windows.Forms.ColumnHeader Number;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Konstruktoren und Destruktoren
		/// <summary>
		/// Konstruktor
		/// </summary>
		public AxisSettings(PlotterForm _plotterForm)
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
			plotterForm = _plotterForm;
			plotter = _plotterForm.plotter;
			cData = plotterForm.cData;

			// Fits the client height to the bottom of the Close button plus an 8 px margin; Load
			// resizes the form again once the rows are known.
			ClientSize = new Size(ClientSize.Width, btnClose.Location.Y + btnClose.Height + 8);
			// Replaces the designer's FixedDialog border so the list can be enlarged by resizing.
			this.FormBorderStyle = FormBorderStyle.Sizable;
            Icon icon = new Icon(cData.GetExecPath() + "App.ico");
			this.Icon = icon;

            // Buttons and the Channels column are set up before Translate, whose call to the
            // selection handler also sets the Enabled state of the duplicate and delete buttons.
            InitAxisButtons();
            Translate();
        }
        /// <summary>
        /// Looks up a text by key with English, German and French fallbacks; if the lookup throws,
        /// the German text is used.
        /// </summary>
        private string T(string key, string en, string de, string fr)
        {
            try
            {
                return cData.translationZENMEZO.Text(key, en, de, fr);
            }
            catch (System.Exception)
            {
                return de;
            }
        }

        #endregion

        #region Achsen anlegen / duplizieren / loeschen

        /// <summary>
        /// Adds the Channels column, replaces the Edit button with three new buttons in the same
        /// row, and wires the inline cell editor.
        /// </summary>
        private void InitAxisButtons()
        {
            colChannels.Text = T("AxisColChannels", "Channels", "Kanäle", "Canaux");
            colChannels.Width = 230;
            // Added after the five designer columns, so it becomes column 5, which the inline
            // editor treats as read-only.
            lVAxisSettings.Columns.Add(colChannels);   // letzte Spalte nach rechts

            lVAxisSettings.MultiSelect = false;        // einzelselektion fuer duplizieren
            lVAxisSettings.FullRowSelect = true;
            lVAxisSettings.HideSelection = false;

            int y = btnEdit.Location.Y;                // neue Buttons in der Zeile von Edit und Close

            // Only the button is hidden; double-clicking a row still opens the detail dialog
            // through btnEdit_Click.
            btnEdit.Visible = false;

            // Buttons are laid out left to right with 6 px gaps; with btnEdit.Left = 12 this gives
            // Duplicate 12–132, Delete 138–248 and Reset 254–414.
            SetupButton(btnDup, T("AxisDuplicate", "Duplicate axis", "Achse duplizieren", "Dupliquer l'axe"), btnEdit.Left, y, 120);
            SetupButton(btnDel, T("AxisDelete", "Delete axis", "Achse löschen", "Supprimer l'axe"), btnDup.Right + 6, y, 110);
            SetupButton(btnDefault, T("AxisAllDefault", "Reset all to default", "Alles auf Grundeinstellung", "Tout réinitialiser"), btnDel.Right + 6, y, 160);

            btnDup.Click += (s, e) => { DuplicateSelected(); };
            btnDel.Click += (s, e) => { DeleteSelected(); };
            // The list is rebuilt only when ResetOsziToDefault returns true.
            btnDefault.Click += (s, e) => { if (plotterForm.ResetOsziToDefault(this)) FillChannelList(); };

            Controls.Add(btnDup);
            Controls.Add(btnDel);
            Controls.Add(btnDefault);

            // Inline-Editieren der Messwerte-Tabelle (direkt wie in Excel)
            lVAxisSettings.MouseUp += new MouseEventHandler(lVAxisSettings_MouseUp);
            tbEdit.Visible = false;
            tbEdit.BorderStyle = BorderStyle.FixedSingle;
            tbEdit.KeyDown += new KeyEventHandler(tbEdit_KeyDown);
            // Marks Tab, Return and Escape as input keys so they reach tbEdit_KeyDown instead of
            // being handled as dialog navigation keys.
            tbEdit.PreviewKeyDown += (s, e) => {
                if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape) e.IsInputKey = true;
            };
            // Losing focus commits the value; an invalid value keeps the editor open.
            tbEdit.Leave += (s, e) => { EndEdit(true); };
            // The text box is a child of the list, so its bounds share the list's client
            // coordinates with SubItem.Bounds.
            lVAxisSettings.Controls.Add(tbEdit);
            // Resizing a column closes the editor, since its bounds would no longer match the
            // cell.
            lVAxisSettings.ColumnWidthChanging += (s, e) => { EndEdit(true); };
        }

        /// <summary>
        /// New buttons take btnEdit's height and are anchored bottom-left like it.
        /// </summary>
        private void SetupButton(Button b, string text, int x, int y, int w)
        {
            b.Text = text;
            b.Location = new Point(x, y);
            b.Size = new Size(w, btnEdit.Height);
            b.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        }

        /// <summary>
        /// Returns the axisItems index stored in the selected row's Tag, or -1 when nothing is
        /// selected; this can differ from the row position because the digital axis has no row.
        /// </summary>
        private int SelectedAxis()
        {
            if (lVAxisSettings.SelectedItems.Count == 0) return -1;
            return (int)lVAxisSettings.SelectedItems[0].Tag;
        }

        /// <summary>
        /// Finds the row by its Tag; with MultiSelect off, selecting it replaces any earlier
        /// selection.
        /// </summary>
        private void SelectAxis(int index)
        {
            foreach (ListViewItem it in lVAxisSettings.Items)
            {
                if ((int)it.Tag == index)
                {
                    it.Selected = true;
                    it.EnsureVisible();
                }
            }
        }

        /// <summary>
        /// Pushes an axis change to the plotter settings list and legend, then redraws the plot.
        /// </summary>
        private void AfterAxisChange()
        {
            plotterForm.plotterSettings.FillChannelList(false);
            plotterForm.plotterSettings.SetLegendText();
            plotter.Refresh();
        }

        /// <summary>
        /// Duplicates the selected axis; a negative result from DuplicateAxis means nothing was
        /// added and nothing is refreshed.
        /// </summary>
        private void DuplicateSelected()
        {
            int index = SelectedAxis();
            if (index < 0) return;
            int newIndex = plotterForm.plotterSettings.DuplicateAxis(index);
            if (newIndex < 0) return;
            AfterAxisChange();
            FillChannelList();
            SelectAxis(newIndex);
            // sofort in den Editiermodus der kopierten Achse
            foreach (ListViewItem it in lVAxisSettings.Items)
            {
                // Opens the editor on column 3 (Max) of the new copy.
                if ((int)it.Tag == newIndex) BeginEdit(it, 3);
            }
        }
        #endregion

        #region Inline-Editieren (direkt in der Zelle wie in Excel)

        private void lVAxisSettings_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            ListViewHitTestInfo info = lVAxisSettings.HitTest(e.Location);
            if (info.Item == null || info.SubItem == null) return;
            int col = info.Item.SubItems.IndexOf(info.SubItem);
            // Only a left click on columns 1 to 4 opens the editor.
            if (col < 1 || col > 4) return;      // 0=Nummer, 5=Kanäle: nicht editierbar
            BeginEdit(info.Item, col);
        }

        private void BeginEdit(ListViewItem it, int col)
        {
            // Commits any editor that is already open before starting a new one.
            EndEdit(true);
            if (it == null || col < 1 || col > 4) return;
            editItem = it;
            editCol = col;
            Rectangle sub = it.SubItems[col].Bounds;
            // The editor is no wider than the column, but at least 40 px wide.
            int w = Math.Min(sub.Width, lVAxisSettings.Columns[col].Width);
            tbEdit.Bounds = new Rectangle(sub.X, sub.Y, Math.Max(w, 40), sub.Height);
            tbEdit.TextAlign = (col == 4) ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            YAxisItem axis = cData.axisItems[(int)it.Tag];
            // Min and max are shown with up to six decimals in the current culture, e.g. 2.5
            // becomes "2,5" under a German culture.
            if (col == 1) tbEdit.Text = axis.decimals.ToString();
            else if (col == 2) tbEdit.Text = axis.min.ToString("0.######", System.Globalization.CultureInfo.CurrentCulture);
            else if (col == 3) tbEdit.Text = axis.max.ToString("0.######", System.Globalization.CultureInfo.CurrentCulture);
            else tbEdit.Text = axis.unit;
            tbEdit.BackColor = SystemColors.Window;
            tbEdit.Visible = true;
            tbEdit.BringToFront();
            tbEdit.Focus();
            tbEdit.SelectAll();
        }

        /// <summary>
        /// Parses with the current culture first, then with the invariant culture after turning
        /// commas into dots. Under a German culture "1.5" fails the first try, since
        /// NumberStyles.Float allows no group separators, and succeeds as 1.5 on the second; under
        /// an English culture "1,5" fails first and then parses as 1.5.
        /// </summary>
        private static bool ParseValue(string text, out double v)
        {
            text = text.Trim();
            if (double.TryParse(text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.CurrentCulture, out v)) return true;
            // auch "." als Dezimaltrenner akzeptieren
            return double.TryParse(text.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out v);
        }

        /// <summary>
        /// Aktiven Editor schliessen. Bei ungueltigem Wert wird NICHT geschlossen
        /// (die Zelle wird rot markiert, Wert bleibt zum Korrigieren stehen).
        /// </summary>
        private bool EndEdit(bool commit)
        {
            if (editItem == null || ending) return true;
            ending = true;
            try
            {
                // The axis index is read before editItem is cleared so the row can be reselected
                // after the list is rebuilt.
                int index = (int)editItem.Tag;
                if (commit)
                {
                    YAxisItem axis = cData.axisItems[index];
                    bool ok = true;
                    double v;
                    if (editCol == 1)
                    {
                        int dec;
                        // Decimals must be a whole number from 0 to 6.
                        ok = int.TryParse(tbEdit.Text.Trim(), out dec) && dec >= 0 && dec <= 6;
                        if (ok) axis.decimals = dec;
                    }
                    else if (editCol == 2)
                    {
                        // Min must be strictly below the current max, and max strictly above the
                        // current min; with min 0 and max 10, entering 10 as min is rejected.
                        ok = ParseValue(tbEdit.Text, out v) && v < axis.max;
                        if (ok) axis.min = v;
                    }
                    else if (editCol == 3)
                    {
                        ok = ParseValue(tbEdit.Text, out v) && v > axis.min;
                        if (ok) axis.max = v;
                    }
                    else
                    {
                        // The unit is accepted as typed, only trimmed.
                        axis.unit = tbEdit.Text.Trim();
                    }
                    // An invalid value turns the cell red, beeps and leaves the editor open for
                    // correction; the finally block still clears the guard.
                    if (!ok)
                    {
                        tbEdit.BackColor = Color.MistyRose;
                        System.Media.SystemSounds.Beep.Play();
                        return false;
                    }
                    // A committed value also becomes the pre-zoom range, and zoomVirgin is set to
                    // true.
                    axis.minBeforeZoom = axis.min;
                    axis.maxBeforeZoom = axis.max;
                    axis.zoomVirgin = true;
                    // Channel ranges are recomputed before the plot is rescaled.
                    cData.FillChannelMinMax();
                    AfterAxisChange();   // Kurvengrafik neu skalieren
                }
                // Both commit and cancel hide the editor, rebuild the rows and reselect the axis
                // by its index.
                tbEdit.Visible = false;
                editItem = null;
                editCol = -1;
                FillChannelList();
                SelectAxis(index);
                // Moving focus to the list can raise tbEdit.Leave; the ending guard turns that
                // nested EndEdit into a no-op.
                lVAxisSettings.Focus();
                return true;
            }
            finally
            {
                ending = false;
            }
        }

        private void tbEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape discards the edit; Return commits it.
            if (e.KeyCode == Keys.Escape)
            {
                EndEdit(false);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Return)
            {
                EndEdit(true);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Tab)
            {
                // Row and target column are taken before EndEdit clears editItem and editCol.
                // Shift+Tab from Min (2) moves to Decimals (1); Tab from Unit (4) gives 5, so the
                // editor only closes. A failed commit keeps the editor where it is.
                int idx = (editItem != null) ? (int)editItem.Tag : -1;
                int col = editCol + (e.Shift ? -1 : 1);
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (!EndEdit(true) || idx < 0 || col < 1 || col > 4) return;
                foreach (ListViewItem it in lVAxisSettings.Items)
                {
                    // The rows were rebuilt by EndEdit, so the row is found again by its Tag.
                    if ((int)it.Tag == idx) BeginEdit(it, col);
                }
            }
        }

        /// <summary>
        /// An axis still used by channels is not deleted; the user is told which channels use it.
        /// </summary>
        private void DeleteSelected()
        {
            int index = SelectedAxis();
            if (index < 0) return;
            string inUse = plotterForm.plotterSettings.AxisChannels(index);
            if (inUse.Length > 0)
            {
                MessageBox.Show(this, string.Format(
                    T("AxisDeleteInUse", "The axis is still used by: {0}. Assign these channels to another axis first.",
                      "Die Achse wird noch verwendet von: {0}. Diese Kanäle zuerst einer anderen Achse zuordnen.",
                      "L'axe est encore utilisé par : {0}. Affectez d'abord ces canaux à un autre axe."), inUse),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The list is refreshed only when DeleteAxis reports success.
            if (!plotterForm.plotterSettings.DeleteAxis(index)) return;
            AfterAxisChange();
            FillChannelList();
        }
        #endregion

        #region GUI
        /// <summary>
        /// GUI - Uebersetzen
        /// </summary>
        public void Translate()
        {
			// Each caption is passed through TranslateText using its current text as the key.
			this.Text = cData.translationZENMEZO.TranslateText(this.Text);
			this.btnClose.Text = cData.translationZENMEZO.TranslateText(this.btnClose.Text); 
			this.Number.Text = cData.translationZENMEZO.TranslateText(this.Number.Text);
			this.Decimals.Text = cData.translationZENMEZO.TranslateText(this.Decimals.Text);
			this.Min.Text = cData.translationZENMEZO.TranslateText(this.Min.Text);
			this.Max.Text = cData.translationZENMEZO.TranslateText(this.Max.Text);
			this.Unit.Text = cData.translationZENMEZO.TranslateText(this.Unit.Text);

			// Selects the first row when there is one, then the selection handler updates button
			// states and the Edit caption.
			if(lVAxisSettings.Items.Count > 0)
			{
				lVAxisSettings.Items[0].Selected = true;
			}
			// Edit-Button aufrischen
			lVAxis_SelectedIndexChanged(null, null);
		}
        #endregion

        #region Windows Form-Designer generierter Code
        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null) 
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
			this.lVAxisSettings = new System.Windows.Forms.ListView();
			this.Number = new System.Windows.Forms.ColumnHeader();
			this.Decimals = new System.Windows.Forms.ColumnHeader();
			this.Min = new System.Windows.Forms.ColumnHeader();
			this.Max = new System.Windows.Forms.ColumnHeader();
			this.Unit = new System.Windows.Forms.ColumnHeader();
			this.btnEdit = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lVAxisSettings
			// 
			this.lVAxisSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lVAxisSettings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                             this.Number,
                                                                                             this.Decimals,
                                                                                             this.Min,
                                                                                             this.Max,
                                                                                             this.Unit});
			this.lVAxisSettings.FullRowSelect = true;
			this.lVAxisSettings.GridLines = true;
			this.lVAxisSettings.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lVAxisSettings.HideSelection = false;
			this.lVAxisSettings.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.lVAxisSettings.Location = new System.Drawing.Point(12, 15);
			this.lVAxisSettings.MultiSelect = false;
			this.lVAxisSettings.Name = "lVAxisSettings";
			this.lVAxisSettings.Size = new System.Drawing.Size(345, 178);
			this.lVAxisSettings.TabIndex = 153;
			this.lVAxisSettings.UseCompatibleStateImageBehavior = false;
			this.lVAxisSettings.View = System.Windows.Forms.View.Details;
			this.lVAxisSettings.SelectedIndexChanged += new System.EventHandler(this.lVAxis_SelectedIndexChanged);
			this.lVAxisSettings.DoubleClick += new System.EventHandler(this.btnEdit_Click);
			// 
			// Number
			// 
			this.Number.Text = "No.";
			this.Number.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Number.Width = 40;
			// 
			// Decimals
			// 
			this.Decimals.Text = "Dec.";
			this.Decimals.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Decimals.Width = 40;
			// 
			// Min
			// 
			this.Min.Text = "Min.";
			this.Min.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Min.Width = 100;
			// 
			// Max
			// 
			this.Max.Text = "Max.";
			this.Max.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Max.Width = 100;
			// 
			// Unit
			// 
			this.Unit.Text = "Unit";
			this.Unit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// btnEdit
			// 
			this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnEdit.Location = new System.Drawing.Point(12, 205);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(140, 23);
			this.btnEdit.TabIndex = 154;
			this.btnEdit.Text = "EditAxis";
			this.btnEdit.UseVisualStyleBackColor = true;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(272, 205);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(85, 23);
			this.btnClose.TabIndex = 155;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			// 
			// AxisSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(369, 237);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.lVAxisSettings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(314, 180);
			this.Name = "AxisSettings";
			this.ShowInTaskbar = false;
			this.Text = "Y-Axis";
			this.Load += new System.EventHandler(this.AxisSettings_Load);
			this.ResumeLayout(false);

        }
        #endregion
       
        #region EventHandler
        /// <summary>
        /// Ausgewaehlte Achse bearbeiten
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
			// Opens the modal detail dialog for the axis in the selected row's Tag and rebuilds
			// the list afterwards, whatever the dialog returns.
			ListView.SelectedListViewItemCollection selItems = lVAxisSettings.SelectedItems;
			if(selItems.Count == 0) return;

            int index = (int)selItems[0].Tag;
			YAxisSettings ySettings = new YAxisSettings(index, plotter, cData);
			ySettings.ShowDialog(this);
            FillChannelList();
		}

		/// <summary>
		/// Listviewindex geändert
		/// </summary>
		private void lVAxis_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListView.SelectedListViewItemCollection selItems = lVAxisSettings.SelectedItems;
			// The three buttons are enabled only while a row is selected.
			btnEdit.Enabled = selItems.Count != 0;
            btnDup.Enabled = btnEdit.Enabled;
            btnDel.Enabled = btnEdit.Enabled;
			string strTmp = cData.translationZENMEZO.TranslateText("EditAxis");
			if(btnEdit.Enabled)
			{
				// Caption is the translated "EditAxis" followed by the selected axis's name, or by
				// "-" without a selection.
				this.btnEdit.Text = strTmp + "  " + selItems[0].Text;
			}
			else
			{
				this.btnEdit.Text = strTmp +"  -";
			}

		}

        /// <summary>
        /// EventHandler Form geladen
        /// </summary>
		private void AxisSettings_Load(object sender, EventArgs e)
		{
            FillChannelList();
            // Height allows 18 px per row for at least four rows plus one spare, plus 50; with 5
            // rows that is 18 × 6 + 50 = 158, giving a client height of 190.
            int h = 18 * Math.Max(4, lVAxisSettings.Items.Count + 1) + 50;
            // Width grows, if needed, to fit the Reset button, the Close button and an 18 px
            // margin.
            ClientSize = new Size(Math.Max(ClientSize.Width, btnDefault.Right + btnClose.Width + 18), h + 32);
		}        
        #endregion
        /// <summary>
        /// Füllen der Listview mit Kanalen
        /// </summary>
        private void FillChannelList()
        {
            // Rebuilds every row from axisItems, so the selection is lost; callers reselect by
            // index where needed.
            lVAxisSettings.Items.Clear();
            for (int index = 0; index < cData.axisItems.Length; index++)
            {
                // digitale Kanaele liegen auf einer versteckten Achse - nicht anzeigen
                if (cData.axisItems[index].AxisName == "DigitalAxisName") continue;
                
                ListViewItem item = new ListViewItem(cData.axisItems[index].AxisName);
                item.Tag = index;
                // Lets each sub-item keep its own style instead of the row's.
                item.UseItemStyleForSubItems = false;
                
                item.SubItems.Add(cData.axisItems[index].decimals.ToString());
                // Builds the number format from the axis's decimals; with decimals 2 it is
                // "{0:F2}", so a min of 1.5 shows as "1.50".
                string str = "{0:F" + cData.axisItems[index].decimals.ToString() + "}";
                item.SubItems.Add(String.Format(str, cData.axisItems[index].min));
                item.SubItems.Add(String.Format(str, cData.axisItems[index].max));
                item.SubItems.Add(cData.axisItems[index].unit);
                // Kanaele dieser Achse
                string channels = plotterForm.plotterSettings.AxisChannels(index);
                // Shows "-" when no channel uses the axis.
                item.SubItems.Add(channels.Length > 0 ? channels : "-");

                this.lVAxisSettings.Items.Add(item);
            }
        }		
    }
}
