using System;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
  /// <summary>
  /// Specifies the description of an instruments property when displayed using a Windows Forms PropertyGrid.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class DescriptionAttribute : LocalizableDescriptionAttribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DescriptionAttribute"/> class using the localized string found in the XYPlotter
    /// Properties/Resources assembly.
    /// </summary>
    /// <param name="resourceKey">The name of the resource key in the localized String Table in the XYPlotter Resources.</param>
    public DescriptionAttribute(string resourceKey)
      : base(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")
    {
    }
  }
}
