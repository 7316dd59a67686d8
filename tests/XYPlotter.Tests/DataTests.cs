/*
 * Checks the data path from written variable values to the points of a curve's chart signal. This
 * covers writes while stopped, block transmissions during a measurement, and the diagnostic
 * statistics view. Points reads back every signal point, and Expected builds the (x(t), y(t))
 * pairs to compare against. The host's access manager writes timestamped values, and ToolState
 * starts and stops the measurement around the transmissions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class DataTests
{
    /// <summary>
    /// Reads every point of the signal in index order, from 0 to PointCount − 1.
    /// </summary>
    static (double X, double Y)[] Points(Curve curve)
    {
        ChartSignal signal = curve.ChartSignal;
        return Enumerable.Range(0, signal.PointCount).Select(i => (signal.GetPoint(i).X, signal.GetPoint(i).Y)).ToArray();
    }

    /// <summary>
    /// Builds the expected pairs in time order, one for each timestamp.
    /// </summary>
    static (double, double)[] Expected(double[] times, Func<double, double> x, Func<double, double> y) =>
        times.Select(t => (x(t), y(t))).ToArray();

    [Fact]
    public void ConnectedPairGetsExactlyTheWrittenPointsInOrder()
    {
        using (var host = new TestHost())
        {
            // X = sin t and Y = sin 2t, so a wrong pairing or order of points would not match.
            Func<double, double> x = Math.Sin, y = t => Math.Sin(2 * t);
            host.Connect("Data_X", "Data_Y");
            double[] times = TestHost.Times(300);
            // After a full measurement the curve holds one point per timestamp, in write order,
            // and nothing else.
            host.Measure(times, ("Data_X", x), ("Data_Y", y));
            Curve curve = host.Plot.Curves.Single();
            Assert.Equal(Expected(times, x, y), Points(curve));

            // Values written while the measurement is stopped reach the curve at once (full update).
            host.AccessManager.Write(host.Variable("Data_X"), 3.0, 5.0);
            host.AccessManager.Write(host.Variable("Data_Y"), 3.0, 6.0);
            Assert.Equal(Expected(times, x, y).Concat(new[] { (5.0, 6.0) }), Points(curve));

            // With its Y variable taken away the curve shows "Y not defined" and no points.
            curve.YVariable.Connect(null);
            Assert.Empty(Points(curve));
            Assert.EndsWith(".XYSymbolYNotDefined", curve.IconElement.ResourceIdentifier);
        }
    }

    [Fact]
    public void TransmissionsDuringAMeasurementAppendAndTheRingBufferWraps()
    {
        using (var host = new TestHost())
        {
            // Both variables are added with 50 before connecting, and the expected lists below
            // never keep more than 50 points.
            host.AccessManager.AddVariable("Wrap_X", "", 50);
            host.AccessManager.AddVariable("Wrap_Y", "", 50);
            host.Connect("Wrap_X", "Wrap_Y");
            Curve curve = host.Plot.Curves.Single();
            double[] times = TestHost.Times(170);
            // Writes only arrive in blocks between BeginTransmission and EndTransmission while the
            // measurement runs.
            host.ToolState.StartMeasurement();
            // 170 times in blocks of 17 make ten transmissions, and the curve is checked after
            // each one.
            for (int n = 0; n < times.Length; n += 17)
            {
                host.AccessManager.BeginTransmission();
                foreach (double t in times.Skip(n).Take(17))
                {
                    host.AccessManager.Write(host.Variable("Wrap_X"), t, t);
                    host.AccessManager.Write(host.Variable("Wrap_Y"), t, -t);
                }
                host.AccessManager.EndTransmission();
                // Keeps the last (at most) 50 written times. After four blocks, 68 points have
                // been written and the times at indices 18 to 67 remain.
                double[] kept = times.Take(n + 17).Reverse().Take(50).Reverse().ToArray();
                Assert.Equal(Expected(kept, t => t, t => -t), Points(curve));
            }
            host.ToolState.StopMeasurement();
        }
    }

    [Fact]
    public void DiagnosticKeyCodeShowsMinMaxAndCountOfTheActiveCurve()
    {
        using (var host = new TestHost())
        {
            host.Connect("Stat_X1", "Stat_Y1", "Stat_X2", "Stat_Y2");
            host.Measure(TestHost.Times(50), ("Stat_X1", t => t), ("Stat_Y1", t => t / 2), ("Stat_X2", t => -t), ("Stat_Y2", t => 1 - t));
            // Each call types the key code that toggles the statistics view.
            Action typeCode = () => Chart.KeyCode(host.Instrument.ChildWindow, "00005");
            // Finds a table row by name and parses its displayed text with the current culture, so
            // the formatting used for display is the one parsed.
            Func<string, double> row = name => double.Parse(host.Plot.StatisticView.InfoTable.Rows.Single(r => r.Name == name).Value.Text, CultureInfo.CurrentCulture);

            typeCode();
            // A later Right arrow alone is no code: the view stays.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Instrument.ChildWindow, new object[] { new KeyEventArgs(Keys.Right) });
            // The active curve is the second one (X = −t, Y = 1 − t over t = 0 … 0.49), so X lies
            // in −0.49 … 0 and Y in 0.51 … 1.
            Assert.Equal((-0.49, 0.0, 0.51, 1.0, 50.0), (row("XMin"), row("XMax"), row("YMin"), row("YMax"), row("N")));
            host.Instrument.Select();
            // The first curve (X = t, Y = t/2) gives X in 0 … 0.49 and Y in 0 … 0.245. The view
            // follows the change of active curve.
            host.Container.ExecuteCommand("Visualization.XyPlotter.PreviousCurve");
            Assert.Equal((0.0, 0.49, 0.0, 0.245, 50.0), (row("XMin"), row("XMax"), row("YMin"), row("YMax"), row("N")));
            // Typing the code a second time closes the view.
            typeCode();
            Assert.Null(host.Plot.StatisticView);
        }
    }
}
