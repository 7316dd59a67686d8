using System;
using System.Linq;

using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents a localizable category attribute for the XYPlotter.
    /// </summary>
    /// <param name="resourceKey">
    /// The key used to retrieve the localized category name from the specified resources.
    /// </param>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XYPlotterCategoryAttribute : LocalizableCategoryAttribute
    {
        public XYPlotterCategoryAttribute(string resourceKey) : base(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", nameof(XYPlotter))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XYPlotterCategoryAttribute"/> class with a resource key and a sort order.
        /// </summary>
        /// <param name="resourceKey">
        /// The key used to retrieve the localized category name from the specified resources.
        /// </param>
        /// <param name="sortOrder">
        /// The sort order of the category. Higher values indicate a higher priority in sorting.
        /// </param>
        public XYPlotterCategoryAttribute(string resourceKey, int sortOrder) : base(resourceKey, "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", nameof(XYPlotter), sortOrder)
        {

        }
    }
}
