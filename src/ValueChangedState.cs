namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Indicates, which part of the curve has changed.
    /// </summary>
   public enum ValueChangedState
    {
        /// <summary>
        /// Indicates, that there was no change
        /// </summary>
        None,
        /// <summary>
        /// Indicates, that the update was performed by appending new points only
        /// </summary>
        AppendPoints = 2,
        /// <summary>
        /// Indicates, that the update was performed by a full update
        /// </summary>
        FullUpdate
    }
}
