using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using DormeVex.Data; 
using DormeVex.Controls;

namespace DormeVex.Forms
{
	/// <summary>
	/// Summary description for LinEditForm.
	/// </summary>
	public class LinEditForm : System.Windows.Forms.Form
	{
		// Membervariable der Klasse
		CData cData;
		LinEditor linEditor;
		private System.ComponentModel.IContainer components = null;

		public LinEditForm( CData _cData, ListViewItem activeRow )
		{
			cData = _cData;
			// InitializeComponent creates linEditor, so it has to run before the editor is
			// initialized.
			InitializeComponent();
			linEditor.Initialize( cData, activeRow );

			// Get form icon from Exec Path
			Icon appIcon;
			// App.ico has to sit in the executable's path, or the constructor throws here.
			appIcon = new System.Drawing.Icon( cData.GetExecPath() + "App.ico" );
			Icon = appIcon;

			// Runs after InitializeComponent because the translation takes the designer's title
			// text as its key.
			Translate();
		}

		/// <summary>
		/// Passes the request on to the hosted editor, which owns the handlers.
		/// </summary>
		public void RemoveEventHandler()
		{
			linEditor.RemoveEventHandler();
		}

		private void Translate()
		{
			this.Text = cData.translationZENMEZO.TranslateText( this.Text );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.linEditor = new DormeVex.Controls.LinEditor();
			this.SuspendLayout();
			// 
			// linEditor
			// 
			this.linEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linEditor.Location = new System.Drawing.Point(0, 0);
			this.linEditor.Name = "linEditor";
			this.linEditor.Size = new System.Drawing.Size(619, 404);
			this.linEditor.TabIndex = 1;
			// 
			// LinEditForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(619, 404);
			this.Controls.Add(this.linEditor);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(635, 420);
			this.Name = "LinEditForm";
			this.ShowInTaskbar = false;
			this.Text = "LinEditForm";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
