/*
 * Groups integer command identifiers as compile-time constants for removing curves, stepping to
 * the previous or next curve, enabling curve, grid and cursor, and rescaling.
 */
namespace torneTec.Visualization.Instruments.XYPlotter
{   
    /// <summary>
    /// Id's for the commands used in the toolbar and context menu
    /// </summary>
    public class XYPlotterCommandIDs
    {
        #region Remove
        /// <summary>
        /// Values run consecutively from 37900 through 37906, so no two commands share an
        /// identifier.
        /// </summary>
        public const int ID_REMOVE_CURVE = 37900;
        #endregion

        #region Activate
        public const int ID_ACTIVATE_PREVIOUS_CURVE = 37901;
        public const int ID_ACTIVATE_NEXT_CURVE = 37902;
        #endregion

        #region Enable
        public const int ID_ACTIVATE_ENABLE_CURVE = 37903;
        public const int ID_ACTIVATE_ENABLE_GRID = 37904;
        public const int ID_ACTIVATE_ENABLE_CURSOR = 37905;
        #endregion

        #region Rescale
        public const int ID_RESCALE = 37906;
        #endregion
    }
}
