// Stand-in for the host's measurement configuration and data types: rasters, triggers, base types. Written from what the XY plotter calls.
using System.ComponentModel;

namespace torneTec.Common.MeasurementConfiguration
{
    /// <summary>Platform (device) a raster belongs to.</summary>
    public interface IPlatform
    {
        string Name { get; }
    }

    /// <summary>Measurement raster (sampling task) of a platform.</summary>
    public interface IRaster : INotifyPropertyChanged
    {
        string Name { get; }
        IPlatform Platform { get; }
    }

    /// <summary>Raster whose captures are started and stopped by triggers.</summary>
    public interface ITriggeredRaster : IRaster
    {
        ITrigger StartTrigger { get; }
        ITrigger StopTrigger { get; }
        bool MultiCaptureHistoryEnabled { get; }
    }

    public delegate void TriggerOccurredEventHandler(double timestamp);

    public interface ITrigger : INotifyPropertyChanged
    {
        bool Enabled { get; }
        event TriggerOccurredEventHandler TriggerOccurred;
    }

    public interface IDurationTrigger : ITrigger
    {
        double Duration { get; }
    }

    public interface ISampleCountTrigger : ITrigger
    {
        int SampleCount { get; }
    }

    /// <summary>Client the host tells about a trigger that goes away.</summary>
    public interface ITriggerEventsClient
    {
        string DisplayName { get; }
        void TriggerRemoving(ITrigger trigger);
    }
}

namespace torneTec.Common.DataTypes
{
    /// <summary>Base data type of a variable.</summary>
    public enum BaseType
    {
        Invalid = 0,
        Float64
    }
}

namespace torneTec.Common.MeasurementConfiguration
{
    /// <summary>The one platform of the stand-in measurement: every variable is measured in its one raster.</summary>
    public class MeasurementPlatform : IPlatform
    {
        public MeasurementPlatform(string name, string rasterName)
        {
            this.Name = name;
            this.Raster = new MeasurementRaster(this, rasterName);
        }

        public string Name { get; }

        public MeasurementRaster Raster { get; }
    }

    /// <summary>A plain raster without triggers.</summary>
    public class MeasurementRaster : IRaster
    {
        internal MeasurementRaster(IPlatform platform, string name)
        {
            this.Platform = platform;
            this.Name = name;
        }

        public string Name { get; }

        public IPlatform Platform { get; }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
    }
}
