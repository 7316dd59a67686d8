/*
 * Checks that an XY plotter instrument comes back from a save and load round trip with its curve
 * color and width, axis settings, grid, layout settings, background picture and variable
 * connections. SaveAndLoad either lets the container write the instrument or, when given a binary
 * formatter, saves the connections itself and serializes the instrument directly; either way the
 * container reads it back. The second test gives that formatter a surrogate selector of
 * FirstFormat surrogates, which write XYPlot, LayoutSettings and PlotterPicture with only some of
 * their keys and version 1. Loading must then fill in what that format lacks. Each test removes
 * the instruments it loaded, because the host's Dispose removes only its own.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter;
using Xunit;

public class PersistenceTests
{
    /// <summary>
    /// Returns a new instrument read from a memory stream. With no formatter the container's
    /// SaveInstrument writes it; otherwise the caller's formatter writes the instrument object
    /// itself.
    /// </summary>
    static XYPlotterInstrument SaveAndLoad(TestHost host, BinaryFormatter formatter = null)
    {
        var stream = new MemoryStream();
        if (formatter == null)
        {
            host.Container.SaveInstrument(host.Instrument, stream);
        }
        else
        {
            // The connections are saved into the connection object first, so that their state is
            // part of what the formatter writes.
            host.Instrument.ConnectionObjectInternal.SaveConnections();
            formatter.Serialize(stream, host.Instrument);
        }
        // Rewinds the stream so that LoadInstrument reads from the start of what was just written.
        stream.Position = 0;
        return (XYPlotterInstrument)host.Container.LoadInstrument(stream);
    }

    /// <summary>
    /// Reaches the background picture through two casts, Background to PlotterColorManager and
    /// Picture to PlotterPicture; either cast throws if the object has another type.
    /// </summary>
    static PlotterPicture Picture(XYPlotterInstrument instrument) => (PlotterPicture)((PlotterColorManager)instrument.Background).Picture;

    /// <summary>
    /// Writes a blank 8 by 8 bitmap to one fixed temp path and returns that path. Each call
    /// overwrites the same file, which is how the test recreates the file after deleting it.
    /// </summary>
    static string PictureFile()
    {
        string path = Path.Combine(Path.GetTempPath(), "plot-picture.png");
        using (var bitmap = new Bitmap(8, 8))
        {
            bitmap.Save(path);
        }
        return path;
    }

    [Fact]
    public void SavedInstrumentLoadsWithCurvesSettingsPictureAndConnections()
    {
        using (var host = new TestHost())
        {
            host.Connect("PersSaveX", "PersSaveY");
            host.Plot.Curves.ActiveCurve.Color = Color.Red;
            host.Plot.Curves.ActiveCurve.LineWidth = 3;
            host.Plot.XAxis.ScalingMode = ScalingModeConstants.vixyAxisScalingModeFixed;
            host.Plot.YAxis.Max = 7;
            host.Instrument.GridEnabled = false;
            host.Plot.LayoutSettings.AxisLabelsVisible = false;
            Picture(host.Instrument).PicturePath = PictureFile();
            Picture(host.Instrument).Visible = true;

            XYPlotterInstrument loaded = SaveAndLoad(host);
            XYPlot plot = loaded.ActiveXYPlot;
            // Single also checks that exactly one curve was restored.
            Curve copy = plot.Curves.Single();
            Assert.Equal(Color.Red.ToArgb(), copy.Color.ToArgb());
            Assert.Equal(3, copy.LineWidth);
            Assert.Equal("PersSaveX", copy.XVariable.VariableManager.DisplayName);
            Assert.Equal(ScalingModeConstants.vixyAxisScalingModeFixed, plot.XAxis.ScalingMode);
            Assert.Equal(7, plot.YAxis.Max);
            Assert.False(loaded.GridEnabled);
            Assert.False(plot.LayoutSettings.AxisLabelsVisible);

            // The picture is the bottom element and follows resizes; a missing file shows none.
            host.Container.SetInstrumentExtent(loaded, new Rectangle(0, 0, 300, 250));
            BaseElement background = Chart.Of(loaded).VisualElements.First();
            // The loaded picture's path must equal the original's, and the bottom visual element
            // must draw that file.
            Assert.Equal(Picture(host.Instrument).PicturePath, background.BaseStyle.Image.ResourceIdentifier);
            Assert.Equal(loaded.ChildWindow.ClientRectangle, background.Position);
            // Appending a suffix makes the path point at a file that does not exist, and the
            // background element object then leaves the chart.
            Picture(loaded).PicturePath += ".missing.png";
            Assert.DoesNotContain(background, Chart.Of(loaded).VisualElements);

            // An embedded picture is kept in the document: it is drawn after loading without its file.
            Picture(loaded).PicturePath = PictureFile();
            Picture(loaded).Embedded = true;
            var stream = new MemoryStream();
            host.Container.SaveInstrument(loaded, stream);
            // The file is deleted before loading, so the image found afterwards can only come from
            // the saved stream.
            File.Delete(Picture(loaded).PicturePath);
            stream.Position = 0;
            XYPlotterInstrument embedded = (XYPlotterInstrument)host.Container.LoadInstrument(stream);
            Assert.NotNull(Chart.Of(embedded).VisualElements.First().BaseStyle.Image.GetBitmap(Chart.Of(embedded)));
            host.Container.RemoveInstrument(loaded);
            host.Container.RemoveInstrument(embedded);
        }
    }

    /// <summary>Writes a type in its first format: version 1 (or no version key) and the keys its GetObjectData writes that format had.</summary>
    sealed class FirstFormat : ISerializationSurrogate
    {
        /// <summary>
        /// A null versionKey writes no version entry at all, as used for LayoutSettings below.
        /// </summary>
        readonly string versionKey;
        readonly string[] keys;

        public FirstFormat(string versionKey, params string[] keys)
        {
            this.versionKey = versionKey;
            this.keys = keys;
        }

        /// <summary>
        /// Lets the object's own GetObjectData fill a scratch SerializationInfo, then copies over
        /// only the listed keys with their declared types and adds the version as 1. For
        /// PlotterPicture this writes just PlotterColorManager and PlotterPictureVersion = 1.
        /// </summary>
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            var all = new SerializationInfo(obj.GetType(), new FormatterConverter());
            ((ISerializable)obj).GetObjectData(all, context);
            foreach (SerializationEntry entry in all)
            {
                if (this.keys.Contains(entry.Name))
                {
                    info.AddValue(entry.Name, entry.Value, entry.ObjectType);
                }
            }
            if (this.versionKey != null)
            {
                info.AddValue(this.versionKey, 1);
            }
        }

        /// <summary>
        /// Only serialization uses these surrogates: SaveAndLoad reads through LoadInstrument,
        /// which is never given this selector.
        /// </summary>
        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => throw new NotSupportedException();
    }

    [Fact]
    public void FirstVersionOfPlotLayoutSettingsAndPictureLoadsWithoutMissingParts()
    {
        using (var host = new TestHost())
        {
            // In the first format the picture sat on the plot's own chart element.
            ImageStyle oldImage = Chart.Elements(host.Instrument).First(e => e.ChartClient == host.Plot).BaseStyle.Image;
            oldImage.ResourceIdentifier = PictureFile();
            oldImage.ImageDrawingEnabled = true;
            var selector = new SurrogateSelector();
            var context = new StreamingContext(StreamingContextStates.All);
            // XYPlot keeps the listed keys, LayoutSettings writes no entries and no version, and
            // PlotterPicture keeps only its PlotterColorManager entry.
            selector.AddSurrogate(typeof(XYPlot), context, new FirstFormat("XYPlotVersion", "XYPlotterInstrument", "BaseContainerElement", "XAxis", "YAxis", "SymbolView", "CurveManager", "Grid", "PlotterColorManager", "LayoutSettings"));
            selector.AddSurrogate(typeof(LayoutSettings), context, new FirstFormat(null));
            selector.AddSurrogate(typeof(PlotterPicture), context, new FirstFormat("PlotterPictureVersion", "PlotterColorManager"));

            XYPlotterInstrument loaded = SaveAndLoad(host, new BinaryFormatter(selector, context));
            XYPlot plot = loaded.ActiveXYPlot;
            // Path and visibility must be carried over from the old chart element's image into the
            // picture.
            Assert.Equal(oldImage.ResourceIdentifier, Picture(loaded).PicturePath);
            Assert.True(Picture(loaded).Visible);
            loaded.Select();
            Assert.True(host.Container.ExecuteCommand("Visualization.XyPlotter.EnableCursor") && plot.DataCursor.CursorEnabled);
            // Layout settings loaded from an empty entry set must still act on the chart:
            // switching off auto hide and the axis scale stops the horizontal axis from drawing
            // its scale.
            plot.LayoutSettings.AutoHideEnabled = false;
            plot.LayoutSettings.AxisScaleVisible = false;
            Assert.False(Chart.Single<HorizontalAxis>(loaded).AxisStyle.DrawScale);
            host.Container.RemoveInstrument(loaded);
        }
    }
}
