using System;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
  /// <summary>
  /// Specifies the localized displayed name of an instrument's property when using a Windows Forms PropertyGrid.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class DisplayNameAttribute : LocalizableDisplayNameAttribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayNameAttribute"/> class using the localized string found in the XYPlotter
    /// Properties/Resources assembly.
    /// </summary>
    /// <param name="resourceKey">The name of the resource key in the localized String Table in the XYPlotter Resources.</param>
    public DisplayNameAttribute(string resourceKey)
      : base(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")
    {
    }
  }
}
