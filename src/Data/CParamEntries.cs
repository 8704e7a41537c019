/*
 * Turns a parameter dump from a device into project entries. The constructor takes the dump as a
 * string, which it also writes to ReadedParams.dat, or reads it back from that file when the
 * string is null. Each line between the two header lines and the final line becomes a CParamEntry.
 * DeleteInternalColumns then filters that array, and AddToProjectEntrys turns the survivors into
 * CProjectEntry objects added to the selected konfig, so the two must run in this order.
 * CParamEntry parses either the space-separated built-in line form or the semicolon-separated
 * standalone form, and can produce a project entry by itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DormeVex.Data
{
    #region " CParamEntries "

    /// <summary>
    /// Beschreibung der Klasse CParamEntries.
    /// </summary>
    public class CParamEntries
    {
        /// <summary>
        /// Datenfelder.
        /// </summary>
        public CParamEntry[] Entry;
        /// <summary>
        /// Shared application data: the source of paths, lookup tables, the device type and the
        /// konfig that receives the converted entries.
        /// </summary>
        private CData cData;
        /// <summary>
        /// Highest Column seen while parsing. DeleteInternalColumns turns 0, or anything above 7,
        /// into 7 and uses the result as an exclusive upper bound.
        /// </summary>
        private int maxColumnIndex = 0;

        #region " CParamEntries(CData, string) "

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_cData">CData: </param>
        /// <param name="_stream">string: </param>
        public CParamEntries(CData _cData, string _stream, bool isNewParameter)
        {
            // Lines of the dump after carriage returns are stripped.
            string[] _readedParams;
            cData = _cData;
            // Append is set only when no string was given. A supplied dump therefore overwrites
            // the file, while the standalone path opens the file without truncating it (creating
            // it if absent), so the previous dump survives to be read back below.
            StreamWriter sw = new StreamWriter(cData.GetExecPath() + "ReadedParams.dat", _stream == null);
         
            //Save the content in a file
            if (_stream != null)   //buildin
            {
                // The raw dump is written before any parsing, so the file holds it even if a later
                // line fails to parse.
                sw.Write(_stream);

                sw.Close();
            }
            else    //standalone
            {
                sw.Close();
                // The writer is closed first, then the whole file is read as the dump.
                StreamReader sr = new StreamReader(cData.GetExecPath() + "ReadedParams.dat");
                _stream = sr.ReadToEnd();
                sr.Close();
            }

            // Removing "\r" lets CRLF and LF dumps split the same way on '\n'.
            _stream = _stream.Replace("\r", "");
            _readedParams = _stream.Split('\n');
            Entry = new CParamEntry[_readedParams.Length - 3];
            
            for (int i = 0; i < Entry.Length; i++)
            {
                // The offset of 2 skips the two header lines.
                Entry[i] = new CParamEntry(cData, _readedParams[i + 2]);
                // Built-in lines always parse with Column 0, so for a built-in dump the maximum
                // stays 0.
                if (Entry[i].Column > maxColumnIndex)
                {
                    maxColumnIndex = Entry[i].Column;
                }
            }

            // Filtering must come before the conversion, because the conversion walks the filtered
            // Entry array.
            DeleteInternalColumns();
            AddToProjectEntrys(isNewParameter);
            //Add auxvalues and spec cols
            cData.AktKonfig.AddVersions(cData.zenmezoAppl.cBFilter, cData.zenmezoAppl.cBVersion);
        }
        #endregion

        #region " DeleteInternalColumns() "

        /// <summary>
        /// Keeps only the entries that pass the checks below and replaces Entry with clones of
        /// them. An entry is dropped when its Column is not below the limit, when its ParNumber is
        /// 154, or when its name is empty, "X", one of the listed E-names, or has no match on a
        /// DAC4 device.
        /// </summary>
        private void DeleteInternalColumns()
        {
            
            // Example: standalone columns up to 5 leave the limit at 5, so entries in column 5 are
            // dropped. Built-in dumps (maximum 0) and dumps with columns above 7 use 7.
            if(maxColumnIndex == 0 || maxColumnIndex > 7)
            {
                maxColumnIndex = 7;
            }
            List<CParamEntry> lstCorrectEntries = new List<CParamEntry>();
            int i;
            for (int p = 0; p < Entry.Length; p++)
            {
                string name;
                // On DAC4 the name comes from the default project entries, matched by ComID
                // against ParNumber. An entry without a match keeps the "REMOVE" marker and is
                // dropped.
                if (cData.DeviceType == DeviceTypeEnum.DAC4)
                {
                    name = "REMOVE";
                    for (i = 0; i < cData.DefaultProjectEntries.Entry.Length; i++)
                    {
                        if (cData.DefaultProjectEntries.Entry[i].ComID == Entry[p].ParNumber.ToString())
                        {
                            name = cData.DefaultProjectEntries.Entry[i].Name.ToUpper().Trim();
                            break;
                        }
                    }
                    
                }
                else
                {
                    // Other devices use the parsed name, upper-cased and trimmed so the
                    // comparisons below ignore case and padding.
                    name = Entry[p].ParName.ToUpper().Trim();
                }

                // These names are mapped to "INTERNAL" so that the single test below drops them
                // all.
                if(name == "E 21" || name == "E 22" || name == "E 23" || name == "E 24" || name == "E 25" || name == "E 26" 
                    || name == "E 27" || name == "E 30" || name == "E 31" || name == "E 32" || name == "E 33" || name == "E 34"
                    || name == "E 35" || name == "E 36" || name == "E 37")
                {
                    name = "INTERNAL";
                }

                // Column is compared strictly, so an entry in the limit column itself is excluded.
                if (Entry[p].Column < maxColumnIndex && name != "X" && name != "" 
                    && Entry[p].ParNumber != 154 && name != "INTERNAL" && name != "REMOVE")
                {
                    lstCorrectEntries.Add(Entry[p]);
                }
            }
            // Entry is reallocated at the filtered size.
            Entry = new CParamEntry[lstCorrectEntries.Count];

            i = 0;
            foreach(CParamEntry e in lstCorrectEntries)
            {
                // Stores copies made with the clone constructor, not the filtered instances
                // themselves.
                Entry[i++] = new CParamEntry(e);
            }

                        
        }
        #endregion

        #region " AddToProjectEntrys() "

        /// <summary>
        /// Converts each filtered entry into a CProjectEntry and adds it to the projectItems of the
        /// selected konfig in AktKonfig, tagged with isNewParameter. Names, positions, units and
        /// flags missing from the dump are filled in from the default and the current konfigs.
        /// </summary>
        private void AddToProjectEntrys(bool isNewParameter)
        {
            string tmpName = "";
            Int32 tmpComID = 0;
            string tmpMin = "";
            string tmpMax = "";
            // Units and flags are reset for each entry and set again by the komStandard lookup
            // below when it finds a match.
            int itemsCount = cData.ProjectEntries.Entry.Length;
            string tmpUnit = "";
            Ctrls tmpInvisible = new Ctrls();
            Ctrls tmpCalibrate = new Ctrls();
            Ctrls tmpDownloadall = new Ctrls();
            Ctrls tmpNovalidation = new Ctrls();
            Ctrls tmpCalibok = new Ctrls();
            Ctrls tmpCalibdata = new Ctrls();
            Ctrls tmpCalibUpload = new Ctrls();
            Ctrls tmpCid = new Ctrls();
            Int32 tmpRow = 0;
            Int32 tmpColumn = 0;
            string tmpValidity = "";
            // Index into AktKonfig.Entrys of the konfig whose units and flags are copied; -1 skips
            // that lookup.
            Int32 komStandard = cData.KonfigEntries.GetMajorVersionValidKonfig();

            for (int p = 0; p < Entry.Length; p++)
            {
                //For unknown ComIDs skip this ComID
                try
                {
                    // Any exception in this block, such as from formatting Min or Max, skips the
                    // entry.
                    tmpName = Entry[p].ParName.Trim();
                    tmpRow = Entry[p].Row;
                    tmpColumn = Entry[p].Column;
                    // An entry without a name takes it from the first default konfig device with
                    // the current AliasType that lists this ComID.
                    if (tmpName == "")
                    {
                        bool found = false;
                        foreach (NewKonfEntry device in cData.DefaultKonfig.Entrys)
                        {
                            // found ends the outer loop once the inner loop has matched.
                            if (found) break;
                            if (device.device.AliasType == cData.AliasType)
                            {
                                foreach (CProjectEntry item in device.projectItems)
                                {
                                    if (Entry[p].ParNumber.ToString() == item.ComID)
                                    {
                                        tmpName = item.Name;
                                        // Row and Column are copied only when both are still 0, so
                                        // positions already read from a standalone dump are kept.
                                        if (tmpRow == 0 && tmpColumn == 0)
                                        {
                                            tmpRow = item.Row;
                                            tmpColumn = item.Column;
                                        }
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    tmpComID = Entry[p].ParNumber;

                    // ComIDs 31, 32, 39, 40 and 125 through 152 are never added to the project.
                    if (tmpComID == 31 || tmpComID == 32 || tmpComID == 39 || tmpComID == 40 || (tmpComID > 124 && tmpComID < 153))
                    {
                        continue;
                    }

                    tmpMin = cData.FormatReceiveValue(Entry[p].Min, Entry[p].Format);
                    tmpMax = cData.FormatReceiveValue(Entry[p].Max, Entry[p].Format);
                    tmpUnit = "";
                    tmpInvisible = new Ctrls();
                    tmpCalibrate = new Ctrls();
                    tmpDownloadall = new Ctrls();
                    tmpNovalidation = new Ctrls();
                    tmpCalibok = new Ctrls();
                    tmpCalibdata = new Ctrls();
                    tmpCalibUpload = new Ctrls();
                    tmpCid = new Ctrls();
                    // Sixteen "x" characters, the same text GetProjectEntry writes into the last
                    // mode slot.
                    tmpValidity = "xxxxxxxxxxxxxxxx";
                }
                catch (Exception)
                {
                    continue;
                }



                //Find komstandard-setting from DefaultData, is tmpUnit different?
                if (komStandard != -1)
                {
                    // The first project item with the same numeric ComID supplies the unit and
                    // flags; Convert.ToInt32 makes "07" and "7" equal.
                    foreach (CProjectEntry projEntry in cData.AktKonfig.Entrys[komStandard].projectItems)
                    {
                        if (tmpComID == Convert.ToInt32(projEntry.ComID))
                        {
                            tmpUnit = projEntry.Unit;
                            tmpInvisible = projEntry.Invisible;
                            tmpCalibrate = projEntry.Calibrate;
                            tmpDownloadall = projEntry.Downloadall;
                            tmpNovalidation = projEntry.Novalidation;
                            tmpCalibok = projEntry.Calibok;
                            tmpCalibdata = projEntry.Calibdata;
                            tmpCalibUpload = projEntry.Calibupload;
                            tmpCid = projEntry.Cid;
                            // Same rule as above: a position already found is kept.
                            if (tmpRow == 0 && tmpColumn == 0)
                            {
                                tmpRow = projEntry.Row;
                                tmpColumn = projEntry.Column;
                            }
                            break;
                        }
                    }
                }

                // ComID 110 is always stored without a unit.
                if(tmpComID == 110)
                {
                    tmpUnit = "";
                }

                CProjectEntry tmpProjectEntry = new CProjectEntry(cData);
                tmpProjectEntry.Name = tmpName;
                tmpProjectEntry.ComID = tmpComID.ToString();
                tmpProjectEntry.Unit = tmpUnit;
                tmpProjectEntry.Invisible = tmpInvisible;
                tmpProjectEntry.Calibrate = tmpCalibrate;
                tmpProjectEntry.Downloadall = tmpDownloadall;
                tmpProjectEntry.Novalidation = tmpNovalidation;
                tmpProjectEntry.Calibok = tmpCalibok;
                tmpProjectEntry.Calibdata = tmpCalibdata;
                tmpProjectEntry.Calibupload = tmpCalibUpload;
                tmpProjectEntry.Cid = tmpCid;
                tmpProjectEntry.Row = tmpRow;
                tmpProjectEntry.Column = tmpColumn;
                tmpProjectEntry.Min = tmpMin;
                tmpProjectEntry.Max = tmpMax;
                tmpProjectEntry.Format = Entry[p].Format;
                bool succeed = true;
                // If the value fails to format, the entry is marked as failed and is not added,
                // even though its Min and Max were accepted.
                try
                {
                    tmpProjectEntry.Value = cData.FormatReceiveValue(Entry[p].Value, Entry[p].Format);
                }
                catch (FormatException)
                {
                    succeed = false;
                }
                tmpProjectEntry.ValidInMode = new string[] { tmpValidity };
                tmpProjectEntry.IsNewParameter = isNewParameter;
                tmpProjectEntry.Step = "";
                tmpProjectEntry.Relation = "";
                if (succeed)
                {
                    // Only entries with a column below 7 reach the konfig.
                    if (tmpProjectEntry.Column < 7)
                    {
                        cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].projectItems.Add(new CProjectEntry(tmpProjectEntry));
                    }
                }
            }
        }
        #endregion
    }
    #endregion

    #region " CParamEntry "

    /// <summary>
    /// Beschreibung der Klasse CParamEntry.
    /// </summary>
    public class CParamEntry
    {
        /// <summary>
        /// Datenfelder.
        /// </summary>
        public int ParNumber;
        /// <summary>
        /// Built-in lines get this from GetParNameByNumber; standalone lines get it from their
        /// second field.
        /// </summary>
        public string ParName;
        /// <summary>
        /// Layout position. Built-in lines always set Column and Row to 0.
        /// </summary>
        public Int32 Column;
        public Int32 Row;
        public string Value;
        /// <summary>
        /// Kept as read and passed on by GetProjectEntry; nothing here interprets it.
        /// </summary>
        public string MirrorValue;
        /// <summary>
        /// Built-in parsing passes this through an integer, so "05" becomes "5". Standalone text is
        /// kept unchanged.
        /// </summary>
        public string Format;
        public string Min;
        public string Max;
        private CData cData;

        #region " CParamEntry(Data, ParNumber, Item)"

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="_cData">CData: </param>
        /// <param name="Item">string: </param>
        public CParamEntry(CData _cData, string Item)
        {
            //Split Item by ;
            //Buildin): P154 aux 0 0.0 2.5 1 0.0 120.0 #P154 aux 0 0.0 2.5 1 0.0 120.0
            //Standalone): P92  1: Auxvalue2  0  1  0.00  2.5  1  0.0  120.0
            string[] SplitList = Item.Split(';');

            cData = _cData;

            // A line with no ';' is the built-in form. A line with at least one ';' is read as the
            // standalone form with nine fields.
            if (SplitList.Length == 1)  // buildin device
            {
                //Split Item by space
                SplitList = Item.Split(' ');

                // Fields must be separated by single spaces, because Split(' ') keeps empty fields
                // and would shift the indices. The first field drops its leading letter, so "P154"
                // gives 154.
                ParNumber = Convert.ToInt32(SplitList[0].Substring(1)); //ParNumber from parameter list
                ParName = cData.GetParNameByNumber(ParNumber);    //ParName from parameter list
                Column = 0;
                Row = 0;
                Value = SplitList[1];       //ParValue
                MirrorValue = SplitList[2]; //mirror of parvalue ("in mV/A")
                // Parsing to int and back throws on a non-numeric format and drops leading zeros.
                Format = Convert.ToInt32(SplitList[3]).ToString(); //format
                Min = SplitList[4];       //min value
                Max = SplitList[5];       //max value
            }
            else    //standalone device
            {

                // Field order: number with one leading letter, name, column, row, value, mirror,
                // format, min, max. A line with fewer than nine fields throws.
                ParNumber = Convert.ToInt32(SplitList[0].Substring(1)); //ParNumber from parameter list
                ParName = SplitList[1];     //ParName from parameter list
                Column = Convert.ToInt32(SplitList[2]);  //Layouter attribute
                Row = Convert.ToInt32(SplitList[3]);     //Layouter attribute
                Value = SplitList[4];    //ParValue
                MirrorValue = SplitList[5]; //mirror of parvalue ("in mV/A")
                Format = SplitList[6];     //format
                Min = SplitList[7];     //min value
                Max = SplitList[8];     //max value
            }

           
        }

        /// <summary>
        /// clone Contructor
        /// </summary>
        /// <param name="clone">CParamEntry: </param>
        public CParamEntry(CParamEntry clone)
        {
            // Copies every field; the clone shares the same CData instance.
            ParNumber = clone.ParNumber;
            ParName = clone.ParName;
            Column = clone.Column;
            Row = clone.Row;
            Value = clone.Value;
            MirrorValue = clone.MirrorValue;
            Format = clone.Format;
            Min = clone.Min;
            Max = clone.Max;
            cData = clone.cData;
        }

        #endregion

        #region " GetProjectEntry(CProjectEntry) "

        /// <summary>
        /// Return Converted projectentry from paramentry
        /// </summary>
        /// <param name="_entry">CProjectEntry: projectEntry for validinmode length</param>
        /// <returns>CProjectEntry: converted Projectentry</returns>
        public CProjectEntry GetProjectEntry(CProjectEntry _entry)
        {
            // Builds a project entry from the parsed fields with empty Unit, Step and Relation.
            // Only the length of _entry.ValidInMode is taken from _entry.
            CProjectEntry projectEntry = new CProjectEntry(cData);

            projectEntry.Name = ParName;
            projectEntry.ComID = ParNumber.ToString();
            projectEntry.Unit = "";
            projectEntry.Step = "";
            projectEntry.Relation = "";
            projectEntry.Value = Value;
            projectEntry.Min = Min;
            projectEntry.Max = Max;
            projectEntry.Format = Format;
            projectEntry.Column = Column;
            projectEntry.Row = Row;
            projectEntry.MirrorValue = MirrorValue;
            // _entry.ValidInMode needs at least one element, since the last slot is always
            // written.
            projectEntry.ValidInMode = new string[_entry.ValidInMode.Length];

            // Example: a length of 3 gives two "----------------" slots followed by
            // "xxxxxxxxxxxxxxxx" in the last slot.
            for (int i = 0; i < projectEntry.ValidInMode.Length - 1; i++)
            {
                projectEntry.ValidInMode[i] = "----------------";
            }
            projectEntry.ValidInMode[projectEntry.ValidInMode.Length - 1] = "xxxxxxxxxxxxxxxx";

            return projectEntry;
        }
        #endregion
    }
    #endregion
}
