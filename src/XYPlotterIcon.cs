namespace torneTec.Visualization.Instruments.XYPlotter
{
    using torneTec.Common;
    using torneTec.Visualization.Instruments.XYPlotter.Properties;

    /// <summary>
    /// A class for the instrument icon.
    /// </summary>
    /// <seealso cref="InstrumentIcon" />
    public sealed class XYPlotterIcon : InstrumentIcon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XYPlotterIcon"/> class.
        /// </summary>
        public XYPlotterIcon()
            : base(Resources.XYPlotterInstrument)
        {
        }
    }
}
