/*
 * Shows a terminal control that fills the window and works from a shared CData. The menu bar is
 * kept in a fixed order. Edit commands comes first, then Pause/Resume and Clear, and after them
 * one item for each stored command. Choosing a command item sends that item's text to the
 * communication layer. After the edit dialog closes, the command items are rebuilt from the
 * dialog's current list.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DormeVex.Data;

namespace DormeVex.Forms
{
	public class FrmTerminal : System.Windows.Forms.Form
	{
		private CData				cData;
		private DormeVex.Controls.UCTerminal	ucTerminal;
		private MainMenu			mMCommands;
		private ContextMenu			cMCommands;
		private MenuItem			miEditCommand;
		private MenuItem miPause;
		private MenuItem miClear;
		private FrmEditCommand		editCommand;
		private string[]			commands;
		private System.ComponentModel.Container components = null;

		public FrmTerminal(CData _cData)
		{
			InitializeComponent();
			cData = _cData;
			ucTerminal = new DormeVex.Controls.UCTerminal(cData);
			this.Controls.Add(ucTerminal);
			ucTerminal.Dock = DockStyle.Fill;

			// Create the Icon for the window
			System.Drawing.Icon ico = new Icon(cData.GetExecPath() + "App.ico");
			this.Icon = ico;

			// The edit dialog is created once and reused, so GetCommands reflects whatever that
			// same instance last saved.
			editCommand = new FrmEditCommand(cData);
			commands = editCommand.GetCommands();
			
			// Must run after ucTerminal and commands are assigned, because it reads
			// ucTerminal.Paused through SetPauseText and iterates commands.
			CreateMenu();

			this.Text = cData.translationHCS.TranslateText("Terminal");
		}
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
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.mMCommands = new System.Windows.Forms.MainMenu();
			this.miEditCommand = new System.Windows.Forms.MenuItem();
			this.cMCommands = new System.Windows.Forms.ContextMenu();
			this.mMCommands.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]{this.miEditCommand});
			this.miEditCommand.Index = 0;
			this.miEditCommand.Text = "Edit commands";
			this.miEditCommand.Click += new System.EventHandler(this.mIEditCommand_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(650, 430);
			this.Menu = this.mMCommands;
			this.MinimizeBox = false;
			this.Name = "FrmTerminal";
			this.ShowInTaskbar = false;
			this.Text = "Terminal";
		}
		#endregion

		/// <summary>
		/// Runs the current title through translation again and refreshes the Pause and Clear
		/// labels; it relies on CreateMenu having already created them.
		/// </summary>
		public void Translate()		
		{
			this.Text = cData.translationHCS.TranslateText(this.Text);
			SetPauseText();
		}
		#region EventHandler
		private void mIEditCommand_Click(object sender, System.EventArgs e)
		{
			editCommand.ShowDialog();
			commands = editCommand.GetCommands();
			CreateMenu();
		}

		/// <summary>
		/// Pause and Clear are created only on the first call and inserted at positions 1 and 2,
		/// behind the Edit item at 0.
		/// </summary>
		private void CreateMenu()
		{
			if (miPause == null)
			{
				miPause = new MenuItem("", new EventHandler(miPause_Click));
				miClear = new MenuItem("", new EventHandler(miClear_Click));
				mMCommands.MenuItems.Add(1, miPause);
				mMCommands.MenuItems.Add(2, miClear);
				SetPauseText();
			}
			// Removes every item after the first three. Each handler is detached first so a
			// removed item no longer sends. With 2 old commands, Count 5 drops to 3.
			while (mMCommands.MenuItems.Count > 3)
			{
				mMCommands.MenuItems[3].Click -= new EventHandler(SendCommand);
				mMCommands.MenuItems.RemoveAt(3);
			}
			// Appends one item per command. An empty array leaves only the three fixed items, and
			// a null array would throw here.
			for (int i = 0; i < commands.Length; i++)
			{
				MenuItem sendCommand = mMCommands.MenuItems.Add(commands[i]);
				sendCommand.Click += new EventHandler(SendCommand);
			}
		}
		/// <summary>
		/// The label depends on the terminal's current pause state, so it must be refreshed after
		/// every toggle.
		/// </summary>
		private void SetPauseText()
		{
			if (ucTerminal.Paused) miPause.Text = "▶ " + cData.translationHCS.Text("TermResume", "Resume output", "Ausgabe fortsetzen", "Reprendre l'affichage");
			else miPause.Text = "■ " + cData.translationHCS.Text("TermPause", "Stop output", "Ausgabe anhalten", "Arrêter l'affichage");
			miClear.Text = cData.translationHCS.Text("TermClear", "Clear", "Leeren", "Effacer");
		}

		private void miPause_Click(object sender, EventArgs e)
		{
			ucTerminal.Paused = !ucTerminal.Paused;
			SetPauseText();
		}

		private void miClear_Click(object sender, EventArgs e)
		{
			ucTerminal.ClearScreen();
		}

		/// <summary>
		/// The menu item's visible text is the command string, so it must match the command
		/// exactly.
		/// </summary>
		private void SendCommand(object sender, EventArgs e)
		{
			MenuItem sendCommand = sender as MenuItem;
			if (sendCommand != null) 
			{
				cData.Comm.ExecuteCommand(sendCommand.Text);
			}
		}
		#endregion
	}
}
