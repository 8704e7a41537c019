namespace DormeVex.Forms.Graph
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Base of the plot controls: the graph area and the colours, grid and graduations that the
	/// decorators (Gridline, AxisLine) draw with. Every setter repaints.
	/// </summary>
	public class Graph : UserControl
	{
		private Rectangle graphArea;
		private Color graphAreaColor = Color.White;
		private Color gridlineColor = Color.LightGray;
		private Color xAxisColor = Color.Black;
		private Color yAxisColor = Color.Black;
		private GridStyles gridlines = GridStyles.Grid;
		private int graduationsX = 5;
		private int graduationsY = 5;
		private byte transparency = 100;
		private string valueFormat = "{0:F}";

		/// <summary>
		/// The rectangle the curves are drawn into; the derived plots recalculate it from their
		/// margins on every paint.
		/// </summary>
		[Browsable(false)]
		public Rectangle GraphArea
		{
			get { return this.graphArea; }
			set { this.graphArea = value; }
		}

		[Category("Appearance")]
		public Color GraphAreaColor
		{
			get { return this.graphAreaColor; }
			set { this.graphAreaColor = value; this.RefreshDisplay(); }
		}

		[Category("Appearance")]
		public Color GridlineColor
		{
			get { return this.gridlineColor; }
			set { this.gridlineColor = value; this.RefreshDisplay(); }
		}

		[Category("Appearance")]
		public Color XAxisColor
		{
			get { return this.xAxisColor; }
			set { this.xAxisColor = value; this.RefreshDisplay(); }
		}

		[Category("Appearance")]
		public virtual Color YAxisColor
		{
			get { return this.yAxisColor; }
			set { this.yAxisColor = value; this.RefreshDisplay(); }
		}

		[Category("Appearance")]
		public GridStyles Gridlines
		{
			get { return this.gridlines; }
			set { this.gridlines = value; this.RefreshDisplay(); }
		}

		/// <summary>
		/// Number of divisions of the time axis; the grid and labels divide by it.
		/// </summary>
		[Category("Appearance")]
		public int GraduationsX
		{
			get { return this.graduationsX; }
			set { this.graduationsX = value; this.RefreshDisplay(); }
		}

		/// <summary>
		/// Number of divisions of the value axis.
		/// </summary>
		[Category("Appearance")]
		public int GraduationsY
		{
			get { return this.graduationsY; }
			set { this.graduationsY = value; this.RefreshDisplay(); }
		}

		/// <summary>
		/// Opacity in percent of a bar fill; a plotter keeps it only as a setting.
		/// </summary>
		[Category("Appearance")]
		public byte Transparency
		{
			get { return this.transparency; }
			set { this.transparency = value; this.RefreshDisplay(); }
		}

		/// <summary>
		/// Format string for values, e.g. "{0:F2}".
		/// </summary>
		[Category("Appearance")]
		public string ValueFormat
		{
			get { return this.valueFormat; }
			set { this.valueFormat = value; this.RefreshDisplay(); }
		}

		/// <summary>
		/// Draws the graph onto the given surface; the derived plots draw their curves.
		/// </summary>
		public virtual void Draw(Graphics graphics)
		{
		}

		/// <summary>
		/// Repaints at once: Invalidate and Update. Must run on the UI thread.
		/// </summary>
		protected void RefreshDisplay()
		{
			this.Invalidate();
			this.Update();
		}
	}
}
