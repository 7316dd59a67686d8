/*
 * Represents one X/Y curve: it pairs an X and a Y variable wrapper with one raster per axis, a
 * chart signal that draws the points, an icon and text element for the legend symbol, and a value
 * store adapter that feeds sample data into the signal. COM automation members first move the call
 * to the STA thread when needed, then check that the owning manager is still valid, then forward
 * through the internal interface to the public properties. Those properties clamp or filter the
 * value, write it to the chart signal, mark the instrument modified and raise PropertyChanged. A
 * variable change runs ResetConnectionState and then UpdateConnectionState, which rebuilds the
 * value stores, sizes the drawing buffer, classifies the pair of variables and refreshes the icon,
 * tooltip, axes and time cursor. Incoming samples arrive through ValueChanged, which re-posts
 * itself to the main thread and then hands the store to the adapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Common.MeasurementConfiguration;
using torneTec.Common.VariableAccessLib;
using torneTec.ValueStoreKernelLib3;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.PropertyGrid;
using IDropTarget = System.Windows.Forms.IDropTarget;
using Size = System.Drawing.Size;
using DataLogger = torneTec.Visualization.Instruments.XChart.DataLogger;
using DataLogWriter = torneTec.Visualization.Instruments.XChart.DataLogWriter;
using XYPlotterLineStyle = torneTec.Common.Automation.Enums.XYPlotterLineStyle;

namespace torneTec.Visualization.Instruments.XYPlotter
{
  [Serializable]
  [TypeConverter(typeof(ExpandableObjectConverter))]
  [ComVisible(true)]
  [ComDefaultInterface(typeof(IViXYPlotterCurve))]
  public class Curve : MarshalByRefObject, IViXYPlotterCurve, IChartClient, IDropTarget, IVariableDropTarget, IDisposable,
      ISerializable, IXYPlotterCurveInternal, INotifyPropertyChanged, INavigatorInfoAccess 
  {
    /// <summary>
    /// Selection flag of the curve. It is written only through the Active property and is
    /// serialized, so the highlighted curve survives save and load.
    /// </summary>
    private bool active;
    private IDropTarget currentDropTarget;
    /// <summary>
    /// Result of ValidateConnections. It drives InvalidConnection, VectorModeEnabled, the tooltip
    /// warning and the icon choice.
    /// </summary>
    private CurveConnectionState curveConnectionState;
    private CurveManager curveManager;
    /// <summary>
    /// Set when buffer sizing had to wait because the value store was not initialized yet.
    /// ValueChanged reads it and retries the sizing on the next sample.
    /// </summary>
    private bool drawingBufferDelayedInitialization;
    /// <summary>
    /// Becomes true after UpdateConnectionState has pulled the initial values following a reset.
    /// Until then ValueChanged ignores incoming data.
    /// </summary>
    private bool drawingBufferInitialized;
    private IconElement iconElement;
    /// <summary>
    /// True when both variables are recorded ones. When it is set, ValueChanged recomputes the
    /// recording buffer size on every sample.
    /// </summary>
    private bool isRecording;
    private bool limitCurvePoints;
    /// <summary>
    /// Backing field for the lazily created Logger. StopLogging sets it back to null so that a
    /// later start builds a fresh writer.
    /// </summary>
    private DataLogWriter logger;
    private bool measurementRunning;
    private CurveNavigatorInfo navigatorInfo;
    private string shortName;
    private TextElement textElement;
    /// <summary>
    /// Store index that matches the time cursor. -1 means it has not been resolved since the
    /// measurement state last changed, and ValueChanged fills it in when the cursor time can be
    /// found.
    /// </summary>
    private long timeCursorFrameIndex;
    /// <summary>
    /// Every automation member uses this invoker to re-enter itself on the thread that owns the
    /// object when InvokeRequired reports a foreign caller.
    /// </summary>
    private STAInvoker m_STAInvoker = new STAInvoker();
    /// <summary>
    /// Curves start enabled. Field initializers also run before the deserialization constructor,
    /// which then overwrites this value from the stream.
    /// </summary>
    private bool enabled = true;

    /// <summary>
    /// Builds a new curve. Each axis gets its own variable manager from the plotter's connection
    /// object. The adapter and both rasters receive a back reference to this curve, and the signal
    /// starts with a fixed buffer of 1000 points, no point markers and no smoothing.
    /// </summary>
    public Curve(XYPlotterInstrument instrument, CurveManager curveManager, ChartSignal chartSignal, Color color)
    {
      Instrument = instrument;
      this.curveManager = curveManager;
      ChartSignal = chartSignal;

      // Separate managers are needed because X and Y connect to different variables and keep
      // separate conversion modes.
      XVariable = new CurveVariableX(this, instrument.ConnectionObjectPlotter.CreateAndInitializeVariableManager());
      YVariable = new CurveVariableY(this, instrument.ConnectionObjectPlotter.CreateAndInitializeVariableManager());

      ValueStoreAdapter = new ValueStoreAdapterXY(this, ChartSignal);
      XRaster = new Raster(this, true);
      YRaster = new Raster(this, false);

      // Placeholder size only; UpdateBufferSettings replaces it once variables are connected and a
      // measurement starts.
      ChartSignal.DrawingBufferSettings.FixedSize = 1000;
      ChartSignal.SignalColor.SolidColor = color;
      ChartSignal.PointStyle = SignalPointStyle.None;
      ChartSignal.MultiSamplingEnabled = false;
      // Registers the curve as the signal's client, so that signal events and the context menu
      // route back to this object.
      ChartSignal.ChartClient = this;

      navigatorInfo = new CurveNavigatorInfo(this);
    }


    /// <summary>
    /// Restores a curve from a stream written by GetObjectData. Version 1 has no point limit fields
    /// and no name, so those keep their defaults: limiting is off, the count is 100 and the name is
    /// null. Any other version number leaves every restored field unset. The logger, the value
    /// store adapter and the drop target are not restored; OnEndCreating recreates the adapter.
    /// </summary>
    protected Curve(SerializationInfo info, StreamingContext context)
    {
      int curveVersion = info.GetInt32("CurveVersion");

      if (curveVersion == 1)
      {
        // The key names here must match the ones written in GetObjectData exactly, or GetValue
        // throws.
        Instrument = info.GetValue<XYPlotterInstrument>("Instrument");
        curveManager = info.GetValue<CurveManager>("CurveManager");
        ChartSignal = info.GetValue<ChartSignal>("ChartSignal");
        iconElement = info.GetValue<IconElement>("IconElement");
        textElement = info.GetValue<TextElement>("IconText");
        XVariable = info.GetValue<CurveVariable>("XVariable");
        YVariable = info.GetValue<CurveVariable>("YVariable");
        XRaster = info.GetValue<Raster>("XRaster");
        YRaster = info.GetValue<Raster>("YRaster");
        active = info.GetBoolean("Active");
        enabled = info.GetBoolean("Enabled");
      }
      else if (curveVersion == 2)
      {
        Instrument = info.GetValue<XYPlotterInstrument>("Instrument");
        curveManager = info.GetValue<CurveManager>("CurveManager");
        ChartSignal = info.GetValue<ChartSignal>("ChartSignal");
        iconElement = info.GetValue<IconElement>("IconElement");
        textElement = info.GetValue<TextElement>("IconText");
        XVariable = info.GetValue<CurveVariable>("XVariable");
        YVariable = info.GetValue<CurveVariable>("YVariable");
        XRaster = info.GetValue<Raster>("XRaster");
        YRaster = info.GetValue<Raster>("YRaster");
        active = info.GetBoolean("Active");
        enabled = info.GetBoolean("Enabled");
        // These three values exist only in version 2 streams.
        limitCurvePoints = info.GetBoolean("LimitCurvePoints");
        limitCurvePointCount = info.GetInt32("LimitCurvePointCount");
        shortName = info.GetString("ShortName");
      }

      // The navigator info is not serialized, so it is rebuilt for every version, including an
      // unrecognized one.
      navigatorInfo = new CurveNavigatorInfo(this);
    }

    /// <summary>
    /// Automation wrapper. When InvokeRequired is true, a delegate is bound to this explicit
    /// interface member by its compiled name and run through the STA invoker, which calls back into
    /// this same getter or setter on the right thread. Otherwise an AutomationFlag is held for the
    /// call, and the value is forwarded only while IsValid holds. After Dispose the manager is
    /// null, so the call throws COMException. The name string must match the member's metadata name
    /// exactly, or CreateDelegate fails at run time.
    /// </summary>
    bool IViXYPlotterCurve.Active
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_Active");
          return m_STAInvoker.Call<bool>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).Active;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_Active");
          m_STAInvoker.Call<bool>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).Active = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same marshal, validate and forward pattern as Active. The int crosses COM as an OBGR-packed
    /// color and is converted in the internal member.
    /// </summary>
    int IViXYPlotterCurve.Color
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_Color");
          return m_STAInvoker.Call<int>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).Color;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_Color");
          m_STAInvoker.Call<int>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).Color = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; forwards to the public Enabled property, which also updates the
    /// signal, the time cursor and the icon.
    /// </summary>
    bool IViXYPlotterCurve.Enabled
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_Enabled");
          return m_STAInvoker.Call<bool>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).Enabled;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_Enabled");
          m_STAInvoker.Call<bool>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).Enabled = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; LimitDataPoints maps onto the LimitCurvePoints property.
    /// </summary>
    bool IViXYPlotterCurve.LimitDataPoints
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_LimitDataPoints");
          return m_STAInvoker.Call<bool>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).LimitDataPoints;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_LimitDataPoints");
          m_STAInvoker.Call<bool>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).LimitDataPoints = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active. The internal setter silently ignores values that are not defined in
    /// the line style enum.
    /// </summary>
    XYPlotterLineStyle IViXYPlotterCurve.LineStyle
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<XYPlotterLineStyle>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<XYPlotterLineStyle>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_LineStyle");
          return m_STAInvoker.Call<XYPlotterLineStyle>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).LineStyle;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<XYPlotterLineStyle>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<XYPlotterLineStyle>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_LineStyle");
          m_STAInvoker.Call<XYPlotterLineStyle>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).LineStyle = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; the public setter clamps the width to the range from 1 to
    /// Limits.LineSizeMax.
    /// </summary>
    int IViXYPlotterCurve.LineWidth
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_LineWidth");
          return m_STAInvoker.Call<int>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).LineWidth;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_LineWidth");
          m_STAInvoker.Call<int>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).LineWidth = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; the internal setter drops null names without raising an error.
    /// </summary>
    string IViXYPlotterCurve.Name
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_Name");
          return m_STAInvoker.Call<string>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).Name;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<string>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_Name");
          m_STAInvoker.Call<string>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).Name = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; maps onto LimitCurvePointCount, which clamps to the range from 1 to
    /// 1,000,000.
    /// </summary>
    int IViXYPlotterCurve.NumberOfDisplayedDataPoints
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_NumberOfDisplayedDataPoints");
          return m_STAInvoker.Call<int>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).NumberOfDisplayedDataPoints;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_NumberOfDisplayedDataPoints");
          m_STAInvoker.Call<int>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).NumberOfDisplayedDataPoints = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active. The double is truncated to int in the internal setter, so 2.9
    /// becomes 2 before it is clamped.
    /// </summary>
    double IViXYPlotterCurve.PointSize
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<double>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<double>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_PointSize");
          return m_STAInvoker.Call<double>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).PointSize;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<double>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<double>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_PointSize");
          m_STAInvoker.Call<double>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).PointSize = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; values that are not defined in PointStyleConstants are ignored.
    /// </summary>
    PointStyleConstants IViXYPlotterCurve.PointStyle
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<PointStyleConstants>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<PointStyleConstants>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_PointStyle");
          return m_STAInvoker.Call<PointStyleConstants>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).PointStyle;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<PointStyleConstants>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<PointStyleConstants>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_PointStyle");
          m_STAInvoker.Call<PointStyleConstants>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).PointStyle = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Same pattern as Active; maps onto the signal's multisampling flag.
    /// </summary>
    bool IViXYPlotterCurve.SmoothModeEnabled
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_SmoothModeEnabled");
          return m_STAInvoker.Call<bool>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return ((IXYPlotterCurveInternal)this).SmoothModeEnabled;
          }
          throw new COMException("Object is invalid.");
        }
      }
      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.set_SmoothModeEnabled");
          m_STAInvoker.Call<bool>(wrapper, value);
          return;
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            ((IXYPlotterCurveInternal)this).SmoothModeEnabled = value;
            return;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Read-only automation access. The internal member returns the CurveVariable, which is cast to
    /// the COM-facing interface.
    /// </summary>
    IViXYPlotterVariable IViXYPlotterCurve.XVariable
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<IViXYPlotterVariable>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IViXYPlotterVariable>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_XVariable");
          return m_STAInvoker.Call<IViXYPlotterVariable>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return (IViXYPlotterVariable)((IXYPlotterCurveInternal)this).XVariable;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Read-only automation access to the Y variable; same cast as for X.
    /// </summary>
    IViXYPlotterVariable IViXYPlotterCurve.YVariable
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          var wrapper = (STAInvoker.STACallWrapper<IViXYPlotterVariable>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IViXYPlotterVariable>), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.get_YVariable");
          return m_STAInvoker.Call<IViXYPlotterVariable>(wrapper);
        }
        using (new AutomationFlag(true))
        {
          if (IsValid)
          {
            return (IViXYPlotterVariable)((IXYPlotterCurveInternal)this).YVariable;
          }
          throw new COMException("Object is invalid.");
        }
      }
    }

    /// <summary>
    /// Automation Remove goes through the same invoker and validity check, then asks the curve
    /// manager to delete this curve.
    /// </summary>
    void IViXYPlotterCurve.Remove()
    {
      if (m_STAInvoker.InvokeRequired)
      {
        var wrapper = (STAInvoker.STACallWrapperVoid)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterCurve.Remove");
        m_STAInvoker.Call(wrapper);
        return;
      }
      using (new AutomationFlag(true))
      {
        if (IsValid)
        {
          ((IXYPlotterCurveInternal)this).Remove();
          return;
        }
        throw new COMException("Object is invalid.");
      }
    }

    /// <summary>
    /// Constant identifier shared by all curves; it is not per-instance.
    /// </summary>
    [Browsable(false)]
    public string UniqueName
    {
      get { return "XYPlotterCurve"; }
    }

    /// <summary>
    /// Property grid entry that exposes the property object of the X variable's manager, so it can
    /// be edited as an expandable node.
    /// </summary>
    [SortOrder(10)]
    [HelpID(503451679)]
    [XYPlotterDisplayName("Curve_XVariable_DisplayName")]
    [XYPlotterDescription("Curve_XVariable_Description")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public object VariableManagerPropertyAccessXVariable
    {
      get { return XVariable.VariableManager.VariableManagerPropertyAccess; }
    }

    /// <summary>
    /// Same as the X entry, but for the Y variable's manager.
    /// </summary>
    [XYPlotterDisplayName("Curve_YVariable_DisplayName")]
    [XYPlotterDescription("Curve_YVariable_Description")]
    [HelpID(503451680)]
    [SortOrder(5)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public object VariableManagerPropertyAccessYVariable
    {
      get { return YVariable.VariableManager.VariableManagerPropertyAccess; }
    }

    /// <summary>
    /// True only in the ValidMeasurementArray state, which means both variables are 1-D measurement
    /// arrays of equal length. LimitCurvePoints depends on it through DependencyInvokeBinding.
    /// </summary>
    [Browsable(false)]
    public bool VectorModeEnabled
    {
      get { return curveConnectionState == CurveConnectionState.ValidMeasurementArray; }
    }

    [Browsable(false)]
    public Raster XRaster { get; private set; }

    [Browsable(false)]
    public CurveVariable XVariable { get; set; }

    [Browsable(false)]
    public Raster YRaster { get; private set; }

    [Browsable(false)]
    public CurveVariable YVariable { get; set; }

    [Browsable(false)]
    INavigatorInfo INavigatorInfoAccess.NavigatorInfo
    {
      get { return navigatorInfo; }
    }

    /// <summary>
    /// Internal interface members forward to the public properties, so validation and notifications
    /// happen in one place.
    /// </summary>
    bool IXYPlotterCurveInternal.Active
    {
      get { return Active; }
      set { Active = value; }
    }

    int IXYPlotterCurveInternal.Color
    {
      // Converts between System.Drawing.Color and the packed integer format used over COM.
      get { return ConversionHelper.ConvertColorToOBGR(Color); }
      set { Color = ConversionHelper.ConvertOBGRToColor(value); }
    }

    bool IXYPlotterCurveInternal.Enabled
    {
      get { return Enabled; }
      set { Enabled = value; }
    }

    bool IXYPlotterCurveInternal.LimitDataPoints
    {
      get { return LimitCurvePoints; }
      set { LimitCurvePoints = value; }
    }

    XYPlotterLineStyle IXYPlotterCurveInternal.LineStyle
    {
      get { return LineStyle; }
      set
      {
        // Enum.IsDefined rejects out-of-range integers that COM callers can pass, so the signal
        // never gets an unknown style.
        if (Enum.IsDefined(typeof(XYPlotterLineStyle), value))
        {
          LineStyle = value;
        }
      }
    }

    int IXYPlotterCurveInternal.LineWidth
    {
      get { return LineWidth; }
      set { LineWidth = value; }
    }

    string IXYPlotterCurveInternal.Name
    {
      get { return Name; }
      set
      {
        if (value != null)
        {
          Name = value;
        }
      }
    }

    int IXYPlotterCurveInternal.NumberOfDisplayedDataPoints
    {
      get { return LimitCurvePointCount; }
      set { LimitCurvePointCount = value; }
    }

    double IXYPlotterCurveInternal.PointSize
    {
      get { return PointSize; }
      // The truncating cast drops the fraction; for example, 0.5 becomes 0 and is then raised to 1
      // by the PointSize clamp.
      set { PointSize = (int)value; }
    }

    PointStyleConstants IXYPlotterCurveInternal.PointStyle
    {
      get { return PointStyle; }
      set
      {
        if (Enum.IsDefined(typeof(PointStyleConstants), value))
        {
          PointStyle = value;
        }
      }
    }

    bool IXYPlotterCurveInternal.SmoothModeEnabled
    {
      get { return SmoothModeEnabled; }
      set { SmoothModeEnabled = value; }
    }

    IXYPlotterVariableInternal IXYPlotterCurveInternal.XVariable
    {
      get { return XVariable; }
    }

    IXYPlotterVariableInternal IXYPlotterCurveInternal.YVariable
    {
      get { return YVariable; }
    }

    /// <summary>
    /// Runs only when the flag actually changes. It then makes this curve the manager's active
    /// curve, raises its signal to the top of the drawing order, recolors the icon border and marks
    /// the document modified. The navigator is notified only when it has a notification sink.
    /// </summary>
    [Browsable(false)]
    internal bool Active
    {
      get { return active; }
      set
      {
        if (active != value)
        {
          active = value;

          curveManager.ActiveCurve = this;
          MoveToTop();
          UpdateCurveIcon();
          SetModified();
          if (navigatorInfo?.NotificationSink != null)
          {
            navigatorInfo.NotificationSink.OnSelectionStateChanged();
            navigatorInfo.OnParentContentChanged();
          }
        }
      }
    }

    [Browsable(false)]
    internal ChartSignal ChartSignal { get; private set; }

    [Browsable(false)]
    internal bool CompleteConnected { get; private set; }

    /// <summary>
    /// Swapping the element moves the mouse handler: it is detached from the old element before the
    /// new one is stored, so the old element no longer activates this curve. The new value is
    /// dereferenced, so it must not be null.
    /// </summary>
    [Browsable(false)]
    internal IconElement IconElement
    {
      get { return iconElement; }
      set
      {
        if (iconElement != value)
        {
          if (iconElement != null)
          {
            iconElement.OnMouseDown -= IconElement_OnMouseDown;
          }
          iconElement = value;
          iconElement.ChartClient = this;
          iconElement.OnMouseDown += IconElement_OnMouseDown;
        }
      }
    }

    [Browsable(false)]
    internal XYPlotterInstrument Instrument { get; private set; }

    /// <summary>
    /// True for every state except ValidMeasurement, ValidMeasurementArray and ValidParameter. For
    /// example, NotSameRasterMeasurement or MixedConnection make it true.
    /// </summary>
    [Browsable(false)]
    internal bool InvalidConnection
    {
      get { return (curveConnectionState != CurveConnectionState.ValidMeasurement) && (curveConnectionState != CurveConnectionState.ValidMeasurementArray) && curveConnectionState != CurveConnectionState.ValidParameter; }
    }

    /// <summary>
    /// False once Dispose has cleared curveManager, and also while the manager reports itself
    /// invalid. All automation members check it.
    /// </summary>
    [Browsable(false)]
    internal bool IsValid
    {
      get { return curveManager?.IsValid == true; }
    }

    [Browsable(false)]
    internal DataLogWriter Logger
    {
      // Creates the writer on first use. StopLogging clears it so that the next start gets a new
      // instance.
      get { return logger ?? (logger = new DataLogWriter()); }
    }

    /// <summary>
    /// On any change, the cursor frame index is reset to -1 and the adapter is prepared for a new
    /// measurement. Only on a start are the invalid-value marker cleared and the buffer sizes
    /// recomputed.
    /// </summary>
    [Browsable(false)]
    internal bool MeasurementRunning
    {
      get { return measurementRunning; }
      set
      {
        if (measurementRunning != value)
        {
          timeCursorFrameIndex = -1;
          measurementRunning = value;
          ValueStoreAdapter.InitForNewMeasurement();
          if (measurementRunning)
          {
            if (ChartSignal != null)
            {
              ChartSignal.InvalideValuesExists = false;
            }
            UpdateBufferSettings();
          }
        }
      }
    }

    [Browsable(false)]
    internal int OrderIndex
    {
      // Position of this curve in the manager's ordering, looked up on each access.
      get { return curveManager.GetOrderIndex(this); }
    }

    [Browsable(false)]
    internal TextElement TextElement
    {
      get { return textElement; }
      set
      {
        if (textElement != value)
        {
          if (textElement != null)
          {
            textElement.OnMouseDown -= IconElement_OnMouseDown;
          }
          textElement = value;
          textElement.ChartClient = this;
          textElement.OnMouseDown += IconElement_OnMouseDown;
        }
      }
    }

    /// <summary>
    /// The setter always triggers a full update, even when the same index is assigned again.
    /// </summary>
    internal long TimeCursorFrameIndex
    {
      get { return timeCursorFrameIndex; }
      set
      {
        timeCursorFrameIndex = value;
        ExecuteFullUpdate();
      }
    }

    [Browsable(false)]
    internal ValueStoreAdapterXY ValueStoreAdapter { get; private set; }

    /// <summary>
    /// Both variable managers must be enabled. The icon, the tooltip and OnDataTransmissionComplete
    /// all use this check.
    /// </summary>
    internal bool VariablesEnabled
    {
      get { return XVariable.VariableManager.Enabled && YVariable.VariableManager.Enabled; }
    }

    [Browsable(false)]
    internal bool XVariableConnected
    {
      get { return XVariable.VariableManager.IsConnected; }
    }

    [Browsable(false)]
    internal bool YVariableConnected
    {
      get { return YVariable.VariableManager.IsConnected; }
    }

    /// <summary>
    /// Removal is delegated to the manager, which owns the curve list.
    /// </summary>
    void IXYPlotterCurveInternal.Remove()
    {
      Delete();
    }

    /// <summary>
    /// Accepts a drop of exactly one variable and connects it to the axis whose region of the icon
    /// is active: XAxisRegion goes to X, YAxisRegion goes to Y. Any other region, no region or more
    /// than one variable changes nothing. The returned effect is None in every path.
    /// </summary>
    public DragDropEffects ConnectWithVariables(int keyState, int xCoord, int yCoord,
                                                IVaVariableInfos variables)
    {
      var dragDropEffects = DragDropEffects.None;
      if (iconElement != null && variables.Count == 1 && iconElement.ActiveRegion != null)
      {
        if (iconElement.ActiveRegion.UniqueName == "XAxisRegion")
        {
          XVariable.Connect(variables.Item(0));
          return dragDropEffects;
        }

        if (iconElement.ActiveRegion.UniqueName == "YAxisRegion")
        {
          YVariable.Connect(variables.Item(0));
        }
      }
      return dragDropEffects;
    }

    /// <summary>
    /// Deletion goes through the manager rather than disposing the curve directly, so the manager's
    /// list stays in sync.
    /// </summary>
    public void Delete()
    {
      curveManager.DeleteCurve(this);
    }

    /// <summary>
    /// Detaches the mouse handlers first, then disposes each owned part and nulls its reference,
    /// which makes repeated calls harmless. Clearing curveManager makes IsValid false, so later
    /// automation calls throw COMException instead of touching disposed parts.
    /// </summary>
    public void Dispose()
    {
      if (navigatorInfo != null)
      {
        navigatorInfo.Dispose();
        navigatorInfo = null;
      }

      if (iconElement != null)
      {
        iconElement.OnMouseDown -= IconElement_OnMouseDown;
      }
      if (textElement != null)
      {
        textElement.ChartClient = null;
        textElement.OnMouseDown -= IconElement_OnMouseDown;
      }

      if (ChartSignal != null)
      {
        ChartSignal.Dispose();
        ChartSignal = null;
      }
      if (iconElement != null)
      {
        iconElement.Dispose();
        iconElement = null;
      }
      if (textElement != null)
      {
        textElement.Dispose();
        textElement = null;
      }
      if (XVariable != null)
      {
        XVariable.Dispose();
        XVariable = null;
      }
      if (YVariable != null)
      {
        YVariable.Dispose();
        YVariable = null;
      }
      if (logger != null)
      {
        logger.Dispose();
        logger = null;
      }
      if (ValueStoreAdapter != null)
      {
        ValueStoreAdapter.Dispose();
        ValueStoreAdapter = null;
      }
      if (XRaster != null)
      {
        XRaster.Dispose();
        XRaster = null;
      }
      if (YRaster != null)
      {
        YRaster.Dispose();
        YRaster = null;
      }

      currentDropTarget = null;
      Instrument = null;
      curveManager = null;
    }

    /// <summary>
    /// Builds a new menu on each call. Check marks mirror the current line style, point style and
    /// conversion modes. Delete and Switch are enabled only with the full feature set. The raster
    /// submenu appears only when neither variable is a recorded one.
    /// </summary>
    public ContextMenuStrip GetContextMenu(Point point)
    {
      var contextMenuStrip = new ContextMenuStrip();

      var menuLineStyle = new ToolStripMenuItem(Resources.ContextMenu_Signal_LineStyle);
      var menuLineStyleNone = new ToolStripMenuItem(Resources.ContextMenu_Signal_LineStyle_None);
      var menuLineStyleDirect = new ToolStripMenuItem(Resources.ContextMenu_Signal_LineStyle_Direct);
      menuLineStyleNone.Click += MenuLineStyleNone_Click;
      menuLineStyleDirect.Click += MenuLineStyleDirect_Click;
      menuLineStyle.DropDownItems.Add(menuLineStyleNone);
      menuLineStyle.DropDownItems.Add(menuLineStyleDirect);

      switch (LineStyle)
      {
        case XYPlotterLineStyle.None:
          menuLineStyleNone.Checked = true;
          break;
        case XYPlotterLineStyle.Straight:
          menuLineStyleDirect.Checked = true;
          break;
      }

      var menuDeleteCurve = new ToolStripMenuItem(Resources.ContextMenu_Signal_DeleteCurve);
      menuDeleteCurve.Enabled = VisualizationFeatures.Full;
      menuDeleteCurve.Click += ContextMenuClick_DeleteCurve;

      var menuXVariable = new ToolStripMenuItem(Resources.ContextMenu_Signal_XVariable);
      var menuXVariableSource = new ToolStripMenuItem(Resources.ContextMenu_Signal_SourceMode);
      var menuXVariableConverted = new ToolStripMenuItem(Resources.ContextMenu_Signal_ConvertedMode);
      var menuXVariableSelectInBrowser = new ToolStripMenuItem(Resources.ContextMenu_Signal_SelectInVariableBrowser);
      var menuXVariableProperties = new ToolStripMenuItem(Resources.ContextMenu_Signal_VariableProperties);
      menuXVariableSource.Click += XVariableSource_Click;
      menuXVariableConverted.Click += XVariableConverted_Click;
      menuXVariableSelectInBrowser.Click += XVariableSelectInBrowser_Click;
      menuXVariableProperties.Click += MenuXVariablePropertiesClick;
      menuXVariable.DropDownItems.Add(menuXVariableSource);
      menuXVariable.DropDownItems.Add(menuXVariableConverted);
      menuXVariable.DropDownItems.Add(new ToolStripSeparator());
      menuXVariable.DropDownItems.Add(menuXVariableSelectInBrowser);
      menuXVariable.DropDownItems.Add(menuXVariableProperties);

      // Conversion modes other than source or converted leave both entries unchecked.
      switch (XVariable.VariableManager.ValueConversionMode)
      {
        case ValueConversionMode.SourceMode:
          menuXVariableSource.Checked = true;
          break;
        case ValueConversionMode.ConvertedMode:
          menuXVariableConverted.Checked = true;
          break;
      }

      var menuYVariable = new ToolStripMenuItem(Resources.ContextMenu_Signal_YVariable);
      var menuYVariableSource = new ToolStripMenuItem(Resources.ContextMenu_Signal_SourceMode);
      var menuYVariableConverted = new ToolStripMenuItem(Resources.ContextMenu_Signal_ConvertedMode);
      var menuYVariableSelectInBrowser = new ToolStripMenuItem(Resources.ContextMenu_Signal_SelectInVariableBrowser);
      var menuYVariableProperties = new ToolStripMenuItem(Resources.ContextMenu_Signal_VariableProperties);
      menuYVariableSource.Click += YVariableSource_Click;
      menuYVariableConverted.Click += YVariableConverted_Click;
      menuYVariableSelectInBrowser.Click += YVariableSelectInBrowser_Click;
      menuYVariableProperties.Click += MenuYVariablePropertiesClick;
      menuYVariable.DropDownItems.Add(menuYVariableSource);
      menuYVariable.DropDownItems.Add(menuYVariableConverted);
      menuYVariable.DropDownItems.Add(new ToolStripSeparator());
      menuYVariable.DropDownItems.Add(menuYVariableSelectInBrowser);
      menuYVariable.DropDownItems.Add(menuYVariableProperties);

      switch (YVariable.VariableManager.ValueConversionMode)
      {
        case ValueConversionMode.SourceMode:
          menuYVariableSource.Checked = true;
          break;
        case ValueConversionMode.ConvertedMode:
          menuYVariableConverted.Checked = true;
          break;
      }

      var menuSwitchCurve = new ToolStripMenuItem(Resources.ContextMenu_Signal_SwitchVariable);
      menuSwitchCurve.Enabled = VisualizationFeatures.Full;
      menuSwitchCurve.Click += ContextMenuClick_SwitchVariables;

      ToolStripMenuItem rasterContextMenu = null;
      if (!XVariable.IsRecordedVariable && !YVariable.IsRecordedVariable)
      {
        rasterContextMenu = new ToolStripMenuItem(Resources.ContextMenu_Signal_AvailableRaster);
        // Only rasters whose names appear in both variables' used-raster lists are offered, so
        // either choice can reconnect both axes.
        var commonRasters = GetCommonUsedRasters();
        if (commonRasters != null && commonRasters.Count > 0)
        {
          var currentRasterName = XRaster.RasterName;
          foreach (var raster in commonRasters)
          {
            var rasterContextItem = new ToolStripMenuItem(raster.Name);
            rasterContextItem.Tag = raster;
            rasterContextItem.Click += MenuRaster_Click;
            rasterContextMenu.DropDownItems.Add(rasterContextItem);

            // The current raster is matched by the X raster's name only.
            if (raster.Name == currentRasterName)
            {
              rasterContextItem.Checked = true;
            }
          }
        }
      }

      contextMenuStrip.Items.Add(menuLineStyle);
      contextMenuStrip.Items.Add(GetPointStyleContextmenu());
      contextMenuStrip.Items.Add(menuDeleteCurve);
      contextMenuStrip.Items.Add(menuXVariable);
      contextMenuStrip.Items.Add(menuYVariable);
      contextMenuStrip.Items.Add(menuSwitchCurve);
      // When there are no common rasters, the submenu is still added, but it has no entries.
      if (rasterContextMenu != null)
      {
        contextMenuStrip.Items.Add(rasterContextMenu);
      }
      return contextMenuStrip;
    }

    /// <summary>
    /// Writes format version 2 with every key that the deserialization constructor reads. The
    /// adapter, the logger and the navigator info are rebuilt on load rather than stored.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("CurveVersion", 2, typeof(int));
      info.AddValue("Instrument", Instrument, typeof(XYPlotterInstrument));
      info.AddValue("CurveManager", curveManager, typeof(CurveManager));
      info.AddValue("ChartSignal", ChartSignal, typeof(ChartSignal));
      info.AddValue("IconElement", iconElement, typeof(IconElement));
      info.AddValue("IconText", textElement, typeof(TextElement));
      info.AddValue("XVariable", XVariable, typeof(CurveVariable));
      info.AddValue("YVariable", YVariable, typeof(CurveVariable));
      info.AddValue("XRaster", XRaster, typeof(Raster));
      info.AddValue("YRaster", YRaster, typeof(Raster));
      info.AddValue("Active", active, typeof(bool));
      info.AddValue("Enabled", enabled, typeof(bool));
      info.AddValue("LimitCurvePoints", limitCurvePoints, typeof(bool));
      info.AddValue("LimitCurvePointCount", limitCurvePointCount, typeof(int));
      info.AddValue("ShortName", shortName, typeof(string));
    }

    /// <summary>
    /// Forwards the drop to the target chosen in OnDragEnter, then removes this curve's
    /// registration from the connection object and clears the icon highlight.
    /// </summary>
    public void OnDragDrop(DragEventArgs e)
    {
      currentDropTarget?.OnDragDrop(e);
      Instrument.ConnectionObjectPlotter.VariableDropTarget = null;
      SetHighlightingEnabled(false);
    }

    /// <summary>
    /// The effect defaults to None, so without the full feature set, or without a variable
    /// clipboard format, the drop is refused.
    /// </summary>
    public void OnDragEnter(DragEventArgs e)
    {
      e.Effect = DragDropEffects.None;
      if (!VisualizationFeatures.Full)
      {
        return;
      }

      // Also registers this curve as the connection object's variable drop target; see
      // GetRelevantDropTarget.
      currentDropTarget = GetRelevantDropTarget(e);
      if (currentDropTarget != null)
      {
        SetHighlightingEnabled(true);
        currentDropTarget.OnDragEnter(e);
      }
    }

    /// <summary>
    /// Clears the forwarded target and this curve's registration, so a later drop elsewhere does
    /// not reach this curve.
    /// </summary>
    public void OnDragLeave(EventArgs e)
    {
      currentDropTarget?.OnDragLeave(e);
      Instrument.ConnectionObjectPlotter.VariableDropTarget = null;
      currentDropTarget = null;
      SetHighlightingEnabled(false);
    }

    /// <summary>
    /// Re-evaluates the highlight on every move, because the active icon region can change while
    /// the drag passes over the symbol.
    /// </summary>
    public void OnDragOver(DragEventArgs e)
    {
      if (currentDropTarget != null)
      {
        SetHighlightingEnabled(true);
        currentDropTarget.OnDragOver(e);
      }
    }

    /// <summary>
    /// Returns the short name, which is null for curves restored from a version 1 stream until a
    /// name is set.
    /// </summary>
    public override string ToString()
    {
      return shortName;
    }

    [XYPlotterDisplayName("Curve_DisplayName_Color")]
    [XYPlotterDescription("Curve_Description_Color")]
    [SortOrder(90)]
    [HelpID(503451671)]
    public Color Color
    {
      // Returns Transparent after Dispose, when the signal is gone.
      get
      {
        if (ChartSignal != null)
        {
          return ChartSignal.Color;
        }
        return Color.Transparent;
      }
      // Ignored when there is no icon element. Otherwise, on a real change, the signal color and
      // the icon image color are updated together, and then the navigator, the modified flag and
      // listeners are notified.
      set
      {
        if (iconElement != null)
        {
          if (ChartSignal.Color != value)
          {
            ChartSignal.Color = value;
            iconElement.BaseStyle.Image.ImageColor = value;
            navigatorInfo?.ColorChanged();
            SetModified();
            OnPropertyChanged("Color");
          }
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Upper bound for both the user point limit and the derived drawing buffer size.
    /// </summary>
    public static int MaximumBufferSize { get; } = 1000000;

    [XYPlotterDisplayName("Curve_DisplayName_LimitDataPointCount")]
    [XYPlotterDescription("Curve_Description_LimitDataPointCount")]
    [DependencyInvokeBinding("LimitCurvePoints", true)]
    [SortOrder(20)]
    [HelpID(503460868)]
    public int LimitCurvePointCount
    {
      // The comparison uses the raw value and the clamp comes after it. For example, 2,000,000 is
      // stored as 1,000,000 and 0 or -5 is stored as 1. The new limit is pushed to the adapter,
      // the buffer is resized and a full redraw is run.
      get { return limitCurvePointCount; }
      set
      {
        if (limitCurvePointCount != value)
        {
          if (value > MaximumBufferSize)
          {
            value = MaximumBufferSize;
          }
          if (value < 1)
          {
            value = 1;
          }

          limitCurvePointCount = value;

          ValueStoreAdapter.DataPointLimitation = LimitCurvePointCount;

          UpdateBufferSettings();
          ExecuteFullUpdate();
          OnPropertyChanged("LimitCurvePointCount");
          SetModified();
        }
      }
    }
    /// <summary>
    /// Default point limit, used until the user or a version 2 stream changes it.
    /// </summary>
    private int limitCurvePointCount = 100;

    [XYPlotterDisplayName("Curve_DisplayName_LimitDataPoint")]
    [XYPlotterDescription("Curve_Description_LimitDataPoint")]
    [SortOrder(30)]
    [HelpID(503451677)]
    [DependencyInvokeBinding("VectorModeEnabled", false)]
    public bool LimitCurvePoints
    {
      // Turning the limit on or off changes how UpdateBufferSettings sizes the drawing buffer, so
      // the buffer is resized and redrawn right away.
      get { return limitCurvePoints; }
      set
      {
        if (limitCurvePoints != value)
        {
          limitCurvePoints = value;
          ValueStoreAdapter.CustomDataPointLimitationEnabled = value;
          UpdateBufferSettings();
          ExecuteFullUpdate();
          OnPropertyChanged("LimitCurvePoints");
          SetModified();
        }
      }
    }

    /// <summary>
    /// Attaches the icon and text elements only when they have no chart client yet. Because this
    /// call sets the client, calling it twice does not subscribe the mouse handler twice.
    /// </summary>
    internal void ConnectToSymbolView()
    {
      var iconElement = this.iconElement;
      if (iconElement != null && iconElement.ChartClient == null)
      {
        this.iconElement.ChartClient = this;
        this.iconElement.OnMouseDown += IconElement_OnMouseDown;
      }

      var textElement = this.textElement;
      if (textElement != null && textElement.ChartClient == null)
      {
        this.textElement.ChartClient = this;
        this.textElement.OnMouseDown += IconElement_OnMouseDown;
      }
    }

    [XYPlotterDisplayName("Curve_DisplayName_Enabled")]
    [XYPlotterDescription("Curve_Description_Enabled")]
    [SortOrder(95)]
    [HelpID(503451670)]
    public bool Enabled
    {
      // The signal follows the flag only while the connection is valid. With an invalid pair, the
      // signal state set by ValidateConnections stays as it is. The time cursor of the active
      // plot, if there is one, is told about the change.
      get { return enabled; }
      set
      {
        if (enabled != value)
        {
          enabled = value;
          if (!InvalidConnection)
          {
            ChartSignal.Enabled = enabled;
          }
          if (Instrument.ActiveXYPlot != null)
          {
            if (Instrument.ActiveXYPlot.TimeCursor != null)
            {
              Instrument.ActiveXYPlot.TimeCursor.CurveEnabledStateChanged(enabled);
            }
          }
          UpdateCurveIcon();
          SetModified();
          OnPropertyChanged("Enabled");
        }
      }
    }

    [XYPlotterDisplayName("Curve_DisplayName_LineWidth")]
    [XYPlotterDescription("Curve_Description_LineWidth")]
    [SortOrder(70)]
    [HelpID(503451673)]
    public int LineWidth
    {
      // Values are clamped to the range from 1 to Limits.LineSizeMax before the comparison, so 0
      // becomes 1 and nothing is written when the clamped value equals the current one.
      get { return ChartSignal.LineWidth; }
      set
      {
        if (value > Limits.LineSizeMax)
        {
          value = Limits.LineSizeMax;
        }

        if (value < 1)
        {
          value = 1;
        }

        if (ChartSignal.LineWidth != value)
        {
          ChartSignal.LineWidth = value;
          SetModified();
          OnPropertyChanged("LineWidth");
        }
      }
    }

    [XYPlotterDisplayName("Curve_DisplayName_LineStyle")]
    [XYPlotterDescription("Curve_Description_LineStyle")]
    [SortOrder(80)]
    [HelpID(503451672)]
    public XYPlotterLineStyle LineStyle
    {
      // Only None and Straight exist on the plotter side; any other signal line style reads back
      // as None.
      get { return ConvertToPlotterLineStyle(ChartSignal.LineStyle); }

      set
      {
        var chartLineStyle = ConvertToChartLineStyle(value);
        if (ChartSignal.LineStyle != chartLineStyle)
        {
          ChartSignal.LineStyle = chartLineStyle;
          SetModified();
          OnPropertyChanged("LineStyle");
        }
      }
    }

    [XYPlotterDisplayName("SelectedElement_DisplayName_Name")]
    [XYPlotterDescription("Curve_SelectedElement_Description_Name")]
    [SortOrder(100)]
    [HelpID(503451669)]
    public string Name
    {
      // On a change, the legend text is updated between LockParent and UnlockParent on its
      // container, and the navigator entry text and tooltip are updated too.
      get { return shortName; }
      set
      {
        if (shortName != value)
        {
          shortName = value;
          if (textElement?.ChartContainer != null)
          {
            textElement.ChartContainer.LockParent();
            textElement.Text = value;
            textElement.ChartContainer.UnlockParent();
          }
          if (navigatorInfo != null)
          {
            navigatorInfo.TextElement.Text = value;
            navigatorInfo.TextElement.ToolTipText = value;
            navigatorInfo.UpdateContent();
          }
          OnPropertyChanged("Name");
        }
      }
    }

    [XYPlotterDisplayName("Curve_DisplayName_PointSize")]
    [XYPlotterDescription("Curve_Description_PointSize")]
    [SortOrder(50)]
    [HelpID(503451675)]
    public int PointSize
    {
      // Clamped to the range from 1 to Limits.PointSizeMax, the same way as the line width.
      get { return ChartSignal.PointSize; }
      set
      {
        if (value > Limits.PointSizeMax)
        {
          value = Limits.PointSizeMax;
        }

        if (value < 1)
        {
          value = 1;
        }

        if (ChartSignal.PointSize != value)
        {
          ChartSignal.PointSize = value;
          SetModified();
          OnPropertyChanged("PointSize");
        }
      }
    }

    [XYPlotterDisplayName("Curve_DisplayName_PointStyle")]
    [XYPlotterDescription("Curve_Description_PointStyle")]
    [SortOrder(60)]
    [HelpID(503451674)]
    public PointStyleConstants PointStyle
    {
      // Goes through the two conversion switches. An unmapped style on either side falls back to
      // Dotted.
      get { return ConvertToPlotterPointStyle(ChartSignal.PointStyle); }

      set
      {
        var chartPointStyle = ConvertToChartPointStyle(value);
        if (ChartSignal.PointStyle != chartPointStyle)
        {
          ChartSignal.PointStyle = chartPointStyle;
          SetModified();
          OnPropertyChanged("PointStyle");
        }
      }
    }

    [XYPlotterDisplayName("Curve_DisplayName_SmoothMode")]
    [XYPlotterDescription("Curve_Description_SmoothMode")]
    [SortOrder(40)]
    [HelpID(503451676)]
    public bool SmoothModeEnabled
    {
      // Maps onto the signal's multisampling flag. PropertyChanged is raised on every assignment,
      // even when the value is unchanged.
      get { return ChartSignal.MultiSamplingEnabled; }

      set
      {
        ChartSignal.MultiSamplingEnabled = value;
        OnPropertyChanged("SmoothModeEnabled");
      }
    }

    protected internal void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Forwards to the owning instrument, which tracks unsaved changes for the whole plotter.
    /// </summary>
    protected void SetModified()
    {
      Instrument.SetModified();
    }

    private void ContextMenuClick_DeleteCurve(object sender, EventArgs e)
    {
      curveManager.DeleteCurve(this);
    }

    private void ContextMenuClick_SwitchVariables(object sender, EventArgs e)
    {
      SwitchVariables();
    }

    /// <summary>
    /// Every value other than Straight maps to SignalLineStyle.None.
    /// </summary>
    private SignalLineStyle ConvertToChartLineStyle(XYPlotterLineStyle plotterLineStyle)
    {
      var chartLineStyle = SignalLineStyle.None;

      if (plotterLineStyle == XYPlotterLineStyle.Straight)
      {
        chartLineStyle = SignalLineStyle.Straight;
      }
      return chartLineStyle;
    }

    /// <summary>
    /// One-to-one mapping of point styles. Values that are not listed map to Dotted rather than
    /// None.
    /// </summary>
    private SignalPointStyle ConvertToChartPointStyle(PointStyleConstants plotterPointStyle)
    {
      SignalPointStyle chartPointStyle;
      switch (plotterPointStyle)
      {
        case PointStyleConstants.PointNone:
          chartPointStyle = SignalPointStyle.None;
          break;
        case PointStyleConstants.PointDotted:
          chartPointStyle = SignalPointStyle.Dotted;
          break;
        case PointStyleConstants.PointTriangleUp:
          chartPointStyle = SignalPointStyle.TriangleUp;
          break;
        case PointStyleConstants.PointDiamond:
          chartPointStyle = SignalPointStyle.Diamond;
          break;
        case PointStyleConstants.PointCross:
          chartPointStyle = SignalPointStyle.Cross;
          break;
        case PointStyleConstants.PointStar:
          chartPointStyle = SignalPointStyle.Star;
          break;
        case PointStyleConstants.PointCircle:
          chartPointStyle = SignalPointStyle.Circle;
          break;
        case PointStyleConstants.PointSquare:
          chartPointStyle = SignalPointStyle.Square;
          break;
        case PointStyleConstants.PointTriangleDown:
          chartPointStyle = SignalPointStyle.TriangleDown;
          break;
        case PointStyleConstants.PointDiagCross:
          chartPointStyle = SignalPointStyle.DiagCross;
          break;
        case PointStyleConstants.PointOpenDiamond:
          chartPointStyle = SignalPointStyle.OpenDiamond;
          break;
        case PointStyleConstants.PointOpenTriangleDown:
          chartPointStyle = SignalPointStyle.OpenTriangleDown;
          break;
        case PointStyleConstants.PointOpenTriangleUp:
          chartPointStyle = SignalPointStyle.OpenTriangleUp;
          break;
        default:
          chartPointStyle = SignalPointStyle.Dotted;
          break;
      }
      return chartPointStyle;
    }

    /// <summary>
    /// Reverse of ConvertToChartLineStyle; every style other than Straight reads as None.
    /// </summary>
    private XYPlotterLineStyle ConvertToPlotterLineStyle(SignalLineStyle signalLineStyle)
    {
      var plotterLineStyle = XYPlotterLineStyle.None;

      if (signalLineStyle == SignalLineStyle.Straight)
      {
        plotterLineStyle = XYPlotterLineStyle.Straight;
      }
      return plotterLineStyle;
    }

    /// <summary>
    /// Reverse mapping of the point styles; unknown signal styles read as PointDotted.
    /// </summary>
    private PointStyleConstants ConvertToPlotterPointStyle(SignalPointStyle chartPointStyle)
    {
      PointStyleConstants plotterPointStyle;

      switch (chartPointStyle)
      {
        case SignalPointStyle.None:
          plotterPointStyle = PointStyleConstants.PointNone;
          break;
        case SignalPointStyle.Dotted:
          plotterPointStyle = PointStyleConstants.PointDotted;
          break;
        case SignalPointStyle.TriangleUp:
          plotterPointStyle = PointStyleConstants.PointTriangleUp;
          break;
        case SignalPointStyle.Diamond:
          plotterPointStyle = PointStyleConstants.PointDiamond;
          break;
        case SignalPointStyle.Star:
          plotterPointStyle = PointStyleConstants.PointStar;
          break;
        case SignalPointStyle.Cross:
          plotterPointStyle = PointStyleConstants.PointCross;
          break;
        case SignalPointStyle.Circle:
          plotterPointStyle = PointStyleConstants.PointCircle;
          break;
        case SignalPointStyle.Square:
          plotterPointStyle = PointStyleConstants.PointSquare;
          break;
        case SignalPointStyle.TriangleDown:
          plotterPointStyle = PointStyleConstants.PointTriangleDown;
          break;
        case SignalPointStyle.DiagCross:
          plotterPointStyle = PointStyleConstants.PointDiagCross;
          break;
        case SignalPointStyle.OpenTriangleDown:
          plotterPointStyle = PointStyleConstants.PointOpenTriangleDown;
          break;
        case SignalPointStyle.OpenTriangleUp:
          plotterPointStyle = PointStyleConstants.PointOpenTriangleUp;
          break;
        case SignalPointStyle.OpenDiamond:
          plotterPointStyle = PointStyleConstants.PointOpenDiamond;
          break;
        default:
          plotterPointStyle = PointStyleConstants.PointDotted;
          break;
      }
      return plotterPointStyle;
    }

    private void ExecuteFullUpdate()
    {
      ValueStoreAdapter.ExecuteFullUpdate();
    }

    /// <summary>
    /// Name-based intersection with a nested loop over both lists; the X raster object is the one
    /// kept. It returns an empty list, never null, when buffer infos or raster lists are missing. A
    /// name that repeats in either list produces duplicate entries.
    /// </summary>
    private IList<IRaster> GetCommonUsedRasters()
    {
      var xBufferVarInfo = XVariable.BufferVariableInfo;
      var yBufferVarInfo = YVariable.BufferVariableInfo;

      var list = new List<IRaster>();

      if (xBufferVarInfo != null && yBufferVarInfo != null)
      {
        var xUsedRasters = xBufferVarInfo.UsedRasters;
        var yUsedRasters = yBufferVarInfo.UsedRasters;

        if (xUsedRasters != null && yUsedRasters != null)
        {
          foreach (IRaster xRaster in xUsedRasters)
          {
            foreach (IRaster yRaster in yUsedRasters)
            {
              if (xRaster.Name == yRaster.Name)
              {
                list.Add(xRaster);
              }
            }
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Each item carries its PointStyleConstants value in Tag, so one shared click handler can
    /// apply the style by unboxing the tag.
    /// </summary>
    private ToolStripMenuItem GetPointStyleContextmenu()
    {
      var menuPointStyle = new ToolStripMenuItem(Resources.ContextMenu_Signal_PointStyle);
      var menuPointStyleNone = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_None);
      var menuPointStyleDot = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Dotted);
      var menuPointStyleTriangle = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Triangle);
      var menuPointStyleDiamond = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Diamond);
      var menuPointStyleStar = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Star);
      var menuPointStyleCross = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Cross);
      var menuPointStyleCircle = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Circle);
      var menuPointStyleSquare = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_Square);
      var menuPointStyleInvertedTriangle = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_InvertedTriangle);
      var menuPointStyleDiagCross = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_DiagCross);
      var menuPointStyleOpenDiamond = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_OpenDiamond);
      var menuPointStyleOpenTriangle = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_OpenTriangle);
      var menuPointStyleOpenInvertedTriangle = new ToolStripMenuItem(Resources.ContextMenu_Signal_Point_OpenInvertedTriangle);

      menuPointStyleNone.Tag = PointStyleConstants.PointNone;
      menuPointStyleDot.Tag = PointStyleConstants.PointDotted;
      menuPointStyleTriangle.Tag = PointStyleConstants.PointTriangleUp;
      menuPointStyleDiamond.Tag = PointStyleConstants.PointDiamond;
      menuPointStyleStar.Tag = PointStyleConstants.PointStar;
      menuPointStyleCross.Tag = PointStyleConstants.PointCross;
      menuPointStyleCircle.Tag = PointStyleConstants.PointCircle;
      menuPointStyleSquare.Tag = PointStyleConstants.PointSquare;
      menuPointStyleInvertedTriangle.Tag = PointStyleConstants.PointTriangleDown;
      menuPointStyleDiagCross.Tag = PointStyleConstants.PointDiagCross;
      menuPointStyleOpenDiamond.Tag = PointStyleConstants.PointOpenDiamond;
      menuPointStyleOpenTriangle.Tag = PointStyleConstants.PointOpenTriangleUp;
      menuPointStyleOpenInvertedTriangle.Tag = PointStyleConstants.PointOpenTriangleDown;

      menuPointStyleNone.Click += PointStyleMenu_Click;
      menuPointStyleDot.Click += PointStyleMenu_Click;
      menuPointStyleTriangle.Click += PointStyleMenu_Click;
      menuPointStyleDiamond.Click += PointStyleMenu_Click;
      menuPointStyleStar.Click += PointStyleMenu_Click;
      menuPointStyleCross.Click += PointStyleMenu_Click;
      menuPointStyleCircle.Click += PointStyleMenu_Click;
      menuPointStyleSquare.Click += PointStyleMenu_Click;
      menuPointStyleInvertedTriangle.Click += PointStyleMenu_Click;
      menuPointStyleDiagCross.Click += PointStyleMenu_Click;
      menuPointStyleOpenDiamond.Click += PointStyleMenu_Click;
      menuPointStyleOpenTriangle.Click += PointStyleMenu_Click;
      menuPointStyleOpenInvertedTriangle.Click += PointStyleMenu_Click;

      menuPointStyle.DropDownItems.Add(menuPointStyleNone);
      menuPointStyle.DropDownItems.Add(menuPointStyleDot);
      menuPointStyle.DropDownItems.Add(menuPointStyleTriangle);
      menuPointStyle.DropDownItems.Add(menuPointStyleDiamond);
      menuPointStyle.DropDownItems.Add(menuPointStyleStar);
      menuPointStyle.DropDownItems.Add(menuPointStyleCross);
      menuPointStyle.DropDownItems.Add(menuPointStyleCircle);
      menuPointStyle.DropDownItems.Add(menuPointStyleSquare);
      menuPointStyle.DropDownItems.Add(menuPointStyleInvertedTriangle);
      menuPointStyle.DropDownItems.Add(menuPointStyleDiagCross);
      menuPointStyle.DropDownItems.Add(menuPointStyleOpenDiamond);
      menuPointStyle.DropDownItems.Add(menuPointStyleOpenTriangle);
      menuPointStyle.DropDownItems.Add(menuPointStyleOpenInvertedTriangle);

      switch (PointStyle)
      {
        case PointStyleConstants.PointNone:
          menuPointStyleNone.Checked = true;
          break;
        case PointStyleConstants.PointDotted:
          menuPointStyleDot.Checked = true;
          break;
        case PointStyleConstants.PointTriangleUp:
          menuPointStyleTriangle.Checked = true;
          break;
        case PointStyleConstants.PointDiamond:
          menuPointStyleDiamond.Checked = true;
          break;
        case PointStyleConstants.PointStar:
          menuPointStyleStar.Checked = true;
          break;
        case PointStyleConstants.PointCross:
          menuPointStyleCross.Checked = true;
          break;
        case PointStyleConstants.PointCircle:
          menuPointStyleCircle.Checked = true;
          break;
        case PointStyleConstants.PointSquare:
          menuPointStyleSquare.Checked = true;
          break;
        case PointStyleConstants.PointTriangleDown:
          menuPointStyleInvertedTriangle.Checked = true;
          break;
        case PointStyleConstants.PointDiagCross:
          menuPointStyleDiagCross.Checked = true;
          break;
        case PointStyleConstants.PointOpenDiamond:
          menuPointStyleOpenDiamond.Checked = true;
          break;
        case PointStyleConstants.PointOpenTriangleUp:
          menuPointStyleOpenTriangle.Checked = true;
          break;
        case PointStyleConstants.PointOpenTriangleDown:
          menuPointStyleOpenInvertedTriangle.Checked = true;
          break;
      }
      return menuPointStyle;
    }

    /// <summary>
    /// Only a drag that carries the variable clipboard format is accepted. In that case, the
    /// plotter's connection object handles the drag and this curve is recorded as its
    /// VariableDropTarget until the drop or the leave.
    /// </summary>
    private IDropTarget GetRelevantDropTarget(DragEventArgs e)
    {
      IDropTarget relevantDropTarget = null;

      if (Utils.IsFormatOnClipboard(e, VariableManagerPlotter.VariableClipboardFormat))
      {
        relevantDropTarget = Instrument.ConnectionObjectPlotter;
        Instrument.ConnectionObjectPlotter.VariableDropTarget = this;
      }

      return relevantDropTarget;
    }

    /// <summary>
    /// Suffix for the tooltip: " (src)" or " (conv)". Any other mode adds nothing.
    /// </summary>
    private string GetValueConversionModeString(ValueConversionMode mode)
    {
      var modeString = string.Empty;
      switch (mode)
      {
        case ValueConversionMode.SourceMode:
          modeString = " (src)";
          break;
        case ValueConversionMode.ConvertedMode:
          modeString = " (conv)";
          break;
      }
      return modeString;
    }

    /// <summary>
    /// A press or double press makes this curve active. A double-click release toggles Enabled, so
    /// a double click both activates the curve and toggles it.
    /// </summary>
    private void IconElement_OnMouseDown(Point point, MouseButtons mouseButton, MouseClickType clickType)
    {
      switch (clickType)
      {
        case MouseClickType.Down:
        case MouseClickType.DownDouble:
          Active = true;
          break;
        case MouseClickType.UpDouble:
          Enabled = !Enabled;
          break;
      }
    }

    private void MenuLineStyleDirect_Click(object sender, EventArgs e)
    {
      LineStyle = XYPlotterLineStyle.Straight;
    }

    private void MenuLineStyleNone_Click(object sender, EventArgs e)
    {
      LineStyle = XYPlotterLineStyle.None;
    }

    /// <summary>
    /// A click on the raster that is already checked does nothing. Each variable that has a
    /// variable info for the chosen raster is reconnected to it. IgnoreConnectingAllowed is set on
    /// that connection object only for the duration of the Connect call.
    /// </summary>
    private void MenuRaster_Click(object sender, EventArgs e)
    {
      var menuItem = sender as ToolStripMenuItem;
      if (menuItem == null || menuItem.Checked) return;

      var raster = menuItem.Tag as IRaster;
      if (raster == null) return;

      var xVarInfo = XVariable.BufferVariableInfo?.GetVariableInfo(raster);
      if (xVarInfo != null)
      {
        var connectionObject = XVariable.VariableManager.ConnectionObject;
        connectionObject.IgnoreConnectingAllowed = true;
        XVariable.Connect(xVarInfo);
        connectionObject.IgnoreConnectingAllowed = false;
      }

      var yVarInfo = YVariable.BufferVariableInfo?.GetVariableInfo(raster);
      if (yVarInfo != null)
      {
        var connectionObject = YVariable.VariableManager.ConnectionObject;

        connectionObject.IgnoreConnectingAllowed = true;
        YVariable.Connect(yVarInfo);
        connectionObject.IgnoreConnectingAllowed = false;
      }
    }

    private void MenuXVariablePropertiesClick(object sender, EventArgs eventArgs)
    {
      XVariable?.VariableManager?.ShowProperties();
    }

    private void MenuYVariablePropertiesClick(object sender, EventArgs eventArgs)
    {
      YVariable?.VariableManager?.ShowProperties();
    }

    /// <summary>
    /// Raises this signal within the container's signal list, so the active curve is drawn over the
    /// others.
    /// </summary>
    private void MoveToTop()
    {
      ChartSignal.ChartContainer.VisualElements.Signals.MoveToTop(ChartSignal);
    }

    /// <summary>
    /// The Tag set in GetPointStyleContextmenu holds the style; the PointStyle setter converts it
    /// and applies it.
    /// </summary>
    private void PointStyleMenu_Click(object sender, EventArgs e)
    {
      PointStyle = (PointStyleConstants)((ToolStripMenuItem)sender).Tag;
    }

    /// <summary>
    /// Turning it on highlights the icon only when its active region is the X or the Y axis region.
    /// If the active region is null, the highlight is turned off. Any other region name leaves the
    /// highlight as it was. Turning it off always clears it.
    /// </summary>
    private void SetHighlightingEnabled(bool value)
    {
      if (iconElement != null)
      {
        if (value)
        {
          if (iconElement.ActiveRegion != null)
          {
            if (iconElement.ActiveRegion.UniqueName == "XAxisRegion")
            {
              iconElement.BaseStyle.HighlightingEnabled = true;
              return;
            }

            if (iconElement.ActiveRegion.UniqueName == "YAxisRegion")
            {
              iconElement.BaseStyle.HighlightingEnabled = true;
              return;
            }
          }
          else
          {
            iconElement.BaseStyle.HighlightingEnabled = false;
            return;
          }
        }
        else
        {
          iconElement.BaseStyle.HighlightingEnabled = false;
        }
      }
    }

    /// <summary>
    /// Exchanges the two main variables. X's variable info is first connected to a temporary
    /// manager and read back from it. X is then connected to Y's variable and Y to the read-back
    /// info. The temporary manager is disposed at the end.
    /// </summary>
    private void SwitchVariables()
    {
      var varMainX = XVariable.VariableManager.MainVariable.GetVariableInfo();
      var varMainY = YVariable.VariableManager.MainVariable.GetVariableInfo();

      var vmTemp = Instrument.ConnectionObjectPlotter.CreateAndInitializeVariableManager();
      Instrument.ConnectionObjectPlotter.ConnectAsMainVariable(varMainX, vmTemp);
      var varTemp = vmTemp.GetVariableInfo();

      XVariable.Connect(varMainY);
      YVariable.Connect(varTemp);

      vmTemp.Dispose();
    }

    /// <summary>
    /// Buffer sizing for live measurements, checked in order. Vector mode uses the vector length.
    /// Otherwise the sampling rate is copied from X, and then an active point limit wins. After
    /// that, a sample-count stop trigger gives a fixed size, and a duration trigger gives size -1
    /// with a time range. Without a stop trigger, the value store size is used, capped at
    /// 1,000,000; for example, 5,000,000 becomes 1,000,000. If the value store is not initialized,
    /// sizing is deferred to ValueChanged. An enabled trigger of another kind leaves the size
    /// unchanged.
    /// </summary>
    private void UpdateBufferSettingsMeasurements()
    {
      if (VectorModeEnabled)
      {
        ChartSignal.DrawingBufferSettings.FixedSize = ValueStoreAdapter.VectorSize;
        return;
      }

      ChartSignal.DrawingBufferSettings.SamplingRate = XVariable.SamplingRate;

      if (limitCurvePoints)
      {
        ChartSignal.DrawingBufferSettings.FixedSize = limitCurvePointCount;
        return;
      }

      if (XRaster.StopTrigger.Enabled)
      {
        if (XRaster.StopTrigger.IsSampleCountTrigger)
        {
          ChartSignal.DrawingBufferSettings.FixedSize = XRaster.StopTrigger.SampleCount;
          return;
        }
        if (XRaster.StopTrigger.IsDurationTrigger)
        {
          ChartSignal.DrawingBufferSettings.FixedSize = -1;
          ChartSignal.DrawingBufferSettings.TimeRange = XRaster.StopTrigger.Duration;
          return;
        }
      }
      else
      {
        if (ValueStoreAdapter.ValueStoreInitialized)
        {
          ChartSignal.DrawingBufferSettings.FixedSize = Math.Min(MaximumBufferSize, ValueStoreAdapter.BufferSize);
          return;
        }
        drawingBufferDelayedInitialization = true;
      }
    }

    /// <summary>
    /// Buffer sizing for recordings. In vector mode, the vector length is used. Otherwise the store
    /// size is used, reduced to the point limit when the limit is on. For example, a 5000-point
    /// store with a limit of 100 gives 100, and with a limit of 10,000 it stays 5000.
    /// </summary>
    private void UpdateBufferSettingsRecordings()
    {
      long size;
      if (VectorModeEnabled)
      {
        size = ValueStoreAdapter.VectorSize;
      }
      else
      {
        size = ValueStoreAdapter.BufferSize;
        if (limitCurvePoints && size > limitCurvePointCount)
        {
          size = limitCurvePointCount;
        }
      }
      ChartSignal.DrawingBufferSettings.FixedSize = size;
    }

    /// <summary>
    /// The time cursor of the manager's plot, if there is one, is told that this curve's connection
    /// may have changed.
    /// </summary>
    private void UpdateTimeCursor()
    {
      var timeCursor = curveManager.XyPlot.TimeCursor;
      if (timeCursor != null)
      {
        timeCursor.CurveConnectionStateChanged();
      }
    }

    /// <summary>
    /// Builds the icon tooltip: an optional warning line, then "Y:" and "X:" lines. Each line reads
    /// "device, raster, name (mode)", and empty parts are skipped. For example, a connected Y with
    /// no device name and raster "10ms" in source mode gives "Y: 10ms, Speed (src)". The warning
    /// appears only for the four problem states, or when the variables are disabled.
    /// </summary>
    private void UpdateToolTip()
    {
      var stateText = string.Empty;
      if (VariablesEnabled)
      {
        switch (curveConnectionState)
        {
          case CurveConnectionState.NotSameRasterMeasurement:
            stateText = "Connected variables measured in different raster!\n";
            break;
          case CurveConnectionState.MixedConnection:
            stateText = "The variables must be of the same type and the same dimension!\n";
            break;
          case CurveConnectionState.DifferentSizeMeasurementArray:
            stateText = "The arrays must be the same length!\n";
            break;
          case CurveConnectionState.MixedMeasurmentAndRecoding:
            stateText = "Measurement variables and recorded variables can not be combined!\n";
            break;
        }
      }
      else
      {
        stateText = "Invalid Variables!\n";
      }

      var xVariableText = "Not connected";
      var yVariableText = "Not connected";

      if (XVariableConnected)
      {
        xVariableText = string.Empty;
        var deviceName = XVariable.VariableManager.DeviceDisplayName;
        // The manager's raster name is preferred; the curve's own raster name is used only when
        // the manager returns null.
        var rasterName = XVariable.VariableManager.RasterName ?? XRaster.RasterName;

        if (!string.IsNullOrEmpty(deviceName))
        {
          xVariableText = deviceName + ", ";
        }

        if (!string.IsNullOrEmpty(rasterName))
        {
          xVariableText += rasterName + ", ";
        }

        xVariableText += XVariable.VariableManager.DisplayName + GetValueConversionModeString(XVariable.VariableManager.ValueConversionMode);
      }

      if (YVariableConnected)
      {
        yVariableText = string.Empty;
        var deviceName = YVariable.VariableManager.DeviceDisplayName;
        var rasterName = YVariable.VariableManager.RasterName ?? YRaster.RasterName;

        if (!string.IsNullOrEmpty(deviceName))
        {
          yVariableText = deviceName + ", ";
        }

        if (!string.IsNullOrEmpty(rasterName))
        {
          yVariableText += rasterName + ", ";
        }

        yVariableText += YVariable.VariableManager.DisplayName + GetValueConversionModeString(YVariable.VariableManager.ValueConversionMode);
      }

      IconElement.ToolTip.Text = stateText + "Y: " + yVariableText + "\nX: " + xVariableText;
    }

    /// <summary>
    /// Classifies the variable pair. When both are connected, they must both be live or both be
    /// recorded, and then both parameters, both measurements in the same raster, or both 1-D arrays
    /// of equal length. Anything else is an invalid state. When neither is connected, the state is
    /// ValidMeasurement, so an empty curve is not shown as faulty. When only one is connected, it
    /// is classified by its own kind, and a kind outside the three listed ones leaves the previous
    /// state in place.
    /// </summary>
    private void ValidateConnections()
    {
      if (XVariable.IsConnected && YVariable.IsConnected)
      {
        if (XVariable.IsRecordedVariable == YVariable.IsRecordedVariable)
        {
          isRecording = XVariable.IsRecordedVariable;

          if (XVariable.IsParameter && YVariable.IsParameter)
          {
            curveConnectionState = CurveConnectionState.ValidParameter;
          }
          else if (XVariable.IsMeasurement && YVariable.IsMeasurement)
          {
            // Rasters are compared by name. Two measurements in different rasters would pair
            // samples taken at different times.
            curveConnectionState = XRaster.RasterName == YRaster.RasterName
                                       ? CurveConnectionState.ValidMeasurement
                                       : CurveConnectionState.NotSameRasterMeasurement;
          }
          else if (XVariable.IsOneDimensionsMeasurementArray && YVariable.IsOneDimensionsMeasurementArray)
          {
            curveConnectionState = XVariable.MeasurmentArraySize == YVariable.MeasurmentArraySize
                                       ? CurveConnectionState.ValidMeasurementArray
                                       : CurveConnectionState.DifferentSizeMeasurementArray;
          }
          else
          {
            curveConnectionState = CurveConnectionState.MixedConnection;
          }
        }
        else
        {
          curveConnectionState = CurveConnectionState.MixedMeasurmentAndRecoding;
        }
      }
      else if (!XVariable.IsConnected && !YVariable.IsConnected)
      {
        curveConnectionState = CurveConnectionState.ValidMeasurement;
      }
      else
      {
        var variable = XVariable.IsConnected ? XVariable : YVariable;
        if (variable != null)
        {
          if (variable.IsParameter)
          {
            curveConnectionState = CurveConnectionState.ValidParameter;
          }
          else if (variable.IsMeasurement)
          {
            curveConnectionState = CurveConnectionState.ValidMeasurement;
          }
          else if (variable.IsOneDimensionsMeasurementArray)
          {
            curveConnectionState = CurveConnectionState.ValidMeasurementArray;
          }
        }
      }

      // Only an enabled curve has its signal switched by validity. A disabled curve's signal stays
      // as the Enabled setter left it.
      if (Enabled)
      {
        ChartSignal.Enabled = !InvalidConnection;
      }
    }

    /// <summary>
    /// The conversion mode is written only when it differs from the current one, so a click on the
    /// checked entry has no effect.
    /// </summary>
    private void XVariableConverted_Click(object sender, EventArgs e)
    {
      if (XVariable.VariableManager.ValueConversionMode != ValueConversionMode.ConvertedMode)
      {
        XVariable.VariableManager.ValueConversionMode = ValueConversionMode.ConvertedMode;
      }
    }

    /// <summary>
    /// Works only when the access manager's selection supports IVaVariableSelection2. A one-item
    /// collection is created through the access manager by the interface GUID, and the existing GUI
    /// selection is cleared before the X variable is selected.
    /// </summary>
    private void XVariableSelectInBrowser_Click(object sender, EventArgs e)
    {
      var varAccessManager = Instrument.ConnectionObjectPlotter.VarAccessManager;
      var variableSelection = varAccessManager?.VariableSelection as IVaVariableSelection2;

      if (variableSelection != null)
      {
        var varInfo = XVariable.VariableManager.GetVariableInfo();
        if (varInfo != null)
        {
          IVaVariableInfos variableInfos = (IVaVariableInfos)varAccessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
          variableInfos.Add(varInfo);
          variableSelection.ClearGUISelection();
          variableSelection.SelectVariables(variableInfos, true);
        }
      }
    }

    /// <summary>
    /// Switches the X variable to raw source values, only when it is not already in that mode.
    /// </summary>
    private void XVariableSource_Click(object sender, EventArgs e)
    {
      if (XVariable.VariableManager.ValueConversionMode != ValueConversionMode.SourceMode)
      {
        XVariable.VariableManager.ValueConversionMode = ValueConversionMode.SourceMode;
      }
    }

    /// <summary>
    /// Switches the Y variable to converted values, only when it is not already in that mode.
    /// </summary>
    private void YVariableConverted_Click(object sender, EventArgs e)
    {
      if (YVariable.VariableManager.ValueConversionMode != ValueConversionMode.ConvertedMode)
      {
        YVariable.VariableManager.ValueConversionMode = ValueConversionMode.ConvertedMode;
      }
    }

    /// <summary>
    /// Same as the X variant, but it selects the Y variable in the browser.
    /// </summary>
    private void YVariableSelectInBrowser_Click(object sender, EventArgs e)
    {
      var varAccessManager = Instrument.ConnectionObjectPlotter.VarAccessManager;
      var variableSelection = varAccessManager?.VariableSelection as IVaVariableSelection2;

      if (variableSelection != null)
      {
        var varInfo = YVariable.VariableManager.GetVariableInfo();
        if (varInfo != null)
        {
          IVaVariableInfos variableInfos = (IVaVariableInfos)varAccessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
          variableInfos.Add(varInfo);
          variableSelection.ClearGUISelection();
          variableSelection.SelectVariables(variableInfos, true);
        }
      }
    }

    /// <summary>
    /// Switches the Y variable to raw source values, only when it is not already in that mode.
    /// </summary>
    private void YVariableSource_Click(object sender, EventArgs e)
    {
      if (YVariable.VariableManager.ValueConversionMode != ValueConversionMode.SourceMode)
      {
        YVariable.VariableManager.ValueConversionMode = ValueConversionMode.SourceMode;
      }
    }

    /// <summary>
    /// Passed through to the adapter; after Dispose the adapter is null and the call does nothing.
    /// </summary>
    internal void OnDataTransmissionPrepare()
    {
      ValueStoreAdapter?.OnDataTransmissionPrepare();
    }

    /// <summary>
    /// Reports false without asking the adapter when the adapter is missing or either variable
    /// manager is disabled.
    /// </summary>
    internal bool OnDataTransmissionComplete()
    {
      var completed = false;
      if (ValueStoreAdapter != null && VariablesEnabled)
      {
        completed = ValueStoreAdapter.OnDataTransmissionComplete();
      }
      return completed;
    }

    /// <summary>
    /// Finishes a newly created or deserialized curve. It reattaches the legend elements,
    /// re-registers as the signal's client, creates the adapter when the stream did not provide one
    /// and pushes the point limit settings into it. UpdateConnectionState must come last, because
    /// it returns early while the adapter is null.
    /// </summary>
    internal void OnEndCreating()
    {
      ConnectToSymbolView();
      ChartSignal.ChartClient = this;

      if (ValueStoreAdapter == null)
      {
        ValueStoreAdapter = new ValueStoreAdapterXY(this, ChartSignal);
      }

      ValueStoreAdapter.CustomDataPointLimitationEnabled = limitCurvePoints;
      ValueStoreAdapter.DataPointLimitation = limitCurvePointCount;

      UpdateConnectionState();
    }

    /// <summary>
    /// Clears the flags so that the next UpdateConnectionState pulls initial values again, and any
    /// pending deferred sizing is dropped.
    /// </summary>
    internal void ResetConnectionState()
    {
      if (ChartSignal != null)
      {
        ChartSignal.InvalideValuesExists = false;
      }
      drawingBufferInitialized = false;
      CompleteConnected = false;
      drawingBufferDelayedInitialization = false;
    }

    /// <summary>
    /// Each start clears the log directory and registers the trigger icons. The writer is then
    /// installed in the static DataLogger.DataLogWriter, so it replaces any writer installed
    /// earlier.
    /// </summary>
    internal void StartLogging()
    {
      Logger.ClearDirectory();
      Logger.LoggingEnabled = true;
      Logger.AddBitmapResource(Resources.StartIcon, "StartTrigger");
      Logger.AddBitmapResource(Resources.SopIcon, "StopTrigger");
      DataLogger.DataLogWriter = Logger;
    }

    /// <summary>
    /// Disposes the writer and drops the reference, so the next start gets a new writer.
    /// </summary>
    internal void StopLogging()
    {
      Logger.LoggingEnabled = false;
      Logger.Dispose();
      logger = null;
      // The static slot is cleared after disposal, so no later log call reaches the disposed
      // writer.
      DataLogger.DataLogWriter = null;
    }

    /// <summary>
    /// Trigger type and time are not used; any trigger makes the adapter redraw fully on its next
    /// step.
    /// </summary>
    internal void TriggerOccured(TriggerType triggerType, double time)
    {
      if (ValueStoreAdapter != null)
      {
        ValueStoreAdapter.ForceFullUpdateNextStep = true;
      }
    }

    /// <summary>
    /// Refreshes the macro text of the requested axes. The instrument's active plot is
    /// dereferenced, so it must exist when this is called.
    /// </summary>
    internal void UpdateAxisAnnotations(bool xAxis, bool yAxis)
    {
      if (xAxis)
      {
        Instrument.ActiveXYPlot.XAxis.UpdateMacroText();
      }

      if (yAxis)
      {
        Instrument.ActiveXYPlot.YAxis.UpdateMacroText();
      }
    }

    /// <summary>
    /// Sizing runs only when both variables are live or both are recorded. A mixed pair leaves the
    /// buffer settings unchanged.
    /// </summary>
    internal void UpdateBufferSettings()
    {
      if (!XVariable.IsRecordedVariable && !YVariable.IsRecordedVariable)
      {
        UpdateBufferSettingsMeasurements();
      }
      else if (XVariable.IsRecordedVariable && YVariable.IsRecordedVariable)
      {
        UpdateBufferSettingsRecordings();
      }
    }

    /// <summary>
    /// Rebuilds the curve after a connection change. When at least one variable is connected, the
    /// data ranges are reset, the conversion parameters and rasters are refreshed from the
    /// variables, the value stores are rebuilt, the buffer is resized and, once per reset, the
    /// initial values are pulled. Classification follows, and then the icon, tooltip, axes and time
    /// cursor. ValidateConnections must come before UpdateCurveIcon, because the icon reads
    /// InvalidConnection.
    /// </summary>
    internal void UpdateConnectionState()
    {
      if (ValueStoreAdapter == null)
      {
        return;
      }

      if (XVariable.IsConnected || YVariable.IsConnected)
      {
        ChartSignal.ResetDataRangeSettings();

        XVariable.UpdateConversionModeParameters();
        YVariable.UpdateConversionModeParameters();
        XRaster.Initialize(XVariable);
        YRaster.Initialize(YVariable);

        ValueStoreAdapter.UpdateValueStores(XVariable, YVariable);
        UpdateBufferSettings();

        // Guarded so that repeated connection updates do not reload values until
        // ResetConnectionState clears the flag. Setting the flag also opens the gate in
        // ValueChanged.
        if (!drawingBufferInitialized)
        {
          drawingBufferInitialized = true;
          ValueStoreAdapter.UpdateValues();
        }
      }

      // Both axes must be connected. A single connected variable counts as valid but not complete.
      CompleteConnected = XVariable.IsConnected && YVariable.IsConnected;

      ValidateConnections();

      UpdateCurveIcon();
      UpdateToolTip();
      UpdateAxisAnnotations(true, true);
      UpdateTimeCursor();
    }

    /// <summary>
    /// Picks the symbol. An invalid pair shows the caution image. An enabled curve with enabled
    /// variables shows empty, X-only, Y-only or fully defined. Every other case shows the inactive
    /// symbol. The border is white for the active curve and gray otherwise.
    /// </summary>
    internal void UpdateCurveIcon()
    {
      if (iconElement == null)
      {
        return;
      }
      string resourceIdentifier;

      if (InvalidConnection)
      {
        resourceIdentifier = "XYPlotter.Properties.Resources.caution";
      }
      else if (enabled && VariablesEnabled)
      {
        if (!XVariableConnected && !YVariableConnected)
        {
          resourceIdentifier = "XYPlotter.Properties.Resources.XYSymbolEmpty";
        }
        else if (XVariableConnected && !YVariableConnected)
        {
          resourceIdentifier = "XYPlotter.Properties.Resources.XYSymbolYNotDefined";
        }
        else if (!XVariableConnected && YVariableConnected)
        {
          resourceIdentifier = "XYPlotter.Properties.Resources.XYSymbolXNotDefined";
        }
        else
        {
          resourceIdentifier = "XYPlotter.Properties.Resources.XYSymbolAllDefined";
        }
      }
      else
      {
        resourceIdentifier = "XYPlotter.Properties.Resources.XYSymbolAllDefinedDeaktive";
      }

      iconElement.BaseStyle.BorderColor = active ? Color.White : Color.Gray;
      iconElement.ResourceIdentifier = resourceIdentifier;
    }

    /// <summary>
    /// Asks each variable to refresh its current value, X first.
    /// </summary>
    internal void UpdateValues()
    {
      XVariable.UpdateValue();
      YVariable.UpdateValue();
    }

    /// <summary>
    /// Applies the same profile color flag to the signal and the icon, each only when it exists.
    /// </summary>
    internal void SetUseProfileColor(bool value)
    {
      if (ChartSignal != null)
      {
        ChartSignal.UseProfileColor = value;
      }

      if (iconElement != null)
      {
        iconElement.UseProfileColor = value;
      }
    }

    /// <summary>
    /// Entry point for new samples. Calls from other threads are re-posted through the render
    /// window and then return; if there is no render window, the sample is dropped. Data reaches
    /// the adapter only while the signal is enabled and the initial values have been loaded.
    /// </summary>
    internal void ValueChanged(IValueStore4 valueStore, CurvePart curvePart)
    {
      if (!Instrument.IsMainThread)
      {
        Instrument.RenderWindow?.Invoke(new Action(() =>
        {
          this.ValueChanged(valueStore, curvePart);
        }));

        return;
      }

      // Recording stores can grow between samples, so the drawing buffer size is recomputed on
      // each one.
      if (isRecording)
      {
        UpdateBufferSettingsRecordings();
      }

      if (ChartSignal.Enabled && ValueStoreAdapter != null && drawingBufferInitialized)
      {
        // Completes the sizing that UpdateBufferSettingsMeasurements deferred while the value
        // store was not yet initialized.
        if (drawingBufferDelayedInitialization)
        {
          drawingBufferDelayedInitialization = false;
          UpdateBufferSettingsMeasurements();
        }
        // Zero or the reset value -1 here means the index has not been set since the last reset. A
        // TimeCursor time of 0 is skipped, and a negative store index means the time was not found.
        if (timeCursorFrameIndex <= 0)
        {
          if (Instrument.TimeCursor != null)
          {
            if (Instrument.TimeCursor.Time != 0)
            {
              var storeIndex = ValueStoreAdapter.GetValueStoreIndexFromTime(Instrument.TimeCursor.Time);
              if (storeIndex >= 0)
              {
                timeCursorFrameIndex = storeIndex;
              }
            }
          }
        }
        // Any curve part other than XVariable is treated as the Y side.
        if (curvePart == CurvePart.XVariable)
        {
          ValueStoreAdapter.SetSourceBufferXT(valueStore);
          ValueStoreAdapter.ValueChangedXT();
          return;
        }
        ValueStoreAdapter.SetSourceBufferYT(valueStore);
        ValueStoreAdapter.ValueChangedYT();
      }
    }

    /// <summary>
    /// The curve part is not used; any change to either variable resets the flags and rebuilds the
    /// whole connection state.
    /// </summary>
    internal void VariableChanged(CurvePart curvePart)
    {
      ResetConnectionState();
      UpdateConnectionState();
    }
  }
}
