// The XY plotter's own COM interfaces, declared from what the instrument implements (the explicit
// interface members in src/). They live in the plug-in because they use its own types (DataFieldPosition).
// Member names and the namespace are bound by string in Delegate.CreateDelegate, so they must stay exact.
using System.Collections;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Common.Types.Automation.Events;
using torneTec.Visualization.Instruments.XYPlotter;

namespace torneTec.Visualization.Automation
{
    /// <summary>
    /// Declares in one flat interface what the internal side splits up: the plotter-specific
    /// members of IXYPlotterInstrumentInternal plus those of IInstrumentCoreInternal,
    /// ISupportsBackgroundInternal, ISupportsBorderInternal, ISupportsCustomColorInternal,
    /// ISupportsCustomFontInternal and IZOrderInternal. Its sub-objects are typed as the IVi
    /// interfaces below, where the internal counterparts return the IXYPlotter...Internal types.
    /// </summary>
    public interface IViXYPlotterInstrument
    {
        bool Active { get; set; }
        int AxisColor { get; set; }
        IViBackground Background { get; }
        IViBorder Border { get; }
        IViXYPlotterCursor Cursor { get; }
        IViXYPlotterCurves Curves { get; }
        string CustomData { get; set; }
        IViCustomProperties CustomProperties { get; }
        string Description { get; set; }
        IViXYPlotterGrid Grid { get; }
        bool IsMainItem { get; set; }
        string LayoutName { get; }
        IViXYPlotterLayoutSettings LayoutSettings { get; }
        string Name { get; set; }
        /// <summary>
        /// Parent and ProcessControl are typed as object, so a client gets no static type for them
        /// and has to bind late.
        /// </summary>
        object Parent { get; }
        IRectangle Position { get; }
        object ProcessControl { get; }
        IViInstrumentScript Script { get; }
        /// <summary>
        /// Selected has no setter; through this interface the selection changes only by Select,
        /// SelectMulti and Deselect.
        /// </summary>
        bool Selected { get; }
        SelectionBorderStyle SelectionBorderStyle { get; set; }
        IViXYPlotterTimeCursor TimeCursor { get; }
        string ToolTip { get; set; }
        string TypeName { get; }
        int UniqueID { get; }
        bool UseCustomColors { get; set; }
        bool UseCustomFonts { get; set; }
        /// <summary>
        /// Both axes share the one IViXYPlotterAxis interface, so a member added there applies to X
        /// and Y alike.
        /// </summary>
        IViXYPlotterAxis XAxis { get; }
        IViXYPlotterAxis YAxis { get; }
        IViXYPlotterZoom Zoom { get; }
        void Delete();
        void Deselect();
        void MoveDown();
        void MoveToBottom();
        void MoveToTop();
        void MoveUp();
        void Redraw();
        void Select();
        void SelectMulti();
    }

    // Declares all events itself: inheriting the base event interfaces would make the instrument's
    // forwarding event accessors implement them and call themselves.
    public interface IViXYPlotterInstrumentEvents
    {
        /// <summary>
        /// Holds the 20 events of IViConnectableInstrumentEvents, IViInstrumentCoreEvents and
        /// IViInstrumentCoreUserInputEvents, each with the same delegate type. An event added to
        /// one of those interfaces does not reach this one by itself and has to be declared here as
        /// well.
        /// </summary>
        event IConnectableInstrumentEvents_ConnectionAdded_EventHandler ConnectionAdded;
        event IConnectableInstrumentEvents_ConnectionAdding_EventHandler ConnectionAdding;
        event IConnectableInstrumentEvents_ConnectionDeleted_EventHandler ConnectionDeleted;
        event IConnectableInstrumentEvents_ConnectionDeleting_EventHandler ConnectionDeleting;
        event IInstrumentCoreEvents_CustomPropertyChanged_EventHandler CustomPropertyChanged;
        event IInstrumentCoreEvents_Deleting_EventHandler Deleting;
        event IInstrumentCoreUserInputEvents_KeyDown_EventHandler KeyDown;
        event IInstrumentCoreUserInputEvents_KeyPress_EventHandler KeyPress;
        event IInstrumentCoreUserInputEvents_KeyUp_EventHandler KeyUp;
        event IInstrumentCoreUserInputEvents_MouseClick_EventHandler MouseClick;
        event IInstrumentCoreUserInputEvents_MouseDoubleClick_EventHandler MouseDoubleClick;
        event IInstrumentCoreUserInputEvents_MouseDown_EventHandler MouseDown;
        event IInstrumentCoreUserInputEvents_MouseEnter_EventHandler MouseEnter;
        event IInstrumentCoreUserInputEvents_MouseHover_EventHandler MouseHover;
        event IInstrumentCoreUserInputEvents_MouseLeave_EventHandler MouseLeave;
        event IInstrumentCoreUserInputEvents_MouseMove_EventHandler MouseMove;
        event IInstrumentCoreUserInputEvents_MouseUp_EventHandler MouseUp;
        event IInstrumentCoreUserInputEvents_MouseWheel_EventHandler MouseWheel;
        event IInstrumentCoreEvents_SelectionStateChanged_EventHandler SelectionStateChanged;
        event IConnectableInstrumentEvents_ValidStateChanged_EventHandler ValidStateChanged;
    }

    /// <summary>
    /// LineStyle takes None or Straight, and PointStyle one of the PointStyleConstants from
    /// PointNone to PointOpenTriangleDown; they are two separate properties.
    /// </summary>
    public interface IViXYPlotterCurve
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
        /// XVariable and YVariable have no setters: a client changes what a curve shows through the
        /// settable MainVariable or Connection of the returned object, not by replacing it.
        /// </summary>
        IViXYPlotterVariable XVariable { get; }
        IViXYPlotterVariable YVariable { get; }
        /// <summary>
        /// A curve is created through IViXYPlotterCurves.Add but removed through its own Remove;
        /// the collection has no removal member.
        /// </summary>
        void Remove();
    }

    /// <summary>
    /// Add takes no arguments and returns the new curve, whose settings are then made through
    /// IViXYPlotterCurve; Count and Item give indexed access.
    /// </summary>
    public interface IViXYPlotterCurves
    {
        int Count { get; }
        IViXYPlotterCurve Add();
        /// <summary>
        /// Returns the non-generic IEnumerator, the form that COM interop can expose as the
        /// collection's enumerator to COM clients.
        /// </summary>
        IEnumerator GetEnumerator();
        IViXYPlotterCurve Item(int Index);
    }

    /// <summary>
    /// Besides the members of IXYPlotterVariableInternal, this carries the Connection of
    /// ISupportsConnectionInternal and the ConnectionAssignment of ISupportsConnectionAssignment.
    /// Here ConnectionAssignment is typed IViConnectionAssignment, although that internal interface
    /// returns IConnectionAssignmentInternal.
    /// </summary>
    public interface IViXYPlotterVariable
    {
        object Connection { get; set; }
        IViConnectionAssignment ConnectionAssignment { get; }
        /// <summary>
        /// ConversionMode is either slvNative or slvMath.
        /// </summary>
        SourceConvertedModeConstants ConversionMode { get; set; }
        IViCustomValueConversion CustomValueConversion { get; }
        /// <summary>
        /// IsMainVariableValid has no setter, so a client can read validity but cannot set it.
        /// </summary>
        bool IsMainVariableValid { get; }
        object MainVariable { get; set; }
    }

    /// <summary>
    /// ScalingMode takes one of the three ScalingModeConstants values (fixed, extended, auto), and
    /// TicFormat one of four TicFormatConstants, TicFormatNone among them. AnnotationFont and
    /// LabelFont are get-only, so no font object can be assigned to an axis.
    /// </summary>
    public interface IViXYPlotterAxis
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

    public interface IViXYPlotterGrid
    {
        bool Enabled { get; set; }
        int MinorTics { get; set; }
    }

    public interface IViXYPlotterCursor
    {
        bool AlwaysVisible { get; set; }
        bool DeltaCursor { get; set; }
        bool HeaderVisible { get; set; }
        DataFieldPosition InfoFieldPosition { get; set; }
        bool SingleCursor { get; set; }
        bool StickOnCurve { get; set; }
    }

    public interface IViXYPlotterTimeCursor
    {
        bool Enabled { get; set; }
        double Time { get; set; }
        bool TimeInfoVisible { get; set; }
    }

    /// <summary>
    /// CurveSymbolPosition takes one of two values, Chart or Legend.
    /// </summary>
    public interface IViXYPlotterLayoutSettings
    {
        bool AutoHideElements { get; set; }
        XYPlotterCurveSymbolPosition CurveSymbolPosition { get; set; }
        bool CurveSymbolVisible { get; set; }
        bool ShowAxisLabel { get; set; }
        bool ShowScale { get; set; }
        bool ShowScaleLabels { get; set; }
    }

    /// <summary>
    /// Execute takes the four bounds in the order XMin, XMax, YMin, YMax, the same order as
    /// IXYPlotterZoomInternal.Execute, so a forwarding call passes them through by position.
    /// </summary>
    public interface IViXYPlotterZoom
    {
        bool Enabled { get; set; }
        void Execute(double XMin, double XMax, double YMin, double YMax);
    }
}

// The instrument's COM source interface; only named in [ComSourceInterfaces].
namespace torneTec.Visualization.Automation.COMEvents
{
    /// <summary>
    /// It has the same simple name as the event interface in torneTec.Visualization.Automation, so
    /// code that imports both namespaces has to qualify it.
    /// </summary>
    public interface IViXYPlotterInstrumentEvents
    {
    }
}
