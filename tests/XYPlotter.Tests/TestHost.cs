using System;
using torneTec.Visualization.Instruments.XChart;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.Common.Visualization;
using torneTec.Visualization;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the host's part for the tests, as the example does: a window with the stand-in container, one
/// instrument created in it, variables registered in the access manager, connections made through the
/// instrument's connection object, and one measurement that writes rows.
/// </summary>
sealed class TestHost : IDisposable
{
    public readonly Form Form = new Form { ClientSize = new Size(420, 420) };
    public readonly InstrumentContainer Container = new InstrumentContainer { Dock = DockStyle.Fill };
    public readonly VariableAccessManager AccessManager = (VariableAccessManager)ServiceProvider.Instance.GetService<IVaVariableAccessManager>();
    public readonly InstrumentToolState ToolState = (InstrumentToolState)ServiceProvider.Instance.GetService<IInstrumentToolState>();
    public readonly XYPlotterInstrument Instrument = new XYPlotterInstrument();

    public TestHost()
    {
        this.Form.Controls.Add(this.Container);
        this.Container.AddInstrument(this.Instrument, new Rectangle(0, 0, 400, 400));
    }

    public XYPlot Plot => this.Instrument.ActiveXYPlot;

    /// <summary>The variable of that name, registered on first use.</summary>
    public VariableInfo Variable(string name) => this.AccessManager.FindVariable(name) ?? this.AccessManager.AddVariable(name);

    /// <summary>Connects the named variables in order (X, Y, X, Y...) through the connection object.</summary>
    public void Connect(params string[] names)
    {
        var infos = (IVaVariableInfos)this.AccessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
        foreach (string name in names)
        {
            infos.Add(this.Variable(name));
        }
        this.Instrument.ConnectionObjectInternal.ConnectWithVariables(infos);
        this.Instrument.UpdateRedBorderState();
    }

    /// <summary>One measurement, one transmission: writes value(time) of each named variable for each time.</summary>
    public void Measure(double[] times, params (string Name, Func<double, double> Value)[] columns)
    {
        this.ToolState.StartMeasurement();
        this.AccessManager.BeginTransmission();
        foreach (double t in times)
        {
            foreach (var column in columns)
            {
                this.AccessManager.Write(this.Variable(column.Name), t, column.Value(t));
            }
        }
        this.AccessManager.EndTransmission();
        this.ToolState.StopMeasurement();
    }

    public static double[] Times(int count, double step = 0.01) => Enumerable.Range(0, count).Select(i => i * step).ToArray();

    public void Dispose()
    {
        this.Container.RemoveInstrument(this.Instrument);
        this.Form.Dispose();
    }
}

/// <summary>The chart elements an instrument draws, nested ones included, and the mouse and keys as its render window gets them.</summary>
static class Chart
{
    public static ChartContainer Of(XYPlotterInstrument instrument) => ((RenderWindow)instrument.ChildWindow).ChartContainer;

    public static IEnumerable<BaseElement> Elements(XYPlotterInstrument instrument) => Flatten(Of(instrument).VisualElements);

    public static T Single<T>(XYPlotterInstrument instrument) => Elements(instrument).OfType<T>().Single();

    static IEnumerable<BaseElement> Flatten(VisualElementCollection elements) =>
        elements.Concat(elements.Signals).SelectMany(e => new[] { e }.Concat(e is ContainerElement c ? Flatten(c.VisualElements) : new BaseElement[0]));

    public static void Mouse(Control window, string kind, MouseButtons button, Point point, int clicks = 1) =>
        typeof(Control).GetMethod("OnMouse" + kind, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { new MouseEventArgs(button, clicks, point.X, point.Y, 0) });

    public static void Drag(Control window, MouseButtons button, Point from, Point to, int clicks = 1)
    {
        Mouse(window, "Down", button, from, clicks);
        Mouse(window, "Move", button, new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
        Mouse(window, "Move", button, to);
        Mouse(window, "Up", button, to, clicks);
    }

    /// <summary>Types a diagnostic key code into the render window: Left, the digits, Right.</summary>
    public static void KeyCode(Control window, string digits)
    {
        foreach (Keys key in new[] { Keys.Left }.Concat(digits.Select(c => Keys.D0 + (c - '0'))).Concat(new[] { Keys.Right }))
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { new KeyEventArgs(key) });
        }
    }
}
