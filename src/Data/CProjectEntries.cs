/*
 * Holds the parameter lists of a project, read from semicolon-separated text, together with the
 * undo/redo history for their values. CProjectEntries turns a caption line and one CProjectEntry
 * per further line into an array. Each entry splits its line into fixed fields, scaling ids,
 * control tokens and one validity string per mode column. ParamHistory snapshots the Value strings
 * of cData.AktPrjItems before an edit and records the differences afterwards. Undo and redo write
 * those values back and can send them to the device. Every class works through the shared CData
 * instance, and Snapshot must run before the edit and Record after it.
 */
namespace DormeVex.Data
{
  using System;
  using System.Collections.Generic;
  using System.Collections;
  using System.IO;
  using System.Windows.Forms;
  using System.Threading;
  using System.Drawing;

  /// <summary>
  /// Undo-/redo-history of project parameter changes.
  ///
  /// Captures the CProjectEntry.Value strings of the active project list before
  /// a potential change and records the differences afterwards, so they can be
  /// undone and redone (optionally downloading them to the device again).
  /// </summary>
  public class ParamHistory
  {
    /// <summary>
    /// Record drops the oldest step once this count is exceeded, so no more than 200 steps are
    /// kept.
    /// </summary>
    public const int MaxSteps = 200;

    private readonly CData cData;
    /// <summary>
    /// Steps before index position have been applied; steps from position onwards can be redone.
    /// </summary>
    private readonly List<ParamHistoryStep> steps = new List<ParamHistoryStep>();
    /// <summary>
    /// Ranges from 0 to steps.Count; 0 means nothing is left to undo.
    /// </summary>
    private int position = 0;

    // the project list the snapshot/steps belong to (see CData.AktPrjItems)...
    private object listRef = null;
    // ...and the list for which the pending snapshot was taken
    private object snapRef = null;

    /// <summary>
    /// Raised after Clear, Record, Undo and Redo, and also when ListValid throws away steps that
    /// belong to a project list that has since been replaced.
    /// </summary>
    public event EventHandler Changed;

    public ParamHistory(CData _cData)
    {
      cData = _cData;
    }

    public List<ParamHistoryStep> Steps { get { return steps; } }

    /// <summary>Number of steps already applied (0..Steps.Count).</summary>
    public int Position { get { return position; } }

    /// <summary>
    /// Any exception while reading AktPrjItems gives null, which every caller treats as "no active
    /// project".
    /// </summary>
    private List<CProjectEntry> Items
    {
      get
      {
        try { return cData.AktPrjItems; }
        catch (Exception) { return null; }
      }
    }

    /// <summary>
    /// Keeps all step references consistent with the active project list.
    /// Must be called before step.Index values are dereferenced against the
    /// list. Returns false (and empties the history) when the list is no
    /// longer the one the steps belong to.
    /// </summary>
    private bool ListValid()
    {
      // Compares object references, not contents, so a rebuilt list with the same values still
      // counts as a different list.
      List<CProjectEntry> items = Items;
      if (items == null || items != listRef)
      {
        // The history is only emptied and Changed only raised when there was something to drop;
        // listRef is re-bound to the current list in both cases.
        if (steps.Count > 0)
        {
          steps.Clear();
          position = 0;
          OnChanged();
        }
        listRef = items;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reading CanUndo or CanRedo runs ListValid, so just querying them can empty the history and
    /// raise Changed.
    /// </summary>
    public bool CanUndo { get { return ListValid() && position > 0; } }
    public bool CanRedo { get { return ListValid() && position < steps.Count; } }

    /// <summary>
    /// This is the step Undo would apply, or null when undo is not possible; NextRedo is the
    /// matching step for Redo.
    /// </summary>
    public ParamHistoryStep NextUndo { get { return CanUndo ? steps[position - 1] : null; } }
    public ParamHistoryStep NextRedo { get { return CanRedo ? steps[position] : null; } }

    /// <summary>Drops all steps.</summary>
    public void Clear()
    {
      steps.Clear();
      position = 0;
      // Binds the emptied history to the current list, so the next CanUndo or Record does not
      // treat it as a list switch.
      listRef = Items;
      OnChanged();
    }

    /// <summary>
    /// Captures the current value strings of the active list, or null when no
    /// project is active. Pass the result to Record after the potential change.
    /// </summary>
    public string[] Snapshot()
    {
      List<CProjectEntry> items = Items;
      if (items == null) return null;
      // Record only accepts this snapshot while the active list is still this same object.
      snapRef = items;
      string[] values = new string[items.Count];
      // Only string references are copied; strings are immutable, so later assignments to Value
      // leave the snapshot unchanged.
      for (int i = 0; i < items.Count; i++) values[i] = items[i].Value;
      return values;
    }

    /// <summary>
    /// Records the difference between the given snapshot and the current
    /// value strings of the entries with a column greater than 1. Changes
    /// after the current position invalidate the redo steps.
    /// </summary>
    public void Record(string[] before, bool online)
    {
      List<CProjectEntry> items = Items;
      // Leaves without doing anything when the snapshot is missing, belongs to another list or has
      // a different entry count.
      if (before == null || items == null || items != snapRef || before.Length != items.Count) return;

      ParamHistoryStep step = new ParamHistoryStep();
      step.Online = online;
      for (int i = 0; i < items.Count; i++)
      {
        CProjectEntry e = items[i];
        // Only entries with Column greater than 1 are compared, and values are compared as text.
        // Example: before[3] is "10" and Value is now "12" on a Column 2 entry, which gives a
        // change with Index 3, OldValue "10" and NewValue "12".
        if (e.Column > 1 && before[i] != e.Value)
        {
          ParamHistoryChange c = new ParamHistoryChange();
          c.Index = i;
          c.ComID = e.ComID;
          c.Name = e.Name;
          c.Format = e.Format;
          c.OldValue = before[i];
          c.NewValue = e.Value;
          step.Changes.Add(c);
        }
      }
      // An edit that changed nothing adds no step and leaves the redo steps in place.
      if (step.Changes.Count == 0) return;

      // Clears steps recorded against an older list before the new step is added, then binds the
      // history to the list the step came from.
      ListValid();
      listRef = items;

      // A new edit drops the redo branch. Example: with 5 steps and position 3, steps 4 and 5 are
      // removed, the new step becomes the fourth, and position ends at 4.
      if (position < steps.Count)
        steps.RemoveRange(position, steps.Count - position);
      steps.Add(step);
      if (steps.Count > MaxSteps) steps.RemoveAt(0);
      position = steps.Count;
      OnChanged();
    }

    /// <summary>Undoes the last step.</summary>
    public bool Undo(IWin32Window owner)
    {
      if (!CanUndo) return false;
      // Position moves even when Apply returns false, so the return value only reports the device
      // download and not whether the local values were written.
      bool ret = Apply(steps[position - 1], true, owner);
      position--;
      OnChanged();
      return ret;
    }

    /// <summary>Re-applies the next step.</summary>
    public bool Redo(IWin32Window owner)
    {
      if (!CanRedo) return false;
      bool ret = Apply(steps[position], false, owner);
      position++;
      OnChanged();
      return ret;
    }

    /// <summary>Undoes/redoes until the given number of applied steps is reached.</summary>
    public bool JumpTo(int target, IWin32Window owner)
    {
      // Targets below 0 are raised to 0. Targets above Steps.Count are handled by CanRedo stopping
      // the loop. Any failed step makes the result false. Example: position 5 and target 2 give
      // three Undo calls.
      bool ret = true;
      if (target < 0) target = 0;
      while (position > target && CanUndo) ret &= Undo(owner);
      while (position < target && CanRedo) ret &= Redo(owner);
      return ret;
    }

    /// <summary>
    /// Writes the step's values into the active list first and, for online steps, then sends the
    /// same values to the device in the same order.
    /// </summary>
    private bool Apply(ParamHistoryStep step, bool undo, IWin32Window owner)
    {
      List<CProjectEntry> items = Items;

      for (int i = 0; i < step.Changes.Count; i++)
      {
        // Undo walks the changes from last to first and redo from first to last.
        ParamHistoryChange c = step.Changes[undo ? step.Changes.Count - 1 - i : i];
        // A change is skipped when its index is past the end of the list or that slot now holds a
        // different ComID.
        if (c.Index < items.Count && items[c.Index].ComID == c.ComID)
          items[c.Index].Value = undo ? c.OldValue : c.NewValue;
      }
      // Set even when changes were skipped, so the project is marked as needing to be saved.
      cData.storeNecessary = true;

      // Offline steps only change the local values and always report success.
      if (!step.Online) return true;

      bool ret = true;
      bool commOpened = false;
      Cursor oldCursor = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        try
        {
          // When the program is not in online mode, a connection is opened just for this download.
          // If InitComm fails the method returns false, but the local values stay changed and the
          // finally block still restores the cursor.
          if (!cData.OnlineModus)
          {
            commOpened = cData.Comm.InitComm(owner);
            if (!commOpened) return false;
          }
          for (int i = 0; i < step.Changes.Count; i++)
          {
            ParamHistoryChange c = step.Changes[undo ? step.Changes.Count - 1 - i : i];
            string v = undo ? c.OldValue : c.NewValue;
            // A failed parameter marks the result false, but the remaining parameters are still
            // sent.
            if (!cData.Comm.DownloadParameter(c.ComID, v, c.Format, false, false))
              ret = false;
          }
        }
        catch (Exception)
        {
          // An exception stops the remaining downloads and makes the result false.
          ret = false;
        }
      }
      finally
      {
        // Only a connection opened here is closed, so an existing online session stays open.
        if (commOpened) cData.Comm.ExitComm();
        Cursor.Current = oldCursor;
      }
      return ret;
    }

    private void OnChanged()
    {
      if (Changed != null) Changed(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Holds one parsed parameter list: a caption line and an array of entries, each carrying one
  /// validity string per mode column.
  /// </summary>
  public class CProjectEntries
  {
    private CData cData;

    public CProjectEntry[] Entry;
    public string Caption;
    public int ValidColumn = 0;
    /// <summary>
    /// Index into Entry of the operating-mode parameter; stays -1 when SetOpModeIndex finds none,
    /// and OperationMode then returns 0.
    /// </summary>
    private int opModeIndex = -1;


    public CProjectEntries(CData _cData, string _stream, string fileName)
    {
      cData = _cData;
      string[] lines = cData.SplitLines(_stream); // auto detect line terminator
      Caption = lines[0];
      Entry = new CProjectEntry[lines.Length - 1];

      for (int i = 0; i < Entry.Length; i++)
      {
        // A blank line only shows a message, and its slot is dropped after the loop.
        if (lines[i + 1].Trim() == "")
        {
          // The message quotes the line before the blank one (lines[i]), cut to 60 characters.
          MessageBox.Show("Error in file: " + fileName + "\nError after line: \n" + lines[i].Substring(0, Math.Min(60, lines[i].Length)) + " ............",
             "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        else
        {
          Entry[i] = new CProjectEntry(cData, lines[i + 1]);
        }
      }
      // Removes the slots of blank lines, so Entry can be shorter than the number of lines minus
      // one.
      Entry = Array.FindAll(Entry, entry => entry != null);
      SetOpModeIndex();
    }

    public int Length
    {
      get
      {
        return Entry.Length;
      }
    }
    #region public void AddRange(List<ProjectEntries> addList)

    /// <summary>
    /// Defaultwerteliste mit DEF-Dateien (LADEN UND VERGLEICH)
    /// Werden DEF-Dateien von unterschiedlicher Geräte geladen, so kommt es zu Verschiebungen und es ist nicht eindeutig welcher Eintrag zu welchem ValidInMode zugeordnent werden kann.
    /// Bei einem zweifach vergleich entspricht die Daten dem Vergleichsgerätes welche zuletzt geladen und verglichen wurde
    /// </summary>
    public void AddRange(List<CProjectEntries> addList)
    {
      // Each list's validity columns go into their own block of one wide table, and every other
      // column is filled with 16 dashes. Example: this list has 2 columns and addList holds one
      // list with 3, so validLength is 5. Entries from this list get [a,b,-,-,-] and added entries
      // get [-,-,c,d,e]. The column count of each list is taken from its first entry.
      if (addList == null || addList.Count == 0) return;

      List<CProjectEntries> items = new List<CProjectEntries>();
      items.Add(this);
      items.AddRange(addList);

      int length = 0;
      int validLength = 0;

      foreach (CProjectEntries entries in items)
      {
        length += entries.Entry.Length;
        validLength += entries.Entry[0].ValidInMode.Length;
      }

      CProjectEntry[] cProjectEntries = new CProjectEntry[length];

      int dataI = 0;
      int validOffset = 0;
      foreach (CProjectEntries entries in items)
      {
        int validMode = entries.Entry[0].ValidInMode.Length;

        for (int i = 0; i < entries.Entry.Length; i++)
        {
          CProjectEntry entry = entries.Entry[i];

          string[] newValid = new string[validLength];
          for (int j = 0; j < validLength; j++) newValid[j] = "----------------";

          for (int j = 0; j < validMode; j++) newValid[validOffset + j] = entry.ValidInMode[j];

          // The entry objects themselves are changed here, so any other holder of them sees the
          // widened ValidInMode.
          entry.ValidInMode = newValid;
          cProjectEntries[dataI++] = entry;
        }
        validOffset += validMode;
      }

      Entry = cProjectEntries;
      // The caption must contain "VALID": a missing one makes IndexOf return -1 and Substring
      // throw. The text before it is kept and one header is added per column.
      Caption = Caption.Substring(0, Caption.IndexOf("VALID"));

      for (int i = 0; i < validLength; i++)
      {
        // Writes headers such as "VALID_01        ;" with a two-digit number.
        Caption += String.Format("VALID_{0:D2}        ;", i + 1);
      }
    }
    #endregion

    /// <summary>
    /// Works like AddRange but for exactly one extra list: existing entries keep their columns on
    /// the left, the new list's columns go on the right, and the gaps are filled with dashes.
    /// </summary>
    public void Add(CProjectEntries newEntries)
    {
      CProjectEntry[] entry = new CProjectEntry[Entry.Length + newEntries.Entry.Length];
      int i = 0, j = 0, h = 0;
      int m1 = Entry[0].ValidInMode.Length;
      int m2 = newEntries.Entry[0].ValidInMode.Length;
      // newValid is a scratch buffer reused for every entry, which is why each entry gets its own
      // fresh copy further down.
      string[] newValid = new string[m1 + m2];

      for (i = 0; i < entry.Length; i++)
      {
        if (i < Entry.Length)
        {
          entry[i] = Entry[i];
          for (j = 0; j < m1; j++)
          {
            newValid[j] = Entry[i].ValidInMode[j];
          }
          for (j = 0; j < m2; j++)
          {
            newValid[j + m1] = "----------------";
          }
        }
        else
        {
          entry[i] = newEntries.Entry[i - Entry.Length];
          for (j = 0; j < m1; j++)
          {
            newValid[j] = "----------------";
          }
          for (j = 0; j < m2; j++)
          {
            newValid[j + m1] = newEntries.Entry[i - Entry.Length].ValidInMode[j];
          }
        }
        entry[i].ValidInMode = new string[newValid.Length];
        for (h = 0; h < newValid.Length; h++)
        {
          entry[i].ValidInMode[h] = newValid[h];
        }
      }
      Entry = entry;
      Caption = Caption.Substring(0, Caption.IndexOf("VALID"));
      // Header count comes from the widened first entry, which is m1 + m2.
      for (i = 0; i < Entry[0].ValidInMode.Length; i++)
      {
        Caption += String.Format("VALID_{0:D2}        ;", i + 1);
      }
    }

    // Finds opModeIndex
    public void SetOpModeIndex()
    {
      // The selection is forced to 0 during import, or when there is only one configuration entry.
      if ((cData.KonfigEntries.Entry.Length == 1 && cData.ProjectSettings.projectSelection != 0) || cData.import)
      {
        cData.ProjectSettings.projectSelection = 0;
      }
      for (int i = 0; i < Entry.Length; i++)
      {
        if (Entry[i].ComID == cData.OPModeId)
        {
          // The configuration entry's Column is 1-based, hence the -1. The first entry with the
          // operating-mode ComID whose validity string in that column is not all dashes is taken.
          if (Entry[i].ValidInMode[cData.KonfigEntries.Entry[cData.ProjectSettings.projectSelection].Column - 1] != "----------------")
          {
            opModeIndex = i;
            return;
          }
        }
      }
    }

    public int OperationMode()
    {
      if (opModeIndex == -1) return 0;
      // Throws FormatException when the stored Value is not an integer.
      return Convert.ToInt32(Entry[opModeIndex].Value);
    }

    /// <summary>
    /// Fügt eine neue Spalte am Ende der ValidInMode-Spalte hinzu
    /// Ist die Spalte noch nicht vorhanden wird diese hinten hängend angefügt
    /// </summary>
    public void AddNewValidColumn()
    {
      // The new array is sized from the first entry's column count, and the last slot is filled
      // with 16 dashes. Example: 3 columns become 4, and the fourth is "----------------".
      string[] tmpValid = new string[Entry[0].ValidInMode.Length + 1];
      tmpValid[tmpValid.Length - 1] = "----------------";

      for (int i = 0; i < Entry.Length; i++)
      {
        for (int j = 0; j < Entry[i].ValidInMode.Length; j++)
        {
          tmpValid[j] = Entry[i].ValidInMode[j];
        }
        // Every entry gets its own new array, so the entries do not share tmpValid.
        Entry[i].ValidInMode = new string[tmpValid.Length];
        for (int j = 0; j < tmpValid.Length; j++)
        {
          Entry[i].ValidInMode[j] = tmpValid[j];
        }
      }
    }

    /// <summary>
    /// entfernt alle ProjectEntries die nicht editiert werden können, nur für den Gerätetausch.
    /// </summary>
    public void ClearInvalidEntries()
    {
      // Reads from cData.ProjectEntries but stores the result in this instance's Entry; a list
      // with only one column is left as it is.
      if (cData.ProjectEntries.Entry[0].ValidInMode.Length == 1)
      {
        return;
      }
      // The column of the first configuration entry (1-based) decides which entries survive.
      int aktVal = cData.KonfigEntries.Entry[0].Column;
      ArrayList readEntrys = new ArrayList();

      for (int i = 0; i < cData.ProjectEntries.Length; i++)
      {
        string tmp = cData.ProjectEntries.Entry[i].ValidInMode[aktVal - 1];

        if (tmp != "----------------")
        {
          // A kept entry is cut down to the one validity string of that column, which becomes its
          // column 1.
          cData.ProjectEntries.Entry[i].ValidInMode = new string[1];
          cData.ProjectEntries.Entry[i].ValidInMode[0] = tmp;
          readEntrys.Add(cData.ProjectEntries.Entry[i]);
        }
      }
      Entry = new CProjectEntry[readEntrys.Count];
      for (int i = 0; i < Entry.Length; i++)
      {
        Entry[i] = (CProjectEntry)readEntrys[i];
      }
      // Every configuration entry now points to column 1 to match the single remaining validity
      // string.
      for (int i = 0; i < cData.KonfigEntries.Length; i++)
      {
        cData.KonfigEntries.Entry[i].Column = 1;
        cData.KonfigEntries.Entry[i].ColumnString = "1";
      }
      try
      {
        // Cuts the caption before the second column header; when there is no "VALID_02" the
        // Substring exception is caught and the caption stays as it is.
        Caption = Caption.Substring(0, Caption.IndexOf("VALID_02"));
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Copies default settings of the matching default configuration entry
    /// NEW KONFIG
    /// </summary>
    public void SetActualDefaults()
    {
      // The first configuration entry's alias type and version decide which default row is used
      // unless importing.
      string aliasType = cData.KonfigEntries.Entry[0].device.AliasType;
      string version = cData.KonfigEntries.Entry[0].Version;
      int defVersionEntryRow;

      if (cData.import)
      {
        defVersionEntryRow = cData.SelectedImportKonfigEntry;
      }
      else
      {
        defVersionEntryRow = cData.DefaultKonfig.GetVersionEntryRow(version, aliasType);
      }

      // -1 means no matching default row, and then nothing is changed.
      if (defVersionEntryRow == -1) return; // Kein geeigneter Default Eintrag gefunden ...exit

      int newSelection = cData.DefaultKonfig.Entrys[defVersionEntryRow].Column;
      if (cData.import)
      {
        cData.ProjectSettings.projectSelection = 0;
        cData.SetImportFileName();
        cData.storeNecessary = true;
        // The import path rebuilds the first AktKonfig entry from the chosen default row instead
        // of changing the project entries in place.
        ImportDataToSelectedVersion();
      }
      else  // NEW KONFIG
      {
        for (int i = 0; i < cData.KonfigEntries.Length; i++)
        {
          // Every configuration entry takes the device type of the chosen default row.
          cData.KonfigEntries.Entry[i].device.Type = cData.DefaultKonfig.Entrys[defVersionEntryRow].device.Type;
        }
        SetActualDefaultsToProjectEntries(newSelection);
      }
    }

    /// <summary>
    /// Compares each project entry (except "PWD") with the default entries that have the same ComID
    /// and are valid in validColumn (1-based). When several defaults match, the last one wins, and
    /// a format mismatch leaves the entry unchanged.
    /// </summary>
    private void SetActualDefaultsToProjectEntries(int validColumn)
    {
      double dMin = 0, dMax = 0, dVal = 0;

      for (int i = 0; i < cData.ProjectEntries.Length; i++) // Alle ProjectEntries der Konfig in Default-Entries kuerzen!!
      {
        if (cData.ProjectEntries.Entry[i].Name == "PWD")
        {
          continue;
        }
        for (int j = 0; j < cData.DefaultProjectEntries.Length; j++)  // (Nur gueltige Eintraege)
        {
          if (cData.DefaultProjectEntries.Entry[j].ValidInMode[validColumn - 1] != "----------------" &&
              cData.DefaultProjectEntries.Entry[j].ComID == cData.ProjectEntries.Entry[i].ComID)
          {
            if (cData.ProjectEntries.Entry[i].Format == cData.DefaultProjectEntries.Entry[j].Format)
            {
              // Min, Max and the current value are all converted with the default's format so they
              // can be compared as numbers.
              cData.FormatEditValue(cData.DefaultProjectEntries.Entry[j].Min, cData.DefaultProjectEntries.Entry[j].Format, ref dMin);
              cData.FormatEditValue(cData.DefaultProjectEntries.Entry[j].Max, cData.DefaultProjectEntries.Entry[j].Format, ref dMax);
              cData.FormatEditValue(cData.ProjectEntries.Entry[i].Value, cData.DefaultProjectEntries.Entry[j].Format, ref dVal);

              // Example: Min "0", Max "100" and Value "150" give dVal 150 > dMax 100, so the
              // default value is taken and Changed is set.
              if (dVal < dMin || dVal > dMax) // Wert ausserhalb festlegen auf default wert
              {
                cData.ProjectEntries.Entry[i].Value = cData.DefaultProjectEntries.Entry[j].Value;
                cData.ProjectEntries.Entry[i].Changed = true;
              }
              // Layout, format, unit and limits are always copied from the default, even when the
              // value was in range.
              cData.ProjectEntries.Entry[i].Row = cData.DefaultProjectEntries.Entry[j].Row;
              cData.ProjectEntries.Entry[i].Column = cData.DefaultProjectEntries.Entry[j].Column;
              cData.ProjectEntries.Entry[i].Format = cData.DefaultProjectEntries.Entry[j].Format;
              cData.ProjectEntries.Entry[i].Unit = cData.DefaultProjectEntries.Entry[j].Unit;
              cData.ProjectEntries.Entry[i].Min = cData.DefaultProjectEntries.Entry[j].Min;
              cData.ProjectEntries.Entry[i].Max = cData.DefaultProjectEntries.Entry[j].Max;
              // Only slot 0 of ValidInMode is overwritten; the array keeps its length.
              cData.ProjectEntries.Entry[i].ValidInMode[0] = cData.DefaultProjectEntries.Entry[j].ValidInMode[validColumn - 1];
            }
          }
        }
      }
    }

    private void ImportDataToSelectedVersion()
    {
      double dMin = 0, dMax = 0, dVal = 0;
      // Builds a new configuration entry from the selected default row, with copies of its project
      // items, then moves the old values across.
      NewKonfEntry newEntry = new NewKonfEntry(cData, (CKonfigEntry)cData.DefaultKonfig.Entrys[cData.SelectedImportKonfigEntry]);
      foreach (CProjectEntry item in cData.DefaultKonfig.Entrys[cData.SelectedImportKonfigEntry].projectItems)
      {
        // The copy constructor shares the Ctrls, SkalIds and ValidInMode objects with the default
        // items.
        CProjectEntry entry = new CProjectEntry(item);
        newEntry.projectItems.Add(entry);
      }
      for (int i = 0; i < newEntry.projectItems.Count; i++)
      {
        if (newEntry.projectItems[i].ComID == cData.AktKonfig.Entrys[0].oPModeID)
        {
          // opModeIndex here is a position in the new item list.
          opModeIndex = i;
        }
        for (int j = 0; j < cData.AktKonfig.Entrys[0].projectItems.Count; j++)
        {
          // Old and new items are matched by ComID, and values are only moved across when the
          // format is the same too.
          if (newEntry.projectItems[i].ComID == cData.AktKonfig.Entrys[0].projectItems[j].ComID)
          {
            if (newEntry.projectItems[i].Format == cData.AktKonfig.Entrys[0].projectItems[j].Format)
            {
              cData.FormatEditValue(newEntry.projectItems[i].Min, newEntry.projectItems[i].Format, ref dMin);
              cData.FormatEditValue(newEntry.projectItems[i].Max, newEntry.projectItems[i].Format, ref dMax);
              cData.FormatEditValue(cData.AktKonfig.Entrys[0].projectItems[j].Value, newEntry.projectItems[i].Format, ref dVal);

              // An in-range old value is taken over and marks Changed only when it differs from
              // the default. An out-of-range value is clamped instead. Example: Min "10", Max "20"
              // and old value "25" give Value "20" with Changed set.
              if (dVal >= dMin && dVal <= dMax) // Wert im gültigen Bereichs Übernehmen
              {
                if (newEntry.projectItems[i].Value != cData.AktKonfig.Entrys[0].projectItems[j].Value)
                {
                  newEntry.projectItems[i].Changed = true;
                }
                newEntry.projectItems[i].Value = cData.AktKonfig.Entrys[0].projectItems[j].Value;
              }
              else
              {
                if (dVal < dMin)
                {
                  newEntry.projectItems[i].Changed = true;
                  newEntry.projectItems[i].Value = newEntry.projectItems[i].Min;
                }
                if (dVal > dMax)
                {
                  newEntry.projectItems[i].Changed = true;
                  newEntry.projectItems[i].Value = newEntry.projectItems[i].Max;
                }
              }
            }
            else // Format havarie
            {
              // A format mismatch keeps the default value but marks the entry as changed.
              newEntry.projectItems[i].Changed = true;
            }
          }
        }
      }
      // The rebuilt entry replaces the first configuration entry of AktKonfig.
      cData.AktKonfig.Entrys[0] = newEntry;
    }
  }

  /// <summary>
  /// One parameter line: identity, layout, limits, current value, control flags, scaling ids and
  /// one validity string per mode column.
  /// </summary>
  public class CProjectEntry
  {
    private CData cData;
    #region Fields
    public string ComID;
    private string name;
    public string Format;
    public string Unit;
    public string Min;
    public string Max;
    public string Step;
    public string Value;
    public string Relation;
    #region NotEdited
    private bool notEdited = true;
    public bool NotEdited
    {
      get { return notEdited; }
      // Setting NotEdited to true also clears Changed; setting it to false leaves Changed as it
      // is.
      set
      {
        notEdited = value;
        if (notEdited)
        {
          Changed = false;
        }
      }
    }
    #endregion
    public string Name
    {
      get { return name; }
      // The setter trims, so names are stored without surrounding spaces.
      set { name = value.Trim(); }
    }

    public string ControlText = "";

    public Ctrls Invisible = new Ctrls();
    public Ctrls Calibrate = new Ctrls();
    public Ctrls Downloadall = new Ctrls();
    public Ctrls Novalidation = new Ctrls();

    public Ctrls Calibok = new Ctrls();
    public Ctrls Calibdata = new Ctrls();
    public Ctrls Calibupload = new Ctrls();

    public Ctrls UploadId = new Ctrls();

    public Ctrls Cid = new Ctrls();

    public SkalIds SkalId1 = new SkalIds();
    public SkalIds SkalId2 = new SkalIds();

    public bool Changed = false;
    /// <summary>
    /// Each string is padded with dashes to at least 16 characters; IsLoadable reads the character
    /// at the operating-mode index.
    /// </summary>
    public string[] ValidInMode;
    public int Column = 0;
    public int Row = 0;
    public string MirrorValue = "";
    private bool isNewParameter = false;

    public bool IsNewParameter
    {
      get { return isNewParameter; }
      set { isNewParameter = value; }
    }
    #endregion
    #region public CProjectEntry(CData _cData, string Item)

    /// <summary>
    /// Field order: ComID; Name; Row; Column; Format; Unit; Min; Max; Step; Value; scaling ids;
    /// Relation; controls; then the validity columns. A line with too few fields throws
    /// IndexOutOfRangeException.
    /// </summary>
    public CProjectEntry(CData _cData, string _Item)
    {

      string[] itemParts = _Item.Split(new Char[] { ';' });
      int i = 0;
      cData = _cData;

      ComID = itemParts[i++].Trim();
      Name = itemParts[i++].Trim();
      try
      {
        Row = Convert.ToInt32(itemParts[i++].Trim());
        Column = Convert.ToInt32(itemParts[i++].Trim());
      }
      catch (Exception)
      {
        // When Row or Column cannot be parsed, both are set to these fallback values.
        Column = 6; Row = 50;
      }
      Format = itemParts[i++].Trim();
      Unit = itemParts[i++].Trim();
      // A unit of "-" means no unit. Min "off", Max "on" and Value "off" are stored as "0", "1"
      // and "0", ignoring case.
      if (Unit == "-")
      {
        Unit = "";
      }
      Min = itemParts[i++].Trim();
      if (Min.ToLower().Trim() == "off")
      {
        Min = "0";
      }
      Max = itemParts[i++].Trim();
      if (Max.ToLower().Trim() == "on")
      {
        Max = "1";
      }
      Step = itemParts[i++].Trim();
      Value = itemParts[i++].Trim();
      if (Value.ToLower().Trim() == "off")
      {
        Value = "0";
      }
      string strSkalIds;
      // All spaces are removed before the ids are split on commas.
      strSkalIds = itemParts[i++].Replace(" ", "");
      GetSkalIds(strSkalIds, ref SkalId1, ref SkalId2);
      Relation = itemParts[i++].Trim();
      string _control = itemParts[i++].Trim();
      ControlText = _control;

      try
      {
        // Runs after Value is set because a CID token stores the current Value as its
        // defaultValue.
        GetControlState(_control, ref Invisible, ref Calibrate, ref Downloadall, ref Novalidation, ref Calibok, ref Calibdata, ref Calibupload, ref UploadId, ref Cid);
      }
      catch (Exception e)
      {
        throw new InvalidDataException("Invalid Control found in DEF-File (GetControlState). " + e.ToString());
      }

      int nbValid;
      // Counts the validity columns after the fixed fields and ignores an empty last field from a
      // trailing ';'. Example: 13 fixed fields and "…;V1;V2;" split into 16 parts give 16-13-1 =
      // 2. Without the trailing ';' there are 15 parts, 15-13-1 = 1, plus 1 for the non-empty last
      // part, which again gives 2.
      nbValid = itemParts.Length - i - 1;
      if (itemParts[itemParts.Length - 1].Trim() != "")
      {
        nbValid++;
      }
      ValidInMode = new string[nbValid];
      for (int j = 0; j < ValidInMode.Length; j++)
      {
        ValidInMode[j] = itemParts[i + j].Trim();

        // Example: "xx" becomes "xx--------------".
        while (ValidInMode[j].Length < 16)
        {
          ValidInMode[j] = ValidInMode[j] + "-";
        }
      }
    }
    #endregion

    public override string ToString()
    {
      // Writes name, format, limits and every validity column, separated by "; ".
      string str = Name + "; " + Format + "; " + Min + "; " + Max;
      for (int i = 0; i < ValidInMode.Length; i++)
      {
        str = str + "; " + ValidInMode[i];
      }
      return str;
    }

    #region void GetSkalIds(string skalIds, ref SkalIds skalId1, ref SkalIds skalId2)
    /// <summary>
    /// An empty string leaves both ids at their defaults. Only the first two comma-separated ids
    /// are used, and any parse error is rethrown with the raw string.
    /// </summary>
    void GetSkalIds(string skalIds, ref SkalIds skalId1, ref SkalIds skalId2)
    {
      try
      {
        if (skalIds != "")
        {
          string[] ids = skalIds.Split(new Char[] { ',' });
          if (ids.Length != 0)
          {
            SetScalingValues(ref skalId1, ids[0]);
          }
          if (ids.Length > 1)
          {
            SetScalingValues(ref skalId2, ids[1]);
          }
        }
      }
      catch (Exception e)
      {
        throw new InvalidDataException("Invalid SkalIds found in DEF-File (GetSkalIds). " + e.ToString() + "\nString: " + skalIds);
      }
    }
    #endregion
    #region SetScalingValues
    // Liest das Skalierungs-Suffix eines IDC_SKALx-Tokens.
    // Erlaubt: "123", "OSZI=123", "MON=123"
    void SetScalingValues(ref SkalIds skalId, string anzSkalIds)
    {
      // value and str are set before the number is parsed, so a failed conversion still leaves the
      // flag set.
      skalId.value = true;
      skalId.str = anzSkalIds;

      if (anzSkalIds.StartsWith("OSZI="))
      {
        skalId.target = DormeVex.Com.ComManager.ScalingTarget.Oszi;
        // Example: "OSZI=123" gives target Oszi and comId 123.
        skalId.comId = Convert.ToInt32(anzSkalIds.Replace("OSZI=", ""));
      }
      else if (anzSkalIds.StartsWith("MON="))
      {
        skalId.target = DormeVex.Com.ComManager.ScalingTarget.Monitor;
        skalId.comId = Convert.ToInt32(anzSkalIds.Replace("MON=", ""));
      }
      else
      {
        skalId.target = DormeVex.Com.ComManager.ScalingTarget.All;
        skalId.comId = Convert.ToInt32(anzSkalIds);
      }
    }
    #endregion
    #region private void GetControlState(string control, ref Ctrls invisible, ref Ctrls calibrate, ref Ctrls downloadall, ref Ctrls novalidation, ref Ctrls calibok, ref Ctrls calibdata, ref Ctrls calibupload, ref Ctrls uploadId, ref Ctrls cid)

    /// <summary>
    /// Reads the CONTROLS from the def file and saves it in the proper variables
    /// </summary>
    private void GetControlState(string control, ref Ctrls invisible, ref Ctrls calibrate, ref Ctrls downloadall,
      ref Ctrls novalidation, ref Ctrls calibok, ref Ctrls calibdata, ref Ctrls calibupload, ref Ctrls uploadId, ref Ctrls cid)
    {
      // Tokens are separated by '#', and a token's key is the text before its first ',' and '='.
      // Unknown keys are ignored. Example: "INVISIBLE#UPLOADID=5,6" sets Invisible and an UploadId
      // with comId 5.
      if (control != "")
      {
        string[] ctrlParts = control.Split(new Char[] { '#' });           // Getrennt wird durch #
        for (int i = 0; i < ctrlParts.Length; i++)
        {
          string[] ctrlParams = ctrlParts[i].Split(new Char[] { ',' });
          ctrlParams[0] = ctrlParams[0].Split(new Char[] { '=' })[0];
          switch (ctrlParams[0].Trim().ToUpper())
          {
            case "INVISIBLE":
              invisible.value = true;
              invisible.str = ctrlParts[i];
              break;
            case "CALIBRATE":
              calibrate.value = true;
              calibrate.str = ctrlParts[i];
              break;
            case "DOWNLOADALL":
              downloadall.value = true;
              downloadall.str = ctrlParts[i];
              break;
            case "NOVALIDATION":
              novalidation.value = true;
              novalidation.str = ctrlParts[i];
              break;
            case "CALIBOK":
              calibok.value = true;
              calibok.str = ctrlParts[i];
              break;
            case "CALIBDATA":
              calibdata.value = true;
              calibdata.str = ctrlParts[i];
              break;
            case "CALIBUPLOAD":
              calibupload.value = true;
              calibupload.str = ctrlParts[i];
              break;
            case "UPLOADID":
              uploadId.value = true;
              // The raw token is stored in upper case so the "UPLOADID=" prefix can be removed
              // whatever its case.
              uploadId.str = ctrlParts[i].ToUpper();
              {
                string tmpString = uploadId.str.Replace("UPLOADID=", "").Replace(" ", "");
                string[] tmp = tmpString.Split(new Char[] { ',' });
                uploadId.comId = Convert.ToInt32(tmp[0]);
                // The first id is put into comIdsMultiple as well. Example: "5,6" gives comId 5
                // and comIdsMultiple [5,6].
                foreach (string comID in tmp)
                {
                  uploadId.comIdsMultiple.Add(Convert.ToInt32(comID));
                }
              }
              break;
            case "CID":
              cid.value = true;
              cid.str = ctrlParts[i];
              {
                string tmpString = ctrlParts[i].Replace("CID,", "");               // Example: CID,1466==202,OPMODE:2 OPERATION+
                string[] tmp = tmpString.Split(new Char[] { ',' });                       // -> ['1466==202', 'OPMODE:2 OPERATION+']
                string op = "";
                // The checks run in a fixed order, and when more than one operator appears the
                // last one found wins.
                if (tmpString.Contains("=="))
                {
                  cid.op = Operator.equal;
                  op = "==";
                }
                if (tmpString.Contains(">="))
                {
                  cid.op = Operator.greaterEqual;
                  op = ">=";
                }
                if (tmpString.Contains("<="))
                {
                  cid.op = Operator.lowerEqual;
                  op = "<=";
                }
                // Replacing the operator with ',' splits the comparison. Example: "1466==202"
                // becomes "1466,202", giving comId 1466 and compareValue 202, both parsed as
                // 16-bit values.
                cid.comId = Convert.ToInt16(tmp[0].Replace(op, ",").Split(new Char[] { ',' })[0]);
                cid.compareValue = Convert.ToInt16(tmp[0].Replace(op, ",").Split(new Char[] { ',' })[1]);
                // The text after the comparison, such as "OPMODE:2 OPERATION+", is kept as
                // transToken.
                cid.transToken = tmp[1];
                cid.defaultValue = Value;
              }
              break;
            default:
              break;
          }
        }
      }
    }
    /// <summary>
    /// Leaves every field at its default, including a null ValidInMode and no CData.
    /// </summary>
    public CProjectEntry()
    {
    }

    public CProjectEntry(CData _cData)
    {
      cData = _cData;
    }
    #endregion

    #region public CProjectEntry(CProjectEntry clone)
    /// <summary>
    /// Copies references only: the Ctrls, SkalIds and ValidInMode objects are shared with the
    /// source, so changing one entry's ValidInMode contents changes both. Changed, NotEdited and
    /// IsNewParameter are not copied.
    /// </summary>
    public CProjectEntry(CProjectEntry clone)
    {
      cData = clone.cData;
      ComID = clone.ComID;
      name = clone.name;
      Format = clone.Format;
      Unit = clone.Unit;
      Min = clone.Min;
      Max = clone.Max;
      Step = clone.Step;
      Value = clone.Value;
      Relation = clone.Relation;
      ControlText = clone.ControlText;
      Invisible = clone.Invisible;
      Calibrate = clone.Calibrate;
      Calibok = clone.Calibok;
      Calibdata = clone.Calibdata;
      Calibupload = clone.Calibupload;
      UploadId = clone.UploadId;
      Cid = clone.Cid;
      Downloadall = clone.Downloadall;
      Novalidation = clone.Novalidation;
      ValidInMode = clone.ValidInMode;
      Column = clone.Column;
      Row = clone.Row;
      MirrorValue = clone.MirrorValue;
      SkalId1 = clone.SkalId1;
      SkalId2 = clone.SkalId2;
    }

    #endregion

    #region public bool IsVisible()
    /// <summary>
    /// Prüft, ein Projekt-Eintrag angezeigt werden darf
    /// </summary>
    public bool IsVisible()
    {
      bool isVisible = false;
      // An entry marked invisible is only shown while DeactivateVisibleFlag is set, and every
      // shown entry must also be loadable.
      if (!Invisible.value || cData.DeactivateVisibleFlag)
      {
        isVisible = IsLoadable();
      }
      return isVisible;
    }
    #endregion

    #region public bool IsLoadable()
    /// <summary>
    /// Prüft ob der Parameter das anzeigen des Parameters erlaubt.
    /// </summary>
    public bool IsLoadable()
    {
      bool isLoadable = false;

      // Uses the operating-mode index of the selected configuration entry; a negative index hides
      // the entry.
      int index = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].opModeIndex;

      if (index < 0)
      {
        return false;
      }
      // Validity strings are padded to 16 characters, so indices 0–15 are always in range.
      string str = ValidInMode[0].Substring(index, 1).ToLower();

      // "x" always allows loading and "-" never does. Any other letter is compared with the
      // reached level, where LevelReached + 96 gives 'a' for level 1. Example: at level 2 ('b'),
      // codes 'a' and 'b' load but 'c' does not. At level 0 only "x" loads.
      if (str == "x")
      {
        isLoadable = true;
      }
      else if (cData.LevelReached != 0 && str != "-")
      {
        char tmp = (char)(cData.LevelReached + 96);

        if (str[0] - tmp <= 0)
        {
          isLoadable = true;
        }
      }
      if (isLoadable)
        isLoadable = ValidCid();

      return isLoadable;
    }

    /// <summary>
    /// Bestimmt ob ein Eintrag Gültig ist.  
    /// Bedingung für das Gültigkeit ist das die ein Grenzwert an gegebenen comId erreicht wird.
    /// Existiert diese nicht wird der Eintrag aus geblendet.
    /// </summary>
    /// <returns> true wenn alles OK </returns>
    private bool ValidCid()
    {
      // Entries without a CID token pass. While IsValidCidChecking is set, a nested call also
      // passes without doing a lookup.
      if (Cid.value && !cData.IsValidCidChecking)
      {
        cData.IsValidCidChecking = true;
        CProjectEntry entry = cData.GetValidEntryByNumber(Cid.comId, true);
        if (entry == null)
        {
         // A CID that points to a missing parameter throws instead of hiding the entry.
         throw new InvalidDataException("No valid COMID: " + Cid.comId.ToString());
        }
        string str = entry.Value;

        cData.IsValidCidChecking = false;
        if (str == "off") { str = "0"; }

        int comValValue = Convert.ToInt16(str);

        // Example: the token "1466==202" passes only when parameter 1466 holds 202; ">=" and "<="
        // compare the same way.
        if (Cid.op == Operator.equal && comValValue == Cid.compareValue ||
            Cid.op == Operator.greaterEqual && comValValue >= Cid.compareValue ||
            Cid.op == Operator.lowerEqual && comValValue <= Cid.compareValue)
        {
          return true;
        }
        else return false;
      }
      return true;
    }
    #endregion
  }


  /// <summary>
  /// State of one control token: value marks that it is present and str holds its raw text. The
  /// other fields are only filled for CID and UPLOADID tokens.
  /// </summary>
  public class Ctrls
  {
    public int comId;
    public int compareValue;
    public Operator op;
    public string transToken;
    public string defaultValue;
    public bool value = false;
    public string str = "";
    public List<int> comIdsMultiple = new List<int>();
  }

  public class SkalIds
  {
    public bool value = false;   // Daten abdecken
    public string str = "";      // speichert die daten
    /// <summary>
    /// Stays -1 until a scaling token is parsed.
    /// </summary>
    public int comId = -1;       // SKALx_ID als COMID-Wert

    /// <summary>
    /// Fensterzuordnung des Eintrags.
    /// </summary>
    public DormeVex.Com.ComManager.ScalingTarget target = DormeVex.Com.ComManager.ScalingTarget.All;

    public CData.ParameterType parType = CData.ParameterType.Text;
  }

  public class CProjectSettings
  {
    private CData cData;

    public int projectLanguage;
    public int projectSelection;
    public string caption;
    public int datFileLanguage;

    public CProjectSettings(CData _cData, string _stream)
    {
      cData = _cData;
      string[] lines = cData.SplitLines(_stream); // auto detect line terminator
      string[] listEntries = lines[1].Split(new Char[] { ';' });
      caption = lines[0];
      datFileLanguage = Convert.ToInt32(listEntries[0]);
      projectSelection = Convert.ToInt32(listEntries[1]);
    }

    public override string ToString()
    {
      // Writes projectLanguage rather than datFileLanguage. Example: language 1 and selection 0
      // give "1   ;0     ;".
      string retStr = projectLanguage.ToString().PadRight(4)
                            + ";" + projectSelection.ToString().PadRight(6) + ";";
      return retStr;
    }
  }

  public class DigitalChannelKonfig
  {
    private CData cData;
    public int count;
    public int digitalAxis;
    public string measureChannels;
    public DigitalChannels[] digitalChannels;

    public DigitalChannelKonfig(CData cData)
    {
      this.cData = cData;
      // Each 'M' in the upper-cased LED string marks a digital channel. Example: "MM--M" splits
      // into 4 parts, so count is 3.
      measureChannels = cData.AktKonfig.Entrys[cData.AktKonfig.selectedKonfig].ValidLEDs.ToUpper();
      count = measureChannels.Split(new Char[] { 'M' }).Length - 1;
      digitalAxis = count > 0 ? 1 : 0; // Digital Axis kann deaktiviert werden.  0 = aus , 1 = an
      digitalChannels = new DigitalChannels[count];

      int j = 0;
      // Channel numbers are the 1-based positions of 'M'. When any 'M' is present the string must
      // be at least 16 characters long, because every position up to 16 is read.
      for (int i = 1; i <= 16 && count > 0; i++)
      {
        if (measureChannels.Substring(i - 1, 1) == "M")
        {
          digitalChannels[j++] = new DigitalChannels(i);
        }
      }
    }

    public string GetDescription(int channelNo)
    {
      // Looks up the text "KANALM" plus the channel number, for example "KANALM13" for channel 13.
      string val = "KANALM" + digitalChannels[channelNo].sChannelNumber;
      val = cData.GetDescription(val, true);
      return val;
    }


    public Color GetColor(int channelNo)
    {
      // Takes an index into digitalChannels, not a channel number; channel 13 is drawn red, 14
      // green and all others black.
      if (digitalChannels[channelNo].channelNumber == 13) return Color.Red; // ERROR
      else if (digitalChannels[channelNo].channelNumber == 14) return Color.Green; // Enabled
      else return Color.Black;
    }
    public bool IsErrorChannel(int channelNo)
    {
      // Only channel 13 counts as the error channel.
      if (digitalChannels[channelNo].channelNumber == 13) return true; // ERROR
      else return false;
    }

  }
  public class DigitalChannels
  {
    #region first byte
    public const int DMskRichtm = 0x0001;         // RM 
    public const int DMskRichtp = 0x0002;         // RP 
    public const int DMskSoll1 = 0x0004;          // SK 
    public const int DMskSoll2 = 0x0008;          // SB1 
    public const int DMskSoll3 = 0x0010;          // SB2 
    public const int DMskSoll4 = 0x0020;          // SC1 
    public const int DMskEnable = 0x0040;         // ENA 
    public const int DMskRamp0 = 0x0080;          // RO
    public const int DMskExtEnable = 0x0100;      // EXTEN
    public const int DMskStoerung = 0x0200;       // ERR 
    public const int DMskKomp = 0x0400;           // KOMP 
    public const int DMskInp1Soll8 = 0x1000;      // SC2 
    public const int DMskInp2 = 0x2000;           // IN2 
    public const int DMskInp3 = 0x4000;           // IN3 

    #endregion
    #region 2nd byte
    public const int DMskKanalM1 = 0x0800;       // M1 
    public const int DMskKanalM2 = 0x8000;       // M2 


    #endregion

    public string sChannelNumber;
    public int channelNumber;
    public int channelMask;
    /// <summary>
    /// Maps channel numbers 1 to 16 to their bit masks; any other number gets mask 0.
    /// </summary>
    public DigitalChannels(int number)
    {
      sChannelNumber = number.ToString();
      channelNumber = number;
      switch (number)
      {
        case 1:
          channelMask = DMskRamp0;
          break; // RO
        case 2:
          channelMask = DMskInp1Soll8;
          break; // SC2
        case 3:
          channelMask = DMskInp2;
          break; // IN2
        case 4:
          channelMask = DMskInp3;
          break; // IN3
        case 5:
          channelMask = DMskSoll1;
          break; // SK
        case 6:
          channelMask = DMskSoll2;
          break; //SB1
        case 7:
          channelMask = DMskSoll3;
          break; //SB2
        case 8:
          channelMask = DMskSoll4;
          break; //SC1
        case 9:
          channelMask = DMskRichtp;
          break; // RP
        case 10:
          channelMask = DMskRichtm;
          break; // RM
        case 11:
          channelMask = DMskExtEnable;
          break; // EXTEN
        case 12:
          channelMask = DMskKomp;
          break; // KOMP
        case 13:
          channelMask = DMskStoerung;
          break; // ERR
        case 14:
          channelMask = DMskEnable;
          break; // ENA
        case 15:
          channelMask = DMskKanalM1;
          break; // M1
        case 16:
          channelMask = DMskKanalM2;
          break; // M2
        default:
          channelMask = 0;
          break;
      }
    }
  }


}
