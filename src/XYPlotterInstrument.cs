/*
 * Implements an XY plotter instrument that draws curves built from pairs of X and Y variables in a
 * chart, and offers it both as a property-grid object and as a COM and CLR automation object. Each
 * automation member moves onto the STA thread through m_STAInvoker, checks that the instrument is
 * still usable, and then forwards to an internal interface that the same object implements, which
 * reads or writes the active XYPlot. The order of creation matters. The constructor, or
 * deserialization followed by OnDeserialized, supplies the plot list. OnEndCreating then builds
 * the render window and chart container, records the main thread and wires the variable-access and
 * input events. Data-transmission callbacks are marshalled onto that main thread before they reach
 * the plot, and OnStartDeleting tears the whole chain down through Dispose.
 */
namespace torneTec.Visualization.Instruments.XYPlotter
{
    using torneTec;
    using torneTec.Common;
    using torneTec.Common.Automation;
    using torneTec.Common.Automation.Enums;
    using static torneTec.Common.Automation.STAInvoker;
    using torneTec.Common.Keyboard;
    using torneTec.Common.Types.Automation.Events;
    using torneTec.Common.VariableAccessLib;
    using torneTec.Visualization;
    using torneTec.Visualization.Automation;
    using torneTec.Visualization.Automation.Internal;
    using torneTec.Visualization.Instruments.XChart;
    using torneTec.Visualization.Instruments.XYPlotter.Properties;
    using torneTec.Visualization.Layouter;
    using torneTec.Visualization.Navigator;
    using torneTec.Visualization.PropertyGrid;
    using torneTec.Visualization.PropertyGrid.Dialogs;
    using torneTec.Visualization.Searching;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Windows.Forms;

    [Serializable]
    [Guid("A566D696-148E-4844-96EB-D6E1CA8C8A47"), ComVisible(true), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(torneTec.Visualization.Automation.IViXYPlotterInstrument)), ComSourceInterfaces(typeof(torneTec.Visualization.Automation.COMEvents.IViXYPlotterInstrumentEvents), typeof(torneTec.Visualization.Automation.COMEvents.IViConnectableInstrumentEvents), typeof(torneTec.Visualization.Automation.COMEvents.IViInstrumentCoreUserInputEvents), typeof(torneTec.Visualization.Automation.COMEvents.IViInstrumentCoreEvents)), CLRAutomationEventInterface(typeof(torneTec.Visualization.Automation.IViXYPlotterInstrumentEvents))]
    [InstrumentAttributes(typeof(torneTec.Visualization.Instruments.XYPlotter.XYPlotterInstrument), CanRead = true, CanWrite = false, DefaultWidth = 400, DefaultHeight = 400, DefaultPositionX = 0, DefaultPositionY = 0, DisplayNameResourceKey = "INSTRUMENT_DISPLAYNAME_XYPlotter", DescriptionResourceKey = "INSTRUMENT_DESCRIPTION_XYPlotter", Hidden = false, Icon = typeof(torneTec.Visualization.Instruments.XYPlotter.XYPlotterIcon), MaxConnections = -1, Name = "XYPlotterInstrument", NeedsOwnLayout = false, RequiredArrayInstrument = null, SupportsBitVariables = true, SupportsIncrements = false, SupportsBitmask = false, SupportsDataSource = false, UniqName = "XY Plotter")]
    [SupportedSearchCriteria(new Type[] { typeof(torneTec.Visualization.Searching.SearchCriterionFullText), typeof(torneTec.Visualization.Searching.SearchCriterionInstrumentName), typeof(torneTec.Visualization.Searching.SearchCriterionVariableName), typeof(torneTec.Visualization.Searching.SearchCriterionUnconnected), typeof(torneTec.Visualization.Searching.SearchCriterionInvalidConnection), typeof(torneTec.Visualization.Searching.SearchCriterionUnresolvedMapping) })]
    [VariableCharacteristic(new VaVariableCharacteristicsConstants[] { VaVariableCharacteristicsConstants.BIT_VARIABLE, VaVariableCharacteristicsConstants.DERIVED, VaVariableCharacteristicsConstants.IMPLICIT, VaVariableCharacteristicsConstants.MEMBER_OF_ARRAY, VaVariableCharacteristicsConstants.MEMBER_OF_STRUCT })]
    [SupportedDataType(new DSTEnumSupportedDataType[] { DSTEnumSupportedDataType.Core, DSTEnumSupportedDataType.VarAccess })]
    [SupportedDisplayFormats(SupportsDisplayFormats=false, SupportsBin=false, SupportsDec=true, SupportsHex=false)]
    [InstrumentSupportsConverted(SupportsConverted=true, SupportsConvertedForVerbalConversion=false)]
    [TypeConverter(typeof(XYPlotterConverter))]
	[HelpID(503459928)]
    public class XYPlotterInstrument : ConnectableInstrument, IViXYPlotterInstrument, IChartDataTransmission, IViXYPlotterInstrumentEvents, IXYPlotterInstrumentInternal, IDisposable
    {
        // This field is assigned only by the deserialization constructor, so an instrument built
        // with the default constructor keeps the enum's default value. InitializeChart passes it
        // to ChartContainer.Initialize, and GetObjectData writes it back under the key
        // "DrawingMode".
        private readonly DrawingModeConstants drawingMode;
        // OnEndCreating sets this to true once the plot has finished its own creation step and the
        // grid handler is attached, just before UpdateValues runs. Nothing in this class sets it
        // back to false, not even Dispose.
        private bool chartIsInitialized;
        // OnEndCreating records the managed id of the creating thread here. IsMainThread compares
        // the current thread against it to decide whether the transmission callbacks must be
        // re-dispatched through RenderWindow.Invoke.
        private int mainThreadId;
        // CreateNavigatorInfo fills this field. It is kept only so that Dispose can dispose the
        // navigator info and clear the reference.
        private XYPlotterNavigatorInfo navigatorInfo;
        // OnEndCreating creates this object and RenderWindow_KeyDown feeds key presses into it.
        // The null-conditional call there tolerates a key event that arrives while the field is
        // still null.
        private PlotterDiagnostic plotterDiagnostics;
        // Every explicit IViXYPlotterInstrument member asks this invoker whether it is on the
        // wrong thread. If it is, the member is re-dispatched through Call, and the getter result
        // is passed back to the caller.
        private STAInvoker m_STAInvoker = new STAInvoker();
        // The default constructor puts exactly one plot in this list, and the deserialization
        // constructor replaces the list with the stored one. ActiveXYPlot is always taken from
        // index 0. OnActiveStateChanged and OnEndCreating walk every plot, while the other members
        // work only on ActiveXYPlot.
        private List<XYPlot> xyplots = new List<XYPlot>();

        // Re-exposes an interface event as a public event. Both add and remove go straight to the
        // IViConnectableInstrumentEvents accessors, so a handler subscribed here or through the
        // interface passes through the same accessor pair. Every event down to ValidStateChanged
        // has this same forwarding shape and differs only in which of the three event interfaces
        // it casts to.
        public event IConnectableInstrumentEvents_ConnectionAdded_EventHandler ConnectionAdded
        {
            add
            {
                ((IViConnectableInstrumentEvents)this).ConnectionAdded += value;
            }
            remove
            {
                ((IViConnectableInstrumentEvents)this).ConnectionAdded -= value;
            }
        }

        public event IConnectableInstrumentEvents_ConnectionAdding_EventHandler ConnectionAdding
        {
            add
            {
                ((IViConnectableInstrumentEvents)this).ConnectionAdding += value;
            }
            remove
            {
                ((IViConnectableInstrumentEvents)this).ConnectionAdding -= value;
            }
        }

        public event IConnectableInstrumentEvents_ConnectionDeleted_EventHandler ConnectionDeleted
        {
            add
            {
                ((IViConnectableInstrumentEvents)this).ConnectionDeleted += value;
            }
            remove
            {
                ((IViConnectableInstrumentEvents)this).ConnectionDeleted -= value;
            }
        }

        public event IConnectableInstrumentEvents_ConnectionDeleting_EventHandler ConnectionDeleting
        {
            add
            {
                ((IViConnectableInstrumentEvents)this).ConnectionDeleting += value;
            }
            remove
            {
                ((IViConnectableInstrumentEvents)this).ConnectionDeleting -= value;
            }
        }

        // CustomPropertyChanged, Deleting and SelectionStateChanged forward to
        // IViInstrumentCoreEvents rather than to the connectable-instrument interface.
        public event IInstrumentCoreEvents_CustomPropertyChanged_EventHandler CustomPropertyChanged
        {
            add
            {
                ((IViInstrumentCoreEvents)this).CustomPropertyChanged += value;
            }
            remove
            {
                ((IViInstrumentCoreEvents)this).CustomPropertyChanged -= value;
            }
        }

        public event IInstrumentCoreEvents_Deleting_EventHandler Deleting
        {
            add
            {
                ((IViInstrumentCoreEvents)this).Deleting += value;
            }
            remove
            {
                ((IViInstrumentCoreEvents)this).Deleting -= value;
            }
        }

        // The keyboard and mouse events from here through MouseWheel forward to
        // IViInstrumentCoreUserInputEvents. No code in this class raises them; it only re-exposes
        // their accessors.
        public event IInstrumentCoreUserInputEvents_KeyDown_EventHandler KeyDown
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).KeyDown += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).KeyDown -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_KeyPress_EventHandler KeyPress
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).KeyPress += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).KeyPress -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_KeyUp_EventHandler KeyUp
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).KeyUp += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).KeyUp -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseClick_EventHandler MouseClick
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseClick += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseClick -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseDoubleClick_EventHandler MouseDoubleClick
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseDoubleClick += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseDoubleClick -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseDown_EventHandler MouseDown
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseDown += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseDown -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseEnter_EventHandler MouseEnter
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseEnter += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseEnter -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseHover_EventHandler MouseHover
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseHover += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseHover -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseLeave_EventHandler MouseLeave
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseLeave += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseLeave -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseMove_EventHandler MouseMove
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseMove += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseMove -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseUp_EventHandler MouseUp
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseUp += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseUp -= value;
            }
        }

        public event IInstrumentCoreUserInputEvents_MouseWheel_EventHandler MouseWheel
        {
            add
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseWheel += value;
            }
            remove
            {
                ((IViInstrumentCoreUserInputEvents)this).MouseWheel -= value;
            }
        }

        public event IInstrumentCoreEvents_SelectionStateChanged_EventHandler SelectionStateChanged
        {
            add
            {
                ((IViInstrumentCoreEvents)this).SelectionStateChanged += value;
            }
            remove
            {
                ((IViInstrumentCoreEvents)this).SelectionStateChanged -= value;
            }
        }

        public event IConnectableInstrumentEvents_ValidStateChanged_EventHandler ValidStateChanged
        {
            add
            {
                ((IViConnectableInstrumentEvents)this).ValidStateChanged += value;
            }
            remove
            {
                ((IViConnectableInstrumentEvents)this).ValidStateChanged -= value;
            }
        }

        // This is the first of the automation members, and all of them follow the same steps. Each
        // one marshals to the STA thread when needed, opens an AutomationFlag scope, checks a
        // guard and forwards to an internal interface. Active checks only IsDeleted, so it answers
        // whenever the instrument has not been deleted, without looking at IsValid.
        bool IViXYPlotterInstrument.Active
        {
            get
            {
                // Off the STA thread, the accessor calls itself again by its CLR name through
                // Delegate.CreateDelegate. The string must match the explicit interface accessor
                // name exactly, including the interface namespace. If either is renamed,
                // CreateDelegate throws ArgumentException at run time, and the compiler gives no
                // warning.
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (bool)this.m_STAInvoker.Call((STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Active"));
                }
                // The AutomationFlag lives in a using block, so it is disposed when the getter
                // returns and also when the COMException below leaves the block.
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        // A deleted instrument rejects the call with a COMException, which a COM
                        // client receives as a failure HRESULT.
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).Active;
                }
            }
            // The marshalled setter passes value on to the STA thread. The else branch makes sure
            // the guarded assignment runs only once, on that thread, and never on the thread that
            // called.
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_Active"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (base.IsDeleted)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).Active = value;
                    }
                }
            }
        }

        // Automation sees the axis color as an int. IXYPlotterInstrumentInternal.AxisColor
        // converts between that int and Color with ConvertColorToOBGR and ConvertOBGRToColor.
        // Unlike Active, this property requires IsValid and not only a non-deleted instrument.
        int IViXYPlotterInstrument.AxisColor
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (int)this.m_STAInvoker.Call((STACallWrapper<int>)Delegate.CreateDelegate(typeof(STACallWrapper<int>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_AxisColor"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IXYPlotterInstrumentInternal)this).AxisColor;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<int>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<int>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_AxisColor"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IXYPlotterInstrumentInternal)this).AxisColor = value;
                    }
                }
            }
        }

        // This property is read-only. CreateBackground, overridden further down, supplies the
        // active plot's FontAndColorManager as the background object.
        torneTec.Visualization.Automation.IViBackground IViXYPlotterInstrument.Background
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (torneTec.Visualization.Automation.IViBackground)this.m_STAInvoker.Call((STACallWrapper<torneTec.Visualization.Automation.IViBackground>)Delegate.CreateDelegate(typeof(STACallWrapper<torneTec.Visualization.Automation.IViBackground>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Background"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((ISupportsBackgroundInternal)this).Background;
                }
            }
        }

        // Read-only border access, with the same IsValid guard and marshalling as Background.
        torneTec.Visualization.Automation.IViBorder IViXYPlotterInstrument.Border
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (torneTec.Visualization.Automation.IViBorder)this.m_STAInvoker.Call((STACallWrapper<torneTec.Visualization.Automation.IViBorder>)Delegate.CreateDelegate(typeof(STACallWrapper<torneTec.Visualization.Automation.IViBorder>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Border"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((ISupportsBorderInternal)this).Border;
                }
            }
        }

        // IXYPlotterInstrumentInternal.Cursor returns DataCursor, and that object is cast
        // explicitly to IViXYPlotterCursor. If it does not implement that interface, the cast
        // throws InvalidCastException inside the guarded block.
        IViXYPlotterCursor IViXYPlotterInstrument.Cursor
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterCursor)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterCursor>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterCursor>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Cursor"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterCursor)((IXYPlotterInstrumentInternal)this).Cursor;
                }
            }
        }

        // Returns the active plot's curve collection, cast to the automation interface. The
        // property grid's Curves property returns the same collection object.
        IViXYPlotterCurves IViXYPlotterInstrument.Curves
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterCurves)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterCurves>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterCurves>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Curves"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterCurves)((IXYPlotterInstrumentInternal)this).Curves;
                }
            }
        }

        // The string is handed unchanged to IInstrumentCoreInternal.CustomData in both directions.
        // This member checks no null or length limits itself.
        string IViXYPlotterInstrument.CustomData
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (string)this.m_STAInvoker.Call((STACallWrapper<string>)Delegate.CreateDelegate(typeof(STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_CustomData"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).CustomData;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_CustomData"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).CustomData = value;
                    }
                }
            }
        }

        // Read-only. The custom-property collection from the core interface is cast to
        // IViCustomProperties.
        IViCustomProperties IViXYPlotterInstrument.CustomProperties
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViCustomProperties)this.m_STAInvoker.Call((STACallWrapper<IViCustomProperties>)Delegate.CreateDelegate(typeof(STACallWrapper<IViCustomProperties>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_CustomProperties"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViCustomProperties)((IInstrumentCoreInternal)this).CustomProperties;
                }
            }
        }

        // Description uses the IsValid guard, unlike Name, which checks only IsDeleted.
        string IViXYPlotterInstrument.Description
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (string)this.m_STAInvoker.Call((STACallWrapper<string>)Delegate.CreateDelegate(typeof(STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Description"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).Description;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_Description"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).Description = value;
                    }
                }
            }
        }

        // This is the active plot's Grid object. GridEnabled and MinorTics on this class read and
        // write the same object.
        IViXYPlotterGrid IViXYPlotterInstrument.Grid
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterGrid)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterGrid>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterGrid>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Grid"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterGrid)((IXYPlotterInstrumentInternal)this).Grid;
                }
            }
        }

        // IsMainItem uses only the IsDeleted guard, like Active and Name.
        bool IViXYPlotterInstrument.IsMainItem
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (bool)this.m_STAInvoker.Call((STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_IsMainItem"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).IsMainItem;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_IsMainItem"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (base.IsDeleted)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).IsMainItem = value;
                    }
                }
            }
        }

        // Read-only, and guarded by IsDeleted alone.
        string IViXYPlotterInstrument.LayoutName
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (string)this.m_STAInvoker.Call((STACallWrapper<string>)Delegate.CreateDelegate(typeof(STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_LayoutName"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).LayoutName;
                }
            }
        }

        // Forwards through the internal LayoutSettings, which returns the active plot's layout
        // settings.
        IViXYPlotterLayoutSettings IViXYPlotterInstrument.LayoutSettings
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterLayoutSettings)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterLayoutSettings>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterLayoutSettings>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_LayoutSettings"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterLayoutSettings)((IXYPlotterInstrumentInternal)this).LayoutSettings;
                }
            }
        }

        // Readable and writable as long as the instrument is not deleted. ToString further down
        // returns base.Name.
        string IViXYPlotterInstrument.Name
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (string)this.m_STAInvoker.Call((STACallWrapper<string>)Delegate.CreateDelegate(typeof(STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Name"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).Name;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_Name"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (base.IsDeleted)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).Name = value;
                    }
                }
            }
        }

        // Returns the parent as a plain object, so automation clients must cast it themselves.
        object IViXYPlotterInstrument.Parent
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return this.m_STAInvoker.Call((STACallWrapper<object>)Delegate.CreateDelegate(typeof(STACallWrapper<object>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Parent"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).Parent;
                }
            }
        }

        // The position is returned as an IRectangle from the core interface, and this member
        // offers no setter.
        torneTec.Common.Automation.IRectangle IViXYPlotterInstrument.Position
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (torneTec.Common.Automation.IRectangle)this.m_STAInvoker.Call((STACallWrapper<torneTec.Common.Automation.IRectangle>)Delegate.CreateDelegate(typeof(STACallWrapper<torneTec.Common.Automation.IRectangle>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Position"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).Position;
                }
            }
        }

        // Unlike Parent, ProcessControl requires IsValid.
        object IViXYPlotterInstrument.ProcessControl
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return this.m_STAInvoker.Call((STACallWrapper<object>)Delegate.CreateDelegate(typeof(STACallWrapper<object>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_ProcessControl"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).ProcessControl;
                }
            }
        }

        // The script object from the core interface is cast to IViInstrumentScript.
        IViInstrumentScript IViXYPlotterInstrument.Script
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViInstrumentScript)this.m_STAInvoker.Call((STACallWrapper<IViInstrumentScript>)Delegate.CreateDelegate(typeof(STACallWrapper<IViInstrumentScript>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Script"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViInstrumentScript)((IInstrumentCoreInternal)this).Script;
                }
            }
        }

        // Read-only. Selection is changed through Select, SelectMulti and Deselect.
        bool IViXYPlotterInstrument.Selected
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (bool)this.m_STAInvoker.Call((STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Selected"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).Selected;
                }
            }
        }

        // Both directions require IsValid and forward to IInstrumentCoreInternal.
        SelectionBorderStyle IViXYPlotterInstrument.SelectionBorderStyle
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (SelectionBorderStyle)this.m_STAInvoker.Call((STACallWrapper<SelectionBorderStyle>)Delegate.CreateDelegate(typeof(STACallWrapper<SelectionBorderStyle>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_SelectionBorderStyle"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).SelectionBorderStyle;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<SelectionBorderStyle>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<SelectionBorderStyle>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_SelectionBorderStyle"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).SelectionBorderStyle = value;
                    }
                }
            }
        }

        // Returns the active plot's TimeCursor, cast to the automation interface.
        IViXYPlotterTimeCursor IViXYPlotterInstrument.TimeCursor
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterTimeCursor)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterTimeCursor>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterTimeCursor>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_TimeCursor"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterTimeCursor)((IXYPlotterInstrumentInternal)this).TimeCursor;
                }
            }
        }

        // The tooltip text is forwarded as is, behind the IsValid guard.
        string IViXYPlotterInstrument.ToolTip
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (string)this.m_STAInvoker.Call((STACallWrapper<string>)Delegate.CreateDelegate(typeof(STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_ToolTip"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).ToolTip;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<string>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_ToolTip"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((IInstrumentCoreInternal)this).ToolTip = value;
                    }
                }
            }
        }

        // TypeName and UniqueID use only the IsDeleted guard, so they stay readable on an
        // instrument that is not valid but not yet deleted.
        string IViXYPlotterInstrument.TypeName
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (string)this.m_STAInvoker.Call((STACallWrapper<string>)Delegate.CreateDelegate(typeof(STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_TypeName"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).TypeName;
                }
            }
        }

        int IViXYPlotterInstrument.UniqueID
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (int)this.m_STAInvoker.Call((STACallWrapper<int>)Delegate.CreateDelegate(typeof(STACallWrapper<int>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_UniqueID"));
                }
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IInstrumentCoreInternal)this).UniqueID;
                }
            }
        }

        // The flag is forwarded to ISupportsCustomColorInternal. The public AxisColor setter also
        // raises a change notification for UseCustomColors.
        bool IViXYPlotterInstrument.UseCustomColors
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (bool)this.m_STAInvoker.Call((STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_UseCustomColors"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((ISupportsCustomColorInternal)this).UseCustomColors;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_UseCustomColors"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((ISupportsCustomColorInternal)this).UseCustomColors = value;
                    }
                }
            }
        }

        // The font counterpart of UseCustomColors, forwarded to ISupportsCustomFontInternal.
        bool IViXYPlotterInstrument.UseCustomFonts
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (bool)this.m_STAInvoker.Call((STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_UseCustomFonts"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((ISupportsCustomFontInternal)this).UseCustomFonts;
                }
            }
            set
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    this.m_STAInvoker.Call((STACallWrapperVoid<bool>)Delegate.CreateDelegate(typeof(STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.set_UseCustomFonts"), value);
                }
                else
                {
                    using (new AutomationFlag(true))
                    {
                        if (!this.IsValid)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        ((ISupportsCustomFontInternal)this).UseCustomFonts = value;
                    }
                }
            }
        }

        // XAxis and YAxis return the active plot's axis objects, cast to IViXYPlotterAxis.
        IViXYPlotterAxis IViXYPlotterInstrument.XAxis
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterAxis)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterAxis>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterAxis>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_XAxis"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterAxis)((IXYPlotterInstrumentInternal)this).XAxis;
                }
            }
        }

        IViXYPlotterAxis IViXYPlotterInstrument.YAxis
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterAxis)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterAxis>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterAxis>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_YAxis"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterAxis)((IXYPlotterInstrumentInternal)this).YAxis;
                }
            }
        }

        // IXYPlotterInstrumentInternal.Zoom returns ActiveXYPlot itself, so the plot is the object
        // that serves the zoom interface.
        IViXYPlotterZoom IViXYPlotterInstrument.Zoom
        {
            get
            {
                if (this.m_STAInvoker.InvokeRequired)
                {
                    return (IViXYPlotterZoom)this.m_STAInvoker.Call((STACallWrapper<IViXYPlotterZoom>)Delegate.CreateDelegate(typeof(STACallWrapper<IViXYPlotterZoom>), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.get_Zoom"));
                }
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterZoom)((IXYPlotterInstrumentInternal)this).Zoom;
                }
            }
        }

        // Delete checks only IsDeleted, so an instrument that is not valid but not yet deleted can
        // still be deleted through automation.
        void IViXYPlotterInstrument.Delete()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.Delete"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IInstrumentCoreInternal)this).Delete();
                }
            }
        }

        void IViXYPlotterInstrument.Deselect()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.Deselect"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IInstrumentCoreInternal)this).Deselect();
                }
            }
        }

        // MoveDown, MoveToBottom, MoveToTop and MoveUp go through IZOrderInternal, and all four
        // require IsValid.
        void IViXYPlotterInstrument.MoveDown()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.MoveDown"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IZOrderInternal)this).MoveDown();
                }
            }
        }

        void IViXYPlotterInstrument.MoveToBottom()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.MoveToBottom"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IZOrderInternal)this).MoveToBottom();
                }
            }
        }

        void IViXYPlotterInstrument.MoveToTop()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.MoveToTop"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IZOrderInternal)this).MoveToTop();
                }
            }
        }

        void IViXYPlotterInstrument.MoveUp()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.MoveUp"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IZOrderInternal)this).MoveUp();
                }
            }
        }

        // Redraw requires IsValid and forwards to the core interface.
        void IViXYPlotterInstrument.Redraw()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.Redraw"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (!this.IsValid)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IInstrumentCoreInternal)this).Redraw();
                }
            }
        }

        // Select, SelectMulti and Deselect use only the IsDeleted guard.
        void IViXYPlotterInstrument.Select()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.Select"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IInstrumentCoreInternal)this).Select();
                }
            }
        }

        void IViXYPlotterInstrument.SelectMulti()
        {
            if (this.m_STAInvoker.InvokeRequired)
            {
                this.m_STAInvoker.Call((STACallWrapperVoid)Delegate.CreateDelegate(typeof(STACallWrapperVoid), this, "torneTec.Visualization.Automation.IViXYPlotterInstrument.SelectMulti"));
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (base.IsDeleted)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    ((IInstrumentCoreInternal)this).SelectMulti();
                }
            }
        }

        // Almost every member of this class works on this plot. The default constructor and
        // OnDeserialized set it from xyplots[0], and Dispose sets it to null. After Dispose, the
        // members that read it directly throw NullReferenceException.
        [Browsable(false)]
        public XYPlot ActiveXYPlot { get; private set; }

        // Builds a new two-element array on every read, X axis first and Y axis second, for the
        // collection editor. The elements are the plot's own axis objects.
        [SortOrder(90), XYPlotterDescription("XYPlotter_Description_Axes"), XYPlotterDisplayName("XYPlotter_DisplayName_Axes"), XYPlotterCategory("XYPlotterInstrumentCategory", 12), Editor(typeof(torneTec.Visualization.PropertyGrid.Dialogs.CollectionEditor), typeof(UITypeEditor)), TypeConverter(typeof(TypeConverter))]
        [HelpID(503460142)]
        public IEnumerable<object> Axes
        {
            get
            {
                return new object[] { this.ActiveXYPlot.XAxis, this.ActiveXYPlot.YAxis };
            }
        }

        // The color lives in the active plot's FontAndColorManager, which doubles as the
        // background object.
        [SortOrder(80), XYPlotterDescription("XYPlotter_Description_AxisColor"), XYPlotterDisplayName("XYPlotter_DisplayName_AxisColor"), XYPlotterCategory("XYPlotterInstrumentCategory", 12), UseCustomSettings("UseCustomColors"), AlphaChannelSupported]
        [HelpID(503451660)]
        public Color AxisColor
        {
            get
            {
                return this.ActiveXYPlot.FontAndColorManager.ForegroundColor;
            }
            set
            {
                // The value is written only when it differs. Assigning the current color therefore
                // neither marks the instrument modified nor raises notifications. Automation
                // writes also pass through here, via the internal AxisColor.
                if (this.ActiveXYPlot.FontAndColorManager.ForegroundColor != value)
                {
                    this.ActiveXYPlot.FontAndColorManager.ForegroundColor = value;
                    base.SetModified();
                    this.OnPropertyChanged("AxisColor");
                    // UseCustomColors is announced as well, which matches the
                    // UseCustomSettings("UseCustomColors") attribute on this property.
                    this.OnPropertyChanged("UseCustomColors");
                }
            }
        }

        // InitializeChart sets this, or the deserialization constructor restores it, and Dispose
        // clears it. Members that may run outside that window reach it through ?.
        [Browsable(false)]
        internal ChartContainer ChartContainer { get; private set; }

        [Browsable(false)]
        internal bool ChartIsInitialized
        {
            get
            {
                return this.chartIsInitialized;
            }
        }

        // Neither accessor checks for null, so using this before the chart container exists throws
        // NullReferenceException.
        [Browsable(false)]
        internal ColorProfileType ColorProfile
        {
            get
            {
                return this.ChartContainer.ColorProfileManager.ColorProfileType;
            }
            set
            {
                this.ChartContainer.ColorProfileManager.ColorProfileType = value;
            }
        }

        // The as-cast yields null if the connection object is not a PlotterConnectionObject.
        // CreateConnectionObject in this class always creates one.
        [Browsable(false)]
        internal PlotterConnectionObject ConnectionObjectPlotter
        {
            get
            {
                return (base.ConnectionObjectInternal as PlotterConnectionObject);
            }
        }

        // InitializeChart decides this value: true when a ChartContainer already came from the
        // deserialization constructor, false when a new one had to be made.
        [Browsable(false)]
        internal bool CreatedFromDeserialization { get; private set; }

        [SortOrder(100), XYPlotterDescription("XYPlotter_Description_Curves"), XYPlotterDisplayName("XYPlotter_DisplayName_Curves"), XYPlotterCategory("XYPlotterInstrumentCategory", 12), ConfigurationCollectionDescriptor(typeof(CurvesConfigurationCollectionDescriptor)), Editor(typeof(torneTec.Visualization.PropertyGrid.Dialogs.CollectionEditor), typeof(UITypeEditor)), TypeConverter(typeof(TypeConverter))]
        [HelpID(503460143)]
        public IEnumerable<object> Curves
        {
            get
            {
                return this.ActiveXYPlot.Curves;
            }
        }

        [SortOrder(100), XYPlotterDescription("DataCursor_Description"), XYPlotterDisplayName("DataCursor_DisplayName"), XYPlotterCategory("DataCursorCategory", 11)]
        [HelpID(503451662)]
        public torneTec.Visualization.Instruments.XYPlotter.DataCursor DataCursor
        {
            get
            {
                return this.ActiveXYPlot.DataCursor;
            }
        }

        // The setter raises no notification itself. "GridEnabled" is raised by
        // Grid_PropertyChanged when the grid reports "Enabled", which depends on the subscription
        // made in OnEndCreating.
        [SortOrder(70), XYPlotterCategory("XYPlotterInstrumentCategory", 12), XYPlotterDescription("XYPlotter_Description_GridEnabled"), XYPlotterDisplayName("XYPlotter_DisplayName_GridEnabled")]
        [HelpID(503460141)]
        public bool GridEnabled
        {
            get
            {
                return this.ActiveXYPlot.Grid.Enabled;
            }
            set
            {
                this.ActiveXYPlot.Grid.Enabled = value;
            }
        }

        // InitializeChart creates this window and installs it as the base ChildWindow. Drop hit
        // tests, key handling and thread marshalling of the transmission callbacks all use it.
        [Browsable(false)]
        internal RenderWindow RenderWindow { get; private set; }

        // Switches UserInputManager_CaptureChanged between selecting the captured chart client and
        // selecting the raw captured element.
        [Browsable(false)]
        internal bool ShowInternalObjects { get; set; }

        // OnStartDeleting sets this flag before Dispose runs, and nothing in this class clears it.
        [Browsable(false)]
        internal bool ShutDownInProgess { get; private set; }

        // A getter-only auto-property that is never assigned, so it always returns false.
        protected override bool IsCopyValueSupported { get; }

        public override bool IsConnectionAssignmentSupported
        {
            get
            {
                return true;
            }
        }

        // The "XYPlotter" context wraps the base context only while at least one curve exists and
        // one of them is active. Otherwise the base context is returned unchanged.
        public override IKeyboardContext KeyboardContext
        {
            get
            {
                IKeyboardContext keyboardContext = base.KeyboardContext;
                if ((this.ActiveXYPlot.Curves.Curves.Count > 0) && (this.ActiveXYPlot.Curves.ActiveCurve != null))
                {
                    keyboardContext = new KeyboardContextImpl("XYPlotter", keyboardContext);
                }
                return keyboardContext;
            }
        }

        [HelpID(503459891), XYPlotterCategory("XYPlotterInstrumentCategory", 12), XYPlotterDescription("XYPlotter_Description_LayoutSettings"), XYPlotterDisplayName("XYPlotter_DisplayName_LayoutSettings"), SortOrder(50)]
        public LayoutSettings LayoutSettings
        {
            get
            {
                return this.ActiveXYPlot.LayoutSettings;
            }
        }

        // The value is passed straight to the grid, with no range check here. The change
        // notification arrives through Grid_PropertyChanged, as for GridEnabled.
        [SortOrder(60), XYPlotterCategory("XYPlotterInstrumentCategory", 12), XYPlotterDescription("XYPlotter_Description_GridMinorTics"), XYPlotterDisplayName("XYPlotter_DisplayName_GridMinorTics")]
        [HelpID(503460140)]
        public int MinorTics
        {
            get
            {
                return this.ActiveXYPlot.Grid.MinorTics;
            }
            set
            {
                this.ActiveXYPlot.Grid.MinorTics = value;
            }
        }

        // This is the object the property grid shows as the selected element. InitializeChart sets
        // it to the active plot, capture changes and SetSelectedElement update it, and Dispose
        // clears it. Setting it directly calls no OnObjectChanged, while SetSelectedElement does.
        [TypeConverter(typeof(ExpandableObjectConverter)), SortOrder(90), XYPlotterDescription("XYPlotterInstrument_Description_SelectedElement"), XYPlotterDisplayName("XYPlotterInstrument_DisplayName_SelectedElement"), XYPlotterCategory("SelectedElementCategory", 10)]
        [HelpID(503451661)]
        public object SelectedElement { get; set; }

        [SortOrder(110), XYPlotterDescription("TimeCursor_Description"), XYPlotterDisplayName("TimeCursor_DisplayName"), XYPlotterCategory("TimeCursorCategory", 8)]
        [HelpID(503460713)]
        public torneTec.Visualization.Instruments.XYPlotter.TimeCursor TimeCursor
        {
            get
            {
                return this.ActiveXYPlot.TimeCursor;
            }
        }

        // The constructor creates this object and deserialization restores it. OnEndCreating calls
        // its OnEndCreating, and Dispose disposes it and sets it to null.
        [Browsable(false)]
        public ToolStates ToolStates { get; private set; }

        // The getter packs the color into an int, and the setter unpacks it and assigns through
        // the public AxisColor. That way the same-value check and notifications also apply to
        // automation writes.
        int IXYPlotterInstrumentInternal.AxisColor
        {
            get
            {
                return this.AxisColor.ConvertColorToOBGR();
            }
            set
            {
                this.AxisColor = value.ConvertOBGRToColor();
            }
        }

        // Returns DataCursor, which is the active plot's data cursor.
        IXYPlotterCursorInternal IXYPlotterInstrumentInternal.Cursor
        {
            get
            {
                return this.DataCursor;
            }
        }

        IXYPlotterCurvesInternal IXYPlotterInstrumentInternal.Curves
        {
            get
            {
                return this.ActiveXYPlot.Curves;
            }
        }

        IXYPlotterGridInternal IXYPlotterInstrumentInternal.Grid
        {
            get
            {
                return this.ActiveXYPlot.Grid;
            }
        }

        IXYPlotterLayoutSettingsInternal IXYPlotterInstrumentInternal.LayoutSettings
        {
            get
            {
                return this.LayoutSettings;
            }
        }

        IXYPlotterTimeCursorInternal IXYPlotterInstrumentInternal.TimeCursor
        {
            get
            {
                return this.TimeCursor;
            }
        }

        IXYPlotterAxisInternal IXYPlotterInstrumentInternal.XAxis
        {
            get
            {
                return this.ActiveXYPlot.XAxis;
            }
        }

        IXYPlotterAxisInternal IXYPlotterInstrumentInternal.YAxis
        {
            get
            {
                return this.ActiveXYPlot.YAxis;
            }
        }

        IXYPlotterZoomInternal IXYPlotterInstrumentInternal.Zoom
        {
            get
            {
                return this.ActiveXYPlot;
            }
        }

        // True only on the thread whose id OnEndCreating stored. The transmission callbacks use it
        // to decide between running directly and calling RenderWindow.Invoke.
        [Browsable(false)]
        internal bool IsMainThread
        {
            get
            {
                return (Thread.CurrentThread.ManagedThreadId == this.mainThreadId);
            }
        }

        // Starts with a single plot and makes it active. The render window, chart container and
        // all event wiring wait until OnEndCreating.
        public XYPlotterInstrument()
        {
            this.ToolStates = new ToolStates(this);
            this.xyplots.Add(new XYPlot(this));
            this.ActiveXYPlot = this.xyplots[0];
        }

        // Reads the same four keys that GetObjectData writes, and ignores the version value.
        // ActiveXYPlot stays null here until OnDeserialized runs.
        protected XYPlotterInstrument(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.ChartContainer = info.GetValue<ChartContainer>("ChartContainer");
            this.drawingMode = info.GetValue<DrawingModeConstants>("DrawingMode");
            this.xyplots = info.GetValue<List<XYPlot>>("xyPlots");
            this.ToolStates = info.GetValue<ToolStates>("ToolStates");
        }

        // The list is filled only once the whole graph is read, so the first plot is taken here.
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // If the restored list is empty, ActiveXYPlot stays null.
            if (this.xyplots.Count > 0)
            {
                this.ActiveXYPlot = this.xyplots[0];
            }
        }

        // After a search result callback, curves whose X or Y variable belongs to the given
        // variable manager are made active. Both variables must be set, or reading their managers fails.
        public override void HandleSearchResultCallback(Guid variableManagerGuid)
        {
            // The base handles the callback first. Only the active plot's curves are examined, and
            // matching curves are switched on. Curves of other variable managers keep their
            // current Active state, because nothing is ever deactivated here.
            base.HandleSearchResultCallback(variableManagerGuid);
            foreach (Curve curve in this.ActiveXYPlot.Curves)
            {
                if ((curve.XVariable.VariableManager.Guid == variableManagerGuid) || (curve.YVariable.VariableManager.Guid == variableManagerGuid))
                {
                    curve.Active = true;
                }
            }
        }

        // Raised on the main thread by OnDataTransmissionComplete, after the active plot has
        // processed the completion.
        public event OnDataTransmissionDelegate OnChartDataTransmissionComplete;

        // Raised on the main thread by OnDataTransmissionPrepare, after the active plot has
        // prepared.
        public event OnDataTransmissionDelegate OnChartDataTransmissionStarted;

        // The chart is rescaled first, and only then are the container and the plot told that a
        // measurement is running.
        public void AfterMeasurementStarted(object sender)
        {
            this.ActiveXYPlot.RescaleChart();
            this.ChartContainer.OnMeasurementStarted();
            this.ActiveXYPlot.SetMeasurementRunning(true);
        }

        // The reverse of AfterMeasurementStarted, without a rescale.
        public void AfterMeasurementStopped(object sender)
        {
            this.ChartContainer.OnMeasurementStopped();
            this.ActiveXYPlot.SetMeasurementRunning(false);
        }

        // Releases what OnEndCreating and InitializeChart set up. Most steps check for null and
        // clear the reference afterwards, so a repeated call skips those steps.
        public void Dispose()
        {
            if (this.navigatorInfo != null)
            {
                this.navigatorInfo.Dispose();
                this.navigatorInfo = null;
            }
            // ChartContainer is null before OnEndCreating initialized the chart and after a first
            // Dispose.
            if (this.ChartContainer != null)
            {
                this.ChartContainer.UserInputManager.CaptureChanged -= UserInputManager_CaptureChanged;
            }
            // Removes the two handlers that OnEndCreating added. When the manager does not
            // implement IVaVariableAccessManagerEvents, the as-cast gives null and OnEndCreating
            // subscribed nothing either.
            IVaVariableAccessManagerEvents variableAccessManager = this.ConnectionObjectPlotter.VarAccessManager as IVaVariableAccessManagerEvents;
            if (variableAccessManager != null)
            {
                variableAccessManager.OnDataTransmissionPrepare -= OnDataTransmissionPrepare;
                variableAccessManager.OnDataTransmissionComplete -= OnDataTransmissionComplete;
            }
            if (this.ToolStates != null)
            {
                this.ToolStates.Dispose();
                this.ToolStates = null;
            }
            if (this.ActiveXYPlot != null)
            {
                // The grid handler is removed while the grid can still be reached through
                // ActiveXYPlot, that is, before the plot is disposed and the reference set to
                // null.
                if (this.ActiveXYPlot.Grid != null)
                {
                    this.ActiveXYPlot.Grid.PropertyChanged -= Grid_PropertyChanged;
                }
                this.ActiveXYPlot.Dispose();
                this.ActiveXYPlot = null;
            }
            // The chart container is disposed after the plot, and CaptureChanged was unsubscribed
            // at the start of Dispose.
            if (this.ChartContainer != null)
            {
                this.ChartContainer.Dispose();
                this.ChartContainer = null;
            }
            this.SelectedElement = null;
        }

        public override ContextMenuStrip GetContextMenu(Point point)
        {
            // Point is a struct, so Offset changes only this local copy. It shifts the point to
            // the inner extent's origin: with InnerExtent at (5,7), the point (105,57) becomes
            // (100,50). The shifted point is used both for the base menu and for the chart hit
            // test.
            point.Offset(-base.InnerExtent.Location.X, -base.InnerExtent.Location.Y);
            ContextMenuStrip contextMenu = base.GetContextMenu(point);
            ContextMenuStrip elementMenu = this.ChartContainer.UserInputManager.SearchClientTopElement(point)?.GetContextMenu(point);
            // If the chart element under the point supplies its own menu, it is merged into the
            // base menu. If no element is found, or it has no menu, the base menu is returned
            // alone.
            if (elementMenu != null)
            {
                contextMenu = ContextMenuStripMerger.Merge(contextMenu, elementMenu, true);
            }

            return contextMenu;
        }

        public override Cursor GetCursor(Point position, InstrRegionType region)
        {
            // The regions UserValue6 and UserValue7 get a null cursor from this override, and
            // every other region defers to the base.
            if ((region == InstrRegionType.UserValue6) || (region == InstrRegionType.UserValue7))
            {
                return null;
            }
            return base.GetCursor(position, region);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The version number is written for the stream, but the deserialization constructor in
            // this class does not read it. The keys below must stay in line with that constructor.
            info.AddValue("XYPlotterInstrumentVersion", 1);
            info.AddValue("ChartContainer", this.ChartContainer, typeof(ChartContainer));
            info.AddValue("DrawingMode", this.drawingMode, typeof(DrawingModeConstants));
            info.AddValue("xyPlots", this.xyplots, typeof(List<XYPlot>));
            info.AddValue("ToolStates", this.ToolStates, typeof(ToolStates));
        }

        public override IDropTarget GetRelevantDropTarget(DragEventArgs e)
        {
            // DragEventArgs.X and Y are screen coordinates, so they are converted to RenderWindow
            // client coordinates before the hit test. The top element is returned only if it
            // implements IDropTarget, and an inactive instrument offers no drop target at all.
            if (this.IsActive)
            {
                return (this.ChartContainer.UserInputManager.SearchClientTopElement(this.RenderWindow.PointToClient(new Point(e.X, e.Y))) as IDropTarget);
            }
            return null;
        }

        public override bool HandleMouseWheel(Point p)
        {
            // The wheel counts as handled only when the point lies inside ClientPosition.
            return base.ClientPosition.Contains(p);
        }

        public override CommandIDSupportedType IsCommandIDSupported(string commandId)
        {
            // The answer starts from the base. Only when the base reports Support are the seven
            // plotter commands below turned into NotSupportedDisabled. Every other answer, and
            // every other command id, passes through unchanged.
            CommandIDSupportedType type = base.IsCommandIDSupported(commandId);
            if (type == CommandIDSupportedType.Support)
            {
                switch (commandId)
                {
                    case "Visualization.XyPlotter.RemoveCurve":
                    case "Visualization.XyPlotter.EnableCurve":
                    case "Visualization.XyPlotter.ActivateNextCurve":
                    case "Visualization.XyPlotter.PreviousCurve":
                    case "Visualization.XyPlotter.EnableGrid":
                    case "Visualization.XyPlotter.EnableCursor":
                    case "Visualization.XyPlotter.Rescale":
                        type = CommandIDSupportedType.NotSupportedDisabled;
                        break;
                }
            }
            return type;
        }

        public override string ToString()
        {
            return base.Name;
        }

        // Unlike a direct assignment to SelectedElement, this method also raises OnObjectChanged,
        // so listeners refresh.
        internal void SetSelectedElement(object selectedElement)
        {
            this.SelectedElement = selectedElement;
            this.OnObjectChanged();
        }

        internal void ToggleCurveLogging()
        {
            // Requires an active curve, because with none ActiveCurve is null and this line throws
            // NullReferenceException. Starting the log switches the curve icon to the Log
            // resource, which XChartResourceCallBack resolves. Stopping the log lets the curve
            // pick its icon again through UpdateCurveIcon.
            if (!this.ActiveXYPlot.Curves.ActiveCurve.Logger.LoggingEnabled)
            {
                this.ActiveXYPlot.Curves.ActiveCurve.StartLogging();
                this.ActiveXYPlot.Curves.ActiveCurve.IconElement.ResourceIdentifier = "XYPlotter.Properties.Resources.Log";
            }
            else
            {
                this.ActiveXYPlot.Curves.ActiveCurve.StopLogging();
                this.ActiveXYPlot.Curves.ActiveCurve.UpdateCurveIcon();
            }
        }

        protected override IBackground CreateBackground()
        {
            // The active plot's FontAndColorManager serves as the background, so this needs
            // ActiveXYPlot to be set already.
            return this.ActiveXYPlot.FontAndColorManager;
        }

        protected override CaptionCollection CreateCaptionCollection()
        {
            // This instrument supplies no caption collection.
            return null;
        }

        protected override ConnectionObject CreateConnectionObject()
        {
            // Returning a PlotterConnectionObject is what makes the as-cast in
            // ConnectionObjectPlotter succeed.
            return new PlotterConnectionObject(this);
        }

        protected override torneTec.Visualization.Navigator.INavigatorInfo CreateNavigatorInfo()
        {
            // The reference is kept so that Dispose can dispose the navigator info.
            this.navigatorInfo = new XYPlotterNavigatorInfo(this);
            return this.navigatorInfo;
        }

        protected override OpEltCollection CreateOpEltCollection()
        {
            // This instrument supplies no OpElt collection.
            return null;
        }

        // When inactive, the inner area is filled with the disabled background and crossed with
        // two diagonals. The diagonals run inside the border and bevel, by inset. Each line is
        // drawn twice, offset by one pixel in a second color, for an embossed look. For example,
        // border width 2 and bevel 1 give inset = 3.
        protected override void Draw(PaintEventArgs e)
        {
            base.Draw(e);
            if (!this.IsActive)
            {
                Rectangle innerExtent = base.InnerExtent;
                using (SolidBrush brush = new SolidBrush(base.ColorProvider.BackgroundDisabledUnsel))
                {
                    e.Graphics.FillRectangle(brush, innerExtent);
                }
                int inset = this.InstrumentBorder.BevelWidth + this.InstrumentBorder.Width;
                using (Pen leftUpPen = new Pen(base.ColorProvider.ForegroundDisabledLeftUpUnSelected, 1f))
                {
                    using (Pen rightDownPen = new Pen(base.ColorProvider.ForegroundDisabledRightDown, 1f))
                    {
                        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                        // The first pass uses rightDownPen on the rectangle before it is shifted.
                        // One line runs from the top edge at X + inset to the bottom-right point
                        // inset on both axes, and the other runs from the top edge at Right -
                        // inset to the bottom-left point.
                        e.Graphics.DrawLine(rightDownPen, innerExtent.X + inset, innerExtent.Y, innerExtent.Right - inset, innerExtent.Bottom - inset);
                        e.Graphics.DrawLine(rightDownPen, innerExtent.Right - inset, innerExtent.Y, innerExtent.Left + inset, innerExtent.Bottom - inset);
                        // Offset(-1, -1) moves the rectangle one pixel up and to the left. The
                        // leftUpPen pass therefore lands just above and to the left of the first
                        // lines.
                        innerExtent.Offset(-1, -1);
                        e.Graphics.DrawLine(leftUpPen, innerExtent.X + inset, innerExtent.Y, innerExtent.Right - inset, innerExtent.Bottom - inset);
                        e.Graphics.DrawLine(leftUpPen, innerExtent.Right - inset, innerExtent.Y, innerExtent.Left + inset, innerExtent.Bottom - inset);
                    }
                }
            }
        }

        protected override bool HandleCommandMessage(string message)
        {
            // Each recognised command returns true at once. RemoveCurve is the exception: without
            // an active curve, or when VisualizationFeatures.Full is false, it falls through the
            // remaining checks and ends in the base handler.
            bool handled = false;
            if (message != null)
            {
                if (message == "Visualization.XyPlotter.RemoveCurve")
                {
                    if ((this.ActiveXYPlot.Curves.ActiveCurve != null) && VisualizationFeatures.Full)
                    {
                        this.ActiveXYPlot.Curves.DeleteCurve(this.ActiveXYPlot.Curves.ActiveCurve);
                        handled = true;
                        return handled;
                    }
                }
                if (message == "Visualization.XyPlotter.EnableCurve")
                {
                    // With no active curve, nothing is toggled, but the command is still reported
                    // as handled. The grid and cursor commands below follow the same rule.
                    if (this.ActiveXYPlot.Curves.ActiveCurve != null)
                    {
                        this.ActiveXYPlot.Curves.ActiveCurve.Enabled = !this.ActiveXYPlot.Curves.ActiveCurve.Enabled;
                    }
                    handled = true;
                    return handled;
                }
                if (message == "Visualization.XyPlotter.ActivateNextCurve")
                {
                    // SetNextCurveActive and SetPreviousCurveActive run even when no curve exists,
                    // and the command counts as handled either way.
                    this.ActiveXYPlot.Curves.SetNextCurveActive();
                    handled = true;
                    return handled;
                }
                if (message == "Visualization.XyPlotter.PreviousCurve")
                {
                    this.ActiveXYPlot.Curves.SetPreviousCurveActive();
                    handled = true;
                    return handled;
                }
                if (message == "Visualization.XyPlotter.EnableGrid")
                {
                    if (this.ActiveXYPlot.Grid != null)
                    {
                        this.ActiveXYPlot.Grid.Enabled = !this.ActiveXYPlot.Grid.Enabled;
                    }
                    handled = true;
                    return handled;
                }
                if (message == "Visualization.XyPlotter.EnableCursor")
                {
                    if (this.ActiveXYPlot.DataCursor != null)
                    {
                        this.ActiveXYPlot.DataCursor.CursorEnabled = !this.ActiveXYPlot.DataCursor.CursorEnabled;
                    }
                    handled = true;
                    return handled;
                }
                if (message == "Visualization.XyPlotter.Rescale")
                {
                    this.ActiveXYPlot.RescaleChart();
                    handled = true;
                    return handled;
                }
            }
            // Unknown commands, a null message and a RemoveCurve that could not be carried out all
            // end here.
            handled = base.HandleCommandMessage(message);
            return handled;
        }

        protected override void OnActiveStateChanged(object sender, ActiveStateChangedEventArgs e)
        {
            base.OnActiveStateChanged(sender, e);
            foreach (XYPlot plot in this.xyplots)
            {
                // Every plot updates its colors, not only the active one, so inactive plots are
                // not left behind.
                plot.FontAndColorManager.OnActiveStateChanged(sender, e);
            }
            // The ?. chain skips the mouse-cursor setting while the chart container does not yet
            // exist. Mouse-cursor handling is on exactly when the instrument is active.
            if (this.ChartContainer?.UserInputManager != null)
            {
                this.ChartContainer.UserInputManager.HandleMouseCursor = e.IsActive;
            }
        }

        protected override void OnEndCreating()
        {
            base.OnEndCreating();
            // The diagnostics object is created before the render window exists, so it is in place
            // by the time RenderWindow_KeyDown is attached.
            this.plotterDiagnostics = new PlotterDiagnostic(this);
            // The thread id is recorded before the transmission events are subscribed, so
            // IsMainThread already has its reference when the first callback arrives.
            this.mainThreadId = Thread.CurrentThread.ManagedThreadId;
            this.InitializeChart();
            // The plot's own creation step runs while the chart container is locked, and the
            // container is unlocked right after it.
            this.ChartContainer.Lock();
            this.ActiveXYPlot.OnEndCreating();
            this.ChartContainer.Unlock();
            if (this.ActiveXYPlot.Grid != null)
            {
                this.ActiveXYPlot.Grid.PropertyChanged += Grid_PropertyChanged;
            }
            this.chartIsInitialized = true;
            this.ActiveXYPlot.UpdateValues();
            // Subscribes to the transmission events only if the variable access manager implements
            // the events interface. Dispose removes the same two handlers.
            IVaVariableAccessManagerEvents variableAccessManager = this.ConnectionObjectPlotter.VarAccessManager as IVaVariableAccessManagerEvents;
            if (variableAccessManager != null)
            {
                variableAccessManager.OnDataTransmissionPrepare += OnDataTransmissionPrepare;
                variableAccessManager.OnDataTransmissionComplete += OnDataTransmissionComplete;
            }
            this.ToolStates.OnEndCreating();
            this.ConnectionObjectPlotter.OnEndCreating();
            base.ConnectionStateBorder.UpdateVisibility();
            this.ActiveXYPlot.TimeCursor?.OnEndCreating();
            this.RenderWindow.KeyDown += RenderWindow_KeyDown;
            // BeginInvoke queues the invalidate and update on the render window's thread, so they
            // run only after this method and the current message have finished. As a WinForms
            // rule, BeginInvoke needs the window handle to exist.
            this.RenderWindow.BeginInvoke(new Action(this.UpdateRenderWindow));
            // For an instrument that starts inactive, every plot receives the same inactive-state
            // call that OnActiveStateChanged makes on a change.
            if (!this.IsActive)
            {
                foreach (XYPlot plot in this.xyplots)
                {
                    plot.FontAndColorManager.OnActiveStateChanged(this, new ActiveStateChangedEventArgs(false));
                }
            }
            if (this.ChartContainer?.UserInputManager != null)
            {
                this.ChartContainer.UserInputManager.HandleMouseCursor = this.IsActive;
            }
            // Raised last, once the chart, the handlers and the initial state are all in place.
            this.XYPlotterInstrumentCreated?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnStartDeleting()
        {
            // The flag is set before Dispose, so it is already true while disposal runs. The base
            // deletion step comes last.
            this.ShutDownInProgess = true;
            this.Dispose();
            base.OnStartDeleting();
        }

        protected override void OnWindowMessage(Message msg)
        {
            // Only the two mouse messages 0x204 and 0x205 are handled here. The mouse position is
            // made client-relative and then shifted by the instrument position and scroll offset.
            // For example, position (50,20), scroll offset (0,10) and client point (150,80) give
            // (100,70).
            if ((msg.Msg == 0x205) || (msg.Msg == 0x204))
            {
                Point point = base.PointToClient(Control.MousePosition);
                point.Offset(-base.Position.Location.X + base.ScrollOffset.X, -base.Position.Location.Y + base.ScrollOffset.Y);
                if (msg.Msg == 0x205)
                {
                    // For 0x205, the internal menu of an axis or curve is shown at that point.
                    this.ShowInternalContextMenu(point);
                }
                else
                {
                    IChartClient chartClient = this.ChartContainer.UserInputManager.SearchClientTopElement(point);
                    if ((chartClient is Axis) || (chartClient is Curve))
                    {
                        // For 0x204, hitting an axis or curve turns off the container's own
                        // context menu. MenuStrip_Closed turns it back on once the internal menu
                        // closes.
                        base.InstrumentContainer.AllowContextMenu = false;
                    }
                }
            }
            // The base always receives the message, including the two handled above.
            base.OnWindowMessage(msg);
        }

        // Raised only at the end of OnEndCreating, once all wiring is done.
        public event System.EventHandler<System.EventArgs> XYPlotterInstrumentCreated;


        protected override void PerformInvalidation()
        {
            base.PerformInvalidation();
            if (!this.IsActive)
            {
                // Draw paints the inactive cross over the whole inner area, so an inactive
                // instrument is also invalidated in full.
                base.Invalidate();
            }
        }

        protected override InstrRegionType QueryHitPointExInternal(Point point)
        {
            // An inactive instrument reports Border wherever it is hit. When active, the point is
            // marked UserValue1 if the input manager's current top-level element is a Curve, and
            // otherwise the base result stands.
            InstrRegionType type = base.QueryHitPointExInternal(point);
            if (this.IsActive)
            {
                if (this.ChartContainer?.UserInputManager.GetClientTopLevelElement() is Curve)
                {
                    type = InstrRegionType.UserValue1;
                }
            }
            else
            {
                type = InstrRegionType.Border;
            }
            return type;
        }

        protected override Rectangle SetExtent(Rectangle extentRect)
        {
            // The plot receives the rectangle that the base returns, not the one that was
            // requested. The ?. lets this run while no plot is set.
            Rectangle rectangle = base.SetExtent(extentRect);
            this.ActiveXYPlot?.SetExtent(rectangle);
            if (!this.IsActive)
            {
                base.Invalidate();
            }
            return rectangle;
        }

        private void Grid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Translates the grid's property names into this class's names, so the property grid
            // refreshes GridEnabled and MinorTics. Every other grid property is ignored.
            if (e.PropertyName == "Enabled")
            {
                this.OnPropertyChanged("GridEnabled");
            }
            else if (e.PropertyName == "MinorTics")
            {
                this.OnPropertyChanged("MinorTics");
            }
        }

        private void InitializeChart()
        {
            // The flag starts as true and becomes false only when no deserialized container exists
            // and a new one must be created.
            this.CreatedFromDeserialization = true;
            this.RenderWindow = new RenderWindow();
            base.ChildWindow = this.RenderWindow;
            if (this.ChartContainer == null)
            {
                this.ChartContainer = new ChartContainer();
                // Main-thread rendering is forced here only for a newly created container. A
                // restored container is not changed by this line.
                this.ChartContainer.ForceMainThreadRendering = true;
                this.CreatedFromDeserialization = false;
            }
            this.RenderWindow.ChartContainer = this.ChartContainer;
            this.ChartContainer.Lock();
            // The resource callback is set before Initialize, inside the lock, so resources
            // requested during initialisation go through XChartResourceCallBack.
            this.ChartContainer.ResourceCallback = XChartResourceCallBack;
            this.ChartContainer.Initialize(this.RenderWindow, this.drawingMode);
            this.ChartContainer.Unlock();
            // The active plot is the first selected element, before any capture change replaces
            // it.
            this.SelectedElement = this.ActiveXYPlot;
            this.ChartContainer.UserInputManager.CaptureChanged += UserInputManager_CaptureChanged;
            // Registers this instrument as the container's IChartDataTransmission provider, whose
            // events the transmission callbacks raise.
            this.ChartContainer.DataTransmissionProvider = this;
        }

        private void MenuStrip_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Turns the container context menu back on after OnWindowMessage turned it off for an
            // axis or curve hit.
            base.InstrumentContainer.AllowContextMenu = true;
        }

        private void OnDataTransmissionComplete()
        {
            // The variable access manager may call this from another thread. RenderWindow.Invoke
            // then runs it again synchronously on the render window's thread and blocks the caller
            // until that finishes. On the main thread, the plot is updated first and the
            // subscribers are notified after it.
            if (!this.IsMainThread)
            {
                this.RenderWindow.Invoke(new Action(this.OnDataTransmissionComplete));
            }
            else
            {
                this.ActiveXYPlot.OnDataTransmissionComplete();
                if (this.OnChartDataTransmissionComplete != null)
                {
                    this.OnChartDataTransmissionComplete();
                }
            }
        }

        private void OnDataTransmissionPrepare()
        {
            // The same thread rule as OnDataTransmissionComplete. The plot prepares before
            // OnChartDataTransmissionStarted is raised.
            if (!this.IsMainThread)
            {
                this.RenderWindow.Invoke(new Action(this.OnDataTransmissionPrepare));
            }
            else
            {
                this.ActiveXYPlot.OnDataTransmissionPrepare();
                if (this.OnChartDataTransmissionStarted != null)
                {
                    this.OnChartDataTransmissionStarted();
                }
            }
        }

        private void RenderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            this.plotterDiagnostics?.KeyDown(e);
        }

        private void ShowInternalContextMenu(Point point)
        {
            // The hit test uses the chart-relative point. The menu itself is placed at
            // base.PointToClient of the current mouse position, on the container window. Only axes
            // and curves get this menu, and every other element shows nothing here.
            IChartClient chartClient = this.ChartContainer.UserInputManager.SearchClientTopElement(point);
            if ((chartClient is Axis) || (chartClient is Curve))
            {
                ContextMenuStrip menuStrip = chartClient.GetContextMenu(point);
                // A Closed handler is attached to each menu that is shown, so that
                // MenuStrip_Closed can turn the container menu back on.
                menuStrip.Closed += MenuStrip_Closed;
                menuStrip.Show((Control)base.InstrumentContainer.ContainerWindow, base.PointToClient(Control.MousePosition));
            }
        }

        private void UpdateRenderWindow()
        {
            // Invalidate followed by Update forces an immediate, synchronous repaint of the render
            // window.
            this.RenderWindow.Invalidate();
            this.RenderWindow.Update();
        }

        private void UserInputManager_CaptureChanged(torneTec.Visualization.Instruments.XChart.IUserInteraction capturedElement)
        {
            // A null capture is ignored, so the selection stays as it was.
            if (capturedElement != null)
            {
                IChartClient chartClient = capturedElement.ChartClient;
                // In normal mode, a chart client that differs from the current selection becomes
                // the new selection.
                if ((chartClient != null) && !this.ShowInternalObjects)
                {
                    if (!object.ReferenceEquals(chartClient, this.SelectedElement))
                    {
                        this.SelectedElement = chartClient;
                        // A Toolbar capture selects the data cursor of the plot's chart container
                        // instead of the toolbar itself.
                        if (chartClient is Toolbar)
                        {
                            this.SelectedElement = this.ActiveXYPlot.PlotChartContainer.DataCursor;
                        }
                        // Selecting an XYPlot does not raise OnObjectChanged, while every other
                        // client type does.
                        if (!(chartClient is XYPlot))
                        {
                            this.OnObjectChanged();
                        }
                    }
                }
                else if (this.ShowInternalObjects && !object.ReferenceEquals(this.SelectedElement, capturedElement))
                {
                    // In internal-objects mode the raw captured element is selected. An icon
                    // element with a client selects that client's ChartSignal instead. This
                    // assumes the client is a Curve, because any other type makes the cast throw
                    // InvalidCastException.
                    if ((capturedElement is torneTec.Visualization.Instruments.XChart.IconElement) && (chartClient != null))
                    {
                        this.SelectedElement = ((Curve)chartClient).ChartSignal;
                    }
                    else
                    {
                        this.SelectedElement = capturedElement;
                    }
                    this.OnObjectChanged();
                }
            }
        }

        private Bitmap XChartResourceCallBack(ref string resourceIdentifier)
        {
            Bitmap bitmap = null;
            // Known identifiers map to embedded bitmaps and return at once. Any other identifier,
            // including null, goes on to be treated as a file path.
            if (resourceIdentifier != null)
            {
                if (resourceIdentifier == "XYPlotter.Properties.Resources.caution")
                {
                    return Resources.caution;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.XYSymbolEmpty")
                {
                    return Resources.XYSymbolEmpty;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.XYSymbolYNotDefined")
                {
                    return Resources.XYSymbolYNotDefined;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.XYSymbolXNotDefined")
                {
                    return Resources.XYSymbolXNotDefined;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.XYSymbolAllDefined")
                {
                    return Resources.XYSymbolAllDefined;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.XYSymbolAllDefinedDeaktive")
                {
                    return Resources.XYSymbolAllDefinedDeaktive;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.Log")
                {
                    return Resources.Log;
                }
                if (resourceIdentifier == "XYPlotter.Properties.Resources.TimeCursorIcon")
                {
                    return Resources.TimeCursorIcon;
                }
            }
            if (bitmap == null)
            {
                // resourceIdentifier is passed by ref, so the path checked next is whatever
                // Register leaves in it. Because the callback's own parameter is ref, that value
                // also reaches the caller.
                InstrumentRelatedFileManagerAccess.Register(ref resourceIdentifier, base.InstrumentContainer.GetClient());
                // A missing or empty file yields null. Image.FromFile keeps the file open until
                // the image is disposed, as GDI+ does.
                if (File.Exists(resourceIdentifier) && (new FileInfo(resourceIdentifier).Length > 0L))
                {
                    bitmap = (Bitmap)Image.FromFile(resourceIdentifier);
                }
            }
            return bitmap;
        }
    }
}
