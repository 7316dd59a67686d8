/*
 * Connects an XYPlot's chart data cursor to the property grid and to COM automation. Each
 * IViXYPlotterCursor accessor first moves the call onto the STA invoker's thread when
 * InvokeRequired is true. It then opens an AutomationFlag scope, rejects calls once the owning
 * plot is invalid, and forwards through IXYPlotterCursorInternal to the public properties. Those
 * properties read and write the ChartDataCursor, which is fetched lazily from the plot, and the
 * setters raise PropertyChanged and mark the instrument modified. Serialization stores only the
 * owning plot and the chart cursor references.
 */
namespace torneTec.Visualization.Instruments.XYPlotter;

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using torneTec.Common;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Extensibility;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.PropertyGrid;

/// <summary>
/// The data cursor object that gives the possibility to navigate through the visualized signals.
/// </summary>
[Serializable]
[ComVisible(true)]
[ComDefaultInterface(typeof(IViXYPlotterCursor))]
[TypeConverter(typeof(ExpandableObjectConverter))]
public class DataCursor : MarshalByRefObject, IViXYPlotterCursor, ISerializable, INotifyPropertyChanged, IXYPlotterCursorInternal
{
    /// <inheritdoc cref="IViXYPlotterCursor.AlwaysVisible"/>
    bool IViXYPlotterCursor.AlwaysVisible
    {
        get {
            // When the caller is on another thread, the wrapper calls this same getter again
            // through m_STAInvoker, and its result is returned from here. The validity check and
            // the AutomationFlag scope then run inside that marshalled call.
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterCursor)this).AlwaysVisible);
                return m_STAInvoker.Call(m);
            }

            // The flag is created in a using block, so it is disposed even when the validity check
            // below throws.
            using (new AutomationFlag(true))
            {
                // IsValid is false when the owning plot is null or reports itself invalid. COM
                // callers then get a COMException instead of reaching the chart cursor.
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                // Through the internal interface, AlwaysVisible reads LimitToVisibleRegion, which
                // is the chart cursor's LimitToAxisRange.
                return ((IXYPlotterCursorInternal)this).AlwaysVisible;
            }
        }
        set {
            // The else branch matters here: after the marshalled call returns, the assignment must
            // not run a second time on the calling thread.
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterCursor)this).AlwaysVisible = v);
                m_STAInvoker.Call(m, value);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }

                    ((IXYPlotterCursorInternal)this).AlwaysVisible = value;
                }
            }
        }
    }

    /// <inheritdoc cref="IViXYPlotterCursor.DeltaCursor"/>
    bool IViXYPlotterCursor.DeltaCursor
    {
        get {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterCursor)this).DeltaCursor);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                // Reads DeltaCursorEnabled, which is true only when the cursor is enabled and in
                // delta mode.
                return ((IXYPlotterCursorInternal)this).DeltaCursor;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterCursor)this).DeltaCursor = v);
                m_STAInvoker.Call(m, value);
            }
            else
            {
                // Assigning false here disables the whole cursor and leaves DeltaMode as it was,
                // so single mode is switched off as well.
                using (new AutomationFlag(true))
                {
                    if (IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }

                    ((IXYPlotterCursorInternal)this).DeltaCursor = value;
                }
            }
        }
    }

    /// <inheritdoc cref="IViXYPlotterCursor.HeaderVisible"/>
    bool IViXYPlotterCursor.HeaderVisible
    {
        get {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterCursor)this).HeaderVisible);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                // Maps to DisplayInfoHeader, which is the chart cursor's
                // InfoElementCaptionEnabled.
                return ((IXYPlotterCursorInternal)this).HeaderVisible;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterCursor)this).HeaderVisible = v);
                m_STAInvoker.Call(m, value);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }

                    ((IXYPlotterCursorInternal)this).HeaderVisible = value;
                }
            }
        }
    }

    /// <inheritdoc cref="IViXYPlotterCursor.InfoFieldPosition"/>
    DataFieldPosition IViXYPlotterCursor.InfoFieldPosition
    {
        get {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<DataFieldPosition>(() => ((IViXYPlotterCursor)this).InfoFieldPosition);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                // Maps to DataFieldPosition, so any chart info type other than Stacked is reported
                // as FollowCursor.
                return ((IXYPlotterCursorInternal)this).InfoFieldPosition;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<DataFieldPosition>(v => ((IViXYPlotterCursor)this).InfoFieldPosition = v);
                m_STAInvoker.Call(m, value);
            }
            else
            {
                // An undefined enum value coming from a COM client passes this check, but the
                // DataFieldPosition setter then ignores it without an exception.
                using (new AutomationFlag(true))
                {
                    if (IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }

                    ((IXYPlotterCursorInternal)this).InfoFieldPosition = value;
                }
            }
        }
    }

    /// <inheritdoc cref="IViXYPlotterCursor.SingleCursor"/>
    bool IViXYPlotterCursor.SingleCursor
    {
        get {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterCursor)this).SingleCursor);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                // Returns false both when the cursor is disabled and when it is in delta mode.
                return ((IXYPlotterCursorInternal)this).SingleCursor;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterCursor)this).SingleCursor = v);
                m_STAInvoker.Call(m, value);
            }
            else
            {
                // Assigning false disables the cursor even when delta mode is active, because
                // SingleCursorEnabled only clears Enabled.
                using (new AutomationFlag(true))
                {
                    if (IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }

                    ((IXYPlotterCursorInternal)this).SingleCursor = value;
                }
            }
        }
    }

    /// <inheritdoc cref="IViXYPlotterCursor.StickOnCurve"/>
    bool IViXYPlotterCursor.StickOnCurve
    {
        get {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterCursor)this).StickOnCurve);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                // Maps straight to the chart cursor's StickOnCurve. The first access to
                // ChartCursor has already forced that value to true.
                return ((IXYPlotterCursorInternal)this).StickOnCurve;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterCursor)this).StickOnCurve = v);
                m_STAInvoker.Call(m, value);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }

                    ((IXYPlotterCursorInternal)this).StickOnCurve = value;
                }
            }
        }
    }

    /* Automation end */

    private ChartDataCursor? chartCursor;
    /// <summary>
    /// The owning plot. It supplies the chart cursor, the validity state and the instrument that is
    /// marked modified.
    /// </summary>
    private XYPlot xyplot;

    /// <summary>
    /// The field initializer runs for both constructors, so a deserialized instance also gets its
    /// own invoker; GetObjectData does not write it.
    /// </summary>
    private STAInvoker m_STAInvoker = new STAInvoker();

    /// <summary>
    /// Initializes a new instance of the <see cref="DataCursor"/> class.
    /// </summary>
    /// <param name="xyplot">The owner.</param>
    public DataCursor(XYPlot xyplot)
    {
        // chartCursor stays null here and is taken from xyplot.PlotChartContainer on the first
        // ChartCursor access, so the container must exist by then.
        this.xyplot = xyplot;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataCursor"/> class.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    protected DataCursor(SerializationInfo info, StreamingContext context)
    {
        // The keys match the nameof(XYPlot) and nameof(ChartDataCursor) names written by
        // GetObjectData.
        this.xyplot = info.GetValue<XYPlot>("XYPlot");
        // This can be null when the cursor was never accessed before serialization. The next
        // ChartCursor access then fetches it again and sets StickOnCurve back to true.
        this.chartCursor = info.GetValue<ChartDataCursor>("ChartDataCursor");
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Gets or sets a value indicating whether [cursor enabled].
    /// </summary>
    [Browsable(false)]
    public bool CursorEnabled
    {
        // Reading this triggers the lazy lookup of the chart cursor.
        get => ChartCursor.Enabled;
        set
        {
            // The event is raised only on a real change. An empty property name tells
            // INotifyPropertyChanged listeners that all properties may have changed, which fits
            // because both mode flags depend on Enabled. Unlike the other setters, this one does
            // not call SetModified.
            if (value != ChartCursor.Enabled)
            {
                ChartCursor.Enabled = value;
                OnPropertyChanged(string.Empty);
            }
        }
    }

    /// <summary>
    /// Gets or sets the data field position.
    /// </summary>
    /// <value>The data field position.</value>
    [XYPlotterDisplayName(nameof(Resources.Cursor_DisplayName_DataPosition))]
    [XYPlotterDescription(nameof(Resources.Cursor_Description_DataPosition))]
    [SortOrder(60)]
    [DependencyInvokeBinding(nameof(CursorEnabled), true)]
    [HelpID(503451668)]
    public DataFieldPosition DataFieldPosition
    {
        // Example: a chart cursor in Stacked reads as FixPosition; SignalWise or any other type
        // reads as FollowCursor.
        get => ConvertChartDataFieldPositionToXYPlotterFieldPosition(ChartCursor.DataCursorInfoType);
        set
        {
            // Values outside the enum are dropped silently, with no event and no modified mark.
            // For example, (DataFieldPosition)99 leaves the chart cursor unchanged.
            if (Enum.IsDefined(typeof(DataFieldPosition), value))
            {
                ChartCursor.DataCursorInfoType = ConvertXYPlotterDataFieldPositionToChartDataFieldPosition(value);
                OnPropertyChanged(nameof(DataFieldPosition));
                SetModified();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [delta cursor enabled].
    /// </summary>
    /// <value><c>true</c> if [delta cursor enabled]; otherwise, <c>false</c>.</value>
    [XYPlotterDisplayName(nameof(Resources.Cursor_DisplayName_DeltaMode))]
    [XYPlotterDescription(nameof(Resources.Cursor_Description_DeltaMode))]
    [SortOrder(90)]
    [HelpID(503451665)]
    public bool DeltaCursorEnabled
    {
        // Together with SingleCursorEnabled this forms a mutually exclusive pair. When Enabled is
        // false, both are false; when it is true, exactly one is true, chosen by DeltaMode.
        get => ChartCursor.Enabled && ChartCursor.DeltaMode;
        set
        {
            // True turns the cursor on in delta mode. False only clears Enabled, so setting this
            // to false while single mode is active also turns the single cursor off. DeltaMode
            // keeps its old value, and enabling through CursorEnabled later restores that mode.
            if (value is true)
            {
                ChartCursor.Enabled = true;
                ChartCursor.DeltaMode = true;
            }
            else
            {
                ChartCursor.Enabled = false;
            }

            // One write can change all three derived values, so all three names are raised. This
            // happens on every assignment, even when nothing changed.
            OnPropertyChanged(nameof(DeltaCursorEnabled));
            OnPropertyChanged(nameof(SingleCursorEnabled));
            OnPropertyChanged(nameof(CursorEnabled));
            SetModified();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [display info header].
    /// </summary>
    [XYPlotterDisplayName(nameof(Resources.Cursor_DisplayName_DisplayInfoHeader))]
    [XYPlotterDescription(nameof(Resources.Cursor_Description_DisplayInfoHeader))]
    [SortOrder(65)]
    [DependencyInvokeBinding(nameof(CursorEnabled), true)]
    [HelpID(503451699)]
    public bool DisplayInfoHeader
    {
        get => ChartCursor.InfoElementCaptionEnabled;
        set
        {
            // There is no change check, so every assignment raises PropertyChanged and marks the
            // instrument modified.
            ChartCursor.InfoElementCaptionEnabled = value;
            OnPropertyChanged(nameof(DisplayInfoHeader));
            SetModified();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether limit to visible region.
    /// </summary>
    [XYPlotterDisplayName(nameof(Resources.Cursor_DisplayName_LimitToVisibleRegion))]
    [XYPlotterDescription(nameof(Resources.Cursor_Description_LimitToVisibleRegion))]
    [SortOrder(80)]
    [DependencyInvokeBinding(nameof(CursorEnabled), true)]
    [HelpID(503451666)]
    public bool LimitToVisibleRegion
    {
        // Automation exposes this value as AlwaysVisible.
        get => ChartCursor.LimitToAxisRange;
        set
        {
            ChartCursor.LimitToAxisRange = value;
            OnPropertyChanged(nameof(LimitToVisibleRegion));
            SetModified();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [single cursor enabled].
    /// </summary>
    /// <value><c>true</c> if [single cursor enabled]; otherwise, <c>false</c>.</value>
    [XYPlotterDisplayName(nameof(Resources.Cursor_DisplayName_SingleMode))]
    [XYPlotterDescription(nameof(Resources.Cursor_Description_SingleMode))]
    [SortOrder(100)]
    [HelpID(503451664)]
    public bool SingleCursorEnabled
    {
        // Example: Enabled true with DeltaMode true gives false here and true for
        // DeltaCursorEnabled. Enabled false gives false for both.
        get => ChartCursor.Enabled && !ChartCursor.DeltaMode;
        set
        {
            // This mirrors DeltaCursorEnabled but with DeltaMode false, and it raises the same
            // three notifications.
            if (value is true)
            {
                ChartCursor.Enabled = true;
                ChartCursor.DeltaMode = false;
            }
            else
            {
                ChartCursor.Enabled = false;
            }

            OnPropertyChanged(nameof(DeltaCursorEnabled));
            OnPropertyChanged(nameof(SingleCursorEnabled));
            OnPropertyChanged(nameof(CursorEnabled));
            SetModified();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [stick on curve].
    /// </summary>
    [XYPlotterDisplayName(nameof(Resources.Cursor_DisplayName_StickOnCurve))]
    [XYPlotterDescription(nameof(Resources.Cursor_Description_StickOnCurve))]
    [SortOrder(70)]
    [DependencyInvokeBinding(nameof(CursorEnabled), true)]
    [HelpID(503451667)]
    public bool StickOnCurve
    {
        // This starts as true because the first ChartCursor access forces it.
        get => ChartCursor.StickOnCurve;
        set
        {
            ChartCursor.StickOnCurve = value;
            OnPropertyChanged(nameof(StickOnCurve));
            SetModified();
        }
    }

    /// <summary>
    /// IViXYPlotterCursor.AlwaysVisible internal implementation.
    /// </summary>
    bool IXYPlotterCursorInternal.AlwaysVisible
    {
        // The internal members only rename the public properties, so automation callers and
        // property-grid edits share the same events and modified marking.
        get => LimitToVisibleRegion;
        set => LimitToVisibleRegion = value;
    }

    /// <summary>
    /// IViXYPlotterCursor.DeltaCursor internal implementation.
    /// </summary>
    bool IXYPlotterCursorInternal.DeltaCursor
    {
        get => DeltaCursorEnabled;
        set => DeltaCursorEnabled = value;
    }

    /// <summary>
    /// IViXYPlotterCursor.HeaderVisible internal implementation.
    /// </summary>
    bool IXYPlotterCursorInternal.HeaderVisible
    {
        get => DisplayInfoHeader;
        set => DisplayInfoHeader = value;
    }

    /// <summary>
    /// IViXYPlotterCursor.InfoFieldPosition internal implementation.
    /// </summary>
    DataFieldPosition IXYPlotterCursorInternal.InfoFieldPosition
    {
        get => DataFieldPosition;
        set => DataFieldPosition = value;
    }

    /// <summary>
    /// IViXYPlotterCursor.SingleCursor internal implementation.
    /// </summary>
    bool IXYPlotterCursorInternal.SingleCursor
    {
        // The automation name SingleCursor maps to SingleCursorEnabled.
        get => SingleCursorEnabled;
        set => SingleCursorEnabled = value;
    }

    /// <summary>
    /// IViXYPlotterCursor.StickOnCurve internal implementation.
    /// </summary>
    bool IXYPlotterCursorInternal.StickOnCurve
    {
        get => StickOnCurve;
        set => StickOnCurve = value;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    internal bool IsValid => this.xyplot?.IsValid ?? false;

    /// <summary>
    /// Caches the chart cursor that the plot's chart container provides, fetching it on first use.
    /// </summary>
    [Browsable(false)]
    private ChartDataCursor ChartCursor
    {
        get
        {
            // The lookup and the StickOnCurve default happen only once per cached instance. This
            // applies again after deserialization when the stored cursor was null.
            if (this.chartCursor is null)
            {
                this.chartCursor = this.xyplot.PlotChartContainer.DataCursor;
                // This write goes straight to the chart cursor, so it raises no PropertyChanged
                // event and does not mark the instrument modified.
                this.chartCursor.StickOnCurve = true;
            }

            return this.chartCursor;
        }
    }

    /// <summary>
    /// Sets the use profile color.
    /// </summary>
    /// <param name="value">The value.</param>
    internal void SetUseProfileColor(bool value)
    {
        // Reading ChartCursor fills the field first, so the following write through
        // this.chartCursor targets the same object that the getter returned.
        if (ChartCursor is not null)
        {
            this.chartCursor.UseProfileColor = value;
        }
    }

    /// <inheritdoc/>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Writes a version entry of 1 next to the two references.
        info.AddValue(nameof(DataCursor) + "Version", 1, typeof(int));
        info.AddValue(nameof(XYPlot), this.xyplot, typeof(XYPlot));
        // Writes the field, not the getter, so a cursor that was never accessed is stored as null.
        info.AddValue(nameof(ChartDataCursor), this.chartCursor, typeof(ChartDataCursor));
    }

    /// <summary>
    /// Called when a property is changed.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected internal void OnPropertyChanged(string propertyName)
    {
        // With no subscribers, the null-conditional call raises nothing.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Converts the chart data field position to XYPlotter field position.
    /// </summary>
    /// <param name="infoType">Type of the information.</param>
    /// <returns></returns>
    private DataFieldPosition ConvertChartDataFieldPositionToXYPlotterFieldPosition(DataCursorInfoType infoType)
    {
        // Every chart info type except Stacked reads back as FollowCursor.
        DataFieldPosition fieldPosition = DataFieldPosition.FollowCursor;

        // Only Stacked is special-cased; every other info type keeps the FollowCursor default.
        switch (infoType)
        {
            case DataCursorInfoType.Stacked:
                fieldPosition = DataFieldPosition.FixPosition;
                break;
        }

        return fieldPosition;
    }

    private DataCursorInfoType ConvertXYPlotterDataFieldPositionToChartDataFieldPosition(DataFieldPosition dataFieldPosition)
    {
        // Every position except FixPosition maps to SignalWise, so FollowCursor and SignalWise round-trip
        // as a pair.
        DataCursorInfoType fieldPositionType = DataCursorInfoType.SignalWise;

        // FixPosition becomes Stacked; every other defined value becomes SignalWise. Reading back
        // through the converter above therefore yields FixPosition or FollowCursor.
        switch (dataFieldPosition)
        {
            case DataFieldPosition.FixPosition:
                fieldPositionType = DataCursorInfoType.Stacked;
                break;
        }

        return fieldPositionType;
    }

    private void SetModified()
    {
        // The null-conditional chain makes this a no-op when the plot or its instrument is absent.
        this.xyplot?.Instrument?.SetModified();
    }
}
