using System;
using System.ComponentModel;
using System.Linq;


namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// A specialized property descriptor that extends the default behavior of property descriptors,
    /// enabling custom localization for property categories. This is particularly useful for
    /// scenarios where the category or resource keys need to be dynamically adjusted.
    /// </summary>
    /// <param name="originalDescriptor">
    /// The original <b>PropertyDescriptor</b> that will be extended by this class.
    /// </param>
    /// <param name="resourceName">
    /// The resource key used for dynamic category localization by this descriptor.
    /// </param>
    public class SelectedElementPropertyDescriptor(PropertyDescriptor originalDescriptor, string resourceName) : PropertyDescriptor(originalDescriptor)
    {
        #region Properties

        /// <inheritdoc/>
        public override Type ComponentType => OriginalDescriptor.ComponentType;

        /// <inheritdoc/>
        public override bool IsReadOnly => OriginalDescriptor.IsReadOnly;

        /// <inheritdoc/>
        public override Type PropertyType => OriginalDescriptor.PropertyType;

        /// <summary>
        /// Gets or sets the original <b>PropertyDescriptor</b> being wrapped by this instance.
        /// </summary>
        internal PropertyDescriptor OriginalDescriptor { get; set; } = originalDescriptor;

        /// <summary>
        /// Gets or sets the resource key used for dynamically resolving the category name.
        /// </summary>
        internal string ResourceName { get; set; } = resourceName;

        #endregion Properties

        #region Methods

        /// <inheritdoc/>
        public override bool CanResetValue(object component) => OriginalDescriptor.CanResetValue(component);

        /// <inheritdoc/>
        public override object? GetValue(object? component) => OriginalDescriptor.GetValue(component);

        /// <inheritdoc/>
        public override void ResetValue(object component) => OriginalDescriptor.ResetValue(component);

        /// <inheritdoc/>
        public override void SetValue(object? component, object? value) => OriginalDescriptor.SetValue(component, value);

        /// <inheritdoc/>
        public override bool ShouldSerializeValue(object component) => OriginalDescriptor.ShouldSerializeValue(component);

        /// <summary>
        /// Creates a collection of attributes for the property descriptor.
        /// </summary>
        /// <returns>
        /// An <see cref="AttributeCollection"/> containing the attributes for this property descriptor.
        /// </returns>
        protected override AttributeCollection CreateAttributeCollection()
        {
            // The attribute array is rewritten before the base builds the collection, so the
            // category shown in the grid comes from ResourceName rather than the category declared
            // on the wrapped property.
            AttributeArray = AttributeArray.Select(SelectAttribute).ToArray();

            return base.CreateAttributeCollection();
        }

        /// <summary>
        /// Replaces an <see cref="XYPlotterCategoryAttribute"/> with one that uses the resource key of this descriptor.
        /// </summary>
        /// <param name="attribute">The attribute to inspect and possibly replace.</param>
        /// <returns>
        /// Returns a new <see cref="XYPlotterCategoryAttribute"/> if the attribute is an XYPlotter category attribute; 
        /// otherwise, returns the original attribute.
        /// </returns>
        private Attribute SelectAttribute(Attribute attribute)
        {
            // Only the XYPlotter category attribute is swapped; display name, description and all
            // other attributes pass through unchanged.
            if (attribute is not XYPlotterCategoryAttribute)
            {
                return attribute;
            }

            // The replacement uses the single-argument constructor, so any sort order given on the
            // original category attribute is not carried over.
            return new XYPlotterCategoryAttribute(this.ResourceName!);
        }

        #endregion Methods
    }
}
