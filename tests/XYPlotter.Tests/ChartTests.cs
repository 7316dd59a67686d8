/*
 * Checks the plotter's chart from the outside. Each test builds a TestHost, filled through
 * Measured when data is needed, and drives the render window with Chart's simulated mouse calls.
 * It then reads the chart elements back through Chart.Elements and compares them with the
 * plug-in's own objects. Pixel and menu checks show the form first so the window has a size and
 * paints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

/// <summary>The stand-in chart library as the plug-in drives it: painting, scaling, mouse, hit testing, data cursor.</summary>
public class ChartTests
{
    /// <summary>
    /// Takes the first chart element of type T; First throws when the instrument has none, which
    /// fails the test.
    /// </summary>
    static T Element<T>(TestHost host) => Chart.Elements(host.Instrument).OfType<T>().First();

    /// <summary>
    /// Integer halves round down, so a 101 pixel wide rectangle gives X + 50.
    /// </summary>
    static Point Center(Rectangle r) => new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

    /// <summary>Curve x = 2t, y = sin(2t) for t = 0..1.99 under the given variable prefix.</summary>
    static TestHost Measured(string prefix)
    {
        var host = new TestHost();
        host.Connect(prefix + "X", prefix + "Y");
        // Each tuple pairs a variable name with the function of t that gives its value at each
        // time.
        host.Measure(TestHost.Times(200), (prefix + "X", t => 2 * t), (prefix + "Y", t => Math.Sin(2 * t)));
        return host;
    }

    [Fact]
    public void MeasuredDataScalesTheAxesWithAMargin()
    {
        using (TestHost host = Measured("Scale"))
        {
            // Percentage scaling, the mode new axes are made in: the data range (x 0..3.98) with 10 % margin.
            Assert.Equal(-0.398, host.Plot.XAxis.Min, 6);
            // The x range is 3.98, so the margin is 0.398 at each end: 0 - 0.398 = -0.398 and 3.98
            // + 0.398 = 4.378.
            Assert.Equal(4.378, host.Plot.XAxis.Max, 6);
        }
    }

    [Fact]
    public void ExtendedScalingOnlyGrowsAndFixedRescalesToItsRange()
    {
        using (TestHost host = Measured("Mode"))
        {
            XAxis axis = host.Plot.XAxis;
            axis.ScalingMode = torneTec.Common.Automation.Enums.ScalingModeConstants.vixyAxisScalingModeExtended;
            // In extended mode the axis fits the data seen so far with no margin, so its maximum
            // is the largest x, 3.98.
            Assert.Equal(3.98, axis.Max, 6);
            host.Measure(TestHost.Times(50), ("ModeX", t => 2 * t + 1), ("ModeY", t => 0));
            Assert.Equal(0, axis.Min, 6);
            // Extended mode keeps the earlier range even after new data arrives; neither end
            // shrinks to the new points.
            Assert.Equal(3.98, axis.Max, 6);

            axis.ScalingMode = torneTec.Common.Automation.Enums.ScalingModeConstants.vixyAxisScalingModeFixed;
            axis.Min = -1;
            axis.Max = 9;
            var chartAxis = Element<HorizontalAxis>(host);
            Point onAxis = Center(chartAxis.Position);
            Chart.Drag(host.Instrument.ChildWindow, MouseButtons.Left, onAxis, new Point(onAxis.X + 40, onAxis.Y));
            // Dragging along a fixed axis moves the view, here 40 pixels to the right, which pulls
            // the minimum below -1.5.
            Assert.True(chartAxis.MinValue < -1.5);
            // The last argument 2 marks a double click, which puts the fixed axis back to its set
            // range of -1 to 9.
            Chart.Mouse(host.Instrument.ChildWindow, "Down", MouseButtons.Left, onAxis, 2);
            Chart.Mouse(host.Instrument.ChildWindow, "Up", MouseButtons.Left, onAxis, 2);
            Assert.Equal(new[] { -1.0, 9.0 }, new[] { chartAxis.MinValue, chartAxis.MaxValue });
        }
    }

    /// <summary>The context menus open now (found through the toolstrips WinForms keeps).</summary>
    static ContextMenuStrip[] OpenMenus() =>
        ((List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            .Select(r => r.Target).OfType<ContextMenuStrip>().Where(m => m.Visible).ToArray();

    [Fact]
    public void StartedInstrumentPaintsItsAxesAndRightClicksOpenTheAxisAndPlotMenus()
    {
        using (var host = new TestHost())
        {
            host.Form.Show();
            var window = (RenderWindow)host.Instrument.ChildWindow;
            var xAxis = Element<HorizontalAxis>(host);
            var yAxis = Element<VerticalAxis>(host);
            using (var bitmap = new Bitmap(window.Width, window.Height))
            {
                window.DrawToBitmap(bitmap, new Rectangle(Point.Empty, window.Size));
                bool Dark(int x, int y) => bitmap.GetPixel(x, y).GetBrightness() < 0.3;
                // Every pixel along the top edge of the x axis, 10 pixels in from each end, must
                // have a brightness below 0.3 so that it counts as drawn.
                Assert.All(Enumerable.Range(xAxis.Position.Left + 10, xAxis.Position.Width - 20), x => Assert.True(Dark(x, xAxis.Position.Top)));
                Assert.All(Enumerable.Range(yAxis.Position.Top + 10, yAxis.Position.Height - 20), y => Assert.True(Dark(yAxis.Position.Right - 1, y)));
            }

            Point onAxis = Center(xAxis.Position);
            Cursor.Position = window.PointToScreen(onAxis);
            Chart.Mouse(host.Instrument.ChildWindow, "Down", MouseButtons.Right, onAxis);
            Chart.Mouse(host.Instrument.ChildWindow, "Up", MouseButtons.Right, onAxis);
            ContextMenuStrip axisMenu = Assert.Single(OpenMenus());
            // The shown menu must list the same item texts, in the same order, as the menu XAxis
            // builds for that point.
            Assert.Equal(host.Plot.XAxis.GetContextMenu(onAxis).Items.Cast<ToolStripItem>().Select(i => i.Text), axisMenu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            axisMenu.Close();
            Assert.True(host.Container.AllowContextMenu);

            Point inPlot = new Point(onAxis.X, yAxis.Position.Top + 20);
            Cursor.Position = window.PointToScreen(inPlot);
            Chart.Mouse(host.Instrument.ChildWindow, "Down", MouseButtons.Right, inPlot);
            Chart.Mouse(host.Instrument.ChildWindow, "Up", MouseButtons.Right, inPlot);
            ContextMenuStrip plotMenu = Assert.Single(OpenMenus());
            // Superset lets the shown plot menu leave out items of the plug-in's menu, but it may
            // show none that the plug-in's menu lacks.
            Assert.Superset(new HashSet<string>(host.Plot.GetContextMenu(inPlot).Items.Cast<ToolStripItem>().Select(i => i.Text)), new HashSet<string>(plotMenu.Items.Cast<ToolStripItem>().Select(i => i.Text)));
            plotMenu.Close();
        }
    }

    [Fact]
    public void DataCursorReadsTheNearestPointOfTheActiveCurve()
    {
        using (TestHost host = Measured("Cursor"))
        {
            ChartDataCursor cursor = Element<ContainerElementPostProcessing>(host).DataCursor;
            // The readout stays empty until the single cursor is switched on, which gives exactly
            // one entry.
            Assert.Empty(cursor.Readout);
            host.Plot.DataCursor.SingleCursorEnabled = true;
            Assert.Single(cursor.Readout);

            var xAxis = Element<HorizontalAxis>(host);
            var yAxis = Element<VerticalAxis>(host);
            // The drag starts on the cursor's current point, turned from axis values into pixels,
            // so the press lands on the cursor itself.
            Point start = new Point((int)xAxis.AxisPositionToPixelPosition(cursor.Readout[0].X), (int)yAxis.AxisPositionToPixelPosition(cursor.Readout[0].Y));
            Chart.Drag(host.Instrument.ChildWindow, MouseButtons.Left, start, new Point((int)xAxis.AxisPositionToPixelPosition(3), (int)yAxis.AxisPositionToPixelPosition(Math.Sin(3))));
            // One decimal place is checked, because the cursor snaps to the nearest sample and
            // pixel rounding moves it slightly.
            Assert.Equal(3, cursor.Readout[0].X, 1);
            Assert.Equal(Math.Sin(3), cursor.Readout[0].Y, 1);
            Assert.Contains(cursor.InfoLines, line => line.StartsWith("X = "));

            host.Plot.DataCursor.DeltaCursorEnabled = true;
            // Switching on the delta cursor adds a second readout, and the last info line then
            // gives the difference as "dX = ".
            Assert.Equal(2, cursor.Readout.Length);
            Assert.StartsWith("dX = ", cursor.InfoLines.Last());
        }
    }
}
