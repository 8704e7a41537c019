using System.Drawing;
using System.Windows.Forms;
using DormeVex.Controls;
using DormeVex.Data;

namespace DormeVex.Forms
{
	public class DigitalDisplayForm : Form
	{
		private readonly CData cData;
        public DigitalDisplay[] Displays = new DigitalDisplay[8];
        public Label[] Labels = new Label[8];
        private int baseClientWidth;
        private const int COLUMN_OFFSET = 235;

        private Point[] rowLabelPos = new Point[4];
        private Point[] rowDisplayPos = new Point[4];
        private System.ComponentModel.IContainer components = null;

		public DigitalDisplayForm(CData _cData)
		{
			InitializeComponent();
			cData = _cData;
            Oszi8Init();
			Translate();
			
			Icon ico = new Icon(cData.GetExecPath() + "App.ico");
            this.Icon = ico;
		}

		public void Translate()
		{
			this.Text = cData.translationHCS.TranslateText("Multimeter");
		}

        public DigitalDisplay Display1
        {
            get { return digitalDisplay1; }
        }

        public DigitalDisplay Display2
        {
            get { return digitalDisplay2; }
        }

        public DigitalDisplay Display3
        {
            get { return digitalDisplay3; }
        }

        public DigitalDisplay Display4
        {
            get { return digitalDisplay4; }
        }

        void DigitalDisplayFormFormClosed(object sender, FormClosedEventArgs e)
        {
            cData.dlgPlotterForm.digitalDisplay.Dispose();
            cData.dlgPlotterForm.digitalDisplay = null;
        }

        private void Oszi8Init()
        {
            Displays[0] = digitalDisplay1;
            Displays[1] = digitalDisplay2;
            Displays[2] = digitalDisplay3;
            Displays[3] = digitalDisplay4;

            Labels[0] = lbCh1;
            Labels[1] = lbCh2;
            Labels[2] = lbCh3;
            Labels[3] = lbCh4;

            baseClientWidth = this.ClientSize.Width;

            for (int i = 0; i < 4; i++)
            {
                rowLabelPos[i] = Labels[i].Location;
                rowDisplayPos[i] = Displays[i].Location;
            }

            for (int i = 4; i < 8; i++)
            {
                Label lb = new Label();
                lb.Font = lbCh1.Font;
                lb.Size = lbCh1.Size;
                lb.TextAlign = lbCh1.TextAlign;
                lb.Location = new Point(Labels[i - 4].Location.X + COLUMN_OFFSET, Labels[i - 4].Location.Y);
                lb.Text = "Messwert Kanal " + (i + 1).ToString() + ":";
                lb.Visible = false;

                DigitalDisplay dd = new DigitalDisplay();
                dd.BackColor = digitalDisplay1.BackColor;
                dd.Size = digitalDisplay1.Size;
                dd.Location = new Point(Displays[i - 4].Location.X + COLUMN_OFFSET, Displays[i - 4].Location.Y);
                dd.Visible = false;

                this.Controls.Add(lb);
                this.Controls.Add(dd);

                Labels[i] = lb;
                Displays[i] = dd;
            }
       }

        public void HideUnused(int analogCount)
        { 
            int rows = analogCount <= 4 ? 4 : (analogCount + 1) / 2;

            for (int i = 0; i < 8; i++)
            {
                int column = (analogCount <= 4) ? 0 : i / rows;
                int row = (analogCount <= 4) ? i : i % rows;
                if (row > 3) row = 3;

                Labels[i].Location = new Point(rowLabelPos[row].X + column * COLUMN_OFFSET, rowLabelPos[row].Y);
                Displays[i].Location = new Point(rowDisplayPos[row].X + column * COLUMN_OFFSET, rowDisplayPos[row].Y);

                if (i >= 4)
                {
                    Labels[i].Visible = (i < analogCount);
                    Displays[i].Visible = (i < analogCount);
                }
                else if (analogCount > 4)
                {
                    Labels[i].Visible = true;
                    Displays[i].Visible = true;
                }
            }

            this.ClientSize = new Size(analogCount > 4 ? baseClientWidth + COLUMN_OFFSET : baseClientWidth, this.ClientSize.Height);

            lbCh2.Show();
            lbCh3.Show();
            lbCh4.Show();

            if(analogCount < 4)
            {
                lbCh4.Hide();
            }
            if (analogCount < 3)
            {
                lbCh3.Hide();
            }
            if (analogCount < 2)
            {
                lbCh2.Hide();
            }
        }


		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
            this.lbCh1 = new System.Windows.Forms.Label();
            this.lbCh2 = new System.Windows.Forms.Label();
            this.lbCh3 = new System.Windows.Forms.Label();
            this.lbCh4 = new System.Windows.Forms.Label();
            this.digitalDisplay4 = new DormeVex.Controls.DigitalDisplay();
            this.digitalDisplay3 = new DormeVex.Controls.DigitalDisplay();
            this.digitalDisplay2 = new DormeVex.Controls.DigitalDisplay();
            this.digitalDisplay1 = new DormeVex.Controls.DigitalDisplay();
            this.SuspendLayout();
            // 
            // lbCh1
            // 
            this.lbCh1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCh1.Location = new System.Drawing.Point(15, 8);
            this.lbCh1.Name = "lbCh1";
            this.lbCh1.Size = new System.Drawing.Size(190, 24);
            this.lbCh1.TabIndex = 0;
            this.lbCh1.Text = "Messwert Kanal 1:";
            this.lbCh1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbCh2
            // 
            this.lbCh2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCh2.Location = new System.Drawing.Point(15, 87);
            this.lbCh2.Name = "lbCh2";
            this.lbCh2.Size = new System.Drawing.Size(190, 24);
            this.lbCh2.TabIndex = 2;
            this.lbCh2.Text = "Messwert Kanal 2:";
            this.lbCh2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbCh3
            // 
            this.lbCh3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCh3.Location = new System.Drawing.Point(15, 170);
            this.lbCh3.Name = "lbCh3";
            this.lbCh3.Size = new System.Drawing.Size(190, 24);
            this.lbCh3.TabIndex = 4;
            this.lbCh3.Text = "Messwert Kanal 3:";
            this.lbCh3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbCh4
            // 
            this.lbCh4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbCh4.Location = new System.Drawing.Point(15, 249);
            this.lbCh4.Name = "lbCh4";
            this.lbCh4.Size = new System.Drawing.Size(190, 24);
            this.lbCh4.TabIndex = 6;
            this.lbCh4.Text = "Messwert Kanal 4:";
            this.lbCh4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // digitalDisplay4
            // 
            this.digitalDisplay4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.digitalDisplay4.Location = new System.Drawing.Point(15, 275);
            this.digitalDisplay4.Name = "digitalDisplay4";
            this.digitalDisplay4.Size = new System.Drawing.Size(215, 44);
            this.digitalDisplay4.TabIndex = 7;
            // 
            // digitalDisplay3
            // 
            this.digitalDisplay3.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.digitalDisplay3.Location = new System.Drawing.Point(15, 195);
            this.digitalDisplay3.Name = "digitalDisplay3";
            this.digitalDisplay3.Size = new System.Drawing.Size(215, 44);
            this.digitalDisplay3.TabIndex = 5;
            // 
            // digitalDisplay2
            // 
            this.digitalDisplay2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.digitalDisplay2.Location = new System.Drawing.Point(15, 115);
            this.digitalDisplay2.Name = "digitalDisplay2";
            this.digitalDisplay2.Size = new System.Drawing.Size(215, 44);
            this.digitalDisplay2.TabIndex = 3;
            // 
            // digitalDisplay1
            // 
            this.digitalDisplay1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.digitalDisplay1.Location = new System.Drawing.Point(15, 35);
            this.digitalDisplay1.Name = "digitalDisplay1";
            this.digitalDisplay1.Size = new System.Drawing.Size(215, 44);
            this.digitalDisplay1.TabIndex = 1;
            // 
            // DigitalDisplayForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(244, 334);
            this.Controls.Add(this.digitalDisplay4);
            this.Controls.Add(this.lbCh4);
            this.Controls.Add(this.digitalDisplay3);
            this.Controls.Add(this.lbCh3);
            this.Controls.Add(this.digitalDisplay2);
            this.Controls.Add(this.lbCh2);
            this.Controls.Add(this.digitalDisplay1);
            this.Controls.Add(this.lbCh1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DigitalDisplayForm";
            this.Text = "Aktuelle Werte";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DigitalDisplayFormFormClosed);
            this.ResumeLayout(false);

		}
		internal Label lbCh1;
        internal Label lbCh2;
        internal Label lbCh3;
        internal Label lbCh4;
		private DigitalDisplay digitalDisplay1;
        private DigitalDisplay digitalDisplay2;
        private DigitalDisplay digitalDisplay3;
        private DigitalDisplay digitalDisplay4;
        #endregion

    }
}
