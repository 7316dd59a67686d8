namespace torneTec.Visualization.Instruments.XYPlotter;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

using torneTec.Common;
using torneTec.Common.Automation;
using torneTec.Visualization;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Extensibility;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.PropertyGrid;

/// <summary>
/// Grid of the <see cref="XYPlot"/>.
/// </summary>
[Serializable]
[ComVisible(true)]
[ComDefaultInterface(typeof(IViXYPlotterGrid))]
[TypeConverter(typeof(ExpandableObjectConverter))]
public class Grid : MarshalByRefObject, IViXYPlotterGrid, ISerializable, IXYPlotterGridInternal, IDisposable, INotifyPropertyChanged
{
    private XYPlot xyplot;

    /// <inheritdoc cref="IViXYPlotterGrid.Enabled"/>
    bool IViXYPlotterGrid.Enabled
    {
        get {
            // Automation access is marshalled to the STA thread, then validated under the
            // automation flag, the same way the cursor does it.
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterGrid)this).Enabled);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                return ((IXYPlotterGridInternal)this).Enabled;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<bool>(v => ((IViXYPlotterGrid)this).Enabled = v);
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

                    ((IXYPlotterGridInternal)this).Enabled = value;
                }
            }
        }
    }

    /// <inheritdoc cref="IViXYPlotterGrid.MinorTics"/>
    int IViXYPlotterGrid.MinorTics
    {
        get {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapper<int>(() => ((IViXYPlotterGrid)this).MinorTics);
                return m_STAInvoker.Call(m);
            }

            using (new AutomationFlag(true))
            {
                if (IsValid == false)
                {
                    throw new COMException("Object is invalid.");
                }

                return ((IXYPlotterGridInternal)this).MinorTics;
            }
        }
        set {
            if (m_STAInvoker.InvokeRequired)
            {
                var m = new STAInvoker.STACallWrapperVoid<int>(v => ((IViXYPlotterGrid)this).MinorTics = v);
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

                    ((IXYPlotterGridInternal)this).MinorTics = value;
                }
            }
        }
    }

    /* Automation end */

    private STAInvoker m_STAInvoker = new STAInvoker();

    /// <summary>
    /// Initializes a new instance of the <see cref="Grid"/> class.
    /// </summary>
    /// <param name="xyplot">The owner.</param>
    public Grid(XYPlot xyplot)
    {
        this.xyplot = xyplot;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Grid"/> class.
    /// </summary>
    /// <param name="info">The info.</param>
    /// <param name="context">The context.</param>
    protected Grid(SerializationInfo info, StreamingContext context)
    {
        this.xyplot = info.GetValue<XYPlot>("XYPlot");
        // ChartGrid is restored directly from the stream; a grid built with the public constructor
        // leaves it unset until the owner assigns one.
        this.ChartGrid = info.GetValue<ChartGrid>("ChartGrid");
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Gets or sets the color of the <see cref="Grid"/>.
    /// </summary>
    [XYPlotterDisplayName(nameof(Resources.Grid_DisplayName_Color))]
    [XYPlotterDescription(nameof(Resources.Grid_Description_Color))]
    [SortOrder(50)]
    [Browsable(false)]
    [HelpID(503451686)]
    public Color Color
    {
        // The getter returns the major color with alpha 80 already applied, not the value that was
        // passed in.
        get => ChartGrid.MajorLineColor;
        set
        {
            // Major lines get alpha 80 and minor lines alpha 30 over the same RGB; any alpha in
            // the given value is replaced.
            this.ChartGrid.MajorLineColor = Color.FromArgb(80, value);
            this.ChartGrid.MinorLineColor = Color.FromArgb(30, value);

            OnPropertyChanged(nameof(Color));
            SetModified();
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Grid"/> is enabled.
    /// </summary>
    [XYPlotterDisplayName(nameof(Resources.Grid_DisplayName_Enabled))]
    [XYPlotterDescription(nameof(Resources.Grid_Description_Enabled))]
    [SortOrder(60)]
    [HelpID(503451685)]
    public bool Enabled
    {
        get => this.ChartGrid.Enabled;
        set
        {
            if (this.ChartGrid.Enabled != value)
            {
                this.ChartGrid.Enabled = value;

                OnPropertyChanged(nameof(Enabled));
                SetModified();
            }
        }
    }

    /// <summary>
    /// Gets or sets the count of minor tics.
    /// </summary>
    [XYPlotterDisplayName(nameof(Resources.Grid_DisplayName_MinorTics))]
    [XYPlotterDescription(nameof(Resources.Grid_Description_MinorTics))]
    [SortOrder(60)]
    [HelpID(503451684)]
    public int MinorTics
    {
        // The axis tic count includes one extra step, so this property is one less; an axis count
        // of 3 reads as 2.
        get => this.xyplot.XAxis.ChartAxis.AxisStyle.MinorTicCount - 1;
        set
        {
            // The comparison uses the raw value before clamping, so an out-of-range value that
            // clamps to the current setting still rewrites the axes and raises the event.
            if (this.xyplot.XAxis.ChartAxis.AxisStyle.MinorTicCount - 1 != value)
            {
                // Values are clamped to 0..5, so the axes hold a count between 1 and 6.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 5)
                {
                    value = 5;
                }

                // Only the X axis is read, but both axes are written so they stay in step.
                this.xyplot.XAxis.ChartAxis.AxisStyle.MinorTicCount = value + 1;
                this.xyplot.YAxis.ChartAxis.AxisStyle.MinorTicCount = value + 1;
                SetModified();
                OnPropertyChanged(nameof(MinorTics));
            }
        }
    }

    /// <summary>
    /// Gets (IXYPlotterGridInternal) a value indicating whether this <see cref="Grid"/> is enabled.
    /// </summary>
    bool IXYPlotterGridInternal.Enabled
    {
        get => Enabled;
        set => Enabled = value;
    }

    /// <inheritdoc cref="IXYPlotterGridInternal.MinorTics"/>
    int IXYPlotterGridInternal.MinorTics
    {
        get => MinorTics;
        set => MinorTics = value;
    }

    /// <summary>
    /// Gets or sets chart grid.
    /// </summary>
    [Browsable(false)]
    internal ChartGrid ChartGrid
    {
        get;
        set;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is valid.
    /// </summary>
    internal bool IsValid => this.xyplot?.IsValid ?? false;

    /// <summary>
    /// Releases all resources used by this instance.
    /// </summary>
    public void Dispose()
    {
        // ChartGrid and the plot reference are cleared, so properties and SetModified used after
        // disposal fail with a null reference.
        if (ChartGrid is not null)
        {
            ChartGrid.Dispose();
            ChartGrid = null;
        }

        xyplot = null;
    }

    /// <summary>
    /// When implemented by a class, enables a server object to populate a serialization information object with all of the data needed to serialize the server object.
    /// </summary>
    /// <param name="info">See overridden base method.</param>
    /// <param name="context">See overridden base method.</param>
    /// <exception cref="T:System.ArgumentNullException">See overridden base method.</exception>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue(nameof(Grid) + "Version", 1, typeof(int));
        info.AddValue(nameof(XYPlot), this.xyplot, typeof(XYPlot));
        // The key names must match those read in the serialization constructor.
        info.AddValue(nameof(ChartGrid), this.ChartGrid, typeof(ChartGrid));
    }

    /// <summary>
    /// Called when a property is changed.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    protected internal void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Sets the status of the currently used <see cref="XYPlot"/>'s <see cref="InstrumentCore"/> to modified.
    /// </summary>
    protected void SetModified()
    {
        xyplot.Instrument.SetModified();
    }
}
