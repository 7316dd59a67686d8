/*
 * Keeps a draggable marker on an XY plot's active curve at a chosen time, with an optional text
 * label showing that time. The shared position lives in
 * xyplot.Instrument.ToolStates.TimeCursorPosition: the Time setter writes there, while the local
 * time field changes when SetPositionFromTime or SyncCursorPosChanged runs or when the user drags
 * the marker. The notification methods check Visible, the instrument's TimeCursorEnabled and
 * TimeCursorAllowed flags and the active curve's state, then build the chart elements with
 * InitializeElements or remove them with DisposeElements. COM automation members move calls onto
 * the STA thread through STAInvoker and reach the public properties through the internal
 * interface. Serialization stores the plot, the two flags and both elements, and OnDeserialization
 * reattaches the element's event handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.PropertyGrid;
using Axis = torneTec.Visualization.Instruments.XChart.Axis;
using XChart = torneTec.Visualization.Instruments.XChart.XChart;
using System.Collections.Generic;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Class for maintaining a TimeCursor.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(Automation.IViXYPlotterTimeCursor))]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TimeCursor : MarshalByRefObject, Automation.IViXYPlotterTimeCursor, IDisposable, ISerializable, IDeserializationCallback, INotifyPropertyChanged, Automation.Internal.IXYPlotterTimeCursorInternal
    {
        #region Private variables

        /// <summary>
        /// Used by every automation accessor to detect a call from a foreign thread and run it
        /// again on the invoker's thread.
        /// </summary>
        private Common.Automation.STAInvoker m_STAInvoker = new Common.Automation.STAInvoker();

        /// <summary>
        /// Edge length in pixels of the square cursor element; InitializeElements sets SizeUnit to
        /// Pixel, so it is drawn as 24 by 24 pixels.
        /// </summary>
        private int cursorWidth = 24;
        /// <summary>
        /// Label holding the time text. It exists only when showTimeInfo was true at the last
        /// InitializeElements and is null after DisposeElements.
        /// </summary>
        private TextElement textElement;
        /// <summary>
        /// Last time the cursor was placed at. It can differ from ToolStates.TimeCursorPosition,
        /// because the Time setter writes only to ToolStates.
        /// </summary>
        private double time;
        /// <summary>
        /// Null means the cursor is not shown. ActiveCurveChanged and CurveEnabledStateChanged use
        /// this null check to decide whether InitializeElements must run.
        /// </summary>
        private TimeCursorAxisElement timeCursorElement;
        private bool showTimeInfo = true;
        /// <summary>
        /// The user's show or hide choice, serialized under the key "enabled" and exposed to
        /// automation as Enabled.
        /// </summary>
        private bool visible = true;
        /// <summary>
        /// Set to null by Dispose. Most members dereference it without a check, so they must not
        /// run after Dispose.
        /// </summary>
        private XYPlot xyplot;
        #endregion

        #region Interface-properties

        /// <summary>
        /// The automation Enabled maps to Visible through the internal interface, not to the
        /// read-only public Enabled.
        /// </summary>
        bool Automation.IViXYPlotterTimeCursor.Enabled
        {
            get
            {
                // On a foreign thread, a delegate bound to this same accessor is run through the
                // invoker, and that call enters the else branch on the right thread.
                if (m_STAInvoker.InvokeRequired)
                {
                    // The accessor is bound by its full string name, so renaming the interface or
                    // its namespace makes CreateDelegate throw at run time instead of failing at
                    // compile time.
                    Common.Automation.STAInvoker.STACallWrapper<bool> invokeMethod = (Common.Automation.STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(Common.Automation.STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterTimeCursor.get_Enabled");
                    return m_STAInvoker.Call(invokeMethod);
                }
                else
                {
                    // The flag object lives for the forwarded call and is disposed when it ends,
                    // even if the call throws.
                    using (new Common.Automation.AutomationFlag(true))
                    {
                        // A plot that is missing or no longer valid is reported to automation
                        // clients as a COMException, not as a null reference.
                        if (IsValid)
                            return ((Automation.Internal.IXYPlotterTimeCursorInternal)this).Enabled;
                        throw new COMException("Object is invalid.");
                    }
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // Setters use the void wrapper and pass the value through the invoker to the
                    // same accessor on the right thread.
                    Common.Automation.STAInvoker.STACallWrapperVoid<bool> invokeMethod = (Common.Automation.STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(Common.Automation.STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterTimeCursor.set_Enabled");
                    m_STAInvoker.Call(invokeMethod, value);
                }
                else
                {
                    using (new Common.Automation.AutomationFlag(true))
                    {
                        if (IsValid)
                            ((Automation.Internal.IXYPlotterTimeCursorInternal)this).Enabled = value;
                        else
                            throw new COMException("Object is invalid.");
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same thread and validity pattern as Enabled and forwards to the public Time
        /// property.
        /// </summary>
        double Automation.IViXYPlotterTimeCursor.Time
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // Bound by full string name; the name must match the explicit accessor
                    // exactly.
                    Common.Automation.STAInvoker.STACallWrapper<double> invokeMethod = (Common.Automation.STAInvoker.STACallWrapper<double>)Delegate.CreateDelegate(typeof(Common.Automation.STAInvoker.STACallWrapper<double>), this, "torneTec.Visualization.Automation.IViXYPlotterTimeCursor.get_Time");
                    return m_STAInvoker.Call(invokeMethod);
                }
                else
                {
                    using (new Common.Automation.AutomationFlag(true))
                    {
                        if (IsValid)
                            return ((Automation.Internal.IXYPlotterTimeCursorInternal)this).Time;
                        else
                            throw new COMException("Object is invalid.");
                    }
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    Common.Automation.STAInvoker.STACallWrapperVoid<double> invokeMethod = (Common.Automation.STAInvoker.STACallWrapperVoid<double>)Delegate.CreateDelegate(typeof(Common.Automation.STAInvoker.STACallWrapperVoid<double>), this, "torneTec.Visualization.Automation.IViXYPlotterTimeCursor.set_Time");
                    m_STAInvoker.Call(invokeMethod, value);
                }
                else
                {
                    using (new Common.Automation.AutomationFlag(true))
                    {
                        // Forwarded to Time, which ignores NaN and values equal to the local time.
                        if (IsValid)
                            ((Automation.Internal.IXYPlotterTimeCursorInternal)this).Time = value;
                        else
                            throw new COMException("Object is invalid.");
                    }
                }
            }
        }

        /// <summary>
        /// Maps to ShowTimeInfo; it follows the same marshaling and validity pattern as the other
        /// automation members.
        /// </summary>
        bool Automation.IViXYPlotterTimeCursor.TimeInfoVisible
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    Common.Automation.STAInvoker.STACallWrapper<bool> invokeMethod = (Common.Automation.STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(Common.Automation.STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterTimeCursor.get_TimeInfoVisible");
                    return m_STAInvoker.Call(invokeMethod);
                }
                else
                {
                    using (new Common.Automation.AutomationFlag(true))
                    {
                        if (IsValid)
                            return ((Automation.Internal.IXYPlotterTimeCursorInternal)this).TimeInfoVisible;
                        else
                            throw new COMException("Object is invalid.");
                    }
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    Common.Automation.STAInvoker.STACallWrapperVoid<bool> invokeMethod = (Common.Automation.STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(Common.Automation.STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterTimeCursor.set_TimeInfoVisible");
                    m_STAInvoker.Call(invokeMethod, value);
                }
                else
                {
                    using (new Common.Automation.AutomationFlag(true))
                    {
                        if (IsValid)
                            ((Automation.Internal.IXYPlotterTimeCursorInternal)this).TimeInfoVisible = value;
                        else
                            throw new COMException("Object is invalid.");
                    }
                }
            }
        }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCursor"/> class.
        /// </summary>
        /// <param name="xyplot">The plot the time cursor belongs to.</param>
        public TimeCursor(XYPlot xyplot)
        { 
            // No chart elements are created here. They appear once OnEndCreating or a notification
            // calls InitializeElements.
            this.xyplot = xyplot;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCursor"/> class.
        /// Used for serialization.
        /// </summary>
        /// <param name="info">A <see cref="System.Runtime.Serialization.SerializationInfo"/> instance that
        /// contains the to serializing data (properties).</param>
        /// <param name="context">A <see cref="System.Runtime.Serialization.StreamingContext"/> instance that
        /// contains the context information of this serialization.</param>
        protected TimeCursor(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those written by GetObjectData. The time field is not restored and
            // is set again when SetPositionFromTime runs.
            xyplot = info.GetValue<XYPlot>("XYPlot");
            // The visible flag is read from the key "enabled".
            visible = info.GetBoolean("enabled");
            showTimeInfo = info.GetBoolean("showTimeInfo");
            timeCursorElement = info.GetValue<TimeCursorAxisElement>("timeCursorElement");
            textElement = info.GetValue<TextElement>("textElement");
        }

        #endregion

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Public published properties


        /// <summary>
        /// Gets a value indicating whether the tool can be initialized.
        /// </summary>
        [Browsable(false)]
        public bool Enabled
        {
            get
            { 
                // Reports the instrument-wide flag, not this cursor's own Visible setting.
                return xyplot.Instrument.ToolStates.TimeCursorEnabled;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the time info is visible in the tooltip.
        /// </summary>
        [XYPlotterDisplayName("TimeCursor_DisplayName_ShowTimeInfo")]
        [XYPlotterDescription("TimeCursor_Description_ShowTimeInfo")]
        [SortOrder(90)]
        [DependencyInvokeBinding("Enabled", true)]
        [HelpID(503460715)]
        public bool ShowTimeInfo
        {
            get
            {
                return showTimeInfo;
            }
            set
            {
                // Setting the current value does nothing: there is no rebuild, no notification and
                // no modified mark.
                if (showTimeInfo != value)
                {
                    showTimeInfo = value;
                    // The label is created only inside InitializeElements, so disposing and
                    // rebuilding is how it gets added or removed. When any of these conditions is
                    // false, only the flag changes until the next InitializeElements.
                    if (visible && xyplot.Instrument.ToolStates.TimeCursorEnabled && TimeCursorAllowed)
                    {
                        DisposeElements();
                        InitializeElements();
                    }
                    OnPropertyChanged("ShowTimeInfo");
                    // Marks the owning instrument as modified so the change counts as unsaved.
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the time at which the time cursor is placed. 
        /// </summary>
        /// <exception cref="ViXYPlotterInstrumentException">Thrown when the 
        /// <see cref="TimeCursor"/> instance is invalid or not linked to an 
        /// instrument.
        /// </exception>
        [XYPlotterDisplayName("TimeCursor_DisplayName_Time")]
        [XYPlotterDescription("TimeCursor_Description_Time")]
        [DependencyInvokeBinding("Enabled", true)]
        [SortOrder(80)]
        [HelpID(503460716)]
        public double Time
        {
            get
            {
                return time;
            }
            set
            {
                // NaN is skipped, because a NaN never equals time and would otherwise always pass.
                // The comparison uses the local time, which can lag behind ToolStates.
                if ((time != value) && (!double.IsNaN(value)))
                {
                    // The element is not moved here. Repositioning happens when
                    // SetPositionFromTime later runs, for example through SyncCursorPosChanged.
                    xyplot.Instrument.ToolStates.TimeCursorPosition = value;
                    
                    OnPropertyChanged("Time");
                }
            }
        }

        /// <summary>
        /// Property for asking if the time cursor is allowed to visible.
        /// Idea: Always display a time cursor, even if no data is available, 
        /// just if the user wants to display it.
        /// Problem: No delay for reading the data prequels a long running operation 
        /// when reading the data. Often too slow to react.
        /// </summary>
        [Browsable(false)]
        public bool TimeCursorAllowed
        {
            get
            {
                // Read straight from the instrument's tool states; it gates element creation in
                // ShowTimeInfo and ActiveCurveChanged.
                return xyplot.Instrument.ToolStates.TimeCursorAllowed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the time cursor is visible.
        /// </summary>
        [XYPlotterDisplayName("TimeCursor_DisplayName_Enabled")]
        [XYPlotterDescription("TimeCursor_Description_Enabled")]
        [SortOrder(100)]
        [DependencyInvokeBinding("TimeCursorAllowed", true)]
        [HelpID(503460714)]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    if (visible)
                    {
                        // Showing needs the global flag and an active curve that is connected and
                        // enabled. Unlike ActiveCurveChanged, vector mode is not checked here.
                        if (xyplot.Instrument.ToolStates.TimeCursorEnabled)
                        {
                            Curve activeCurve = xyplot.Curves.ActiveCurve;
                            if (activeCurve != null)
                            {
                                if (activeCurve.CompleteConnected && activeCurve.Enabled)
                                    InitializeElements();
                            }
                        }                       
                    }
                    else
                    {
                         // Hiding always removes both elements. Showing again rebuilds them from
                         // the current settings.
                         DisposeElements();
                    }
                    OnPropertyChanged("Visible");
                    // Both names are raised because each one reads this state.
                    OnPropertyChanged("Enabled");
                    SetModified();
                }
            }
        }
      
        #endregion

        /// <summary>
        /// The internal interface links the automation names to the public properties: Enabled to
        /// Visible, Time to Time and TimeInfoVisible to ShowTimeInfo.
        /// </summary>
        bool Automation.Internal.IXYPlotterTimeCursorInternal.Enabled
        {
            get
            {
                return Visible;
            }
            set
            {
                Visible = value;
            }
        }

        double Automation.Internal.IXYPlotterTimeCursorInternal.Time
        {
            get
            {
                return Time;
            }
            set
            {
                Time = value;
            }
        }

        bool Automation.Internal.IXYPlotterTimeCursorInternal.TimeInfoVisible
        {
            get
            {
                return ShowTimeInfo;
            }
            set
            {
                ShowTimeInfo = value;
            }
        }

        /// <summary>
        /// Returns false after Dispose because xyplot is then null; the automation members turn
        /// that into a COMException.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                if (xyplot != null)
                {
                    return xyplot.IsValid;
                }
                return false;
            }
        }
        #region Interface (public) implementation

        /// <summary>
        /// Is called if the active curve is changed.
        /// </summary>
        /// <param name="activeCurve">The active curve.</param>
        public void ActiveCurveChanged(Curve activeCurve)
        {
            //project closed
            if (null == activeCurve)
            {
                // A null active curve removes the elements and skips all positioning.
                DisposeElements();
                return;
            }

            // A curve in vector mode gets no cursor element. SetPositionFromTime serves vector
            // curves through their frame index instead.
            if (!activeCurve.VectorModeEnabled && activeCurve.CompleteConnected && activeCurve.Enabled)
            {
                if (visible && xyplot.Instrument.ToolStates.TimeCursorEnabled && TimeCursorAllowed)
                {
                    // Elements are built only when missing. InitializeElements already positions
                    // them, so right after creation the next call places them a second time.
                    if (timeCursorElement == null)
                        InitializeElements();
                    SetPositionFromTime(xyplot.Instrument.ToolStates.TimeCursorPosition);
                }
            }
            else
                DisposeElements();
        }

        /// <summary>
        /// Is called if the <see cref="Curve.CompleteConnected"/> flag
        /// was changed.
        /// </summary>
        public void CurveConnectionStateChanged()
        {
            // Uses the same rules as a change of active curve, applied to the current one.
            ActiveCurveChanged(xyplot.Curves.ActiveCurve);
        }

        /// <summary>
        /// Is called if the <see cref="Curve.Enabled"/> flag was changed.
        /// </summary>
        /// <param name="enabled">New state of the <see cref="Curve.Enabled"/>
        /// flag.</param>
        public void CurveEnabledStateChanged(bool enabled)
        {
            // Unlike ActiveCurveChanged, vector mode is not checked. SetPositionFromTime also runs
            // when the visibility conditions fail, which still updates vector curves and hides the
            // elements.
            Curve activeCurve = xyplot.Curves.ActiveCurve;

            if (activeCurve != null && activeCurve.CompleteConnected && activeCurve.Enabled)
            {
                if (visible && xyplot.Instrument.ToolStates.TimeCursorEnabled && TimeCursorAllowed)
                {
                    if (timeCursorElement == null)
                        InitializeElements();
                }
                SetPositionFromTime(xyplot.Instrument.ToolStates.TimeCursorPosition);
            }
            else
                DisposeElements();
        }

        /// <summary>
        /// Releases all resource used by the <see cref="TimeCursor"/>
        /// object.
        /// </summary>
        /// <remarks>Calling this method managed resources are disposed 
        /// immediately by garbage collection.</remarks>
        public void Dispose()
        {
            // After this, IsValid is false, and any member that reads xyplot needs a plot it no
            // longer has.
            DisposeElements();

            xyplot = null;
        }

        /// <summary>
        /// Implments the <see cref="ISerializable"/> for serialize the
        /// <see cref="TimeCursor"/> object.
        /// </summary>
        /// <param name="info">A <see cref="System.Runtime.Serialization.SerializationInfo"/> instance that
        /// contains the to serializing data (properties).</param>
        /// <param name="context">A <see cref="System.Runtime.Serialization.StreamingContext"/> instance that
        /// contains the context information of this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys written here must match the ones the serialization constructor reads.
            info.AddValue("TimeCursorVersion", 1);
            info.AddValue("XYPlot", xyplot, typeof(XYPlot));
            // Visible is stored under the key "enabled".
            info.AddValue("enabled", visible);
            info.AddValue("showTimeInfo", showTimeInfo);
            info.AddValue("timeCursorElement", timeCursorElement, typeof(TimeCursorAxisElement));
            info.AddValue("textElement", textElement, typeof(TextElement));
        }

        /// <summary>
        /// Is called when the <see cref="XYPlotInstrument.TimeCursorEnabled"/>
        /// property was changed .
        /// </summary>
        /// <param name="globalTimeCursorEnabled">A value indicating new state of the
        /// <see cref="XYPlotInstrument.TimeCursorEnabled"/> property.</param>
        public void GlobalTimeCursorStateChanged(bool globalTimeCursorEnabled)
        {
            // Turning the global flag on rebuilds the elements only if this cursor is visible and
            // the active curve is connected and enabled.
            if (globalTimeCursorEnabled)
            {
                if (visible)
                {
                    Curve activeCurve = xyplot.Curves.ActiveCurve;
                    if (activeCurve != null && activeCurve.CompleteConnected && activeCurve.Enabled)
                        InitializeElements();
                }
            }
            else
            {
                // Elements only exist while visible, because the Visible setter disposes them, so
                // the visible check just skips a pointless dispose.
                if (visible)
                    DisposeElements();
            }
            // These two properties have DependencyInvokeBinding on Enabled, so listeners are told
            // to read them again after the global flag changes.
            OnPropertyChanged("ShowTimeInfo");
            OnPropertyChanged("Time");
        }

        /// <summary>
        /// Is called by the framework when the <see cref="TimeCursor"/> 
        /// is deserialized.
        /// </summary>
        /// <param name="sender">The sending instance.</param>
        public void OnDeserialization(object sender)
        {
            // Reattaches the same two handlers that InitializeElements attaches, so a deserialized
            // element reacts to dragging like a new one.
            if (timeCursorElement != null)
            {
                timeCursorElement.OnPixelPositionCheck += new OnAxisElementPositionCheck(TimeCursorElement_OnPixelPositionCheck);

                timeCursorElement.OnAxisElementChanged += new OnAxisElementChangedDelegate(TimeCursorElement_OnAxisElementChanged);
            }
        }

        /// <summary>
        /// Is called when all serialized instruments were made.
        /// </summary>
        public void OnEndCreating()
        {
            // Elements are created once all instruments exist, using the same global, visible and
            // curve checks as GlobalTimeCursorStateChanged.
            if (xyplot.Instrument.ToolStates.TimeCursorEnabled && visible)
            {
                Curve activeCurve = xyplot.Curves.ActiveCurve;
                if (activeCurve != null && activeCurve.CompleteConnected && activeCurve.Enabled)
                {
                    InitializeElements();
                }
            }
            else if (!xyplot.Instrument.ToolStates.TimeCursorEnabled && visible)
            {
                DisposeElements();
            }
        }

        /// <summary>
        /// Is called when the <see cref="XYPlotInstrument.TimeCursor"/>
        /// are synchronized.
        /// </summary>
        /// <param name="newPos">New position of the TimeCursor.</param>
        public void SyncCursorPosChanged(double newPos)
        {
            // The local field is set directly and ToolStates is not written. SetPositionFromTime
            // stores the same value again unless the layout is locked.
            time = newPos;
            SetPositionFromTime(time);
        }

        internal void SetUseProfileColor(bool value)
        {
            if (timeCursorElement != null)
            {
                // The setting is applied only while an element exists. InitializeElements sets it
                // again from the instrument's active state when it builds a new element.
                timeCursorElement.UseProfileColor = value;
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Checks whether the time cursor should be visible in the curren situation.
        /// </summary>        
        private void CheckCursorVisibility(double timeCursorTime)
        {
            // Without an element there is nothing to show or hide, so the label is left untouched
            // as well.
            if (timeCursorElement == null)
                return;

            Curve activeCurve = xyplot.Curves.ActiveCurve;
            // No active curve, vector mode or a running measurement hides the cursor and its
            // label.
            if (activeCurve != null && !activeCurve.VectorModeEnabled && !xyplot.Instrument.ToolStates.MeasurementRunning)
            {
                // The sampling rate serves as a tolerance. A missing XVariable gives 0, and a
                // negative rate is clamped to 0.
                double sampleTime = Math.Max(0, activeCurve.XVariable?.SamplingRate ?? 0);
                // For example, with FirstTime 10, LastTime 20 and rate 0.5, the cursor shows for
                // times from 9.5 to 20.5. The lower limit applies only when VariablesEnabled is
                // true.
                var hideByVariableEnabled = activeCurve.VariablesEnabled && timeCursorTime < activeCurve.ValueStoreAdapter.FirstTime - sampleTime;
                var hideByLastTime = timeCursorTime > activeCurve.ValueStoreAdapter.LastTime + sampleTime;
                // An empty buffer hides the cursor whatever the time is.
                var hideByNoRecentData = activeCurve.ValueStoreAdapter.FilledBufferSize <= 0;
                if (hideByVariableEnabled || hideByLastTime || hideByNoRecentData)
                {
                    timeCursorElement.Visible = false;
                    // The element is hidden and also stops taking mouse input, so a hidden cursor
                    // cannot be dragged.
                    timeCursorElement.UserInputVisible = false;
                    if (textElement != null)
                        textElement.Visible = false;

                    return;
                }
                else
                {
                    timeCursorElement.Visible = true;
                    timeCursorElement.UserInputVisible = true;
                    if (textElement != null)
                        textElement.Visible = true;
                    return;
                }
            }
            else
            {
                timeCursorElement.Visible = false;
                timeCursorElement.UserInputVisible = false;
                if (textElement != null)
                    textElement.Visible = false;
            }
        }

        /// <summary>
        /// Disposes objects.
        /// </summary>
        private void DisposeElements()
        {
            if (timeCursorElement != null)
            {
                // Handlers are detached before disposal, so the disposed element no longer calls
                // into this object.
                timeCursorElement.OnPixelPositionCheck -= new OnAxisElementPositionCheck(TimeCursorElement_OnPixelPositionCheck);
                timeCursorElement.OnAxisElementChanged -= new OnAxisElementChangedDelegate(TimeCursorElement_OnAxisElementChanged);

                // The area is invalidated before disposal so that the old drawing gets repainted
                // away.
                timeCursorElement.Invalidate();
                timeCursorElement.Dispose();
                timeCursorElement = null;
            }
            if (textElement != null)
            {
                textElement.Invalidate();
                textElement.Dispose();
                textElement = null;
            }

            // The instrument is invalidated even when nothing was disposed. This needs a non-null
            // xyplot, so Dispose calls this method before clearing it.
            xyplot.Instrument.Invalidate();
        }

        /// <summary>
        /// Initializes the time cursor
        /// </summary>
        private void InitializeElements()
        {
            // The container is locked while the elements are built. Positioning runs after Unlock,
            // because SetPositionFromTime does nothing while xyplot.ChartContainer.LayoutLocked is
            // true.
            xyplot.Instrument.ChartContainer.Lock();

            if (timeCursorElement == null)
            {
                Size elementSize = new Size(cursorWidth, cursorWidth);

                // The element starts at axis position 0,0, and the SetPositionFromTime call at the
                // end moves it onto the curve.
                timeCursorElement = new TimeCursorAxisElement(xyplot.ChartContainer,
                   elementSize, xyplot.XAxis.ChartAxis, xyplot.YAxis.ChartAxis,
                   0, 0);
                timeCursorElement.SizeUnit = AxisPositionElementSizeUnit.Pixel;                

                // Position checks snap a drag to the nearest data point, and change events place
                // the label next to the cursor.
                timeCursorElement.OnPixelPositionCheck += new OnAxisElementPositionCheck(TimeCursorElement_OnPixelPositionCheck);
                timeCursorElement.OnAxisElementChanged += new OnAxisElementChangedDelegate(TimeCursorElement_OnAxisElementChanged);
                            
                timeCursorElement.BaseStyle.BackColor = Color.Transparent;
                timeCursorElement.BaseStyle.BorderDrawingEnabled = false;

                timeCursorElement.BaseStyle.Image.ResourceIdentifier = @"XYPlotter.Properties.Resources.TimeCursorIcon";
                timeCursorElement.BaseStyle.Image.ImageDrawingEnabled = true;
                timeCursorElement.BaseStyle.Image.ImageTransparency = 210;

                timeCursorElement.Moveable = true;
                // Profile colour is used while the instrument is not active, and
                // SetUseProfileColor changes it later.
                timeCursorElement.UseProfileColor = !xyplot.Instrument.IsActive;
            }

            // The label gets no position here; TimeCursorElement_OnAxisElementChanged places it
            // when the cursor element changes.
            if (showTimeInfo && textElement == null)
            {
                textElement = new TextElement(xyplot.ChartContainer);
                textElement.AutoSizeEnabled = true;
                textElement.UserInputVisible = false;
                textElement.TextColor = Color.White;
                textElement.Font = new System.Drawing.Font("Consolas", 9);
                textElement.UseProfileColor = true;
            }

            xyplot.Instrument.ChartContainer.Unlock();

            SetPositionFromTime(xyplot.Instrument.ToolStates.TimeCursorPosition);
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        private void OnPropertyChanged(string name)
        {
            // Nothing happens when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void SetModified()
        {
            // Marks the owning instrument as changed so the new setting counts as unsaved.
            xyplot.Instrument.SetModified();
        }

        /// <summary>
        /// Sets the position with the given time value.
        /// </summary>
        /// <param name="timeValue">The time value.</param>
        private void SetPositionFromTime(double timeValue)
        {    
            // While the layout is locked nothing is updated, not even the local time, so the call
            // has no lasting effect.
            if (xyplot.ChartContainer.LayoutLocked)
                return;

            time = timeValue;

            // Each enabled vector curve gets the frame index for this time. A negative index,
            // meaning no sample, clears its chart signal instead.
            List<Curve> vectorCurves = xyplot.Curves.VectorCurves;
            if (null != vectorCurves)
            {
                foreach (Curve item in vectorCurves)
                {
                    if (item.Enabled)
                    {
                        long frame = item.ValueStoreAdapter.GetValueStoreIndexFromTime(timeValue);
                        if (frame >= 0)
                            item.TimeCursorFrameIndex = frame;
                        else
                            item.ValueStoreAdapter.ClearChartSignal();
                    }
                }
            }

            Curve activeCurve = xyplot.Curves.ActiveCurve;
            if (activeCurve != null && !activeCurve.VectorModeEnabled && activeCurve.CompleteConnected && activeCurve.Enabled)
            {
                if (textElement != null)
                {
                    // The text comes from the shared ToolStates position, not from timeValue, and
                    // has two decimals: 12.3456 becomes "12.35", with the current culture's
                    // decimal separator.
                    textElement.Text = (xyplot.Instrument.ToolStates.TimeCursorPosition).ToString("f2");
                }

                // A negative index means no sample matches, and the element then keeps its
                // previous axis position.
                long nearestPoint = activeCurve.ValueStoreAdapter.GetValueStoreIndexFromTime(timeValue);
                
                if ( nearestPoint >= 0)
                {
                    // We found it;
                    double xAxisValue = 0;
                    double yAxisValue = 0;
                    activeCurve.ValueStoreAdapter.GetXYValuesFromValueStoreIndex(nearestPoint, ref xAxisValue, ref yAxisValue);
                    
                    if (timeCursorElement != null)
                    {
                        timeCursorElement.XAxisPosition = xAxisValue;
                        timeCursorElement.YAxisPosition = yAxisValue;
                    }
                }
            }

            // Visibility is checked on every path, even when the active curve does not qualify for
            // positioning.
            CheckCursorVisibility(timeValue);
        }

        /// <summary>
        /// Places the time info text next to the moved time cursor.
        /// </summary>
        /// <param name="xAxisValue">The x axis value.</param>
        /// <param name="yAxisValue">The y axis value.</param>
        /// <param name="xPixelPosition">The x pixel position.</param>
        /// <param name="yPixelPosition">The y pixel position.</param>
        /// <param name="mouseAxisPoint">The mouse position in axis units.</param>
        /// <param name="mousePoint">The mouse position in pixels.</param>
        private void TimeCursorElement_OnAxisElementChanged(double xAxisValue, double yAxisValue, int xPixelPosition, int yPixelPosition, PointD mouseAxisPoint, Point mousePoint)
        {
            if (textElement == null)
                return;

            // The label sits above and to the right of the cursor. With a cursor at Left 100,
            // Right 124 and Top 50, a 40x15 label and a container Right edge of 150, X is first
            // 124, so Right is 164, which is more than 150, and X becomes 100-40=60; Y is
            // 50-15=35.
            Rectangle textPosition = Rectangle.Empty;
            textPosition.Width = textElement.NeededSize.Width;
            textPosition.Height = textElement.NeededSize.Height;
            textPosition.Y = timeCursorElement.Position.Top - textElement.NeededSize.Height;
            textPosition.X = timeCursorElement.Position.Right;

            if (textPosition.Right > xyplot.ChartContainer.Position.Right)
                textPosition.X = timeCursorElement.Position.Left - textPosition.Width;

            // If the label would rise above the container, it moves below the cursor instead.
            if (textPosition.Top < xyplot.ChartContainer.Position.Top)
                textPosition.Y = timeCursorElement.Position.Bottom;

            textElement.Position = textPosition;
            // The text is refreshed from ToolStates so it matches the position written during the
            // drag.
            textElement.Text = (xyplot.Instrument.ToolStates.TimeCursorPosition).ToString("f2");
        }

        /// <summary>
        /// Called when [ax ispixel position check].
        /// </summary>
        /// <param name="xPos">The x pos.</param>
        /// <param name="yPos">The y pos.</param>
        /// <param name="xAxisValue">The x axis value.</param>
        /// <param name="yAxisValue">The y axis value.</param>
        /// <param name="xyaxisRatioFactor">The xyaxis ratio factor.</param>
        private void TimeCursorElement_OnPixelPositionCheck(ref double xPos, ref double yPos, ref double xAxisValue, ref double yAxisValue, double xyaxisRatioFactor)
        {
            // Snaps a drag to the curve: the proposed pixel point is turned into axis units, moved
            // to the nearest data point and turned back into pixels, and the ref arguments carry
            // the snapped values back to the element.
            Curve activeCurve = xyplot.Curves.ActiveCurve;
            if (activeCurve != null && activeCurve.CompleteConnected && activeCurve.Enabled)
            {
                double xAxisPos = xyplot.XAxis.ChartAxis.PixelPositionToAxisPosition(xPos);
                double yAxisPos = xyplot.YAxis.ChartAxis.PixelPositionToAxisPosition(yPos);

				// Weights x against y distance by their axis ranges. For example, an x range of
				// 100 and a y range of 10 give 10.
				double xyaxisRatio = xyplot.XAxis.ChartAxis.AxisRange / xyplot.YAxis.ChartAxis.AxisRange;
                // The search takes the axis positions by ref and writes back the position of the
                // found point, and those values become the new pixel position below.
                long index = activeCurve.ValueStoreAdapter.FindNearestDataPoint(ref xAxisPos, ref yAxisPos, xyaxisRatio, out _);

                double timeValue = activeCurve.ValueStoreAdapter.GetTimeValue(index);
                
                // The snapped point's axis values are read from the found index.
                activeCurve.ValueStoreAdapter.GetXYValuesFromValueStoreIndex(index, ref xAxisValue, ref yAxisValue);


                xPos = xyplot.XAxis.ChartAxis.AxisPositionToPixelPosition(xAxisPos);
                yPos = xyplot.YAxis.ChartAxis.AxisPositionToPixelPosition(yAxisPos);

                // The snapped sample's time is written both locally and to the shared ToolStates.
                time = timeValue;
                xyplot.Instrument.ToolStates.TimeCursorPosition = time;

                OnPropertyChanged("Time");
            }
        }

        #endregion
    }
}
