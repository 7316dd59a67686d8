/*
 * Shows two read-only facts about one variable manager, its device display name and its raster
 * name, as property grid entries labelled by resource-based name and description attributes.
 */
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    public class VariableManagerPropertyAccessPlotter : VariableManagerPropertyAccess
    {
        /// <summary>
        /// Nothing is stored here; the manager goes to the base class, and the getters read it back
        /// through the inherited VariableManager property.
        /// </summary>
        public VariableManagerPropertyAccessPlotter(VariableManagerBase variableManager)
            : base(variableManager)
        {
        }

        #region other settings

        /// <summary>
        /// name of the device
        /// </summary>
        [XYPlotterDisplayNameAttribute(nameof(Resources.VariableProperties_DisplayName_Platform))]
        [XYPlotterDescriptionAttribute(nameof(Resources.VariableProperties_Description_Platform))]
        [SortOrder(9999)]
        [torneTec.Visualization.HelpID(503451657)]
        public string Platform
        {
            get
            {
                // Read from the manager on every call, so the grid shows the current value. With
                // no setter, the grid cannot change it.
                return this.VariableManager.DeviceDisplayName;
            }
        }

        /// <summary>
        /// name of the raster
        /// </summary>
        [XYPlotterDisplayNameAttribute(nameof(Resources.VariableProperties_DisplayName_Raster))]
        [XYPlotterDescriptionAttribute(nameof(Resources.VariableProperties_Description_Raster))]
        [SortOrder(9998)]
        [torneTec.Visualization.HelpID(503451658)]
        public string Raster
        {
            get
            {
                // Same live pass-through as Platform, here for the raster name.
                return this.VariableManager.RasterName;
            }
        }

        #endregion other settings
    }
}
