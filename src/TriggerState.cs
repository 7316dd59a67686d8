using torneTec.Common.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Indicates the current trigger state of the XYPlotter.
    /// </summary>
    public enum TriggerState
    {
        /// <summary>
        /// No trigger condition was defined.
        /// </summary>
        None,

        /// <summary>
        /// A start trigger condition occured.
        /// </summary>
        StartTriggerOccured,

        /// <summary>
        /// A stop trigger condition occured.
        /// </summary>
        StopTriggerOccured
    }
}
