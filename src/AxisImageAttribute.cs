using System;
using System.Drawing;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Attribute definition for display a image
    /// </summary>
    public class AxisImageAttribute : ImageAttribute
    {
        /// <summary>
        /// Gives the image for the associated object 
        /// </summary>
        /// <param name="objectValue">The object concerned</param>
        /// <returns>The image</returns>
        public override Image GetImage(Object objectValue)
        {
            // XAxis is tested before YAxis. Any other object gets null, which means no image is
            // shown.
            if (objectValue is XAxis)
            {
                return Properties.Resources.XAxis;
            }
            else if (objectValue is YAxis)
            {
                return Properties.Resources.YAxis;
            }

            return null;
        }
    }
}
