namespace DormeVex.Forms.GraphDecorators
{
	using System.Drawing;
	using DormeVex.Forms.Graph;

	/// <summary>
	/// Marker of a channel's zero level: a small triangle in the channel colour at the left edge
	/// of the graph area, as an oscilloscope marks the ground of its active trace. Nothing is drawn
	/// when zero lies outside the channel's scale.
	/// </summary>
	public class ChannelCursor : IGraphElement
	{
		private readonly Channel channel;

		public ChannelCursor(Channel channel)
		{
			this.channel = channel;
		}

		/// <summary>
		/// The graph area of the last paint; the marker is placed in it.
		/// </summary>
		public Rectangle GraphArea { get; set; }

		public void Draw(Graphics graphics)
		{
			float range = this.channel.MaximumValue - this.channel.MinimumValue;
			if (range <= 0 || this.channel.MinimumValue > 0 || this.channel.MaximumValue < 0)
			{
				return;
			}
			int y = this.GraphArea.Bottom - (int)(-this.channel.MinimumValue / range * this.GraphArea.Height);
			int x = this.GraphArea.Left;
			using (Brush brush = new SolidBrush(this.channel.ChannelColor))
			{
				graphics.FillPolygon(brush, new Point[] { new Point(x, y - 5), new Point(x + 8, y), new Point(x, y + 5) });
			}
		}
	}
}
