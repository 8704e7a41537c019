/*
 * Collects version rows for the DEF and TXT files in the startup folder and fills a ListView with
 * them. InitVersionInfo must run first: it creates one VersionData per DEF file, then one per TXT
 * file that has no DEF partner, plus a separate entry for the translation text. AddItemsToList
 * then writes a Build row followed by one row per collected entry.
 */
namespace DormeVex.Controls
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DormeVex.Data;

    /// <summary>
    /// Dieser Datentyp händelt die Aktionen die mit der Anzeige der Versionsangaben
    /// zu tun haben.
    /// </summary>
    public class VersionHandler
    {
        #region private Datenmember

        /// <summary>
        /// Array, daß die Versionsdaten enthält
        /// </summary>
        private VersionData[] versionData = null;
        /// <summary>
        /// Konfigurationsobjekt
        /// </summary>
        private CData cData = null;
        /// <summary>
        /// Transparenzdatei
        /// </summary>
        private VersionData transPar = new VersionData();
        #endregion

        #region Klasse LibWrap
        /// <summary>
        /// Kernel32 file search imports that fill a FindData record in place.
        /// </summary>
        public class LibWrap
        {
            [DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
            public static extern IntPtr FindFirstFile(string fileName, [In, Out] FindData findFileData);

            [DllImport("Kernel32.dll", CharSet=CharSet.Auto)]
            public static extern bool FindNextFile(IntPtr hFindFile, [In, Out] FindData findFileData);
        }
        #endregion

        #region Klasse FindData
        /// <summary>
        /// Sequential, auto-charset layout passed to the Kernel32 find calls; VersionData reads
        /// only fileName from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public class FindData
        {
            public int fileAttributes = 0;
            public int creationTime_lowDateTime = 0;
            public int creationTime_highDateTime = 0;
            public int lastAccessTime_lowDateTime = 0;
            public int lastAccessTime_highDateTime = 0;
            public int lastWriteTime_lowDateTime = 0;
            public int lastWriteTime_highDateTime = 0;
            public int nFileSizeHigh = 0;
            public int nFileSizeLow = 0;
            public int dwReserved0 = 0;
            public int dwReserved1 = 0;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
            public string fileName = null;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)]
            public string alternateFileName = null;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public VersionHandler()
        { }
        #endregion
        
        #region public Methods

        /// <summary>
        /// Initialisiert die Versionsinformatinen
        /// </summary>
        /// <param name="_cData">Konfigurationsobjekt</param>
        public void InitVersionInfo(CData _cData)
        {
            this.cData = _cData;
            // One FindData object is reused for every entry; this works because the Fd setter
            // derives all its values at the moment of assignment.
            VersionHandler.FindData fd = new FindData();
            // Scratch array of fixed capacity; a 501st entry would throw, which the catch below
            // turns into the error message and exit.
            VersionData[] help = new VersionData[500];
            int anzahl = 0;

            try
            {
                // Find DEF-Files
                string[] defs = System.IO.Directory.GetFiles(Application.StartupPath, "*.DEF");
                // Find TXT-Files
                string[] txts = System.IO.Directory.GetFiles(Application.StartupPath, "*.TXT");

                System.IO.DirectoryInfo di =new System.IO.DirectoryInfo(Application.StartupPath);
                System.IO.FileInfo[] defi = di.GetFiles("*.DEF");
                System.IO.FileInfo[] txti = di.GetFiles("*.TXT");

                // neues Stringarray, um von 'txt' nach '.txt' reduzieren zu können
                string[] help1 = new string[txti.Length];
                // help1[i] holds the upper-cased base name of txti[i]; the shared index is what
                // lets the later loop find the original file.
                for (int i = 0; i < txti.Length; i++)
                {
                    help1[i] = txti[i].Name.ToUpper().Replace(".TXT", "");
                }

                for (int i = 0; i < defi.Length; i++)
                {
                    if (System.IO.File.Exists(defi[i].FullName) == true)
                    {
                        fd.fileName = defi[i].Name;
                        help[anzahl] = new VersionData();
                        help[anzahl++].Fd = fd;

                        for (int j = 0; j < help1.Length; j++)
                        {
                            // Clears every TXT name that matches this DEF's base name, and always
                            // TRANSPAR and TRANSTEXT, so these never become rows of their own; the
                            // clearing runs only inside this loop, so with no DEF files at all
                            // they stay.
                            if ((help1[j] == defi[i].Name.ToUpper().Replace(".DEF", "")) ||
                                 (help1[j] == "TRANSPAR") ||
                                (help1[j] == "TRANSTEXT"))
                            {
                                // gefunden, nichts weiter zu behandeln
                                help1[j] = "";
                            }
                        }
                    }
                }

                for (int i = 0; i < help1.Length; i++)
                {
                    // A name still present is a TXT file without a DEF partner; its entry gets the
                    // bare base name, so the setter usually finds no such file, leaves versionDEF
                    // at '-' and reads NAME.TXT.
                    if (help1[i] != "")
                    {
                        // txt-Datei wurde einmal übergangen, weil kein DEF-File vorhanden war
                        // --> Datei behandeln
                        fd.fileName = txti[i].Name.ToUpper().Replace(".TXT", "");
                        help[anzahl] = new VersionData();
                        help[anzahl++].Fd = fd;
                    }
                  
                }
				// zusätzlich noch Übersetzungstext 
                fd.fileName = "TRANSTEXT.TXT";
                // The translation entry sits apart from versionData and only feeds the third
                // column of the Build row.
                this.transPar.Fd = fd;
                // Anpassen der Anzahl
                this.versionData = new VersionData[anzahl];
                // umkopieren der Werte
                for (int i = 0; i < anzahl; i++)
                {
                    // Trim to the real count so AddItemsToList can loop over Length.
                    this.versionData[i] = help[i];
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Fatal error. Can't get DEF-Files!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Application.Exit requests shutdown and returns, so versionData keeps its prior
                // value, null on a first call.
                Application.Exit();
            }
        }

        /// <summary>
        /// Fügt die Daten der listView zu
        /// </summary>
        public void AddItemsToList(ListView lVVersion)
        {   // Versionsanzeige
            // First row: the product version from the assembly and the translation file's version,
            // '-' if that file is missing.
            ListViewItem lvi = new ListViewItem(new string[] { "Build", Application.ProductVersion, this.transPar.versionTXT }, -1);
            lVVersion.Items.Add(lvi);
            // Requires InitVersionInfo to have filled versionData; rows follow DEF order first,
            // then unmatched TXT files.
            for (int i = 0; i < this.versionData.Length; i++)
            {
                lvi = new ListViewItem(new string[] { this.versionData[i].typeName, this.versionData[i].versionDEF, this.versionData[i].versionTXT }, -1);
                lVVersion.Items.Add(lvi);
            }
        }
        #endregion
    }
}
