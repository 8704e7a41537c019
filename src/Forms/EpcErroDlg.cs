/*
 * A dialog that lists error entries from the connected device, saves them to a text file, reopens
 * such files, and prints the list. EpcErrorDlgShown sends a command string over cData.HCSCOM, or
 * uses a built-in sample when cData.Simulate is set. It then parses the reply into ErrorItem
 * objects with FillArrayList and shows them with FillGuiList. The Open, Save and Print handlers
 * work only on the list view's text, so a loaded file and device data go through the same save and
 * print code. Save writes fixed-width columns, and the Open parser reads them back using the
 * column positions in the header.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Data;
using DormeVex.Print;

namespace DormeVex.Forms
{
	public class EpcErrorDlg : System.Windows.Forms.Form
	{
		private CData cData;
		private System.Windows.Forms.ImageList imageList;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView lVEpcError;
		private System.Windows.Forms.ColumnHeader Explanation;
		private System.Windows.Forms.ColumnHeader Date;
		private System.Windows.Forms.ColumnHeader Time;
		private System.Windows.Forms.ColumnHeader Number;
		private System.Windows.Forms.ColumnHeader Action;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Button btnPrint;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Button btnOpen;
		private System.Windows.Forms.Label lblSource;

		public  bool Offline = true;
		/// <summary>
		/// Parsed device entries, rebuilt on every read; opening a file fills the list view
		/// directly and leaves this list holding the last device read.
		/// </summary>
		private ArrayList ErrorItems = new ArrayList();
		/// <summary>
		/// "-" means the list shows device data; any other value is the path of the file currently
		/// shown.
		/// </summary>
		private string openFileName = "-";

		/// <summary>
		/// Order matters here: Translate reads the designer's texts, so it must run after
		/// InitializeComponent, and the device is queried at once during construction.
		/// </summary>
		public EpcErrorDlg(CData _cData)
		{
			InitializeComponent();
			cData = _cData;
			Translate();
			Icon = new Icon(cData.GetExecPath()+"App.ico");
			
			// A configured delete level of 0 hides the Delete button for every user level.
			btnDelete.Visible = cData.LevelReached>=cData.applConfig.epcErrorDeleteLevel && cData.applConfig.epcErrorDeleteLevel!=0;
			EpcErrorDlgShown();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EpcErrorDlg));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.lVEpcError = new System.Windows.Forms.ListView();
			this.Date = new System.Windows.Forms.ColumnHeader();
			this.Time = new System.Windows.Forms.ColumnHeader();
			this.Number = new System.Windows.Forms.ColumnHeader();
			this.Action = new System.Windows.Forms.ColumnHeader();
			this.btnSave = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnPrint = new System.Windows.Forms.Button();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.btnOpen = new System.Windows.Forms.Button();
			this.lblSource = new System.Windows.Forms.Label();
			this.Explanation = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			// 
			// lVEpcError
			// 
			this.lVEpcError.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.lVEpcError.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.Date,
																						 this.Time,
																						 this.Number,
																						 this.Action,
																						 this.Explanation});
			this.lVEpcError.GridLines = true;
			this.lVEpcError.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lVEpcError.Location = new System.Drawing.Point(10, 10);
			this.lVEpcError.MultiSelect = false;
			this.lVEpcError.Name = "lVEpcError";
			this.lVEpcError.Size = new System.Drawing.Size(622, 192);
			this.lVEpcError.TabIndex = 0;
			this.lVEpcError.UseCompatibleStateImageBehavior = false;
			this.lVEpcError.View = System.Windows.Forms.View.Details;
			this.lVEpcError.Resize += new System.EventHandler(this.LvEpcErrorResize);
			// 
			// Date
			// 
			this.Date.Text = "Date";
			// 
			// Time
			// 
			this.Time.Text = "Time";
			// 
			// Number
			// 
			this.Number.Text = "Nr.";
			this.Number.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Number.Width = 40;
			// 
			// Action
			// 
			this.Action.Text = "Action";
			this.Action.Width = 120;
			// 
			// Explanation
			// 
			this.Explanation.Text = "Explanation";
			this.Explanation.Width = 338;
			// 
			// btnSave
			// 
			this.btnSave.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnSave.Location = new System.Drawing.Point(192, 241);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(85, 23);
			this.btnSave.TabIndex = 1;
			this.btnSave.Text = "Save";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(this.btnSaveClick);
			// 
			// btnDelete
			// 
			this.btnDelete.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnDelete.Location = new System.Drawing.Point(492, 241);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(140, 23);
			this.btnDelete.TabIndex = 2;
			this.btnDelete.Text = "Delete";
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDeleteClick);
			// 
			// btnPrint
			// 
			this.btnPrint.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnPrint.Location = new System.Drawing.Point(283, 241);
			this.btnPrint.Name = "btnPrint";
			this.btnPrint.Size = new System.Drawing.Size(85, 23);
			this.btnPrint.TabIndex = 3;
			this.btnPrint.Text = "Print";
			this.btnPrint.UseVisualStyleBackColor = true;
			this.btnPrint.Click += new System.EventHandler(this.btnPrintClick);
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnRefresh.Location = new System.Drawing.Point(10, 241);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(85, 23);
			this.btnRefresh.TabIndex = 4;
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// btnOpen
			// 
			this.btnOpen.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnOpen.Location = new System.Drawing.Point(101, 241);
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.Size = new System.Drawing.Size(85, 23);
			this.btnOpen.TabIndex = 5;
			this.btnOpen.Text = "Open";
			this.btnOpen.UseVisualStyleBackColor = true;
			this.btnOpen.Click += new System.EventHandler(this.btnOpenClick);
			// 
			// lblSource
			// 
			this.lblSource.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.lblSource.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblSource.Location = new System.Drawing.Point(10, 210);
			this.lblSource.Name = "lblSource";
			this.lblSource.Size = new System.Drawing.Size(622, 23);
			this.lblSource.TabIndex = 7;
			this.lblSource.Text = "File:";
			this.lblSource.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// EpcErrorDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(644, 268);
			this.Controls.Add(this.lblSource);
			this.Controls.Add(this.btnOpen);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.btnPrint);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.lVEpcError);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EpcErrorDlg";
			this.ShowInTaskbar = false;
			this.Text = "EpcError";
			this.ResumeLayout(false);
		}
		#endregion
		
		/// <summary>
		/// Each caption is replaced by its translation, using the English designer text as the
		/// lookup key.
		/// </summary>
		private void Translate()
		{
			// main dialog
			this.Text				= cData.translationHCS.TranslateText(this.Text);
			this.btnSave.Text		= cData.translationHCS.TranslateText(this.btnSave.Text);
			this.btnDelete.Text		= cData.translationHCS.TranslateText(this.btnDelete.Text);
			this.btnPrint.Text		= cData.translationHCS.TranslateText(this.btnPrint.Text);
			this.btnRefresh.Text	= cData.translationHCS.TranslateText(this.btnRefresh.Text);
			this.btnOpen.Text		= cData.translationHCS.TranslateText(this.btnOpen.Text);
			//headline
			this.Date.Text			= cData.translationHCS.TranslateText(this.Date.Text);
			this.Time.Text			= cData.translationHCS.TranslateText(this.Time.Text);
			this.Number.Text		= cData.translationHCS.TranslateText(this.Number.Text);
			this.Action.Text		= cData.translationHCS.TranslateText(this.Action.Text);
			this.Explanation.Text	= cData.translationHCS.TranslateText(this.Explanation.Text);  
		}

		/// <summary>
		/// Loads the list from the device (or the sample) and resets the source label to "-" in the
		/// normal colour. Refresh and Delete call this too.
		/// </summary>
		private void EpcErrorDlgShown()
		{
			bool done					= true;
			string sWriteString			= "g9988\r";
			string sReadString			= "";
			string sReceiveString		= "";
			if (!cData.Simulate)
			{
				Cursor.Current=Cursors.WaitCursor;
				cData.HCSCOM.bWriteString(sWriteString, 0);
				// Reads reply chunks until bReadString returns false and appends each one, so the
				// reply may arrive in several pieces.
				while(done)
				{
					done = cData.HCSCOM.bReadString(ref sReadString, 80, 13); 
					if(done) sReceiveString+= sReadString;
				}
			}
			else
			{
				// for simulation use this sample
				sReceiveString = "g9988";
				sReceiveString += "\na1;012000;200109;0;0;";
				sReceiveString += "\na1;012000;200109;1;1;";
				sReceiveString += "\na1;012000;200109;2;2;";
				sReceiveString += "\na1;012000;200109;3;3;";
				sReceiveString += "\na1;012000;200109;4;4;";
				sReceiveString += "\na1;012000;200109;5;5;";
				sReceiveString += "\na1;012000;200109;6;6;";
				sReceiveString += "\na1;012000;200109;7;7;";
				sReceiveString += "\na1;012000;200109;8;8;";
				sReceiveString += "\na1;012000;200109;9;9;";
				sReceiveString += "\na1;012000;200109;10;1;";
				sReceiveString += "\na1;012000;200109;11;2;";
				sReceiveString += "\na1;012000;200109;12;3;";
				sReceiveString += "\na1;012000;200109;13;4;";
				sReceiveString += "\na1;012000;200109;14;5;";
				sReceiveString += "\na1;012000;200109;15;6;";
				sReceiveString += "\na1;012000;200109;16;7;";
				sReceiveString += "\na1;012000;200109;17;8;";
				sReceiveString += "\na1;012000;200109;18;9;";
				sReceiveString += "\na1;012000;200109;19;10;";
				sReceiveString += "\na1;012000;200109;20;11;";
				sReceiveString += "\na1;012000;200109;21;12;";
				sReceiveString += "\na1;012000;200109;22;13;";
				sReceiveString += "\na1;012000;200109;23;14;";
				sReceiveString += "\na1;012000;200109;24;14;";
				// The two a2 lines form one pair: an Action of 41 followed by another line, which
				// FillArrayList merges into a single "4X" entry.
				sReceiveString += "\na2;211000;210109;112;41;";
				sReceiveString += "\na2;211000;210109;102;40;";
			}
			if (sReceiveString!=null)
			{
				this.FillArrayList(sReceiveString);
				this.FillGuiList();
			}
			Cursor.Current=Cursors.Default;
			this.openFileName				= "-";
			this.lblSource.Text				= cData.translationHCS.TranslateText("File:")+"  "+this.openFileName;
			this.lblSource.ForeColor		= SystemColors.WindowText;
		}

		/// <summary>
		/// Builds one row per ErrorItem. Each row gets five subitems, and then the first five are
		/// overwritten, so index 0 is the Date column.
		/// </summary>
		private void FillGuiList()
		{
			this.lVEpcError.Items.Clear();

			for (int i=0; i<this.ErrorItems.Count; i++)
			{
				this.lVEpcError.Items.Add(new ListViewItem("Item"+i.ToString()));
				this.lVEpcError.Items[i].SubItems.Add("Date"+i.ToString());
				this.lVEpcError.Items[i].SubItems.Add("Time"+i.ToString());
				this.lVEpcError.Items[i].SubItems.Add("Number"+i.ToString());
				this.lVEpcError.Items[i].SubItems.Add("Action"+i.ToString());
				this.lVEpcError.Items[i].SubItems.Add("Explanation"+i.ToString());
				this.lVEpcError.Items[i].SubItems[0].Text = ((ErrorItem)this.ErrorItems[i]).Date;
				this.lVEpcError.Items[i].SubItems[1].Text = ((ErrorItem)this.ErrorItems[i]).Time;
				// A Number of "0" is shown as "-".
				if ( ((ErrorItem)this.ErrorItems[i]).Number=="0" )
				{
					this.lVEpcError.Items[i].SubItems[2].Text = "-";
				}
				else
				{
					this.lVEpcError.Items[i].SubItems[2].Text = ((ErrorItem)this.ErrorItems[i]).Number;
				}
				// Action texts come from translation keys built from the code, for example
				// "TRANSPARAction4X" for merged entries.
				this.lVEpcError.Items[i].SubItems[3].Text = cData.translationHCS.TranslatePar("TRANSPARAction"+((ErrorItem)this.ErrorItems[i]).Action);

				// A merged entry uses a template whose #SW_H# and #SW_L# placeholders are filled
				// in. Other entries look up their explanation by Number.
				if ( ((ErrorItem)this.ErrorItems[i]).Action=="4X" )
				{
					string explanation = cData.translationHCS.TranslatePar("TRANSPARExplanationSW");
					explanation = explanation.Replace("#SW_H#", ((ErrorItem)this.ErrorItems[i]).SwH);
					explanation = explanation.Replace("#SW_L#", ((ErrorItem)this.ErrorItems[i]).SwL);
					this.lVEpcError.Items[i].SubItems[4].Text = explanation;
				}
				else
				{
					this.lVEpcError.Items[i].SubItems[4].Text = cData.translationHCS.TranslatePar("TRANSPARExplanation"+((ErrorItem)this.ErrorItems[i]).Number);
				}
			}
		}

		/// <summary>
		/// Splits the reply on line feeds. Index 0 is skipped because it holds the command echo,
		/// and empty lines and lone echo lines are skipped too.
		/// </summary>
		private	void FillArrayList(string stream)
		{
			string[] values		= stream.Split(new char[] {'\x0a'});
			this.ErrorItems.Clear();
			for (int i=1; i<values.Length; i++)
			{
				if ( values[i]!="" && values[i]!="g9988" )
				{
					ErrorItem errorItem = new ErrorItem(values[i]);
					// Merges a 41 line with the line that follows it. Example: "…;112;41;" gives
					// swl "12", and the next line "…;102;40;" gives "02", which becomes 2. The
					// result is Number "V2.12", SwH "2", SwL "12". A 41 on the last line stays
					// unmerged.
					if (errorItem.Action=="41" && values.Length>i+1)
					{
						string swl				= errorItem.Number.Substring(1,2);
						errorItem				= new ErrorItem(values[++i]);
						errorItem.Action		= "4X";
						int swh					= Convert.ToInt32(errorItem.Number.Substring(1,2));
						errorItem.Number		= "V"+swh.ToString()+"."+swl;
						errorItem.SwL			= swl;
						errorItem.SwH			= swh.ToString();
					}
					// Example: Time "211000" becomes "21:10:00", and Date "210109" becomes
					// "21.01.09".
					this.FormatDateTime(":", ref errorItem.Time);
					this.FormatDateTime(".", ref errorItem.Date);

					this.ErrorItems.Add(errorItem as ErrorItem);
				}
			}
		}

		/// <summary>
		/// Inserts the separator after characters 2 and 4. The input needs at least six characters,
		/// or Substring throws.
		/// </summary>
		private void FormatDateTime(string s, ref string eI)
		{
			eI = eI.Substring(0, 2)+s+eI.Substring(2, 2)+s+eI.Substring(4, 2);
		}

		#region events
		/// <summary>
		/// Sends a fixed command, reads one reply chunk, then reloads the list from the device.
		/// </summary>
		private void btnDeleteClick(object sender, System.EventArgs e)
		{
			string sWriteString			= "c9988\r";
			string sReadString			= "";
			Cursor.Current=Cursors.WaitCursor;
			
			cData.HCSCOM.bWriteString(sWriteString, 0);
			cData.HCSCOM.bReadString(ref sReadString, 80, 13);
			this.EpcErrorDlgShown();
		}

		/// <summary>
		/// Loads a file in the Save layout. The header fixes the column boundaries, the second line
		/// is skipped, and each further line is cut at those boundaries. Any exception shows an
		/// "incompatible" message and clears the list.
		/// </summary>
		private void btnOpenClick(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog=new OpenFileDialog();

			openFileDialog.DefaultExt="err";
			openFileDialog.Filter="Project files (*.err)|*.err|All files (*.*)|*.*";

			if(openFileDialog.InitialDirectory=="")
			{
				openFileDialog.InitialDirectory=cData.GetExecPath()+"Data";
				openFileDialog.RestoreDirectory=false;
			}

			DialogResult result=openFileDialog.ShowDialog();
			if(result==DialogResult.OK)
			{
				StreamReader fs=new StreamReader(openFileDialog.FileName);
				try
				{
					if(fs!=null)
					{
						int[] nStarts	= new int[]{0,0,0,0,0};
						int[] nEnds		= new int[]{0,0,0,0,0};

						string sBuf		= fs.ReadLine();
						// The header must split into exactly five fields on '|'.
						string[] str	= sBuf.Split(new char[] {'|'});
						nStarts[0]		= 0;
						nEnds[0]		= 0;
						if (str.Length!=5)
						{
							throw new ArgumentOutOfRangeException();
						}
						this.lVEpcError.Items.Clear();
						for (int i=0; i<str.Length; i++)
						{
							if (i>0)
							{
								nStarts[i]	= nEnds[i-1];
							}
							if (i==str.Length-1)
							{
								this.lVEpcError.Columns[i].Text = sBuf.Substring(nStarts[i]).Trim();
							}
							else
							{
								// Each boundary is one character before the next header field
								// starts. For a Save header, Date ends at 10, Time at 20 and Nr.
								// at 27, and Action ends at 27+max. These match the row layout
								// that Save wrote.
								nEnds[i]	= sBuf.IndexOf(str[i+1])-1;
								this.lVEpcError.Columns[i].Text = sBuf.Substring(nStarts[i], nEnds[i]-nStarts[i]).Trim();
							}
							// Each slice after the first begins with the previous '|', so the bar
							// is removed after trimming.
							this.lVEpcError.Columns[i].Text = this.lVEpcError.Columns[i].Text.Replace("|", "");
						}

						// Skips the dashed separator line.
						sBuf		= fs.ReadLine();
						for(int i=0; !fs.EndOfStream; i++)
						{
							sBuf	= fs.ReadLine();
							this.lVEpcError.Items.Add(new ListViewItem("Item"+i.ToString()));
							this.lVEpcError.Items[i].SubItems.Add("Date"+i.ToString());
							this.lVEpcError.Items[i].SubItems.Add("Time"+i.ToString());
							this.lVEpcError.Items[i].SubItems.Add("Number"+i.ToString());
							this.lVEpcError.Items[i].SubItems.Add("Action"+i.ToString());
							this.lVEpcError.Items[i].SubItems.Add("Explanation"+i.ToString());
							this.lVEpcError.Items[i].SubItems[0].Text = sBuf.Substring(nStarts[0], nEnds[0]-nStarts[0]).Trim();
							this.lVEpcError.Items[i].SubItems[1].Text = sBuf.Substring(nStarts[1], nEnds[1]-nStarts[1]).Trim();
							this.lVEpcError.Items[i].SubItems[2].Text = sBuf.Substring(nStarts[2], nEnds[2]-nStarts[2]).Trim();
							this.lVEpcError.Items[i].SubItems[3].Text = sBuf.Substring(nStarts[3], nEnds[3]-nStarts[3]).Trim();
							this.lVEpcError.Items[i].SubItems[4].Text = sBuf.Substring(nStarts[4]).Trim();
						}

						fs.Close();

						this.lblSource.Text			= cData.translationHCS.TranslateText("File:")+"  "+openFileDialog.FileName;
						this.openFileName			= openFileDialog.FileName;
						// Red marks that the list shows a file rather than device data.
						this.lblSource.ForeColor	= Color.Red;
					}
				}
				catch(Exception)
				{
					fs.Close();
					this.lVEpcError.Items.Clear();
					MessageBox.Show("File:\n"+openFileDialog.FileName+"\nincompatible.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); 
					this.openFileName			= "-";
					this.lblSource.Text			= cData.translationHCS.TranslateText("File:")+"  "+this.openFileName;
					this.lblSource.ForeColor	= SystemColors.WindowText;
				}
			}
		}

		/// <summary>
		/// Writes a header row and a dashed line, then fixed-width rows. The widths must stay in
		/// step with the Open parser.
		/// </summary>
		private void btnSaveClick(object sender, System.EventArgs e)
		{
			SaveFileDialog saveFileDialog=new SaveFileDialog();

			saveFileDialog.DefaultExt="err";
			saveFileDialog.Filter="Project files (*.err)|*.err|All files (*.*)|*.*";

			if(saveFileDialog.InitialDirectory=="")
			{
				saveFileDialog.InitialDirectory=cData.GetExecPath()+"Data";
				saveFileDialog.RestoreDirectory=false;
			}

			DialogResult result=saveFileDialog.ShowDialog();
			if(result==DialogResult.OK)
			{
				StreamWriter fs=new StreamWriter(saveFileDialog.FileName);
				
				if(fs!=null)
				{
					int max = GetMaxActionWidth();
					// The header pads each caption to one less than its row width, so that each
					// '|' takes the last position of the column. Action is padded to max-1 to
					// match rows padded to max.
					fs.WriteLine("{0}|{1}|{2}|{3}|{4}", lVEpcError.Columns[0].Text.PadRight(10), lVEpcError.Columns[1].Text.PadRight(9), lVEpcError.Columns[2].Text.PadRight(6), lVEpcError.Columns[3].Text.PadRight(max-1), lVEpcError.Columns[4].Text);
					string sep = "";
					// The dashed line is 27 characters for the first three columns, plus the
					// Action width, plus 40.
					for (int i=0; i<27+max+40; i++)
					{
						sep += "-";
					}
					fs.WriteLine(sep);
					for (int i=0; i<this.lVEpcError.Items.Count; i++)
					{
						fs.WriteLine("{0}{1}{2}{3}{4}",
							this.lVEpcError.Items[i].SubItems[0].Text.PadRight(10),
							this.lVEpcError.Items[i].SubItems[1].Text.PadRight(10),
							this.lVEpcError.Items[i].SubItems[2].Text.PadRight(7),
							this.lVEpcError.Items[i].SubItems[3].Text.PadRight(max),
							this.lVEpcError.Items[i].SubItems[4].Text.PadRight(40));
					}
					fs.Close();
				}
			}
		}

		/// <summary>
		/// Returns the longest Action text plus 2. For an empty list this is 2.
		/// </summary>
		private int GetMaxActionWidth()
		{
			int max			= 0;
			for (int i=0; i<this.lVEpcError.Items.Count; i++)
			{
				if (lVEpcError.Items[i].SubItems[3].Text.Length>max)
				{
					max		= lVEpcError.Items[i].SubItems[3].Text.Length;
				}
			}
			return max+2;
		}
		/// <summary>
		/// Builds a plain-text page and sends it to PrintSupport.Printing. Action and explanation
		/// are word-wrapped, so one entry can span several lines.
		/// </summary>
		private void btnPrintClick(object sender, System.EventArgs e)
		{
			string str	=	string.Format("{0}{1}{2}{3}{4}\n", this.lVEpcError.Columns[0].Text.PadRight(10), this.lVEpcError.Columns[1].Text.PadRight(10), this.lVEpcError.Columns[2].Text.PadRight(8), this.lVEpcError.Columns[3].Text.PadRight(25), this.lVEpcError.Columns[4].Text);
			str			+=	"".PadRight(79,'-')+"\n";

			for (int i=0; i<this.lVEpcError.Items.Count; i++)
			{
				string[] actionWords			= this.lVEpcError.Items[i].SubItems[3].Text.Split(new char[] {' '});
				string[] explanationWords		= this.lVEpcError.Items[i].SubItems[4].Text.Split(new char[] {' '});
				int j1							= 0;
				int j2							= 0;
				string[] sBuf					= new string[10];

				// One entry produces at most 10 lines. Continuation lines are indented 28 spaces,
				// which is the width of the date, time and number columns.
				for (int j=0; j<sBuf.Length && (actionWords.Length>j1 || explanationWords.Length>j2); j++)
				{
					if (j==0)
					{
						sBuf[j]	= this.lVEpcError.Items[i].SubItems[0].Text.PadRight(10)+this.lVEpcError.Items[i].SubItems[1].Text.PadRight(10)+this.lVEpcError.Items[i].SubItems[2].Text.PadRight(8);
					}
					else
					{
						sBuf[j]	=  "".PadRight(28);
					}
					// Action words fill the line up to position 53, and then the line is padded to
					// 53 so the explanation always starts in the same column.
					while(actionWords.Length>j1 && sBuf[j].Length+actionWords[j1].Length<53)
					{
						sBuf[j]	+= actionWords[j1++]+" ";
					}
					sBuf[j]		= sBuf[j].PadRight(53);

					// Explanation words are added while the line stays under 82 characters.
					while(explanationWords.Length>j2 && sBuf[j].Length+explanationWords[j2].Length<82)
					{
						sBuf[j]	+= explanationWords[j2++]+" ";
					}
					str	+= sBuf[j]+"\n";
				}
			}
			string tmpFileName	= string.Empty;
			// While a file is shown, cData.FileName is set to that file's path for the print and
			// restored afterwards.
			if (openFileName!="-")
			{
				tmpFileName		= cData.FileName;
				cData.FileName	= openFileName;
			}
			// PrintSupport is created on first use and then kept in cData.
			if (cData.printSupport==null)
			{
				cData.printSupport = new PrintSupport(cData);
			}
			cData.printSupport.Printing(str);
			if (tmpFileName!=string.Empty)
			{
				cData.FileName	=	tmpFileName;
			}
		}

		/// <summary>
		/// Gives the Explanation column the width that the other four columns leave free, minus 2.
		/// </summary>
		private void LvEpcErrorResize(object sender, System.EventArgs e)
		{
			int widthClient			= this.lVEpcError.ClientSize.Width;
			int columnWidth	= this.Date.Width+this.Time.Width+this.Number.Width+this.Action.Width;
			// The width-change handler is detached while the width is set, so this assignment
			// doesn't call back into it. It is also first attached here, so it is only active
			// after the first resize.
			this.lVEpcError.ColumnWidthChanged -= new ColumnWidthChangedEventHandler(this.lVEpcErrorColumnWidthChanged);
			this.Explanation.Width	= widthClient-columnWidth-2;
			this.lVEpcError.ColumnWidthChanged += new ColumnWidthChangedEventHandler(this.lVEpcErrorColumnWidthChanged);
		}

		/// <summary>
		/// Reapplies the fill width when the user drags a column. Resize is detached during the
		/// call so the two handlers don't trigger each other.
		/// </summary>
		private void lVEpcErrorColumnWidthChanged(object sender, EventArgs e)
		{
			this.lVEpcError.Resize -= new EventHandler(this.LvEpcErrorResize);
			this.LvEpcErrorResize(sender, e);
			this.lVEpcError.Resize += new EventHandler(this.LvEpcErrorResize);
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			this.EpcErrorDlgShown();
		}
		#endregion
	}

	#region class ErrorItem
	/// <summary>
	/// One entry parsed from a semicolon-separated device line. SwL and SwH are set only on merged
	/// "4X" entries.
	/// </summary>
	public class ErrorItem
	{
		public string		ANr;
		public string		Time;
		public string		Date;
		public string		Number;
		public string		Action;
		public string		SwL;
		public string		SwH;
		public ErrorItem(string item)
		{
			// The line needs at least five ';'-separated fields, or indexing throws. Example:
			// "a1;012000;200109;3;3;" gives ANr "a1", Time "012000", Date "200109", Number "3",
			// Action "3".
			string[] values	= item.Split(new char[] {';'});
			this.ANr		= values[0].Trim();
			this.Time		= values[1].Trim();
			this.Date		= values[2].Trim();
			this.Number		= values[3].Trim();
			this.Action		= values[4].Trim();
		}
	}
	#endregion
}
