/*
 * Derives display strings for one versioned entry from file timestamps in the application's
 * startup folder. Assigning Fd does all the work: it names the entry, formats a version for its
 * DEF file, picks the matching TXT file and formats that one too. Each version number comes from a
 * file's last-write minute and is followed by its last-write date.
 */
namespace DormeVex.Controls
{
    using System;
    using System.Windows.Forms;

    public class VersionData
    {
        #region Private Datanmber
        /// <summary>
        /// File-Informationen
        /// </summary>
        private VersionHandler.FindData fd;
        /// <summary>
        /// DEF-Informationen
        /// </summary>
        private System.IO.FileInfo fileInfoDEF;
        /// <summary>
        /// TXT-Informationen
        /// </summary>
        private System.IO.FileInfo fileInfoTXT;

        /// <summary>
        /// Für den Hhl-Datentyp
        /// </summary>
        public string typeName;
        /// <summary>
        /// Versionsnummer der DEF-Datei
        /// </summary>
        public string versionDEF = "-";
        /// <summary>
        /// Versionsnummer der TXT-Datei
        /// </summary>
        public string versionTXT = "-";
        #endregion

        #region Methods
        /// <summary>
        /// Write-only; every assignment recomputes typeName and both file infos, while versionDEF
        /// and versionTXT change only when their file exists and otherwise keep their earlier
        /// value, '-' on a new instance.
        /// </summary>
        public VersionHandler.FindData Fd
        {
            set {
                // Eintrag zuweisen
                this.fd = value;
                // einzelne DEF-Datei-Informationen zusammen stellen
                this.fileInfoDEF = new System.IO.FileInfo(System.IO.Path.Combine(Application.StartupPath, fd.fileName));
                if (this.fileInfoDEF.Exists == true)
                {   
                    DateTime tmp = this.fileInfoDEF.LastWriteTime;
                    DateTime clean = new DateTime(tmp.Year, tmp.Month, tmp.Day, tmp.Hour, 22, tmp.Second, tmp.Millisecond);

                    // The entry name is the upper-cased file name with '.DEF' removed, e.g.
                    // 'dac-4.def' gives 'DAC-4'.
                    this.typeName = fd.fileName.ToUpper().Replace(".DEF", "");

                    // The two minute digits become 'major.minor': minute 7 formats as '07' and
                    // yields '0.7', which is padded to six characters and followed by '/ ' and the
                    // date as day.month.year, such as '3.11.' plus the year.
                    string temp = string.Format("{0:D2}", tmp.Minute);
                    this.versionDEF = temp[0].ToString() + "." + temp[1];
                    this.versionDEF = this.versionDEF.PadRight(6) + "/ ";
                    this.versionDEF = this.versionDEF + tmp.Day.ToString() + "." + tmp.Month.ToString() + "." + tmp.Year.ToString();
                }
                else
                {
                    // Without the DEF file the name is kept as passed in, neither upper-cased nor
                    // stripped, and versionDEF stays unchanged.
                    this.typeName = fd.fileName;
                }

                // transparenzdatei hat anderen namen, also müssen noch mal sonderbehandlung betrieben werden
                if (typeName == "DAC-4")
                {
                    this.fileInfoTXT = new System.IO.FileInfo(System.IO.Path.Combine(Application.StartupPath, "TRANSPAR.TXT"));
                }
                else
                {
                    // TRANSTEXT.TXT stands for the translation file the program reads, TransText.txt.
                    if (typeName == "TRANSTEXT.TXT")
                    {
                        this.fileInfoTXT = new System.IO.FileInfo(System.IO.Path.Combine(Application.StartupPath, "TransText.txt"));
                    }
                    else
                    {   
                        this.fileInfoTXT = new System.IO.FileInfo(System.IO.Path.Combine(Application.StartupPath, typeName + ".TXT"));
                    }
                }

                DateTime work = this.fileInfoTXT.LastWriteTime;
                // nur wenn die Datei vorhanden ist
                if (this.fileInfoTXT.Exists)
                {
                    string temp = string.Format("{0:D2}", work.Minute);
                    this.versionTXT = temp[0].ToString() + "." + temp[1];
                    this.versionTXT = this.versionTXT.PadRight(6) + "/ ";
                    this.versionTXT = this.versionTXT + work.Day.ToString() + "." + work.Month.ToString() + "." + work.Year.ToString();
                }
            }
        }            
        #endregion
    }
}
