/*
 * Enumerates whether data cursor information stays fixed or follows the cursor, each value
 * carrying a localizable description for display in property grids.
 */
using torneTec.Common.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Position of the data cursor information.
    /// </summary>
    public enum DataFieldPosition
    {
        /// <summary>
        /// Zero makes this the default value of the type.
        /// </summary>
        [LocalizableEnumDescription("Enum_DataCursor_InfoPosition_Fix", "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")]
        FixPosition = 0,
        [LocalizableEnumDescription("Enum_DataCursor_InfoPosition_Follow", "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")]
        FollowCursor = 1
    }
}
