/*
 * Holds the text and parameter translations loaded from definition files and looks them up in the
 * selected language. Text entries form a ring of five tables: key to English, English to German,
 * German to French, French to the fourth language, and that language back to the key. Because of
 * the ring, TranslateText can start from a string in any of these languages and walk to the
 * current one. Parameter entries have one table per language, keyed by file name plus parameter
 * key. SetLanguage stores the choice and translates the UI again; strings with no entry come back
 * with a ? prefix and are collected for WriteNotTranslated.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using DormeVex.Data;
using Microsoft.Win32;
using System.Management;

namespace DormeVex.Trans
{
  public class CTranslation
  {
    #region Variables
    /// <summary>
    /// Four languages plus the key column give the five slots of TransTables.
    /// </summary>
    const int           CountLanguages = 4; //Englisch, German, French, plus one
    CData                                   cData;
    Hashtable           TransTextTable_KEY_EN = new Hashtable();
    Hashtable           TransTextTable_EN_DE  = new Hashtable();
    Hashtable           TransTextTable_DE_FR  = new Hashtable();
    Hashtable           TransTextTable_FR_L1  = new Hashtable();
    Hashtable           TransTextTable_L1_KEY = new Hashtable();
    Hashtable           TransParTable_KEY_EN  = new Hashtable();
    Hashtable           TransParTable_KEY_DE  = new Hashtable();
    Hashtable           TransParTable_KEY_FR  = new Hashtable();
    Hashtable           TransParTable_KEY_L1  = new Hashtable();
    ArrayList           NotTranslated         = new ArrayList();
    /// <summary>
    /// Table i maps column i strings to column i+1, and table 4 leads back to the key, which closes
    /// the ring.
    /// </summary>
    Hashtable[]         TransTables           = new Hashtable[CountLanguages + 1];
    /// <summary>
    /// Picks the ring table used for the final lookup in TranslateText, so 0 gives English, 2
    /// French and 3 the fourth language.
    /// </summary>
    int                 currentLanguage       = 1; // 1 == GERMAN
    #endregion

    #region Constructor
    public CTranslation(CData _cData)
    {
      cData = _cData;
      TransTables[0] = TransTextTable_KEY_EN;
      TransTables[1] = TransTextTable_EN_DE;
      TransTables[2] = TransTextTable_DE_FR;
      TransTables[3] = TransTextTable_FR_L1;
      TransTables[4] = TransTextTable_L1_KEY;
    }
    #endregion

    public int CurrentLanguage
    {
      get { return currentLanguage; }
    }

    public CultureInfo AdditionalLanguageCZ()
    {
      return new CultureInfo("cs-CZ");
    }

  /// <summary>
  /// Add the Tables for the tranlslation
  /// </summary>
  /// <param name="fileName">file to open</param>
   public void AddTextData(string fileName, bool searchChineseVersion)
   {
     StreamReader sr;
     // A record is six lines: key, English, German, French, the fourth language and a dashed
     // marker; ReadTextValues fills in English when the fourth language is missing.
     string[] Values = new string[6];

      try
      {
        if (!File.Exists(fileName)) return;

        sr = new StreamReader(fileName, Encoding.Default);       
        // Stops at a record whose marker starts with end or whose key contains end----.
        while (Values[5] == null || !Values[5].StartsWith("end"))
        {
          Values = new string[6];      // reset all values
          ReadTextValues(Values, sr);
          if (Values[0].Contains("end----")) break;
           
          // Checks only the first record keyed Path: if its German column does not start with
          // Pfad, chineseVersion is set, and Text then returns English lines.
          if (searchChineseVersion)
          {
            if (Values[0].Trim() == "Path")
            {
              searchChineseVersion = false;
              if (!Values[2].Trim().StartsWith("Pfad"))
                cData.chineseVersion = true;
            }
          }
          // For repeated strings the first entry wins in each table, so a string shared by several
          // records is translated through its first record.
          if (!TransTextTable_KEY_EN.ContainsKey(Values[0].Trim())) 
            TransTextTable_KEY_EN.Add(Values[0].Trim(), Values[1].Trim());
          if(!TransTextTable_EN_DE.ContainsKey(Values[1].Trim()))
            TransTextTable_EN_DE.Add(Values[1].Trim(), Values[2].Trim());
          if(!TransTextTable_DE_FR.ContainsKey(Values[2].Trim()))
            TransTextTable_DE_FR.Add( Values[2].Trim(), Values[3].Trim());
          if(!TransTextTable_FR_L1.ContainsKey(Values[3].Trim()))
            TransTextTable_FR_L1.Add( Values[3].Trim(), Values[4].Trim());
          if(!TransTextTable_L1_KEY.ContainsKey(Values[4].Trim()))
            TransTextTable_L1_KEY.Add(Values[4].Trim(), Values[0].Trim());
        }
        sr.Close();
      }
      catch (Exception e)
      {
        MessageBox.Show("Fatal error. Translation table for text invalid!\n"+e.ToString(),"Error");
        Application.Exit();
      }
    }

    public void AddTransParData()
    {
      StreamReader  sr;
      string[] Values;
      try
      {
        string        currFile="";

        // Builds a semicolon list of files: the TRANSPARFILE entry, the found files with .DEF and
        // .DET changed to .TXT, and one TYPE.TXT for each configured device type not yet listed.
        // Slashes become underscores.
        cData.filesFound  = cData.TRANSPARFILE +";"+cData.filesFound.ToUpper().Replace(".DEF",".TXT");
        cData.filesFound  = cData.filesFound.ToUpper().Replace(".DET",".TXT");

        for (int i = 0; i < cData.AktKonfig.Entrys.Count; i++ )
          if (cData.filesFound.Contains(cData.AktKonfig.Entrys[i].device.Type.ToUpper()) == false)
            cData.filesFound += cData.AktKonfig.Entrys[i].device.Type.ToUpper()+".TXT;";
        cData.filesFound = cData.filesFound.Replace("/", "_");
        Values = cData.filesFound.Split(';');
        for (int h = 0; h < Values.Length; h++)
        {
          // Names without a matching file are skipped.
          if (File.Exists(cData.GetExecPath() + Values[h]))
          {
            string[] Read = new string[6];
            sr = new StreamReader(cData.GetExecPath() + Values[h], Encoding.Default);
            // The file name without its extension prefixes every key, so the same parameter key
            // can occur once per file; a repeated key makes Add throw, which ends in the fatal
            // error below.
            currFile = Values[h].Split('.')[0];
            while (Read[5] == null || !Read[5].StartsWith("end"))
            {
              Read = new string[6];
              ReadTextValues(Read, sr);
              if (Read[0].Contains("end----") || Read[0].Contains("end ----"))
                break;
              TransParTable_KEY_EN.Add(currFile + Read[0], Read[1]);
              TransParTable_KEY_DE.Add(currFile + Read[0], Read[2]);
              TransParTable_KEY_FR.Add(currFile + Read[0], Read[3]);
              TransParTable_KEY_L1.Add(currFile + Read[0], Read[4]);
            }
            sr.Close();
          }
        }
      }
      catch (Exception e)
      {
        // Any read or format error shows the exception and exits the application.
        MessageBox.Show("Fatal error. Translation table for parameter invalid!\n"+e.ToString(),"Error");
        Application.Exit();
      }
    }

    /// <summary>
    /// Fills one record, one line per slot, trimmed of spaces and tabs and with comments removed by
    /// cData.RemoveComments; a slot that is then empty takes the next line as read.
    /// </summary>
    private void ReadTextValues(string[] Values, StreamReader sr)
    {
      for (int i = 0; i < Values.Length; i++)
      {
        Values[i] = sr.ReadLine().Trim(new char[] { ' ', '\t' });
        // An end-of-table key returns at once, so the caller's check for end---- can break.
        if (Values[0].Contains("end----") || Values[0].Contains("end ----")) return;
        cData.RemoveComments(ref Values[i], true);
        if (Values[i].Trim() == "") Values[i] = sr.ReadLine();

        // A marker in slot 4 means the record has no fourth-language text, so the marker moves to
        // slot 5 and English fills slot 4.
        if (Values[4]!=null && Values[4].Contains("------"))
        {
          Values[5] = Values[4];
          Values[4] = Values[1];
          break;
        }
      }
      // Every record must end in a dashed marker or an end token; otherwise an error is shown and
      // InvalidDataException stops loading through the caller's catch.
      if (!Values[Values.Length - 1].Contains("--------") && !Values[Values.Length - 1].Contains("end----") && !Values[Values.Length - 1].Contains("end ----"))
      {
        string msg = string.Format("Endetoken \"--------\" nicht gefunden \n(Key, Englisch, Endetoken): \n{0},  {1},  {2}", Values[0], Values[1], Values[Values.Length - 1]);
        MessageBox.Show(msg, "Error");        
        throw new InvalidDataException();
      }
    }

    /// <summary>
    /// Stores the language, copies it into the project settings and translates the visible UI
    /// again; each text goes through TranslateText from whatever language it shows now, which the
    /// ring allows.
    /// </summary>
    public void SetLanguage(int _currentLanguage)
    {
      currentLanguage = _currentLanguage;
      cData.ProjectSettings.projectLanguage = currentLanguage; // set also the Projectlanguage

      foreach (ToolStripItem t in cData.hcsAppl.MenuBar.Items)
      {
        t.Text = TranslateText(t.Text);
        ToolStripMenuItem m = t as ToolStripMenuItem;
        if (m == null) continue;
        foreach (ToolStripItem tt in m.DropDownItems)
        {
          if (tt is ToolStripSeparator) continue;
          tt.Text = TranslateText(tt.Text);
        }
      }
      cData.hcsAppl.CMI_EditParameter.Text = TranslateText(cData.hcsAppl.CMI_EditParameter.Text);
      cData.hcsAppl.CMI_ShowHint.Text = TranslateText(cData.hcsAppl.CMI_ShowHint.Text);

      cData.hcsAppl.TB_SAVE.ToolTipText = cData.translationHCS.TranslateText("SaveToolTip");
      cData.hcsAppl.TB_OPEN.ToolTipText = cData.translationHCS.TranslateText("OpenToolTip");
      cData.hcsAppl.TB_UPLOAD.ToolTipText = cData.translationHCS.TranslateText("UploadToolTip");
      cData.hcsAppl.TB_DOWNLOAD.ToolTipText = cData.translationHCS.TranslateText("DownloadToolTip");
      cData.hcsAppl.TB_MONITOR.ToolTipText = cData.translationHCS.TranslateText("MonitorToolTip");
      cData.hcsAppl.TB_OSZI.ToolTipText = cData.translationHCS.TranslateText("OsziToolTip");
      cData.hcsAppl.TB_EPCERROR.ToolTipText = cData.translationHCS.TranslateText("EpcErrorToolTip");
      cData.hcsAppl.TB_LANGUAGE.ToolTipText = cData.translationHCS.TranslateText("Language");

      cData.ParamList.AddItemsToList(cData.ParType, true); // change the unit 
      for (int i = 0; i < cData.hcsAppl.LVParameter.Columns.Count; i++) cData.hcsAppl.LVParameter.Columns[i].Text = TranslateText(cData.hcsAppl.LVParameter.Columns[i].Text);
      cData.hcsAppl.SetStatusBar();

      //Menu Füllen
      ((ToolStripMenuItem)cData.hcsAppl.cMLanguage.Items[cData.ProjectSettings.projectLanguage]).Checked = true;
      cData.hcsAppl.SetLanguageIndex(cData.ProjectSettings.projectLanguage); // to avoit that language select will changed when TeSt is loaded
      // After all language menu entries are unchecked, only the current one is checked, so exactly
      // one is marked.
      for (int i = 0; i < cData.hcsAppl.cMLanguage.Items.Count; i++)
      {
          ((ToolStripMenuItem)cData.hcsAppl.cMLanguage.Items[i]).Checked = false;
      }
      ((ToolStripMenuItem)cData.hcsAppl.cMLanguage.Items[currentLanguage]).Checked = true;

      cData.ProjectSettings.projectLanguage = currentLanguage;
      // Only the first tree node is translated.
      cData.hcsAppl.treeView.Nodes[0].Text = TranslateText(cData.hcsAppl.treeView.Nodes[0].Text);

      cData.hcsAppl.gBDescription.Text = TranslateText(cData.hcsAppl.gBDescription.Text);

      this.cData.dlgFrmChoosePort.Translate();
      this.cData.dlgFrmOptions.Translate();
      this.cData.dlgFrmTerminal.Translate();
      this.cData.dlgFrmMonitor.Translate();
      this.cData.dlgPlotterForm.Translate();
      this.cData.dlgPlotterForm.plotterSettings.Translate();
      if (this.cData.dlgPlotterForm.digitalDisplay != null)
      {
         this.cData.dlgPlotterForm.digitalDisplay.Translate();
      }
    }

    /// <summary>
    /// True when the trimmed text is a key in any ring table, so that TranslateText would find it
    /// without adding the ? prefix.
    /// </summary>
    public bool HasText(string text)
    {
      if (text == null) return false;
      text = text.Trim();
      for (int i = 0; i < TransTables.Length; i++)
      {
        if (TransTables[i].ContainsKey(text)) return true;
      }
      return false;
    }

    /// <summary>
    /// Builds a multi-line text from English, German and French defaults split on CRLF. Each line
    /// starts as the default for the current language, or English when that language has fewer
    /// lines. If the line's key is in the tables and translates without a ? prefix, the translation
    /// replaces it, keeping the English line's leading and trailing whitespace.
    /// </summary>
    public string Text(string key, string en, string de, string fr)
    {
      string[] en_lines;
      string[] de_lines;
      string[] fr_lines;

      en_lines = en.Split(new[] { "\r\n" }, StringSplitOptions.None);
      de_lines = de.Split(new[] { "\r\n" }, StringSplitOptions.None);
      fr_lines = fr.Split(new[] { "\r\n" }, StringSplitOptions.None);

      StringBuilder sb = new StringBuilder();

      for (int i = 0; i < en_lines.Length; i++)
      {
        if (i > 0) sb.Append("\r\n");
        // With three English lines and key Title, the sub-keys are Title_1, Title_2 and Title_3; a
        // single line uses the key itself.
        string key_sub = en_lines.Length == 1 ? key : key + "_" + (i + 1);
        string l;

        if (cData != null && cData.chineseVersion)
          l = en_lines[i];
        else
        {
          if (currentLanguage == 1)
            l = i < de_lines.Length ? de_lines[i] : en_lines[i];
          else if (currentLanguage == 2)
            l = i < fr_lines.Length ? fr_lines[i] : en_lines[i];
          else
            l = en_lines[i];
        }

        // Blank English lines skip the lookup and keep the default.
        if (en_lines[i].Trim() == "") // empty string
          sb.Append(l);
        else
        {
          string start = en_lines[i].Substring(0, en_lines[i].Length - en_lines[i].TrimStart().Length);
          string end = en_lines[i].Substring(en_lines[i].TrimEnd().Length);

          string sub_t = null;
          try { if (HasText(key_sub)) sub_t = TranslateText(key_sub); }
          catch (Exception) { sub_t = null; }
          // A ? prefix marks a failed lookup, so the default is used instead.
          if (string.IsNullOrEmpty(sub_t) || sub_t.StartsWith("?"))
            sb.Append(l);
          else
            sb.Append(start + sub_t.Trim() + end);
        }
      }

      return sb.ToString();
    }

    /// <summary>
    /// Finds the first ring table holding the trimmed text as a key, then steps around the ring
    /// until the current language's table does the last lookup. With German text and language 2,
    /// table 2 returns French at once; with English text, table 1 gives German and then table 2
    /// gives French.
    /// </summary>
    public string TranslateText(string text)
    {      
      text = text.Trim();
      // ? and - pass through unchanged.
      if (text == "?" || text == "-") return text;
      int mode = 0;
      for (; mode < TransTables.Length; mode++)
      {
        if (TransTables[mode].ContainsKey(text))
          break;
      }
      // Unknown text is recorded in NotTranslated and returned with a ? prefix; text that already
      // starts with ? is returned as it is and not recorded.
      if (mode == TransTables.Length)
      {
        if (!text.StartsWith("?"))
        {
          NotTranslated.Add(text);
          return "?" + text;
        }
        else
          return text;
      }
      while (mode != currentLanguage)
      {
        text = (string)TransTables[mode++][text];
        // Wraps from the last table to table 0, so a walk can go from the fourth language through
        // the key to English.
        if (mode == TransTables.Length) mode = 0;
        for (; mode < TransTables.Length; mode++)
        {
          if (TransTables[mode].ContainsKey(text))
            break;
        }
      }
      text = (string)TransTables[mode][text];
      return text;      
    }

    /// <summary>
    /// Looks the key up in the current language's table: 1 German, 2 French, any other value
    /// English, with a ? prefix on a miss. Keys starting with E1. or E2. are first cut to E plus
    /// the next two characters, so E1.05x becomes E 05.
    /// </summary>
    public string TranslatePar(string text)
    {
      if(text.StartsWith("E1.") || text.StartsWith("E2."))
          text = "E " + text.Substring(3, 2);

      switch (currentLanguage)
      {
        case 1:
          if (TransParTable_KEY_DE.ContainsKey(text)) text = (string)TransParTable_KEY_DE[text]; else text = "?" + text;
          break;
        case 2:
          if (TransParTable_KEY_FR.ContainsKey(text)) text = (string)TransParTable_KEY_FR[text]; else text = "?" + text;
          break;
        default:
          if (TransParTable_KEY_EN.ContainsKey(text)) text = (string)TransParTable_KEY_EN[text]; else text = "?" + text;
          break;
      }

      
      // The TRANSPAR marker is removed, and results that do not mention ParList are recorded from
      // their second character on.
      if (text.IndexOf("TRANSPAR") != -1)
      {
        text = text.Replace("TRANSPAR", "");
        if (text.IndexOf("ParList") == -1)
        {
          NotTranslated.Add(text.Substring(1));
        }
        }
      // A bare ?, as an empty key gives, is turned into not found.
      if (text == "?")
      {
        text = "not found";
      }
      return text;
    }

    /// <summary>
    /// Writes every recorded miss, repeats included, one per line to NotTranslated.txt beside the
    /// executable, replacing the file; a write failure exits the application.
    /// </summary>
    public void WriteNotTranslated()
    {
      try
      {
        StreamWriter sw = new StreamWriter(cData.GetExecPath() + "NotTranslated.txt");
        for (int i = 0; i < NotTranslated.Count; i++)
        {
          sw.WriteLine(NotTranslated[i].ToString());
        }
        sw.Close();
      }
      catch (Exception e)
      {
        MessageBox.Show("Fatal error. Translation table for text invalid!\n" + e.ToString(),"Error");
        Application.Exit();
      }
    }

  }// end class
}
