using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Visualization;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class CreationTests
{
    [Fact]
    public void InstrumentCreatedInContainerShowsEmptyChartWithAxesAndGrid()
    {
        using (var form = new Form())
        {
            var container = new InstrumentContainer { Dock = DockStyle.Fill };
            form.Controls.Add(container);
            var instrument = new XYPlotterInstrument();

            container.AddInstrument(instrument, new Rectangle(0, 0, 400, 400));

            XYPlot plot = instrument.ActiveXYPlot;
            Assert.Equal(10, plot.XAxis.Max);
            Assert.Equal(-1.2, plot.YAxis.Min, 6);
            Assert.True(plot.Grid.Enabled);
            Assert.Empty(plot.Curves);
            Assert.IsType<RenderWindow>(instrument.ChildWindow);
            Assert.True(instrument.ChildWindow.IsHandleCreated);
            Assert.Same(plot, instrument.SelectedElement);
        }
    }
}
