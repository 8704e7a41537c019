namespace DormeVex.Forms.Graph
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	using DormeVex.Data;

	/// <summary>
	/// The Channels dialog of the oscilloscope, and the bridge between cData.ChannelItems /
	/// cData.axisItems and the plotter: it builds the default channels and axes, copies the items
	/// onto plotter.Channels, fills the legend of the PlotterForm and does the axis operations of
	/// the Y-axis dialog. One instance per PlotterForm, shown again and again.
	/// </summary>
	public class PlotterSettings : Form
	{
		private static readonly Color[] DefaultColors = { Color.Red, Color.Blue, Color.Green, Color.Purple, Color.Orange, Color.Brown, Color.DarkCyan, Color.Magenta };

		private readonly PlotterForm plotterForm;
		private readonly CData cData;
		private readonly Plotter plotter;
		private readonly ListView lVChannels = new ListView();
		private readonly Button btnEdit = new Button();
		private readonly Button btnClose = new Button();
		private Font legendFont;
		private Font legendFontActive;
		private bool filling = false;

		public PlotterSettings(PlotterForm plotterForm)
		{
			this.plotterForm = plotterForm;
			this.cData = plotterForm.cData;
			this.plotter = plotterForm.plotter;
			this.InitializeComponent();
			this.Icon = plotterForm.Icon;
		}

		private void InitializeComponent()
		{
			this.lVChannels.Location = new Point(12, 12);
			this.lVChannels.Size = new Size(470, 250);
			this.lVChannels.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lVChannels.View = View.Details;
			this.lVChannels.CheckBoxes = true;
			this.lVChannels.FullRowSelect = true;
			this.lVChannels.GridLines = true;
			this.lVChannels.MultiSelect = false;
			this.lVChannels.HideSelection = false;
			this.lVChannels.Columns.Add("No.", 50);
			this.lVChannels.Columns.Add("Name", 220);
			this.lVChannels.Columns.Add("Axis", 50);
			this.lVChannels.Columns.Add("Unit", 60);
			this.lVChannels.Columns.Add("Color", 60);
			this.lVChannels.ItemChecked += new ItemCheckedEventHandler(this.PlotterSettings_CheckedChanged);
			this.lVChannels.DoubleClick += new EventHandler(this.btnEdit_Click);

			this.btnEdit.Location = new Point(12, 272);
			this.btnEdit.Size = new Size(120, 23);
			this.btnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnEdit.Text = "EditChannel";
			this.btnEdit.Click += new EventHandler(this.btnEdit_Click);

			this.btnClose.Location = new Point(397, 272);
			this.btnClose.Size = new Size(85, 23);
			this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnClose.Text = "Close";
			this.btnClose.DialogResult = DialogResult.Cancel;

			this.ClientSize = new Size(494, 305);
			this.Controls.Add(this.lVChannels);
			this.Controls.Add(this.btnEdit);
			this.Controls.Add(this.btnClose);
			this.CancelButton = this.btnClose;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Channels";
		}

		public void Translate()
		{
			this.Text = this.cData.translationHCS.Text("OsziChannels", "Channels", "Kanäle", "Canaux");
			this.lVChannels.Columns[0].Text = this.cData.translationHCS.Text("OsziChNo", "No.", "Nr.", "N°");
			this.lVChannels.Columns[1].Text = this.cData.translationHCS.Text("OsziChName", "Name", "Name", "Nom");
			this.lVChannels.Columns[2].Text = this.cData.translationHCS.Text("OsziChAxis", "Axis", "Achse", "Axe");
			this.lVChannels.Columns[3].Text = this.cData.translationHCS.Text("OsziChUnit", "Unit", "Einheit", "Unité");
			this.lVChannels.Columns[4].Text = this.cData.translationHCS.Text("OsziChColor", "Color", "Farbe", "Couleur");
			this.btnEdit.Text = this.cData.translationHCS.Text("OsziChEdit", "Edit channel", "Kanal bearbeiten", "Modifier le canal");
			this.btnClose.Text = this.cData.translationHCS.Text("OsziChClose", "Close", "Schließen", "Fermer");
		}

		/// <summary>
		/// Before the plotter form or this dialog shows: the plotter channels, the list and the
		/// legend follow the current items.
		/// </summary>
		public void PlotterFormLoad()
		{
			this.FillChannelList(false);
			this.SetLegendText();
		}

		/// <summary>
		/// Builds the default channels (the monitor items of the configuration, then its digital
		/// signals) and their axes (one per unit, then the hidden digital axis), and then applies
		/// the saved oscilloscope settings of the configuration over them.
		/// </summary>
		public void CreateDefaultChannelAndAxisItems()
		{
			string[] items = this.cData.MonitorItems();
			int analogCount = items == null ? 0 : items.Length;
			this.cData.dC = new DigitalChannelKonfig(this.cData);

			List<YAxisItem> axes = new List<YAxisItem>();
			List<ChannelItem> channels = new List<ChannelItem>();
			for (int i = 0; i < analogCount; i++)
			{
				string unit = (this.cData.monitorUnits[i] ?? "").Trim();
				int axis = axes.FindIndex(a => a.unit == unit);
				if (axis < 0)
				{
					axis = axes.Count;
					axes.Add(NewAxis(this.cData.yAxisString(axis), this.cData.MonitorMin(i), this.cData.MonitorMax(i), unit, true, 2));
				}
				ChannelItem channel = NewChannel(i, items[i], DefaultColors[i % DefaultColors.Length], i, unit, axis, i < 4, ChannelStyle.Analog);
				// These formats reach the oscilloscope as raw / max * 10 (ComManager.ReadOsziValues):
				// output = max plots them as the monitor shows them.
				int format = Convert.ToInt32(this.cData.monitorFormats[i]);
				if (format == 0 || format == 17 || format == 21 || format == 40 || format == 42)
				{
					channel.output = this.cData.MonitorMax(i);
				}
				channels.Add(channel);
			}
			if (this.cData.dC.count > 0)
			{
				int digitalAxis = axes.Count;
				axes.Add(NewAxis(Constants.DigitalAxisName, Constants.DigitalMin, Constants.DigitalMax, "", false, 0));
				for (int j = 0; j < this.cData.dC.count; j++)
				{
					channels.Add(NewChannel(analogCount + j, this.cData.dC.GetDescription(j), this.cData.dC.GetColor(j), analogCount + j, "", digitalAxis, false, ChannelStyle.Digital));
				}
			}
			this.cData.axisItems = axes.ToArray();
			this.cData.ChannelItems = channels.ToArray();

			this.plotterForm.ApplyOsziSettings();
			this.FillChannelList(false);
			this.SetLegendText();
		}

		private static YAxisItem NewAxis(string name, double min, double max, string unit, bool visible, int decimals)
		{
			YAxisItem axis = new YAxisItem();
			axis.AxisName = name;
			axis.min = axis.minBeforeZoom = min;
			axis.max = axis.maxBeforeZoom = max;
			axis.zoomVirgin = true;
			axis.unit = unit;
			axis.visible = visible;
			axis.decimals = decimals;
			return axis;
		}

		private static ChannelItem NewChannel(int index, string name, Color color, int parameter, string unit, int yAxis, bool visible, ChannelStyle style)
		{
			ChannelItem item = new ChannelItem();
			item.number = (index + 1).ToString();
			item.rawName = name;
			item.name = name;
			item.color = color;
			item.parameter = parameter;
			item.Offset = 0;
			item.input = 10;
			item.output = 10;
			item.unit = unit;
			item.yAxis = yAxis;
			item.visible = visible;
			item.channelStyle = style;
			return item;
		}

		/// <summary>
		/// Copies cData.ChannelItems onto plotter.Channels (as many channels as items; existing
		/// points stay), rebuilds the list of visible curves and refills the dialog's list. With
		/// listOnly only the dialog's list is refilled.
		/// </summary>
		public void FillChannelList(bool listOnly)
		{
			if (this.cData.ChannelItems == null)
			{
				return;
			}
			if (!listOnly)
			{
				this.FillPlotterChannels();
			}
			this.FillList();
		}

		private void FillPlotterChannels()
		{
			ChannelItem[] items = this.cData.ChannelItems;
			ChannelCollection channels = this.plotter.Channels;
			int wanted = Math.Max(1, items.Length);
			while (channels.Count < wanted) channels.Add(new Channel(-10, 10, "", false, Color.Black));
			while (channels.Count > wanted) channels.RemoveAt(channels.Count - 1);
			this.plotter.axisLineXandY.yChannelsVisible.Clear();
			for (int i = 0; i < channels.Count; i++)
			{
				Channel channel = channels[i];
				if (i >= items.Length)
				{
					channel.Enabled = false;
					channel.Item = null;
					continue;
				}
				ChannelItem item = items[i];
				channel.Item = item;
				channel.Enabled = item.visible;
				channel.ChannelColor = item.color;
				channel.YAxisName = item.name;
				channel.YName = this.cData.yAxisString(item.yAxis);
				channel.SelectedValue = item.parameter;
				if (this.cData.axisItems != null && item.yAxis >= 0 && item.yAxis < this.cData.axisItems.Length)
				{
					channel.MinimumValue = (float)this.cData.axisItems[item.yAxis].min;
					channel.MaximumValue = (float)this.cData.axisItems[item.yAxis].max;
				}
				if (item.visible) this.plotter.axisLineXandY.yChannelsVisible.Add(item);
			}
			if (this.plotter.ActiveChannelIndex >= channels.Count || !this.plotter.ActiveChannel.Enabled)
			{
				this.plotter.SetFirstVisibleActive();
			}
			this.plotter.ActiveMinValue = this.plotter.ActiveChannel.MinimumValue;
			this.plotter.ActiveMaxValue = this.plotter.ActiveChannel.MaximumValue;
			this.plotter.SetHScrollBar();
			this.plotter.Invalidate();
		}

		private void FillList()
		{
			ChannelItem[] items = this.cData.ChannelItems;
			this.filling = true;
			try
			{
				this.lVChannels.BeginUpdate();
				this.lVChannels.Items.Clear();
				for (int i = 0; i < items.Length; i++)
				{
					ChannelItem item = items[i];
					ListViewItem row = new ListViewItem(item.number);
					row.Tag = i;
					row.UseItemStyleForSubItems = false;
					row.Checked = item.visible;
					row.SubItems.Add(item.name);
					row.SubItems.Add(item.channelStyle == ChannelStyle.Digital ? "-" : this.cData.yAxisString(item.yAxis));
					row.SubItems.Add(this.AxisUnit(item));
					row.SubItems.Add("").BackColor = item.color;
					this.lVChannels.Items.Add(row);
				}
			}
			finally
			{
				this.lVChannels.EndUpdate();
				this.filling = false;
			}
		}

		private string AxisUnit(ChannelItem item)
		{
			if (item.channelStyle == ChannelStyle.Digital || this.cData.axisItems == null || item.yAxis < 0 || item.yAxis >= this.cData.axisItems.Length)
			{
				return "";
			}
			return this.cData.axisItems[item.yAxis].unit;
		}

		/// <summary>
		/// A visible box of the list was changed, or (sender null) a channel was edited: the
		/// plotter and the legend follow. A curve that would need a fifth Y axis is refused.
		/// </summary>
		public void PlotterSettings_CheckedChanged(object sender, EventArgs e)
		{
			if (this.filling || this.cData.ChannelItems == null)
			{
				return;
			}
			ItemCheckedEventArgs checkedArgs = e as ItemCheckedEventArgs;
			if (checkedArgs != null)
			{
				ChannelItem changed = this.cData.ChannelItems[(int)checkedArgs.Item.Tag];
				changed.visible = checkedArgs.Item.Checked;
				this.FillPlotterChannels();
				if (changed.visible && this.CountVisibleAxes() > AxisLineMax())
				{
					changed.visible = false;
					// The box is reset after its check event has finished.
					this.BeginInvoke(new MethodInvoker(delegate { this.FillList(); this.ShowTooManyAxes(); }));
					this.FillPlotterChannels();
				}
			}
			else
			{
				this.FillChannelList(false);
			}
			this.SetLegendText();
			this.plotter.Refresh();
		}

		private static int AxisLineMax()
		{
			return DormeVex.Forms.GraphDecorators.AxisLine.MaxScales;
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			if (this.lVChannels.SelectedItems.Count == 0)
			{
				return;
			}
			int index = (int)this.lVChannels.SelectedItems[0].Tag;
			ChannelEditDlg dlg = new ChannelEditDlg(this.cData, ref this.cData.ChannelItems[index], index, true);
			dlg.ShowDialog(this);
			this.FillChannelList(false);
			this.SetLegendText();
			if (this.CountVisibleAxes() > AxisLineMax()) this.ShowTooManyAxes();
		}

		public void SetLegendText()
		{
			this.SetLegendText(false);
		}

		/// <summary>
		/// Fills the legend of the plotter form (one slot per visible curve, up to eight, with its
		/// name, colour and axis), the Ch menu entries and the captions above the Y scales. With
		/// clear the legend is emptied (while a file is being chosen).
		/// </summary>
		public void SetLegendText(bool clear)
		{
			PlotterForm form = this.plotterForm;
			if (form.legendPanels[7] == null || form.btnChannels[7] == null)
			{
				return;
			}
			if (this.legendFont == null)
			{
				this.legendFont = form.yAxisLabels[0].Font;
				this.legendFontActive = new Font(this.legendFont, FontStyle.Bold);
			}
			ArrayList visible = this.plotter.axisLineXandY.yChannelsVisible;
			int n = (clear || this.cData.ChannelItems == null) ? 0 : Math.Min(8, visible.Count);
			form.LayoutLegend(n);
			for (int i = 0; i < 8; i++)
			{
				bool used = i < n;
				ChannelItem item = used ? (ChannelItem)visible[i] : null;
				form.yAxisLabels[i].Text = used ? item.name : "";
				form.yAxisLabels[i].Font = (used && item.ChannelNo == this.plotter.ActiveChannelIndex) ? this.legendFontActive : this.legendFont;
				form.labelColors[i].BackColor = used ? item.color : form.legendPanels[i].BackColor;
				form.btnChannels[i].Visible = used;
				if (used)
				{
					form.btnChannels[i].Text = item.channelStyle == ChannelStyle.Digital ? "Digital" : this.cData.yAxisString(item.yAxis) + " [" + this.AxisUnit(item) + "]";
					if (item.channelStyle == ChannelStyle.Digital) form.btnChannels[i].BackColor = SystemColors.Control;
				}
				if (form.MI_Chs[i] != null)
				{
					form.MI_Chs[i].Visible = used;
					if (used) form.MI_Chs[i].Text = item.name;
				}
			}
			if (form.MI_ChMore != null) form.MI_ChMore.Visible = n > 4;

			Label[] captions = { form.lbYName1, form.lbYName2, form.lbYName3, form.lbYName4 };
			List<int> axes = this.plotter.axisLineXandY.VisibleAxes();
			int shown = clear ? 0 : Math.Min(captions.Length, axes.Count);
			for (int k = 0; k < captions.Length; k++)
			{
				captions[k].Visible = k < shown;
				if (k >= shown) continue;
				int left = this.plotter.axisLineXandY.ScaleLeft(k, shown);
				int width = this.plotter.axisLineXandY.ScaleLeft(1, 1) - this.plotter.axisLineXandY.ScaleLeft(0, 1);
				captions[k].Text = this.cData.yAxisString(axes[k]);
				captions[k].ForeColor = this.plotter.axisLineXandY.AxisColor(axes[k]);
				captions[k].Width = Math.Min(48, width - 4);
				captions[k].Left = this.plotter.Left + left + (width - captions[k].Width) / 2;
			}
		}

		/// <summary>
		/// The active channel changed: the legend shows it in bold.
		/// </summary>
		public void UpdatePlotterStateChanged()
		{
			this.plotter.ActiveMinValue = this.plotter.ActiveChannel.MinimumValue;
			this.plotter.ActiveMaxValue = this.plotter.ActiveChannel.MaximumValue;
			this.SetLegendText();
		}

		/// <summary>
		/// Number of Y axes the visible analog channels use.
		/// </summary>
		public int CountVisibleAxes()
		{
			return this.plotter.axisLineXandY.VisibleAxes().Count;
		}

		public void ShowTooManyAxes()
		{
			MessageBox.Show(this.plotterForm, string.Format(this.cData.translationHCS.Text("OsziTooManyAxes", "The visible channels use more than {0} Y axes. Please deselect channels or put them on a common axis.", "Die sichtbaren Kanäle verwenden mehr als {0} Y-Achsen. Bitte Kanäle abwählen oder auf eine gemeinsame Achse legen.", "Les canaux visibles utilisent plus de {0} axes Y. Veuillez désélectionner des canaux ou les placer sur un axe commun."), AxisLineMax()),
				this.plotterForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Deselects visible channels from the bottom up until no more than cData.OsziChannelLimit
		/// are sampled; the digital signals together count as one.
		/// </summary>
		public void CheckForMaximum()
		{
			ChannelItem[] items = this.cData.ChannelItems;
			if (items == null)
			{
				return;
			}
			for (int i = items.Length - 1; i >= 0 && this.CountSampled() > this.cData.OsziChannelLimit; i--)
			{
				items[i].visible = false;
			}
			this.FillChannelList(false);
			this.SetLegendText();
			this.plotter.Refresh();
		}

		private int CountSampled()
		{
			int analog = 0;
			bool digital = false;
			foreach (ChannelItem item in this.cData.ChannelItems)
			{
				if (!item.visible) continue;
				if (item.channelStyle == ChannelStyle.Digital) digital = true;
				else analog++;
			}
			return analog + (digital ? 1 : 0);
		}

		/// <summary>
		/// Adds a copy of an analog axis (with its unzoomed limits) after the analog axes, before
		/// the digital axis, which moves up one place. Returns the new index, or -1 when nothing
		/// was created.
		/// </summary>
		public int DuplicateAxis(int index)
		{
			YAxisItem[] axes = this.cData.axisItems;
			if (axes == null || index < 0 || index >= axes.Length || axes[index].AxisName == Constants.DigitalAxisName)
			{
				return -1;
			}
			List<YAxisItem> list = new List<YAxisItem>(axes);
			int position = list.FindIndex(a => a.AxisName == Constants.DigitalAxisName);
			if (position < 0) position = list.Count;
			YAxisItem source = axes[index];
			list.Insert(position, NewAxis(this.cData.yAxisString(position),
				source.zoomVirgin ? source.min : source.minBeforeZoom, source.zoomVirgin ? source.max : source.maxBeforeZoom,
				source.unit, source.visible, source.decimals));
			this.cData.axisItems = list.ToArray();
			if (this.cData.ChannelItems != null)
			{
				foreach (ChannelItem item in this.cData.ChannelItems)
				{
					if (item.yAxis >= position) item.yAxis++;
				}
			}
			return position;
		}

		/// <summary>
		/// Deletes an analog axis no channel uses; the later axes move up one place. The last
		/// analog axis and the digital axis stay.
		/// </summary>
		public bool DeleteAxis(int index)
		{
			YAxisItem[] axes = this.cData.axisItems;
			if (axes == null || index < 0 || index >= axes.Length || axes[index].AxisName == Constants.DigitalAxisName || this.AxisChannels(index).Length > 0)
			{
				return false;
			}
			int analogAxes = 0;
			foreach (YAxisItem axis in axes)
			{
				if (axis.AxisName != Constants.DigitalAxisName) analogAxes++;
			}
			if (analogAxes <= 1)
			{
				return false;
			}
			List<YAxisItem> list = new List<YAxisItem>(axes);
			list.RemoveAt(index);
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].AxisName != Constants.DigitalAxisName) list[i].AxisName = this.cData.yAxisString(i);
			}
			this.cData.axisItems = list.ToArray();
			if (this.cData.ChannelItems != null)
			{
				foreach (ChannelItem item in this.cData.ChannelItems)
				{
					if (item.yAxis > index) item.yAxis--;
				}
			}
			return true;
		}

		/// <summary>
		/// Names of the channels on an axis, separated by commas; "" if none.
		/// </summary>
		public string AxisChannels(int index)
		{
			List<string> names = new List<string>();
			if (this.cData.ChannelItems != null)
			{
				foreach (ChannelItem item in this.cData.ChannelItems)
				{
					if (item.yAxis == index) names.Add(item.name.Trim());
				}
			}
			return string.Join(", ", names.ToArray());
		}
	}
}
