using System.Collections;
using System.Collections.Generic;
using System.Linq;

using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents a specialized <b>ConfigurationCollectionDescriptor</b> for handling only <b>Curve</b> instances.
    /// This descriptor extends the <b>ConfigurationCollectionDescriptor</b> and tailors its functionality
    /// to operate exclusively with <b>Curve</b> objects, providing enhanced behavior such as the ability to 
    /// add, delete, and manage curves directly.
    /// </summary>
    public class CurvesConfigurationCollectionDescriptor : ConfigurationCollectionDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurvesConfigurationCollectionDescriptor"/> class.
        /// </summary>
        /// <param name="instance">The collection of objects to manage.</param>
        public CurvesConfigurationCollectionDescriptor(IEnumerable instance) : base(instance)
        {
        }

        /// <summary>
        /// Gets the collection of descriptors, containing only instances of <b>Curve</b>, 
        /// where each descriptor is an implementation of <b>CurveConfigurationDescriptor</b>.
        /// </summary>
        /// <value>An enumerable collection of <b>CurveConfigurationDescriptor</b>.</value>
        public override IEnumerable<ConfigurationDescriptor> Items
        {
            get
            {
                // The projection is rebuilt on every enumeration, so each read yields new
                // descriptor objects and skips any element that is not a Curve.
                return Instance.OfType<Curve>().Select(curve => new CurveConfigurationDescriptor(curve));
            }
        }

        /// <inheritdoc/>
        public override void Add(ConfigurationCollectionAddElementInfo infoText)
        {
            // Adding only works when the wrapped collection is a CurveManager; for any other
            // collection the call does nothing even though IsAddSupported always reports true.
            if (Instance is CurveManager curveManager)
                curveManager.AddCurve();
        }

        /// <inheritdoc/>
        public override void Delete(ConfigurationDescriptor descriptor)
        {
            // Deletion goes through the curve itself, so a descriptor wrapping anything other than
            // a Curve is ignored here, matching IsDeletingSupported.
            if (descriptor.Instance is Curve curve)
                curve.Delete();
        }

        /// <inheritdoc/>
        public override bool IsAddSupported() => true;

        /// <summary>
        /// Determines whether deleting the specified <b>descriptor</b> is supported.
        /// </summary>
        /// <param name="descriptor">The descriptor to evaluate for deletion support.</param>
        /// <returns>
        /// <b>true</b> if the <paramref name="descriptor"/> is associated with a <b>Curve</b> and deletion is supported;
        /// otherwise, <b>false</b>.
        /// </returns>
        public override bool IsDeletingSupported(ConfigurationDescriptor descriptor) => descriptor.Instance is Curve;

        /// <summary>
        /// Determines whether moving the specified <b>descriptor</b> down in the collection is supported.
        /// </summary>
        /// <param name="descriptor">The descriptor to evaluate for moving support.</param>
        /// <returns><b>false</b>, as moving <b>Curve</b> instances is not supported.</returns>
        public override bool IsMoveDownSupported(ConfigurationDescriptor descriptor) => false;

        /// <summary>
        /// Determines whether moving the specified <b>descriptor</b> up in the collection is supported.
        /// </summary>
        /// <param name="descriptor">The descriptor to evaluate for moving support.</param>
        /// <returns><b>false</b>, as moving <b>Curve</b> instances is not supported.</returns>
        public override bool IsMoveUpSupported(ConfigurationDescriptor descriptor) => false;
    }
}
