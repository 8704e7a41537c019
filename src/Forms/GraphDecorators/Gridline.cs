namespace DormeVex.Forms.GraphDecorators
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using DormeVex.Forms.Graph;

	/// <summary>
	/// Background of the graph area: the area colour, a dashed frame and the grid lines at the
	/// graduation steps, as the parent's Gridlines flags ask.
	/// </summary>
	public class Gridline : IGraphElement
	{
		private readonly DormeVex.Forms.Graph.Graph parent;

		public Gridline(DormeVex.Forms.Graph.Graph parent)
		{
			this.parent = parent;
		}

		public void Draw(Graphics graphics)
		{
			Rectangle area = this.parent.GraphArea;
			using (Brush brush = new SolidBrush(this.parent.GraphAreaColor))
			{
				graphics.FillRectangle(brush, area);
			}
			using (Pen pen = new Pen(this.parent.GridlineColor))
			{
				pen.DashStyle = DashStyle.Dash;
				if ((this.parent.Gridlines & GridStyles.Horizontal) != 0)
				{
					for (int i = 1; i < this.parent.GraduationsY; i++)
					{
						int y = area.Top + area.Height * i / this.parent.GraduationsY;
						graphics.DrawLine(pen, area.Left, y, area.Right, y);
					}
				}
				if ((this.parent.Gridlines & GridStyles.Vertical) != 0)
				{
					for (int i = 1; i < this.parent.GraduationsX; i++)
					{
						int x = area.Left + area.Width * i / this.parent.GraduationsX;
						graphics.DrawLine(pen, x, area.Top, x, area.Bottom);
					}
				}
				graphics.DrawRectangle(pen, area.Left, area.Top, area.Width - 1, area.Height - 1);
			}
		}
	}
}
