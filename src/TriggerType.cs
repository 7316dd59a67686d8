using torneTec.Common.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Indicates, what type a trigger condition has.
    /// </summary>
    public enum TriggerType
    {
        /// <summary>
        /// No trigger condition was defined.
        /// </summary>
        None,

        /// <summary>
        /// The trigger condition is defined as "start trigger".
        /// </summary>
        StartTrigger,

        /// <summary>
        /// The trigger condition is defined as "stop trigger"
        /// </summary>
        StopTrigger
    }
}
