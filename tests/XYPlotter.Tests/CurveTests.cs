/*
 * Drives curves of a hosted plotter the way a user would and checks the chart elements that follow
 * each curve. Routes covered: context-menu items, curve properties, deletion, colour choice,
 * keyboard commands, legend clicks and drops, logging, and the data cursor. Small helpers find a
 * curve's chart signal or legend icon, and walk its context menu by item text. Most tests first
 * call host.Connect to make curves from variable names taken in X/Y pairs, then write values with
 * host.Measure.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class CurveTests
{
    /// <summary>
    /// The curve's chart elements are looked up by their ChartClient. FirstOrDefault returns null
    /// when the element is gone, which the deletion tests use to show that an element was removed.
    /// </summary>
    static T Element<T>(TestHost host, Curve curve) where T : BaseElement =>
        Chart.Elements(host.Instrument).OfType<T>().FirstOrDefault(e => e.ChartClient == curve);

    static ChartSignal Signal(TestHost host, Curve curve) => Element<ChartSignal>(host, curve);

    static IconElement Icon(TestHost host, Curve curve) => Element<IconElement>(host, curve);

    /// <summary>
    /// Walks a context-menu path by item text, one level per string, descending into each found
    /// item's drop-down. First throws if any text is missing, so a renamed menu entry makes the
    /// test fail here.
    /// </summary>
    static ToolStripMenuItem Item(Curve curve, params string[] path)
    {
        // A fresh menu is built on every call, so Checked marks read after a click show the
        // curve's current state.
        ToolStripItemCollection items = curve.GetContextMenu(Point.Empty).Items;
        ToolStripMenuItem item = null;
        foreach (string text in path)
        {
            item = items.OfType<ToolStripMenuItem>().First(i => i.Text == text);
            items = item.DropDownItems;
        }
        return item;
    }

    [Fact]
    public void ContextMenuAndPropertiesChangeTheCurve()
    {
        using (var host = new TestHost())
        {
            host.Connect("cm_x", "cm_y");
            Curve curve = host.Plot.Curves.ActiveCurve;
            ChartSignal signal = Signal(host, curve);
            // Each click reopens the menu through Item, so the three changes are made
            // independently of each other.
            Item(curve, "Line style", "None").PerformClick();
            Item(curve, "Point style", "Star").PerformClick();
            Item(curve, "Y variable", "Converted").PerformClick();
            Assert.Equal(SignalLineStyle.None, signal.LineStyle);
            Assert.Equal(SignalPointStyle.Star, signal.PointStyle);
            // The checked marks are read from a newly built menu, so they come from the curve
            // state and not from the clicked item.
            Assert.True(Item(curve, "Point style", "Star").Checked);
            Assert.True(Item(curve, "Y variable", "Converted").Checked);
            Assert.Equal(ValueConversionMode.ConvertedMode, curve.YVariable.VariableManager.ValueConversionMode);
            // No raster item was clicked, so Periodic is the checked default.
            Assert.True(Item(curve, "Raster", "Periodic").Checked);

            // Out-of-range values: the assertion below expects a line width of 99 to show as 50
            // and a point size of 0 to show as 1.
            curve.LineWidth = 99;
            curve.PointSize = 0;
            curve.Color = Color.Red;
            curve.Enabled = false;
            // The colour reaches both the signal and the legend icon image. Disabling the curve
            // reaches the signal.
            Assert.Equal(new object[] { 50, 1, Color.Red, Color.Red, false }, new object[] { signal.LineWidth, signal.PointSize, signal.Color, Icon(host, curve).BaseStyle.Image.ImageColor, signal.Enabled });
            // The curve is enabled again before the point-limit check.
            curve.Enabled = true;

            // With the limit on and set to 5, twenty measured samples must leave only 5 points in
            // the signal.
            curve.LimitCurvePoints = true;
            curve.LimitCurvePointCount = 5;
            host.Measure(TestHost.Times(20), ("cm_x", t => t), ("cm_y", t => 2 * t));
            Assert.Equal(5, signal.PointCount);
        }
    }

    [Fact]
    public void DeleteRemovesCurveIconAndActivatesThePreviousOne()
    {
        using (var host = new TestHost())
        {
            // Six names make three curves, taken as X/Y pairs in order.
            host.Connect("del_x1", "del_y1", "del_x2", "del_y2", "del_x3", "del_y3");
            Curve[] curves = host.Plot.Curves.ToArray();
            Assert.Equal(3, curves.Length);
            // Deleting the last curve must remove both its legend icon and its signal from the
            // chart.
            Item(curves[2], "Delete curve").PerformClick();
            Assert.Null(Icon(host, curves[2]));
            Assert.Null(Signal(host, curves[2]));
            // The curve before the deleted one becomes active and selected, and the navigator list
            // shrinks from 3 to 2 entries.
            Assert.Same(curves[1], host.Plot.Curves.ActiveCurve);
            Assert.Same(curves[1], host.Instrument.SelectedElement);
            Assert.Equal(2, ((INavigatorInfosAccess)host.Plot.Curves).NavigatorInfos.Count);
        }
    }

    [Fact]
    public void DeletingTheLastCurveClearsSelectionAndRestartsColours()
    {
        using (var host = new TestHost())
        {
            // The first curve's colour is remembered, to check that the colour sequence starts
            // again once no curve is left.
            Color first = host.Plot.Curves.AddCurve().Color;
            host.Plot.Curves.AddCurve().Delete();
            // With the second curve gone, this deletes the only remaining curve. Afterwards
            // nothing is active or selected, and no signal is left.
            host.Plot.Curves.ActiveCurve.Delete();
            Assert.Null(host.Plot.Curves.ActiveCurve);
            Assert.Null(host.Instrument.SelectedElement);
            Assert.Empty(Chart.Elements(host.Instrument).OfType<ChartSignal>());
            // An empty plot hands out the first colour again.
            Assert.Equal(first, host.Plot.Curves.AddCurve().Color);
        }
    }

    [Fact]
    public void NewCurveSkipsTheBackgroundColour()
    {
        using (var host = new TestHost())
        {
            Color first = host.Plot.Curves.AddCurve().Color;
            host.Plot.Curves.ActiveCurve.Delete();
            // Custom colours must be on for the background colour to take effect.
            host.Instrument.UseCustomColors = true;
            host.Instrument.Background.Color = first;
            // The background now has the first palette colour, so a new curve must get a different
            // one, or it would not be visible.
            Assert.NotEqual(first, host.Plot.Curves.AddCurve().Color);
        }
    }

    [Fact]
    public void SwitchXYSwapsTheVariables()
    {
        using (var host = new TestHost())
        {
            host.Connect("sw_x", "sw_y");
            Curve curve = host.Plot.Curves.ActiveCurve;
            // After the swap, X is driven by sw_y and Y by sw_x.
            Item(curve, "Swap X and Y variables").PerformClick();
            Assert.Equal("sw_y", curve.XVariable.VariableManager.MainVariable.GetVariableInfo().Name);
            Assert.Equal("sw_x", curve.YVariable.VariableManager.MainVariable.GetVariableInfo().Name);
            host.Measure(TestHost.Times(3), ("sw_x", t => t), ("sw_y", t => 10 * t));
            // X now follows sw_y = 10·t, so at the third sample (t = 0.02) X is 0.2.
            Assert.Equal(0.2, Signal(host, curve).GetPoint(2).X, 6);
        }
    }

    [Fact]
    public void NextAndPreviousCommandsStopAtTheEnds()
    {
        using (var host = new TestHost())
        {
            // Two curves. The instrument must be selected for the container to route the XyPlotter
            // commands to it.
            host.Connect("np_x1", "np_y1", "np_x2", "np_y2");
            Curve[] curves = host.Plot.Curves.ToArray();
            host.Instrument.Select();
            // Next ends on the second curve. Two Previous commands end on the first, so neither
            // command runs past an end.
            host.Container.ExecuteCommand("Visualization.XyPlotter.ActivateNextCurve");
            Assert.Same(curves[1], host.Plot.Curves.ActiveCurve);
            host.Container.ExecuteCommand("Visualization.XyPlotter.PreviousCurve");
            host.Container.ExecuteCommand("Visualization.XyPlotter.PreviousCurve");
            Assert.Same(curves[0], host.Plot.Curves.ActiveCurve);
            // Two removals empty the plot. The next and previous commands that follow must then
            // have no effect and must not throw.
            host.Container.ExecuteCommand("Visualization.XyPlotter.RemoveCurve");
            host.Container.ExecuteCommand("Visualization.XyPlotter.RemoveCurve");
            host.Container.ExecuteCommand("Visualization.XyPlotter.ActivateNextCurve");
            host.Container.ExecuteCommand("Visualization.XyPlotter.PreviousCurve");
            Assert.Empty(host.Plot.Curves);
        }
    }

    [Fact]
    public void LegendIconShowsConnectionStateAndNames()
    {
        using (var host = new TestHost())
        {
            // A new unconnected curve starts with the empty symbol. Each connection step below
            // changes the icon resource.
            Curve curve = host.Plot.Curves.AddCurve();
            IconElement icon = Icon(host, curve);
            Assert.EndsWith(".XYSymbolEmpty", icon.ResourceIdentifier);
            // Connect with one name fills only X, so the icon reports that Y is not defined.
            host.Connect("lg_x");
            Assert.EndsWith(".XYSymbolYNotDefined", icon.ResourceIdentifier);
            host.Connect("lg_y");
            Assert.EndsWith(".XYSymbolAllDefined", icon.ResourceIdentifier);
            curve.Enabled = false;
            // A disabled curve shows the deactivated variant of the all-defined symbol.
            Assert.EndsWith(".XYSymbolAllDefinedDeaktive", icon.ResourceIdentifier);
            // In legend mode each curve also gets a text element, which follows the curve's name.
            host.Instrument.LayoutSettings.CurveSymbolMode = CurveSymbolMode.Legend;
            curve.Name = "pressure";
            Assert.Equal("pressure", Element<TextElement>(host, curve).Text);
        }
    }

    [Fact]
    public void LegendClickActivatesDoubleClickTogglesAndDropConnectsOneSide()
    {
        using (var host = new TestHost())
        {
            // The instrument is made active in the container so that mouse input in the render
            // window is handled.
            host.Container.SetInstrumentActive(host.Instrument, true);
            Curve first = host.Plot.Curves.AddCurve();
            host.Plot.Curves.AddCurve();
            // Layout is forced so that the icon has a real position to click on.
            Chart.Of(host.Instrument).PerformLayout();
            Rectangle icon = Icon(host, first).Position;
            // A drag whose start and end point are the same acts as a single click on the icon,
            // which activates that curve.
            Chart.Drag(host.Instrument.ChildWindow, MouseButtons.Left, new Point(icon.X + 2, icon.Y + 2), new Point(icon.X + 2, icon.Y + 2));
            Assert.Same(first, host.Plot.Curves.ActiveCurve);
            // A click count of 2 gives a double click, which disables the curve.
            Chart.Drag(host.Instrument.ChildWindow, MouseButtons.Left, new Point(icon.X + 2, icon.Y + 2), new Point(icon.X + 2, icon.Y + 2), 2);
            Assert.False(first.Enabled);

            // A drop near the icon's top-right corner connects only X. A drop near its bottom-left
            // corner then connects Y.
            Drop(host, "dd_x", new Point(icon.Right - 2, icon.Y + 2));
            Assert.True(first.XVariable.IsConnected && !first.YVariable.IsConnected);
            Drop(host, "dd_y", new Point(icon.X + 2, icon.Bottom - 2));
            Assert.Equal("dd_y", first.YVariable.VariableManager.MainVariable.GetVariableInfo().Name);
        }
    }

    /// <summary>Drags the variable over the render window point and drops it, as the container does.</summary>
    static void Drop(TestHost host, string variable, Point point)
    {
        // DragEventArgs carries screen coordinates, so the client point is converted before the
        // args are built.
        Point screen = host.Instrument.ChildWindow.PointToScreen(point);
        var e = new DragEventArgs(VariableAccessManager.CreateDataObject(new[] { host.Variable(variable) }), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.None);
        System.Windows.Forms.IDropTarget target = host.Instrument.GetRelevantDropTarget(e);
        // Enter, over and drop are called in that order on the single target the instrument picks
        // for the point.
        target.OnDragEnter(e);
        target.OnDragOver(e);
        target.OnDragDrop(e);
    }

    [Fact]
    public void LoggingWritesAFileEachStart()
    {
        using (var host = new TestHost())
        {
            host.Connect("log_x", "log_y");
            Curve curve = host.Plot.Curves.ActiveCurve;
            IconElement icon = Icon(host, curve);
            // The log directory under the temp path is where the assertion below looks for the
            // written .log files.
            var log = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "XChartDataLog"));
            // Two runs check that logging can be started again after it has been stopped.
            for (int run = 0; run < 2; run++)
            {
                // Typing the key code starts logging, which the icon shows as its .Log resource.
                // The same code typed again stops it.
                Chart.KeyCode(host.Instrument.ChildWindow, "00001");
                Assert.EndsWith(".Log", icon.ResourceIdentifier);
                host.Measure(TestHost.Times(3), ("log_x", t => t), ("log_y", t => t));
                Chart.KeyCode(host.Instrument.ChildWindow, "00001");
                Assert.EndsWith(".XYSymbolAllDefined", icon.ResourceIdentifier);
                // The third sample has t = 0.02 on both axes, so some log file must hold the line
                // part "0.02;0.02".
                Assert.Contains(log.GetFiles("*.log"), f => System.IO.File.ReadAllText(f.FullName).Contains("0.02;0.02"));
            }
        }
    }

    [Fact]
    public void EnableCursorCommandAndPropertySwitchTheDataCursor()
    {
        using (var host = new TestHost())
        {
            host.Connect("dc_x", "dc_y");
            host.Measure(TestHost.Times(5), ("dc_x", t => t), ("dc_y", t => 3 * t));
            host.Instrument.Select();
            // The command creates exactly one data-cursor element and switches both the property
            // and the element on.
            host.Container.ExecuteCommand("Visualization.XyPlotter.EnableCursor");
            ChartDataCursor cursor = Chart.Elements(host.Instrument).OfType<ChartDataCursor>().Single();
            Assert.True(host.Instrument.DataCursor.CursorEnabled && cursor.Enabled);
            // The single readout point lies on the curve y = 3x.
            PointD point = Assert.Single(cursor.Readout);
            Assert.Equal(3 * point.X, point.Y, 6);

            // With the only curve deleted, the readout empties.
            host.Plot.Curves.ActiveCurve.Delete();
            Assert.Empty(cursor.Readout);
            // Rendering into a bitmap with an enabled cursor and no curve must not throw.
            using (var bitmap = new Bitmap(400, 400))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Chart.Of(host.Instrument).Render(graphics);
            }
            // Turning the property off also disables the cursor element.
            host.Instrument.DataCursor.CursorEnabled = false;
            Assert.False(cursor.Enabled);
        }
    }
}
