namespace DormeVex.Forms.GraphDecorators
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using DormeVex.Data;
	using DormeVex.Forms.Graph;

	/// <summary>
	/// The X and Y axis lines. On a Plotter with visible channels it draws one Y scale per visible
	/// axis (cData.axisItems: min to max, decimals), side by side in the left margin, the nearest
	/// one to the graph being the last.
	/// </summary>
	public class AxisLine : IGraphElement
	{
		/// <summary>
		/// Widest column of one Y scale in pixels.
		/// </summary>
		public const int ScaleWidth = 66;

		/// <summary>
		/// At most this many scales are drawn.
		/// </summary>
		public const int MaxScales = 4;

		private readonly DormeVex.Forms.Graph.Graph parent;

		/// <summary>
		/// ChannelItems of the visible curves in channel order, analog before digital.
		/// </summary>
		public ArrayList yChannelsVisible = new ArrayList();

		public AxisLine(DormeVex.Forms.Graph.Graph parent)
		{
			this.parent = parent;
		}

		/// <summary>
		/// Number of analog curves in yChannelsVisible.
		/// </summary>
		public int AnalogChannelsVisible
		{
			get
			{
				int n = 0;
				foreach (ChannelItem item in this.yChannelsVisible)
				{
					if (item.channelStyle == ChannelStyle.Analog) n++;
				}
				return n;
			}
		}

		/// <summary>
		/// Indices into cData.axisItems of the axes the visible analog curves use, each once, in
		/// the order of the curves.
		/// </summary>
		public List<int> VisibleAxes()
		{
			List<int> axes = new List<int>();
			foreach (ChannelItem item in this.yChannelsVisible)
			{
				if (item.channelStyle == ChannelStyle.Analog && !axes.Contains(item.yAxis)) axes.Add(item.yAxis);
			}
			return axes;
		}

		/// <summary>
		/// Colour of a scale: the colour of the first visible curve on the axis.
		/// </summary>
		public Color AxisColor(int axis)
		{
			foreach (ChannelItem item in this.yChannelsVisible)
			{
				if (item.channelStyle == ChannelStyle.Analog && item.yAxis == axis) return item.color;
			}
			return this.parent.YAxisColor;
		}

		/// <summary>
		/// Left edge of the column of scale k of n; the columns end at the graph area.
		/// </summary>
		public int ScaleLeft(int k, int n)
		{
			int width = System.Math.Min(ScaleWidth, this.parent.GraphArea.Left / MaxScales);
			return this.parent.GraphArea.Left - (n - k) * width;
		}

		public void Draw(Graphics graphics)
		{
			Rectangle area = this.parent.GraphArea;
			using (Pen xPen = new Pen(this.parent.XAxisColor))
			{
				graphics.DrawLine(xPen, area.Left, area.Bottom, area.Right, area.Bottom);
			}
			Plotter plotter = this.parent as Plotter;
			List<int> axes = this.VisibleAxes();
			if (plotter == null || plotter.cData == null || plotter.cData.axisItems == null || axes.Count == 0)
			{
				using (Pen yPen = new Pen(this.parent.YAxisColor))
				{
					graphics.DrawLine(yPen, area.Left, area.Top, area.Left, area.Bottom);
				}
				return;
			}

			int n = System.Math.Min(axes.Count, MaxScales);
			int width = area.Left - this.ScaleLeft(0, 1);
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Far;
			format.LineAlignment = StringAlignment.Center;
			format.FormatFlags = StringFormatFlags.NoWrap;
			for (int k = 0; k < n; k++)
			{
				if (axes[k] < 0 || axes[k] >= plotter.cData.axisItems.Length) continue;
				YAxisItem axis = plotter.cData.axisItems[axes[k]];
				int x = this.ScaleLeft(k, n) + width - 2;
				string valueFormat = "{0:F" + axis.decimals.ToString(CultureInfo.InvariantCulture) + "}";
				using (Pen pen = new Pen(this.AxisColor(axes[k])))
				using (Brush brush = new SolidBrush(this.AxisColor(axes[k])))
				{
					graphics.DrawLine(pen, x, area.Top, x, area.Bottom);
					for (int i = 0; i <= this.parent.GraduationsY; i++)
					{
						int y = area.Bottom - area.Height * i / this.parent.GraduationsY;
						double value = axis.min + (axis.max - axis.min) * i / this.parent.GraduationsY;
						graphics.DrawLine(pen, x - 4, y, x, y);
						RectangleF text = new RectangleF(x - width, y - this.parent.Font.Height / 2, width - 5, this.parent.Font.Height);
						graphics.DrawString(string.Format(valueFormat, value), this.parent.Font, brush, text, format);
					}
				}
			}
		}
	}
}
