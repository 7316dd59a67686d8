/*
 * Drives the plotter through its automation interfaces inside a TestHost and checks the results on
 * the instrument's own objects. One test checks that changes made this way land on those objects.
 * Another checks that calls fail with COMException once the instrument is deleted, and another
 * that a call from a worker thread runs on the window thread. The last checks that switching the
 * instrument inactive swaps the chart to the disabled colour profile and back. Each test makes its
 * own host in a using block, so every window and object is torn down when the test ends.
 */
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class AutomationTests
{
    [Fact]
    public void AutomationClientReadsAndChangesTheInstrument()
    {
        using (var host = new TestHost())
        {
            var plotter = (IViXYPlotterInstrument)host.Instrument;
            IViXYPlotterCurve added = plotter.Curves.Add();
            plotter.Curves.Add();
            int count = 0;
            foreach (IViXYPlotterCurve curve in plotter.Curves)
            {
                count++;
            }
            Assert.Equal(2, count);
            // Automation colours keep red in the lowest byte (0xBBGGRR), so 0x0000FF reads back as
            // Color.Red; likewise 0x0080FF becomes R 255, G 128, B 0 below, and 0xFF0000 becomes
            // blue.
            added.Color = 0x0000FF;
            added.Name = "AutoCurve";
            // Item(0) is the curve added first, the one held in added, so the checks go through
            // the collection to reach the same object.
            Assert.Equal(Color.Red.ToArgb(), ((Curve)plotter.Curves.Item(0)).Color.ToArgb());
            Assert.Equal("AutoCurve", ((Curve)plotter.Curves.Item(0)).Name);
            added.XVariable.MainVariable = host.Variable("AutoMainX");
            Assert.Equal("AutoMainX", ((Curve)added).XVariable.VariableManager.DisplayName);
            added.Remove();
            // Remove takes the curve out of the collection, leaving only the second of the two
            // added.
            Assert.Equal(1, plotter.Curves.Count);

            plotter.AxisColor = 0x0080FF;
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), host.Instrument.AxisColor.ToArgb());
            plotter.UseCustomColors = true;
            plotter.Background.Color = 0xFF0000;
            Assert.Equal(Color.Blue.ToArgb(), Chart.Of(host.Instrument).BackColor.ToArgb());
            plotter.Grid.Enabled = false;
            Assert.False(host.Instrument.GridEnabled);
            plotter.LayoutSettings.AutoHideElements = false;
            plotter.LayoutSettings.ShowScale = false;
            Assert.False(Chart.Single<HorizontalAxis>(host.Instrument).AxisStyle.DrawScale);
            plotter.Zoom.Execute(1, 2, 3, 4);
            // The four Execute arguments land, in order, on x minimum, x maximum, y minimum and y
            // maximum.
            Assert.Equal(new[] { 1.0, 2, 3, 4 }, new[] { plotter.XAxis.Min, plotter.XAxis.Max, plotter.YAxis.Min, plotter.YAxis.Max });
            plotter.Background.Picture.Visible = true;
            Assert.True(((PlotterPicture)((PlotterColorManager)host.Instrument.Background).Picture).Visible);
        }
    }

    [Fact]
    public void CallAfterDeleteThrowsComException()
    {
        using (var host = new TestHost())
        {
            var plotter = (IViXYPlotterInstrument)host.Instrument;
            IViXYPlotterAxis axis = plotter.XAxis;
            IViXYPlotterCurve curve = plotter.Curves.Add();
            IViBackground background = plotter.Background;
            IViPicture picture = background.Picture;
            IViXYPlotterLayoutSettings layout = plotter.LayoutSettings;
            // All of the wrapper objects are fetched before Delete, so the checks below show that
            // objects held from earlier stop working too, for getters and setters alike.
            plotter.Delete();
            Assert.DoesNotContain(host.Instrument, host.Container.Instruments);
            Assert.Throws<COMException>(() => plotter.AxisColor);
            Assert.Throws<COMException>(() => axis.Max = 1);
            Assert.Throws<COMException>(() => curve.Name);
            Assert.Throws<COMException>(() => background.Color);
            Assert.Throws<COMException>(() => picture.Visible);
            Assert.Throws<COMException>(() => layout.ShowScale);
        }
    }

    [Fact]
    public void CallFromAnotherThreadRunsOnTheWindowThread()
    {
        using (var host = new TestHost())
        {
            var plotter = (IViXYPlotterInstrument)host.Instrument;
            // The test thread owns the host's window, so its id is the thread the worker's calls
            // must end up on.
            int windowThread = Thread.CurrentThread.ManagedThreadId, changedOn = 0;
            host.Plot.LayoutSettings.PropertyChanged += (s, e) => changedOn = Thread.CurrentThread.ManagedThreadId;
            Task<int> call = Task.Run(() =>
            {
                plotter.LayoutSettings.AutoHideElements = false;
                return plotter.AxisColor;
            });
            // The worker's calls are shown to run on this thread, so its message queue is pumped
            // while waiting rather than blocking on the task.
            while (!call.IsCompleted)
            {
                Application.DoEvents();
            }
            // The returned colour is 0xBBGGRR, so masking the low byte gives the red part.
            Assert.Equal(host.Instrument.AxisColor.R, call.Result & 0xFF);
            Assert.Equal(windowThread, changedOn);
        }
    }

    [Fact]
    public void InactiveInstrumentShowsTheDisabledProfileCrossedOut()
    {
        using (var host = new TestHost())
        {
            var plotter = (IViXYPlotterInstrument)host.Instrument;
            // The form is shown first, because a WinForms child reports Visible as false while its
            // form is hidden, which would make the visibility checks meaningless.
            host.Form.Show();
            plotter.Active = false;
            Assert.Equal(ColorProfileType.Disabled, Chart.Of(host.Instrument).ColorProfileManager.ColorProfileType);
            Assert.False(host.Instrument.ChildWindow.Visible);
            using (var bitmap = new Bitmap(400, 400))
            {
                // The container is drawn, not the child window, since the child is hidden while
                // the instrument is inactive.
                host.Container.DrawToBitmap(bitmap, new Rectangle(0, 0, 400, 400));
                int fill = host.Instrument.ColorProvider.BackgroundDisabledUnsel.ToArgb();
                Assert.Equal(fill, bitmap.GetPixel(50, 300).ToArgb());
                // Pixels (i, i) for i from 10 to 389 are sampled; more than 250 of those 380
                // points differing from the disabled fill means a line crosses the area
                // diagonally.
                Assert.True(Enumerable.Range(10, 380).Count(i => bitmap.GetPixel(i, i).ToArgb() != fill) > 250, "the diagonal is drawn");
            }
            plotter.Active = true;
            Assert.True(host.Instrument.ChildWindow.Visible);
            Assert.Equal(ColorProfileType.DataArea, Chart.Of(host.Instrument).ColorProfileManager.ColorProfileType);
        }
    }
}
