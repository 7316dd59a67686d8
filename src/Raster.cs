namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using torneTec.Common.MeasurementConfiguration;
    using torneTec.Common.VariableAccessLib;

    /// <summary>
    /// Contains settings for a raster.
    /// </summary>
    /// <seealso cref="ISerializable" />
    /// <seealso cref="IDisposable" />
    [Serializable]
    public class Raster : ISerializable, IDisposable
    {
        /// <summary>
        /// A value indicating whether or not the raster is the master raster.
        /// </summary>
        private readonly bool masterRaster;

        /// <summary>
        /// The <see cref="MeasurementConfiguration.IRaster">raster</see> this instance represents.
        /// </summary>
        private IRaster raster;

        /// <summary>
        /// The recording raster name.
        /// </summary>
        private string recordingRasterName;

        /// <summary>
        /// Initializes a new instance of the <see cref="Raster"/> class.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <param name="masterRaster">A value indicating whether or not the raster is the master raster.</param>
        public Raster(Curve curve, bool masterRaster)
        {
            this.Curve = curve;
            this.masterRaster = masterRaster;

            // Only the master raster owns start and stop triggers; for others both stay null and
            // every trigger call is skipped through the null checks.
            if (this.masterRaster)
            {
                this.StartTrigger = new Trigger(this, TriggerType.StartTrigger);
                this.StopTrigger = new Trigger(this, TriggerType.StopTrigger);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Raster"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains context for the deserialization.</param>
        protected Raster(SerializationInfo info, StreamingContext context)
        {
            // The measurement raster itself is not stored; Initialize must be called again after
            // loading to reconnect it.
            this.Curve = info.GetValue<Curve>("Curve");
            this.StartTrigger = info.GetValue<Trigger>("StartTrigger");
            this.StopTrigger = info.GetValue<Trigger>("StopTrigger");

            this.masterRaster = info.GetBoolean("MasterRaster");
        }

        /// <summary>
        /// Gets the curve.
        /// </summary>
        /// <value>The curve.</value>
        public Curve Curve { get; private set; }

        /// <summary>
        /// Gets a value indicating whether or not the multi capture history is enabled.
        /// </summary>
        /// <value>true if the multi capture history is enabled; otherwise, false.</value>
        public bool MultiCaptureHistoryEnabled { get; private set; }

        /// <summary>
        /// Gets the raster name.
        /// </summary>
        /// <value>The raster name.</value>
        public string RasterName
        {
            get
            {
                // A connected raster takes precedence; the recorded raster name is only used when
                // no live raster is set.
                if (this.raster != null)
                {
                    return this.raster.Name;
                }

                if (string.IsNullOrEmpty(this.recordingRasterName) == false)
                {
                    return this.recordingRasterName;
                }

                return string.Empty;
            }

            private set
            {
                this.recordingRasterName = value;
            }
        }

        /// <summary>
        /// Gets or sets the start trigger.
        /// </summary>
        /// <value>The start trigger.</value>
        public Trigger StartTrigger { get; set; }

        /// <summary>
        /// Gets or sets the stop trigger.
        /// </summary>
        /// <value>The stop trigger.</value>
        public Trigger StopTrigger { get; set; }

        /// <summary>
        /// Gets or sets the state of the trigger.
        /// </summary>
        /// <value>The state of the trigger.</value>
        public TriggerState TriggerState { get; set; }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        /// <value>The unique name.</value>
        public string UniqueName
        {
            get
            {
                var uniqueName = string.Empty;
                if (this.raster != null)
                {
                    // Combines platform and raster name, e.g. platform "P1" with raster "10ms"
                    // gives "P1_10ms"; empty when no live raster is connected.
                    uniqueName = this.raster.Platform.Name + "_" + this.raster.Name;
                }

                return uniqueName;
            }
        }

        /// <summary>
        /// Releases this instance, the <see cref="StartTrigger"/> and the <see cref="StopTrigger"/> from memory.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes from the raster and triggers before the references are dropped, so no
            // event can reach a cleared curve.
            this.Disconnect();

            this.StartTrigger = null;
            this.StopTrigger = null;
            this.Curve = null;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("RasterVersion", 1);

            info.AddValue("Curve", this.Curve);
            info.AddValue("StartTrigger", this.StartTrigger);
            info.AddValue("StopTrigger", this.StopTrigger);

            info.AddValue("MasterRaster", this.masterRaster);
        }

        /// <summary>
        /// Initializes this instance with the specified <see cref="CurveVariable">variable</see>.
        /// </summary>
        /// <param name="curveVariable">The curve variable.</param>
        internal void Initialize(CurveVariable curveVariable)
        {
            // Live variables take their raster from the buffer signal; recorded variables only
            // keep a raster name from the device info.
            if (curveVariable.IsRecordedVariable == false)
            {
                var bufferInfo = curveVariable.VariableManager.MainVariable.GetVariableInfo() as IVaBufferVariableInfo;

                if (bufferInfo != null)
                {
                    try
                    {
                        // Any failure while reading the signal raster leaves this instance without
                        // a raster instead of passing the exception on.
                        this.Initialize(bufferInfo.Signal.Raster);
                    }
                    catch (Exception)
                    {
                        this.Disconnect();
                    }
                }
            }
            else
            {
                // A recorded variable never has a live raster, so any previous one is unsubscribed
                // and dropped here.
                this.Disconnect();
                var deviceInfo = curveVariable.VariableManager.MainVariable.GetVariableInfo() as IVaDeviceVariableInfo;

                if (deviceInfo != null)
                {
                    // The raster name from the device wins over its default raster; if both are
                    // empty, the earlier name is kept.
                    if (string.IsNullOrEmpty(deviceInfo.RasterName) == false)
                    {
                        this.recordingRasterName = deviceInfo.RasterName;
                    }
                    else if (string.IsNullOrEmpty(deviceInfo.DefaultRaster) == false)
                    {
                        this.recordingRasterName = deviceInfo.DefaultRaster;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes this instance with the specified <see cref="IRaster">raster</see>.
        /// </summary>
        /// <param name="rasterTmp">The raster.</param>
        internal void Initialize(IRaster rasterTmp)
        {
            // Unsubscribes from the old raster and triggers first, so switching rasters never
            // leaves stale handlers attached.
            if (this.raster != null)
            {
                this.Disconnect();
            }

            this.raster = rasterTmp;
            if (this.raster != null)
            {
                // Only triggered rasters provide triggers and history settings; for other rasters
                // the triggers stay unconnected.
                if (this.raster is ITriggeredRaster triggeredRaster)
                {
                    this.StartTrigger?.Initialize(triggeredRaster.StartTrigger);
                    this.StopTrigger?.Initialize(triggeredRaster.StopTrigger);

                    this.MultiCaptureHistoryEnabled = triggeredRaster.MultiCaptureHistoryEnabled;
                }

                ((INotifyPropertyChanged)this.raster).PropertyChanged += new PropertyChangedEventHandler(this.PropertyChanged);
            }
        }

        /// <summary>
        /// A trigger has occurred.
        /// </summary>
        /// <param name="triggerType">Type of the trigger.</param>
        /// <param name="timestamp">The timestamp.</param>
        internal void TriggerOccurred(TriggerType triggerType, double timestamp)
        {
            // The curve is told before the state changes, so it still sees the previous
            // TriggerState while handling the trigger.
            this.Curve?.TriggerOccured(triggerType, timestamp);

            if (triggerType == TriggerType.StartTrigger)
            {
                this.TriggerState = TriggerState.StartTriggerOccured;
            }
            else if (triggerType == TriggerType.StopTrigger)
            {
                this.TriggerState = TriggerState.StopTriggerOccured;
            }
        }

        /// <summary>
        /// Disconnects this instance. <see cref="raster"/> will be set to null.
        /// </summary>
        private void Disconnect()
        {
            // Triggers are disconnected together with the raster because they belong to it.
            this.StartTrigger?.Disconnect();
            this.StopTrigger?.Disconnect();

            if (this.raster != null)
            {
                ((INotifyPropertyChanged)this.raster).PropertyChanged -= new PropertyChangedEventHandler(this.PropertyChanged);
                this.raster = null;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the raster.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> that contains the event data.</param>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the master raster reacts to changes, because only it owns the triggers that
            // define the buffer.
            if (this.masterRaster)
            {
                if (e.PropertyName == "StartTrigger")
                {
                    this.Curve.UpdateBufferSettings();
                }
                else if (e.PropertyName == "StopTrigger")
                {
                    this.Curve.UpdateBufferSettings();
                }
                else if (e.PropertyName == "MultiCaptureHistoryEnabled")
                {
                    if (this.raster is ITriggeredRaster triggeredRaster)
                    {
                        this.MultiCaptureHistoryEnabled = triggeredRaster.MultiCaptureHistoryEnabled;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Contains settings for a trigger.
    /// </summary>
    /// <seealso cref="ITriggerEventsClient" />
    /// <seealso cref="ISerializable" />
    /// <seealso cref="IDisposable" />
    [Serializable]
    public class Trigger : ITriggerEventsClient, ISerializable, IDisposable
    {
        /// <summary>
        /// The unique key.
        /// </summary>
        private ulong key;

        /// <summary>
        /// The raster.
        /// </summary>
        private Raster raster;

        /// <summary>
        /// The <see cref="ITrigger">trigger</see> this instance represents.
        /// </summary>
        private ITrigger trigger;

        /// <summary>
        /// The type of the trigger.
        /// </summary>
        private TriggerType triggerType;

        /// <summary>
        /// Initializes a new instance of the <see cref="Trigger"/> class.
        /// </summary>
        /// <param name="raster">The raster.</param>
        /// <param name="type">The type.</param>
        public Trigger(Raster raster, TriggerType type)
        {
            this.raster = raster;
            this.triggerType = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Trigger"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains context for the deserialization.</param>
        protected Trigger(SerializationInfo info, StreamingContext context)
        {
            this.raster = info.GetValue<Raster>("Raster");
            // The key is restored and saved, but nothing shown here assigns it, so a new trigger
            // keeps zero.
            this.key = info.GetValue<ulong>("UniqueKey");
            this.triggerType = info.GetValue<TriggerType>("TriggerType");
        }

        /// <summary>
        /// Gets the display name of the trigger client.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get { return "XYPlotter"; }
        }

        /// <summary>
        /// Gets the duration trigger duration.
        /// </summary>
        /// <value>The duration.</value>
        public double Duration
        {
            get
            {
                var duration = 0.0;
                // Zero when no trigger is connected or it is not a duration trigger.
                if (this.trigger is IDurationTrigger durationTrigger)
                {
                    duration = durationTrigger.Duration;
                }

                return duration;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the trigger is enabled.
        /// </summary>
        /// <value>true if enabled; otherwise, false.</value>
        public bool Enabled
        {
            // A trigger that has not been connected yet counts as disabled.
            get { return this.trigger?.Enabled == true; }
        }

        /// <summary>
        /// Gets a value indicating whether the specified <see cref="ITrigger"/> [is duration trigger].
        /// </summary>
        /// <value><see langword="true" /> if duration trigger; <see langword="otherwise" />, <see langword="false" />.</value>
        public bool IsDurationTrigger
        {
            get
            {
                return this.trigger is IDurationTrigger;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the specified <see cref="ITrigger"/> [is sample count trigger].
        /// </summary>
        /// <value><see langword="true" /> if sample count trigger; <see langword="otherwise" />, <see langword="false" />.</value>
        public bool IsSampleCountTrigger
        {
            get
            {
                return this.trigger is ISampleCountTrigger;
            }
        }

        /// <summary>
        /// Gets the sample count trigger sample count.
        /// </summary>
        /// <value>The sample count.</value>
        public int SampleCount
        {
            get
            {
                var count = 0;
                // Zero when no trigger is connected or it is not a sample count trigger.
                if (this.trigger is ISampleCountTrigger sampleCountTrigger)
                {
                    count = sampleCountTrigger.SampleCount;
                }

                return count;
            }
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public void Disconnect()
        {
            if (this.trigger != null)
            {
                this.trigger.TriggerOccurred -= new TriggerOccurredEventHandler(this.TriggerOccurred);
                ((INotifyPropertyChanged)this.trigger).PropertyChanged -= new PropertyChangedEventHandler(this.PropertyChanged);

                this.trigger = null;
            }
        }

        /// <summary>
        /// Releases this instance from the memory. Also calls <see cref="Disconnect"/>.
        /// </summary>
        public void Dispose()
        {
            this.Disconnect();

            this.raster = null;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TriggerVersion", 1);

            info.AddValue("Raster", this.raster);
            info.AddValue("UniqueKey", this.key);
            info.AddValue("TriggerType", this.triggerType);
        }

        /// <summary>
        /// Triggers the removing.
        /// </summary>
        /// <param name="triggerTmp">The ITrigger.</param>
        public void TriggerRemoving(ITrigger triggerTmp)
        {
            // Called when the trigger is being removed; unsubscribes like Disconnect but keeps the
            // raster reference.
            if (this.trigger != null)
            {
                this.trigger.TriggerOccurred -= new TriggerOccurredEventHandler(this.TriggerOccurred);
                ((INotifyPropertyChanged)this.trigger).PropertyChanged -= new PropertyChangedEventHandler(this.PropertyChanged);

                this.trigger = null;
            }
        }

        /// <summary>
        /// Initializes this instance with the specified <see cref="ITrigger">trigger</see>.
        /// </summary>
        /// <param name="triggerTmp">The trigger.</param>
        internal void Initialize(ITrigger triggerTmp)
        {
            // Replaces the previous trigger without unsubscribing from it; callers disconnect
            // first, as Raster.Initialize does through Disconnect.
            this.trigger = triggerTmp;

            if (this.trigger != null)
            {
                this.trigger.TriggerOccurred += new TriggerOccurredEventHandler(this.TriggerOccurred);
                ((INotifyPropertyChanged)this.trigger).PropertyChanged += new PropertyChangedEventHandler(this.PropertyChanged);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the trigger.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> that contains the event data.</param>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each of these settings changes how much data the curve must buffer, so the buffer
            // settings are recalculated.
            if (e.PropertyName == "Duration")
            {
                this.raster.Curve.UpdateBufferSettings();
            }
            else if (e.PropertyName == "SampleCount")
            {
                this.raster.Curve.UpdateBufferSettings();
            }
            else if (e.PropertyName == "Enabled")
            {
                this.raster.Curve.UpdateBufferSettings();
            }
        }

        /// <summary>
        /// Triggers the occurred event handler.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        private void TriggerOccurred(double timestamp)
        {
            // Passes this trigger's type on so the raster can tell start from stop.
            this.raster.TriggerOccurred(this.triggerType, timestamp);
        }
    }
}
