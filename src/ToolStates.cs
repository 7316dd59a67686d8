namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using torneTec.Common.Visualization;
    using torneTec.Visualization;

    /// <summary>
    /// Contains the tool states of the instrument.
    /// </summary>
    [Serializable]
    public class ToolStates : ISerializable, IDisposable
    {
        private XYPlotterInstrument instrument;
        private bool timeCursorEnabled;
        private IInstrumentToolState toolState;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStates"/> class.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        public ToolStates(XYPlotterInstrument instrument)
        {
            this.instrument = instrument;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStates"/> class.
        /// </summary>
        /// <param name="info">An <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains context for the deserialization.</param>
        protected ToolStates(SerializationInfo info, StreamingContext context)
        {
            // Only the instrument reference is restored; the tool state service and its event
            // subscriptions are attached again in OnEndCreating.
            this.instrument = info.GetValue<XYPlotterInstrument>("Instrument");
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the measurement is running.
        /// </summary>
        [Browsable(false)]
        public bool MeasurementRunning { get; set; }

        /// <summary>
        /// Gets a value indicating whether or not the time cursor in other instruments is allowed.
        /// <para>If, for example, the cursor is enabled in a chart with at least one trend curve, it will be applied to all other instruments that are also linked (e.g. another chart). <br />However, if the instance already has a cursor or if the cursor isn't allowed in other instruments at the time, it's not applied and your cursor remains enabled.</para>
        /// </summary>
        /// <value>true if the time cursor in other instruments is allowed; otherwise, false.</value>
        public bool TimeCursorAllowed
        {
            get
            {
                // Before OnEndCreating, or after Dispose, there is no tool state, and the cursor
                // counts as not allowed.
                var isTimeCursorAllowed = false;
                if (this.toolState != null)
                {
                    isTimeCursorAllowed = this.toolState.TimeCursorAllowed;
                }

                return isTimeCursorAllowed;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the time cursor is enabled.
        /// </summary>
        /// <value>true if the time cursor is enabled; otherwise, false.</value>
        public bool TimeCursorEnabled
        {
            get
            {
                // Returns the cached flag, which only changes through the service's enable and
                // disable events, so a set is seen here only once the service raises one of them.
                return this.timeCursorEnabled;
            }

            set
            {
                // Without a tool state, setting the value has no effect at all.
                if (this.toolState != null)
                {
                    this.toolState.SyncCursorEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the position of the time cursor.
        /// </summary>
        /// <value>The position of the time cursor.</value>
        public double TimeCursorPosition
        {
            get
            {
                // Without a tool state the position reads as zero, and setting it is ignored.
                var timeCursorPos = 0.0;
                if (this.toolState != null)
                {
                    timeCursorPos = this.toolState.SyncCursorPosition;
                }

                return timeCursorPos;
            }

            set
            {
                if (this.toolState != null)
                {
                    this.toolState.SyncCursorPosition = value;
                }
            }
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes every handler attached in OnEndCreating so the shared service no longer
            // keeps this instance alive or calls into it.
            if (this.toolState != null)
            {
                var toolStateEvents = this.toolState as IInstrumentToolStateEvents;
                if (toolStateEvents != null)
                {
                    toolStateEvents.AfterMeasurementStarted -= this.ToolStatesEvents_AfterMeasurementStarted;
                    toolStateEvents.AfterMeasurementStopped -= this.ToolStatesEvents_AfterMeasurementStopped;
                    toolStateEvents.SyncCursorEnabled -= this.ToolStatesEvents_SyncCursorEnabled;
                    toolStateEvents.SyncCursorDisabled -= this.ToolStatesEvents_SyncCursorDisabled;
                    toolStateEvents.SyncCursorPosChanged -= this.ToolStatesEvents_SyncCursorPosChanged;
                }

                this.toolState = null;
                // The instrument is cleared only when a tool state existed; the event handlers
                // need it and must not run after this point.
                this.instrument = null;
            }
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ToolStatesVersion", 1);

            // The instrument is stored by reference, so it becomes part of the same serialized
            // graph as this object.
            info.AddValue("Instrument", this.instrument);
        }

        /// <summary>
        /// Initializes this instance of the <see cref="IInstrumentLifecycleEvents.LifecycleEvent">OnEndCreating</see> event.
        /// </summary>
        public void OnEndCreating()
        {
            // Must run after the instrument is fully created, because the handlers subscribed here
            // call back into it.
            this.toolState = ServiceProvider.Instance.GetService<IInstrumentToolState>();

            var toolStatesEvents = this.toolState as IInstrumentToolStateEvents;
            if (toolStatesEvents != null)
            {
                toolStatesEvents.AfterMeasurementStarted += this.ToolStatesEvents_AfterMeasurementStarted;
                toolStatesEvents.AfterMeasurementStopped += this.ToolStatesEvents_AfterMeasurementStopped;
                toolStatesEvents.SyncCursorEnabled += this.ToolStatesEvents_SyncCursorEnabled;
                toolStatesEvents.SyncCursorDisabled += this.ToolStatesEvents_SyncCursorDisabled;
                toolStatesEvents.SyncCursorPosChanged += this.ToolStatesEvents_SyncCursorPosChanged;

                // Takes the current shared cursor state because the enable and disable events only
                // report later changes.
                this.timeCursorEnabled = this.toolState.SyncCursorEnabled;
            }

            // If a measurement is already running when the instrument is created, the started
            // handler is run by hand, since its event fired earlier.
            if (this.toolState?.MeasurementRunning == true)
            {
                this.ToolStatesEvents_AfterMeasurementStarted(this);
            }
        }

        private void ToolStatesEvents_AfterMeasurementStarted(object sender)
        {
            this.MeasurementRunning = true;
            this.instrument.AfterMeasurementStarted(this);
        }

        private void ToolStatesEvents_AfterMeasurementStopped(object sender)
        {
            this.MeasurementRunning = false;
            this.instrument.AfterMeasurementStopped(this);
        }

        private void ToolStatesEvents_SyncCursorDisabled(object sender)
        {
            this.timeCursorEnabled = false;

            // There may be no active plot or time cursor yet, so the global state change is only
            // passed on when both exist.
            var xyplot = this.instrument.ActiveXYPlot;
            if (xyplot?.TimeCursor != null)
            {
                xyplot.TimeCursor.GlobalTimeCursorStateChanged(false);
            }
        }

        private void ToolStatesEvents_SyncCursorEnabled(object sender)
        {
            this.timeCursorEnabled = true;

            var xyplot = this.instrument.ActiveXYPlot;
            if (xyplot?.TimeCursor != null)
            {
                xyplot.TimeCursor.GlobalTimeCursorStateChanged(true);
            }
        }

        /// <summary>
        /// Passes the shared cursor position on to the active plot only; other plots in this
        /// instrument get it when they become active.
        /// </summary>
        private void ToolStatesEvents_SyncCursorPosChanged(double newPos)
        {
            var xyplot = this.instrument.ActiveXYPlot;
            if (xyplot?.TimeCursor != null)
            {
                xyplot.TimeCursor.SyncCursorPosChanged(newPos);
            }
        }
    }
}
