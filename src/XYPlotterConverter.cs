/*
 * Builds the property list for an XYPlotter instrument, changing only its SelectedElement entry by
 * the type of element it currently holds. A selected XYPlot removes the entry. A selected XAxis,
 * YAxis or Curve is wrapped in a SelectedElementPropertyDescriptor, which swaps its
 * XYPlotterCategoryAttribute for one with the matching resource key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Provides type conversion and dynamic property handling for <b>XYPlotter</b> instruments and their associated elements.
    /// </summary>
    public class XYPlotterConverter : InstrumentRootConverter
    {
        /// <inheritdoc/>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext? context, object? value, Attribute[]? attributes)
        {
            PropertyDescriptorCollection props = base.GetProperties(context, value, attributes);
            List<PropertyDescriptor> descriptors = [];

            if (props is not null)
            {
                foreach (PropertyDescriptor propertyDescriptor in props)
                {
                    if (value is XYPlotterInstrument && propertyDescriptor.Name == "SelectedElement")
                    {
                        // Each branch reads the value again; the types are tested in this order
                        // and the first match wins.
                        if (propertyDescriptor.GetValue(value) is XYPlot)
                        { 
                            // With a plot selected, the entry is left out of the grid entirely.
                            continue; 
                        }
                        else if (propertyDescriptor.GetValue(value) is XAxis)
                        {
                            descriptors.Add(new SelectedElementPropertyDescriptor(propertyDescriptor, "XYPlotterInstrument_Selected_XAxis_Category"));
                            continue;
                        }
                        else if (propertyDescriptor.GetValue(value) is YAxis)
                        {
                            descriptors.Add(new SelectedElementPropertyDescriptor(propertyDescriptor, "XYPlotterInstrument_Selected_YAxis_Category"));
                            continue;
                        }
                        else if (propertyDescriptor.GetValue(value) is Curve)
                        {
                            descriptors.Add(new SelectedElementPropertyDescriptor(propertyDescriptor, "XYPlotterInstrument_Selected_Curve_Category"));
                            continue;
                        }
                    }

                    // Every other property, and a SelectedElement holding null or another type,
                    // passes through unchanged.
                    descriptors.Add(propertyDescriptor);
                }
            }

            return new PropertyDescriptorCollection([.. descriptors]);
        }
    }
}
