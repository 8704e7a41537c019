/*
 * Reads an S-record firmware file and extracts its header, device, version, date and time. Load
 * checks the checksum of each line, passes valid lines to Evaluate, and stops with Error set at
 * the first bad line instead of throwing. Files with S3 records supply their text fields from
 * bytes stored at fixed addresses. Files with only S1/S2 records count as HC12: their device and
 * version come from the file name, with a search of the data text used as a fallback for the
 * device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DormeVex.Data
{
    // Auswertung einer S-Record-Firmwaredatei: Geräteinformationen, Version, Datum und Zeit.
    public class SRecordFile
    {
        /// <summary>
        /// Start addresses of the four text fields within the 1024-byte info band that begins at
        /// ADR_DEVSTRING. InfoString reads at most 256 bytes from each one.
        /// </summary>
        public const uint ADR_DEVSTRING = 134349056;
        public const uint ADR_VERSSTRING = 134349312;
        public const uint ADR_DATESTRING = 134349568;
        public const uint ADR_TIMESTRING = 134349824;

        public string FileName = "";
        public List<string> Lines = new List<string>();
        public string Header = "";                  // Datei-Titel (S0-Record)
        public string Device = "";
        public string Version = "";
        public string Date = "";
        public string Time = "";
        public bool Encrypted = false;
        public int DataRecords = 0;                 // Anzahl der Datenzeilen (S3)
        public string Error = "";                   // Ladefehler (z.B. Pruefsumme falsch, leere Datei)

        /// <summary>
        /// True only when the file has S1/S2 data records and no S3 records.
        /// </summary>
        public bool IsHC12 { get { return DataRecords12 > 0 && DataRecords == 0; } }
        public int DataRecords12 = 0;
        private StringBuilder data12 = new StringBuilder();        // Nutzdaten aller S1/S2-Zeilen als ASCII
        /// <summary>
        /// Only S3 bytes whose address falls inside the info band are kept, keyed by their absolute
        /// address.
        /// </summary>
        private Dictionary<uint, byte> info = new Dictionary<uint, byte>();   // Bytes im Info-Band 134349056..134350079

        // Datei laden und auswerten
        public static SRecordFile Load(string fileName)
        {
            SRecordFile f = new SRecordFile();
            f.FileName = fileName;
            try
            {
                string[] content = File.ReadAllLines(fileName, Encoding.ASCII);
                foreach (string l in content)
                {
                    string line = l.Trim();
                    if (line.Length == 0) { continue; }
                    // Every non-empty trimmed line must start with 'S' and have at least type and
                    // count characters; otherwise loading stops.
                    if (!line.StartsWith("S") || line.Length < 4)
                    {
                        f.Error = "Keine S-Record-Datei (Zeile: " + (line.Length > 30 ? line.Substring(0, 30) : line) + ")";
                        return f;
                    }
                    if (!f.CheckLine(line))
                    {
                        f.Error = "Pruefsummenfehler in Zeile " + (f.Lines.Count + 1);
                        return f;
                    }
                    f.Lines.Add(line);
                    f.Evaluate(line);
                }
                // The text fields are read only after every line has been accepted; an early
                // return leaves them empty.
                if (f.Lines.Count == 0) { f.Error = "Datei ist leer"; return f; }
                f.Device = f.InfoString(ADR_DEVSTRING);
                f.Version = f.InfoString(ADR_VERSSTRING);
                f.Date = f.InfoString(ADR_DATESTRING);
                f.Time = f.InfoString(ADR_TIMESTRING);
                // The last kept line must be the end record: S9 or S8 for HC12 files, S7
                // otherwise.
                if (f.IsHC12)
                {
                    f.EvaluateHC12();
                    string last = f.Lines[f.Lines.Count - 1];   // Endzeile: S9 / S8
                    if (!last.StartsWith("S9") && !last.StartsWith("S8")) { f.Error = "Dateiende (S9/S8) fehlt"; }
                }
                else if (!f.Lines[f.Lines.Count - 1].StartsWith("S7")) { f.Error = "Dateiende (S7) fehlt"; }
            }
            catch (Exception ex)
            {
                f.Error = ex.Message;
            }
            return f;
        }

        private static int Hex(string s, int pos)
        {
            return Convert.ToInt32(s.Substring(pos, 2), 16);
        }

        // Prüfsumme einer Zeile prüfen
        private bool CheckLine(string line)
        {
            try
            {
                // The count byte covers the address, data and checksum bytes, so the line needs 4
                // + 2·count characters.
                int count = Hex(line, 2);
                if (line.Length < 4 + 2 * count) { return false; }
                // Summe der numerischen Bytes: Länge + alle Datenbytes (ohne Typ-Zeichen und ohne Prüfsumme)
                int sum = count;
                for (int i = 0; i < count - 1; i++) { sum += Hex(line, 4 + 2 * i); }
                int checksum = Hex(line, 4 + 2 * (count - 1));
                // The checksum is the ones' complement of the low byte of the sum. For
                // "S1030000FC": count 3, sum 3 + 0 + 0 = 3, ~3 & 0xff = 0xFC.
                return ((~sum) & 0xff) == checksum;
            }
            catch
            {
                return false;
            }
        }

        private void Evaluate(string line)
        {
            char type = line[1];
            int count = Hex(line, 2);
            if (type == '0')    // Header: ASCII-Text in den Datenbytes
            {
                StringBuilder sb = new StringBuilder();
                // S0 data starts at byte index 2, after the two address bytes, and stops before
                // the checksum. Only printable ASCII is kept.
                for (int i = 2; i < count - 1; i++)
                {
                    int b = Hex(line, 4 + 2 * i);
                    if (b >= 32 && b < 127) { sb.Append((char)b); }
                }
                Header = sb.ToString();
            }
            else if (type == '4') { Encrypted = true; }
            else if (type == '1' || type == '2') // Datenzeile: 16/24 Bit Adresse
            {
                DataRecords12++;
                // S1 has a 2-byte address and S2 a 3-byte one. Non-printable bytes become '\n' so
                // that text pieces stay separated.
                int start = (type == '1') ? 2 : 3;      // Daten nach der Adresse
                for (int i = start; i < count - 1; i++)
                {
                    int b = Hex(line, 4 + 2 * i);
                    data12.Append(b >= 32 && b < 127 ? (char)b : '\n');
                }
            }
            else if (type == '3') // Datenzeile: 32 Bit Adresse
            {
                DataRecords++;
                uint adr = Convert.ToUInt32(line.Substring(4, 8), 16);
                if (adr >= ADR_DEVSTRING && adr < ADR_DEVSTRING + 1024)
                {
                    // An S3 record has a 4-byte address and one checksum byte, leaving count − 5
                    // data bytes; the first data byte begins at character 12.
                    for (int i = 0; i < count - 5; i++) { info[adr + (uint)i] = (byte)Hex(line, 12 + 2 * i); }
                }
            }
        }

        // ASCII-String aus dem Info-Band (endet bei 0x00)
        private string InfoString(uint adr)
        {
            StringBuilder sb = new StringBuilder();
            for (uint a = adr; a < adr + 256; a++)
            {
                byte b;
                // Reading stops at a 0x00 byte or at the first address that no S3 record supplied.
                if (!info.TryGetValue(a, out b) || b == 0) { break; }
                if (b >= 32 && b < 127) { sb.Append((char)b); }
            }
            return sb.ToString().Trim();
        }

        // Gerät und Version werden aus dem Dateinamen abgeleitet, das Gerät notfalls aus den Nutzdaten.
        private void EvaluateHC12()
        {
            string name = Path.GetFileNameWithoutExtension(FileName).ToLower();
            Match m = Regex.Match(name, @"^(dac|dma)-?(\d)[_ -]+v?(\d{3,4})([a-z]*)");
            if (m.Success)
            {
                Device = m.Groups[1].Value.ToUpper() + "-" + m.Groups[2].Value;
                string v = m.Groups[3].Value;
                // Digits such as 0123 with suffix b give version "1.23b". The last two digits
                // become the minor part and leading zeros are dropped from the major part; digits
                // 050 give ".50", which is then prefixed to "0.50".
                Version = v.Substring(0, v.Length - 2).TrimStart('0') + "." + v.Substring(v.Length - 2) + m.Groups[4].Value;
                if (Version.StartsWith(".")) { Version = "0" + Version; }
            }
            else
            {
                m = Regex.Match(name, @"^(dac|dma)-?(\d)");     // nur Gerät im Dateinamen
                if (m.Success) { Device = m.Groups[1].Value.ToUpper() + "-" + m.Groups[2].Value; }
            }
            if (Device == "")
            {
                string all = data12.ToString();
                // Used only when the file name gave no device.
                if (all.Contains(">DAC-4 >")) { Device = "DAC-4"; }
                else if (all.Contains(">DMA-2 >")) { Device = "DMA-2"; }
            }
            // The collected data text is needed only here, so it is released.
            data12 = null;
        }

        public int InterfaceByte
        {
            // Returns the byte at offset 0x10F in the info band, or −1 when no S3 record supplied
            // it.
            get { byte b; return info.TryGetValue(SRecordFile.ADR_DEVSTRING + 0x10F, out b) ? (int)b : -1; }
        }

        public int DeviceTypeByte
        {
            get { byte b; return info.TryGetValue(SRecordFile.ADR_DEVSTRING + 0x10E, out b) ? (int)b : -1; }
        }

        public string InterfaceName
        {
            get
            {
                switch (InterfaceByte)
                {
                    case 0: return "UART";
                    case 2: return "USB";
                }
                // Any other value, including −1, gives an empty name.
                return "";
            }
        }

        /// <summary>
        /// Checks both the device string and the S0 header text, ignoring case.
        /// </summary>
        public bool IsDMA { get { return Device.ToUpper().Contains("DMA") || Header.ToUpper().Contains("DMA"); } }
    }
}
