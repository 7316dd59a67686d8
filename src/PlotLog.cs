using System.Diagnostics;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Provides logging functionality for the Visualization.XYPlotter package with configurable trace output, priority, and type.
    /// </summary>
    public static class PlotLog
    {
        /// <summary>
        /// Gets or sets a value indicating whether trace output is enabled.
        /// </summary>
        private static readonly bool TraceOutput = true;

        /// <summary>
        /// Gets or sets the priority level for trace output.
        /// </summary>
        /// <remarks>
        /// Unless this value is <b>All</b>, only messages with this priority are logged.
        /// </remarks>
        public static TracePriority TracePriority { get; set; } = TracePriority.All;

        /// <summary>
        /// Gets or sets the type of trace logging.
        /// </summary>
        /// <remarks>
        /// This determines whether XYPlotter or all logging is active.
        /// </remarks>
        public static TraceType TraceType { get; set; } = TraceType.All;

        /// <summary>
        /// Logs an error message if TRACE_ERROR is enabled.
        /// </summary>
        /// <param name="info">The error message to log.</param>
        [Conditional("TRACE_ERROR")]
        public static void Error(string info)
        {
            // Empty method body (calls are removed by the compiler if TRACE_ERROR is not set)
        }

        /// <summary>
        /// Logs an error message with a specified trace type if TRACE_ERROR is enabled.
        /// </summary>
        /// <param name="info">The error message to log.</param>
        /// <param name="traceType">The type of trace being logged.</param>
        [Conditional("TRACE_ERROR")]
        public static void Error(string info, TraceType traceType)
        {
            // Empty method body (calls are removed by the compiler if TRACE_ERROR is not set)
        }

        /// <summary>
        /// Logs an error message with a specified trace priority if TRACE_ERROR is enabled.
        /// </summary>
        /// <param name="info">The error message to log.</param>
        /// <param name="tracePriority">The priority of the trace message.</param>
        [Conditional("TRACE_ERROR")]
        public static void Error(string info, TracePriority tracePriority)
        {
            // Empty method body (calls are removed by the compiler if TRACE_ERROR is not set)
        }

        /// <summary>
        /// Logs an error message with a specified trace type and priority if TRACE_ERROR is enabled.
        /// </summary>
        /// <param name="info">The error message to log.</param>
        /// <param name="traceType">The type of trace being logged.</param>
        /// <param name="tracePriority">The priority of the trace message.</param>
        [Conditional("TRACE_ERROR")]
        public static void Error(string info, TraceType traceType, TracePriority tracePriority)
        {
            // A message is dropped when its type shares no bit with the configured TraceType, or
            // when a specific priority is configured and the message priority differs from it;
            // with TracePriority.All every priority passes.
            if (((PlotLog.TraceType & traceType) == 0) || (PlotLog.TracePriority != TracePriority.All && tracePriority != TracePriority))
            {
                return;
            }

            // The type name goes in front of the text with two spaces, for example "XYPlotter
            // axis missing".
            string message = traceType.ToString() + "  " + info;

            // TraceOutput is a readonly field set to true, so this check never suppresses output
            // in the shown code.
            if (PlotLog.TraceOutput)
            {
                Trace.TraceError(message);
            }
        }

        /// <summary>
        /// Logs an informational message if TRACE_INFO is enabled.
        /// </summary>
        /// <param name="info">The informational message to log.</param>
        [Conditional("TRACE_INFO")]
        public static void Info(string info)
        {
            // Empty method body (calls are removed by the compiler if TRACE_INFO is not set)
        }

        /// <summary>
        /// Logs an informational message with a specified trace type if TRACE_INFO is enabled.
        /// </summary>
        /// <param name="info">The informational message to log.</param>
        /// <param name="traceType">The type of trace being logged.</param>
        [Conditional("TRACE_INFO")]
        public static void Info(string info, TraceType traceType)
        {
            // Empty method body (calls are removed by the compiler if TRACE_INFO is not set)
        }

        /// <summary>
        /// Logs an informational message with a specified trace priority if TRACE_INFO is enabled.
        /// </summary>
        /// <param name="info">The informational message to log.</param>
        /// <param name="tracePriority">The priority of the trace message.</param>
        [Conditional("TRACE_INFO")]
        public static void Info(string info, TracePriority tracePriority)
        {
            // Empty method body (calls are removed by the compiler if TRACE_INFO is not set)
        }

        /// <summary>
        /// Logs an informational message with a specified trace type and priority if TRACE_INFO is enabled.
        /// </summary>
        /// <param name="info">The informational message to log.</param>
        /// <param name="traceType">The type of trace being logged.</param>
        /// <param name="tracePriority">The priority of the trace message.</param>
        [Conditional("TRACE_INFO")]
        public static void Info(string info, TraceType traceType, TracePriority tracePriority)
        {
            // Same filter as Error: the type mask must overlap and the priority must match unless
            // All is configured.
            if (((PlotLog.TraceType & traceType) == 0) || (PlotLog.TracePriority != TracePriority.All && tracePriority != TracePriority))
            {
                return;
            }

            string message = traceType.ToString() + "  " + info;

            // Output goes to System.Diagnostics.Trace, so it only appears where trace listeners
            // are registered.
            if (PlotLog.TraceOutput)
            {
                Trace.TraceInformation(message);
            }
        }

        /// <summary>
        /// Logs a warning message if TRACE_WARNING is enabled.
        /// </summary>
        /// <param name="info">The warning message to log.</param>
        [Conditional("TRACE_WARNING")]
        public static void Warning(string info)
        {
            // Empty method body (calls are removed by the compiler if TRACE_WARNING is not set)
        }

        /// <summary>
        /// Logs a warning message with a specified trace type if TRACE_WARNING is enabled.
        /// </summary>
        /// <param name="info">The warning message to log.</param>
        /// <param name="traceType">The type of trace being logged.</param>
        [Conditional("TRACE_WARNING")]
        public static void Warning(string info, TraceType traceType)
        {
            // Empty method body (calls are removed by the compiler if TRACE_WARNING is not set)
        }

        /// <summary>
        /// Logs a warning message with a specified trace priority if TRACE_WARNING is enabled.
        /// </summary>
        /// <param name="info">The warning message to log.</param>
        /// <param name="tracePriority">The priority of the trace message.</param>
        [Conditional("TRACE_WARNING")]
        public static void Warning(string info, TracePriority tracePriority)
        {
            // Empty method body (calls are removed by the compiler if TRACE_WARNING is not set)
        }

        /// <summary>
        /// Logs a warning message with a specified trace type and priority if TRACE_WARNING is enabled.
        /// </summary>
        /// <param name="info">The warning message to log.</param>
        /// <param name="traceType">The type of trace being logged.</param>
        /// <param name="tracePriority">The priority of the trace message.</param>
        [Conditional("TRACE_WARNING")]
        public static void Warning(string info, TraceType traceType, TracePriority tracePriority)
        {
            // Same filter as Error and Info; only the Trace call that follows differs.
            if (((PlotLog.TraceType & traceType) == 0) || (PlotLog.TracePriority != TracePriority.All && tracePriority != TracePriority))
            {
                return;
            }

            string message = traceType.ToString() + "  " + info;

            if (PlotLog.TraceOutput)
            {
                Trace.TraceWarning(message);
            }
        }
    }
}
