namespace DormeVex.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Threading;
	using System.Windows.Forms;
	using DormeVex.Data;
	using DormeVex.Forms.Graph;

	/// <summary>
	/// Editor for a parameter of format 100: a curve of nine points. The group's first nine
	/// parameters are the X values and the next nine the Y values. A point is moved by dragging it
	/// in the plot or by typing its values; either way it stays between its neighbours. OK writes
	/// the values into the parameters and downloads them when the device is connected.
	/// </summary>
	public class LinEditor : UserControl
	{
		private const int POINTS = 9;

		/// <summary>
		/// Both axes of the plot run from 0 to 10; the range of each parameter is mapped onto it.
		/// </summary>
		private const float PLOTRANGE = 10.0F;

		private CData cData;
		private ListViewItem activeRow;
		private CProjectEntry header;
		private List<CProjectEntry> entries = new List<CProjectEntry>();

		// Set while the boxes are filled from the plot, so that their ValueChanged does not move
		// the point again.
		private bool updating = false;

		private LinEditPlotter plotter;
		private NumericUpDown[] nUDX = new NumericUpDown[POINTS];
		private NumericUpDown[] nUDY = new NumericUpDown[POINTS];
		private Label lbX;
		private Label lbY;
		private Button btnOk;
		private Button btnCancel;

		public LinEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Takes the parameters of the group in the active row and shows them in the plot and in
		/// the boxes.
		/// </summary>
		public void Initialize(CData _cData, ListViewItem _activeRow)
		{
			cData = _cData;
			activeRow = _activeRow;
			header = cData.AktPrjItems[cData.ActiveRowIndex];
			btnOk.Text = cData.translationZENMEZO.TranslateText("OK");
			btnCancel.Text = cData.translationZENMEZO.TranslateText("Cancel");

			// The plotter reports the end of a drag to this editor.
			plotter.SetParent(this);

			CollectEntries();
			if (entries.Count < 2 * POINTS)
			{
				// Without the nine X and nine Y parameters there is no curve to edit, and OK
				// writes nothing.
				entries.Clear();
				lbX.Text = "-";
				lbY.Text = "-";
				for (int i = 0; i < POINTS; i++)
				{
					nUDX[i].Enabled = false;
					nUDY[i].Enabled = false;
				}
				return;
			}
			entries.RemoveRange(2 * POINTS, entries.Count - 2 * POINTS);
			lbX.Text = "X" + (entries[0].Unit == "" ? "" : " [" + entries[0].Unit + "]");
			lbY.Text = "Y" + (entries[POINTS].Unit == "" ? "" : " [" + entries[POINTS].Unit + "]");

			for (int i = 0; i < POINTS; i++)
			{
				SetupBox(nUDX[i], entries[i]);
				SetupBox(nUDY[i], entries[POINTS + i]);
				// pointsX and pointsY are the plotter's drag bounds; FillPointsChannel1 does not
				// set them, so they are filled here.
				plotter.pointsX[i] = ToPlot(nUDX[i]);
				plotter.pointsY[i] = ToPlot(nUDY[i]);
				nUDX[i].ValueChanged += new EventHandler(nUD_ValueChanged);
				nUDY[i].ValueChanged += new EventHandler(nUD_ValueChanged);
			}
			// The first point is pinned at X 0 and the last at X 10, in a drag as here.
			nUDX[0].Enabled = false;
			nUDX[POINTS - 1].Enabled = false;
			plotter.FillPointsChannel1(plotter.pointsX, plotter.pointsY);
		}

		/// <summary>
		/// Called by the plotter when point index has been dragged: shows the point in its boxes.
		/// </summary>
		public void UpdateNumericUpDown(int index)
		{
			updating = true;
			SetFromPlot(nUDX[index], plotter.pointsX[index]);
			SetFromPlot(nUDY[index], plotter.pointsY[index]);
			updating = false;
			// The point takes the rounded values of the boxes, which are the values OK stores.
			MovePoint(index);
		}

		/// <summary>
		/// Detaches the handlers when the form has been closed.
		/// </summary>
		public void RemoveEventHandler()
		{
			for (int i = 0; i < POINTS; i++)
			{
				nUDX[i].ValueChanged -= new EventHandler(nUD_ValueChanged);
				nUDY[i].ValueChanged -= new EventHandler(nUD_ValueChanged);
			}
			btnOk.Click -= new EventHandler(btnOk_Click);
			btnCancel.Click -= new EventHandler(btnCancel_Click);
		}

		/// <summary>
		/// The parameters of the group are the ComID range "from-to" in the control field of the
		/// group entry; without a range they are the invisible rows that follow the group entry.
		/// </summary>
		private void CollectEntries()
		{
			List<CProjectEntry> items = cData.AktPrjItems;
			int from = 0, to = -1;
			foreach (string range in header.ControlText.Split('#', ','))
			{
				string[] fromTo = range.Trim().Split('-');
				if (fromTo.Length == 2 && int.TryParse(fromTo[0].Trim(), out from) &&
					int.TryParse(fromTo[1].Trim(), out to) && from <= to)
					break;
				from = 0;
				to = -1;
			}
			if (from <= to)
			{
				foreach (CProjectEntry entry in items)
				{
					int id;
					if (entry != header && int.TryParse(entry.ComID, out id) && id >= from && id <= to && entry.IsLoadable())
						entries.Add(entry);
				}
			}
			else
			{
				for (int i = cData.ActiveRowIndex + 1; i < items.Count && items[i].Invisible.value; i++)
				{
					if (items[i].IsLoadable())
						entries.Add(items[i]);
				}
			}
		}

		/// <summary>
		/// Range, decimals and value of a box from its parameter.
		/// </summary>
		private void SetupBox(NumericUpDown box, CProjectEntry entry)
		{
			double value = 0, min = 0, max = 0;
			// FormatEditValue writes the value with the decimals of the format, so the count of
			// decimals is read from its text.
			string text = cData.FormatEditValue(entry.Value, entry.Format, ref value);
			cData.FormatEditValue(entry.Min, entry.Format, ref min);
			cData.FormatEditValue(entry.Max, entry.Format, ref max);
			if (max <= min)
			{
				min = 0;
				max = PLOTRANGE;
			}
			int dot = text.IndexOf('.');
			box.DecimalPlaces = dot < 0 ? 0 : text.Length - dot - 1;
			box.Increment = (decimal)Math.Pow(10, -box.DecimalPlaces);
			box.Minimum = (decimal)min;
			box.Maximum = (decimal)max;
			box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, (decimal)value));
		}

		private static float ToPlot(NumericUpDown box)
		{
			return (float)((box.Value - box.Minimum) * (decimal)PLOTRANGE / (box.Maximum - box.Minimum));
		}

		private static void SetFromPlot(NumericUpDown box, float plotValue)
		{
			decimal value = box.Minimum + (decimal)plotValue * (box.Maximum - box.Minimum) / (decimal)PLOTRANGE;
			value = Math.Round(value, box.DecimalPlaces);
			box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
		}

		/// <summary>
		/// Moves point index to the values of its boxes, held in the bounds a drag has in
		/// LinEditPlotter: the first point at X 0 and Y not below 0, the last at X 10 and Y not
		/// above 10, every point between its neighbours (the lower neighbour wins).
		/// </summary>
		private void MovePoint(int index)
		{
			float x = ToPlot(nUDX[index]);
			float y = ToPlot(nUDY[index]);
			float[] pointsX = plotter.pointsX;
			float[] pointsY = plotter.pointsY;
			if (index == 0)
			{
				x = 0;
				y = Math.Max(y, 0);
			}
			if (index == POINTS - 1)
			{
				x = PLOTRANGE;
				y = Math.Min(y, PLOTRANGE);
			}
			if (index < POINTS - 1)
			{
				x = Math.Min(x, pointsX[index + 1]);
				y = Math.Min(y, pointsY[index + 1]);
			}
			if (index > 0)
			{
				x = Math.Max(x, pointsX[index - 1]);
				y = Math.Max(y, pointsY[index - 1]);
			}
			pointsX[index] = x;
			pointsY[index] = y;
			plotter.SetPointChannel1(index, x, y);

			updating = true;
			SetFromPlot(nUDX[index], x);
			SetFromPlot(nUDY[index], y);
			updating = false;
		}

		private void nUD_ValueChanged(object sender, EventArgs e)
		{
			if (updating)
				return;
			int index = Array.IndexOf(nUDX, sender);
			if (index < 0)
				index = Array.IndexOf(nUDY, sender);
			MovePoint(index);
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			bool changed = false;
			for (int i = 0; i < entries.Count; i++)
			{
				NumericUpDown box = i < POINTS ? nUDX[i] : nUDY[i - POINTS];
				double number = 0;
				string value = cData.FormatEditValue(box.Value.ToString(CultureInfo.InvariantCulture), entries[i].Format, ref number);
				if (value != cData.FormatEditValue(entries[i].Value, entries[i].Format, ref number))
				{
					// Stored in the project and marked as not yet on the device.
					entries[i].Value = value;
					entries[i].NotEdited = false;
					changed = true;
				}
			}
			if (cData.OnlineModus && Download())
				changed = true;
			if (changed)
			{
				// The group row counts as loaded only when all its parameters are on the device.
				bool allLoaded = entries.TrueForAll(delegate(CProjectEntry entry) { return entry.NotEdited; });
				header.NotEdited = allLoaded;
				cData.ViewRowAttribute(activeRow, allLoaded, false);
				cData.storeNecessary = true;
			}
			ParentForm.DialogResult = DialogResult.OK;
			ParentForm.Close();
		}

		/// <summary>
		/// Downloads the parameters that are not on the device yet, as the group editor does;
		/// stops at the first failure (DownloadParameter shows it). Returns whether any was sent.
		/// </summary>
		private bool Download()
		{
			bool downloaded = false;
			Cursor.Current = Cursors.WaitCursor;
			for (int waited = 0; cData.OnlineRequest && waited < 5000; waited += 50)
				Thread.Sleep(50);
			cData.OnlineRequest = true;
			try
			{
				foreach (CProjectEntry entry in entries)
				{
					if (entry.NotEdited)
						continue;
					if (!cData.Comm.DownloadParameter(entry.ComID, entry.Value, entry.Format, false, true))
						break;
					entry.NotEdited = true;
					downloaded = true;
				}
			}
			finally
			{
				cData.OnlineRequest = false;
				Cursor.Current = Cursors.Default;
			}
			return downloaded;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			ParentForm.DialogResult = DialogResult.Cancel;
			ParentForm.Close();
		}

		private void InitializeComponent()
		{
			this.plotter = new LinEditPlotter();
			this.lbX = new Label();
			this.lbY = new Label();
			this.btnOk = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// plotter
			// 
			this.plotter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.plotter.Location = new Point(0, 0);
			this.plotter.Size = new Size(430, 404);
			this.plotter.GraduationsX = 8;
			this.plotter.GraduationsY = 4;
			this.plotter.TabStop = false;
			// 
			// lbX, lbY
			// 
			this.lbX.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbX.Location = new Point(468, 8);
			this.lbX.Size = new Size(68, 20);
			this.lbX.TextAlign = ContentAlignment.MiddleCenter;
			this.lbY.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.lbY.Location = new Point(542, 8);
			this.lbY.Size = new Size(68, 20);
			this.lbY.TextAlign = ContentAlignment.MiddleCenter;
			this.Controls.Add(this.lbX);
			this.Controls.Add(this.lbY);
			// 
			// one row per point: number, X box, Y box
			// 
			for (int i = 0; i < POINTS; i++)
			{
				Label lbIndex = new Label();
				lbIndex.Anchor = AnchorStyles.Top | AnchorStyles.Right;
				lbIndex.Location = new Point(440, 34 + i * 28);
				lbIndex.Size = new Size(24, 20);
				lbIndex.Text = i.ToString();
				lbIndex.TextAlign = ContentAlignment.MiddleRight;
				this.nUDX[i] = new NumericUpDown();
				this.nUDX[i].Anchor = AnchorStyles.Top | AnchorStyles.Right;
				this.nUDX[i].Location = new Point(468, 34 + i * 28);
				this.nUDX[i].Size = new Size(68, 20);
				this.nUDX[i].TabIndex = 2 * i;
				this.nUDY[i] = new NumericUpDown();
				this.nUDY[i].Anchor = AnchorStyles.Top | AnchorStyles.Right;
				this.nUDY[i].Location = new Point(542, 34 + i * 28);
				this.nUDY[i].Size = new Size(68, 20);
				this.nUDY[i].TabIndex = 2 * i + 1;
				this.Controls.Add(lbIndex);
				this.Controls.Add(this.nUDX[i]);
				this.Controls.Add(this.nUDY[i]);
			}
			// 
			// btnOk, btnCancel
			// 
			this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOk.Location = new Point(446, 366);
			this.btnOk.Size = new Size(80, 28);
			this.btnOk.TabIndex = 2 * POINTS;
			this.btnOk.Text = "OK";
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.Location = new Point(530, 366);
			this.btnCancel.Size = new Size(80, 28);
			this.btnCancel.TabIndex = 2 * POINTS + 1;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// LinEditor
			// 
			this.Controls.Add(this.plotter);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Name = "LinEditor";
			this.Size = new Size(619, 404);
			this.ResumeLayout(false);
		}
	}
}
