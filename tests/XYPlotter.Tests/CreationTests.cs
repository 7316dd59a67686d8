/*
 * Checks the start state of an instrument placed in a host: a fixed axis range, an enabled grid,
 * no curves, a created render child window, and the plot as the selected element.
 */
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class CreationTests
{
    [Fact]
    public void InstrumentCreatedInContainerShowsEmptyChartWithAxesAndGrid()
    {
        using (var host = new TestHost())
        {
            XYPlotterInstrument instrument = host.Instrument;
            XYPlot plot = host.Plot;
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
