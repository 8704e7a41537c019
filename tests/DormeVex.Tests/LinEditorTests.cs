/*
 * Tests the curve editor of parameter L0.01 in a fresh dataset. The editor opens by a double-click
 * on its row, and the steps run in the answer to its dialog. Edit hands over the editor's plotter
 * and its X and Y boxes, read from private fields. Value reads the stored value of a parameter by
 * ComID, so a test can check what OK saved.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DormeVex.Controls;
using DormeVex.Forms.Graph;
using Xunit;
using static DormeVex.Tests.AppFixture;

namespace DormeVex.Tests
{
    // The curve editor of a format-100 parameter (L0.01: X in 301-309, Y in 310-318), opened by a
    // double-click as the user does.
    [Collection("App")]
    public class LinEditorTests
    {
        private readonly AppFixture app;
        public LinEditorTests(AppFixture app)
        {
            this.app = app;
            // xUnit builds the class once for each test, so each test starts from the shipped
            // values.
            app.NewDataset();
        }

        private void Edit(Action<LinEditor, LinEditPlotter, NumericUpDown[], NumericUpDown[]> answer)
        {
            app.EditRow("L0.01", f =>
            {
                var editor = Field<LinEditor>(f, "linEditor");
                answer(editor, Field<LinEditPlotter>(editor, "plotter"), Field<NumericUpDown[]>(editor, "nUDX"), Field<NumericUpDown[]>(editor, "nUDY"));
            });
        }

        private string Value(string comId) { return app.Data.AktPrjItems.First(p => p.ComID == comId).Value; }

        [Fact]
        public void DraggedAndTypedPointsStayBetweenTheirNeighboursAndAreStored()
        {
            Edit((editor, plotter, xs, ys) =>
            {
                Assert.Equal(9, plotter.Channels[0].Points.Count);
                // Plotter X is the box value × 1000, so X3 = 3.75 becomes 3750; Y is used
                // unchanged.
                Assert.Equal(new PointF(3750, 2.5F), (PointF)plotter.Channels[0].Points[3]);

                // typed: Y2 above Y3 (2.50) stops at Y3, and the point follows
                ys[2].Value = 3.3M;
                Assert.Equal(2.50M, ys[2].Value);
                Assert.Equal(new PointF(2500, 2.5F), (PointF)plotter.Channels[0].Points[2]);

                // dragged: point 4 (5.00, 4.00) pulled far up stops at Y5 (5.50); its boxes follow
                Rectangle area = plotter.GraphArea;
                // This maps curve units on a 0–10 scale to pixels, e.g. (5, 4) lies halfway across
                // and 40 % up from the bottom.
                Func<float, float, MouseEventArgs> at = (x, y) => new MouseEventArgs(MouseButtons.Left, 1,
                    area.Left + (int)(x / 10 * area.Width), area.Bottom - (int)(y / 10 * area.Height), 0);
                // A move comes first, so the plotter sees the pointer over point 4 before the
                // button goes down, as with a real mouse.
                Call(plotter, "Plotter_MouseMove", plotter, at(5, 4));
                Call(plotter, "LinEditPlotter_MouseDown", plotter, at(5, 4));
                Call(plotter, "Plotter_MouseMove", plotter, at(5.5F, 9));
                Call(plotter, "LinEditPlotter_MouseUp", plotter, at(5.5F, 9));
                Assert.Equal(5.50M, ys[4].Value);
                // X follows the drag only to within pixel rounding, hence the range.
                Assert.InRange(xs[4].Value, 5.4M, 5.6M);
                Assert.Equal(new PointF((float)xs[4].Value * 1000, 5.5F), (PointF)plotter.Channels[0].Points[4]);

                Field<Button>(editor, "btnOk").PerformClick();
            });

            // stored in the group's parameters, marked as not yet on the device
            Assert.Equal("2.50", Value("312"));
            Assert.Equal("5.50", Value("314"));
            Assert.False(app.Data.AktPrjItems.First(p => p.ComID == "314").NotEdited);
            decimal x4 = 0;
            Edit((editor, plotter, xs, ys) =>
            {
                x4 = xs[4].Value;
                Assert.Equal(2.50M, ys[2].Value);
                Field<Button>(editor, "btnCancel").PerformClick();
            });
            // X4 is stored in ComID 301 + 4 = 305 as two invariant decimals, and the reopened
            // editor must show the same value.
            Assert.Equal(x4.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), Value("305"));
        }
    }
}
