/*
 * Keeps the XY plot's layout flags (auto-hide, axis annotation, scale labels, scale, curve symbol
 * visibility and symbol mode) and writes them onto the owning plot's X and Y axis styles and
 * symbol view. Each real change raises PropertyChanged and marks the owning instrument modified.
 * The public properties are the direct path. The internal interface wraps them and drops manual
 * visibility writes while auto-hide is on. The COM-facing interface hands calls to the shared STA
 * invoker, checks IsValid and throws COMException on an invalid plot. Initialize and SetExtent
 * feed a size into UpdateElementVisibility, and serialization writes version 4 while reading
 * versions 2 to 4.
 */
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.PropertyGrid;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show these settings as a nested, expandable
    /// entry. COM clients see IViXYPlotterLayoutSettings as the default interface, and
    /// MarshalByRefObject makes cross-domain callers work through a proxy rather than a copy.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IViXYPlotterLayoutSettings))]
    public class LayoutSettings : MarshalByRefObject, IViXYPlotterLayoutSettings, INotifyPropertyChanged, ISerializable, IXYPlotterLayoutSettingsInternal
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LayoutSettings class.
        /// </summary>
        /// <param name="xyplot">The XYPlot object, which owns this LayoutSettings instance.</param>
        public LayoutSettings(XYPlot xyplot)
        {
            // The plot may be null. Every visibility setter then returns without storing anything,
            // while AutoHideEnabled still stores its flag because Initialize and SetModified skip
            // a missing plot.
            this.xyplot = xyplot;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Specifies whether the check box for the automatic adaption of the
        /// hiding elements is activated. If true, the settings for the axis
        /// label, shown scale, shown axis annotation will be ignored but not
        /// changed. The XY-Plotter will apply settings of the current chart
        /// size to the chart display.
        /// </summary>
        [XYPlotterDisplayName("ChartSettings_DisplayName_AutoHideElements")]
        [XYPlotterDescription("ChartSettings_Description_AutoHideElements")]
        [SortOrder(100)]
        [HelpID(503451687)]
        public bool AutoHideEnabled
        {
            get
            {
                return autoHideEnabled;
            }
            set
            {
                // The change check means setting the current value again neither reapplies
                // visibility nor raises an event.
                if (autoHideEnabled != value)
                {
                    autoHideEnabled = value;
                    // Initialize runs before the event is raised, so listeners already see the
                    // chart updated. Turning auto-hide off copies the stored flags back to the
                    // axes. Turning it on applies the size thresholds for the current container.
                    Initialize();
                    OnPropertyChanged("AutoHideEnabled");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Specifies whether the axis annotation of the chart should be displayed.
        /// </summary>
        [DependencyInvokeBinding("AutoHideEnabled", false)]
        [XYPlotterDisplayName("ChartSettings_DisplayName_ShowAxisLabel")]
        [XYPlotterDescription("ChartSettings_Description_ShowAxisLabel")]
        [SortOrder(90)]
        [HelpID(503451688)]
        public bool AxisAnnotationVisible
        {
            get
            {
                return axisAnnotationVisible;
            }
            set
            {
                // Without an owning plot the value is dropped, not stored, so the getter keeps
                // returning the old value.
                if (xyplot != null)
                {
                    if (axisAnnotationVisible != value)
                    {
                        // The public setter does not check auto-hide, so the flag and both axes
                        // change even while auto-hide is on. The next UpdateElementVisibility call
                        // with auto-hide on overwrites the axes again. The stored flag survives
                        // and comes back when auto-hide is turned off.
                        axisAnnotationVisible = value;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawAnnotation = value;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawAnnotation = value;
                        OnPropertyChanged("AxisAnnotationVisible");
                        SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Specifies whether the scale labels of the chart should be displayed.
        /// </summary>
        [DependencyInvokeBinding("AutoHideEnabled", false)]
        [XYPlotterDisplayName("ChartSettings_DisplayName_ShowScaleLabels")]
        [XYPlotterDescription("ChartSettings_Description_ShowScaleLabels")]
        [SortOrder(80)]
        [HelpID(503451689)]
        public bool AxisLabelsVisible
        {
            get
            {
                return axisLabelsVisible;
            }
            set
            {
                // Same pattern as the annotation setter: both axes always get the same value,
                // because one flag serves X and Y together.
                if (xyplot != null)
                {
                    if (axisLabelsVisible != value)
                    {
                        axisLabelsVisible = value;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawLabels = value;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawLabels = value;
                        OnPropertyChanged("AxisLabelsVisible");
                        SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Specifies whether the scale of the chart should be displayed.
        /// </summary>
        [DependencyInvokeBinding("AutoHideEnabled", false)]
        [XYPlotterDisplayName("ChartSettings_DisplayName_ShowScale")]
        [XYPlotterDescription("ChartSettings_Description_ShowScale")]
        [SortOrder(70)]
        [HelpID(503451690)]
        public bool AxisScaleVisible
        {
            get
            {
                return axisScaleVisible;
            }
            set
            {
                // The scale flag is written to both axes before the event, so a PropertyChanged
                // handler that reads the axis style sees the new value.
                if (xyplot != null)
                {
                    if (axisScaleVisible != value)
                    {
                        axisScaleVisible = value;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawScale = value;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawScale = value;
                        OnPropertyChanged("AxisScaleVisible");
                        SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Specifies whether the curve symbols should visualized within the chart or on the graph legend.
        /// </summary>
        [XYPlotterDisplayName("ChartSettings_DisplayName_CurveSymbolView")]
        [XYPlotterDescription("ChartSettings_Description_CurveSymbolView")]
        [SortOrder(50)]
        [HelpID(503451692)]
        public CurveSymbolMode CurveSymbolMode
        {
            get
            {
                return curveSymbolMode;
            }
            set
            {
                // The change check runs before the defined-value check. Writing the current mode
                // again returns at once.
                if (xyplot != null)
                {
                    if (curveSymbolMode != value)
                    {
                        // Undefined values, such as an integer cast to the enum, are dropped
                        // silently: no field change, no event, no modified flag.
                        if (Enum.IsDefined(typeof(CurveSymbolMode), value))
                        {
                            curveSymbolMode = value;

                            // IconsOnly hides the symbol text and Legend shows it. A defined member
                            // outside these two would be stored and reported without touching the
                            // chart.
                            switch (curveSymbolMode)
                            {
                                case CurveSymbolMode.IconsOnly:
                                    xyplot.SymbolView.ShowText = false;
                                    break;
                                case CurveSymbolMode.Legend:
                                    xyplot.SymbolView.ShowText = true;
                                    break;
                            }

                            OnPropertyChanged("CurveSymbolMode");
                            SetModified();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Specifies whether the curve symbols should be visualized.
        /// </summary>
        [DependencyInvokeBinding("AutoHideEnabled", false)]
        [XYPlotterDisplayName("ChartSettings_DisplayName_CurveSymbolVisible")]
        [XYPlotterDescription("ChartSettings_Description_CurveSymbolVisible")]
        [SortOrder(60)]
        [HelpID(503451691)]
        public bool CurveSymbolsVisible
        {
            get
            {
                return curveSymbolsVisible;
            }
            set
            {
                // Like the axis setters, this one ignores auto-hide. UpdateElementVisibility hides
                // the symbol view again at 100 or below while auto-hide stays on.
                if (xyplot != null)
                {
                    if (curveSymbolsVisible != value)
                    {
                        curveSymbolsVisible = value;
                        // Only visibility is set here. The IconsOnly or Legend choice is kept
                        // separately in CurveSymbolMode.
                        xyplot.SymbolView.Visible = value;
                        OnPropertyChanged("CurveSymbolsVisible");
                        SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this object is valid.
        /// </summary>
        [Browsable(false)]
        public bool IsValid
        {
            get
            {
                // False when there is no owning plot; otherwise the plot's own validity decides.
                // Every COM accessor checks this before it touches the internal interface.
                return xyplot?.IsValid ?? false;
            }
        }

        #endregion

        #region Interface IXYPlotterLayoutSettings

        /// <summary>
        /// Passes straight through to AutoHideEnabled. Unlike the internal visibility setters, it
        /// has no guard, because it is the switch itself.
        /// </summary>
        bool IXYPlotterLayoutSettingsInternal.AutoHideElements
        {
            get
            {
                return AutoHideEnabled;
            }
            set
            {
                AutoHideEnabled = value;
            }
        }

        /// <inheritdoc />
        bool IViXYPlotterLayoutSettings.AutoHideElements
        {
            get
            {
                // Off the required thread, a lambda that calls this same COM accessor goes to the
                // invoker, and its result is returned. The check and throw below then run in that
                // call.
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterLayoutSettings)this).AutoHideElements);
                    return m_STAInvoker.Call(call);
                }

                using AutomationFlag _ = new AutomationFlag(true);
                // The AutomationFlag declared above stays alive until the accessor returns or
                // throws, so it covers both the validity check and the internal call.
                if (IsValid)
                {
                    return ((IXYPlotterLayoutSettingsInternal)this).AutoHideElements;
                }

                throw new COMException("Object is invalid.");
            }
            set
            {
                // The setter follows the getter's pattern. The value is passed to the invoker
                // separately and fed to the lambda, so the lambda captures nothing but this
                // instance.
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<bool> call = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterLayoutSettings)this).AutoHideElements = v);
                    m_STAInvoker.Call(call, value);
                    return;
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    ((IXYPlotterLayoutSettingsInternal)this).AutoHideElements = value;
                }
                else
                {
                    throw new COMException("Object is invalid.");
                }
            }
        }

        /// <summary>
        /// Collapses the enum into two positions. The setter below maps Chart back to IconsOnly, so
        /// a round trip of Chart or Legend keeps its value.
        /// </summary>
        XYPlotterCurveSymbolPosition IXYPlotterLayoutSettingsInternal.CurveSymbolPosition
        {
            get
            {
                // Any mode other than IconsOnly maps to Legend, including modes that this mapping
                // does not name.
                if (CurveSymbolMode != CurveSymbolMode.IconsOnly)
                    return XYPlotterCurveSymbolPosition.Legend;

                return XYPlotterCurveSymbolPosition.Chart;
            }
            set
            {
                // Undefined positions are ignored. Chart maps to IconsOnly and every other defined
                // position maps to Legend.
                if (Enum.IsDefined(typeof(XYPlotterCurveSymbolPosition), value))
                {
                    // Going through the public setter applies the plot null check, change check,
                    // ShowText update and notification. Unlike the visibility members, no
                    // auto-hide guard applies, since the mode is not part of auto-hide.
                    this.CurveSymbolMode = value == XYPlotterCurveSymbolPosition.Chart ? CurveSymbolMode.IconsOnly : CurveSymbolMode.Legend;
                }
            }
        }

        /// <inheritdoc />
        XYPlotterCurveSymbolPosition IViXYPlotterLayoutSettings.CurveSymbolPosition
        {
            get
            {
                // A read marshals the same way as a write, so even a plain query from another
                // thread waits for the invoker.
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<XYPlotterCurveSymbolPosition> call = new STAInvoker.STACallWrapper<XYPlotterCurveSymbolPosition>(() => ((IViXYPlotterLayoutSettings)this).CurveSymbolPosition);
                    return m_STAInvoker.Call(call);
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    return ((IXYPlotterLayoutSettingsInternal)this).CurveSymbolPosition;
                }

                throw new COMException("Object is invalid.");
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<XYPlotterCurveSymbolPosition> call = new STAInvoker.STACallWrapperVoid<XYPlotterCurveSymbolPosition>(v => ((IViXYPlotterLayoutSettings)this).CurveSymbolPosition = v);
                    m_STAInvoker.Call(call, value);
                    return;
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    ((IXYPlotterLayoutSettingsInternal)this).CurveSymbolPosition = value;
                }
                else
                {
                    throw new COMException("Object is invalid.");
                }
            }
        }

        /// <summary>
        /// Maps to CurveSymbolsVisible under a different member name.
        /// </summary>
        bool IXYPlotterLayoutSettingsInternal.CurveSymbolVisible
        {
            get
            {
                return CurveSymbolsVisible;
            }
            set
            {
                // While auto-hide is on the request is dropped rather than stored. Turning
                // auto-hide off later restores the earlier stored value, not this one.
                if (!AutoHideEnabled)
                    CurveSymbolsVisible = value;
            }
        }

        /// <inheritdoc />
        bool IViXYPlotterLayoutSettings.CurveSymbolVisible
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterLayoutSettings)this).CurveSymbolVisible);
                    return m_STAInvoker.Call(call);
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    return ((IXYPlotterLayoutSettingsInternal)this).CurveSymbolVisible;
                }

                throw new COMException("Object is invalid.");
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<bool> call = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterLayoutSettings)this).CurveSymbolVisible = v);
                    m_STAInvoker.Call(call, value);
                    return;
                }

                using AutomationFlag _ = new AutomationFlag(true);
                // An invalid plot throws here even when auto-hide would have dropped the value
                // anyway, because validity is checked first.
                if (IsValid)
                {
                    ((IXYPlotterLayoutSettingsInternal)this).CurveSymbolVisible = value;
                }
                else
                {
                    throw new COMException("Object is invalid.");
                }
            }
        }

        /// <summary>
        /// ShowAxisLabel maps to AxisAnnotationVisible, the axis annotation, not to the scale
        /// labels.
        /// </summary>
        bool IXYPlotterLayoutSettingsInternal.ShowAxisLabel
        {
            get
            {
                return AxisAnnotationVisible;
            }
            set
            {
                // Dropped while auto-hide is on, as with the other internal visibility setters.
                if (!AutoHideEnabled)
                    AxisAnnotationVisible = value;
            }
        }

        /// <inheritdoc />
        bool IViXYPlotterLayoutSettings.ShowAxisLabel
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterLayoutSettings)this).ShowAxisLabel);
                    return m_STAInvoker.Call(call);
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    return ((IXYPlotterLayoutSettingsInternal)this).ShowAxisLabel;
                }

                throw new COMException("Object is invalid.");
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<bool> call = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterLayoutSettings)this).ShowAxisLabel = v);
                    m_STAInvoker.Call(call, value);
                    return;
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    ((IXYPlotterLayoutSettingsInternal)this).ShowAxisLabel = value;
                }
                else
                {
                    throw new COMException("Object is invalid.");
                }
            }
        }

        /// <summary>
        /// ShowScale maps to AxisScaleVisible, which drives DrawScale on both axes.
        /// </summary>
        bool IXYPlotterLayoutSettingsInternal.ShowScale
        {
            get
            {
                return AxisScaleVisible;
            }
            set
            {
                // As with the other guarded setters, a value dropped under auto-hide is not queued
                // for later.
                if (!AutoHideEnabled)
                    AxisScaleVisible = value;
            }
        }

        /// <inheritdoc />
        bool IViXYPlotterLayoutSettings.ShowScale
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterLayoutSettings)this).ShowScale);
                    return m_STAInvoker.Call(call);
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    return ((IXYPlotterLayoutSettingsInternal)this).ShowScale;
                }

                throw new COMException("Object is invalid.");
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<bool> call = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterLayoutSettings)this).ShowScale = v);
                    m_STAInvoker.Call(call, value);
                    return;
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    ((IXYPlotterLayoutSettingsInternal)this).ShowScale = value;
                }
                else
                {
                    throw new COMException("Object is invalid.");
                }
            }
        }

        /// <summary>
        /// ShowScaleLabels maps to AxisLabelsVisible, which drives DrawLabels. Despite the similar
        /// name, it is separate from ShowAxisLabel.
        /// </summary>
        bool IXYPlotterLayoutSettingsInternal.ShowScaleLabels
        {
            get
            {
                return AxisLabelsVisible;
            }
            set
            {
                // Guarded by auto-hide like the other internal visibility setters.
                if (!AutoHideEnabled)
                    AxisLabelsVisible = value;
            }
        }

        /// <inheritdoc />
        bool IViXYPlotterLayoutSettings.ShowScaleLabels
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterLayoutSettings)this).ShowScaleLabels);
                    return m_STAInvoker.Call(call);
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    return ((IXYPlotterLayoutSettingsInternal)this).ShowScaleLabels;
                }

                throw new COMException("Object is invalid.");
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<bool> call = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterLayoutSettings)this).ShowScaleLabels = v);
                    m_STAInvoker.Call(call, value);
                    return;
                }

                using AutomationFlag _ = new AutomationFlag(true);
                if (IsValid)
                {
                    ((IXYPlotterLayoutSettingsInternal)this).ShowScaleLabels = value;
                }
                else
                {
                    throw new COMException("Object is invalid.");
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that is raised when a LayoutSettings property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods
        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">The SerializationInfo object</param>
        /// <param name="context">The Serialization StreamingContext</param>
        protected LayoutSettings(SerializationInfo info, StreamingContext context)
        {
            // A stream without the version entry makes GetInt32 throw SerializationException, and
            // the version stays 1. Version 1 matches no case, so every field keeps its
            // initializer: all flags true, the mode at its zero value and no plot.
            int version = 1;
            try
            {
                version = info.GetInt32("LayoutSettingsVersion");
            }
            catch (SerializationException)
            {//fallback
            }

            // Each version adds to the one before. Version 3 adds CurveSymbolsVisible, and version
            // 4 adds CurveSymbolMode. Fields a version lacks keep their initializers, for example
            // curveSymbolsVisible stays true for version 2. A version above 4 also matches no
            // case.
            switch (version)
            {
                case 2:
                    {
                        // Only fields are restored here. Nothing is written to the chart, so the
                        // stored flags reach the axes only when Initialize, SetExtent or a setter
                        // runs.
                        xyplot = info.GetValue<XYPlot>("XYPlot");
                        axisLabelsVisible = info.GetBoolean("AxisLabelsVisible");
                        axisScaleVisible = info.GetBoolean("AxisScaleVisible");
                        axisAnnotationVisible = info.GetBoolean("AxisAnnotationVisible");
                        autoHideEnabled = info.GetBoolean("AutoHideEnabled");
                        break;
                    }
                case 3:
                    {
                        xyplot = info.GetValue<XYPlot>("XYPlot");
                        axisLabelsVisible = info.GetBoolean("AxisLabelsVisible");
                        axisScaleVisible = info.GetBoolean("AxisScaleVisible");
                        axisAnnotationVisible = info.GetBoolean("AxisAnnotationVisible");
                        autoHideEnabled = info.GetBoolean("AutoHideEnabled");
                        curveSymbolsVisible = info.GetBoolean("CurveSymbolsVisible");
                        break;
                    }
                case 4:
                    {
                        xyplot = info.GetValue<XYPlot>("XYPlot");
                        axisLabelsVisible = info.GetBoolean("AxisLabelsVisible");
                        axisScaleVisible = info.GetBoolean("AxisScaleVisible");
                        axisAnnotationVisible = info.GetBoolean("AxisAnnotationVisible");
                        autoHideEnabled = info.GetBoolean("AutoHideEnabled");
                        curveSymbolsVisible = info.GetBoolean("CurveSymbolsVisible");
                        curveSymbolMode = info.GetValue<CurveSymbolMode>("CurveSymbolMode");
                        break;
                    }
            }
        }

        /// <summary>
        /// Initializes the LayoutSettings.
        /// </summary>
        public void Initialize()
        {
            // The size passed on is the smaller of the chart container's width and height, so one
            // narrow side is enough to trigger hiding. Without an owning plot there is nothing to
            // update, as in SetExtent.
            if (xyplot != null)
            {
                // For example, a 400 x 140 container gives 140, so with auto-hide on only the axis
                // annotation is hidden.
                UpdateElementVisibility(Math.Min(xyplot.PlotChartContainer.Position.Width, xyplot.PlotChartContainer.Position.Height));
            }
        }

        /// <summary>
        /// Provide the XYPlot with the extents of it's current position and size.
        /// This information is used for auto hide functionality.
        /// </summary>
        /// <param name="extentRect">Extent rectangle</param>
        public void SetExtent(Rectangle extentRect)
        {
            // Neither this nor Initialize raises PropertyChanged or marks the instrument modified;
            // only the chart's axis and symbol flags change.
            if (xyplot != null)
            {
                // The size is taken from the passed extent, because the chart container may not
                // have been moved to it yet.
                UpdateElementVisibility(Math.Min(extentRect.Width, extentRect.Height));
            }
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        protected internal void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call reads the delegate once, so a handler removed between the
            // check and the call cannot cause a null reference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Populates the SerializationInfo with the data needed to serialize this object.
        /// </summary>
        /// <param name="info">The SerializationInfo object</param>
        /// <param name="context">The Serialization StreamingContext</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Always writes version 4 with the plot and all six settings. The constructor's case 4
            // reads the same keys, so a new field needs a higher version number, a write here and
            // a matching case there.
            info.AddValue("LayoutSettingsVersion", 4, typeof(int));
            // The owning plot is written as part of this object's graph, so restoring the settings
            // also restores their owner.
            info.AddValue("XYPlot", xyplot, typeof(XYPlot));
            info.AddValue("AxisLabelsVisible", axisLabelsVisible, typeof(bool));
            info.AddValue("AxisScaleVisible", axisScaleVisible, typeof(bool));
            info.AddValue("AxisAnnotationVisible", axisAnnotationVisible, typeof(bool));
            info.AddValue("AutoHideEnabled", autoHideEnabled, typeof(bool));
            info.AddValue("CurveSymbolsVisible", curveSymbolsVisible, typeof(bool));
            info.AddValue("CurveSymbolMode", curveSymbolMode, typeof(CurveSymbolMode));
        }

        /// <summary>
        /// Sets the dirty flag on the instrument that owns the XYPlot.
        /// </summary>
        private void SetModified()
        {
            // With no plot or no instrument the change is still kept, but nothing is marked
            // modified.
            if (xyplot != null)
            {
                if (xyplot.Instrument != null)
                {
                    xyplot.Instrument.SetModified();
                }
            }
        }

        /// <summary>
        /// Update the visibility of the graph ui objects based on the
        /// set flags and the size of the chart area.
        /// </summary>
        ///<param name="chartSize"> Size of the chart(h,w) used for the
        /// control of the hide functions.</param>
        private void UpdateElementVisibility(int chartSize)
        {
            if (xyplot != null)
            {
                if (autoHideEnabled)
                {
                    // The thresholds use the smaller side of the size passed in (the chart
                    // container, or the extent given to SetExtent). Above 150
                    // everything is shown. From 101 to 150 only the axis annotation is hidden. At
                    // 100 or below, annotation, labels, scale and curve symbols are all hidden.
                    // For example, a 200 x 120 chart gives 120, so labels and scale stay but the
                    // annotation disappears. A 300 x 90 chart gives 90, so everything is hidden.
                    if (chartSize > 150)
                    {
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawAnnotation = true;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawAnnotation = true;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawLabels = true;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawLabels = true;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawScale = true;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawScale = true;
                        xyplot.SymbolView.Visible = true;
                    }
                    else if (150 >= chartSize && chartSize > 100)
                    {
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawAnnotation = false;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawAnnotation = false;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawLabels = true;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawLabels = true;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawScale = true;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawScale = true;
                        xyplot.SymbolView.Visible = true;
                    }
                    else
                    {
                        // Zero and negative sizes, as from an empty rectangle, land here and hide
                        // everything.
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawAnnotation = false;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawAnnotation = false;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawLabels = false;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawLabels = false;
                        xyplot.XAxis.ChartAxis.AxisStyle.DrawScale = false;
                        xyplot.YAxis.ChartAxis.AxisStyle.DrawScale = false;
                        xyplot.SymbolView.Visible = false;
                    }
                }
                else
                {
                    // With auto-hide off, the stored flags are copied back to both axes and the
                    // symbol view. CurveSymbolMode is not applied here, so ShowText keeps whatever
                    // the mode setter last wrote.
                    xyplot.XAxis.ChartAxis.AxisStyle.DrawAnnotation = axisAnnotationVisible;
                    xyplot.YAxis.ChartAxis.AxisStyle.DrawAnnotation = axisAnnotationVisible;
                    xyplot.XAxis.ChartAxis.AxisStyle.DrawLabels = axisLabelsVisible;
                    xyplot.YAxis.ChartAxis.AxisStyle.DrawLabels = axisLabelsVisible;
                    xyplot.XAxis.ChartAxis.AxisStyle.DrawScale = axisScaleVisible;
                    xyplot.YAxis.ChartAxis.AxisStyle.DrawScale = axisScaleVisible;
                    xyplot.SymbolView.Visible = curveSymbolsVisible;
                }
            }
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// By default auto-hide is on and every element flag is true. A new instance is therefore
        /// size-driven until auto-hide is turned off.
        /// </summary>
        private bool autoHideEnabled = true;
        private bool axisAnnotationVisible = true;
        private bool axisLabelsVisible = true;
        private bool axisScaleVisible = true;
        private bool curveSymbolsVisible = true;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value. ShowText is written only when
        /// the setter sees a different value.
        /// </summary>
        private CurveSymbolMode curveSymbolMode;

        /// <summary>
        /// One invoker per instance, used by every COM accessor to test InvokeRequired and to
        /// marshal calls. It is built by the field initializer in both constructors and is never
        /// serialized.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Assigned only in the constructors. While it is null, every chart write, event in the
        /// visibility setters and modified flag is skipped.
        /// </summary>
        private XYPlot xyplot = null;

        #endregion
    }
}
