using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DormeVex.Data;
using DormeVex.Forms;
using DormeVex.Forms.Graph;
using Xunit;
using static DormeVex.Tests.AppFixture;

namespace DormeVex.Tests
{
    // The oscilloscope: PlotterForm with its Plotter, the Channels dialog (PlotterSettings), the
    // zoom, the .osz/CSV files, the multimeter and live runs against the device stand-in, each as
    // the program joins them.
    [Collection("App")]
    public class PlotterTests
    {
        /// <summary>
        /// Appending the process id gives each test process its own device path, e.g. process 4711
        /// gives /dev/ttyUSB54711.
        /// </summary>
        private static readonly string Tty = "/dev/ttyUSB5" + Process.GetCurrentProcess().Id;
        private readonly AppFixture app;
        public PlotterTests(AppFixture fixture) { app = fixture; }

        /// <summary>
        /// Read from the fixture's data on each use, so all tests work on the one plotter form the
        /// application holds.
        /// </summary>
        private PlotterForm Pf { get { return app.Data.dlgPlotterForm; } }

        // Fills the visible channels with a ramp of n points 10 ms apart, as a stopped record.
        private void Record(int n)
        {
            Plotter p = Pf.plotter;
            // Reset drops the previous record, and Start comes before any value is set, so the
            // values below become points of this record.
            p.Reset();
            p.Start();
            for (int t = 0; t < n; t++)
            {
                for (int k = 0; k < p.Channels.Count; k++)
                {
                    // Disabled channels are skipped and get no points from this record.
                    if (!p.Channels[k].Enabled) continue;
                    p.Channels[k].TotalTimeElapsed = t * 10;
                    // Values cycle through 0..6, shifted by the channel index, e.g. channel 1 at t
                    // = 9 gets 9 % 7 + 1 = 3. With n = 50 the last point lies at 490 ms.
                    p.Channels[k].CurrentValue = t % 7 + k;
                }
            }
            // Stopped, so the save, zoom and channel tests see a finished record.
            p.Stop();
        }

        [Fact]
        public void SimulatedTimerCyclesDrawTheSawToothAndStopKeepsItWithTheScrollBar()
        {
            // Simulate is shared fixture state, so the finally block puts it back.
            bool simulate = app.Data.Simulate;
            try
            {
                // The timer cycles of a simulated run, called here from this thread as the timer
                // thread calls them (the start itself would ask for the simulated device).
                app.Ui(() => { app.Data.Simulate = true; Pf.Show(); Pf.plotter.Reset(); Pf.plotter.Start(); });
                for (int i = 0; i < 30; i++)
                {
                    // Each call is one timer cycle, adding one point to channel 0, so 30 calls
                    // give the 30 points checked below.
                    Call(Pf, "plotterTimer_Elapsed", null, null);
                    // The pause lets time pass between cycles. The check below needs at least 15
                    // ms per point, e.g. point 10 at an X of 150 or more.
                    Thread.Sleep(20);
                }
                app.Ui(() =>
                {
                    // Stopping through the button handler, as the user does, must keep the points
                    // the cycles drew.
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
                    // 200 ms is shorter than the span of the 30 points, which is at least 29 × 15
                    // = 435 ms, so SetHScrollBar must show the bar.
                    p.SetHScrollBar();
                    Assert.True(Field<HScrollBar>(p, "hScrollBar").Visible);
                });
            }
            finally { app.Ui(() => { app.Data.Simulate = simulate; Pf.Hide(); }); }
        }

        [Fact]
        public void OszSavedIsReadBackWithTheSameCurvesAndCsvHasTheChannels()
        {
            // These are fixed names in the temp directory, overwritten on each run. The CSV takes
            // the same name with its own extension.
            string osz = Path.Combine(Path.GetTempPath(), "plotter_test.osz");
            string csv = Path.ChangeExtension(osz, ".csv");
            app.Ui(() =>
            {
                Record(50);
                Plotter p = Pf.plotter;
                int k = p.ActiveChannelIndex;
                // The Y of point 10 is kept, to compare once the file is read back.
                float y10 = ((HcsPoints)p.Channels[k].Points[10]).Y;
                Call(Pf, "WritePlotterFile", osz);
                // WritePlotterFile writes CSV only while the private saveCSVFile flag is set. It
                // is set by reflection here and cleared in finally, so later saves write .osz
                // again.
                typeof(PlotterForm).GetField("saveCSVFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Pf, true);
                try { Call(Pf, "WritePlotterFile", csv); }
                finally { typeof(PlotterForm).GetField("saveCSVFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Pf, false); }
                // Reset empties the plotter, so the checks below can only pass on what
                // ReadPlotterFile loads.
                p.Reset();

                Pf.ReadPlotterFile(osz, false);
                Assert.Equal(50, p.Channels[k].Points.Count);
                Assert.Equal(y10, ((HcsPoints)p.Channels[k].Points[10]).Y);
                Assert.True(p.CompressedMode);
                // The span of the file's 50 points, 49 steps of 10 ms, comes back as the X range.
                Assert.Equal(490, (int)p.XRange.TotalMilliseconds);
                Assert.Equal(Plotter.PlotterState.Stopped, p.CurrentState);
            });
            string[] lines = File.ReadAllLines(csv);
            // The header holds a timestamp column and a milliseconds column, then the channel
            // names, separated by semicolons.
            Assert.StartsWith("Timestamp;Milliseconds;" + app.Data.ChannelItems[0].name, lines[0]);
            // Three lines that are not data, plus one line per point of the 50-point record.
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
                    // The handler is called directly, and it must carry the changed visibility to
                    // both the plotter channel and the Y-axis legend.
                    Pf.plotterSettings.PlotterSettings_CheckedChanged(null, null);
                    Assert.True(Pf.plotter.Channels[1].Enabled);
                    // The legend label used is the one at the item's position among the visible Y
                    // channels.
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
        public void EditChannelOkRescalesAndCancelKeepsAndBothReturnToTheChannelsDialog()
        {
            ChannelItem item = app.Data.ChannelItems[0];
            double output = item.output;
            // Stays true only if the Channels dialog is enabled again after each of the two Edit
            // clicks, that is, the editor hands control back both times.
            bool usable = false;
            app.Ui(() => Record(20));
            try
            {
                // Channels, then Edit channel twice: OK with the output doubled, Cancel with another one
                app.UiAnswering(() => Call(Pf, "MI_Channels_Click", null, EventArgs.Empty),
                    channels => channels.BeginInvoke((Action)(() =>
                    {
                        // Two rounds, one for each of the two editor answers given after the
                        // dialog's own.
                        for (int i = 0; i < 2; i++)
                        {
                            Field<ListView>(channels, "lVChannels").Items[0].Selected = true;
                            Field<Button>(channels, "btnEdit").PerformClick();
                            // After the first round it takes the dialog's state. After the second
                            // it stays true only if it already was and the dialog is enabled
                            // again.
                            usable = (i == 0 || usable) && channels.Enabled;
                        }
                        // Cancel closes the Channels dialog once both edits are done, which ends
                        // the modal call started by MI_Channels_Click.
                        channels.DialogResult = DialogResult.Cancel;
                    })),
                    edit => { Field<TextBox>(edit, "tbAusgang").Text = (item.input * 2).ToString(); Field<Button>(edit, "btnOK").PerformClick(); },
                    edit => { Field<TextBox>(edit, "tbAusgang").Text = "1"; Field<Button>(edit, "btnCancel").PerformClick(); });
                Assert.True(usable);
                // OK stored the doubled output. The later Cancel, with 1 typed, did not change it.
                Assert.Equal(item.input * 2, item.output);
                app.Ui(() =>
                {
                    HcsPoints point = (HcsPoints)Pf.plotter.Channels[0].Points[3];
                    // The recorded point is rescaled with the new factor. With output = 2 × input,
                    // its Y is twice its DeviceValue to three decimals.
                    Assert.Equal(2 * point.DeviceValue, point.Y, 3);
                });
            }
            finally { app.Ui(() => { item.output = output; Pf.plotterSettings.FillChannelList(false); }); }
        }

        [Fact]
        public void ZoomInHalvesTimeAndAxesAndZoomBackRestoresThem()
        {
            app.Ui(() =>
            {
                Record(300);
                Plotter p = Pf.plotter;
                // The zoom acts on the Y axis of the active channel, which is reached through that
                // channel's item.
                YAxisItem axis = app.Data.axisItems[app.Data.ChannelItems[p.ActiveChannelIndex].yAxis];
                double min = axis.min, max = axis.max;
                TimeSpan range = p.XRange;
                Call(Pf, "btnZoomPositiv_Click", null, EventArgs.Empty);
                Assert.Equal(range.TotalMilliseconds / 2, p.XRange.TotalMilliseconds, 0);
                Assert.Equal((max - min) / 2, axis.max - axis.min, 6);
                Assert.False(axis.zoomVirgin);
                // The plotter channel's maximum follows the axis maximum, narrowed to float.
                Assert.Equal((float)axis.max, p.Channels[p.ActiveChannelIndex].MaximumValue);
                Call(Pf, "btnZoomNegativ_Click", null, EventArgs.Empty);
                // Two zoom-outs from the halved span give ½ × 2 × 2 = 2 times the first span.
                Call(Pf, "btnZoomNegativ_Click", null, EventArgs.Empty);
                Assert.Equal((max - min) * 2, axis.max - axis.min, 6);
                // Zoom off puts back the first time window and axis limits, and marks the axis as
                // not zoomed.
                Call(Pf, "btnZoomAus_Click", null, EventArgs.Empty);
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
                // DuplicateAxis returns the index of the copy, and the copy starts with no
                // channels.
                int copy = s.DuplicateAxis(used);
                Assert.Equal(n + 1, app.Data.axisItems.Length);
                Assert.Equal(app.Data.axisItems[used].unit, app.Data.axisItems[copy].unit);
                Assert.Equal("", s.AxisChannels(copy));
                // The digital channels follow their axis when the copy goes in before it.
                Assert.Equal(Constants.DigitalAxisName, app.Data.axisItems[last.yAxis].AxisName);
                // An axis in use stays.
                Assert.False(s.DeleteAxis(used));
                // The unused copy can be removed, which brings the axis count back to n.
                Assert.True(s.DeleteAxis(copy));
                Assert.Equal(n, app.Data.axisItems.Length);
                // After the delete, the last channel's axis index still leads to the axis that
                // lists it.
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
                // The limit is shared configuration and is restored in finally.
                int limit = app.Data.OsziChannelLimit;
                try
                {
                    // All channels are made visible, so CheckForMaximum has more than the limit to
                    // cut.
                    for (int i = 0; i < items.Length; i++) { old[i] = items[i].visible; items[i].visible = true; }
                    app.Data.OsziChannelLimit = 2;
                    Pf.plotterSettings.CheckForMaximum();
                    // From the bottom: the digital signals (one channel together) go first, then
                    // the analog channels, until two are left.
                    Assert.True(items[0].visible && items[1].visible);
                    for (int i = 2; i < items.Length; i++) Assert.False(items[i].visible);
                    // The deselection also reaches the plotter, where channel 2 is no longer
                    // enabled.
                    Assert.False(Pf.plotter.Channels[2].Enabled);
                }
                finally
                {
                    app.Data.OsziChannelLimit = limit;
                    for (int i = 0; i < items.Length; i++) items[i].visible = old[i];
                    // Runs after the old visibility is back, so the Channels dialog and the
                    // plotter show the earlier selection.
                    Pf.plotterSettings.FillChannelList(false);
                }
            });
        }

        [Fact]
        public void MultimeterShowsTheValueWithTheAxisDecimalsAndUnit()
        {
            app.Ui(() =>
            {
                // The multimeter is shown before UpdateDigitalDisplay writes into its first
                // display, and hidden again in finally.
                app.Form.DigitalDisplayShow();
                try
                {
                    YAxisItem axis = app.Data.axisItems[app.Data.ChannelItems[0].yAxis];
                    Pf.UpdateDigitalDisplay(0, 0, 3.14159);
                    // The expected text uses the axis's decimals, e.g. with 2 decimals it is 3.14.
                    string expected = string.Format("{0:F" + axis.decimals + "}", 3.14159);
                    Control.ControlCollection parts = Pf.digitalDisplay.Display1.Controls;
                    // Value and unit may sit in either of the display's first two controls, so
                    // both places are accepted.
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
                Call(Pf, "WritePlotterFile", osz);
                // A .dao parameter file with the same base name is written beside the .osz for the
                // second instance to load.
                app.Data.m_Param.WriteData(Path.ChangeExtension(osz, ".dao"), app.Data.AktKonfig.selectedKonfig, app.Data.AktKonfig.selectedKonfig);
                // A second application is built with the .osz path as its argument, as the command
                // line passes it, and is disposed at the end of the block.
                using (ZENMEZOAppl second = new ZENMEZOAppl(osz))
                {
                    CData data = Field<CData>(second, "cData");
                    Assert.True(data.dlgPlotterForm.Visible);
                    Assert.Equal(20, data.dlgPlotterForm.plotter.Channels[k].Points.Count);
                    // Hidden before the second instance is disposed.
                    data.dlgPlotterForm.Hide();
                }
            });
        }

        // Starts a live run at the sample time, as the user does (Start asks before it clears a record).
        private void StartLive(int sampleTime)
        {
            // The sample time goes through the up-down control, so Start reads it the way the user
            // sets it.
            app.UiAnswering(() => { Pf.speedUpDown.Value = sampleTime; Pf.buttonStart.PerformClick(); }, Press(DialogResult.OK));
        }

        // Lets a live run go on for the time, with busy threads as other programs load the machine
        // (a late pool thread lets timer cycles overlap), and gives the share of the time (in %) in
        // which more than one timer cycle ran.
        private int RunLive(int ms)
        {
            int samples = 0, overlaps = 0;
            bool busy = true;
            // Two spinning background threads per processor keep the machine loaded until the flag
            // is cleared in finally.
            for (int i = 0; i < 2 * Environment.ProcessorCount; i++)
                new Thread(() => { while (Volatile.Read(ref busy)) { } }) { IsBackground = true }.Start();
            try
            {
                // Samples about once a millisecond. A timerBusy above 1 means a second cycle
                // entered while one was still running.
                for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(1), samples++)
                    if (Field<int>(Pf, "timerBusy") > 1) overlaps++;
            }
            finally { Volatile.Write(ref busy, false); }
            // Integer percentage, e.g. 30 overlaps in 6000 samples gives 3000 / 6000 = 0. For any
            // positive ms the loop takes at least one sample.
            return 100 * overlaps / samples;
        }

        private void WithLiveOscilloscope(Action run)
        {
            using (new StandIn(app, Tty, "--app 0"))
            {
                app.UiAnswering(() => Call(app.Form, "MI_Upload_Click", null, EventArgs.Empty));
                app.Ui(() => Call(app.Form, "StartStopOszi"));
                try { run(); }
                finally { app.Ui(() => { Pf.buttonStop_Click(null, null); Call(app.Form, "StartStopOszi"); }); }
            }
        }

        [Fact]
        public void LiveRunAfterStopAndStartRunsOneTimerCycleAtATime()
        {
            WithLiveOscilloscope(() =>
            {
                // Cleared, so the last check shows the run set startDate to today.
                app.Ui(() => app.Data.startDate = default(DateTime));
                StartLive(20);
                // The overlap share of this first run is not checked; the run only has to happen
                // before the Stop.
                RunLive(1000);
                app.Ui(() => Pf.buttonStop_Click(null, null));
                StartLive(20);
                // After Stop and Start, at most 1 % of a 6 s loaded run may show overlapping
                // cycles.
                Assert.InRange(RunLive(6000), 0, 1);
                app.Ui(() =>
                {
                    // A single handler on the timer shows that Start after Stop did not add a
                    // second one.
                    Assert.Single(Field<Delegate>(Pf.plotterTimer, "onIntervalElapsed").GetInvocationList());
                    Assert.Equal(Plotter.PlotterState.Running, Pf.plotter.CurrentState);
                    Assert.True(Pf.plotter.ActiveChannel.Points.Count > 100);
                    Assert.Equal(DateTime.Today, app.Data.startDate.Date);
                });
            });
        }

        [Fact]
        public void LiveRunAtASampleTimeOfHalfASecondGoesOnAndPlotsTheTemperatureAsTheMonitorShowsIt()
        {
            WithLiveOscilloscope(() =>
            {
                app.Ui(() => app.Form.DigitalDisplayShow());
                try
                {
                    // A half-second sample time over 3 s allows about six cycles, of which at
                    // least four must have plotted.
                    StartLive(500);
                    Thread.Sleep(3000);
                    app.Ui(() =>
                    {
                        Assert.Equal(Plotter.PlotterState.Running, Pf.plotter.CurrentState);
                        Assert.True(Pf.plotter.ActiveChannel.Points.Count >= 4);
                        Pf.buttonStop_Click(null, null);
                    });
                    Thread.Sleep(1000);
                    app.Ui(() =>
                    {
                        // D1.04 (format 40, 0 … 100 °C) is plotted and shown in the multimeter as
                        // the monitor shows it: the device's whole number, not a tenth of it.
                        int k = Array.FindIndex(app.Data.ChannelItems, c => c.name.StartsWith("D1.04"));
                        Hashtable points = Pf.plotter.Channels[k].Points;
                        // Hashtable values come in no fixed order. Only their set matters for the
                        // checks below.
                        float[] plotted = points.Values.Cast<HcsPoints>().Select(p => p.Y).ToArray();
                        Assert.All(plotted, y => Assert.Equal(Math.Round(y), y, 3));
                        // A maximum above 10.5 cannot come from a tenth of a 0 … 100 value, which
                        // stays at 10 or below.
                        Assert.InRange(plotted.Max(), 10.5, 100);
                        // The point keyed Count - 1, formatted with its axis's decimals, is the
                        // text the fourth display must show.
                        string shown = string.Format("{0:F" + app.Data.axisItems[app.Data.ChannelItems[k].yAxis].decimals + "}", ((HcsPoints)points[points.Count - 1]).Y);
                        Assert.Equal(shown, Pf.digitalDisplay.Display4.Controls[0].Text);
                    });
                }
                finally { app.Ui(() => app.Form.DigitalDisplayHide()); }
            });
        }
}
}
