/*
 * Loads and saves device definition files whose text is split by '@' into four sections: project
 * settings, configuration entries (one line per device), project parameter entries with one
 * validity field per device column, and a free-text description. ReadDeviceData parses one file
 * into the CData object given to the constructor, and gives each configuration entry copies of the
 * parameters valid in its column. WriteData writes a contiguous index range of AktKonfig back in
 * the same layout. CreateDefaultDat runs ReadDeviceData over every matching file in the program
 * folder and merges the results into DefaultKonfig and combined entry lists. It then sorts them by
 * device type and version and deletes .DET files whose alias and version key repeats. All methods
 * share state through CData, so each read replaces the KonfigEntries, AktKonfig and ProjectEntries
 * that later calls see.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DormeVex;

namespace DormeVex.Data
{
    /// <summary>
    /// Holds nothing but the CData reference; every method reads and writes its state through it.
    /// </summary>
    public class CParam
    {
        //-----------------------------------------------------------------------
        private readonly CData cData;
        //-----------------------------------------------------------------------
        public CParam(CData _cData)
        {
            cData = _cData;
        }
        //-----------------------------------------------------------------------
        public void ReadDeviceData(string fileName, bool defaultFiles, bool datFile)
        {
            StreamReader reader = null;
            // With defaultFiles set, the fileName argument is ignored and cData.DEFAULTFILE in the
            // executable's folder is read instead. FileName becomes "-" and defaultFile true,
            // which later skips the invalid-entry cleanup.
            if (defaultFiles)
            {
                reader = new StreamReader(cData.GetExecPath() + cData.DEFAULTFILE, Encoding.UTF8);
                cData.FileName = "-";
                cData.defaultFile = true;
            }
            else
            {
                reader = new StreamReader(fileName, Encoding.UTF8);
                cData.FileName = fileName;
                cData.defaultFile = false;
            }


            if (reader != null)
            {
                string astring = reader.ReadToEnd();
                // Comment removal is applied only to explicitly named files, never to the default
                // file.
                if (!defaultFiles)
                    cData.RemoveComments(ref astring, false);

                // Index 0 holds the settings, 1 the configuration entries, 2 the project entries
                // and 3 the description. A file with fewer than three '@' separators throws
                // IndexOutOfRangeException when the first missing section is read.
                string[] lines = astring.Split('@');
                //***************************************
                // read project Settings
                if (cData.ProjectSettings == null)
                    cData.ProjectSettings = new CProjectSettings(cData, lines[0]);
                //***************************************
                if (cData.import)
                    cData.SelectedImportKonfigEntry = cData.AktKonfig.selectedKonfig;
                //***************************************
                //Read all konfiguration Entries
                cData.KonfigEntries = new CKonfigEntries(cData, lines[1]);
                //Create new KonfigEntryStruct
                cData.AktKonfig = new NewKonfig(cData, lines[1]);
                //***************************************
                //Read all project Entries
                //1)  Store ProjectEntries if existing to be able to read new entries later
                bool[] savedItems = new bool[0];
                // The previous list's IsNewParameter flags are saved by position so they can be
                // carried over after the list is rebuilt from this file.
                bool prjEntryExist = cData.ProjectEntries != null;
                if (prjEntryExist)
                {
                    savedItems = new bool[cData.ProjectEntries.Length];
                    for (int cnt = 0; cnt < savedItems.Length; cnt++)
                        savedItems[cnt] = cData.ProjectEntries.Entry[cnt].IsNewParameter;
                }
                //**********************************
                //2)  Read all ProjectEntries
                cData.ProjectEntries = new CProjectEntries(cData, lines[2], fileName);
                //**********************************
                //3) If project entries exist  ==> add them to the konfig entries
                for (int glb = 0; glb < cData.AktKonfig.Entrys.Count; glb++)         //loop for all selected devices
                {
                    for (int pos = 0; pos < cData.ProjectEntries.Length; pos++)      // search project entries objects
                    {
                        // Column is 1-based, so Idx selects this device's field inside each
                        // project entry's ValidInMode array; Column 3 reads ValidInMode[2].
                        int Idx = cData.AktKonfig.Entrys[glb].Column - 1;

                        // Only entries whose field for this column differs from the sixteen-dash
                        // placeholder are attached to the device.
                        if (cData.ProjectEntries.Entry[pos].ValidInMode[Idx] != "----------------")
                        {
                            string strType = cData.ProjectEntries.Entry[pos].ValidInMode[Idx];
                            // A new CProjectEntry is built from the shared entry and given a
                            // one-element ValidInMode holding just this column's field. This is
                            // why WriteData reads ValidInMode[0] for attached items.
                            CProjectEntry cpEntry = new CProjectEntry(cData.ProjectEntries.Entry[pos]);
                            cpEntry.ValidInMode = new string[] { strType };
                            cData.AktKonfig.Entrys[glb].projectItems.Add(cpEntry);
                        }
                    }
                }
                //****************************************
                //4) Restore Item.NewParameter flag in ProjectEntries
                if (prjEntryExist)
                    if (cData.ProjectEntries.Length == savedItems.Length)
                    {
                        // Flags are restored only when old and new lists have equal length,
                        // because they were saved by position. With a different count the new
                        // entries keep whatever their constructor set.
                        for (int cnt = 0; cnt < savedItems.Length; cnt++)
                            cData.ProjectEntries.Entry[cnt].IsNewParameter = savedItems[cnt];
                    }

                // Cleanup runs only for an explicitly named file whose upper-cased name contains
                // neither ".DEF" nor ".DET". For example, "proj.def" skips it and "proj.dat" runs
                // it, with SetActualDefaults also skipped when datFile is true.
                if (!cData.defaultFile && fileName.ToUpper().IndexOf(".DEF") == -1 && fileName.ToUpper().IndexOf(".DET") == -1)
                {
                    cData.ProjectEntries.ClearInvalidEntries();
                    if (!datFile)
                        cData.ProjectEntries.SetActualDefaults();
                }

                //***************************************
                // read Description
                string[] DescrItems = cData.SplitLines(lines[3]);
                // The description section ends up as the description text box's lines.
                if (DescrItems != null)
                    cData.zenmezoAppl.tB_Description.Lines = DescrItems;
                //***************************************

                reader.Close();

            }

        }
        //-------------------------------------------------------------------
        public void WriteData(string fileName, int minIndex, int maxIndex)
        {
            // Writes the same four-section layout that ReadDeviceData parses, for
            // AktKonfig.Entrys[minIndex..maxIndex] inclusive. The StreamWriter replaces any
            // existing file at fileName.
            StreamWriter writer = new StreamWriter(fileName);
            string strItem = "";
            //Write project Settings
            //-------------------------
            writer.WriteLine( "// Created with Version:  " + Application.ProductVersion);
            // Caption and settings text form the first section, ended by the "@" line.
            writer.WriteLine(cData.ProjectSettings.caption);
            string strBuf = cData.ProjectSettings.ToString();
            writer.WriteLine(strBuf);
            writer.WriteLine("@");

            //Write konfiguration Entries
            //------------------------
            int number = 1;
            // Written entries are renumbered from 1 whatever their index in AktKonfig, so indices
            // 5 to 7 are written as 1, 2 and 3.
            for (int pos = minIndex; pos <= maxIndex; pos++)
                if (pos >= minIndex && pos <= maxIndex)
                {
                    // PadLeft(2) then PadRight(4) turns 1 into " 1  ", so the line starts " 1  ;".
                    strItem = number.ToString().PadLeft(2).PadRight(4) + ";";
                    number++;
                    strItem = strItem + cData.AktKonfig.Entrys[pos].device.Type.PadRight(14) + ";";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].OsziMode.ToString().PadRight(3) + ";";
                    // When cData.SerialNo is set, it replaces every written entry's own serial.
                    if (cData.SerialNo == null)
                    {
                        strItem = strItem + cData.AktKonfig.Entrys[pos].Serial.ToString().PadRight(5) + ";";
                    }
                    else
                    {
                        strItem = strItem + cData.SerialNo.PadRight(5) + ";";
                    }
                    strItem = strItem + cData.AktKonfig.Entrys[pos].Version.PadRight(7) + ";";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].Dummy.PadRight(5) + ";";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].ValidLEDs.PadRight(12) + ";";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].oPModeID.PadRight(3) + ";";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].device.AliasType.PadRight(6) + ";";
                    // Boolean columns are written as "1 ;" or "0 ;".
                    if (cData.AktKonfig.Entrys[pos].MirrorFunction)
                        strItem += "1 ;";
                    else
                        strItem += "0 ;";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].device.TranslationType + " ;";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].baudrate + " ;";
                    strItem = strItem + cData.AktKonfig.Entrys[pos].minsample + " ;";
                    if (cData.AktKonfig.Entrys[pos].ActivateEnable)
                        strItem += "1 ;";
                    else
                        strItem += "0 ;";
                    writer.WriteLine(strItem);
                }
            writer.WriteLine("@");


            //Write project Entries
            //------------------------
            string strLine = "CID ;NAME  ;Row;Col;FMT;UN ;MIN     ;MAX    ;STEP  ;VALUE  ;SKAL   ;REL ;CONTROL                 ;";
            // One VALID_nn header per written device, numbered from 01 and padded to 16
            // characters, so range 3..4 gives VALID_01 and VALID_02.
            for (int pos = minIndex; pos <= maxIndex; pos++)
                strLine = strLine + ("VALID_" + (pos - minIndex + 1).ToString().PadLeft(2, '0')).PadRight(16) + ";";
            writer.WriteLine(strLine);

            //Write password entries if single file ...
            if (minIndex == maxIndex)
            {
                // Password lines are written only for a single-device file, and they are taken
                // from the selected configuration rather than from Entrys[minIndex]. Nothing is
                // written when selectedKonfig is -1 or that entry has no password entries.
                if (cData.AktKonfig.selectedKonfig != -1 && cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.Length != 0)
                {
                    int len = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.Length;
                    for (int nn = 0; nn < len; nn++)
                    {
                        string id = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.PWDComIDs[nn];
                        string lev = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].pwdEntries.PWDLevels[nn];
                        // The level goes into the unit column, which is where GetPasswordData
                        // reads it back as Unit, and the single validity column carries a fixed
                        // sixteen-x field.
                        strItem = id.PadRight(4) + ";PWD   ;0  ;0  ;0  ;" + lev.PadRight(3) + ";0       ;0      ;      ;       ;       ;    ;                        ;xxxxxxxxxxxxxxxx;";
                        writer.WriteLine(strItem);
                    }
                }
            }
            //Write project entries
            for (int pos = minIndex; pos <= maxIndex; pos++)                          //write for each device
            {
                int maxFieldWidth = 0;
                for (int z = 0; z < cData.AktKonfig.Entrys[pos].projectItems.Count; z++)
                {
                    int actualWidth = cData.AktKonfig.Entrys[pos].projectItems[z].Invisible.str.Length
                                    + cData.AktKonfig.Entrys[pos].projectItems[z].Calibrate.str.Length
                                    + cData.AktKonfig.Entrys[pos].projectItems[z].Calibok.str.Length
                                    + cData.AktKonfig.Entrys[pos].projectItems[z].Calibdata.str.Length
                                    + cData.AktKonfig.Entrys[pos].projectItems[z].Calibupload.str.Length
                                    + cData.AktKonfig.Entrys[pos].projectItems[z].Downloadall.str.Length
                                    + cData.AktKonfig.Entrys[pos].projectItems[z].Cid.str.Length;
                    if (actualWidth > maxFieldWidth)
                        maxFieldWidth = actualWidth;
                }
                for (int cnt = 0; cnt < cData.AktKonfig.Entrys[pos].projectItems.Count; cnt++)
                {
                    // Items named PWD are not written in this loop; password lines come only from
                    // the block above.
                    if (cData.AktKonfig.Entrys[pos].projectItems[cnt].Name == "PWD")
                    {
                        //  Has been written before ...
                    }
                    else
                    {
                        strItem = cData.AktKonfig.Entrys[pos].projectItems[cnt].ComID.PadRight(4) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Name.PadRight(6) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Row.ToString().PadRight(3) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Column.ToString().PadRight(3) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Format.PadRight(3) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Unit.PadRight(3) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Min.PadRight(8) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Max.PadRight(7) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Step.PadRight(6) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Value.PadRight(7) + ";";
                        // The second scale id is appended after a comma only when SkalId2.value is
                        // true, so "3" and "7" give "3,7".
                        string tmp = cData.AktKonfig.Entrys[pos].projectItems[cnt].SkalId1.str;
                        if (cData.AktKonfig.Entrys[pos].projectItems[cnt].SkalId2.value)
                            tmp = tmp + "," + cData.AktKonfig.Entrys[pos].projectItems[cnt].SkalId2.str;
                        strItem = strItem + tmp.PadRight(7) + ";";
                        strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].Relation.PadRight(4) + ";";

                        // The control flags are joined with '#' in this fixed order, and empty
                        // flags leave repeated separators.
                        string controlField = cData.AktKonfig.Entrys[pos].projectItems[cnt].Invisible.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].Calibdata.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].Calibrate.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].Calibok.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].Calibupload.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].Downloadall.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].Cid.str + "#";
                        controlField = controlField + cData.AktKonfig.Entrys[pos].projectItems[cnt].UploadId.str + "";

                        // A single Replace pass turns "####" into "##", so it is repeated until no
                        // "##" remains. For example, "INV", five empties, "C7" and an empty
                        // UploadId give "INV######C7#", which collapses to "INV#C7#" and trims to
                        // "INV#C7".
                        while (controlField.Contains("##"))
                        {
                            controlField = controlField.Replace("##", "#");
                        }
                        if (controlField.StartsWith("#"))
                            controlField = controlField.Substring(1, controlField.Length - 1);
                        if (controlField.EndsWith("#"))
                            controlField = controlField.Substring(0, controlField.Length - 1);

                        // Next comes one validity column per written device. This item's stored
                        // field appears only under its own device, and every other column gets the
                        // dash placeholder that ReadDeviceData filters out when reading back.
                        strItem = strItem + controlField.PadRight(24) + ";";
                        //Valid device list
                        for (int i = minIndex; i <= maxIndex; i++)
                            if (i == pos)
                                strItem = strItem + cData.AktKonfig.Entrys[pos].projectItems[cnt].ValidInMode[0].PadRight(16) + ";";
                            else
                                strItem = strItem + "----------------".PadRight(16) + ";";
                        writer.WriteLine(strItem);
                    }
                }
            }

            //Write str Description
            //-------------------------
            writer.WriteLine("@");
            // The description text box's lines form the fourth section after the last "@".
            string[] DescrItems = cData.zenmezoAppl.tB_Description.Lines;
            if (DescrItems != null)
            {
                for (int i = 0; i < DescrItems.Length; i++)
                    writer.WriteLine("{0}", DescrItems[i]);
            }
            writer.Close();
        }
        //-------------------------------------------------------------------------

        public bool FileExist(string fileName)
        {
            // Looks for fileName in the executable's folder with the Win32 FindFirstFile call. A
            // returned handle of -1 (INVALID_HANDLE_VALUE) means nothing matched.
            bool res = false;

            FindData data = new FindData();
            if (LibWrap.FindFirstFile(cData.GetExecPath() + fileName, data).ToInt32() != -1)
                res = true;

            return res;
        }

        //---------------------------------------------------------------------------
        public void CreateDefaultDat()
        {

            // The pattern picks up both .DEF and .DET files from the startup folder.
            string[] files = Directory.GetFiles(Application.StartupPath, "*.DE?");

            // With no device files at all, BlockWrite is set, an error box is shown and the
            // process ends with exit code 1.
            if (files.Length == 0)
            {
                ApplConfig.BlockWrite = true;
                string exe = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
                string msg = "?";
                try
                {
                    // Any exception from the translation, or a result starting with '?', falls
                    // back to the built-in two-language text below.
                    msg = cData.translationZENMEZO.TranslateText("MissingDefFiles");
                }
                catch (Exception) { }
                if (msg.StartsWith("?"))
                {
                    msg = @"Im Programmordner wurden keine Gerätedateien (*.DEF / *.TXT) gefunden:\n{0}\n" +
                           @"\nDie Installation ist unvollständig. Bitte Setup prüfen bzw. {1} neu installieren." +
                           @"\n\n\nNo device files (*.DEF / *.TXT) found in the program folder:\n{0}\n" +
                           @"\nThe installation is incomplete. Please check the setup or reinstall {1}.";
                }
                // In verbatim strings "\n" is a literal backslash and n, so it is turned into real
                // line breaks here, and {0} and {1} become the folder and the executable name.
                msg = msg.Replace(@"\n", "\n").Replace("{0}", Application.StartupPath).Replace("{1}", exe);
                MessageBox.Show(msg, exe, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                // Application.Exit only asks message loops to close, so Environment.Exit is what
                // actually stops execution here.
                System.Environment.Exit(1);
            }
            // Sonderregelung für Editor Simulationen, aufgrund der falschen veralteten Sortierung
            for (int i = 0; i < files.Length; i++)
            {
                // Only the first path containing "DAC-4.DEF" is renamed to "DAC-4B.DEF", so it
                // sorts under that name. It is renamed back after sorting, so the real file is
                // still read.
                if (files[i].Contains("DAC-4.DEF"))
                {
                    files[i] = files[i].Replace("DAC-4.DEF", "DAC-4B.DEF");
                    break;
                }
            }
            //Sort Files because they may not be in right order
            ArrayList arraylist = new ArrayList();
            // ArrayList.Sort with no comparer uses the default string comparison of the full
            // paths.
            arraylist.AddRange(files);
            arraylist.Sort();
            // Gegnestück zu DAC-4B
            files = (string[])arraylist.ToArray(typeof(string));
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].Contains("DAC-4B.DEF"))
                {
                    files[i] = files[i].Replace("DAC-4B.DEF", "DAC-4.DEF");
                    break;
                }
            }

            // The first file's lists become the merge buffers; later files are appended to them.
            CProjectEntries projEntriesFile = null;
            CProjectEntries prjEntriesBuffer = null;
            CKonfigEntries cnfEntriesFile = null;
            CKonfigEntries cnfEntriesBuffer = null;
            // Project entry lists from the second file onward are collected here and appended in
            // one AddRange call after the loop.
            System.Collections.Generic.List<CProjectEntries> list = new List<CProjectEntries>();

            // DefaultKonfig is rebuilt from empty text and then filled with one NewKonfEntry per
            // configuration entry of every file.
            cData.DefaultKonfig = new NewKonfig(cData, "");
            string s = "";
            try
            {
                // filesFound keeps growing as a ';'-separated list of every file name read.
                cData.LevelReached = 0;
                //Read into CnfEntriesFile and PrjEntriesFile

                foreach (string strFileName in files)
                {
                    s = Path.GetFileName(strFileName);
                    cData.filesFound = cData.filesFound + s + ";";
                    // Each file goes through the full ReadDeviceData, which replaces
                    // cData.KonfigEntries and ProjectEntries. They are captured immediately,
                    // before the next file overwrites them.
                    ReadDeviceData(cData.GetExecPath() + s, false, false);
                    cnfEntriesFile = cData.KonfigEntries;
                    // For a .DET file, every parameter just read is flagged as new. ReadDeviceData
                    // carries flags over by position, so these flags pass into the next file's
                    // list when both lists have the same length.
                    bool isDet = (s.ToUpper().IndexOf(".DET") != -1);
                    if (isDet)
                        SetProjectEntryToNewState();
                    projEntriesFile = cData.ProjectEntries;
                    // The file's leading PWD entries are attached to its own configuration entries
                    // before merging.
                    GetPasswordData(cnfEntriesFile, projEntriesFile);
                    //Store added project entries to Defaults - but with new compiled cnfEntries
                    for (int pos = 0; pos < cnfEntriesFile.Length; pos++)      // search project entries objects
                    {
                        // This repeats the per-column attachment done in ReadDeviceData, but it
                        // fills DefaultKonfig with copies of each parameter valid in the entry's
                        // column.
                        NewKonfEntry newKonfEntry = new NewKonfEntry(cData, cnfEntriesFile.Entry[pos]);
                        for (int glb = 0; glb < projEntriesFile.Length; glb++)
                        {
                            int Idx1 = cnfEntriesFile.Entry[pos].Column - 1;
                            if (projEntriesFile.Entry[glb].ValidInMode[Idx1] != "----------------")
                            {
                                string validInMode = projEntriesFile.Entry[glb].ValidInMode[Idx1];

                                CProjectEntry cpEntry = new CProjectEntry(projEntriesFile.Entry[glb]);
                                //Copy the selected valid fields
                                cpEntry.ValidInMode = new string[] { validInMode };
                                newKonfEntry.projectItems.Add(cpEntry);
                            }
                        }
                        cData.DefaultKonfig.Entrys.Add(newKonfEntry);
                    }

                    // The first file's lists are kept as the buffers; for later files,
                    // configuration entries are added with Add and project lists are gathered in
                    // list.
                    if (cnfEntriesBuffer == null)
                    {
                        cnfEntriesBuffer = cnfEntriesFile;
                        prjEntriesBuffer = projEntriesFile;
                    }
                    else
                    {
                        cnfEntriesBuffer.Add(cnfEntriesFile);
                        list.Add(projEntriesFile);
                    }
                }
                if (prjEntriesBuffer != null)
                    prjEntriesBuffer.AddRange(list);
                // ProjectSettings was created by the first file read, and its language and
                // selection are reset to 0 here.
                cData.ProjectSettings.projectLanguage = 0;
                cData.ProjectSettings.projectSelection = 0;

                // Sorting Konfiguration Entries List

                ArrayList arrayList = new ArrayList();
                arrayList.AddRange(cnfEntriesBuffer.Entry);

                // myReverserClass sorts ascending and case-insensitively by padded type plus
                // version, the same key as CompEntry.
                IComparer myComparer = new myReverserClass();
                arrayList.Sort(myComparer);
                cnfEntriesBuffer.Entry = (CKonfigEntry[])arrayList.ToArray(typeof(CKonfigEntry));

                //Sort devices by Type
                //list from file contains only one entry for each type.
                ReplaceDeviceType("DAC-4", "DAC-4B");
                // Types are renamed around the sort so DAC-4 entries sort under the key DAC-4B and
                // DMA-2A under DMA-2+, then renamed back. ReplaceDeviceType matches the whole
                // type, while ReplaceDMA2 matches any substring.
                ReplaceDMA2("DMA-2A", "DMA-2+");
                cData.DefaultKonfig.Entrys.Sort(CompEntry);
                ReplaceDeviceType("DAC-4B", "DAC-4");
                ReplaceDMA2("DMA-2+", "DMA-2A");

                // AktKonfig is built from the sorted DefaultKonfig.
                cData.AktKonfig = new NewKonfig(cData, cData.DefaultKonfig);
                // A device gets a warning box when none of its items has a ComID equal to its
                // oPModeID; loading still continues.
                for (int i = 0; i < cData.AktKonfig.Entrys.Count; i++)       //loop for all selected devices
                {
                    bool validOp = false;
                    for (int cnt = 0; cnt < cData.AktKonfig.Entrys[i].projectItems.Count; cnt++)
                        if (cData.AktKonfig.Entrys[i].projectItems[cnt].ComID == cData.AktKonfig.Entrys[i].oPModeID)
                            validOp = true;
                    if (!validOp)
                    {
                        string devVersion = cData.AktKonfig.Entrys[i].device.Type + "  " + cData.AktKonfig.Entrys[i].Version;
                        devVersion = "No valid Items for " + devVersion;
                        MessageBox.Show(devVersion, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                // The merged lists replace those left by the last file read, and ProjectEntries
                // and DefaultProjectEntries refer to the same object.
                cData.KonfigEntries = cnfEntriesBuffer;
                cData.ProjectEntries = prjEntriesBuffer;
                cData.DefaultProjectEntries = prjEntriesBuffer;

                // In simulation mode, every device type's merged entries are also written out as
                // separate .DEF files.
                if (cData.Simulate)
                {
                    WriteDefaultFiles();

                }
                DeleteTemporaryFiles();
            }
            catch (Exception ex1)
            {
                // Any exception during loading reports the last file name stored in s, sets
                // BlockWrite and asks the application to exit.
                ApplConfig.BlockWrite = true;
                MessageBox.Show(cData.GetExecPath() + " Fatal error. Can't read file: " + s + "\n\n" + ex1.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }
        //-------------------------------------------------------------------------
        private void ReplaceDeviceType(string oldType, string newType)
        {
            // Only types that equal oldType exactly are renamed.
            for (int i = 0; i < cData.DefaultKonfig.Entrys.Count; i++)
            {
                if (cData.DefaultKonfig.Entrys[i].device.Type == oldType)
                {
                    cData.DefaultKonfig.Entrys[i].device.Type = newType;
                }
            }
        }
        //-------------------------------------------------------------------------
        private void ReplaceDMA2(string oldType, string newType)
        {
            // The substring is replaced anywhere in the type, so "DMA-2A/X" becomes "DMA-2+/X".
            for (int i = 0; i < cData.DefaultKonfig.Entrys.Count; i++)
            {
                if (cData.DefaultKonfig.Entrys[i].device.Type.Contains(oldType))
                {
                    cData.DefaultKonfig.Entrys[i].device.Type = cData.DefaultKonfig.Entrys[i].device.Type.Replace(oldType, newType);
                }
            }
        }
        //-------------------------------------------------------------------------
        private void WriteProjectEntries()
        {
            string strPath = cData.GetExecPath() + "NewKonfig" + Path.DirectorySeparatorChar;

            StreamWriter writer = new StreamWriter(strPath + "Parameters.txt");

            for (int i = 0; i < cData.DefaultProjectEntries.Entry.Length; i++)
            {
                if (cData.DefaultProjectEntries.Entry[i].Name == "E 00")
                {
                    writer.WriteLine(cData.DefaultProjectEntries.Entry[i].ToString());
                }
            }
            writer.Close();
        }
        //-------------------------------------------------------------------------
        private void WriteDefaultFiles()
        {
            // Consecutive entries of the same device type form an index range, and each range is
            // written as NewKonfig/<type>.DEF. Because ranges are consecutive runs, this depends
            // on AktKonfig being sorted so that equal types sit next to each other.
            for (int k = 0; k < cData.AktKonfig.Entrys.Count; k++)
            {
                string target = cData.AktKonfig.Entrys[k].device.Type;
                int minIndex = -1;
                int maxIndex = -1;
                // The scan finds the first index of target and ends the range at the first later
                // index with another type. It then moves k to the range end so the outer loop
                // continues with the next type. With types A, A, B: k=0 gives range 0..1 and k
                // becomes 1, then k=2 gives range 2..2.
                for (int n = 0; n < cData.AktKonfig.Entrys.Count; n++)
                {
                    if (target == cData.AktKonfig.Entrys[n].device.Type && minIndex == -1)
                        minIndex = n;
                    if (minIndex != -1 && target != cData.AktKonfig.Entrys[n].device.Type)
                    {
                        maxIndex = n - 1;
                        k = maxIndex;
                        break;
                    }
                    if (n == (cData.AktKonfig.Entrys.Count-1))
                    {
                        maxIndex = n ;
                        break;
                    }
                }
                // A "/" in the type would be read as a path separator, so it is replaced with "_".
                target = target.Replace("/", "_");
                string strPath = cData.GetExecPath() + "NewKonfig" + Path.DirectorySeparatorChar;
                // The output folder is created on first use.
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }

                WriteData(strPath + target + ".DEF", minIndex, maxIndex);
            }
        }

        public void GetPasswordData(CKonfigEntries cnfEntriesFile, CProjectEntries prjEntriesFile)
        {
            // PWD entries are expected at the start of the project entries. Collection stops at
            // the first non-PWD entry, so PWD entries placed after it are not picked up.
            for (int glb = 0; glb < prjEntriesFile.Entry.Length; glb++)       // search project entries objects
            {
                if (prjEntriesFile.Entry[glb].Name != "PWD")
                //Leave method if 1st none password entry is found ...
                //increased speed by 20 because project entries file contains
                //over 900 entries ...
                {
                    return;
                }
                for (int pos = 0; pos < cnfEntriesFile.Length; pos++)      // search konfig entries
                {
                    // Each PWD entry is added to every configuration entry whose column field is
                    // not the dash placeholder, and Unit is passed as the level.
                    if (prjEntriesFile.Entry[glb].ValidInMode[cnfEntriesFile.Entry[pos].Column - 1] != "----------------") //P-OU-029012 korrigiert
                    {
                        cnfEntriesFile.Entry[pos].pwdEntries.AddPwdEntry(prjEntriesFile.Entry[glb].ComID, prjEntriesFile.Entry[glb].Unit);
                    }
                }
            }
        }

        private void SetProjectEntryToNewState()
        {
            // Every entry of the current ProjectEntries is flagged as new.
            for (int pos = 0; pos < cData.ProjectEntries.Length; pos++)
                cData.ProjectEntries.Entry[pos].IsNewParameter = true;
        }

        private void DeleteTemporaryFiles()
        {
            string temp;
            string path;
            // ht records the first entry index for each AliasType-VersionId key; only repeats of a
            // key lead to deletions.
            Hashtable ht = new Hashtable();
            for (int i = 0; i < cData.AktKonfig.Entrys.Count; i++)
            {

                try
                {
                    // An exception anywhere in this step is written to the console and rethrown,
                    // and it reaches CreateDefaultDat's handler.
                    temp = cData.AktKonfig.Entrys[i].device.AliasType + "-" + cData.AktKonfig.Entrys[i].GetVersionId();

                    if (ht.Contains(temp))
                    {
                        // The key is extended by the version's last character, '*' is removed and
                        // "-0" becomes "-". For example, key "AB-0712" with a version ending in
                        // "3" gives "AB-07123", then "AB-7123". An empty Version makes Substring
                        // throw.
                        int last = cData.AktKonfig.Entrys[i].Version.Length;
                        string tempStr2 = temp + cData.AktKonfig.Entrys[i].Version.Substring(last - 1, 1);
                        tempStr2 = tempStr2.Replace("*", "");
                        if (tempStr2.Contains("-0"))
                            tempStr2 = tempStr2.Replace("-0", "-");

                        DirectoryInfo info = new DirectoryInfo(Application.StartupPath);
                        //Prüft alle *.DET dateien ab
                        FileInfo[] files = info.GetFiles("*.DET");
                        foreach (FileInfo file in files)
                        {
                            //Edit-Version
                            path = Path.Combine(Application.StartupPath, file.Name);
                            // A .DET file matches if its name contains the extended key, or the
                            // key with "DAC-5" or "DMA-3" removed.
                            if (file.Name.Contains(tempStr2) ||
                                file.Name.Contains(tempStr2.Replace("DAC-5", "")) ||
                                file.Name.Contains(tempStr2.Replace("DMA-3", ""))) // löschen von DET-Dateien alt/neu-Version
                            {
                                if (File.Exists(path))
                                {
                                    // Each deleted file also removes at most one matching entry
                                    // from DefaultKonfig.
                                    File.Delete(path);
                                    //Default Version
                                    DeleteDefaultVersion(tempStr2);
                                }
                            }
                        }
                    }
                    else
                    {
                        ht.Add(temp, i);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// At most one DefaultKonfig entry is removed: the first whose version, stripped of ',' and
        /// '*' and cut to four characters, occurs in the given string and whose ValidLEDs equals
        /// one of the two fixed patterns. For example, "12,345" becomes "1234".
        /// </summary>
        private void DeleteDefaultVersion(string version)
        {
            string str = version;
            foreach (NewKonfEntry entry in cData.DefaultKonfig.Entrys)
            {
                string temp = entry.Version.Replace(",", "").Replace("*", "");
                if (temp.Length > 4)
                {
                    temp = temp.Substring(0, 4);
                }
                //  if there are old versions without the values yet, they are defined "x" and will not be deleted!
                if (str.Contains(temp) && (entry.ValidLEDs == "xxxxxxxxxxxxxxxx" || entry.ValidLEDs == "xxxxxxxxxxxxxx--"))
                {
                    // The break right after Remove is needed, because changing the list during
                    // foreach would make the next iteration throw InvalidOperationException.
                    cData.DefaultKonfig.Entrys.Remove(entry);
                    break;
                }
            }
        }

        //-------------------------------------------------------------------------
        #region DLL imports
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class FindData
        {
            /// <summary>
            /// Sequential layout keeps the fields in declaration order for marshalling, and the two
            /// strings are marshalled inline as fixed buffers of 256 and 14 characters.
            /// </summary>
            public int fileAttributes;
            public int creationTime_lowDateTime;
            public int creationTime_highDateTime;
            public int lastAccessTime_lowDateTime;
            public int lastAccessTime_highDateTime;
            public int lastWriteTime_lowDateTime;
            public int lastWriteTime_highDateTime;
            public int nFileSizeHigh;
            public int nFileSizeLow;
            public int dwReserved0;
            public int dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string fileName = null;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string alternateFileName = null;
        }

        public class LibWrap
        {
            /// <summary>
            /// CharSet.Auto makes the runtime call the Unicode variant of each function on current
            /// Windows.
            /// </summary>
            [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr FindFirstFile(string fileName, [In, Out] FindData findFileData);

            [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
            public static extern bool FindNextFile(IntPtr hFindFile, [In, Out] FindData findFileData);
        }
        #endregion
        /// <summary>
        /// The sort key is the type padded to 12 characters followed by the version. Versions
        /// shorter than 6 characters get a single leading zero, and '*' becomes 'z' before a
        /// case-insensitive compare, so "1.23*" becomes "01.23z" and sorts after "01.23a".
        /// </summary>
        private static int CompEntry(CKonfigEntry x, CKonfigEntry y)
        {
            string valueX = x.Version;
            string valueY = y.Version;
            if (valueX.Length < 6)
                valueX = "0" + valueX;
            if (valueY.Length < 6)
                valueY = "0" + valueY;

            valueX = valueX.Replace('*', 'z');
            valueY = valueY.Replace('*', 'z');

            string xs = x.device.Type.PadRight(12) + valueX;
            string ys = y.device.Type.PadRight(12) + valueY;
            int n = new CaseInsensitiveComparer().Compare(xs, ys);
            return n;
        }

    }//end class

}//end namspace
