/*
 * Acts as a serial terminal that watches device output and drives a firmware update. A 50 ms timer
 * drains received bytes into the text box. When the text shows "boot" it answers '#', on "clr" it
 * answers 'y' once, and on "rec:" it asks for a firmware file and sends it line by line, reading a
 * reply after each. Two flags carry this handshake state across ticks and are cleared once the
 * file has been sent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using DormeVex.Data;

namespace DormeVex.Forms
{
	/// <summary>
	/// Beschreibung für FirmwareDownload.
	/// </summary>
	/// 
	public class FirmwareDownload : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label1;

		private CData cData;
		/// <summary>
		/// Created in code rather than by the designer, so Dispose frees it separately from
		/// components.
		/// </summary>
		private System.Windows.Forms.Timer tTerminal;
		private bool firmwareDownloadStart;
		private bool clrConfirmed;
	
		private System.ComponentModel.IContainer components = null;

		#region Konstruktion und Destruktion
		public FirmwareDownload(CData cdata)
		{
			cData =cdata;
			InitializeComponent();
			cData = cdata;
			tTerminal = new System.Windows.Forms.Timer();
			tTerminal.Enabled = false;
			tTerminal.Interval = 50;
			tTerminal.Tick += new System.EventHandler(this.OnTimerTick);
		}
		#endregion Konstruktion und Destruktion
		
		#region Timer Events
		private void OnTimerTick(object sender, System.EventArgs e)
		{
			// The timer is off while a tick runs, so the file dialog and blocking transfer in
			// StartFirmwaredownload cannot trigger further ticks; it is re-enabled at the end.
			tTerminal.Enabled = false;
			string t_sRead = "";
			byte t_cRead = 0;
			while(cData.HCSCOM.bReadByte(ref t_cRead))
			{
				// Drops a fixed set of byte values. A carriage return also gets a line feed so the
				// multiline box breaks lines.
				if( (t_cRead != 0x11)&&(t_cRead != 0x07)&&(t_cRead != 0x0a)&&(t_cRead != 0x1a)&&(t_cRead != 0x1b)&&(t_cRead != 0x5b)&&(t_cRead != 0x48)&&(t_cRead != 0x4A) )
				{
					t_sRead += System.Convert.ToString(System.Convert.ToChar(t_cRead));
					if((t_cRead == 0x0D)) 
					{
						t_sRead += "\n";
					}
				}
			}
			if(t_sRead != "" )
			{
				string[] lines = this.textBox1.Text.Split('\n');
				// Outside a download, a box holding more than 20 lines is cut down to its last two
				// segments.
				if(lines.Length>20&&!firmwareDownloadStart)
				{
					this.textBox1.Text="";
					this.textBox1.AppendText(lines[lines.Length-2]+"\n"+lines[lines.Length-1]);
				}
				this.textBox1.AppendText(t_sRead);

				// These checks search the whole box text rather than just the new bytes, so the
				// flags keep each answer from being sent twice.
				if(!firmwareDownloadStart&&this.textBox1.Text.Contains("boot"))
				{
					firmwareDownloadStart = true;
					clrConfirmed = false;
					cData.HCSCOM.bWriteString(Convert.ToString('#'),1);
				}
				if(firmwareDownloadStart&&!clrConfirmed&&this.textBox1.Text.Contains("clr"))
				{
					clrConfirmed = true;
					cData.HCSCOM.bWriteString(Convert.ToString('y'),1);
				}
				if(firmwareDownloadStart && this.textBox1.Text.Contains("rec:"))
				{
					StartFirmwaredownload();
				}
			}
			tTerminal.Enabled = true;
		}
		#endregion Timer Events

		#region FirmwareDownload
		/// <summary>
		/// Asks for the firmware file, then sends it line by line and reads a reply after each line,
		/// blocking the UI thread until done; a cancelled choice sends nothing. Resetting the flag
		/// lets a later "boot" prompt start the sequence again.
		/// </summary>
		private void StartFirmwaredownload()
		{
			string ret="";
			string[] lines = new string[0];
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "Firmware (*.txt)|*.txt|All files (*.*)|*.*";
			if(dlg.ShowDialog(this) == DialogResult.OK)
			{
				StreamReader sr = new StreamReader(dlg.FileName);
				string txtFile = sr.ReadToEnd();
				lines = txtFile.Split('\n');
			}
			for(int i = 0; i<lines.Length;i++)
			{
				cData.HCSCOM.bWriteString(lines[i],0);
				cData.HCSCOM.bReadString(ref ret,10,13,null);
			}
			this.firmwareDownloadStart =false;
			this.clrConfirmed = false;
			this.textBox1.Text="";
		}
		#endregion FirmwareDownload

		#region Buttons
		private void button1_Click(object sender, System.EventArgs e)
		{
			// Toggles the terminal; starting it clears the box and discards bytes already waiting,
			// so old output cannot match the prompts.
			tTerminal.Enabled = !tTerminal.Enabled;
			if(this.tTerminal.Enabled)
			{
				byte ret=0;
				this.textBox1.Text="";
				while(cData.HCSCOM.bReadByte(ref ret));
				this.button1.Text="Stop Terminal";
			}
			else
			{
				this.button1.Text="Start Terminal";
			}
		
		}
		#endregion Buttons

		#region Ressourcenbereinigung
		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if (tTerminal != null)
				{
					tTerminal.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion Ressourcenbereinigung

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.button1,
																				 this.label1});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(800, 82);
			this.panel1.TabIndex = 0;
			// 
			// textBox1
			// 
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(0, 82);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(800, 368);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(33, 38);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(208, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Firmwaredownload";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(346, 25);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(107, 39);
			this.button1.TabIndex = 1;
			this.button1.Text = "Starten";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// FirmwareDownload
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.textBox1,
																		  this.panel1});
			this.Name = "FirmwareDownload";
			this.Text = "Firmwaredownload";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion Vom Windows Form-Designer generierter Code
	}
}
