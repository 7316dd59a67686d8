/*
 * Binds one part of an XY plotter curve to a variable manager and relays that manager's
 * notifications to the owning Curve. Subscriptions are made in the normal constructor, or in
 * OnDeserialization after a deserialized object graph is complete, and Dispose removes them again.
 * The IViXYPlotterVariable members are the automation surface: each one moves onto the STA thread
 * through STAInvoker, checks IsValid and then delegates to the matching internal-interface member,
 * which reads or writes VariableManager. Derived classes supply the CurvePart passed with every
 * forwarded change, the conversion parameter update, and optionally a navigator info object.
 */
namespace torneTec.Visualization.Instruments.XYPlotter;

using torneTec;
using torneTec.Visualization;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Common.VariableAccessLib;
using torneTec.Instruments.Variables;
using torneTec.ValueStoreKernelLib3;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Navigator;

using VarTypes = torneTec.Common.DataTypes;


[Serializable]
public abstract class CurveVariable : MarshalByRefObject,
                                      IViXYPlotterVariable, IDisposable, ISerializable, IDeserializationCallback, IXYPlotterVariableInternal, INavigatorInfoAccess,
                                      ISupportsConnectionAssignment, ISupportsConnectionInternal
{

    #region mebmers

    /// <summary>
    /// Every automation member checks InvokeRequired on this invoker and, when true, re-enters
    /// itself through it, so the real work runs on the invoker's thread.
    /// </summary>
    STAInvoker m_STAInvoker = new STAInvoker();

    /// <summary>
    /// Filled by CreateNavigatorInfo in both constructors; the base override yields null, and
    /// Dispose disposes it and clears it.
    /// </summary>
    NavigatorInfoBase navigatorInfo = null;

    #endregion

    #region constructors

    /// <summary>
    /// Hooks five manager events, so the manager must be non-null and must already have a
    /// CustomValueConversion. CreateNavigatorInfo is virtual and is called here, so an override
    /// runs before the derived constructor body.
    /// </summary>
    protected CurveVariable(Curve curve,
                            VariableManagerPlotter variableManager)
    {
        this.Curve = curve;
        this.VariableManager = variableManager;

        this.VariableManager.VariableChanged += VariableChanged;
        this.VariableManager.ValueChanged += ValueChanged;
        this.VariableManager.ValueConversionModeChanged += ValueConversionModeChanged;
        this.VariableManager.CustomValueConversion.EnabledChanged += CustomValueConversion_EnabledChanged;
        this.VariableManager.MainConnectionChanged += new MainConnectionChangeEventHandler(this.VariableManager_MainConnectionChanged);

        // Notify the variable manager, that curve variable acts on its behalf.
        this.VariableManager.SetRelatedAutomationObject(this);

        // Create and initialize the navigator info
        this.navigatorInfo = this.CreateNavigatorInfo();
    }


    /// <summary>
    /// Reads the two values stored under the same keys by GetObjectData but subscribes to nothing;
    /// the handlers and the automation link are attached later in OnDeserialization.
    /// </summary>
    protected CurveVariable(SerializationInfo info, StreamingContext context)
    {
        this.Curve = info.GetValue<Curve>("Curve");
        this.VariableManager = info.GetValue<VariableManagerPlotter>("VariableManager");

        // Create and initialize the navigator info
        this.navigatorInfo = this.CreateNavigatorInfo();
    }

    #endregion

    #region properties

    public bool IsConnected => this.VariableManager.IsConnected;

    /// <summary>
    /// True only when connected and the characteristic is an auto-refreshed single value or a
    /// field-equivalent member; any other characteristic, or no connection, gives false.
    /// </summary>
    public bool IsMeasurement
    {
        get
        {
            bool retVal = this.VariableManager.IsConnected;
            if (retVal)
            {
                VaVariableCharacteristicsConstants characteristics = this.VariableManager.VariableCharacteristics;
                retVal = (characteristics == VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_VALUE ||
                          characteristics == VaVariableCharacteristicsConstants.VA_FIELD_OR_EQUIVALENT_DATA_MEMBER);
            }
            return retVal;
        }
    }


    public bool IsMeasurementArray
    {
        get
        {
            return (this.VariableManager.IsConnected &&
                    this.VariableManager.VariableCharacteristics == VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_ARRAY_SIGNAL);
        }
    }


    /// <summary>
    /// Requires an auto-refreshed array signal whose Dimensions has exactly one entry; null
    /// dimensions or two or more give false.
    /// </summary>
    public bool IsOneDimensionsMeasurementArray
    {
        get
        {
            bool retVal = false;
            if (this.VariableManager.IsConnected &&
                this.VariableManager.VariableCharacteristics == VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_ARRAY_SIGNAL)
            {

                var dimensions = this.VariableManager.Dimensions;
                if (dimensions != null && dimensions.Length == 1)
                {
                    // 1D array
                    retVal = true;
                }
            }
            return retVal;
        }
    }


    public bool IsParameter
    {
        get
        {
            return (this.VariableManager.IsConnected &&
                    this.VariableManager.VariableCharacteristics == VaVariableCharacteristicsConstants.VA_VALUE_OF_CONTINUOUS_EQUATIONS);
        }
    }


    public bool IsRecordedVariable => this.VariableManager.IsRecordedVariable;

    /// <summary>
    /// A null manager reports false. For mapping variables only mapping validity counts; otherwise
    /// the connection is invalid only when connected and the data type resolved to Invalid.
    /// </summary>
    public bool IsConnectionInvalid =>
        this.VariableManager != null &&
        (this.VariableManager.IsMappingVariableInfo ? this.VariableManager.IsMappingValid == false :
                                                     this.VariableManager.IsConnected &&
                                                     this.VariableManager.DataType == VarTypes.BaseType.Invalid);

    /// <summary>
    /// Same test as IsOneDimensionsMeasurementArray, returning the single length: dimensions {512}
    /// give 512, while {4, 8}, null or a non-array variable give 0.
    /// </summary>
    public int MeasurmentArraySize
    {
        get
        {
            int measurmentArraySize = 0;

            if (this.VariableManager.IsConnected &&
                this.VariableManager.VariableCharacteristics == VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_ARRAY_SIGNAL)
            {

                var dimensions = this.VariableManager.Dimensions;
                if (dimensions != null && dimensions.Length == 1)
                {
                    measurmentArraySize = dimensions[0];
                }
            }
            return measurmentArraySize;
        }
    }

    public double SamplingRate => this.VariableManager.SamplingPeriod;

    #endregion

    #region automation functions

    [Browsable(false)]
    public VariableManagerPlotter VariableManager { get; set; }

    #endregion

    #region internals


    protected abstract CurvePart CurvePart { get; }

    internal abstract void UpdateConversionModeParameters();

    #endregion

    #region IViXYPlotterVariable implementation

    /// <summary>
    /// Pattern shared by every member in this region: off-thread callers are marshalled back into
    /// the same property, and on the right thread the AutomationFlag scope wraps the IsValid check,
    /// which throws a COMException once the curve is gone or invalid.
    /// </summary>
    object IViXYPlotterVariable.Connection
    {
        get
        {
            if (m_STAInvoker.InvokeRequired)
            {
                return
                    m_STAInvoker.Call<object>(new STAInvoker.STACallWrapper<object>(() => ((IViXYPlotterVariable)this).Connection));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        return ((ISupportsConnectionInternal)this).Connection;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
        set
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // The wrapper receives the value as an argument, so the marshalled call assigns
                // the same value on the invoker's thread.
                m_STAInvoker.Call<object>(new STAInvoker.STACallWrapperVoid<object>(connection => ((IViXYPlotterVariable)this).Connection = connection), value);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        ((ISupportsConnectionInternal)this).Connection = value;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
    }

    IViConnectionAssignment IViXYPlotterVariable.ConnectionAssignment
    {
        get
        {
            if (m_STAInvoker.InvokeRequired)
            {
                return
                    m_STAInvoker.Call<IViConnectionAssignment>(new STAInvoker.STACallWrapper<IViConnectionAssignment>(() => ((IViXYPlotterVariable)this).ConnectionAssignment));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        // The internal assignment object is cast to the automation interface; a
                        // null from the manager passes through as null.
                        return (IViConnectionAssignment)((ISupportsConnectionAssignment)this).ConnectionAssignment;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
    }


    SourceConvertedModeConstants IViXYPlotterVariable.ConversionMode
    {
        get
        {
            if (m_STAInvoker.InvokeRequired)
            {
                return
                    m_STAInvoker.Call<SourceConvertedModeConstants>(new STAInvoker.STACallWrapper<SourceConvertedModeConstants>(() => ((IViXYPlotterVariable)this).ConversionMode));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        return ((IXYPlotterVariableInternal)this).ConversionMode;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
        set
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // Undefined enum values get through this layer and are dropped by the internal
                // setter.
                m_STAInvoker.Call<SourceConvertedModeConstants>(new STAInvoker.STACallWrapperVoid<SourceConvertedModeConstants>(mode => ((IViXYPlotterVariable)this).ConversionMode = mode), value);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        ((IXYPlotterVariableInternal)this).ConversionMode = value;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
    }


    IViCustomValueConversion IViXYPlotterVariable.CustomValueConversion
    {
        get
        {
            if (m_STAInvoker.InvokeRequired)
            {
                return
                    m_STAInvoker.Call<IViCustomValueConversion>(new STAInvoker.STACallWrapper<IViCustomValueConversion>(() => ((IViXYPlotterVariable)this).CustomValueConversion));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        return (IViCustomValueConversion)((IXYPlotterVariableInternal)this).CustomValueConversion;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
    }


    bool IViXYPlotterVariable.IsMainVariableValid
    {
        get
        {
            if (m_STAInvoker.InvokeRequired)
            {
                return
                    m_STAInvoker.Call<bool>(new STAInvoker.STACallWrapper<bool>(() => ((IViXYPlotterVariable)this).IsMainVariableValid));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        return ((IXYPlotterVariableInternal)this).IsMainVariableValid;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
    }


    object IViXYPlotterVariable.MainVariable
    {
        get
        {
            if (m_STAInvoker.InvokeRequired)
            {
                return
                    m_STAInvoker.Call<object>(new STAInvoker.STACallWrapper<object>(() => ((IViXYPlotterVariable)this).MainVariable));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        return ((IXYPlotterVariableInternal)this).MainVariable;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
        set
        {
            if (m_STAInvoker.InvokeRequired)
            {
                m_STAInvoker.Call<object>(new STAInvoker.STACallWrapperVoid<object>(mainVariable => ((IViXYPlotterVariable)this).MainVariable = mainVariable), value);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (IsValid)
                    {
                        ((IXYPlotterVariableInternal)this).MainVariable = value;
                    }
                    else
                    {
                        throw new System.Runtime.InteropServices.COMException("Object is invalid.");
                    }
                }
            }
        }
    }

    #endregion

    #region IXYPlotterVariableInternal implementation


    /// <summary>
    /// Maps the manager's mode to two automation values: custom conversion appears as slvMath,
    /// every other mode as slvNative.
    /// </summary>
    SourceConvertedModeConstants IXYPlotterVariableInternal.ConversionMode
    {
        get
        {
            return this.VariableManager.ValueConversionMode == ValueConversionMode.CustomValueConversion ?
                SourceConvertedModeConstants.slvMath :
                SourceConvertedModeConstants.slvNative;
        }
        set
        {
            // An undefined value is ignored without an error, leaving the current mode unchanged.
            if (!Enum.IsDefined(typeof(SourceConvertedModeConstants), value))
            {
                return;
            }
            if (value == SourceConvertedModeConstants.slvMath)
            {
                this.VariableManager.ValueConversionMode = ValueConversionMode.CustomValueConversion;
            }
            else
            {
                // Any defined value other than slvMath, slvNative included, selects plain value
                // conversion.
                this.VariableManager.ValueConversionMode = ValueConversionMode.ValueConversion;
            }
        }
    }

    ICustomValueConversionInternal IXYPlotterVariableInternal.CustomValueConversion => this.VariableManager.CustomValueConversion;

    /// <summary>
    /// A null manager, as after Dispose, reports false instead of throwing.
    /// </summary>
    bool IXYPlotterVariableInternal.IsMainVariableValid =>
        this.VariableManager != null && ((ISupportsMainVariableInternal)this.VariableManager).IsMainVariableValid;

    object IXYPlotterVariableInternal.MainVariable
    {
        get
        {
            object variable = null;
            if (this.VariableManager != null)
            {
                variable = ((ISupportsMainVariableInternal)this.VariableManager).MainVariable;
            }
            return variable;
        }
        set
        {
            if (this.VariableManager != null)
            {
                ((ISupportsMainVariableInternal)this.VariableManager).MainVariable = value;
                // The curve refreshes its connection state after every assignment, whether the
                // variable was set or cleared.
                this.Curve.UpdateConnectionState();
            }
        }
    }

    #endregion

    #region functions

    /// <summary>
    /// Connects or, with null, disconnects the main variable, and updates the curve only when the
    /// connected state flips.
    /// </summary>
    public void Connect(IVaVariableInfo variable)
    {
        // Computed before connecting because IsConnected changes afterwards. Connected plus null
        // means a disconnect and disconnected plus a variable means a connect; swapping one
        // variable for another keeps the state and skips the update.
        bool updateConnectionState =
            (this.VariableManager.IsConnected && (variable == null)) ||
            (this.VariableManager.IsConnected == false && variable != null);

        this.VariableManager.ConnectionObject.ConnectAsMainVariable(variable, this.VariableManager);

        if (updateConnectionState)
        {
            this.Curve.UpdateConnectionState();
        }
    }


    /// <summary>
    /// Order matters: navigator info goes first, then the handlers are removed so no event reaches
    /// a half-torn-down object, and only then is the manager disposed and Curve cleared, which
    /// turns IsValid false.
    /// </summary>
    public void Dispose()
    {
        // disconnect singals from variable manager
        if (this.navigatorInfo != null)
        {
            this.navigatorInfo.Dispose();
            this.navigatorInfo = null;
        }

        // disconnect from variable
        if (this.VariableManager != null)
        {
            // Handlers are removed before the manager is disposed and cleared below, so a second
            // Dispose finds no manager and skips them.
            this.VariableManager.VariableChanged -= VariableChanged;
            this.VariableManager.ValueChanged -= ValueChanged;
            this.VariableManager.ValueConversionModeChanged -= ValueConversionModeChanged;
            this.VariableManager.CustomValueConversion.EnabledChanged -= CustomValueConversion_EnabledChanged;
            this.VariableManager.MainConnectionChanged -= new MainConnectionChangeEventHandler(this.VariableManager_MainConnectionChanged);

            // Outside shutdown the main connection is dropped and the instrument's red border
            // state refreshed; during shutdown both steps are skipped.
            if (!this.Curve.Instrument.ShutDownInProgess)
            {
                this.VariableManager.SetMainConnection(null);
                this.Curve.Instrument.UpdateRedBorderState();
            }

            this.VariableManager.Dispose();
            this.VariableManager = null;
        }

        this.Curve = null;
    }


    /// <summary>
    /// Writes a version number plus the two values the serialization constructor reads back under
    /// the keys "Curve" and "VariableManager".
    /// </summary>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Version 1:
        info.AddValue("CurveVariableVersion", 1, typeof(int));
        info.AddValue("Curve", this.Curve, typeof(Curve));
        info.AddValue("VariableManager", this.VariableManager, typeof(VariableManagerPlotter));
    }


    /// <summary>
    /// Repeats the constructor's subscriptions and automation link, which the serialization
    /// constructor leaves out; it runs once the deserialized graph is complete, so VariableManager
    /// is populated here.
    /// </summary>
    public void OnDeserialization(object sender)
    {
        // reconnect signals
        this.VariableManager.VariableChanged += VariableChanged;
        this.VariableManager.ValueChanged += ValueChanged;
        this.VariableManager.ValueConversionModeChanged += ValueConversionModeChanged;
        this.VariableManager.CustomValueConversion.EnabledChanged += CustomValueConversion_EnabledChanged;
        this.VariableManager.MainConnectionChanged += new MainConnectionChangeEventHandler(this.VariableManager_MainConnectionChanged);

        // notify the variable manager, that curve variable acts on its behalf.
        this.VariableManager.SetRelatedAutomationObject(this);
    }


    /// <summary>
    /// Replays ValueChanged with the manager as sender so the curve can pick up the current value
    /// without waiting for an event; nothing happens while disconnected.
    /// </summary>
    internal void UpdateValue()
    {
        if (this.VariableManager.IsConnected)
        {
            ValueChanged(this.VariableManager, EventArgs.Empty);
        }
    }

    #endregion

    #region protected functions


    /// <summary>
    /// Hook for derived classes; the base version yields null, so NavigatorInfo stays null unless
    /// overridden.
    /// </summary>
    virtual protected NavigatorInfoBase CreateNavigatorInfo()
    {
        return null;
    }


    /// <summary>
    /// The sender is cast directly to IValueAccessAsObject, so it must implement that interface; a
    /// source value that is not an IValueStore4 is ignored, and only a store that passes is
    /// forwarded with this variable's CurvePart.
    /// </summary>
    virtual protected void ValueChanged(object sender, EventArgs e)
    {
        if (this.VariableManager != null && this.VariableManager.IsConnected)
        {
            IValueStore4 valueStore = ((IValueAccessAsObject)sender).SourceValue as IValueStore4;
            if (valueStore != null)
            {
                this.Curve.ValueChanged(valueStore, this.CurvePart);
            }
        }
    }


    /// <summary>
    /// Conversion parameters are recomputed before the full update so the redraw uses the new mode;
    /// the update is skipped when the curve has no value store adapter.
    /// </summary>
    virtual protected void ValueConversionModeChanged(ValueConversionMode newMode)
    {
        UpdateConversionModeParameters();
        this.Curve.ValueStoreAdapter?.ExecuteFullUpdate();
    }


    /// <summary>
    /// Tells the curve which part changed its variable, letting it rebuild only that part.
    /// </summary>
    virtual protected void VariableChanged(object sender, EventArgs e)
    {
        this.Curve.VariableChanged(this.CurvePart);
    }


    /// <summary>
    /// Toggling custom conversion is handled like a mode change: parameters first, then a full
    /// update.
    /// </summary>
    void CustomValueConversion_EnabledChanged(object sender, EventArgs e)
    {
        UpdateConversionModeParameters();
        this.Curve.ValueStoreAdapter?.ExecuteFullUpdate();
    }

    /// <summary>
    /// When the main connection changes, requests data from the accessor if it supports value
    /// requests. Accessors with section loading get only the newest samples, up to the curve's
    /// buffer size; others get a plain Request.
    /// </summary>
    void VariableManager_MainConnectionChanged(VariableManagerBase sender, ConnectionChangeEventArgs e)
    {
        if (this.VariableManager?.MainVariableAdapter.VariableAccessor is IVaRequestValue accessor)
        {
            if (accessor.SupportsSectionLoading)
            {
                // Example: 10000 samples and a maximum buffer of 4096 give endIndex 9999, offset
                // 4096 and startIndex 5904, so samples 5904 through 9999, 4096 in all, are
                // requested. With 9999 or fewer samples and that buffer size the whole range from
                // 0 is requested.
                ulong offset = accessor.NumberOfSamples;
                // With zero samples this subtraction wraps around to the largest ulong, but the
                // following check stops any request from being made.
                ulong endIndex = offset - 1;
                if (offset > 0)
                {
                    offset = Math.Min(offset, (ulong)Curve.MaximumBufferSize);
                    ulong startIndex = endIndex - offset + 1;
                    accessor.RequestIndexSection(startIndex, endIndex);
                }

            }
            else
            {
                accessor.Request();
            }
        }
    }


    #endregion

    #region properties

    /// <summary>
    /// Null when the main variable's info is not a buffer variable info.
    /// </summary>
    internal IVaBufferVariableInfo BufferVariableInfo => this.VariableManager.MainVariable.GetVariableInfo() as IVaBufferVariableInfo;

    internal Curve Curve { get; private set; }

    /// <summary>
    /// False when Curve is null, as after Dispose, or when the curve reports itself invalid; the
    /// automation members turn this into a COMException.
    /// </summary>
    internal bool IsValid => this.Curve?.IsValid == true;

    protected NavigatorInfoBase NavigatorInfo => this.navigatorInfo;

    object ISupportsConnectionInternal.Connection
    {
        // Null when there is no manager or when its variable info does not implement
        // IVariablePathSerialization.
        get => (this.VariableManager?.GetVariableInfo() as IVariablePathSerialization)?.ConnectionAutomationObject;
        // Setting goes through MainVariable, so the curve's connection state is refreshed just as
        // for a direct main variable assignment.
        set
        {
            ((IXYPlotterVariableInternal)this).MainVariable = value;
        }
    }

    /// <summary>
    /// Null after Dispose because the manager has been cleared.
    /// </summary>
    IConnectionAssignmentInternal ISupportsConnectionAssignment.ConnectionAssignment => this.VariableManager?.ConnectionAssignment;

    INavigatorInfo INavigatorInfoAccess.NavigatorInfo => navigatorInfo;

    #endregion
}
