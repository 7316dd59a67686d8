namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// This class defines the limit values for rendering <b>Curve</b>s, including maximum line and marker (point) sizes.
    /// </summary>
    /// <remarks>
    /// <para>
    /// These limits are used in property setters (e.g., in <see cref="Curve"/>) to:
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>
    /// <b>Enforce valid line thickness</b> (<see cref="Curve.LineWidth"/>).
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// <b>Enforce valid marker size</b> (<see cref="Curve.PointSize"/>).
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    internal static class Limits
    {
        /// <summary>
        /// Maximum line size for <b>Curve</b> line thickness.
        /// </summary>
        /// <remarks>
        /// This value limits the maximum line size that can be applied to <see cref="Curve.LineWidth"/>.
        /// </remarks>
        public static int LineSizeMax => 50;

        /// <summary>
        /// Maximum marker (point) size for <b>Curve</b> markers.
        /// </summary>
        /// <remarks>
        /// This value limits the maximum marker size that can be applied to <see cref="Curve.PointSize"/>.
        /// </remarks>
        public static int PointSizeMax => 150;
    }
}
