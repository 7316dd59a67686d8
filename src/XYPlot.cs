/*
 * Combines a chart container with wrapper objects for axes, grid, curves, symbols, cursors, colors
 * and layout to form the plot of an XY plotter instrument. The constructor, or the deserialization
 * constructor, creates the wrappers, and OnEndCreating then adds the missing ones, builds the
 * chart layout when none exists and hooks up mouse handling. Drag events go to the instrument's
 * connection object only when the dragged data carries the variable format, and dropped variables
 * reach ConnectWithVariables, which connects curves. COM zoom calls are passed to the STA thread,
 * checked against IsValid, and then applied through the internal zoom interface, which remembers
 * the last zoom rectangle in lastZoomSettings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Printing;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common;
using torneTec.Common.Automation;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.PropertyGrid;
using torneTec.Visualization.PropertyGrid.Dialogs;

namespace torneTec.Visualization.Instruments.XYPlotter
{
  /// <summary>
  /// Exposed to COM, with IViXYPlotterZoom as the default interface that COM clients see.
  /// </summary>
  [Serializable]
  [ComVisible(true)]
  [ComDefaultInterface(typeof(IViXYPlotterZoom))]
  public class XYPlot : MarshalByRefObject, IViXYPlotterZoom, ISerializable, IPlotComponents, IXYPlotterZoomInternal, IVariableDropTarget, IChartClient, IDisposable, IDropTarget
  {
    #region Private Variables
    /// <summary>
    /// Compared with a strict less-than, so a click 10 pixels from a signal gets the curve submenu
    /// and a click 15 pixels away does not.
    /// </summary>
    private const byte DistanceActivateCurveContextMenu = 15;
    /// <summary>
    /// Used on a left button-down, not on a double click: a signal nearer than 3 is preselected for
    /// the following Click. A distance of 2.5 preselects it and a distance of 3.0 does not.
    /// </summary>
    private const byte DistanceActivateCurveDblClk = 3;
    /// <summary>
    /// Set on drag enter to the connection object, or to null when the data lacks the variable
    /// format. The later drag events forward to it. OnDragLeave and Dispose clear it.
    /// </summary>
    private IDropTarget currentDropTarget;
    /// <summary>
    /// Holds the rectangle of the last zoom Execute and the zoom-enabled flag. The internal Enabled
    /// getter reads the flag, and enabling zoom again reapplies the stored rectangle.
    /// </summary>
    private ZoomValues lastZoomSettings;
    /// <summary>
    /// Set by a left button-down near a curve and used up by the following Click, which activates
    /// and selects that curve.
    /// </summary>
    private Curve preSelectedCurve;
    /// <summary>
    /// Non-null exactly while ShowProfilerView is true.
    /// </summary>
    private ProfilerView profilerView;
    /// <summary>
    /// Tells whether a COM call must be passed to the STA thread (InvokeRequired) and carries out
    /// that call.
    /// </summary>
    private STAInvoker m_STAInvoker = new STAInvoker();
    #endregion

    #region Constructor and Dispose
    /// <summary>
    /// Every wrapper gets this plot as its back-reference. TimeCursor and PlotChartContainer stay
    /// null until OnEndCreating runs.
    /// </summary>
    public XYPlot(XYPlotterInstrument instrument)
    {
      this.Instrument = instrument;
      Curves = new CurveManager(this);
      XAxis = new XAxis(this);
      YAxis = new YAxis(this);
      Grid = new Grid(this);
      SymbolView = new SymbolView(this);
      FontAndColorManager = new PlotterColorManager(this);
      LayoutSettings = new LayoutSettings(this);
      DataCursor = new DataCursor(this);
    }

    /// <summary>
    /// Restores from one of three stream versions. Version 1 has no DataCursor and version 2 has no
    /// TimeCursor, so those members stay null after loading older data. OnEndCreating creates them.
    /// </summary>
    protected XYPlot(SerializationInfo info, StreamingContext context)
    {
      // Only versions 1 to 3 are read. Any other value reads nothing, so every member, Instrument
      // included, stays null.
      int serializationVersion = info.GetInt32("XYPlotVersion");
      if (serializationVersion == 1)
      {
        Instrument = info.GetValue<XYPlotterInstrument>("XYPlotterInstrument");
        PlotChartContainer = info.GetValue<ContainerElementPostProcessing>("BaseContainerElement");
        XAxis = info.GetValue<XAxis>("XAxis");
        YAxis = info.GetValue<YAxis>("YAxis");
        SymbolView = info.GetValue<SymbolView>("SymbolView");
        Curves = info.GetValue<CurveManager>("CurveManager");
        Grid = info.GetValue<Grid>("Grid");
        FontAndColorManager = info.GetValue<PlotterColorManager>("PlotterColorManager");
        LayoutSettings = info.GetValue<LayoutSettings>("LayoutSettings");
      }
      else if (serializationVersion == 2)
      {
        Instrument = info.GetValue<XYPlotterInstrument>("XYPlotterInstrument");
        PlotChartContainer = info.GetValue<ContainerElementPostProcessing>("BaseContainerElement");
        XAxis = info.GetValue<XAxis>("XAxis");
        YAxis = info.GetValue<YAxis>("YAxis");
        SymbolView = info.GetValue<SymbolView>("SymbolView");
        Curves = info.GetValue<CurveManager>("CurveManager");
        Grid = info.GetValue<Grid>("Grid");
        FontAndColorManager = info.GetValue<PlotterColorManager>("PlotterColorManager");
        LayoutSettings = info.GetValue<LayoutSettings>("LayoutSettings");
        DataCursor = info.GetValue<DataCursor>("DataCursor");
      }
      else if (serializationVersion == 3)
      {
        Instrument = info.GetValue<XYPlotterInstrument>("XYPlotterInstrument");
        PlotChartContainer = info.GetValue<ContainerElementPostProcessing>("BaseContainerElement");
        XAxis = info.GetValue<XAxis>("XAxis");
        YAxis = info.GetValue<YAxis>("YAxis");
        SymbolView = info.GetValue<SymbolView>("SymbolView");
        Curves = info.GetValue<CurveManager>("CurveManager");
        Grid = info.GetValue<Grid>("Grid");
        FontAndColorManager = info.GetValue<PlotterColorManager>("PlotterColorManager");
        LayoutSettings = info.GetValue<LayoutSettings>("LayoutSettings");
        DataCursor = info.GetValue<DataCursor>("DataCursor");
        TimeCursor = info.GetValue<TimeCursor>("TimeCursor");
      }
    }

    /// <summary>
    /// The null checks let a second Dispose skip the parts already released. Curves is disposed but
    /// keeps its reference, because it has no setter and cannot be assigned here.
    /// </summary>
    public void Dispose()
    {
      if (XAxis != null)
      {
        XAxis.Dispose();
        XAxis = null;
      }

      if (YAxis != null)
      {
        YAxis.Dispose();
        YAxis = null;
      }

      if (Grid != null)
      {
        Grid.Dispose();
        Grid = null;
      }

      if (FontAndColorManager != null)
      {
        FontAndColorManager.Dispose();
        FontAndColorManager = null;
      }

      if (Curves != null)
      {
        Curves.Dispose();
      }

      if (SymbolView != null)
      {
        SymbolView.Dispose();
        SymbolView = null;
      }

      if (TimeCursor != null)
      {
        TimeCursor.Dispose();
        TimeCursor = null;
      }

      if (PlotChartContainer != null)
      {
        PlotChartContainer.Dispose();
        PlotChartContainer = null;
      }

      // With Instrument null, IsValid returns false, so later COM zoom calls throw a COMException
      // instead of reaching the chart.
      Instrument = null;
      currentDropTarget = null;
    }

    #endregion

    #region Public Properties
    /// <summary>
    /// Grid, LayoutSettings and Name are the only members without Browsable(false), so these three
    /// are what a property grid shows for the plot.
    /// </summary>
    [XYPlotterDisplayName("Grid_DisplayName")]
    [XYPlotterDescription("Grid_Description")]
    [SortOrder(80)]
    [HelpID(503451683)]
    public Grid Grid { get; private set; }

    [XYPlotterDisplayName("ChartSettings_DisplayName")]
    [XYPlotterDescription("ChartSettings_Description")]
    [SortOrder(90)]
    [HelpID(503451682)]
    public LayoutSettings LayoutSettings { get; private set; }

    /// <summary>
    /// A fixed resource string. It is not stored and not serialized, and every instance returns the
    /// same text.
    /// </summary>
    [XYPlotterDisplayName("SelectedElement_DisplayName_Name")]
    [XYPlotterDescription("SelectedElement_Description_Name")]
    [SortOrder(100)]
    [HelpID(503451681)]
    public string Name => Properties.Resources.Chart_DisplayName;

    #endregion

    #region Properties

    #region Public Properties

    [Browsable(false)]
    public CurveManager Curves { get; }

    [Browsable(false)]
    public DataCursor DataCursor { get; private set; }

    [Browsable(false)]
    public SymbolView SymbolView { get; private set; }

    [Browsable(false)]
    public TimeCursor TimeCursor { get; private set; }

    [Browsable(false)]
    public string UniqueName => "XYPlot";

    [Browsable(false)]
    public XAxis XAxis { get; private set; }

    [Browsable(false)]
    public YAxis YAxis { get; private set; }

    #endregion

    #region Internal Properties

    /// <summary>
    /// Read from the instrument on every access, so it requires Instrument to be set. After
    /// Dispose, this property throws.
    /// </summary>
    [Browsable(false)]
    internal ChartContainer ChartContainer => Instrument.ChartContainer;

    [Browsable(false)]
    internal PlotterColorManager FontAndColorManager { get; private set; }

    [Browsable(false)]
    internal XYPlotterInstrument Instrument { get; private set; }

    /// <summary>
    /// False after Dispose (Instrument is null) or while the instrument itself reports as invalid.
    /// </summary>
    [Browsable(false)]
    internal bool IsValid => Instrument?.IsValid ?? false;

    [Browsable(false)]
    internal ContainerElementPostProcessing PlotChartContainer { get; private set; }

    [Browsable(false)]
    internal bool ShowDataStatistic
    {
      // Having a view is the state: setting true twice creates only one view, and setting false
      // with no view does nothing.
      get => StatisticView != null;
      set
      {
        if (value)
        {
          if (StatisticView == null)
          {
            // The view is created and selected while the container is locked. The signal is
            // assigned only after Unlock.
            PlotChartContainer.Lock();
            StatisticView = new StatisticViewXYPlotter(PlotChartContainer);
            Instrument.SetSelectedElement(StatisticView.InfoTable);

            // Must be unlocked, because drawing and measure of Drawing is using LayoutLock.
            PlotChartContainer.Unlock();

            // Requires Curves.ActiveCurve to be non-null. Otherwise this line throws after the
            // view already exists and has been selected.
            StatisticView.Signal = this.Curves.ActiveCurve.ChartSignal;
          }
        }
        else
        {
          if (StatisticView != null)
          {
            // Disposed and cleared, so the next enable builds a new view instead of reusing this
            // one.
            StatisticView.Dispose();
            StatisticView = null;
          }
        }
      }
    }

    [Browsable(false)]
    internal bool ShowProfilerView
    {
      get => profilerView != null;
      set
      {
        if (value)
        {
          if (profilerView == null)
          {
            // The view is attached to Profiler before StartMeasurement is called.
            this.PlotChartContainer.Lock();
            profilerView = new ProfilerViewDrawing(PlotChartContainer);
            Profiler.ProfileView = profilerView;
            Profiler.StartMeasurement();

            // Must be unlocked, because drawing and measure of Drawing is using LayoutLock.
            PlotChartContainer.Unlock();
          }
        }
        else
        {
          if (profilerView != null)
          {
            // Disabling runs in the reverse order of enabling: measurement stops first, and then
            // the view is disposed.
            Profiler.StopMeasurement();
            profilerView.Dispose();
            profilerView = null;
          }
        }
      }
    }

    [Browsable(false)]
    internal StatisticViewXYPlotter StatisticView { get; private set; }

    #endregion Internal Properties

    #endregion Properties

    #region Methods

    #region Public Methods

    /// <summary>
    /// Provides the contextmenu of the plot
    /// </summary>
    /// <param name="point">Location in the plot window, the contextmenu will appear</param>
    /// <returns>Returns the contextmenu for this point</returns>
    public ContextMenuStrip GetContextMenu(Point point)
    {
      // A new menu is built on every call. Its items are Curves, a separator, Rescale, then the
      // mode-switch entries, and finally the curve submenu when a curve is near the click.
      ContextMenuStrip contextMenu = new ContextMenuStrip();

      // Curves settings
      ToolStripMenuItem curvesSettings = new ToolStripMenuItem(Properties.Resources.ContextMenu_Curves);
      curvesSettings.Click += CurvesContextMenu_Click;
      contextMenu.Items.Add(curvesSettings);

      contextMenu.Items.Add(new ToolStripSeparator());

      // Reset plot
      ToolStripMenuItem resetChart = new ToolStripMenuItem(Properties.Resources.ContextMenu_Chart_Rescale);
      resetChart.Click += ResetModeSubMenu_Click;
      resetChart.AutoToolTip = true;
      resetChart.ToolTipText = Properties.Resources.ContextMenu_Chart_Rescale_Tooltip;
      resetChart.ShortcutKeyDisplayString = "R";
      // Disabled only when both axes auto-scale. If either axis is scaled manually, Rescale stays
      // enabled.
      if (XAxis.ChartAxis.AutoScalingModeEnabled && YAxis.ChartAxis.AutoScalingModeEnabled)
      {
        resetChart.Enabled = false;
      }
      contextMenu.Items.Add(resetChart);

      // Zoom Move off
      if (PlotChartContainer.MoveModeEnabled)
      {
        ToolStripMenuItem moveOff = new ToolStripMenuItem(Properties.Resources.ContextMenu_Chart_SwitchToZoomMode);
        moveOff.Click += SwitchToZoomModeSubMenu_Click;
        moveOff.AutoToolTip = true;
        moveOff.ToolTipText = Properties.Resources.ContextMenu_Chart_SwitchZoomMoveMode_ToolTip;
        contextMenu.Items.Add(moveOff);
      }

      // Zoom Move on
      if (PlotChartContainer.ZoomModeEnabled)
      {
        ToolStripMenuItem moveOn = new ToolStripMenuItem(Properties.Resources.ContextMenu_Chart_SwitchToMoveMode);
        moveOn.Click += SwitchToMoveModeSubMenu_Click;
        moveOn.AutoToolTip = true;
        moveOn.ToolTipText = Properties.Resources.ContextMenu_Chart_SwitchZoomMoveMode_ToolTip;
        contextMenu.Items.Add(moveOn);
      }

      // A curve submenu is added only when the click lies within DistanceActivateCurveContextMenu
      // pixels of a signal.
      ChartSignal chartSignal = PlotChartContainer.FindNearestSignal(point.X, point.Y, out double distance);
      if ((chartSignal != null) && (distance < DistanceActivateCurveContextMenu))
      {
        // Signals whose client is not a Curve get no submenu, even when they are near the click.
        if (chartSignal.ChartClient is Curve curve)
        {
          ContextMenuStrip curveMenu = curve.GetContextMenu(point);
          ToolStripMenuItem itemCurveSettings = new ToolStripMenuItem(Properties.Resources.ContextMenu_Chart_Signal); 
          contextMenu.Items.Add(itemCurveSettings);
          // The items are copied to an array first because adding a ToolStripItem to another
          // collection removes it from its old owner. Adding them while enumerating curveMenu.Items
          // directly would change that collection during the loop.
          ToolStripItem[] items = new ToolStripItem[curveMenu.Items.Count];
          curveMenu.Items.CopyTo(items, 0);
          itemCurveSettings.DropDownItems.AddRange(items);
        }
      }

      return contextMenu;
    }

    /// <summary>
    /// Called by serialization interface
    /// </summary>
    /// <param name="info">Holds the serialized data</param>
    /// <param name="context">Context data for serialization</param>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Always writes version 3 with all eleven members, even when DataCursor or TimeCursor is
      // null.
      info.AddValue("XYPlotVersion", 3, typeof(int));
      info.AddValue("XYPlotterInstrument", Instrument, typeof(XYPlotterInstrument));
      info.AddValue("BaseContainerElement", PlotChartContainer, typeof(ContainerElementPostProcessing));
      info.AddValue("XAxis", XAxis, typeof(XAxis));
      info.AddValue("YAxis", YAxis, typeof(YAxis));
      info.AddValue("SymbolView", SymbolView, typeof(SymbolView));
      info.AddValue("CurveManager", Curves, typeof(CurveManager));
      info.AddValue("Grid", Grid, typeof(Grid));
      info.AddValue("PlotterColorManager", FontAndColorManager, typeof(PlotterColorManager));
      info.AddValue("LayoutSettings", LayoutSettings, typeof(LayoutSettings));
      info.AddValue("DataCursor", DataCursor, typeof(DataCursor));
      info.AddValue("TimeCursor", TimeCursor, typeof(TimeCursor));
    }

    /// <summary>
    /// Called by InstrumentContainer. Occurs when the user drops any items on the instrument
    /// </summary>
    /// <param name="e">Event data</param>
    public void OnDragDrop(DragEventArgs e)
    {
      // Forwards the drop to the target chosen in OnDragEnter, then detaches this plot from the
      // connection object and turns highlighting off. A drop without a target only does the
      // cleanup.
      if (currentDropTarget != null)
      {
        currentDropTarget.OnDragDrop(e);
      }

      Instrument.ConnectionObjectPlotter.VariableDropTarget = null;
      SetHighlightingEnabled(false);
    }

    /// <summary>
    /// Called by InstrumentContainer. Occurs when the user drags any items on the instrument
    /// </summary>
    /// <param name="e">Event data</param>
    public void OnDragEnter(DragEventArgs e)
    {
      // Starts as None, so the drag shows no drop effect unless the forwarded OnDragEnter sets
      // one.
      e.Effect = DragDropEffects.None;

      // When the variable format is present, this call also registers this plot as the connection
      // object's VariableDropTarget, which ConnectWithVariables relies on.
      currentDropTarget = GetRelevantDropTarget(e);

      if (currentDropTarget != null)
      {
        SetHighlightingEnabled(true);
        currentDropTarget.OnDragEnter(e);
      }
    }

    /// <summary>
    /// Called by InstrumentContainer. Occurs when the user drags items away from the instrument
    /// </summary>
    /// <param name="e">Event data</param>
    public void OnDragLeave(EventArgs e)
    {
      if (currentDropTarget != null)
      {
        currentDropTarget.OnDragLeave(e);
      }

      // Detaching happens even without a target, so a stale registration from an earlier drag is
      // removed.
      Instrument.ConnectionObjectPlotter.VariableDropTarget = null;

      currentDropTarget = null;

      SetHighlightingEnabled(false);
    }

    /// <summary>
    /// Called by InstrumentContainer. Occurs when the user drags items over the instrument.
    /// </summary>
    /// <param name="e">Event data</param>
    public void OnDragOver(DragEventArgs e)
    {
      // Without a target from OnDragEnter, dragging over the plot has no effect and leaves
      // e.Effect unchanged.
      if (currentDropTarget != null)
      {
        SetHighlightingEnabled(true);
        currentDropTarget.OnDragOver(e);
      }
    }

    /// <summary>
    /// Completes the creation of the plot and its chart elements.
    /// </summary>
    public void OnEndCreating()
    {
      // Also runs after deserialization. Existing elements are reused there, and only missing ones
      // are created: older streams have no DataCursor or TimeCursor, and layout settings of
      // version 1 don't know their plot.
      if (TimeCursor == null)
      {
        TimeCursor = new TimeCursor(this);
      }

      if (DataCursor == null)
      {
        DataCursor = new DataCursor(this);
      }

      if (!LayoutSettings.IsValid)
      {
        LayoutSettings = new LayoutSettings(this);
      }

      // A plot built by the constructor has no container yet. CreateBaseLayout builds the
      // container, axes and grid, and only in that case does the symbol view add its chart
      // elements to the new container.
      if (PlotChartContainer == null)
      {
        CreateBaseLayout();
        SymbolView.InitializeChartElements(PlotChartContainer);
      }

      if (PlotChartContainer != null)
      {
        PlotChartContainer.ChartClient = this;
      }

      // These calls run after the container exists, so on the fresh path the axis wrappers already
      // hold the ChartAxis objects set in CreateBaseLayout.
      XAxis.OnEndCreating();
      YAxis.OnEndCreating();
      Curves.OnEndCreating();
      SymbolView.OnEndCreating();
      FontAndColorManager.OnEndCreating();

      if (PlotChartContainer != null)
      {
        // Each call adds one more subscription, so running this method twice on one instance would
        // handle every mouse event twice.
        PlotChartContainer.OnMouseDown += PlotChartContainer_OnMouseDown;
      }

      // The toolbar is optional and is configured only when the chart container has one.
      if (ChartContainer.ChartToolbar != null)
      {
        ChartContainer.ChartToolbar.PostprocessingComponents = PlotChartContainer;
        ChartContainer.ChartToolbar.OverlayModeEnabled = false;
        ChartContainer.ChartToolbar.Transparency = 0.9f;
      }

      if (PlotChartContainer != null)
      {
        // Overrides the true value that CreateBaseLayout sets, for both fresh and deserialized
        // containers.
        PlotChartContainer.UseProfileColor = false;
      }
    }

    /// <summary>
    /// Scales both axes to the visible data range.
    /// </summary>
    public void RescaleChart()
    {
      // Same effect as a left double click on the plot or the Rescale menu entry.
      XAxis.ChartAxis.ScaleToVisibleDataRange();
      YAxis.ChartAxis.ScaleToVisibleDataRange();
    }

    /// <summary>
    /// Updates the values of all curves.
    /// </summary>
    public void UpdateValues()
    {
      Curves.UpdateValues();
    }
    #endregion

    #region Internal Methods

    /// <summary>
    /// Creates a new chart signal.
    /// </summary>
    /// <returns>Instance of the new create chart signal</returns>
    internal ChartSignal CreateChartSignal()
    {
      // Needs OnEndCreating to have run first. Before that, the axis wrappers may not yet hold
      // chart axes and the container may be null.
      return new ChartSignal(PlotChartContainer, XAxis.ChartAxis, YAxis.ChartAxis);
    }

    /// <summary>
    /// Called when data transmission complete.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if transmission completed; otherwise, <c>false</c>.
    /// </returns>
    internal bool OnDataTransmissionComplete()
    {
      // The result comes from Curves unchanged.
      return Curves.OnDataTransmissionComplete();
    }

    /// <summary>
    /// Called when data transmission is prepared.
    /// </summary>
    internal void OnDataTransmissionPrepare()
    {
      Curves.OnDataTransmissionPrepare();
    }

    /// <summary>
    /// Queries the hit point of this instrument.
    /// </summary>
    /// <param name="point">The hit point which should be queried. The point is instrument relative.</param>
    /// <returns>The type of the hit region</returns>
    internal InstrRegionType QueryHitPointEx(Point point)
    {
      // Turns an instrument-relative point into coordinates inside the inner extent. For example,
      // the point (50,40) with the inner extent at (10,5) becomes (40,35).
      point.Offset(-Instrument.InnerExtent.Location.X, -Instrument.InnerExtent.Location.Y);

      InstrRegionType instrRegionType = InstrRegionType.Unknown;
      // An axis counts only while its interactive scaling is off. CreateBaseLayout turns it on for
      // both axes, so a fresh plot returns Unknown here until that changes.
      if ((!XAxis.ChartAxis.InteractiveScalingModeEnabled && XAxis.ChartAxis.IsMouseOver(point) == HitResult.HitHard)
       || (!YAxis.ChartAxis.InteractiveScalingModeEnabled && YAxis.ChartAxis.IsMouseOver(point) == HitResult.HitHard))
      {
        instrRegionType = InstrRegionType.NonResizeableTool;
      }

      return instrRegionType;
    }

    /// <summary>
    /// Sets the extent.
    /// </summary>
    /// <param name="extentRect">Instrument extent rectangle if layout f ChartContainer is finished</param>
    internal void SetExtent(Rectangle extentRect)
    {
      // Ignored until the layout exists, because LayoutSettings works on the container's elements.
      if (PlotChartContainer != null)
      {
        this.LayoutSettings.SetExtent(extentRect);
      }
    }

    internal void SetMeasurementRunning(bool isMeasurementRunning)
    {
      Curves.SetMeasurementRunning(isMeasurementRunning);
    }

    #endregion Internal Methods

    #region Private Methods

    private void CurvesContextMenu_Click(object sender, EventArgs e)
    {
      // The dialog edits the curves through a descriptor that wraps the CurveManager and is shown
      // modally.
      ConfigurationDialog dialog = new ConfigurationDialog(Properties.Resources.NavigatorInfo_Curves)
      {
        Items = new CurvesConfigurationCollectionDescriptor(Curves),
        Caption = Properties.Resources.NavigatorInfo_Curves
      };
      dialog.ShowDialog();
    }

    /// <summary>
    /// Builds a container anchored to all four instrument edges. The Y axis runs from the
    /// instrument top down to the top of the X axis, and the X axis runs from the right edge of the
    /// Y axis to the instrument's right edge.
    /// </summary>
    private void CreateBaseLayout()
    {
      PlotChartContainer = new ContainerElementPostProcessing(ChartContainer, Instrument.Bounds)
      {
        Resizeable = true,
        Moveable = true,
        OwnPositionHandling = false
      };

      PlotChartContainer.Alignment.Left = new AlignmentDataElement(AlignmentType.LeftToInstrument);
      PlotChartContainer.Alignment.Top = new AlignmentDataElement(AlignmentType.TopToInstrument);
      PlotChartContainer.Alignment.Bottom = new AlignmentDataElement(AlignmentType.BottomToInstrument);
      PlotChartContainer.Alignment.Right = new AlignmentDataElement(AlignmentType.RightToInstrument);

      // Some properties are set twice in this block. The final values are Resizeable false,
      // ZoomModeEnabled false and MoveModeEnabled true.
      PlotChartContainer.ZoomModeEnabled = true;
      PlotChartContainer.MoveModeEnabled = true;
      PlotChartContainer.Resizeable = false;
      PlotChartContainer.BaseStyle.BorderDrawingEnabled = false;
      PlotChartContainer.UseProfileColor = true;
      PlotChartContainer.BaseStyle.BackColor = Color.Transparent;
      PlotChartContainer.ZoomModeEnabled = false;
      PlotChartContainer.MoveModeEnabled = true;

      // Both axes are created before either is aligned, because each axis's alignment refers to
      // the other.
      VerticalAxis yAxis = new VerticalAxis(PlotChartContainer);
      HorizontalAxis xAxis = new HorizontalAxis(PlotChartContainer);

      #region Y-Axis

      yAxis.UseProfileColor = true;
      yAxis.BaseStyle.BorderDrawingEnabled = false;

      yAxis.OwnPositionHandling = false;
      yAxis.Alignment.Left = new AlignmentDataElement(AlignmentType.LeftToInstrument);
      yAxis.Alignment.Top = new AlignmentDataElement(AlignmentType.TopToInstrument);
      yAxis.Alignment.Bottom = new AlignmentDataElement(AlignmentType.BottomToIContainerElement, xAxis);
      yAxis.Alignment.Right = new AlignmentDataElement(AlignmentType.Width);

      yAxis.Resizeable = true;

      // Initial Y range is -1.2 to 1.2. The X axis below only sets a maximum of 10.0.
      yAxis.MinValue = -1.2;
      yAxis.MaxValue = 1.2;
      yAxis.AxisStyle.MinorTicCount = 5;
      yAxis.DataRangeManager.ScalingMode = AxisScalingMode.Percentage;
      yAxis.AxisStyle.LabelFormat = LabelFormat.WithUnit;

      // Overrides the true set above, so the Y axis ends up not resizeable.
      yAxis.Resizeable = false;

      yAxis.AxisStyle.AnnotationText = "{%CONNECTION%}";
      yAxis.AxisStyle.AnnotationFont = Instrument.GlobalProperties.TextFont;
      yAxis.AxisStyle.LabelFont = Instrument.GlobalProperties.TextFont;

      yAxis.AxisStyle.OffsetEndLine = 5;
      yAxis.AxisStyle.OffsetStartLine = 5;

      yAxis.InteractiveScalingModeEnabled = true;
      #endregion

      #region X-Axis

      xAxis.UseProfileColor = true;
      xAxis.BaseStyle.BorderDrawingEnabled = false;

      xAxis.OwnPositionHandling = false;
      xAxis.Alignment.Left = new AlignmentDataElement(AlignmentType.RightToIContainerElement, yAxis);
      xAxis.Alignment.Right = new AlignmentDataElement(AlignmentType.RightToInstrument);
      xAxis.Alignment.Bottom = new AlignmentDataElement(AlignmentType.BottomToInstrument);
      xAxis.Alignment.Height = new AlignmentDataElement(AlignmentType.Height);

      xAxis.MaxValue = 10.0;
      // Eight units on each side.
      xAxis.SelectionOffset = new SelectionOffsets(8, 8, 8, 8);

      xAxis.DataRangeManager.ScalingMode = AxisScalingMode.Percentage;
      xAxis.AxisStyle.MinorTicCount = 5;
      xAxis.AxisStyle.LabelFormat = LabelFormat.WithUnit;
      xAxis.AxisStyle.LabelDistanceFactor = 1.2;

      xAxis.Resizeable = false;

      xAxis.AxisStyle.AnnotationText = "{%CONNECTION%}";
      xAxis.AxisStyle.AnnotationFont = Instrument.GlobalProperties.TextFont;
      xAxis.AxisStyle.LabelFont = Instrument.GlobalProperties.TextFont;

      xAxis.AxisStyle.OffsetEndLine = 5;
      xAxis.AxisStyle.OffsetStartLine = 5;

      xAxis.InteractiveScalingModeEnabled = true;
      #endregion

      // The active axes are set before the grid is created from the same two axes.
      PlotChartContainer.ActiveXAxis = xAxis;
      PlotChartContainer.ActiveYAxis = yAxis;

      ChartGrid chartGrid = new ChartGrid(PlotChartContainer, xAxis, yAxis)
      {
        UseProfileColor = true
      };

      // Until these assignments the wrappers have no chart objects, so ScaleToVisibleDataRange and
      // CreateChartSignal depend on this step.
      XAxis.ChartAxis = xAxis;
      YAxis.ChartAxis = yAxis;
      Grid.ChartGrid = chartGrid;

      // The null check lets this run while LayoutSettings is unset.
      LayoutSettings?.Initialize();
    }

    /// <summary>
    /// Returns null unless the drag data has the variable clipboard format. When it does, the
    /// method also registers this plot with the connection object as a side effect.
    /// </summary>
    private IDropTarget GetRelevantDropTarget(DragEventArgs e)
    {
      IDropTarget dropTarget = null;

      if (Utils.IsFormatOnClipboard(e, VariableManagerPlotter.VariableClipboardFormat))
      {
        dropTarget = Instrument.ConnectionObjectPlotter;
        Instrument.ConnectionObjectPlotter.VariableDropTarget = this;
      }

      return dropTarget;
    }

    private void PlotChartContainer_OnMouseDown(Point point, MouseButtons mouseButton, MouseClickType clickType)
    {
      // A left double click rescales both axes and bypasses curve selection.
      if ((mouseButton == MouseButtons.Left) && (clickType == MouseClickType.DoubleClick))
      {
        XAxis.ChartAxis.ScaleToVisibleDataRange();
        YAxis.ChartAxis.ScaleToVisibleDataRange();
      }
      else if (mouseButton == MouseButtons.Left)
      {
        if (clickType == MouseClickType.ButtonDown)
        {
          // On a left button-down, a signal at distance 2 is preselected for activation on the
          // following Click. At distance 5, the plot itself becomes the selected element.
          ChartSignal nearestChartSignal = PlotChartContainer.FindNearestSignal(point.X, point.Y, out double distance);
          if ((nearestChartSignal != null) && (distance < DistanceActivateCurveDblClk))
          {
            preSelectedCurve = nearestChartSignal.ChartClient as Curve;
          }
          else
          {
            Instrument.SetSelectedElement(this);
          }
        }
        else if ((clickType == MouseClickType.Click) && (preSelectedCurve != null))
        {
          preSelectedCurve.Active = true;
          Instrument.SetSelectedElement(preSelectedCurve);
          preSelectedCurve = null;
        }
      }
      else if ((mouseButton == MouseButtons.Middle) && (clickType == MouseClickType.ButtonUp))
      {
        // toggle move/zoom mode
        if (PlotChartContainer.MoveModeEnabled)
        {
          PlotChartContainer.MoveModeEnabled = false;
          PlotChartContainer.ZoomModeEnabled = true;
        }
        else if (PlotChartContainer.ZoomModeEnabled)
        {
          PlotChartContainer.ZoomModeEnabled = false;
          PlotChartContainer.MoveModeEnabled = true;
        }
      }
    }

    private void ResetModeSubMenu_Click(object sender, EventArgs e)
    {
      XAxis.ChartAxis.ScaleToVisibleDataRange();
      YAxis.ChartAxis.ScaleToVisibleDataRange();
    }

    private void SetHighlightingEnabled(bool isHighlightingEnabled)
    {
      // Requires PlotChartContainer to be non-null.
      PlotChartContainer.BaseStyle.HighlightingEnabled = isHighlightingEnabled;
    }

    private void SwitchToMoveModeSubMenu_Click(object sender, EventArgs e)
    {
      PlotChartContainer.ZoomModeEnabled = false;
      PlotChartContainer.MoveModeEnabled = true;
    }

    private void SwitchToZoomModeSubMenu_Click(object sender, EventArgs e)
    {
      PlotChartContainer.MoveModeEnabled = false;
      PlotChartContainer.ZoomModeEnabled = true;
    }

    #endregion Private Methods

    #region IViXYPlotterZoom Members

    bool IViXYPlotterZoom.Enabled
    {
      get
      {
        // When called off the STA thread, a delegate is bound by name to the explicit interface
        // getter and run through the invoker. The name string must match the interface's full
        // name, or delegate creation fails at run time.
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<bool> call = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterZoom.get_Enabled");
          return m_STAInvoker.Call<bool>(call);
        }

        // AutomationFlag is scoped by using, so it is reset when the call returns or throws.
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterZoomInternal)this).Enabled;
          }

          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          // Same marshaling as the getter, bound to the explicit setter by its full name.
          STAInvoker.STACallWrapperVoid<bool> call = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterZoom.set_Enabled");
          m_STAInvoker.Call<bool>(call, value);
          return;
        }

        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterZoomInternal)this).Enabled = value;
            return;
          }

          throw new COMException("Object is invalid.");
        }
      }
    }

    void IViXYPlotterZoom.Execute(double XMin, double XMax, double YMin, double YMax)
    {
      if (m_STAInvoker.InvokeRequired)
      {
        // Binds the explicit Execute implementation by its full name and passes all four bounds
        // through the invoker.
        STAInvoker.STACallWrapperVoid<double, double, double, double> call = (STAInvoker.STACallWrapperVoid<double, double, double, double>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<double, double, double, double>), this, "torneTec.Visualization.Automation.IViXYPlotterZoom.Execute");
        m_STAInvoker.Call<double, double, double, double>(call, XMin, XMax, YMin, YMax);
        return;
      }

      using (new AutomationFlag(true))
      {
        if (IsValid)
        {
          ((IXYPlotterZoomInternal)this).Execute(XMin, XMax, YMin, YMax);
          return;
        }

        throw new COMException("Object is invalid.");
      }
    }

    #endregion

    #region IXYPlotterZoomInternal Members

    bool IXYPlotterZoomInternal.Enabled
    {
      // Only Execute or a successful re-enable sets this flag to true.
      get => lastZoomSettings.ZoomEnabled;
      set
      {
        if (value)
        {
          // Both branches switch the container to zoom mode. They differ only in whether the
          // stored rectangle is reapplied or the axes are rescaled.
          if (PlotChartContainer != null)
          {
            PlotChartContainer.MoveModeEnabled = false;
            PlotChartContainer.ZoomModeEnabled = true;
          }

          // Without a stored rectangle, enabling only switches the mode, and the getter keeps
          // returning false.
          if (!lastZoomSettings.IsEmpty() && (PlotChartContainer != null))
          {
            PlotChartContainer.Zoom(lastZoomSettings.XMin, lastZoomSettings.XMax, lastZoomSettings.YMin, lastZoomSettings.YMax);
            lastZoomSettings.ZoomEnabled = true;
          }
        }
        else
        {
          if (PlotChartContainer != null)
          {
            PlotChartContainer.MoveModeEnabled = false;
            PlotChartContainer.ZoomModeEnabled = true;
          }

          // Clears only the flag and keeps the rectangle, so enabling again reapplies the last
          // Execute bounds.
          lastZoomSettings.ZoomEnabled = false;
          XAxis.ChartAxis.ScaleToVisibleDataRange();
          YAxis.ChartAxis.ScaleToVisibleDataRange();
        }
      }
    }

    void IXYPlotterZoomInternal.Execute(double xMin, double xMax, double yMin, double yMax)
    {
      // Requires PlotChartContainer to be non-null. The bounds are also saved with the flag set,
      // so Enabled reports true afterwards.
      PlotChartContainer.Zoom(xMin, xMax, yMin, yMax);
      lastZoomSettings = new ZoomValues(xMin, xMax, yMin, yMax, true);
    }

    #endregion

    #region IVariableDropTarget Members

    public DragDropEffects ConnectWithVariables(int keyState, int xCoord, int yCoord, IVaVariableInfos variables)
    {
      // With zero variables, the result is None and no curve is connected. Otherwise, all
      // variables connect through Curves as one chart-sourced connection, and the result is Link.
      DragDropEffects dropEffect = DragDropEffects.None;

      if (variables.Count > 0)
      {
        Curves.ConnectCurve(CurveConnectSource.Chart, variables);
        dropEffect = DragDropEffects.Link;
      }

      return dropEffect;
    }

    #endregion
  }
  #endregion
}
