using System;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
  /// <summary>
  /// Specifies the grouping of instrument properties with the help of the category name when using a Windows Forms PropertyGrid.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class CategoryAttribute : LocalizableCategoryAttribute
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryAttribute"/> class using the localized string found in the XYPlotter
    /// Properties/Resources assembly.
    /// </summary>
    /// <param name="resourceKey">The name of the resource key in the localized String Table in the XYPlotter Resources.</param>
    public CategoryAttribute(string resourceKey)
      : base(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CategoryAttribute"/> class using the localized string found in the XYPlotter
    /// Properties/Resources assembly.
    /// </summary>
    /// <param name="resourceKey">The name of the resource key in the localized String Table in the XYPlotter Resources.</param>
    /// <param name="sortOrder">The category sort order</param>
    public CategoryAttribute(string resourceKey, int sortOrder)
      : base(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter", sortOrder)
    {
    }
  }
}
