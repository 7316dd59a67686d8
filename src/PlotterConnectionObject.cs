using torneTec.Runtime.InteropServices;
using torneTec.Common;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Instruments.Messages;
using torneTec.Visualization;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.PropertyGrid;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization;
using torneTec.Visualization.Instruments.XChart;
using System.Linq;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Provides a XYPlotter specific implementation of <see cref="ConnectionObject" />.
    /// </summary>
    [Serializable()]
    public class PlotterConnectionObject : ConnectionObject, IAutomationMainVariableSupport
    {
        #region Fields

        /// <summary>
        /// Holds variables handed over before the chart was initialized; OnEndCreating connects
        /// them and clears this field, so it is non-null only while a connection is pending.
        /// </summary>
        private IVaVariableInfos bufferedVariableInfos;
        private XYPlotterInstrument instrument;
        /// <summary>
        /// Remembers the drop target that was current when the context menu was filled, because the
        /// menu click comes later and VariableDropTarget may have changed by then.
        /// </summary>
        private IVariableDropTarget bufferedVariableDropTarget;
        private readonly object lockObj = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the <see cref="PlotterConnectionObject" /> class.
        /// </summary>
        /// <param name="owner">The owner must be of type <see cref="XYPlotterInstrument" />.</param>
        public PlotterConnectionObject(XYPlotterInstrument owner)
            : base(owner)
        {
            // Kept as the concrete plotter type so curves can be reached without casting Owner
            // each time.
            this.instrument = owner;
        }

        /// <summary>
        /// Deserialization constructor used to restore this object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo" /> object for this serialization.</param>
        /// <param name="context">The <see cref="StreamingContext" /> for this serialization.</param>
        protected PlotterConnectionObject(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData; renaming either side breaks
            // restoring saved objects.
            this.instrument = info.GetValue<XYPlotterInstrument>("PlotterConnectionObject");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <see cref="CurveManager"/> from chart.
        /// </summary>
        /// <value>
        /// The <see cref="CurveManager"/>.
        /// </value>
        public CurveManager CurveManager
        {
            get
            {
                // Returns null when there is no instrument or no active plot, for example after
                // Dispose has cleared the instrument, so callers must check the result.
                if (this.instrument?.ActiveXYPlot is not null)
                {
                    return this.instrument.ActiveXYPlot.Curves;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the variable drop target (overrides the <see cref="ConnectionObject.VariableDropTarget" /> property).
        /// </summary>
        /// <value>
        /// The variable drop target.
        /// </value>
        public new IVariableDropTarget VariableDropTarget { get; set; }

        /// <summary>
        /// Gets the variable access type of this connection target.
        /// </summary>
        /// <value>
        /// The variable access type.
        /// </value>
        protected override VaVariableAccessType VarAccessType
        {
            get
            {
                return VaVariableAccessType.Vatio;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Connects the specified variable as main variable.
        /// </summary>
        /// <param name="variable">The variable to connect. Can be <see langword="null" />.</param>
        /// <param name="variableManagerBase">The variable manager base.</param>
        public override void ConnectAsMainVariable(IVaVariableInfo variable, VariableManagerBase variableManagerBase)
        {
            // A null variable passes through to the else branch and clears the main connection, as
            // long as VariableIsSupported accepts null.
            if (this.VariableIsSupported(variable) && (variableManagerBase != null))
            {
                if (variable != null)
                {
                    IVaVariableAccessor varAccessor = this.VarAccessManager.GetVariableAccessor(variable, this.VarAccessType);

                    variableManagerBase.SetMainConnection(varAccessor);
                }
                else
                {
                    variableManagerBase.SetMainConnection(null);
                }

                ((InstrumentCore)this.Owner).Invalidate();
            }
        }

        /// <summary>
        /// Connects the specified variables with this measurement connection target.
        /// </summary>
        /// <param name="variables">The variables.</param>
        public override void ConnectWithVariables(IVaVariableInfos variables)
        {
            if (variables != null)
            {
                // Before the chart is ready the curves cannot be connected, so the variables are
                // copied into a buffer and connected in OnEndCreating.
                if (this.instrument.ChartIsInitialized)
                {
                    this.instrument.ActiveXYPlot.Curves.ConnectCurve(CurveConnectSource.Chart , variables);
                }
                else
                {
                    //Store curves to buffer until chart is ready
                    this.bufferedVariableInfos = (IVaVariableInfos)this.VarAccessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
                    // Only the last call before initialization is kept, because each call replaces
                    // the buffer instead of appending to it.
                    if (this.bufferedVariableInfos != null)
                    {
                        foreach (IVaVariableInfo variableInfo in variables)
                        {
                            this.bufferedVariableInfos.Add(variableInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the and initialize variable manager.
        /// </summary>
        /// <returns></returns>
        public VariableManagerPlotter CreateAndInitializeVariableManager()
        {
            VariableManagerPlotter varManager = new VariableManagerPlotter();

            // A new manager cannot be used until it is initialized with the same providers and
            // owner that this connection object uses.
            varManager.Initialize(this.ClientComponentAccessProvider, this.OwningInstrumentsAttributes, this.GlobalDisplayFormat, this.Owner);

            return varManager;
        }

        /// <summary>
        /// Exports the connections.
        /// </summary>
        /// <param name="writeWithUnconnectedObjects">
        /// Allows the connection manager to write also unconnected objects. This depends on the specific implementation of the instrument.
        /// </param>
        /// <returns>A list of <see cref="ConnectionInfo" /> instances.</returns>
        public override List<ConnectionInfo> ExportConnections(bool writeWithUnconnectedObjects)
        {
            List<ConnectionInfo> infos = new List<ConnectionInfo>();

            if (this.instrument?.ActiveXYPlot is not null)
            {
                List<Curve> curves = this.instrument.ActiveXYPlot.Curves.Curves;
                if (curves != null)
                {
                    for (int curveCounter = 0; curveCounter < curves.Count; curveCounter++)
                    {
                        Curve curve = curves[curveCounter];

                        // Keys have the form ["Curve" + index, "XVariable"], e.g. ["Curve2",
                        // "YVariable"]. ImportConnectionsKeyBased parses this exact form, so the
                        // two formats must change together.
                        if ((curve.XVariable != null) && (curve.XVariable.VariableManager != null))
                        {
                            IVaVariableInfo mainVarInfo = curve.XVariable.VariableManager.MainVariable.GetVariableInfo();

                            // The index is written with the invariant culture so that keys read
                            // back the same way on any system locale.
                            List<string> key = new List<string> { "Curve" + curveCounter.ToString(CultureInfo.InvariantCulture), "XVariable" };

                            ConnectionInfo connInfo = new ConnectionInfo(mainVarInfo, key, null);

                            // When writeWithUnconnectedObjects is true, entries with a null
                            // MainVariable are still exported, so a key-based import keeps the
                            // curve slots in place.
                            if (writeWithUnconnectedObjects)
                            {
                                infos.Add(connInfo);
                            }
                            else
                            {
                                if (connInfo.MainVariable != null)
                                {
                                    infos.Add(connInfo);
                                }
                            }
                        }

                        if ((curve.YVariable != null) && (curve.YVariable.VariableManager != null))
                        {
                            IVaVariableInfo mainVarInfo = curve.YVariable.VariableManager.MainVariable.GetVariableInfo();

                            List<string> key = new List<string> { "Curve" + curveCounter.ToString(CultureInfo.InvariantCulture), "YVariable" };

                            ConnectionInfo connInfo = new ConnectionInfo(mainVarInfo, key, null);

                            if (writeWithUnconnectedObjects)
                            {
                                infos.Add(connInfo);
                            }
                            else
                            {
                                if (connInfo.MainVariable != null)
                                {
                                    infos.Add(connInfo);
                                }
                            }
                        }
                    }
                }
            }

            return infos;
        }

        /// <summary>
        /// Populates the specified <see cref="SerializationInfo" />
        /// with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info"> The <see cref="SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The version number lets a later deserialization tell which format wrote this object.
            info.AddValue("ConnectionObjectXYPlotterVersion", 1, typeof(int));
            info.AddValue("PlotterConnectionObject", this.instrument, typeof(XYPlotterInstrument));
        }

        /// <summary>
        /// Imports the connections.
        /// </summary>
        /// <param name="connectionInfos">A list of <see cref="ConnectionInfo" /> instances.</param>
        /// <param name="importType">
        /// A <see cref="ConnectionImportType" /> object that specifies whether a key-based or dynamic import is required.
        /// </param>
        /// <param name="keepInvalidConnections">If set to true invalid connection will be kept.</param>
        public override void ImportConnections(List<ConnectionInfo> connectionInfos, ConnectionImportType importType, bool keepInvalidConnections)
        {
            // Connecting is permitted while the import runs and then blocked again, also when an
            // import throws.
            this.IgnoreConnectingAllowed = true;

            try
            {
                if (importType == ConnectionImportType.Dynamic)
                {
                    ImportConnectionsDynamic(connectionInfos, keepInvalidConnections);
                }
                else if (importType == ConnectionImportType.KeyBased)
                {
                    ImportConnectionsKeyBased(connectionInfos, keepInvalidConnections);
                }
            }
            finally
            {
                this.IgnoreConnectingAllowed = false;
            }
        }

        /// <summary>
        /// Determines whether this connection target object is sufficient connected.
        /// </summary>
        /// <returns><see langword="true" /> if this instance is sufficient connected.</returns>
        public override bool IsSufficientConnected()
        {
            bool isSufficientConnected = false;

            // An instrument with no curves is never counted as sufficiently connected, and a
            // single incomplete curve makes the result false.
            if (this.instrument.ActiveXYPlot.Curves.Curves.Count > 0)
            {
                isSufficientConnected = true;
                foreach (Curve curve in this.instrument.ActiveXYPlot.Curves.Curves)
                {
                    if (!curve.CompleteConnected)
                    {
                        isSufficientConnected = false;
                        break;
                    }
                }
            }

            return isSufficientConnected;
        }

        /// <summary>
        /// Loads the connections.
        /// </summary>
        public override void LoadConnections()
        {
            base.LoadConnections();

            // Every curve's X and Y managers must be initialized before they load, so that they
            // have the providers needed to resolve their saved connections.
            foreach (Curve curve in this.instrument.ActiveXYPlot.Curves.Curves)
            {
                curve.XVariable.VariableManager.Initialize(this.ClientComponentAccessProvider, this.OwningInstrumentsAttributes, this.GlobalDisplayFormat, this.Owner);
                curve.XVariable.VariableManager.LoadConnections();
                curve.YVariable.VariableManager.Initialize(this.ClientComponentAccessProvider, this.OwningInstrumentsAttributes, this.GlobalDisplayFormat, this.Owner);
                curve.YVariable.VariableManager.LoadConnections();
            }
        }

        /// <summary>
        /// Called when the element sink has ended new creating operation.
        /// </summary>
        public void OnEndCreating()
        {
            //check if signal was added in between
            if (this.bufferedVariableInfos != null)
            {
                // The buffer is cleared after use so the same variables are not connected again on
                // a later creation.
                this.instrument.ActiveXYPlot.Curves.ConnectCurve(CurveConnectSource.Chart , this.bufferedVariableInfos);
                this.bufferedVariableInfos = null;
            }
        }

        /// <summary>
        /// Saves the connections.
        /// </summary>
        public override void SaveConnections()
        {
            base.SaveConnections();

            foreach (Curve curve in this.instrument.ActiveXYPlot.Curves.Curves)
            {
                curve.XVariable.VariableManager.SaveConnections();
                curve.YVariable.VariableManager.SaveConnections();
            }
        }

        /// <summary>
        /// Determines whether the specified variables are supported.
        /// </summary>
        /// <param name="variables">The variables.</param>
        /// <returns>
        ///   <see langword="true" /> if the specified variables are supported; otherwise, <see langword="false" />.
        /// </returns>
        public override bool VariablesAreSupported(IVaVariableInfos variables)
        {
            bool isSupported = base.VariablesAreSupported(variables);

            //special checks for XYPlotter
            foreach (IVaVariableInfo varInfo in variables)
            {
                // Device variables with more than one dimension are rejected, even if the base
                // check allowed them. A null Dimensions value does not reject the variable.
                if ((varInfo != null) && (varInfo.VariableCharacteristics == VaVariableCharacteristicsConstants.Vaoo_Device) &&
                    (varInfo.Dimensions != null) && (varInfo.Dimensions.Count != 1))
                {
                    isSupported = false;
                    break;
                }
            }

            return isSupported;
        }

        /// <summary>
        /// Connects variables as main variable which have to be supported by the target.
        /// </summary>
        /// <param name="var">The variable which has to be connected.</param>
        /// <param name="varManager">The variable manager where the variable should be connected to.</param>
        void IAutomationMainVariableSupport.ConnectMainVariable(object var, VariableManagerBase varManager)
        {
            IVaVariableInfo varInfo = this.GetVariableInfoForAutomationObject(var);

            //check if variable is supported
            CheckVariableForAutomation(var, varManager);

            //is main variable connected
            bool disConnecting = varManager.IsConnected;
            // A null varInfo means disconnecting only. When a connected manager gets a new
            // variable, both the Exchanging and the Creating notifications are raised.
            bool connecting = !(varInfo is null);

            //for automation mainvariable we only support compatible connections
            if (disConnecting)
            {
                this.OnStartConnectionModification(ConnectionModificationType.Exchanging);
            }
            if (connecting)
            {
                this.OnStartConnectionModification(ConnectionModificationType.Creating);
            }

            // The finally block ensures every start notification gets its matching end
            // notification, even when connecting throws.
            try
            {
                this.ConnectAsMainVariable(varInfo, varManager);
            }
            finally
            {
                if (disConnecting)
                {
                    this.OnEndConnectionModification(ConnectionModificationType.Exchanging);
                }
                if (connecting)
                {
                    this.OnEndConnectionModification(ConnectionModificationType.Creating);
                }
            }
        }

        /// <summary>
        /// Connects the specified variables.
        /// </summary>
        /// <param name="keyState">The state of the <b>CTRL</b>, <b>SHIFT</b>, and <b>ALT</b> keys and of the <b>mouse buttons</b>.</param>
        /// <param name="x">The x-coordinate of the drop.</param>
        /// <param name="y">The y-coordinate of the drop.</param>
        /// <param name="variables">The variables.</param>
        /// <returns></returns>
        protected override DragDropEffects ConnectWithVariables(int keyState, int x, int y, IVaVariableInfos variables)
        {
            DragDropEffects dropResult = DragDropEffects.None;

            // Without a drop target the drop is refused with None.
            if (this.VariableDropTarget != null)
            {
                dropResult = this.VariableDropTarget.ConnectWithVariables(keyState, x, y, variables);
            }

            return dropResult;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The lock and the Disposed check make repeated or concurrent Dispose calls release
            // things only once.
            lock (this.lockObj)
            {
                if (this.Disposed)
                {
                    return;
                }

                if (disposing)
                {
                    this.VariableDropTarget = null;
                    this.instrument = null;
                }

                // Call Dispose on your base class.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Fills the <see cref="ContextMenuStrip" /> with this connection target specific menu items.
        /// </summary>
        /// <param name="toFill">The <see cref="ContextMenuStrip" />.</param>
        /// <param name="point">The mouse position.</param>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        protected override void FillContextMenu(ref ContextMenuStrip toFill, Point point, DragEventArgs e)
        {
            // Setting the effect to Link here tells the drag source that the drop is accepted as a
            // connection.
            e.Effect = DragDropEffects.Link;
            ToolStripMenuItem connectVariables = new ToolStripMenuItem("Connect Variables");
            connectVariables.Enabled = this.instrument.IsActive;
            connectVariables.Click += this.MenuConnectVariables_Click;

            if (this.IsClipboardSupported(e))
            {
                // The menu item's Tag carries the dragged variables to MenuConnectVariables_Click.
                // When the clipboard format is not supported, the Tag stays null and the click
                // does nothing.
                connectVariables.Tag = this.VarAccessManager.GetVariableDataObject(
                    (System.Runtime.InteropServices.ComTypes.IDataObject)e.Data).VariableInfos;
            }

            toFill.Items.Add(connectVariables);
            this.bufferedVariableDropTarget = this.VariableDropTarget;
        }

        /// <summary>
        /// Gets all variable managers.
        /// </summary>
        /// <returns></returns>
        protected override VariableManagerCollection GetAllVariableManagers()
        {
            VariableManagerCollection varManagerColl = new VariableManagerCollection();

            foreach (Curve curve in this.instrument.ActiveXYPlot.Curves.Curves)
            {
                varManagerColl.Add(curve.XVariable.VariableManager);
                varManagerColl.Add(curve.YVariable.VariableManager);
            }

            return varManagerColl;
        }

        /// <summary>
        /// Gets the selected variable managers.
        /// </summary>
        /// <returns></returns>
        protected override VariableManagerCollection GetSelectedVariableManagers()
        {
            VariableManagerCollection varManagerColl = new VariableManagerCollection();

            if (this.instrument.ActiveXYPlot.Curves.ActiveCurve != null)
            {
                varManagerColl.Add(this.instrument.ActiveXYPlot.Curves.ActiveCurve.XVariable.VariableManager);
                varManagerColl.Add(this.instrument.ActiveXYPlot.Curves.ActiveCurve.YVariable.VariableManager);
            }

            return varManagerColl;
        }

        /// <summary>
        /// Highlights the regions where a specific variable can be connected.
        /// </summary>
        /// <param name="keyState">State of the key.</param>
        /// <param name="xCoord">The x coordinate.</param>
        /// <param name="yCoord">The y coordinate.</param>
        /// <param name="variables">The variables.</param>
        protected override void HighlightSensitiveRegions(int keyState, int xCoord, int yCoord, IVaVariableInfos variables)
        {
            //nothing to highlight
        }

        /// <summary>
        /// Indicates whether this connection object supports additional write connections.
        /// </summary>
        /// <returns>
        ///   <see langword="true" /> if this instance supports additional write connections; otherwise, <see langword="false" />.
        /// </returns>
        protected override bool SupportsAdditionalWriteConnections()
        {
            return false;
        }

        /// <summary>
        /// Imports the connections dynamic.
        /// </summary>
        /// <param name="connectionInfos">The connection infos.</param>
        /// <param name="keepInvalidConnections">if set to <see langword="true"/> [keep invalid connections].</param>
        private void ImportConnectionsDynamic(List<ConnectionInfo> connectionInfos, bool keepInvalidConnections)
        {
            if (connectionInfos == null)
            {
                return;
            }
            if (this.CurveManager == null)
            {
                return;
            }

            // With keepInvalidConnections set, curves that have an invalid X or Y connection are
            // kept and only fully valid curves are deleted. Otherwise every connection is dropped.
            if (keepInvalidConnections)
            {
                //remove all existing connections from CurveManager first
                for (int i = this.CurveManager.Curves.Count - 1; i >= 0; i--)
                {
                    Curve curve = this.CurveManager.Curves[i];

                    //remove curve
                    if (!curve.XVariable.IsConnectionInvalid && !curve.YVariable.IsConnectionInvalid)
                    {
                        curve.Delete();
                    }
                }
            }
            else
            {
                this.DisconnectVariables();
            }

            //done this ways to keep the import at runtime
            int curveIndex = -1;
            int verifiedCurveCounter = 0;

            //import of curves at runtime 
            foreach (ConnectionInfo connectionInfo in connectionInfos)
            {
                if (connectionInfo != null)
                {
                    // An unsupported variable only raises a warning and is still placed on a
                    // curve, so the pairing by order stays aligned and the later trimming step
                    // stays correct.
                    if (!this.VariableIsSupported(connectionInfo.MainVariable))
                    {
                        // This cast assumes every unsupported MainVariable is a device variable.
                        // Any other type throws here.
                        IVaDeviceVariableInfo deviceVarInfo = (IVaDeviceVariableInfo)connectionInfo.MainVariable;
                        MessageHandler.Instance.SubmitMessage(new WarningConnectionImportFailed(((InstrumentCore)this.Owner).Name, deviceVarInfo.Path));
                        //do not continue here in order to remove the unused, invalid curves
                    }

                    List<string> key = connectionInfo.Key;

                    if ((key == null) || (key.Count != 2) || ((key[1] != "XVariable") && (key[1] != "YVariable")))
                    {
                        MessageHandler.Instance.SubmitMessage(new WarningConnectionImportWrongParameters(((InstrumentCore)this.Owner).Name));
                    }
                    else
                    {
                        string xyVarName = key[1];

                        Curve curve;

                        switch (xyVarName)
                        {
                            // Each X entry starts the next curve and adds one when the list is too
                            // short. For example, with 2 curves and the order X,Y,X,Y,X, the third
                            // X adds curve 2.
                            case "XVariable":
                                curveIndex++;

                                if (curveIndex >= this.CurveManager.Curves.Count)
                                {
                                    curve = this.CurveManager.AddCurve();
                                }
                                else
                                {
                                    curve = this.CurveManager.Curves[curveIndex];
                                }

                                //if keep invalid connections
                                if (keepInvalidConnections)
                                {
                                    //check for invalid curve
                                    while (curve.XVariable.IsConnectionInvalid || curve.YVariable.IsConnectionInvalid)
                                    {
                                        //increment curve index
                                        curveIndex++;

                                        //add curve if required or get next existing curve
                                        curve = (curveIndex < this.CurveManager.Curves.Count)
                                                    ? this.CurveManager.Curves[curveIndex]
                                                    : this.CurveManager.AddCurve();
                                    }

                                    //if variable is not supported for current curve
                                    if (!curve.XVariable.VariableManager.VariableIsSupported(connectionInfo.MainVariable))
                                    {
                                        //finally we could not import this variable on dynamic way, ignore import of
                                        //  this signal
                                        curveIndex--;

                                        continue;
                                    }
                                }

                                //connect the variable to X signal
                                curve.XVariable.Connect(connectionInfo.MainVariable);
                                break;
                            case "YVariable":
                                // A Y that follows its own X goes to that curve. A Y with no X
                                // before it moves to the next curve instead. For example, the
                                // order Y,Y fills curves 0 and 1 with Y only.
                                bool yStartsCurve = curveIndex < verifiedCurveCounter;
                                if (curveIndex >= verifiedCurveCounter)
                                {
                                    verifiedCurveCounter = curveIndex;
                                }
                                else
                                {
                                    curveIndex++;
                                }

                                //get the curve
                                curve = (curveIndex < this.CurveManager.Curves.Count)
                                    ? this.CurveManager.Curves[curveIndex]
                                    : this.CurveManager.AddCurve();

                                if (keepInvalidConnections)
                                {
                                    //check for invalid curve
                                    while (curve.XVariable.IsConnectionInvalid || curve.YVariable.IsConnectionInvalid)
                                    {
                                        //increment curve index
                                        curveIndex++;

                                        //add curve if required or get next existing curve
                                        curve = (curveIndex < this.CurveManager.Curves.Count)
                                                    ? this.CurveManager.Curves[curveIndex]
                                                    : this.CurveManager.AddCurve();
                                    }

                                    //if variable is not supported for current curve
                                    if (!curve.YVariable.VariableManager.VariableIsSupported(connectionInfo.MainVariable))
                                    {
                                        //finally we could not import this variable on dynamic way, ignore import of
                                        //  this signal; only a Y that started a curve gives it back
                                        if (yStartsCurve) curveIndex--;

                                        continue;
                                    }
                                }

                                curve.YVariable.Connect(connectionInfo.MainVariable);
                                verifiedCurveCounter++;
                                break;
                        }
                    }
                }
            }

            //remove curves, if too much
            if (curveIndex + 1 < this.CurveManager.Curves.Count)
            {
                for (int i = this.CurveManager.Curves.Count - 1; i >= curveIndex + 1; i--)
                {
                    Curve curve = this.CurveManager.Curves[i];

                    //remove curve
                    if (keepInvalidConnections)
                    {
                        if (!curve.XVariable.IsConnectionInvalid && !curve.YVariable.IsConnectionInvalid)
                        {
                            this.CurveManager.DeleteCurve(curve);
                        }
                    }
                    else
                    {
                        this.CurveManager.DeleteCurve(curve);
                    }
                }
            }
        }

        /// <summary>
        /// Imports the connections key based.
        /// </summary>
        /// <param name="connectionInfos">The connection infos.</param>
        /// <param name="keepInvalidConnections">if set to <see langword="true"/> [keep invalid connections].</param>
        private void ImportConnectionsKeyBased(List<ConnectionInfo> connectionInfos, bool keepInvalidConnections)
        {
            if (connectionInfos == null)
            {
                return;
            }

            //import of traces at design & runtime
            foreach (ConnectionInfo connectionInfo in connectionInfos)
            {
                if (connectionInfo != null)
                {
                    if (!this.VariableIsSupported(connectionInfo.MainVariable))
                    {
                        IVaDeviceVariableInfo deviceVarInfo = (IVaDeviceVariableInfo)connectionInfo.MainVariable;
                        MessageHandler.Instance.SubmitMessage(new WarningConnectionImportFailed(((InstrumentCore)this.Owner).Name, deviceVarInfo.Path));
                        // Unlike the dynamic import, unsupported variables are skipped here,
                        // because their positions come from the key and not from the order of
                        // entries.
                        continue;
                    }

                    List<string> key = connectionInfo.Key;

                    if ((key == null) || (key.Count != 2) || !connectionInfo.Key[0].Contains("Curve") || ((connectionInfo.Key[1] != "XVariable") && (connectionInfo.Key[1] != "YVariable")))
                    {
                        MessageHandler.Instance.SubmitMessage(new WarningConnectionImportWrongParameters(((InstrumentCore)this.Owner).Name));
                    }
                    else
                    {
                        // Splitting "Curve3" on "Curve" gives "3". A key such as "Curve" with no
                        // number gives no parts and is reported as wrong parameters.
                        string[] keyParts = connectionInfo.Key[0].Split(new string[] { "Curve" }, StringSplitOptions.RemoveEmptyEntries);
                        if ((keyParts.Length != 0) && int.TryParse(keyParts[0], out int curveIndex))
                        {
                            // Key-based import never adds curves. Any index beyond the existing
                            // curves, including a negative one, is reported and the entry is
                            // ignored.
                            if (this.CurveManager.Curves.Count > curveIndex)
                            {
                                Curve curve = this.CurveManager.Curves[curveIndex];

                                switch (connectionInfo.Key[1])
                                {
                                    case "XVariable":
                                        // A curve slot with an invalid connection is not
                                        // overwritten when keepInvalidConnections is set.
                                        if (!keepInvalidConnections || !curve.XVariable.IsConnectionInvalid)
                                        {
                                            curve.XVariable.Connect(connectionInfo.MainVariable);
                                        }
                                        break;
                                    case "YVariable":
                                        if (!keepInvalidConnections || !curve.YVariable.IsConnectionInvalid)
                                        {
                                            curve.YVariable.Connect(connectionInfo.MainVariable);
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                IVaDeviceVariableInfo deviceVarInfo = connectionInfo.MainVariable as IVaDeviceVariableInfo;
                                MessageHandler.Instance.SubmitMessage(new WarningConnectionImportFailed(((InstrumentCore)this.Owner).Name + ".Curve" + curveIndex.ToString(CultureInfo.InvariantCulture), (deviceVarInfo != null) ? deviceVarInfo.Path : string.Empty));
                            }
                        }
                        else
                        {
                            MessageHandler.Instance.SubmitMessage(new WarningConnectionImportWrongParameters(((InstrumentCore)this.Owner).Name + ".Curve"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the MenuConnectVariables control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void MenuConnectVariables_Click(object sender, EventArgs e)
        {
            if ((sender is ToolStripMenuItem) && ((ToolStripMenuItem)sender).Tag is IVaVariableInfos variableInfos)
            {
                if (this.bufferedVariableDropTarget != null)
                {
                    // Key state 0 and the coordinates -1,-1 mark a connection made from the menu
                    // rather than an actual drop. The buffered target is cleared so that a click
                    // acts only once.
                    this.bufferedVariableDropTarget.ConnectWithVariables(0, -1, -1, variableInfos);
                    this.bufferedVariableDropTarget = null;
                }
            }
        }

        #endregion
    }
}
