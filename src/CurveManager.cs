using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;
using torneTec.Common.Automation;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    [Serializable]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IViXYPlotterCurves))]
    public class CurveManager : MarshalByRefObject,  IViXYPlotterCurves, ISerializable, IXYPlotterCurvesInternal, IDisposable, INavigatorInfosAccess, IEnumerable<Curve>, IEnumerable
    {
        private Curve activeCurve;
        private CurvesNavigatorInfos navigatorInfos;

        /// <summary>
        /// Counts the curves of the XY plotter.
        /// </summary>
        int IViXYPlotterCurves.Count
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The method name string must match this explicit interface member's full name
                    // exactly. Renaming the interface, its namespace or the member breaks the
                    // cross-thread call at run time, not at compile time.
                    var stdel = (STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurves.get_Count");
                    // The call is rerouted through the STA invoker, which runs this same getter
                    // again; InvokeRequired then is false and the else branch runs.
                    return m_STAInvoker.Call<int>(stdel);
                }
                else
                {
                    // The flag stays set for the whole scope, so everything below, including the
                    // internal count, runs marked as an automation call.
                    using (new AutomationFlag(true))
                    {
                        // This is false once Dispose has cleared XyPlot, so automation clients get
                        // a COMException instead of a null reference.
                        if (this.IsValid == false)
                        {
                            throw new COMException("Object is invalid.");
                        }
                        return ((IXYPlotterCurvesInternal)this).Count;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new curve.
        /// </summary>
        /// <returns>Newly created IViXYPlotterCurve instance.</returns>
        IViXYPlotterCurve IViXYPlotterCurves.Add()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // The same name rule applies here: the string must equal the full name of the
                // explicit Add implementation.
                var stdel = (STAInvoker.STACallWrapper<IViXYPlotterCurve>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IViXYPlotterCurve>), this, "torneTec.Visualization.Automation.IViXYPlotterCurves.Add");
                return m_STAInvoker.Call<IViXYPlotterCurve>(stdel);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (this.IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return (IViXYPlotterCurve)((IXYPlotterCurvesInternal)this).Add();
                }
            }
        }

        /// <summary>
        /// Gets an enumerator of the curves.
        /// </summary>
        /// <returns>Newly created IEnumerator instance.</returns>
        IEnumerator IViXYPlotterCurves.GetEnumerator()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // The string must equal the full name of the explicit GetEnumerator
                // implementation.
                var stdel = (STAInvoker.STACallWrapper<IEnumerator>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IEnumerator>), this, "torneTec.Visualization.Automation.IViXYPlotterCurves.GetEnumerator");
                return m_STAInvoker.Call<IEnumerator>(stdel);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (this.IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    return ((IXYPlotterCurvesInternal)this).GetEnumerator();
                }
            }
        }

        /// <summary>
        /// Gets a specific curve.
        /// </summary>
        /// <param name="Index">The index of the wanted curve.</param>
        /// <returns>The wanted IXYPlotterCurve instance.</returns>
        IViXYPlotterCurve IViXYPlotterCurves.Item(int Index)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // This uses the two-argument wrapper, so Index is passed on to the STA thread
                // along with the call.
                var stdel = (STAInvoker.STACallWrapper<IViXYPlotterCurve, int>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IViXYPlotterCurve, int>), this, "torneTec.Visualization.Automation.IViXYPlotterCurves.Item");
                return m_STAInvoker.Call<IViXYPlotterCurve, int>(stdel, Index);
            }
            else
            {
                using (new AutomationFlag(true))
                {
                    if (this.IsValid == false)
                    {
                        throw new COMException("Object is invalid.");
                    }
                    // An index outside 0..Count-1 raises the List indexer's
                    // ArgumentOutOfRangeException; it is not turned into a COMException.
                    return (IViXYPlotterCurve)((IXYPlotterCurvesInternal)this).Item(Index);
                }
            }
        }

        private STAInvoker m_STAInvoker = new STAInvoker();

        internal ColorProvider ColorProvider { get; private set; } = new ColorProvider();

        internal List<Curve> Curves { get; } = new List<Curve>();

        /// <summary>
        /// Initializes a new instance of CurveManager.
        /// </summary>
        /// <param name="xyplot">The calling XY plotter.</param>
        public CurveManager(XYPlot xyplot)
        {
            XyPlot = xyplot;
            navigatorInfos = new CurvesNavigatorInfos(this);
        }

        /// <summary>
        /// Initializes a new instance of CurveManager.
        /// </summary>
        /// <param name="info">The SerializationInfo instance to initialize.</param>
        /// <param name="context">The SerializationContext instance to initialize.</param>
        protected CurveManager(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones written in GetObjectData. The version entry is
            // written there but not read here.
            XyPlot = info.GetValue<XYPlot>("XYPlot");
            Curves = info.GetValue<List<Curve>>("Curves");
            ColorProvider = info.GetValue<ColorProvider>("ColorProvider");
            activeCurve = info.GetValue<Curve>("ActiveCurve");
            // Navigator infos are not serialized; they are rebuilt around the restored instance.
            navigatorInfos = new CurvesNavigatorInfos(this);
        }

        /// <summary>
        /// Called if a curve was added to the XY plotter.
        /// </summary>
        public event EventHandler<CurveManager, CurveCollectionChangedEventArgs> CurveAdded;

        /// <summary>
        /// Called if a curve was removed from the XY plotter.
        /// </summary>
        public event EventHandler<CurveManager, CurveCollectionChangedEventArgs> CurveRemoved;

        /// <summary>
        /// Gets or sets the selected curve.
        /// </summary>
        public Curve ActiveCurve
        {
            get
            {
                return activeCurve;
            }
            set
            {
                // Setting the same curve again does nothing, so the plot, axes and time cursor are
                // only refreshed on a real change.
                if (activeCurve != value)
                {
                    // The field is assigned before the loop so the loop can skip the new curve and
                    // deactivate every other one. Value must not be null, because its Active and
                    // ChartSignal are used below.
                    activeCurve = value;
                    foreach (Curve curve in Curves)
                    {
                        if (curve != activeCurve)
                        {
                            curve.Active = false;
                        }
                    }
                    activeCurve.Active = true;
                    if (XyPlot.StatisticView != null)
                    {
                        XyPlot.StatisticView.Signal = activeCurve.ChartSignal;
                    }
                    // Both axis texts are refreshed, because they depend on the now active curve.
                    XyPlot.XAxis.UpdateMacroText();
                    XyPlot.YAxis.UpdateMacroText();
                    if (XyPlot.TimeCursor != null)
                    {
                        XyPlot.TimeCursor.ActiveCurveChanged(activeCurve);
                    }
                }
            }
        }

        INavigatorInfos INavigatorInfosAccess.NavigatorInfos
        {
            get
            {
                return navigatorInfos;
            }
        }

        /// <summary>
        /// Gets the count of the curves of the XY plotter.
        /// </summary>
        int IXYPlotterCurvesInternal.Count
        {
            get
            {
                return Curves.Count;
            }
        }

        /// <summary>
        /// Gets whether curve manager instance is valid or not.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                // This is false when XyPlot is null, which is the case after Dispose.
                return XyPlot?.IsValid ?? false;
            }
        }

        /// <summary>
        /// Gets the in vector mode enabled containing curves.
        /// </summary>
        internal List<Curve> VectorCurves
        {
            get
            {
                List<Curve> VectorModeCurves = new List<Curve>();
                // The loop runs over this instance, which enumerates the Curves list in order.
                foreach (Curve curve in this)
                {
                    if (curve.VectorModeEnabled)
                    {
                        VectorModeCurves.Add(curve);
                    }
                }
                return VectorModeCurves;
            }
        }

        /// <summary>
        /// Gets the XYPlot instance.
        /// </summary>
        internal XYPlot XyPlot { get; private set; }


        /// <summary>
        /// Adds a new curve.
        /// </summary>
        /// <returns></returns>
        public Curve AddCurve()
        {
            return CreateAndInitCurve();
        }

        /// <summary>
        /// Connects a list variables to a curve. For each variable a new curve is created if necessary.
        /// </summary>
        /// <param name="connectSource">The axis to which the variable should be connected to in each curve.</param>
        /// <param name="variables">The variables which should be connected.</param>
        public void ConnectCurve(CurveConnectSource connectSource, IVaVariableInfos variables)
        {
            foreach (IVaVariableInfo variable in variables)
            {
                this.ConnectCurve(connectSource, variable);
            }
        }

        /// <summary>
        /// Cleans up all associated resources.
        /// </summary>
        public void Dispose()
        {
            XyPlot = null;
            ColorProvider = null;
            activeCurve = null;
            // The loop runs backwards, so removing the entry at the current index never shifts an
            // element that has not been visited yet.
            for (int index = Curves.Count - 1; index >= 0; index--)
            {
                Curve curve = Curves[index];
                Curves.Remove(curve);
                curve.Dispose();
            }
            navigatorInfos = null;
        }

        /// <summary>
        /// Gets the object to serialize.
        /// </summary>
        /// <param name="info">The serialization information object.</param>
        /// <param name="context">The streaming context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // version
            info.AddValue("CurveManagerVersion", 1, typeof(int));
            // xyplot
            info.AddValue("XYPlot", XyPlot, typeof(XYPlot));
            // curves
            info.AddValue("Curves", Curves, typeof(List<Curve>));
            // color provider
            info.AddValue("ColorProvider", ColorProvider, typeof(ColorProvider));
            // active curve
            info.AddValue("ActiveCurve", activeCurve, typeof(Curve));
        }

        /// <summary>
        /// Sets the next curve active.
        /// </summary>
        /// <returns>The now inactive curve.</returns>
        public Curve SetNextCurveActive()
        {
            Curve prevCurve = null;
            // GetOrderIndex returns 0 for a curve not in the list, so a missing active curve is
            // treated as the first one.
            int index = GetOrderIndex(ActiveCurve);
            // The limit Count - 2 keeps index + 1 in range. With 3 curves, only indexes 0 and 1
            // advance; the last curve stays as it is.
            if (index <= (Curves.Count - 2))
            {
                index += 1;
                Curve curve = Curves[index];
                curve.Active = true;
                // ActiveCurve is read after the new curve's Active flag has been set; this value
                // is what the method returns.
                prevCurve = ActiveCurve;
            }
            return prevCurve;
        }

        /// <summary>
        /// Sets the previous curve active.
        /// </summary>
        /// <returns>The now inactive curve.</returns>
        public Curve SetPreviousCurveActive()
        {
            Curve prevCurve = null;
            int index = GetOrderIndex(ActiveCurve);
            // At index 0 nothing changes and null is returned.
            if (index > 0)
            {
                index -= 1;
                Curve curve = Curves[index];
                curve.Active = true;
                prevCurve = ActiveCurve;
            }
            return prevCurve;
        }

        IEnumerator<Curve> IEnumerable<Curve>.GetEnumerator()
        {
            return Curves.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Curves.GetEnumerator();
        }

        /// <summary>
        /// Adds a new curve.
        /// </summary>
        /// <returns>Newly created XYPlotterCurve instance.</returns>
        IXYPlotterCurveInternal IXYPlotterCurvesInternal.Add()
        {
            return AddCurve();
        }

        /// <summary>
        /// Gets an enumerator of the curves.
        /// </summary>
        /// <returns>Newly created IEnumerator instance.</returns>        
        IEnumerator IXYPlotterCurvesInternal.GetEnumerator()
        {
            // Automation enumeration uses CurvesEnumerator, while the generic and non-generic
            // IEnumerable members hand out the list's own enumerator.
            return new CurvesEnumerator(this);
        }

        /// <summary>
        /// Gets a specific curve.
        /// </summary>
        /// <param name="index">The index of the wanted curve.</param>
        /// <returns>The wanted IXYPlotterCurve instance.</returns>
        IXYPlotterCurveInternal IXYPlotterCurvesInternal.Item(int index)
        {
            // An index outside 0..Count-1 throws the List indexer's ArgumentOutOfRangeException.
            return Curves[index];
        }

        internal void DeleteCurve(Curve curveToDelete)
        {
            if (curveToDelete != null)
            {
                List<Curve> curves = Curves;
                if (curves != null)
                {
                    if (curves.Count > 0)
                    {
                        // lock container to prevent repaint while deleting and update of channel values from SDM thread after deletion
                        XyPlot.ChartContainer.Lock();
                        // The position is taken before removal, so a neighbouring curve can be
                        // chosen afterwards.
                        int index = GetOrderIndex(curveToDelete);
                        // The curve leaves the symbol view before the list, so the view no longer
                        // holds a curve the manager has dropped.
                        XyPlot.SymbolView.RemoveCurve(curveToDelete);
                        // remove curve from list
                        Curves.Remove(curveToDelete);
                        navigatorInfos.NotificationSink?.OnCollectionChanged();
                        // Handlers receive the curve while it is still undisposed; it is only
                        // disposed after they run.
                        CurveRemoved?.Invoke(this, new CurveCollectionChangedEventArgs(curveToDelete));

                        curveToDelete.Dispose();

                        // This selects the curve just before the deleted one, or the new first
                        // curve. Deleting index 2 of 4 selects index 1; deleting index 0 of 4
                        // selects the former index 1, now at 0.
                        if (index > 0)
                        {
                            index--;
                        }
                        if (Curves.Count > 0)
                        {
                            Curves[index].Active = true;
                            XyPlot.Instrument.SetSelectedElement(Curves[index]);
                        }
                        else
                        {
                            // With no curves left, the colours start over, so the next new curve
                            // gets the first colour again.
                            ColorProvider.Reset();
                            // The field is cleared directly, because the ActiveCurve setter cannot
                            // take null.
                            activeCurve = null;
                            XyPlot.XAxis.UpdateMacroText();
                            XyPlot.YAxis.UpdateMacroText();
                            XyPlot.Instrument.SetSelectedElement(null);
                        }
                        // unlock container
                        XyPlot.ChartContainer.Unlock();
                        // update of time cursor path
                        XyPlot.TimeCursor?.ActiveCurveChanged(activeCurve);

                        // Only a real deletion marks the instrument modified; a null curve or an
                        // empty list returns early.
                        SetModified();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the index in the curve list.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <returns>The index.</returns>
        internal int GetOrderIndex(Curve curve)
        {
            // The result is 0 both for the first curve and for a curve not in the list.
            int index = 0;
            for (int i = 0; i < Curves.Count; i++)
            {
                if (Curves[i] == curve)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Informs that all data was transmitted and we have final values now. Additionaly it checks if
        /// the curves wait for new data.
        /// </summary>
        /// <returns>The result reported by the last curve.</returns>
        internal bool OnDataTransmissionComplete()
        {
            // Only the last curve's result is returned, although every curve is still notified.
            // With no curves the result is false.
            bool dataComplete = false;
            foreach (Curve curve in Curves)
            {
                dataComplete = curve.OnDataTransmissionComplete();
            }
            return dataComplete;
        }

        /// <summary>
        /// Informs that a data transmission will be started.
        /// </summary>
        internal void OnDataTransmissionPrepare()
        {
            foreach (Curve curve in Curves)
            {
                curve.OnDataTransmissionPrepare();
            }
        }

        /// <summary>
        /// Informs all curves that creating has ended.
        /// </summary>
        internal void OnEndCreating()
        {
            foreach (Curve curve in Curves)
            {
                curve.OnEndCreating();
            }
        }

        /// <summary>
        /// Informs all curves that the measurement is running.
        /// </summary>
        /// <param name="value">The curves should be in measurement mode or not.</param>
        internal void SetMeasurementRunning(bool value)
        {
            foreach (Curve curve in Curves)
            {
                curve.MeasurementRunning = value;
            }
        }

        /// <summary>
        /// Updates each curve's variables `values.
        /// </summary>
        internal void UpdateValues()
        {
            foreach (Curve curve in Curves)
            {
                curve.UpdateValues();
            }
        }

        /// <summary>
        /// A connect source not matched by any case returns null without connecting anything.
        /// </summary>
        private Curve ConnectCurve(CurveConnectSource connectSource, IVaVariableInfo variable)
        {
            Curve newCurve = null;
            switch (connectSource)
            {
                // Each case reuses the first curve still free on the requested side and creates a
                // curve only when none is free.
                case CurveConnectSource.XAxis:
                    newCurve = GetNextCurveWithoutXConnection();
                    newCurve.XVariable.Connect(variable);
                    break;
                case CurveConnectSource.YAxis:
                    newCurve = GetNextCurveWithoutYConnection();
                    newCurve.YVariable.Connect(variable);
                    break;
                case CurveConnectSource.Chart:
                    newCurve = GetNextCurveWithoutConnection();
                    // In Chart mode a free curve gets X first, then Y. Two variables in a row
                    // therefore fill X and then Y of the same curve.
                    if (!newCurve.XVariableConnected)
                    {
                        newCurve.XVariable.Connect(variable);
                    }
                    else
                    {
                        newCurve.YVariable.Connect(variable);
                    }
                    break;
            }
            return newCurve;
        }

        private Curve CreateAndInitCurve()
        {
            // Every new curve takes the next colour, and the same colour is passed to the symbol
            // view.
            var color = ColorProvider.GetNextColor();
            Curve curve = new Curve(XyPlot.Instrument, this, XyPlot.CreateChartSignal(), color);
            // The name uses the count before adding, so the first curve is "Curve 0". After
            // deletions a name can repeat, for example deleting "Curve 0" of two leaves one curve,
            // and the next curve is named "Curve 1" again.
            curve.Name = "Curve " + Curves.Count.ToString();
            // The curve is in the list before Active is set, so code reacting to activation can
            // find it among Curves.
            Curves.Add(curve);
            XyPlot.SymbolView.AddCurve(curve, color);
            curve.Active = true;

            // Listeners are notified only after the curve is fully set up and registered in the
            // symbol view.
            navigatorInfos.NotificationSink?.OnCollectionChanged();
            CurveAdded?.Invoke(this, new CurveCollectionChangedEventArgs(curve));
            return curve;
        }

        private Curve GetNextCurveWithoutConnection()
        {
            Curve newCurve = null;
            foreach (Curve curve in Curves)
            {
                // A curve with either side free qualifies, so half-connected curves are completed
                // before a new one is made.
                if (!curve.XVariableConnected || !curve.YVariableConnected)
                {
                    newCurve = curve;
                    break;
                }
            }
            return newCurve ?? CreateAndInitCurve();
        }

        private Curve GetNextCurveWithoutXConnection()
        {
            Curve newCurve = null;
            foreach (Curve curve in Curves)
            {
                if (!curve.XVariableConnected)
                {
                    newCurve = curve;
                    break;
                }
            }
            return newCurve ?? CreateAndInitCurve();
        }

        private Curve GetNextCurveWithoutYConnection()
        {
            Curve newCurve = null;
            foreach (Curve curve in Curves)
            {
                if (!curve.YVariableConnected)
                {
                    newCurve = curve;
                    break;
                }
            }
            return newCurve ?? CreateAndInitCurve();
        }

        private void SetModified()
        {
            // When there is no plot or no instrument, nothing is marked modified.
            var xyPlot = XyPlot;
            if (xyPlot != null)
            {
                if (xyPlot.Instrument != null)
                {
                    XyPlot.Instrument.SetModified();
                }
            }
        }
    }
}
