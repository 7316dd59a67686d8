namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Delegate to which values should be converted.
    /// </summary>
    public delegate void CalculateConvertedValuesDelegate(double[] values);
}
