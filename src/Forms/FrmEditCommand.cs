/*
 * Shows an editable list of terminal commands in a multiline text box. The text is loaded from a
 * per-user file when the form is built, falling back to a built-in default. It is written back
 * when the form closes. GetCommands turns the box's text into trimmed, non-empty lines, and that
 * list is what gets saved.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using DormeVex.Data;

#endregion

namespace DormeVex.Forms
{
	/// <summary>
	/// Zusammenfassung fuer frmEditCommand.
	/// </summary>
	public class FrmEditCommand : System.Windows.Forms.Form
	{
        private System.Windows.Forms.TextBox tBEditCommand;
		/// <summary>
		/// Shown when the command file is missing or cannot be read.
		/// </summary>
		private const string DEFAULT_COMMANDS = "@pcon\r\n@termon";

		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="cData"></param>
        public FrmEditCommand(CData cData)
		{
            //
            // Required f?r Windows Form-Designer-Unterst?tzung
            //
            InitializeComponent();
			
			//Fenster-Icon der Anwendung
			Icon icon = new Icon(cData.GetExecPath() + "App.ico" );
			Icon = icon;

			tBEditCommand.Text = LoadCommands();
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode f?r die Designerunterst?tzung.
		/// Der Inhalt der Methode mit dem Code-Editor nicht ge?ndert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.tBEditCommand = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // tBEditCommand
            // 
            this.tBEditCommand.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tBEditCommand.Location = new System.Drawing.Point(0, 0);
            this.tBEditCommand.Multiline = true;
            this.tBEditCommand.Name = "tBEditCommand";
            this.tBEditCommand.Size = new System.Drawing.Size(292, 268);
            this.tBEditCommand.TabIndex = 0;
            this.tBEditCommand.Text = "";
            // 
            // FrmEditCommand
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(292, 268);
            this.Controls.Add(this.tBEditCommand);
            this.Name = "FrmEditCommand";
            this.Text = "EditCommand";
            this.ResumeLayout(false);

        }
		#endregion

		// Kommandos im Anwendungsdatenordner des aktuellen Benutzers
		// (ApplicationData\HCS\<Programmname>\TerminalCommands.txt).
		private static string CommandFile()
		{
			string processName = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
			string appDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HCS"), processName);
			return Path.Combine(appDir, "TerminalCommands.txt");
		}

		private static string LoadCommands()
		{
			try
			{
				string file = CommandFile();
				// TrimEnd removes the line break that SaveCommands appends, so the box shows no
				// empty last line.
				if (File.Exists(file)) { return File.ReadAllText(file, Encoding.UTF8).TrimEnd(new char[] { '\r', '\n' }); }
			}
			catch (Exception) { }
			return DEFAULT_COMMANDS;
		}

		private void SaveCommands()
		{
			try
			{
				string file = CommandFile();
				// The folder may not exist yet on first save; any error here is ignored.
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				// Saves the cleaned list rather than the raw text, so blank lines and surrounding
				// spaces are dropped.
				File.WriteAllText(file, String.Join("\r\n", GetCommands()) + "\r\n", Encoding.UTF8);
			}
			catch (Exception) { }
		}

		protected override void OnClosed(EventArgs e)
		{
			SaveCommands();
			base.OnClosed(e);
		}

		/// <summary>
		/// Command-Wert holen
		/// </summary>
		/// <returns></returns>
		public string[] GetCommands()
		{
			List<string> commands = new List<string>();

			// Dropping '\n' and then splitting on '\r' handles CRLF line ends; for example
			// "@pcon\r\n\r\n @termon " yields "@pcon" and "@termon".
			string txt = tBEditCommand.Text.Replace("\n", "");
			foreach (string cmd in txt.Split(new char[]{'\r'}))
			{
				if(cmd.Trim() != "") commands.Add(cmd.Trim());
			}
			return commands.ToArray();
		}
	}
}
