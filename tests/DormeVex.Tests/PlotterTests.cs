using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Data;
using DormeVex.Forms;
using DormeVex.Forms.Graph;
using Xunit;

namespace DormeVex.Tests
{
    // The oscilloscope: PlotterForm with its Plotter, the Channels dialog (PlotterSettings), the
    // zoom, the .osz/CSV files and the multimeter, each as the program joins them.
    [Collection("App")]
    public class PlotterTests
    {
        private readonly AppFixture app;
        public PlotterTests(AppFixture fixture) { app = fixture; }

        private PlotterForm Pf { get { return app.Data.dlgPlotterForm; } }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        // Fills the visible channels with a ramp of n points 10 ms apart, as a stopped record.
        private void Record(int n)
        {
            Plotter p = Pf.plotter;
            p.Reset();
            p.Start();
            for (int t = 0; t < n; t++)
            {
                for (int k = 0; k < p.Channels.Count; k++)
                {
                    if (!p.Channels[k].Enabled) continue;
                    p.Channels[k].TotalTimeElapsed = t * 10;
                    p.Channels[k].CurrentValue = t % 7 + k;
                }
            }
            p.Stop();
        }

        [Fact]
        public void SimulatedTimerCyclesDrawTheSawToothAndStopKeepsItWithTheScrollBar()
        {
            bool simulate = app.Data.Simulate;
            try
            {
                // The timer cycles of a simulated run, called here from this thread as the timer
                // thread calls them (the start itself would ask for the simulated device).
                app.Ui(() => { app.Data.Simulate = true; Pf.Show(); Pf.plotter.Reset(); Pf.plotter.Start(); });
                for (int i = 0; i < 30; i++)
                {
                    AppFixture.Call(Pf, "plotterTimer_Elapsed", null, null);
                    Thread.Sleep(20);
                }
                app.Ui(() =>
                {
                    Pf.buttonStop_Click(null, null);
                    Plotter p = Pf.plotter;
                    Assert.Equal(Plotter.PlotterState.Stopped, p.CurrentState);
                    Assert.Equal(30, p.Channels[0].Points.Count);
                    for (int i = 0; i < 30; i++)
                    {
                        HcsPoints point = (HcsPoints)p.Channels[0].Points[i];
                        Assert.InRange(point.Y, -9f, 5f);
                        Assert.InRange(point.X, i * 15f, 10000f);
                    }
                    // A window shorter than the record gives the scroll bar.
                    p.XRange = TimeSpan.FromMilliseconds(200);
                    p.SetHScrollBar();
                    Assert.True(Field<HScrollBar>(p, "hScrollBar").Visible);
                });
            }
            finally { app.Ui(() => { app.Data.Simulate = simulate; Pf.Hide(); }); }
        }

        [Fact]
        public void OszSavedIsReadBackWithTheSameCurvesAndCsvHasTheChannels()
        {
            string osz = Path.Combine(Path.GetTempPath(), "plotter_test.osz");
            string csv = Path.ChangeExtension(osz, ".csv");
            app.Ui(() =>
            {
                Record(50);
                Plotter p = Pf.plotter;
                int k = p.ActiveChannelIndex;
                float y10 = ((HcsPoints)p.Channels[k].Points[10]).Y;
                AppFixture.Call(Pf, "WritePlotterFile", osz);
                typeof(PlotterForm).GetField("saveCSVFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Pf, true);
                try { AppFixture.Call(Pf, "WritePlotterFile", csv); }
                finally { typeof(PlotterForm).GetField("saveCSVFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Pf, false); }
                p.Reset();

                Pf.ReadPlotterFile(osz, false);
                Assert.Equal(50, p.Channels[k].Points.Count);
                Assert.Equal(y10, ((HcsPoints)p.Channels[k].Points[10]).Y);
                Assert.True(p.CompressedMode);
                Assert.Equal(490, (int)p.XRange.TotalMilliseconds);
                Assert.Equal(Plotter.PlotterState.Stopped, p.CurrentState);
            });
            string[] lines = File.ReadAllLines(csv);
            Assert.StartsWith("Timestamp;Milliseconds;" + app.Data.ChannelItems[0].name, lines[0]);
            Assert.Equal(3 + 50, lines.Length);
        }

        [Fact]
        public void ChannelsDialogChangeDrawsTheNewChannelAndTheLegendShowsIt()
        {
            app.Ui(() =>
            {
                ChannelItem item = app.Data.ChannelItems[1];
                bool old = item.visible;
                try
                {
                    item.visible = true;
                    Pf.plotterSettings.PlotterSettings_CheckedChanged(null, null);
                    Assert.True(Pf.plotter.Channels[1].Enabled);
                    int slot = Pf.plotter.axisLineXandY.yChannelsVisible.IndexOf(item);
                    Assert.True(slot >= 0);
                    Assert.Equal(item.name, Pf.yAxisLabels[slot].Text);
                    item.visible = false;
                    Pf.plotterSettings.PlotterSettings_CheckedChanged(null, null);
                    Assert.False(Pf.plotter.Channels[1].Enabled);
                    Assert.False(Pf.plotter.axisLineXandY.yChannelsVisible.Contains(item));
                }
                finally { item.visible = old; Pf.plotterSettings.FillChannelList(false); }
            });
        }

        [Fact]
        public void ChannelEditRescalesTheRecordedPoints()
        {
            app.Ui(() =>
            {
                Record(20);
                ChannelItem item = app.Data.ChannelItems[0];
                double output = item.output;
                ChannelEditDlg dlg = new ChannelEditDlg(app.Data, ref app.Data.ChannelItems[0], 0, true);
                try
                {
                    Field<TextBox>(dlg, "tbAusgang").Text = (item.input * 2).ToString();
                    AppFixture.Call(dlg, "btnOk_Click", null, EventArgs.Empty);
                    HcsPoints point = (HcsPoints)Pf.plotter.Channels[0].Points[3];
                    Assert.Equal(2 * point.DeviceValue, point.Y, 3);
                }
                finally { item.output = output; dlg.Dispose(); Pf.plotterSettings.FillChannelList(false); }
            });
        }

        [Fact]
        public void ZoomInHalvesTimeAndAxesAndZoomBackRestoresThem()
        {
            app.Ui(() =>
            {
                Record(300);
                Plotter p = Pf.plotter;
                YAxisItem axis = app.Data.axisItems[app.Data.ChannelItems[p.ActiveChannelIndex].yAxis];
                double min = axis.min, max = axis.max;
                TimeSpan range = p.XRange;
                AppFixture.Call(Pf, "btnZoomPositiv_Click", null, EventArgs.Empty);
                Assert.Equal(range.TotalMilliseconds / 2, p.XRange.TotalMilliseconds, 0);
                Assert.Equal((max - min) / 2, axis.max - axis.min, 6);
                Assert.False(axis.zoomVirgin);
                Assert.Equal((float)axis.max, p.Channels[p.ActiveChannelIndex].MaximumValue);
                AppFixture.Call(Pf, "btnZoomNegativ_Click", null, EventArgs.Empty);
                AppFixture.Call(Pf, "btnZoomNegativ_Click", null, EventArgs.Empty);
                Assert.Equal((max - min) * 2, axis.max - axis.min, 6);
                AppFixture.Call(Pf, "btnZoomAus_Click", null, EventArgs.Empty);
                Assert.Equal(range, p.XRange);
                Assert.Equal(min, axis.min);
                Assert.Equal(max, axis.max);
                Assert.True(axis.zoomVirgin);
            });
        }

        [Fact]
        public void AxisDuplicateAndDeleteKeepTheChannelsOnTheirAxes()
        {
            app.Ui(() =>
            {
                PlotterSettings s = Pf.plotterSettings;
                int n = app.Data.axisItems.Length;
                int used = app.Data.ChannelItems[0].yAxis;
                ChannelItem last = app.Data.ChannelItems[app.Data.ChannelItems.Length - 1];
                int copy = s.DuplicateAxis(used);
                Assert.Equal(n + 1, app.Data.axisItems.Length);
                Assert.Equal(app.Data.axisItems[used].unit, app.Data.axisItems[copy].unit);
                Assert.Equal("", s.AxisChannels(copy));
                // The digital channels follow their axis when the copy goes in before it.
                Assert.Equal(Constants.DigitalAxisName, app.Data.axisItems[last.yAxis].AxisName);
                // An axis in use stays.
                Assert.False(s.DeleteAxis(used));
                Assert.True(s.DeleteAxis(copy));
                Assert.Equal(n, app.Data.axisItems.Length);
                Assert.Contains(last.name.Trim(), s.AxisChannels(last.yAxis));
                Assert.Equal(used, app.Data.ChannelItems[0].yAxis);
            });
        }

        [Fact]
        public void CheckForMaximumDeselectsFromTheBottomCountingDigitalAsOne()
        {
            app.Ui(() =>
            {
                ChannelItem[] items = app.Data.ChannelItems;
                bool[] old = new bool[items.Length];
                int limit = app.Data.OsziChannelLimit;
                try
                {
                    for (int i = 0; i < items.Length; i++) { old[i] = items[i].visible; items[i].visible = true; }
                    app.Data.OsziChannelLimit = 2;
                    Pf.plotterSettings.CheckForMaximum();
                    // From the bottom: the digital signals (one channel together) go first, then
                    // the analog channels, until two are left.
                    Assert.True(items[0].visible && items[1].visible);
                    for (int i = 2; i < items.Length; i++) Assert.False(items[i].visible);
                    Assert.False(Pf.plotter.Channels[2].Enabled);
                }
                finally
                {
                    app.Data.OsziChannelLimit = limit;
                    for (int i = 0; i < items.Length; i++) items[i].visible = old[i];
                    Pf.plotterSettings.FillChannelList(false);
                }
            });
        }

        [Fact]
        public void DigitalErrorValueKeepsTheErrorNumberApart()
        {
            Channel channel = new Channel(-1, 1.5f, "ERR", true, System.Drawing.Color.Red);
            channel.TotalTimeElapsed = 40;
            channel.CurrentValue = (7 << 16) | 1;
            HcsPoints point = (HcsPoints)channel.Points[0];
            Assert.Equal(1f, point.Y);
            Assert.Equal(7, point.ErrorNumber);
            Assert.Equal(40f, point.X);
        }

        [Fact]
        public void MultimeterShowsTheValueWithTheAxisDecimalsAndUnit()
        {
            app.Ui(() =>
            {
                app.Form.DigitalDisplayShow();
                try
                {
                    YAxisItem axis = app.Data.axisItems[app.Data.ChannelItems[0].yAxis];
                    Pf.UpdateDigitalDisplay(0, 0, 3.14159);
                    string expected = string.Format("{0:F" + axis.decimals + "}", 3.14159);
                    Control.ControlCollection parts = Pf.digitalDisplay.Display1.Controls;
                    Assert.True(parts[0].Text == expected || parts[1].Text == expected);
                    Assert.True(parts[0].Text == axis.unit || parts[1].Text == axis.unit);
                }
                finally { app.Form.DigitalDisplayHide(); }
            });
        }
    
        [Fact]
        public void OszOnTheCommandLineOpensThePlotterWithIt()
        {
            string osz = Path.Combine(Path.GetTempPath(), "plotter_cmdline.osz");
            int k = 0;
            app.Ui(() =>
            {
                Record(20);
                k = Pf.plotter.ActiveChannelIndex;
                AppFixture.Call(Pf, "WritePlotterFile", osz);
                app.Data.m_Param.WriteData(Path.ChangeExtension(osz, ".dao"), app.Data.AktKonfig.selectedKonfig, app.Data.AktKonfig.selectedKonfig);
                using (ZENMEZOAppl second = new ZENMEZOAppl(osz))
                {
                    CData data = (CData)AppFixture.Field(second, "cData");
                    Assert.True(data.dlgPlotterForm.Visible);
                    Assert.Equal(20, data.dlgPlotterForm.plotter.Channels[k].Points.Count);
                    data.dlgPlotterForm.Hide();
                }
            });
        }
}
}
