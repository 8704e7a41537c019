namespace DormeVex.Controls
{
    using System;
    using System.Text;
    using System.Windows.Forms;
    using DormeVex.Data;

    /// <summary>
    /// List of the program build and the device definitions with the versions of their DEF and
    /// TXT files, as VersionHandler computes them.
    /// </summary>
    public class UCVersionList : UserControl
    {
        #region Private Datenmember
        private CData cData = null;
        private ListView lVVersion;
        private ColumnHeader chType;
        private ColumnHeader chVersionDEF;
        private ColumnHeader chVersionTXT;
        #endregion

        #region Constructor
        public UCVersionList()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Program data; setting it fills the list, so it must be set before the list is shown.
        /// </summary>
        public CData CHcsData
        {
            get { return this.cData; }
            set
            {
                this.cData = value;
                this.FillList();
            }
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Ctrl+C (control pressed and key 'c' or 'C' / Keys.C) copies all rows to the clipboard,
        /// one line per row with the columns separated by tabs.
        /// </summary>
        public void CopyToClipboard(bool control, int key)
        {
            if (!control || (key != 'c' && key != 'C')) return;
            StringBuilder sb = new StringBuilder();
            foreach (ListViewItem item in this.lVVersion.Items)
            {
                for (int i = 0; i < item.SubItems.Count; i++)
                {
                    if (i > 0) sb.Append('\t');
                    sb.Append(item.SubItems[i].Text);
                }
                sb.Append("\r\n");
            }
            if (sb.Length > 0) Clipboard.SetText(sb.ToString());
        }
        #endregion

        #region private Methods
        private void FillList()
        {
            this.lVVersion.Items.Clear();
            if (this.cData == null) return;
            this.chType.Text = this.cData.translationHCS.TranslateText("Type");
            this.chVersionDEF.Text = this.cData.translationHCS.TranslateText("VersionDEF");
            this.chVersionTXT.Text = this.cData.translationHCS.TranslateText("VersionTXT");
            VersionHandler versionHandler = new VersionHandler();
            versionHandler.InitVersionInfo(this.cData);
            versionHandler.AddItemsToList(this.lVVersion);
        }
        #endregion

        #region Overrides
        protected override void OnContextMenuChanged(EventArgs e)
        {
            base.OnContextMenuChanged(e);
            // On Mono the context menu of the control does not open over the list, so the list
            // gets the same menu.
            this.lVVersion.ContextMenu = this.ContextMenu;
        }
        #endregion

        #region EventHandler
        private void lVVersion_KeyDown(object sender, KeyEventArgs e)
        {
            this.CopyToClipboard(e.Control, e.KeyValue);
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.lVVersion = new System.Windows.Forms.ListView();
            this.chType = new System.Windows.Forms.ColumnHeader();
            this.chVersionDEF = new System.Windows.Forms.ColumnHeader();
            this.chVersionTXT = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lVVersion
            // 
            this.lVVersion.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.chType,
                this.chVersionDEF,
                this.chVersionTXT});
            this.lVVersion.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lVVersion.FullRowSelect = true;
            this.lVVersion.GridLines = true;
            this.lVVersion.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lVVersion.MultiSelect = false;
            this.lVVersion.Name = "lVVersion";
            this.lVVersion.TabIndex = 0;
            this.lVVersion.View = System.Windows.Forms.View.Details;
            this.lVVersion.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lVVersion_KeyDown);
            // 
            // chType
            // 
            this.chType.Text = "Type";
            this.chType.Width = 110;
            // 
            // chVersionDEF
            // 
            this.chVersionDEF.Text = "VersionDEF";
            this.chVersionDEF.Width = 125;
            // 
            // chVersionTXT
            // 
            this.chVersionTXT.Text = "VersionTXT";
            this.chVersionTXT.Width = 125;
            // 
            // UCVersionList
            // 
            this.Controls.Add(this.lVVersion);
            this.Name = "UCVersionList";
            this.Size = new System.Drawing.Size(374, 280);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
