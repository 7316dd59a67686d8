/*
 * Exercises XY plot behavior through the surfaces a user or host reaches: axis context menus, the
 * TicFormatStrings drop-down, the drawn chart elements, synthetic mouse drags on the render
 * window, layout settings that react to the instrument's size, and commands sent by name through
 * the container. Most tests connect variables and write one measurement through TestHost. They
 * then read the state back from the plot's axes and from the chart elements that Chart finds.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class PlotTests
{
    /// <summary>
    /// Returns entry subIndex of the drop-down under top-level item index; both casts throw if an
    /// entry is not a ToolStripMenuItem.
    /// </summary>
    static ToolStripMenuItem Item(ToolStrip menu, int index, int subIndex) => (ToolStripMenuItem)((ToolStripMenuItem)menu.Items[index]).DropDownItems[subIndex];

    [Fact]
    public void NewAxisShowsItsScalingModeAndAHandSetRangeSticks()
    {
        using (var host = new TestHost())
        {
            Axis x = host.Plot.XAxis, y = host.Plot.YAxis;
            Assert.Equal(ScalingModeConstants.vixyAxisScalingModeAuto, x.ScalingMode);
            Assert.Equal(ScalingModeConstants.vixyAxisScalingModeAuto, ((IViXYPlotterInstrument)host.Instrument).YAxis.ScalingMode);
            ContextMenuStrip menu = x.GetContextMenu(Point.Empty);
            // Top-level item 1 holds three scaling mode entries, and a new axis in auto mode has
            // only the third one checked.
            Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(i => Item(menu, 1, i).Checked));
            Item(menu, 1, 0).PerformClick();
            Assert.True(Item(x.GetContextMenu(Point.Empty), 1, 0).Checked);
            Assert.Equal(10, x.Max);

            // The Y axis menu's first item starts disabled and is enabled after a measurement has
            // written data.
            Assert.False(y.GetContextMenu(Point.Empty).Items[0].Enabled);
            host.Connect("PlotStickX", "PlotStickY");
            host.ToolState.StartMeasurement();
            // Max is set by hand while the measurement runs, and the written point (1, 2) must not
            // move it away from 50.
            y.Max = 50;
            host.AccessManager.BeginTransmission();
            host.AccessManager.Write(host.Variable("PlotStickX"), 0, 1);
            host.AccessManager.Write(host.Variable("PlotStickY"), 0, 2);
            host.AccessManager.EndTransmission();
            host.ToolState.StopMeasurement();
            Assert.Equal(50, y.Max);
            Assert.True(y.GetContextMenu(Point.Empty).Items[0].Enabled);
        }
    }

    [Fact]
    public void TicFormatDropDownListsEachFormatAndSetsIt()
    {
        using (var host = new TestHost())
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(host.Plot.YAxis)["TicFormatStrings"];
            string[] names = property.Converter.GetStandardValues().Cast<string>().ToArray();
            // Blank names may appear in the list; exactly three distinct non-empty ones must.
            Assert.Equal(3, names.Distinct().Count(n => n.Length > 0));
            // Select is lazy, so ToArray below runs the property sets in list order; the last one
            // leaves the axis on engineering, which the final assert reads from the chart axis
            // style.
            var formats = names.Select(name =>
            {
                property.SetValue(host.Plot.YAxis, name);
                return ((IViXYPlotterInstrument)host.Instrument).YAxis.TicFormat;
            });
            Assert.Equal(new[] { TicFormatConstants.vixyTicFormatNormal, TicFormatConstants.vixyTicFormatExponent, TicFormatConstants.vixyTicFormatEngineering }, formats.ToArray());
            Assert.Equal(LabelFormat.Engineering, Chart.Single<VerticalAxis>(host.Instrument).AxisStyle.LabelFormat);
        }
    }

    [Fact]
    public void AxisLabelShowsTheConnectedVariable()
    {
        using (var host = new TestHost())
        {
            host.Connect("PlotLabelX", "PlotLabelY");
            Assert.Equal("PlotLabelX", Chart.Single<HorizontalAxis>(host.Instrument).AxisStyle.AnnotationText);
            Assert.Equal("PlotLabelY", Chart.Single<VerticalAxis>(host.Instrument).AxisStyle.AnnotationText);
        }
    }

    [Fact]
    public void MouseMovesZoomsAndRescalesThePlotAndTheAxis()
    {
        using (var host = new TestHost())
        {
            host.Connect("PlotZoomX", "PlotZoomY");
            // 100 samples at t = 0 .. 0.99, with x = t and y = 2t.
            host.Measure(TestHost.Times(100), ("PlotZoomX", t => t), ("PlotZoomY", t => 2 * t));
            Control window = host.Instrument.ChildWindow;
            var plot = Chart.Elements(host.Instrument).OfType<ContainerElementPostProcessing>().First(e => e.ChartClient == host.Plot);
            Rectangle area = plot.DataArea, axis = Chart.Single<HorizontalAxis>(host.Instrument).Position;
            // onAxis lies a third of the way down the horizontal axis element, so drags there hit
            // the axis and not the data area.
            Point center = new Point(area.X + area.Width / 2, area.Y + area.Height / 2), onAxis = new Point(center.X, axis.Y + axis.Height / 3);
            Axis x = host.Plot.XAxis;
            double min = x.Min, span = x.Max - x.Min;

            // A left drag in a new plot pans: moving a quarter width to the right lowers Min by
            // more than a tenth of the span and keeps the span within 1e-6.
            Chart.Drag(window, MouseButtons.Left, center, new Point(center.X + area.Width / 4, center.Y));
            Assert.True(x.Min < min - span / 10 && System.Math.Abs(x.Max - x.Min - span) < 1e-6, "move mode pans");
            // A middle click switches from move mode to zoom mode.
            Chart.Drag(window, MouseButtons.Middle, center, center);
            Assert.True(plot.ZoomModeEnabled && !plot.MoveModeEnabled);
            // A zoom-mode drag from the quarter point to the center must shrink the span below 75
            // percent.
            Chart.Drag(window, MouseButtons.Left, new Point(area.X + area.Width / 4, area.Y + area.Height / 4), center);
            Assert.True(x.Max - x.Min < span * 0.75, "zoom mode zooms in");
            // A double click (clicks = 2) brings Min back to its starting value within six digits.
            Chart.Drag(window, MouseButtons.Left, center, center, 2);
            Assert.Equal(min, x.Min, 6);

            // Items[4] is recorded here so that the middle double click on the axis below can be
            // seen to change its text.
            string moveItem = x.GetContextMenu(Point.Empty).Items[4].Text;
            Chart.Drag(window, MouseButtons.Left, onAxis, new Point(onAxis.X + 40, onAxis.Y));
            Assert.NotEqual(min, x.Min);
            Chart.Drag(window, MouseButtons.Left, onAxis, onAxis, 2);
            Assert.Equal(min, x.Min, 6);
            Chart.Drag(window, MouseButtons.Middle, onAxis, onAxis, 2);
            Assert.NotEqual(moveItem, x.GetContextMenu(Point.Empty).Items[4].Text);
        }
    }

    [Fact]
    public void GridAndMinorTicsFollowTheProperties()
    {
        using (var host = new TestHost())
        {
            ChartGrid grid = Chart.Single<ChartGrid>(host.Instrument);
            Assert.True(grid.Enabled);
            host.Instrument.GridEnabled = false;
            Assert.False(grid.Enabled);
            // A MinorTics value of 2 shows up as a MinorTicCount of 3 on the chart axis.
            host.Instrument.MinorTics = 2;
            Assert.Equal(3, Chart.Single<HorizontalAxis>(host.Instrument).AxisStyle.MinorTicCount);
        }
    }

    [Fact]
    public void LayoutSettingsHideTheirPartsAndAutoHideFollowsTheSize()
    {
        using (var host = new TestHost())
        {
            AxisStyle style = Chart.Single<HorizontalAxis>(host.Instrument).AxisStyle;
            // At 100 by 100, auto hide hides labels, scale, annotation and curve symbols; at 400
            // by 400 all of them return.
            host.Container.SetInstrumentExtent(host.Instrument, new Rectangle(0, 0, 100, 100));
            Assert.False(style.DrawLabels || style.DrawScale || style.DrawAnnotation || host.Plot.SymbolView.Visible);
            host.Container.SetInstrumentExtent(host.Instrument, new Rectangle(0, 0, 400, 400));
            Assert.True(style.DrawLabels && style.DrawScale && style.DrawAnnotation && host.Plot.SymbolView.Visible);
            // The extent the host passes decides (152 high), not the chart inside the border (148).
            host.Container.SetInstrumentExtent(host.Instrument, new Rectangle(0, 0, 400, 152));
            Assert.True(style.DrawAnnotation);

            // With auto hide off, each flag acts alone: labels and symbols go, and the scale that
            // was not switched off stays.
            host.Plot.LayoutSettings.AutoHideEnabled = false;
            host.Plot.LayoutSettings.AxisLabelsVisible = false;
            host.Plot.LayoutSettings.CurveSymbolsVisible = false;
            Assert.False(style.DrawLabels || host.Plot.SymbolView.Visible);
            Assert.True(style.DrawScale);
        }
    }

    [Fact]
    public void PlotterCommandsReachTheInstrumentThroughTheContainer()
    {
        using (var host = new TestHost())
        {
            // Four names connect as two X, Y pairs, giving two curves; only the first pair then
            // gets data.
            host.Connect("PlotCmdX1", "PlotCmdY1", "PlotCmdX2", "PlotCmdY2");
            host.Measure(TestHost.Times(10), ("PlotCmdX1", t => t), ("PlotCmdY1", t => t));
            host.Instrument.Select();
            CurveManager curves = host.Plot.Curves;
            Curve last = curves.ActiveCurve;
            // Prefixes the command name and returns whether the container carried the command out.
            bool Run(string name) => host.Container.ExecuteCommand("Visualization.XyPlotter." + name);

            // With two curves, PreviousCurve and ActivateNextCurve step away from the active curve
            // and back to it.
            Assert.True(Run("PreviousCurve") && curves.ActiveCurve != last);
            Assert.True(Run("ActivateNextCurve") && curves.ActiveCurve == last);
            // EnableCurve and EnableGrid toggle, so the enabled curve and grid both end up off.
            Assert.True(Run("EnableCurve") && !last.Enabled);
            Assert.True(Run("EnableGrid") && !host.Instrument.GridEnabled);
            Assert.True(Run("EnableCursor") && host.Plot.DataCursor.CursorEnabled);
            host.Plot.XAxis.Max = 100;
            // Rescale pulls a hand-set Max of 100 back down to the data, whose x values end at
            // 0.09.
            Assert.True(Run("Rescale") && host.Plot.XAxis.Max < 100);
            Assert.True(Run("RemoveCurve") && curves.Count() == 1);
            Assert.False(Run("Unknown"));
            // Removes the last curve, so the next RemoveCurve finds nothing and reports false.
            Run("RemoveCurve");
            Assert.False(Run("RemoveCurve"));
        }
    }
}
