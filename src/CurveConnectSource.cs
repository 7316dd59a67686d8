namespace torneTec.Visualization.Instruments.XYPlotter
{
    using torneTec.Common.PropertyGrid;
    
    /// <summary>
    /// Indicates the source of values, that should be connected with the curve.
    /// </summary>
    public enum CurveConnectSource
    {
        /// <summary>
        /// Should the curve be connected with the x-axis.
        /// </summary>
        XAxis,

        /// <summary>
        /// Should the curve be connected with the y-axis.
        /// </summary>
        YAxis,

        /// <summary>
        /// A 3D chart is connected
        /// </summary>
        Chart
    }

    
    /// <summary>
    /// Indicates the part of the curve, that was connected correctly.
    /// </summary>
    public enum CurvePart
    {
        /// <summary>
        /// Should the x-variable of the curve be connected.
        /// </summary>
        XVariable,

        /// <summary>
        /// Should the y-variable of the curve be connected.
        /// </summary>
        YVariable,
    }
}
