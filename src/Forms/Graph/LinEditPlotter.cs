/*
 * A WinForms plot control that draws channel 0's points as a line with numbered cross markers and
 * lets the user drag those markers with the mouse while the plotter is Stopped. X values are held
 * in milliseconds and Y values in channel units, and GetPixelFromValue and GetValueFromPixel
 * convert between them through GraphArea, which Draw rebuilds from the margins on each paint.
 * Editing runs across paint and mouse events in a fixed order: MouseMove records the cursor and
 * repaints, and Draw marks the marker within 6 pixels as indexChangeing. MouseDown then arms the
 * drag, each further MouseMove rewrites that channel point within clamps, and MouseUp copies it
 * back into pointsX and pointsY and notifies the editor given to SetParent.
 */
namespace DormeVex.Forms.Graph
{
	using System;
	using System.Drawing;
	using System.Diagnostics;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Collections;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;

	using DormeVex.Controls;
	using DormeVex.Forms.GraphDecorators;

	/// <summary>
	/// GraphArea, GraduationsX, GraduationsY, GridlineColor, XAxisColor, ValueFormat and
	/// RefreshDisplay are used here but declared outside this class, so they come from Graph.
	/// </summary>
	public class LinEditPlotter : Graph
	{
		/// <summary>
		/// Committed X positions of the nine markers, in seconds; FillPointsChannel1 and the drag
		/// clamps multiply them by 1000 to get the milliseconds stored in the channel.
		/// </summary>
		public float[] pointsX = {0.0F,1.25F,2.50F,3.75F,6.00F,6.25F,7.50F,8.75F,10.0F};
		/// <summary>
		/// Committed Y values of the nine markers; MouseMove clamps a dragged point between its
		/// neighbours' entries here, and MouseUp writes the result back.
		/// </summary>
		public float[] pointsY = {0.0F,1.50F,2.25F,4.00F,4.75F,6.50F,7.25F,9.00F,9.75F};
		/// <summary>
		/// Draws markers and allows editing only while this is 0; PreviousChannel and SetChannel
		/// change it.
		/// </summary>
		private int activeChannelIndex = 0;
		private DormeVex.Controls.LinEditor linEditor;
		private int graphMarginBottom = 20;
		private int graphMarginLeft = 50;
		private int graphMarginRight = 20;
		private int graphMarginTop = 20;
		private readonly ChannelCollection channelCollection;
		private readonly Gridline gridline;
		/// <summary>
		/// Its value does not change the output, because GetFormatForTime assigns
		/// SecondWithUnitDisplay before reading it.
		/// </summary>
		private TimeAxisStyle timeDisplayStyle = TimeAxisStyle.Second;
		/// <summary>
		/// True between a MouseDown on the hovered marker and the next MouseUp; while true, Draw
		/// keeps indexChangeing fixed even if the cursor leaves the marker.
		/// </summary>
		private bool changeActivated = false;
		/// <summary>
		/// Index of the marker under the cursor or being dragged, or -1 for none; only Draw sets
		/// it, and only MouseUp and Reset clear it.
		/// </summary>
		private int indexChangeing = -1;

		public AxisLine axisLineXandY;
		private int buttonHeight;
		private int buttonWidth;
		private PlotterState currentState;
		private int leftDisplayLimit;
		/// <summary>
		/// Updated only while the state is Stopped, so the crosshair, readout and hover test use
		/// the last position seen in that state.
		/// </summary>
		private Point mouseHoverCoordinates;
		private int rightDisplayLimit;
		private int totalTimeElapsed;
		/// <summary>
		/// Width of the visible time window in milliseconds; 10000 maps the full GraphArea width to
		/// 10 seconds.
		/// </summary>
		private int xRangeInMs = 10*1000;

		public LinEditPlotter()
		{
			InitializeComponent();

			this.channelCollection = new ChannelCollection();
			// Channel 0 must exist before the first paint, because Draw, the mouse handlers and
			// the fill methods all read Channels[0] directly.
			this.Channels.Add(new Channel(0, 10, "", true, Color.Black));

			this.gridline = new Gridline(this);
			this.axisLineXandY = new AxisLine(this);

			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.UpdateStyles();

			// Initial GraphArea for the client size at construction; Draw recomputes it on every
			// paint, so later resizes and margin changes are picked up there.
			this.GraphArea = new Rectangle(
				this.ClientRectangle.Left + this.graphMarginLeft, this.ClientRectangle.Top + this.graphMarginTop,
				this.ClientRectangle.Width - this.graphMarginRight - this.graphMarginLeft, this.ClientRectangle.Height - this.graphMarginBottom - this.graphMarginTop);

			Debug.Assert((GraphArea.Height == (GraphArea.Bottom - GraphArea.Top)), "Problem Ctor");

			// With leftDisplayLimit still 0, this sets the right limit to 10000 ms.
			this.rightDisplayLimit = this.xRangeInMs - this.leftDisplayLimit;
			this.ValueFormat = "{0:F2}";
			// Starting Stopped means mouse hover and dragging work at once, without a call to
			// Stop.
			currentState = PlotterState.Stopped;
		}

		/// <summary>
		/// Color of the Y axis.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Appearance")]
		[Description("Color of the Y axis")]
		[Obsolete("This property is not valid for the bar graph.")]
		public override Color YAxisColor
		{
			get { return base.YAxisColor; }
			set { base.YAxisColor = value; }
		}

		/// <summary>
		/// The left side margin width of the graph
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Appearance")]
		[Description("The left side margin width of the graph")]
		public int GraphMarginLeft
		{
			get { return this.graphMarginLeft; }
			set
			{
				// Each margin setter rejects negative values with ArgumentException before
				// storing, then repaints so the new GraphArea takes effect.
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}

				this.graphMarginLeft = value;
				this.RefreshDisplay();
			}
		}

		/// <summary>
		/// The upper margin width of the graph
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Appearance")]
		[Description("The upper margin width of the graph")]
		public int GraphMarginTop
		{
			get { return this.graphMarginTop; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}

				this.graphMarginTop = value;
				this.RefreshDisplay();
			}
		}

		/// <summary>
		/// The right side margin width of the graph
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Appearance")]
		[Description("The right side margin width of the graph")]
		public int GraphMarginRight
		{
			get { return this.graphMarginRight; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}

				this.graphMarginRight = value;
				this.RefreshDisplay();
			}
		}

		/// <summary>
		/// The lower margin width of the graph
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Appearance")]
		[Description("The lower margin width of the graph")]
		public int GraphMarginBottom
		{
			get { return this.graphMarginBottom; }
			set
			{
				if (value < 0)
				{
					throw new ArgumentException("Invalid property value. Margin cannot be negative.");
				}

				this.graphMarginBottom = value;
				this.RefreshDisplay();
			}
		}

		/// <summary>
		/// List of channels in the Plotter.
		/// Points to plot are taken from here while plotting.
		/// </summary>
		[Browsable(false)]
		public ChannelCollection Channels
		{
			get { return this.channelCollection; }
		}

		/// <summary>
		/// Returns current state of the plotter.
		/// Can be either Running, Stopped or Reset.
		/// </summary>
		[Browsable(false)]
		public PlotterState CurrentState
		{
			get { return this.currentState; }
		}

		/// <summary>
		/// Gets the index of the active channel.
		/// </summary>
		[Browsable(false)]
		public int ActiveChannelIndex
		{
			get { return this.activeChannelIndex; }
		}

		/// <summary>
		/// Gets the active channel.
		/// </summary>
		[Browsable(false)]
		public Channel ActiveChannel
		{
			// Throws or fails in the collection indexer if activeChannelIndex is outside the
			// channel list, since no range check is made here.
			get { return this.channelCollection[this.activeChannelIndex]; }
		}

		public float ActiveMinValue
		{ 
			get; 
			set;  
		}

		public float ActiveMaxValue
		{ 
			get; 
			set;  
		}

		public float ActiveOffset
		{
			get;set;
		}

		/// <summary>
		/// The Style in which the values on the time axis (X axis) is to be shown.
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Category("Appearance")]
		[Description("Style in which the values on the time axis (X axis) is to be shown")]
		public TimeAxisStyle TimeDisplayStyle
		{
			get { return this.timeDisplayStyle; }
			set { this.timeDisplayStyle = value; }
		}

		/// <summary>
		/// This event occurs whenever there is a change in the plotter 
		/// due to user interaction.
		/// </summary>
		public event LinEditPlotterEventHandler LinEditPlotterStateChanged;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
			}
			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// A hidden control skips all drawing, including the hover detection in Draw that sets
			// indexChangeing.
			if (false == this.Visible)
			{
				return;
			}

			Graphics paintingSurface = e.Graphics;
			try
			{
				Draw(paintingSurface);
			}
			catch (NullReferenceException ex)
			{
				Trace.WriteLine(ex);
			}
			base.OnPaint(e);
		}

		/// <summary>
		/// Used to draw on the surface provided by the system.
		/// </summary>
		public override void Draw(Graphics graphics)
		{
			if (graphics == null)
			{
				return;
			}
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			// Rebuilds GraphArea from the current client size and margins; for the default 344 by
			// 256 size this gives a 274 by 216 area at (50, 20).
			CalculateGraphArea();
			
			// An empty area would make the pixel and value conversions divide by zero, so nothing
			// is drawn.
			if (GraphArea.Width == 0 || GraphArea.Height == 0)
			{
				return;
			}
			graphics.SetClip(this.GraphArea);
			this.gridline.Draw(graphics);
			this.axisLineXandY.Draw(graphics);

			// This line is essential. It should be invoked after clipping area is set and
			// clip rectangle has become the graph area because it draws the time values below
			// the graph area.
			this.DrawYAxisValues(graphics);
			this.DrawXAxisValues(graphics);

			// The axis label methods widened the clip to the whole client area, so it is narrowed
			// again before any in-area drawing.
			graphics.SetClip(this.GraphArea);

			// After Reset, only the grid, axes and labels are drawn: no crosshair, readout or
			// points.
			if (this.currentState == PlotterState.Reset)
			{
				return;
			}

			//Draw Cross hair
			this.DrawCrossHair(graphics);
			this.DrawXYText(graphics);

			// To save the time each paint iteration knows where its graph area is.
			// The channels pre-process the values based on this graph area.
			this.ActiveChannel.ChannelCursor.GraphArea = GraphArea;

			// Points always come from channel 0, whatever channel is active; the active channel
			// only decides below whether markers are drawn.
			Channel channel = Channels[0];
			
	
			Point[] pointsToPlot = GetPointsToPlot(channel);

			if (pointsToPlot == null)
				return;
			
			graphics.SetClip(this.GraphArea);


			if (activeChannelIndex == 0)
			{

				// A single point cannot form a segment, so markers are skipped as well.
				if (pointsToPlot == null || pointsToPlot.Length < 2)
					return;

				DrawLines(graphics, new Pen(channel.ChannelColor,2.25F), pointsToPlot);

				// Each point gets a 12-pixel cross and its index as a label. Index 0 is labelled
				// above-right, index 8 below-left, and the rest above-left, which keeps the end
				// labels inside the area.
				for (int index = 0; index < pointsToPlot.Length; index++)
				{
					float x = ((Point)pointsToPlot.GetValue(index)).X;
					float y = ((Point)pointsToPlot.GetValue(index)).Y;

					float radius = 6;

					Pen redPen = new Pen(channel.ChannelColor, 1);
					graphics.DrawLine(redPen, x - radius, y , x + radius, y );
					graphics.DrawLine(redPen, x, y - radius , x , y + radius);

					Brush Brush = new SolidBrush(channel.ChannelColor);

					Font font = new Font(FontFamily.GenericSansSerif, 6);
					if (index == 0)
					{
						graphics.DrawString(index.ToString(), font, Brush, x + 4, y - 2*font.Height);
					}
					else
					{
						if (index == 8)
						{
							graphics.DrawString(index.ToString(), font, Brush, x - 6, y + font.Height);
						}
						else
						{
							graphics.DrawString(index.ToString(), font, Brush, x - 8, y - font.Height - 1);
						}
					}

					// The first hit within 6 pixels on both axes gets a red circle. Unless a drag
					// is under way, a later hit in the loop overwrites indexChangeing, so the
					// highest matching index wins.
					if (Math.Abs(this.mouseHoverCoordinates.X - x) < 6 && Math.Abs(this.mouseHoverCoordinates.Y - y) < 6)
					{
						graphics.DrawEllipse(new Pen(Color.Red, 1.8F), x-4, y-4, 8, 8);

						if (!this.changeActivated)
						{
							this.indexChangeing = index;
						}
					}
				}
			}
			else
			{
				// When another channel is active, channel 0 is drawn as a thin plain line with no
				// markers, and hovering no longer selects a point.
				graphics.DrawLines(new Pen(channel.ChannelColor, 1.5f), pointsToPlot);
			}
		}

		/// <summary>
		/// Draws each segment separately so it can be coloured by direction. A segment whose next
		/// point lies to the left, or lower on screen (a larger pixel Y means a smaller value),
		/// uses a 4-pixel red pen; every other segment uses the given pen.
		/// </summary>
		private void DrawLines(Graphics graphics, Pen pen, Point[] pointsToPlot)
		{
			Pen pen1 = new Pen(Color.Red,4);
			for (int i = 0; i < pointsToPlot.Length - 1; i++)
			{
				if (pointsToPlot[i].X > pointsToPlot[i + 1].X || pointsToPlot[i].Y < pointsToPlot[i + 1].Y)
				{
					graphics.DrawLine(pen1, pointsToPlot[i], pointsToPlot[i+1]);
				}
				else
				{
					graphics.DrawLine(pen, pointsToPlot[i], pointsToPlot[i+1]);
				}
			}
		}

		/// <summary>
		/// Takes channel and points as parameters and return a List of Point
		/// </summary>
		private Point[] GetPointsToPlot(Channel channel)
		{
			// Reads entries by key 0 to Count-1 and truncates each X to whole milliseconds before
			// converting it to pixels.
			ArrayList convertedPoints = new ArrayList();
			Trace.WriteLine(channel.Points.Count);
			for (int index = 0; index < channel.Points.Count; index++)
			{
				PointF pointF = (PointF)channel.Points[index];
				Point pointG = GetPixelFromValue(channel, (int)pointF.X, pointF.Y );
				convertedPoints.Add(pointG);
			}
			Point[] mArray = new Point[convertedPoints.Count];
			for (int i = 0; i < convertedPoints.Count; i++)
			{
				mArray[i] = (Point)convertedPoints[i];
			}
			return mArray;
		}

		public void FillPointsChannel1(float[] pointsX, float[] pointsY)
		{
			// pointsY must have at least as many entries as pointsX. X is scaled from seconds to
			// milliseconds, so 1.25 is stored as 1250 under key 1.
			int n = pointsX.Length;
			this.Channels[0].Points.Clear();
            for (int i = 0; i < n; i++)
            {
				this.Channels[0].Points.Add(i, new PointF(pointsX[i]*1000,pointsY[i]));
            }
			Refresh();
		}

		public void SetPointChannel1(int index, float x, float y)
		{
			// Replaces the point only when the index is below Count; other indices are ignored
			// without an error. X is given in seconds and stored in milliseconds.
			if(Channels[0].Points.Count >= (index + 1))
			{
				this.Channels[0].Points.Remove(index);
				this.Channels[0].Points.Add(index, new PointF(x*1000, y));
				Refresh();
			}
		}


		private void CalculateGraphArea()
		{
			this.GraphArea = new Rectangle(this.ClientRectangle.Left + this.graphMarginLeft, this.ClientRectangle.Top + this.graphMarginTop,
						this.ClientRectangle.Width - this.graphMarginRight - this.graphMarginLeft, this.ClientRectangle.Height - this.graphMarginBottom - this.graphMarginTop);
		}

		/// <summary>
		/// Linear maps on both axes. In a 274 by 216 area at (50, 20), with a channel range of 0 to
		/// 10, X 5000 ms gives 50 + 0.5 * 274 = 187, and Y 2.5 gives 236 - 0.25 * 216 = 182.
		/// </summary>
		private Point GetPixelFromValue(Channel channel, int XinValue, float YinValue)
		{
			float graphValueRange = channel.MaximumValue - channel.MinimumValue;
			float valuePortion = (YinValue - channel.MinimumValue) / graphValueRange;
			int PixelY = GraphArea.Bottom - (int)(valuePortion * GraphArea.Height);

			// Despite its name, this variable holds the X value in milliseconds, shifted by
			// leftDisplayLimit so the window's left edge maps to GraphArea.Left.
			int workingYInValue = XinValue;

			workingYInValue -= this.leftDisplayLimit;

			float yPortion = (float)workingYInValue / (float)this.xRangeInMs;
			int PixelX = GraphArea.Left + (int)(yPortion * GraphArea.Width);

			return new Point(PixelX, PixelY);
		}

		/// <summary>
		/// Reverses GetPixelFromValue for the same area and channel range: pixel (187, 182) gives
		/// about (5000, 2.5). The X result is relative to the window's left edge, and
		/// leftDisplayLimit is not added here.
		/// </summary>
		private PointF GetValueFromPixel(Channel channel, int XInPixel, int YInPixel)
		{
			float graphPixelRange = (float)(this.GraphArea.Bottom - YInPixel);
			float valuePortion = graphPixelRange / (float)(this.GraphArea.Height);
			float graphValueRange = (channel.MaximumValue - channel.MinimumValue);
			float Y = channel.MinimumValue + (valuePortion * graphValueRange);

			float graphXPixelRange = (float)(XInPixel - this.GraphArea.Left);
			float xValuePortion = graphXPixelRange / this.GraphArea.Width;
			float X = xValuePortion * this.xRangeInMs;

			return new PointF(X, Y);
		}

		/// <summary>
		/// This function is called asynchronously by the implementing application.
		/// There is no limit on the number of times it can be called.
		/// However if the call is too frequnet then the plotter will become unresponsive
		/// due to large number of Invoke calls.
		/// </summary>
		public void UpdateDisplay()
		{
			// Control.Invoke runs the repaint on the thread that owns the control's handle and
			// blocks the caller until it finishes, so frequent calls from a worker thread queue up
			// on the UI thread.
			this.Invoke(new MethodInvoker(this.RefreshGraph));
		}

		private void RefreshGraph()
		{
			this.RefreshDisplay();
		}

		/// <summary>
		/// Starts Plotting the values received.
		/// </summary>
		public void Start()
		{
			// Calling Start while already running changes nothing.
			if (this.currentState == PlotterState.Running)
			{
				return;
			}

			this.currentState = PlotterState.Running;
		}

		/// <summary>
		/// Stops plotting the values received. All the plotted values remain on the graph.
		/// No values are discarded on its own.
		/// </summary>
		public void Stop()
		{
			this.currentState = PlotterState.Stopped;
		}

		/// <summary>
		/// Stops plotting the values received and cleares the grpah.
		/// All the old values are removed from the grpah and all the channel also.
		/// </summary>
		public void Reset()
		{
			// The Stop call only sets the state, which is overwritten just below.
			if (this.currentState == PlotterState.Running)
			{
				Stop();
			}
			this.currentState = PlotterState.Reset;
			// Clears the window offset, any drag in progress and the points of every channel.
			// Because the state is now Reset, MouseMove ignores the mouse until Stop is called.
			this.leftDisplayLimit = 0;
			this.changeActivated = false;
			this.indexChangeing = -1;
			foreach (Channel channel in this.Channels)
			{
				channel.Points.Clear();
			}
			this.RefreshDisplay();
		}

		private void DrawCrossHair(Graphics graphics)
		{
			// The crosshair shows only while Stopped and while the cursor is inside GraphArea,
			// edges included.
			if (PlotterState.Stopped != this.currentState)
			{
				return;
			}

			if (this.mouseHoverCoordinates.X < this.GraphArea.Left || this.mouseHoverCoordinates.X > this.GraphArea.Right)
			{
				return;
			}

			if (this.mouseHoverCoordinates.Y < this.GraphArea.Top || this.mouseHoverCoordinates.Y > this.GraphArea.Bottom)
			{
				return;
			}

			Pen editPen = new Pen(this.GridlineColor);
			graphics.DrawLine(editPen, this.mouseHoverCoordinates.X, GraphArea.Top, this.mouseHoverCoordinates.X, GraphArea.Bottom);
			editPen.Dispose();
		}

		private void DrawXYText(Graphics graphics)
		{
			if (PlotterState.Stopped != this.currentState)
			{
				return;
			}

			if (this.mouseHoverCoordinates.X < this.GraphArea.Left || this.mouseHoverCoordinates.X > this.GraphArea.Right)
			{
				return;
			}

			if (this.mouseHoverCoordinates.Y < this.GraphArea.Top || this.mouseHoverCoordinates.Y > this.GraphArea.Bottom)
			{
				return;
			}

			Channel channel = this.Channels[this.activeChannelIndex];
			PointF pointF = GetValueFromPixel(channel, this.mouseHoverCoordinates.X, this.mouseHoverCoordinates.Y);

			// The hovered time in milliseconds is divided by 1250 to choose a point key: 3000 ms
			// reads key 2. A missing key leaves the value as NaN and shows "-" after the time.
			int time = this.leftDisplayLimit + (int)pointF.X;

			int index = time / 1250;

			float value = float.NaN;

			string valueText = "";

			if (channel.Points.ContainsKey(index))
			{
				value = ((PointF)channel.Points[index]).Y;
			}

			if (float.IsNaN(value))
			{
				valueText = GetFormatForTime(time) + ", -";
			}
			else
			{
				// The value is formatted with the installed UI culture, while the time text comes
				// from GetFormatForTime with the current UI culture.
				string valueString = string.Format(CultureInfo.InstalledUICulture, "{0:F2}", value);
				valueText = GetFormatForTime(time) + ", " + valueString;
			}

			StringFormat stringDrawFormat = new StringFormat();
			stringDrawFormat.Trimming = StringTrimming.Character;
			stringDrawFormat.FormatFlags = StringFormatFlags.NoWrap;
			stringDrawFormat.Alignment = StringAlignment.Center;
			stringDrawFormat.LineAlignment = StringAlignment.Center;

			// The text is measured with a space on each side, so the box is a little wider than
			// the text drawn inside it.
			SizeF stringSize = graphics.MeasureString(" " + valueText + " ", this.Font, this.GraphArea.Width, stringDrawFormat);

			// The fill is the channel colour at alpha 50, so the grid and line stay visible behind
			// the readout.
			Color fillColor = Color.FromArgb(50, channel.ChannelColor);
			Brush fillBrush = new SolidBrush(fillColor);
			Rectangle displayRectangle = this.GetCoordinateTextRect(stringSize);

			Pen borderPen = new Pen(this.GridlineColor);
			Brush textBrush = new SolidBrush(channel.ChannelColor);
			graphics.DrawRectangle(borderPen, displayRectangle);
			graphics.FillRectangle(fillBrush, displayRectangle);
			graphics.DrawString(valueText, this.Font, textBrush, displayRectangle, stringDrawFormat);

			textBrush.Dispose();
			borderPen.Dispose();
		}

		private void DrawYAxisValues(Graphics graphics)
		{
			// Labels sit to the left of GraphArea, so the clip must cover the whole client area
			// while they are drawn.
			graphics.SetClip(this.ClientRectangle);
			StringFormat stringDrawFormat = new StringFormat();
			stringDrawFormat.Trimming = StringTrimming.Character;
			stringDrawFormat.FormatFlags = StringFormatFlags.NoWrap;
			stringDrawFormat.Alignment = StringAlignment.Far;
			stringDrawFormat.LineAlignment = StringAlignment.Center;

			Brush textBrush = new SolidBrush(Color.Black);

			// Starting half a font height above the top edge centres each label box on its
			// gridline.
			float labelHeight = this.GraphArea.Top - this.Font.Height/2;

			float quantumY = this.GraphArea.Height / this.GraduationsY;
			float yTravel = 0;
			string [] values = new string[4];
			for (int i = GraduationsY; i >= 0 ; --i)
			{
				float quantumV = 10.0f / this.GraduationsY;
				RectangleF displayRectangle = new RectangleF(this.ClientRectangle.Left, labelHeight, this.GraphMarginLeft - this.Font.Height/2, this.Font.Height);
				// The labels always run from 10.00 at the top down to 0.00, whatever the channel's
				// minimum and maximum are.
				float value = 10.0f - (quantumV * yTravel);

				string yText = "";

				yText = string.Format(CultureInfo.CurrentUICulture, "{0:F2}", value);
				
				graphics.DrawString(yText, this.Font, textBrush, displayRectangle, stringDrawFormat);
				yTravel += 1;
				labelHeight += quantumY;
			}
		}

		private void DrawXAxisValues(Graphics graphics)
		{
			graphics.SetClip(this.ClientRectangle);
			StringFormat stringDrawFormat = new StringFormat();
			stringDrawFormat.Trimming = StringTrimming.Character;
			stringDrawFormat.FormatFlags = StringFormatFlags.NoWrap;
			stringDrawFormat.Alignment = StringAlignment.Center;
			stringDrawFormat.LineAlignment = StringAlignment.Center;

			Brush textBrush = new SolidBrush(XAxisColor);

			float labelHorizontalStart = this.GraphArea.Left;
			// Labels are centred under each graduation, from leftDisplayLimit to leftDisplayLimit
			// plus xRangeInMs. With 4 graduations they read 0.00, 2.50, 5.00, 7.50 and 10.00
			// seconds.
			float quantumX = this.GraphArea.Width / this.GraduationsX;

			float quantumTime = this.xRangeInMs / this.GraduationsX;

			for (int i = 0; i <= GraduationsX; i++)
			{
				float time = this.leftDisplayLimit + quantumTime * i;

				

				string timeText = string.Format("{0:F2}", time / 1000.0f);
				
				SizeF stringSize = graphics.MeasureString(timeText, this.Font, (int)quantumX);

				RectangleF displayRectangle = new RectangleF(labelHorizontalStart - stringSize.Width / 2,
					this.GraphArea.Bottom + 4, stringSize.Width, this.Font.Height);


				graphics.DrawString(timeText, this.Font, textBrush, displayRectangle, stringDrawFormat);
				labelHorizontalStart += quantumX;				
			}
		}

		public void PreviousChannel()
		{
			// Stepping back from index 0 wraps to the last channel.
			this.activeChannelIndex--;
			if (this.activeChannelIndex < 0)
			{
				this.activeChannelIndex = Channels.Count-1;
			}
			if (this.currentState != PlotterState.Running)
			{
				this.RefreshDisplay();
			}
			// Subscribers are told of the channel change whether or not a repaint took place.
			if (this.LinEditPlotterStateChanged != null)
			{
				this.LinEditPlotterStateChanged(this, new LinEditPlotterEventArgs(this));
			}
		}

		/// <summary>
		/// goes to next channel.
		/// </summary>
		public void SetChannel(int nextChannel)
		{
			// -1 means step to the next channel. Any other value is stored as given, and only an
			// index equal to Count wraps to 0.
			if (-1 == nextChannel)
			{
				this.activeChannelIndex++;
			}
			else
			{
				this.activeChannelIndex = nextChannel;
			}

			if (this.activeChannelIndex == this.Channels.Count)
			{
				this.activeChannelIndex = 0;
			}


			this.ValueFormat = "{0:F2}";
			

			if (this.currentState != PlotterState.Running)
			{
				this.RefreshDisplay();
			}

			if (this.LinEditPlotterStateChanged != null)
			{
				this.LinEditPlotterStateChanged(this, new LinEditPlotterEventArgs(this));
			}
		}

		/// <summary>
		/// This functions formats the given time (in miliseconds) based on a selected TimeDisplayStyle.
		/// </summary>
		private string GetFormatForTime(int timeInMilisecond)
		{
			string returnString = "";

			// Because the style is assigned here on every call, only the last branch runs: 3456 ms
			// gives 3 and (456 / 10) = 45, shown as "3.45".
			TimeDisplayStyle = TimeAxisStyle.SecondWithUnitDisplay;

			if (this.TimeDisplayStyle == TimeAxisStyle.Millisecond)
			{
				returnString = string.Format(CultureInfo.CurrentUICulture, "{0:G}", timeInMilisecond);
			}
			else if (this.TimeDisplayStyle == TimeAxisStyle.MillisecondWithUnitDisplay)
			{
				returnString = string.Format(CultureInfo.CurrentUICulture, "{0:G}ms", timeInMilisecond);
			}
			else if (this.TimeDisplayStyle == TimeAxisStyle.Second)
			{
				// Here the full millisecond remainder is shown, so 3456 ms would read "3.456".
				returnString = string.Format(CultureInfo.CurrentUICulture, "{0:D}.{1:D2}", timeInMilisecond / 1000, timeInMilisecond % 1000);
			}
			else if (this.TimeDisplayStyle == TimeAxisStyle.SecondWithUnitDisplay)
			{
				returnString = string.Format(CultureInfo.CurrentUICulture, "{0:D}.{1:D2}", timeInMilisecond / 1000, (timeInMilisecond%1000)/10);
			}

			return returnString;
		}

		private Rectangle GetCoordinateTextRect(SizeF stringSize)
		{
			int x = 0;
			// The box normally starts 2 pixels right of the cursor. If that would cross
			// GraphArea.Right, it is placed so that it ends 2 pixels left of the cursor.
			if (this.mouseHoverCoordinates.X + stringSize.Width + 2 > this.GraphArea.Right)
			{
				x = this.mouseHoverCoordinates.X - (int)((stringSize.Width) + 0.5) - 2;
			}
			else
			{
				x = this.mouseHoverCoordinates.X + 2;
			}
			int rectHeight = 2 * this.Font.Height;
			// The box is two font heights tall and sits 2 pixels above the bottom of the graph
			// area, whatever the cursor's height.
			int y = this.GraphArea.Bottom - rectHeight - 2;
			
			Rectangle displayRectangle = new Rectangle(x, y, (int)(stringSize.Width + 0.5), rectHeight);
			return displayRectangle;
		}

		private void buttonUpperYPlus_Click(object sender, EventArgs e)
		{
			// Shifts the active channel's value window up by one twentieth of its span without
			// changing the span: 0 to 10 becomes 0.5 to 10.5.
			float change = (ActiveChannel.MaximumValue - ActiveChannel.MinimumValue) / 20.0f;

			ActiveChannel.MaximumValue += change;
			ActiveChannel.MinimumValue += change;

			if (currentState != PlotterState.Running)
			{
				this.RefreshDisplay();
			}
		}

		private void buttonUpperYMinus_Click(object sender, EventArgs e)
		{
			// The mirror of the plus button: 0 to 10 becomes -0.5 to 9.5.
			float change = (ActiveChannel.MaximumValue - ActiveChannel.MinimumValue) / 20.0f;

			ActiveChannel.MaximumValue -= change;
			ActiveChannel.MinimumValue -= change;

			if (currentState != PlotterState.Running)
			{
				this.RefreshDisplay();
			}
		}

		public void SaveToFile(string fileName)
		{
		}

		public void LoadFromFile(string fileName)
		{
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Plotter
			// 
			this.Name = "LinEditPlotter";
			this.Size = new System.Drawing.Size(344, 256);
			this.YAxisColor = System.Drawing.Color.Black;
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Plotter_MouseMove);
			this.MouseDown += new MouseEventHandler(LinEditPlotter_MouseDown);
			this.MouseUp += new MouseEventHandler(LinEditPlotter_MouseUp);
			this.ResumeLayout(false);
		}

		private void Plotter_MouseMove(object sender, MouseEventArgs e)
		{
			// Hover and dragging work only in the Stopped state.
			if (this.currentState != PlotterState.Stopped)
			{
				return;
			}
			
			this.mouseHoverCoordinates.X = e.X;
			this.mouseHoverCoordinates.Y = e.Y;

			// A drag moves the point only after MouseDown has armed it on the marker that Draw
			// picked.
			if(this.changeActivated && this.indexChangeing != -1)
			{
				Point[] pointsToPlot = GetPointsToPlot(Channels[0]);
				float x = ((Point)pointsToPlot.GetValue(indexChangeing)).X;
				float y = ((Point)pointsToPlot.GetValue(indexChangeing)).Y;

				// The point is rewritten only if the cursor differs from the marker's current
				// pixel position, which avoids rewriting it when the cursor has not moved off it.
				if (this.mouseHoverCoordinates.X != (int)x || this.mouseHoverCoordinates.Y != (int)y)
				{
					PointF newvalue = GetValueFromPixel(this.Channels[this.activeChannelIndex], this.mouseHoverCoordinates.X, this.mouseHoverCoordinates.Y);

					// The end markers are pinned on X: index 0 to 0 ms, with Y kept at 0 or above,
					// and index 8 to 9999 ms, with Y kept at 10 or below.
					if (indexChangeing == 0)
					{
						newvalue.X = 0;
						if (newvalue.Y < 0)
						 newvalue.Y = 0;
					}
					if (indexChangeing == 8)
					{
						newvalue.X = 9999;
						if (newvalue.Y > 10.0F)
						 newvalue.Y = 10;
					}
					// X is held between the committed positions of the neighbouring markers,
					// converted from seconds to milliseconds. These clamps assume indices 0 to 8,
					// matching the nine entries of pointsX and pointsY.
					if (indexChangeing < 8)
					{
						if (newvalue.X / 1000 > pointsX[indexChangeing + 1])
						{
							newvalue.X = pointsX[indexChangeing + 1]*1000;
						}
					}
					if (indexChangeing > 0)
					{
						if (newvalue.X / 1000 < this.pointsX[indexChangeing - 1])
						{
							newvalue.X = this.pointsX[indexChangeing - 1]*1000;
						}
					}
					// Y is held between the neighbours' committed values, so the curve cannot fall
					// between adjacent markers.
					if (indexChangeing < 8)
					{
						if (newvalue.Y > this.pointsY[indexChangeing + 1])
						{
							newvalue.Y = this.pointsY[indexChangeing + 1];
						}
					}
					if (indexChangeing > 0)
					{
						if (newvalue.Y < this.pointsY[indexChangeing - 1])
						{
							newvalue.Y = this.pointsY[indexChangeing - 1];
						}
					}

					// Removing the key before adding it again replaces the point under the same
					// index, since adding a key that already exists could fail.
					Channels[0].Points.Remove(indexChangeing);
					Channels[0].Points.Add(indexChangeing, new PointF(newvalue.X, newvalue.Y));
				}
			}
			// Repainting after every move lets Draw update the hover marker, the crosshair and the
			// readout.
			this.RefreshDisplay();
		}

		void LinEditPlotter_MouseDown(object sender, MouseEventArgs e)
		{
			// The drag is armed only if the cursor is still within 6 pixels of the marker Draw
			// last picked, because indexChangeing is not cleared when the cursor moves away.
			if (this.indexChangeing != -1)
			{
				Point[] pointsToPlot = GetPointsToPlot(Channels[0]);
				float x = ((Point)pointsToPlot.GetValue(indexChangeing)).X;
				float y = ((Point)pointsToPlot.GetValue(indexChangeing)).Y;
				if(this.indexChangeing != -1 && Math.Abs(this.mouseHoverCoordinates.X - x) < 6 && Math.Abs(this.mouseHoverCoordinates.Y - y) < 6)
				{
					changeActivated = true;
				}
			}
		}

		void LinEditPlotter_MouseUp(object sender, MouseEventArgs e)
		{
			// Any mouse release ends the drag, even if none was armed.
			this.changeActivated = false;
			if (indexChangeing != -1)
			{
				// Commits the channel point back to the arrays in seconds; later drags clamp
				// against these values.
				this.pointsX[indexChangeing] = ((PointF)Channels[0].Points[indexChangeing]).X / 1000.0F;
				this.pointsY[indexChangeing] = ((PointF)Channels[0].Points[indexChangeing]).Y;

				// SetParent must have been called before this point, because the editor reference
				// is used without a null check.
				this.linEditor.UpdateNumericUpDown(indexChangeing);

				this.indexChangeing = -1;
			}
		}

		/// <summary>
		/// Stores the editor that MouseUp tells, by index, which marker has changed.
		/// </summary>
		public void SetParent(LinEditor _linEditor)
		{ 
			this.linEditor = _linEditor;
		}

		#endregion

		/// <summary>
		/// Signature for LinEditPlotterStateChanged, which PreviousChannel and SetChannel raise
		/// with event args built from this plotter.
		/// </summary>
		public delegate void LinEditPlotterEventHandler(object sender, LinEditPlotterEventArgs e);

		/// <summary>
		/// Different states in which the Plotter operates.
		/// </summary>
		public enum PlotterState
		{
			/// <summary>
			/// State entered when resetting the plotter
			/// </summary>
			Reset = 0,

			/// <summary>
			/// State entered when it is plotting values
			/// </summary>
			Running = 1,

			/// <summary>
			/// State entered when plotting is stopped
			/// </summary>
			Stopped = 2
		}
	}
}
