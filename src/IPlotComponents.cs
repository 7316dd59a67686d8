namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Interface that provides access to necessary plot components.
    /// </summary>
    public interface IPlotComponents
    {
        /// <summary>
        /// Gets the curve manager.
        /// </summary>
        /// <value>The curve manager.</value>
        CurveManager Curves { get; }

        /// <summary>
        /// Gets the symbol view.
        /// </summary>
        /// <value>The symbol view.</value>
        SymbolView SymbolView { get; }
    }
}
