namespace torneTec.Visualization.Instruments.XYPlotter
{
    using torneTec.Common.PropertyGrid;

    /// <summary>
    /// Indicates, why a curve can't connect or not connect correctly with a variable.
    /// </summary>
    public enum CurveConnectionState
    {
        /// <summary>
        /// The variable is a valid measurement variable.
        /// </summary>
        ValidMeasurement,

        /// <summary>
        /// The variable is a valid parameter variable.
        /// </summary>
        ValidParameter = 2,

        /// <summary>
        /// The variable is from another raster.
        /// </summary>
        NotSameRasterMeasurement,

        /// <summary>
        /// The variable does not have the same type as the other one(s).
        /// </summary>
        MixedConnection,

        /// <summary>
        /// If the variable is a scalar measurement, it is converted to an array if the other variable is an array too.
        /// 
        /// If the variable is a scalar measurement and the other variable a recoding variable, it is converted to a scalar value of the variable connected with the recording variable.
        /// If the variable is a recoding and the other variable a scalar measurement, it is converted to a scalar value of the variable containing the recorded values.
        /// If the variable is a recoding and the other variable is also a recoding one, the variables are connected accroding the defintion of the recording.
        /// 
        /// Otherwise MeasurementArray will be used.
        /// </summary>
        ValidMeasurementArray,

        /// <summary>
        /// The variable is an array of other size than the other one(s).
        /// </summary>
        DifferentSizeMeasurementArray,

        /// <summary>
        /// A recording and a measurement variable are connected.
        /// </summary>
        MixedMeasurmentAndRecoding
    }
}
