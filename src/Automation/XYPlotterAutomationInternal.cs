// The XY plotter's own internal automation interfaces (what the COM entry points forward to), declared
// from what the instrument implements (the explicit interface members in src/).
using System.Collections;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Instruments.XYPlotter;

namespace torneTec.Visualization.Automation.Internal
{
    /// <summary>
    /// Holds only what is particular to the XY plotter. The shared instrument members such as
    /// Active, Name and Select come from IInstrumentCoreInternal and the other host internal
    /// interfaces, which IViXYPlotterInstrument joins with these into one COM interface.
    /// </summary>
    public interface IXYPlotterInstrumentInternal
    {
        int AxisColor { get; set; }
        /// <summary>
        /// Each sub-object is typed as its internal interface here, where IViXYPlotterInstrument
        /// types the same members as the IVi ones.
        /// </summary>
        IXYPlotterCursorInternal Cursor { get; }
        IXYPlotterCurvesInternal Curves { get; }
        IXYPlotterGridInternal Grid { get; }
        IXYPlotterLayoutSettingsInternal LayoutSettings { get; }
        IXYPlotterTimeCursorInternal TimeCursor { get; }
        IXYPlotterAxisInternal XAxis { get; }
        IXYPlotterAxisInternal YAxis { get; }
        IXYPlotterZoomInternal Zoom { get; }
    }

    public interface IXYPlotterCurveInternal
    {
        bool Active { get; set; }
        int Color { get; set; }
        bool Enabled { get; set; }
        bool LimitDataPoints { get; set; }
        XYPlotterLineStyle LineStyle { get; set; }
        int LineWidth { get; set; }
        string Name { get; set; }
        int NumberOfDisplayedDataPoints { get; set; }
        double PointSize { get; set; }
        PointStyleConstants PointStyle { get; set; }
        bool SmoothModeEnabled { get; set; }
        /// <summary>
        /// X and Y variables share the one IXYPlotterVariableInternal interface.
        /// </summary>
        IXYPlotterVariableInternal XVariable { get; }
        IXYPlotterVariableInternal YVariable { get; }
        void Remove();
    }

    public interface IXYPlotterCurvesInternal
    {
        int Count { get; }
        IXYPlotterCurveInternal Add();
        IEnumerator GetEnumerator();
        /// <summary>
        /// Same role as IViXYPlotterCurves.Item; only the parameter name's case differs (index
        /// against Index).
        /// </summary>
        IXYPlotterCurveInternal Item(int index);
    }

    /// <summary>
    /// Lacks the Connection and ConnectionAssignment of IViXYPlotterVariable, which the host
    /// declares in ISupportsConnectionInternal and ISupportsConnectionAssignment.
    /// IsMainVariableValid and MainVariable match ISupportsMainVariableInternal.
    /// </summary>
    public interface IXYPlotterVariableInternal
    {
        SourceConvertedModeConstants ConversionMode { get; set; }
        /// <summary>
        /// Typed ICustomValueConversionInternal, which carries an EnabledChanged event that the
        /// COM-side IViCustomValueConversion does not declare.
        /// </summary>
        ICustomValueConversionInternal CustomValueConversion { get; }
        bool IsMainVariableValid { get; }
        object MainVariable { get; set; }
    }

    /// <summary>
    /// One interface serves both the X and the Y axis, as on the COM side.
    /// </summary>
    public interface IXYPlotterAxisInternal
    {
        IFontWrapper AnnotationFont { get; }
        string Label { get; set; }
        IFontWrapper LabelFont { get; }
        double Max { get; set; }
        double Min { get; set; }
        ScalingModeConstants ScalingMode { get; set; }
        TicFormatConstants TicFormat { get; set; }
        void Rescale();
    }

    public interface IXYPlotterGridInternal
    {
        bool Enabled { get; set; }
        int MinorTics { get; set; }
    }

    public interface IXYPlotterCursorInternal
    {
        bool AlwaysVisible { get; set; }
        bool DeltaCursor { get; set; }
        bool HeaderVisible { get; set; }
        DataFieldPosition InfoFieldPosition { get; set; }
        bool SingleCursor { get; set; }
        bool StickOnCurve { get; set; }
    }

    public interface IXYPlotterTimeCursorInternal
    {
        bool Enabled { get; set; }
        double Time { get; set; }
        bool TimeInfoVisible { get; set; }
    }

    public interface IXYPlotterLayoutSettingsInternal
    {
        bool AutoHideElements { get; set; }
        XYPlotterCurveSymbolPosition CurveSymbolPosition { get; set; }
        bool CurveSymbolVisible { get; set; }
        bool ShowAxisLabel { get; set; }
        bool ShowScale { get; set; }
        bool ShowScaleLabels { get; set; }
    }

    public interface IXYPlotterZoomInternal
    {
        bool Enabled { get; set; }
        /// <summary>
        /// The parameters are in the same order as IViXYPlotterZoom.Execute; only their names' case
        /// differs.
        /// </summary>
        void Execute(double xMin, double xMax, double yMin, double yMax);
    }
}
