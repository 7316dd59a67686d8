using System;
using System.ComponentModel;
using System.Drawing;
using torneTec.Visualization.PropertyGrid;
using InstrumentsGlobalTypes;
using InstrumentsGlobalTypes.Helpers;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Descriptor for curve
    /// </summary>
    public class CurveConfigurationDescriptor : ConfigurationDescriptor
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instance">Instance to manage</param>
        public CurveConfigurationDescriptor(object instance) :
            base(instance)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get associated text
        /// </summary>
        public override String Text
        {
            // Falls back to the base text whenever the managed instance is not a Curve.
            get
            {
                if (Instance != null)
                {
                    return Instance.Name;
                }

                return base.Text;
            }
        }

        /// <summary>
        /// Access to the concerned instance
        /// </summary>
        private Curve Instance
        {
            // The "as" cast yields null for any non-Curve instance, which is why every member
            // checks for null before use.
            get { return base.Instance as Curve; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Provides method to interact with the underlying type when the context is editable.
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>True</returns>
        public override Boolean GetPaintValueSupported(ITypeDescriptorContext context)
        {
            // Always true, so the property grid reserves a swatch area and calls PaintValue for
            // every curve entry.
            return true;
        }

        /// <summary>
        /// Paint a representation of the value of this object.
        /// </summary>
        /// <param name="e">Payload with infos</param>
        public override void PaintValue(System.Drawing.Design.PaintValueEventArgs e)
        {
            // When the instance is not a Curve, nothing is painted and the swatch area stays
            // empty.
            if (Instance != null)
            {
                // The brush is disposed by the using block; Pens.LightGray is a shared pen and
                // must not be disposed.
                using (SolidBrush brush = new SolidBrush(Instance.Color))
                {
                    Rectangle rectangle = e.Bounds;
                    // Shrinks the rectangle by one pixel on each side so the border stays inside
                    // the bounds. For example, a 20x14 area at (0,0) becomes 18x12 at (1,1).
                    rectangle.Inflate(-1, -1);
                    e.Graphics.FillRectangle(brush, rectangle);
                    e.Graphics.DrawRectangle(Pens.LightGray, rectangle);
                }
            }
        }

        #endregion
    }
}
