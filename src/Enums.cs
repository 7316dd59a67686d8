namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Enumeration for all trace priorities.
    /// </summary>
    public enum TracePriority
    {
        /// <summary>
        /// Marks a trace of low priority.
        /// </summary>
        Low = 0x0000,

        /// <summary>
        /// Marks a trace of medium priority.
        /// </summary>
        Medium = 0x0001,

        /// <summary>
        /// Marks a trace of high priority.
        /// </summary>
        High = 0x0002,

        /// <summary>
        /// Marks a trace of all priorities.
        /// </summary>
        All = 0xffff
    }
    
    /// <summary>
    /// Enumeration for all trace types.
    /// </summary>
    public enum TraceType
    {
        /// <summary>
        /// Marks an XYPlotter trace concerning signals.
        /// </summary>
        Signals = 0x0001,

        /// <summary>
        /// Marks an XYPlotter trace concerning axes.
        /// </summary>
        Axes = 0x0002,

        /// <summary>
        /// Marks an XYPlotter trace concerning resources.
        /// </summary>
        Resources = 0x0004,

        /// <summary>
        /// Marks an XYPlotter trace concerning performance.
        /// </summary>
        Performance = 0x0008,

        /// <summary>
        /// Marks an XYPlotter trace concerning the ValueStore.
        /// </summary>
        ValueStore = 0x0010,

        /// <summary>
        /// Marks an XYPlotter trace concerning the measurement configuration.
        /// </summary>
        MeasurementConfiguration = 0x0020,
        
        /// <summary>
        /// Marks an XYPlotter trace of all types.
        /// </summary>
        All = 0xffff
    }
}
