using System;
using System.Linq;

using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents a localizable description attribute for the XYPlotter.
    /// </summary>
    /// <param name="resourceKey">
    /// The key used to retrieve the localized description from resources.
    /// </param>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XYPlotterDescriptionAttribute(string resourceKey) : LocalizableDescriptionAttribute(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", nameof(XYPlotter));
}
