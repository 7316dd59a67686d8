using System;

using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Custom DisplayName attribute localized for the XYPlotter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XYPlotterDisplayNameAttribute(string resourceKey) : LocalizableDisplayNameAttribute(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", nameof(XYPlotter));
}
