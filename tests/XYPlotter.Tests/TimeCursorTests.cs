/*
 * Checks the plot's time cursor on a curve whose variables keep only 50 items, so the oldest
 * samples have been dropped. WithCursorOnWrappedCurve builds that curve, turns on the shared sync
 * cursor and the cursor's time info, and passes each test a way to find a text label by its text.
 * It switches the sync cursor off again even if the test fails.
 */
using System;
using System.Drawing;
using System.Linq;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class TimeCursorTests
{
    /// <summary>A curve x = t, y = t / 2 over t = 0 .. 1.29 s in stores of 50 items (the ring has wrapped: 0.80 .. 1.29 remain), time cursor on.</summary>
    static void WithCursorOnWrappedCurve(string prefix, Action<TestHost, TimeCursor, Func<string, TextElement>> test)
    {
        using (var host = new TestHost())
        {
            // The third argument is the store size; 130 samples into 50 items leave only t = 0.80
            // .. 1.29.
            host.AccessManager.AddVariable(prefix + "X", "", 50);
            host.AccessManager.AddVariable(prefix + "Y", "", 50);
            host.Connect(prefix + "X", prefix + "Y");
            host.Measure(TestHost.Times(130), (prefix + "X", t => t), (prefix + "Y", t => t / 2));
            host.ToolState.SyncCursorEnabled = true;
            try
            {
                TimeCursor cursor = host.Plot.TimeCursor;
                cursor.ShowTimeInfo = true;
                cursor.Visible = true;
                test(host, cursor, text => host.Plot.ChartContainer.VisualElements.OfType<TextElement>().Single(e => e.Text == text));
            }
            finally
            {
                host.ToolState.SyncCursorEnabled = false;
            }
        }
    }

    static TimeCursorAxisElement Element(TestHost host) => host.Plot.ChartContainer.VisualElements.OfType<TimeCursorAxisElement>().Single();

    [Fact]
    public void CursorSitsOnTheSampleOfItsTimeFollowsTheSharedPositionAndSnapsWhenDragged()
    {
        WithCursorOnWrappedCurve("TimeCursor_", (host, cursor, label) =>
        {
            // 1.004 lies between the samples at 1.00 and 1.01; the element sits on the 1.00 sample
            // at (1.0, 0.5), and its label reads 1.00.
            cursor.Time = 1.004;
            TimeCursorAxisElement element = Element(host);
            Assert.Equal((1.0, 0.5), (element.XAxisPosition, element.YAxisPosition));
            Assert.True(element.Visible && label("1.00").Visible);

            // Setting the tool state's shared position moves both the element and the cursor's
            // Time.
            host.ToolState.SyncCursorPosition = 0.9;
            Assert.Equal((0.9, 0.45), (element.XAxisPosition, element.YAxisPosition));
            Assert.Equal(0.9, cursor.Time);

            ChartAxis x = host.Plot.XAxis.ChartAxis, y = host.Plot.YAxis.ChartAxis;
            // Dropping the element on the rounded pixel of (1.1, 0.55) must snap it to that sample
            // and set both Time and the shared position to 1.1.
            element.MoveToPixel(new Point((int)Math.Round(x.AxisPositionToPixelPosition(1.1)), (int)Math.Round(y.AxisPositionToPixelPosition(0.55))));
            Assert.Equal(1.1, cursor.Time, 9);
            Assert.Equal(1.1, host.ToolState.SyncCursorPosition, 9);
            Assert.Equal((1.1, 0.55), (element.XAxisPosition, element.YAxisPosition));
        });
    }

    [Fact]
    public void CursorBeforeTheFirstSampleIsHidden()
    {
        WithCursorOnWrappedCurve("TimeCursorBefore_", (host, cursor, label) =>
        {
            // 0.5 is before the first kept sample (0.80), so the element and its label are hidden;
            // at exactly 0.8 they show again.
            cursor.Time = 0.5;
            Assert.False(Element(host).Visible);
            Assert.False(label("0.50").Visible);
            cursor.Time = 0.8;
            Assert.True(Element(host).Visible && label("0.80").Visible);

            // Switched off for all instruments, the cursor stays away when its time info changes.
            host.ToolState.SyncCursorEnabled = false;
            cursor.ShowTimeInfo = false;
            Assert.Empty(host.Plot.ChartContainer.VisualElements.OfType<TimeCursorAxisElement>());
        });
    }
}
