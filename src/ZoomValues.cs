namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Provides a structure for storing the corners of a zoomed-in area and associated properties in an XYPlotter graph.
    /// </summary>
    public struct ZoomValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomValues"/> struct with the specified zoom boundaries and state.
        /// </summary>
        /// <param name="xMin">The minimum x-coordinate of the zoomed area.</param>
        /// <param name="xMax">The maximum x-coordinate of the zoomed area.</param>
        /// <param name="yMin">The minimum y-coordinate of the zoomed area.</param>
        /// <param name="yMax">The maximum y-coordinate of the zoomed area.</param>
        /// <param name="zoomEnabled">If set to <b>true</b>, zooming is enabled; otherwise, zooming is disabled.</param>
        public ZoomValues(double xMin, double xMax, double yMin, double yMax, bool zoomEnabled)
        {
            // Properties are assigned one by one because a struct constructor must set every
            // auto-property before it returns.
            ZoomEnabled = zoomEnabled;
            XMin = xMin;
            XMax = xMax;
            YMin = yMin;
            YMax = yMax;
        }

        /// <summary>
        /// Gets or sets the maximum x-coordinate of the zoomed area.
        /// </summary>
        public double XMax { get; set; }

        /// <summary>
        /// Gets or sets the minimum x-coordinate of the zoomed area.
        /// </summary>
        public double XMin { get; set; }

        /// <summary>
        /// Gets or sets the maximum y-coordinate of the zoomed area.
        /// </summary>
        public double YMax { get; set; }

        /// <summary>
        /// Gets or sets the minimum y-coordinate of the zoomed area.
        /// </summary>
        public double YMin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether zooming is enabled.
        /// </summary>
        /// <value>
        /// <b>true</b> if zooming is enabled; otherwise, <b>false</b>.
        /// </value>
        public bool ZoomEnabled { get; set; }

        /// <summary>
        /// Determines whether the zoom values are empty (all coordinates are zero).
        /// </summary>
        /// <returns>
        /// <b>true</b> if all zoom values are zero; otherwise, <b>false</b>.
        /// </returns>
        public bool IsEmpty() => XMin == 0 && XMax == 0 && YMin == 0 && YMax == 0;

        /// <summary>
        /// Resets the zoom values to their default state (all coordinates are set to zero).
        /// </summary>
        public void Reset()
        {
            // Reset clears only the coordinates; ZoomEnabled keeps its value, and afterwards
            // IsEmpty returns true.
            XMin = 0;
            XMax = 0;
            YMin = 0;
            YMax = 0;
        }
    }
}
