/*
 * Prints either the current project's parameter list or a table of text passed in by the caller.
 * Printing shows the print dialog and, on OK, DoPrinting may ask whether to add the description.
 * GeneratePrintFile then writes the content to Print.txt in the executable's folder, and a
 * PrintDocument reads that file back through pd_PrintPage. The page handler shares the open
 * reader, the font and the page counter with DoPrinting, so these fields must be set before Print
 * is called. Each page gets a seven-line header and a footer with the page number and date.
 */
using System;
using DormeVex.Data;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Globalization;

namespace DormeVex.Print
{
	public class PrintSupport
	{
		private CData cData;
		private Font printFont;
		private StreamReader streamToPrint;
		private int page = 1;
		public  PrinterSettings printerSettings;
		/// <summary>
		/// Set in DoPrinting only when the parameter list is printed and the user answers Yes;
		/// GeneratePrintFile then adds the description text.
		/// </summary>
		private bool PrintDescription = false;

		public  PrintSupport(CData _cData)
		{
			cData = _cData;
		}

		/// <summary>
		/// PrintDocument calls this once per page, and each call goes on reading streamToPrint
		/// where the last page stopped, so the reader's position carries the content from page to
		/// page.
		/// </summary>
		private void pd_PrintPage(object sender, PrintPageEventArgs ev)
		{
			double GEO, y;
			int cnt = 0;
			double left     = ev.MarginBounds.Left;
			double top      = ev.MarginBounds.Top;
			string line     = null;
			// Number of text lines that fit in the margin area; for example, a margin height of
			// 990 with a font line height of 15 gives 66 lines.
			GEO = ev.MarginBounds.Height / printFont.GetHeight(ev.Graphics);
			string strich   = "_______________________________________________________________________________";

			// Header rows 0 and 5 are the underscore rule, rows 1 and 6 are blank, row 2 holds the
			// file name, row 3 its folder and row 4 the device line.
			for (int i = 0; i < 7; i++)
			{
				line = strich;
				if ((i == 1) || (i == 6))
				{
					line = " ";
				}

				if (i == 2)
				{
					string[] tmp = cData.FileName.Split(Path.DirectorySeparatorChar);
					line = cData.translationHCS.TranslateText("Datei:").PadRight(15) + tmp[tmp.Length-1];
					// Long entries are cut to 74 characters plus three dots, 77 in all.
					if (line.Length > 77)
					{
						line = line.Substring(0, 74) +"...";
					}
				}

				if (i == 3)
				{
					string[] tmp = cData.FileName.Split(Path.DirectorySeparatorChar);
					string tmp2 = "";
					// Rejoins every path segment except the last and keeps the trailing separator,
					// so C:\a\b.txt becomes C:\a\.
					for (int k = 0; k < tmp.Length - 1; k++)
					{
						tmp2 = tmp2 + tmp[k] + Path.DirectorySeparatorChar;
					}
					line = cData.translationHCS.TranslateText("Path").PadRight(15) + tmp2;
					if (line.Length > 77)
					{
						line = line.Substring(0, 74) + "...";
					}
				}

				if (i == 4)
				{
					string tmp = cData.Version;
					// An empty cData.Version falls back to the version chosen in the combo box
					// with its spaces removed; otherwise the version gets a V prefix.
					if (tmp != "")
					{
						tmp = "V" + tmp;
					}
					else
					{
						tmp = cData.hcsAppl.cBVersion.SelectedItem.ToString().Replace(" ","");
					}
					line = cData.translationHCS.TranslateText("Device").PadRight(15) + cData.hcsAppl.cBFilter.SelectedItem;
					line = line + " " + tmp + "  " + cData.SerialNo;
					line = line + "   (" + cData.hcsAppl.Text + ":  Build " + Application.ProductVersion + ")";
				}
				y = top + cnt * printFont.GetHeight(ev.Graphics);
				ev.Graphics.DrawString(line, printFont, Brushes.Black, (float)left, (float)y, new StringFormat());
				cnt++;
			}

			// Body lines longer than 82 characters are wrapped at spaces, and the loop stops three
			// lines short of the page height to leave room for the footer.
			int k2 = 82;
			while (cnt < GEO - 3 && (line = streamToPrint.ReadLine()) != null)
			{
				line = line.TrimEnd(new char[] { ' ' });
				if (line.Length > k2)
				{
					string[] tmp = line.Split(' ');
					// Adds words until the line reaches at least 82 characters, so the first part
					// can run past 82 by part of one word; the remaining words go on a single
					// continuation line indented by the run of spaces.
					int j = 1;
					line = tmp[0] + " ";
					while (line.Length < k2)
					{
						line = line + tmp[j++] + " ";
					}
					y = top + cnt * printFont.GetHeight(ev.Graphics);
					ev.Graphics.DrawString(line, printFont, Brushes.Black, (float)left, (float)y, new StringFormat());
					cnt++;
					line = "                       ";
					// If no words are left, the continuation is not drawn, and reading goes on
					// with the next file line.
					if (j == tmp.Length)
					{
						continue;
					}
					
					for (; j < tmp.Length; j++)
					{
						line = line + tmp[j] + " ";
					}
				}
				y = top + cnt * printFont.GetHeight(ev.Graphics);
				ev.Graphics.DrawString(line, printFont, Brushes.Black, (float)left, (float)y, new StringFormat());
				cnt++;
			}
			DateTime now = DateTime.Now.Date;
			string date  = now.ToString("d", DateTimeFormatInfo.CurrentInfo);
			string foot  = cData.translationHCS.TranslateText("Page") + "  " + page.ToString().PadRight(64) + date;
			// The footer goes on the last line of the margin area, GEO - 1 lines below the top.
			y            = top + (GEO - 1) * printFont.GetHeight(ev.Graphics);
			ev.Graphics.DrawString(foot, printFont, Brushes.Black, (float)left, (float)y, new StringFormat());

			// line is null only when ReadLine reached the end of the file; otherwise the page
			// filled up and another page is requested.
			if (line != null)
			{
				ev.HasMorePages = true;
				page++;
			}
			else
				ev.HasMorePages = false;
		}

    private void DoPrinting(string printData)
    {
      
			try
			{
        PrintDescription = false;
        // An empty printData selects parameter-list mode, and the description question is asked
        // only in that mode.
        if (printData == string.Empty)
        {
          DialogResult retD = MessageBox.Show(cData.hcsAppl,cData.translationHCS.TranslateText("PrintDescription"), cData.translationHCS.TranslateText("Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
          if (retD == DialogResult.Yes)
          {
            this.PrintDescription = true;
          }
        }
				GeneratePrintFile(printData);

				// Reads back the file GeneratePrintFile just wrote; the reader stays open across
				// all pages and the finally closes it once Print returns.
				streamToPrint = new StreamReader(cData.GetExecPath() + "Print.txt");
				try
				{
                  printFont = new Font("Courier New", 9, FontStyle.Bold);
					PrintDocument pd = new PrintDocument();
					pd.DefaultPageSettings.Margins = new Margins(60, 60, 40, 60);
					pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
					pd.PrinterSettings = printerSettings;
					// Reset so that every print job numbers its pages from 1.
					page = 1;
					pd.Print();
				}
				finally
				{
					streamToPrint.Close();
				}
			}
			catch (Exception exc)
			{
				// Any file or printer error is only shown in a message box.
				MessageBox.Show(cData.hcsAppl, exc.Message);
			}
		}

		public void Printing(string printData)
		{
			PrintDialog printDialog = new PrintDialog();
			printDialog.PrinterSettings = new PrinterSettings();
			printDialog.UseEXDialog = true;
			DialogResult result = printDialog.ShowDialog();
			if (result == DialogResult.OK)
			{
				// Stored in the public field so DoPrinting can pass it to the PrintDocument.
				printerSettings = printDialog.PrinterSettings;
        DoPrinting(printData);
			}
		}

		private void GeneratePrintFile(string printData)
		{
			// Print.txt is overwritten on every call.
			StreamWriter sw = new StreamWriter(cData.GetExecPath() + "Print.txt");

			if (printData == string.Empty)
			{
				string text = "";
				SortedList sort = new SortedList();
                bool secondMotorOut = true;
 
				// Lists only visible items beyond column 1; once an item with ComID 97 has value
				// 2, later items with ComID 106 or 107 are left out.
				for (int i  = 0; i < cData.AktPrjItems.Count; i++)
				{
                    #region A09 
                  if (cData.AktPrjItems[i].IsVisible() && (cData.AktPrjItems[i].Column > 1))
                    {
                        if (cData.AktPrjItems[i].ComID == 97.ToString())
                        {
                          if (cData.AktPrjItems[i].Value == "2")
                          {
                            secondMotorOut = false;
                          }
                        }
                      if((cData.AktPrjItems[i].ComID == 106.ToString() || cData.AktPrjItems[i].ComID == 107.ToString()) && secondMotorOut == false)
                      {
                        continue;
                      }
                        #endregion
            // The sort key is the column, then the row, two digits each, so column 3 row 7 gives
            // 0307 and the SortedList orders lines by column, then row.
            string Tmp = string.Format("{0:D2}{1:D2}", cData.AktPrjItems[i].Column, cData.AktPrjItems[i].Row);
            // The value is fetched by the same index i, so ParamList entries must line up with
            // AktPrjItems.
            string val = cData.ParamList.GetValue(i);
            text = cData.AktPrjItems[i].Name.PadRight(7) + "=";
            text = text + val.PadLeft(7) + " ";
            text = text + cData.AktPrjItems[i].Unit.PadRight(4) + " - ";
            text += cData.GetDescription(cData.AktPrjItems[i].Name,false);
            // A repeated key gets a 1 appended, so 0307 becomes 03071, which sorts directly after
            // 0307.
            if (sort.ContainsKey(Tmp) == true)
            {
              Tmp += 1.ToString();   // often columns are twice in the list 
            }
            sort.Add(Tmp, text);
					} 
				}

				for (int i = 0; i < sort.Count; i++)
				{
					string tmp = sort.GetByIndex(i).ToString();
					sw.WriteLine(tmp);
				}

        if (this.PrintDescription == true)
        {
          sw.WriteLine(" ");
          sw.WriteLine(" ");
          sw.WriteLine(cData.translationHCS.TranslateText("Description") + ":");
          for (int i = 0; i < cData.hcsAppl.tB_Description.Lines.Length; i++)
          {
            string[] splitline = cData.hcsAppl.tB_Description.Lines[i].Split(' ');
            string _line = "";
            for (int j = 0; j < splitline.Length; j++)
            {
              // Keeps description lines below 90 characters unless one word alone is longer. A
              // word that does not fit is retried on a fresh line.
              if (_line.Length + splitline[j].Length < 90 || _line.Length == 0)
              {
                _line = _line + splitline[j] + " ";
                // The last word of a source line flushes the buffer, so every description line
                // ends its own output line.
                if (j == splitline.Length - 1)
                {
                  sw.WriteLine(_line);
                }
              }
              else
              {
                sw.WriteLine(_line);
                _line = "";
                j--;
              }
            }
          }
        }

			}
			else
			{
				// Table from Data grid view 
				string[] allLines = printData.Split('\n');
				// Rows are written unchanged, one per line.
				for (int i=0;i<allLines.Length;i++ )
				{
					sw.WriteLine(allLines[i]);
				}
			}
			sw.Close();
		}
	}
}
