namespace DormeVex.Forms.Graph
{
	using System.Collections;
	using System.Drawing;

	using DormeVex.Data;
	using DormeVex.Forms.GraphDecorators;

	/// <summary>
	/// One curve of a plot. Points are keyed 0 to Count - 1 in the order they arrive and hold
	/// HcsPoints (the plotter) or PointF (the LinEditor). A Hashtable is safe for the one writer on
	/// the timer thread while the UI thread reads it for painting.
	/// </summary>
	public class Channel
	{
		private readonly Hashtable points = new Hashtable();
		private double currentValue;

		public Channel(float min, float max, string yAxisName, bool enabled, Color color)
		{
			this.MinimumValue = min;
			this.MaximumValue = max;
			this.YAxisName = yAxisName;
			this.Enabled = enabled;
			this.ChannelColor = color;
			this.ChannelCursor = new ChannelCursor(this);
		}

		public Hashtable Points
		{
			get { return this.points; }
		}

		/// <summary>
		/// Whether the channel is sampled and drawn.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Name of the channel as shown in the legend.
		/// </summary>
		public string YAxisName { get; set; }

		/// <summary>
		/// Short tag of the channel ("y1"...).
		/// </summary>
		public string YName { get; set; }

		public Color ChannelColor { get; set; }

		/// <summary>
		/// Value at the bottom of the curve's scale.
		/// </summary>
		public float MinimumValue { get; set; }

		/// <summary>
		/// Value at the top of the curve's scale.
		/// </summary>
		public float MaximumValue { get; set; }

		/// <summary>
		/// Time in ms of the next value set through CurrentValue.
		/// </summary>
		public int TotalTimeElapsed { get; set; }

		/// <summary>
		/// Index of the measured value in the monitor lists of CData (ChannelItem.parameter).
		/// </summary>
		public int SelectedValue { get; set; }

		/// <summary>
		/// The channel settings that scale device values (offset, input, output); null plots them
		/// unscaled.
		/// </summary>
		public ChannelItem Item { get; set; }

		public ChannelCursor ChannelCursor { get; private set; }

		/// <summary>
		/// The last value read, as the channel plots it. Setting it appends a point at
		/// TotalTimeElapsed. A digital error value carries the error number above bit 15: the low
		/// word is the plotted value, the rest goes into ErrorNumber.
		/// </summary>
		public double CurrentValue
		{
			get { return this.currentValue; }
			set
			{
				float deviceValue = (float)value;
				int errorNumber = 0;
				if (value >= 0x10000)
				{
					long word = (long)value;
					errorNumber = (int)(word >> 16);
					deviceValue = word & 0xFFFF;
				}
				this.currentValue = this.DeviceToDisplayValue(deviceValue);
				this.points.Add(this.points.Count, new HcsPoints(this.TotalTimeElapsed, (float)this.currentValue, deviceValue, errorNumber));
			}
		}

		/// <summary>
		/// Scales a device value as the channel dialog shows it: OPV = OR / IR * (IPV + IO).
		/// </summary>
		public float DeviceToDisplayValue(float deviceValue)
		{
			if (this.Item == null || this.Item.input == 0)
			{
				return deviceValue;
			}
			return (float)(this.Item.output / this.Item.input * (deviceValue + this.Item.Offset));
		}
	}
}
