namespace DormeVex.Forms.Graph
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Globalization;
	using System.Threading;
	using System.Windows.Forms;

	using DormeVex.Data;
	using DormeVex.Forms.GraphDecorators;

	/// <summary>
	/// The oscilloscope plot. The timer thread appends points to the channels and calls
	/// UpdateDisplay; painting runs on the UI thread. While running, the time window follows the
	/// newest point (rolling, or page by page when cData.Refresh is set); when stopped, a scroll
	/// bar moves through the record.
	/// Analog curves are scaled by their channel's Min/Max (= their Y axis), digital channels are
	/// drawn in bands below the analog area. Time values are in ms.
	/// </summary>
	public class Plotter : Graph
	{
		/// <summary>
		/// Program data: channel and axis items, the Refresh (sweep) flag.
		/// </summary>
		public DormeVex.Data.CData cData;

		public AxisLine axisLineXandY;

		/// <summary>
		/// Right-click menu with the zoom commands; the item texts are translation keys.
		/// </summary>
		public ContextMenuStrip contextMenuStrip;

		/// <summary>
		/// The unzoomed time range, restored by ZoomAusClick and when CompressedMode ends.
		/// </summary>
		public TimeSpan savedXRange = TimeSpan.FromSeconds(2);

		private readonly ChannelCollection channelCollection = new ChannelCollection();
		private readonly Gridline gridline;
		private readonly HScrollBar hScrollBar;
		private PlotterState currentState = PlotterState.Reset;
		private int activeChannelIndex = 0;
		private int graphMarginLeft = 220;
		private int graphMarginTop = 60;
		private int graphMarginRight = 30;
		private int graphMarginBottom = Constants.GRAPHMARGINBOTTOM;
		private int plotRate = 100;
		private TimeSpan xRange = TimeSpan.FromSeconds(2);
		private bool compressedMode = false;
		private TimeAxisStyle timeDisplayStyle = TimeAxisStyle.SecondWithUnitDisplay;
		private int leftDisplayLimit = 0;
		private int bandHeight = 0;
		private int refreshPending = 0;

		public Plotter()
		{
			for (int i = 0; i < 4; i++)
			{
				this.channelCollection.Add(new Channel(-10, 10, "", i == 0, Color.Black));
			}
			this.gridline = new Gridline(this);
			this.axisLineXandY = new AxisLine(this);

			this.hScrollBar = new HScrollBar();
			this.hScrollBar.Dock = DockStyle.Bottom;
			this.hScrollBar.Visible = false;
			this.hScrollBar.Scroll += new ScrollEventHandler(this.hScrollBar_Scroll);
			this.Controls.Add(this.hScrollBar);

			this.contextMenuStrip = new ContextMenuStrip();
			this.contextMenuStrip.Items.Add("ZoomIn", null, new EventHandler(this.ZoomPositivClick));
			this.contextMenuStrip.Items.Add("ZoomOut", null, new EventHandler(this.ZoomNegativClick));
			this.contextMenuStrip.Items.Add("ZoomOff", null, new EventHandler(this.ZoomAusClick));
			this.ContextMenuStrip = this.contextMenuStrip;

			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			this.UpdateStyles();
		}

		public delegate void PlotterEventHandler(object sender, PlotterEventArgs e);

		/// <summary>
		/// Raised when the active channel changes.
		/// </summary>
		public event PlotterEventHandler PlotterStateChanged;

		/// <summary>
		/// Different states in which the Plotter operates.
		/// </summary>
		public enum PlotterState
		{
			Reset = 0,
			Running = 1,
			Stopped = 2
		}

		[Browsable(false)]
		public ChannelCollection Channels
		{
			get { return this.channelCollection; }
		}

		public PlotterState CurrentState
		{
			get { return this.currentState; }
			set
			{
				this.currentState = value;
				this.SetHScrollBar();
				this.Invalidate();
			}
		}

		[Browsable(false)]
		public int ActiveChannelIndex
		{
			get { return this.activeChannelIndex; }
		}

		[Browsable(false)]
		public Channel ActiveChannel
		{
			get { return this.channelCollection[this.activeChannelIndex]; }
		}

		public float ActiveMinValue { get; set; }

		public float ActiveMaxValue { get; set; }

		public float ActiveOffset { get; set; }

		/// <summary>
		/// Sample interval in ms (sent to the device with the channel selection).
		/// </summary>
		public int PlotRate
		{
			get { return this.plotRate; }
			set { this.plotRate = value; }
		}

		/// <summary>
		/// Width of the visible time window.
		/// </summary>
		public TimeSpan XRange
		{
			get { return this.xRange; }
			set
			{
				this.xRange = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// True shows the whole record in the window (after a file load); false returns to
		/// savedXRange.
		/// </summary>
		public bool CompressedMode
		{
			get { return this.compressedMode; }
			set
			{
				this.compressedMode = value;
				if (value)
				{
					this.xRange = TimeSpan.FromMilliseconds(Math.Max(1, this.EndTime()));
					this.leftDisplayLimit = 0;
				}
				else
				{
					this.XRange = this.savedXRange;
				}
				this.SetHScrollBar();
				this.Invalidate();
			}
		}

		public int TotalTimeElapsed { get; set; }

		public TimeAxisStyle TimeDisplayStyle
		{
			get { return this.timeDisplayStyle; }
			set { this.timeDisplayStyle = value; this.Invalidate(); }
		}

		public int GraphMarginLeft
		{
			get { return this.graphMarginLeft; }
			set { this.graphMarginLeft = value; this.Invalidate(); }
		}

		public int GraphMarginTop
		{
			get { return this.graphMarginTop; }
			set { this.graphMarginTop = value; this.Invalidate(); }
		}

		public int GraphMarginRight
		{
			get { return this.graphMarginRight; }
			set { this.graphMarginRight = value; this.Invalidate(); }
		}

		public int GraphMarginBottom
		{
			get { return this.graphMarginBottom; }
			set { this.graphMarginBottom = value; this.Invalidate(); }
		}

		private int RangeMs
		{
			get { return Math.Max(1, (int)this.xRange.TotalMilliseconds); }
		}

		/// <summary>
		/// Starts plotting; the window follows the incoming points.
		/// </summary>
		public void Start()
		{
			if (this.currentState == PlotterState.Running)
			{
				return;
			}
			this.compressedMode = false;
			this.xRange = this.savedXRange;
			this.leftDisplayLimit = 0;
			this.CurrentState = PlotterState.Running;
		}

		/// <summary>
		/// Stops plotting. The points stay; the scroll bar becomes available.
		/// </summary>
		public void Stop()
		{
			this.leftDisplayLimit = this.LeftLimit();
			this.CurrentState = PlotterState.Stopped;
			this.RefreshDisplay();
		}

		/// <summary>
		/// Removes all points and shows the empty graph.
		/// </summary>
		public void Reset()
		{
			foreach (Channel channel in this.channelCollection)
			{
				channel.Points.Clear();
				channel.TotalTimeElapsed = 0;
			}
			this.TotalTimeElapsed = 0;
			this.leftDisplayLimit = 0;
			this.CurrentState = PlotterState.Reset;
			this.RefreshDisplay();
		}

		/// <summary>
		/// Repaints with the newest points. Called from the timer thread: the repaint is queued to
		/// the UI thread, at most one at a time, and skipped while the control has no window.
		/// </summary>
		public void UpdateDisplay()
		{
			if (!this.IsHandleCreated || this.IsDisposed)
			{
				return;
			}
			if (!this.InvokeRequired)
			{
				this.RefreshDisplay();
				return;
			}
			if (Interlocked.Exchange(ref this.refreshPending, 1) == 0)
			{
				try
				{
					this.BeginInvoke(new MethodInvoker(delegate { this.refreshPending = 0; this.RefreshDisplay(); }));
				}
				catch (InvalidOperationException)
				{
					this.refreshPending = 0;
				}
			}
		}

		/// <summary>
		/// Makes a channel active.
		/// </summary>
		public void SetChannel(int nextChannel)
		{
			this.activeChannelIndex = nextChannel;
			this.ActiveMinValue = this.ActiveChannel.MinimumValue;
			this.ActiveMaxValue = this.ActiveChannel.MaximumValue;
			if (this.currentState != PlotterState.Running)
			{
				this.RefreshDisplay();
			}
			if (this.PlotterStateChanged != null)
			{
				this.PlotterStateChanged(this, new PlotterEventArgs());
			}
		}

		/// <summary>
		/// Makes the first enabled channel active (without raising the event).
		/// </summary>
		public void SetFirstVisibleActive()
		{
			this.activeChannelIndex = 0;
			for (int i = 0; i < this.channelCollection.Count; i++)
			{
				if (this.channelCollection[i].Enabled)
				{
					this.activeChannelIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Fits the scroll bar to the record and the time range. It shows only when stopped and
		/// the record is longer than the window; its value is the ms at the left edge.
		/// </summary>
		public void SetHScrollBar()
		{
			if (this.hScrollBar == null)
			{
				return;
			}
			int end = this.EndTime();
			int range = this.RangeMs;
			bool show = this.currentState == PlotterState.Stopped && end > range;
			if (show)
			{
				this.leftDisplayLimit = Math.Max(0, Math.Min(this.leftDisplayLimit, end - range));
				this.hScrollBar.Minimum = 0;
				this.hScrollBar.Maximum = end;
				this.hScrollBar.LargeChange = range;
				this.hScrollBar.SmallChange = Math.Max(1, range / this.GraduationsX);
				this.hScrollBar.Value = this.leftDisplayLimit;
			}
			else if (this.currentState == PlotterState.Stopped)
			{
				this.leftDisplayLimit = 0;
			}
			this.hScrollBar.Visible = show;
		}

		/// <summary>
		/// Zoom in: half the time range around the middle of the window, and half of each visible Y
		/// axis around its middle.
		/// </summary>
		public void ZoomPositivClick(object sender, EventArgs e)
		{
			this.Zoom(0.5);
		}

		/// <summary>
		/// Zoom out: twice the time range and twice each visible Y axis.
		/// </summary>
		public void ZoomNegativClick(object sender, EventArgs e)
		{
			this.Zoom(2.0);
		}

		/// <summary>
		/// Back to the unzoomed time range (the whole record in CompressedMode) and the Y axes as
		/// they were before the first zoom.
		/// </summary>
		public void ZoomAusClick(object sender, EventArgs e)
		{
			this.xRange = this.compressedMode ? TimeSpan.FromMilliseconds(Math.Max(1, this.EndTime())) : this.savedXRange;
			if (this.cData != null && this.cData.axisItems != null)
			{
				foreach (YAxisItem axis in this.cData.axisItems)
				{
					if (!axis.zoomVirgin)
					{
						axis.min = axis.minBeforeZoom;
						axis.max = axis.maxBeforeZoom;
						axis.zoomVirgin = true;
					}
				}
				this.FillChannelMinMax();
			}
			this.SetHScrollBar();
			this.RefreshDisplay();
		}

		private void Zoom(double factor)
		{
			int range = this.RangeMs;
			int center = this.LeftLimit() + range / 2;
			int newRange = Math.Max(10, (int)(range * factor));
			this.xRange = TimeSpan.FromMilliseconds(newRange);
			this.leftDisplayLimit = Math.Max(0, center - newRange / 2);
			if (this.cData != null && this.cData.axisItems != null)
			{
				foreach (int index in this.axisLineXandY.VisibleAxes())
				{
					YAxisItem axis = this.cData.axisItems[index];
					// The first zoom keeps the limits to return to.
					if (axis.zoomVirgin)
					{
						axis.minBeforeZoom = axis.min;
						axis.maxBeforeZoom = axis.max;
						axis.zoomVirgin = false;
					}
					double middle = (axis.min + axis.max) / 2;
					double half = (axis.max - axis.min) / 2 * factor;
					axis.min = middle - half;
					axis.max = middle + half;
				}
				this.FillChannelMinMax();
			}
			this.SetHScrollBar();
			this.RefreshDisplay();
		}

		private void FillChannelMinMax()
		{
			if (this.cData.ChannelItems != null && this.cData.dlgPlotterForm != null)
			{
				this.cData.FillChannelMinMax();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			this.Draw(e.Graphics);
			base.OnPaint(e);
		}

		public override void Draw(Graphics graphics)
		{
			int digitalCount = 0;
			for (int i = 0; i < this.channelCollection.Count; i++)
			{
				if (this.channelCollection[i].Enabled && this.IsDigital(i)) digitalCount++;
			}
			int height = this.ClientRectangle.Height - this.graphMarginTop - this.graphMarginBottom;
			// Digital bands take at most half of the height.
			this.bandHeight = digitalCount == 0 ? 0 : Math.Max(12, Math.Min(Constants.DIGILALCHANNELHEIGHT, height / 2 / digitalCount));
			this.GraphArea = new Rectangle(this.graphMarginLeft, this.graphMarginTop,
				this.ClientRectangle.Width - this.graphMarginLeft - this.graphMarginRight, height - digitalCount * this.bandHeight);
			if (this.GraphArea.Width <= 0 || this.GraphArea.Height <= 0)
			{
				return;
			}
			Rectangle plotArea = new Rectangle(this.GraphArea.Left, this.GraphArea.Top, this.GraphArea.Width, this.GraphArea.Height + digitalCount * this.bandHeight);
			int left = this.LeftLimit();
			int range = this.RangeMs;

			this.gridline.Draw(graphics);
			this.DrawBands(graphics, digitalCount);
			this.axisLineXandY.Draw(graphics);
			this.DrawXAxisValues(graphics, plotArea, left, range);
			if (this.currentState == PlotterState.Reset)
			{
				return;
			}

			graphics.SetClip(plotArea);
			int band = 0;
			for (int i = 0; i < this.channelCollection.Count; i++)
			{
				Channel channel = this.channelCollection[i];
				if (!channel.Enabled) continue;
				Rectangle area = this.IsDigital(i) ? this.BandArea(band++) : this.GraphArea;
				this.DrawChannel(graphics, channel, area, left, range, i == this.activeChannelIndex ? 2f : 1f);
			}
			this.ActiveChannel.ChannelCursor.GraphArea = this.GraphArea;
			if (!this.IsDigital(this.activeChannelIndex))
			{
				this.ActiveChannel.ChannelCursor.Draw(graphics);
			}
			graphics.ResetClip();
		}

		private bool IsDigital(int index)
		{
			return this.cData != null && this.cData.ChannelItems != null && index < this.cData.ChannelItems.Length
				&& this.cData.ChannelItems[index].channelStyle == ChannelStyle.Digital;
		}

		private Rectangle BandArea(int band)
		{
			// The signal fills the band less a small gap at top and bottom.
			return new Rectangle(this.GraphArea.Left, this.GraphArea.Bottom + band * this.bandHeight + 3, this.GraphArea.Width, this.bandHeight - 6);
		}

		private void DrawBands(Graphics graphics, int digitalCount)
		{
			int band = 0;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Far;
			format.LineAlignment = StringAlignment.Center;
			format.FormatFlags = StringFormatFlags.NoWrap;
			format.Trimming = StringTrimming.EllipsisCharacter;
			using (Brush areaBrush = new SolidBrush(this.GraphAreaColor))
			using (Pen pen = new Pen(this.GridlineColor))
			{
				for (int i = 0; i < this.channelCollection.Count && band < digitalCount; i++)
				{
					Channel channel = this.channelCollection[i];
					if (!channel.Enabled || !this.IsDigital(i)) continue;
					Rectangle rect = new Rectangle(this.GraphArea.Left, this.GraphArea.Bottom + band * this.bandHeight, this.GraphArea.Width, this.bandHeight);
					graphics.FillRectangle(areaBrush, rect);
					graphics.DrawRectangle(pen, rect.Left, rect.Top, rect.Width - 1, rect.Height - 1);
					using (Brush textBrush = new SolidBrush(channel.ChannelColor))
					{
						RectangleF text = new RectangleF(4, rect.Top, this.GraphArea.Left - 8, rect.Height);
						graphics.DrawString(channel.YAxisName, this.Font, textBrush, text, format);
					}
					band++;
				}
			}
		}

		private void DrawXAxisValues(Graphics graphics, Rectangle plotArea, int left, int range)
		{
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.FormatFlags = StringFormatFlags.NoWrap;
			using (Brush brush = new SolidBrush(this.XAxisColor))
			using (Pen pen = new Pen(this.XAxisColor))
			{
				for (int i = 0; i <= this.GraduationsX; i++)
				{
					int x = plotArea.Left + plotArea.Width * i / this.GraduationsX;
					int time = left + (int)((long)range * i / this.GraduationsX);
					graphics.DrawLine(pen, x, plotArea.Bottom, x, plotArea.Bottom + 3);
					graphics.DrawString(this.GetFormatForTime(time), this.Font, brush, x, plotArea.Bottom + 4, format);
				}
			}
		}

		/// <summary>
		/// Draws the points of one channel inside the time window. Several points on one pixel
		/// column are drawn as their vertical span, so long records stay fast.
		/// </summary>
		private void DrawChannel(Graphics graphics, Channel channel, Rectangle area, int left, int range, float width)
		{
			int count = channel.Points.Count;
			if (count == 0)
			{
				return;
			}
			float min = channel.MinimumValue;
			float span = channel.MaximumValue - min;
			if (span <= 0) span = 1;
			List<Point> points = new List<Point>();
			int columnX = int.MinValue, columnMin = 0, columnMax = 0, columnLast = 0;
			for (int i = Math.Max(0, this.FindIndex(channel, count, left) - 1); i < count; i++)
			{
				HcsPoints point = channel.Points[i] as HcsPoints;
				if (point == null) continue;
				int x = area.Left + (int)((double)(point.X - left) * area.Width / range);
				double yValue = area.Bottom - 1 - (point.Y - min) / span * (area.Height - 1);
				int y = (int)Math.Max(-10000, Math.Min(10000, yValue));
				if (x == columnX)
				{
					columnMin = Math.Min(columnMin, y);
					columnMax = Math.Max(columnMax, y);
					columnLast = y;
				}
				else
				{
					AddColumn(points, columnX, columnMin, columnMax, columnLast);
					points.Add(new Point(x, y));
					columnX = x;
					columnMin = columnMax = columnLast = y;
				}
				if (point.X > left + range) break;
			}
			AddColumn(points, columnX, columnMin, columnMax, columnLast);
			using (Pen pen = new Pen(channel.ChannelColor, width))
			{
				if (points.Count > 1)
				{
					graphics.DrawLines(pen, points.ToArray());
				}
				else if (points.Count == 1)
				{
					graphics.DrawRectangle(pen, points[0].X - 1, points[0].Y - 1, 2, 2);
				}
			}
		}

		private static void AddColumn(List<Point> points, int x, int min, int max, int last)
		{
			if (x == int.MinValue) return;
			if (min != max)
			{
				points.Add(new Point(x, min));
				points.Add(new Point(x, max));
			}
			points.Add(new Point(x, last));
		}

		/// <summary>
		/// Index of the first point at or after time (count if none); the points rise in time.
		/// </summary>
		private int FindIndex(Channel channel, int count, float time)
		{
			int low = 0, high = count;
			while (low < high)
			{
				int middle = (low + high) / 2;
				HcsPoints point = channel.Points[middle] as HcsPoints;
				if (point != null && point.X < time) low = middle + 1;
				else high = middle;
			}
			return low;
		}

		/// <summary>
		/// Time of the newest point of all enabled channels.
		/// </summary>
		private int EndTime()
		{
			float end = 0;
			foreach (Channel channel in this.channelCollection)
			{
				int count = channel.Points.Count;
				HcsPoints last = count > 0 ? channel.Points[count - 1] as HcsPoints : null;
				if (channel.Enabled && last != null && last.X > end) end = last.X;
			}
			return (int)end;
		}

		/// <summary>
		/// Time at the left edge: while running it follows the newest point (page by page in
		/// sweep mode), otherwise it is the scroll position.
		/// </summary>
		private int LeftLimit()
		{
			if (this.currentState != PlotterState.Running || this.compressedMode)
			{
				return this.leftDisplayLimit;
			}
			int end = this.EndTime();
			int range = this.RangeMs;
			if (this.cData != null && this.cData.Refresh)
			{
				return end / range * range;
			}
			return Math.Max(0, end - range);
		}

		/// <summary>
		/// Formats a time in ms by TimeDisplayStyle; Smart uses seconds from a 10 s window on.
		/// </summary>
		private string GetFormatForTime(int timeInMilisecond)
		{
			double seconds = timeInMilisecond / 1000.0;
			switch (this.timeDisplayStyle)
			{
				case TimeAxisStyle.Millisecond:
					return timeInMilisecond.ToString(CultureInfo.CurrentUICulture);
				case TimeAxisStyle.MillisecondWithUnitDisplay:
					return timeInMilisecond.ToString(CultureInfo.CurrentUICulture) + " ms";
				case TimeAxisStyle.Second:
					return seconds.ToString("F2", CultureInfo.CurrentUICulture);
				case TimeAxisStyle.Smart:
					return this.RangeMs >= 10000 ? seconds.ToString("F1", CultureInfo.CurrentUICulture) + " s" : timeInMilisecond.ToString(CultureInfo.CurrentUICulture) + " ms";
				default:
					return seconds.ToString("F2", CultureInfo.CurrentUICulture) + " s";
			}
		}

		private void hScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			this.leftDisplayLimit = e.NewValue;
			this.RefreshDisplay();
		}
	}
}
