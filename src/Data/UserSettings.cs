using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DormeVex.Data
{
    /// <summary>
    /// Remembers user choices (e.g. which project/konfig folder was last used) across
    /// program runs. Stored as a small key=value file under the user's roaming profile,
    /// e.g. C:\Users\<user>\AppData\Roaming\ZENMEZO\MireDor_dev\Einstellungen.ini .
    /// One file per (user, application version) so different versions don't overwrite
    /// each other's settings. Reading/writing is best-effort: any IO problem is
    /// swallowed and the caller just keeps using its default.
    /// </summary>
    public static class UserSettings
    {
        // All instances share one set of lines so reads always see the latest writes
        // and the on-disk file is always complete, regardless of which instance
        // (CData or CData1) loads it or writes it first.
        private static readonly object sync = new object();
        /// <summary>
        /// Null until the first Load. Once loaded, the file is never read again, so later changes
        /// on disk are not seen by this process.
        /// </summary>
        private static List<string> lines = null;

        /// <summary>%APPDATA%\HCS\<exe-name>\Einstellungen.ini</summary>
        public static string FileName
        {
            get
            {
                string exeName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
                string folder = Path.Combine(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZENMEZO"),
                    exeName);
                return Path.Combine(folder, "Einstellungen.ini");
            }
        }

        // Reads the file the first time it is needed; never throws.
        private static void Load()
        {
            // Load is called only while sync is held by Get, Set or Save, which keeps this lazy
            // initialisation from running twice.
            if (lines != null) return;
            lines = new List<string>();
            try
            {
                string fileName = FileName;
                if (File.Exists(fileName))
                {
                    lines.AddRange(File.ReadAllLines(fileName, Encoding.UTF8));
                }
            }
            catch (Exception)
            {
            }
        }

        // Index of the first (non comment) line whose key matches, or -1.
        private static int IndexOf(string key)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                int eq = line.IndexOf('=');
                // Lines without '=' or starting with '=' are skipped. Keys are matched
                // case-insensitively after trimming.
                if (eq <= 0) continue;
                string trimmed = line.TrimStart();
                if (trimmed.StartsWith(";") || trimmed.StartsWith("#")) continue;
                if (string.Compare(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Returns the stored value or the given default.</summary>
        public static string Get(string key, string def)
        {
            lock (sync)
            {
                Load();
                int idx = IndexOf(key);
                if (idx < 0) return def;
                string line = lines[idx];
                // Only the first '=' splits the line, so a value may contain further '='
                // characters.
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>Stores the value in memory. Call Save() to persist it.</summary>
        public static void Set(string key, string value)
        {
            lock (sync)
            {
                Load();
                if (value == null) value = "";
                // Line breaks become spaces so the value stays on one line in the file.
                value = value.Replace("\r", " ").Replace("\n", " ");
                string newLine = key + "=" + value;
                int idx = IndexOf(key);
                if (idx >= 0)
                {
                    lines[idx] = newLine;
                }
                else
                {
                    lines.Add(newLine);
                }
            }
        }

        /// <summary>Writes the settings file. Best-effort; returns false on any error.</summary>
        public static bool Save()
        {
            lock (sync)
            {
                Load(); // make sure existing entries (e.g. written by another instance) are kept
                try
                {
                    string fileName = FileName;
                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                    // The whole file is rewritten from memory, so lines written to disk by another
                    // process after this Load are lost.
                    File.WriteAllLines(fileName, lines.ToArray(), Encoding.UTF8);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
