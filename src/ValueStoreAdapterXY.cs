using System;
using torneTec.ValueStoreKernelLib3;
using torneTec.Visualization.Instruments.XChart;
using InstrumentsGlobalTypes;
using InstrumentsGlobalTypes.Helpers;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Feeds two value stores into one chart signal: XT supplies the x values and YT the y values.
    /// Both stores are addressed with the same ring-buffer index, so a span that wraps past the end
    /// is counted by adding BufferSize.
    /// </summary>
    public class ValueStoreAdapterXY : SourceBufferAdapter
    {
        /// <summary>
        /// Constant that no method shown here reads.
        /// </summary>
        private const bool ConsiderLastCaptureOnly = true;

        private Curve curve;
        /// <summary>
        /// Ring index of the first item not yet handed to the chart signal; it is the start point
        /// for the next append update.
        /// </summary>
        private long firstNewItem = 0;
        /// <summary>
        /// Set by every full update and cleared in OnDataTransmissionPrepare.
        /// OnDataTransmissionComplete uses it to skip a second update in the same step.
        /// </summary>
        private bool fullUpdateOccurredInDtcStep;
        private ValueStoreAccess valueStoreAccessXT;
        private ValueStoreAccess valueStoreAccessYT;
        private ValueChangedState xBufferState;
        private ValueChangedState yBufferState;

        #region - Constructor -

        public ValueStoreAdapterXY(Curve curve, ChartSignal signal)
            : base(signal)
        {
            this.curve = curve;
            this.valueStoreAccessYT = new ValueStoreAccess();
            this.valueStoreAccessXT = new ValueStoreAccess();
        }

        #endregion

        #region - Properties -

        /// <summary>
        /// Number of values in source buffer
        /// </summary>
        public override long BufferSize
        {
            // Capacity and fill level are taken from the X store only; the index arithmetic below
            // applies the same capacity to the Y store.
            get { return this.valueStoreAccessXT.BufferSize; }
        }       

        /// <summary>
        /// Function for calculating the converted values for vector x
        /// </summary>
        public CalculateConvertedValuesDelegate CalculateConvertedValueFunctionX
        {
            get { return this.valueStoreAccessXT.CalculateConvertedValueFunction; }
            set { this.valueStoreAccessXT.CalculateConvertedValueFunction = value; }
        }

        /// <summary>
        /// Function for calculating the converted values for vector y
        /// </summary>
        public CalculateConvertedValuesDelegate CalculateConvertedValueFunctionY
        {
            get { return this.valueStoreAccessYT.CalculateConvertedValueFunction; }
            set { this.valueStoreAccessYT.CalculateConvertedValueFunction = value; }
        }

        /// <summary>
        /// Number of values with valid values in source buffer
        /// </summary>
        public override long FilledBufferSize
        {
            get { return this.valueStoreAccessXT.BufferSizeCurrentlyFilled; }
        }


        /// <summary>
        /// Intersection of X,Y buffer => calculation for x
        /// </summary>  
        public double FirstTime
        {
            get
            {
                double time = 0;

                long firstItem = this.valueStoreAccessXT.IndexOfFirstItem;
                long bufferSize = this.valueStoreAccessXT.BufferSize;

                //get max last index, this avoid the effect from overrun
                long lastItem = CalculateLastIntersectionItem();

                // Wrapped span example: capacity 100, first 90, last 9 gives 9 - 90 + 1 = -80,
                // plus 100 = 20 items.
                long bufferSizeCurrently = lastItem - firstItem + 1;

                if (lastItem < firstItem)
                {
                    bufferSizeCurrently += bufferSize;
                }

                // Limitation keeps the newest points. For example, last 5, limit 10, capacity 100
                // gives a first index of -4, wrapped to 96.
                if (DataPointLimitationEnabled && (bufferSizeCurrently > DataPointLimitation))
                {
                    bufferSizeCurrently = DataPointLimitation;
                    firstItem = lastItem - bufferSizeCurrently + 1;

                    if (firstItem < 0)
                    {
                        firstItem += bufferSize;
                    }
                }

                // Reads the x value of that first item; returns 0 when the store delivers no
                // value.
                double[] values = this.valueStoreAccessXT.FillDoubleArrayX(firstItem, 1);

                if (values != null && values.Length > 0)
                {
                    time = values[0];
                }

                return time;
            }
        }

        /// <summary>
        /// Return first value in buffer for x 
        /// </summary>
        public override double FirstXValue
        {
            get
            {
                return valueStoreAccessXT.GetFirstYValue();
            }
        }

        /// <summary>
        /// Return first value in buffer for y
        /// </summary>
        public override double FirstYValue
        {
            get
            {
                return valueStoreAccessYT.GetFirstYValue();
            }
        }

        /// <summary>
        /// If <see langword="true"/>, the next step will execute a full update of <see cref="ChartSignal"/> 
        /// independently from any data typed optimization used. When completed, the value is reset.
        /// </summary> 
        public bool ForceFullUpdateNextStep
        {
            get;
            set;
        }

        /// <summary>
        /// Last time
        /// </summary>
        public double LastTime
        {
            get
            {
                double time = 0;

                // Reads the x value at the X store's last index; returns 0 when nothing is
                // delivered.
                double[] values = this.valueStoreAccessXT.FillDoubleArrayX(this.valueStoreAccessXT.IndexOfLastItem, 1);

                if (values != null && values.Length > 0)
                {
                    time = values[0];
                }

                return time;
            }
        }

        /// <summary>
        /// Return last value in buffer for x
        /// </summary>
        public override double LastXValue
        {
            get
            {
                return valueStoreAccessXT.GetLastYValue();
            }
        }

        /// <summary>
        /// Return last value in buffer for y
        /// </summary>
        public override double LastYValue
        {
            get
            {
                return valueStoreAccessYT.GetLastYValue();
            }
        }

        /// <summary>
        /// <b>ValueStoreAdapter</b> does not support time related drawing, so allways false
        /// </summary>
        public override bool SupportsTimeValues
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether the given value store blocks are ready to use.
        /// </summary>
        /// <returns><see langword="true"/>, if available otherwise <see langword="false"/></returns>
        internal bool ValueStoreInitialized
        {
            get
            {
                // Both stores must have a nonzero capacity before the adapter counts as
                // initialized.
                return this.valueStoreAccessXT.BufferSize > 0
                    && this.valueStoreAccessYT.BufferSize > 0;
            }
        }

        /// <summary>
        /// Gets the vector size
        /// </summary>
        internal long VectorSize
        {
            get
            {
                // Returns 0 once the Y access has been released by Dispose.
                return this.valueStoreAccessYT?.NumberOfBaseItemsY ?? 0;
            }
        }

        private bool ValueStoreAvailable 
        { 
            get 
            { 
                return valueStoreAccessXT.ValueStoreAvailable && valueStoreAccessYT.ValueStoreAvailable; 
            } 
        }

        #endregion

        #region - Methods -

        /// <summary>
        /// Calculates statistic values in the given y data range.
        /// </summary>
        /// <param name="indexOfFirstItem">First valueStore index</param>
        /// <param name="indexOfLastItem">Last valueStore index</param>
        /// <param name="xMin">Start of x range</param>
        /// <param name="xMax">End of x range</param>
        /// <param name="yMin">Start of y range</param>
        /// <param name="yMax">End of y range</param>
        /// <returns>Statistic values</returns>
        public override DataCharacteristicsXY CalculateXYStatisticValues(long indexOfFirstItem, long indexOfLastItem, double xMin, double xMax, double yMin, double yMax)
        {
            long firstItem = indexOfFirstItem;
            long lastItem = indexOfLastItem;
            long bufferSizeCurrentlyFilled = lastItem - firstItem + 1;

            // Uses <= 0, so first == last + 1 is read as a completely full ring rather than an
            // empty range.
            if (bufferSizeCurrentlyFilled <= 0)
            {
                bufferSizeCurrentlyFilled += this.BufferSize;
            }

            //buffer for actual values  
            double[] xValues = this.valueStoreAccessXT.FillDoubleArrayY(firstItem, bufferSizeCurrentlyFilled);
            double[] yValues = this.valueStoreAccessYT.FillDoubleArrayY(firstItem, bufferSizeCurrentlyFilled);
            double[] xTimes = this.valueStoreAccessXT.FillDoubleArrayX(firstItem, bufferSizeCurrentlyFilled);

            return CalculateStatisticValuesXY(xValues, xTimes, yValues, null, firstItem, lastItem, xMin, xMax, yMin, yMax);
        }

        /// <summary>
        /// Disposes all resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Each access is disposed and then nulled, so a repeated Dispose skips it.
            if (this.valueStoreAccessYT != null)
            {
                this.valueStoreAccessYT.Dispose();
                this.valueStoreAccessYT = null;
            }

            if (this.valueStoreAccessXT != null)
            {
                this.valueStoreAccessXT.Dispose();
                this.valueStoreAccessXT = null;
            }

            curve = null;
        }

        /// <summary>
        /// Execute a full update based on values stored in the buffer.
        /// </summary>
        public void ExecuteFullUpdate()
        {
            this.UpdataFromSourceBuffer(SignalUpdateMode.Reset);
        }

        /// <summary>
        /// Find the nearest data point to the given source coordinates.
        /// </summary>
        /// <param name="xSource">The current x data point coordinate, adapted to the nearest data point</param>
        /// <param name="ySource">The current y data point coordinate, adapted to the nearest data point</param>
        /// <param name="axisRatio">The draw area ratio between x axis and y axis</param>
        /// <param name="distance">The distance graphically from the given point</param>
        /// <returns>The index of the found data point</returns>
        public override long FindNearestDataPoint(ref double xSource, ref double ySource, double axisRatio, out double distance)
        {
            // Without both stores, a maximum distance is reported so this curve cannot be the
            // closest one; the index is then 0.
            if (!ValueStoreAvailable)
            {
                distance = double.MaxValue;
                return 0;
            }

            long indexFirstItemX;
            long indexLastItemX;
            long indexFirstItemY;
            long indexLastItemY;

            //get indexes of the ValueStore blocks to be plotted
            if (curve.VectorModeEnabled)
            {
                // In vector mode only a single frame is examined. That is the time-cursor frame
                // when the measurement is stopped and the cursor is visible and enabled, otherwise
                // the newest frame.
                if (!curve.MeasurementRunning && curve.Instrument.TimeCursor.Visible && curve.Instrument.TimeCursor.Enabled)
                {
                    indexFirstItemX = curve.TimeCursorFrameIndex;
                    indexLastItemX = curve.TimeCursorFrameIndex;
                    indexFirstItemY = curve.TimeCursorFrameIndex;
                    indexLastItemY = curve.TimeCursorFrameIndex;
                }
                else
                {
                    indexFirstItemX = valueStoreAccessXT.IndexOfLastItem;
                    indexLastItemX = valueStoreAccessXT.IndexOfLastItem;
                    indexFirstItemY = valueStoreAccessYT.IndexOfLastItem;
                    indexLastItemY = valueStoreAccessYT.IndexOfLastItem;
                }
            }
            else
            {
                indexFirstItemX = valueStoreAccessXT.IndexOfFirstItem;
                indexLastItemX = valueStoreAccessXT.IndexOfLastItem;
                indexFirstItemY = valueStoreAccessYT.IndexOfFirstItem;
                indexLastItemY = valueStoreAccessYT.IndexOfLastItem;
            }

            // Narrows both ranges to the items that both stores hold.
            CalculateIntersectionItems(ref indexFirstItemX, ref indexLastItemX);
            CalculateIntersectionItems(ref indexFirstItemY, ref indexLastItemY);

            //buffer size for this time-range
            //x vektor
            long bufferSizeCurrentlyFilledX = indexLastItemX - indexFirstItemX + 1;
            if (bufferSizeCurrentlyFilledX <= 0)
            {
                bufferSizeCurrentlyFilledX += this.BufferSize;
            }

            //y vektor
            long bufferSizeCurrentlyFilledY = indexLastItemY - indexFirstItemY + 1;
            if (bufferSizeCurrentlyFilledY <= 0)
            {
                bufferSizeCurrentlyFilledY += this.BufferSize;
            }

            //limit to max data points, starting with the last item taken from valuestore
            if (!curve.VectorModeEnabled && DataPointLimitationEnabled && (bufferSizeCurrentlyFilledX > DataPointLimitation))
            {
                bufferSizeCurrentlyFilledX = this.DataPointLimitation;
                indexFirstItemX = indexLastItemX - this.DataPointLimitation + 1;

                if (indexFirstItemX < 0)
                {
                    indexFirstItemX += this.BufferSize;
                }
            }

            //calculate x limited values, x-values for intersection is for the PX-Value store
            double[] xValues = this.valueStoreAccessXT.FillDoubleArrayY(indexFirstItemX, bufferSizeCurrentlyFilledX);
            double[] yValues = this.valueStoreAccessYT.FillDoubleArrayY(indexFirstItemX, bufferSizeCurrentlyFilledY);

            ConversionInfo conversionInfo = new ConversionInfo(base.Signal.XConversionFactor,
                                                               base.Signal.XConversionOffset,
                                                               base.Signal.YConversionFactor,
                                                               base.Signal.YConversionOffset);

            //find nearest point
            long nearestDataPointIndex = base.FindNearestDataPoint(xSource, ySource, xValues, yValues, axisRatio, conversionInfo, out distance);

            //keep no. of removed items in mind
            if (nearestDataPointIndex >= 0)
            {
                // Raw store values are converted to displayed units with factor and offset before
                // being returned through the ref parameters.
                xSource = xValues[nearestDataPointIndex] * base.Signal.XConversionFactor + base.Signal.XConversionOffset;
                ySource = yValues[nearestDataPointIndex] * base.Signal.YConversionFactor + base.Signal.YConversionOffset;
            }

            //return result (ring index of the point: the arrays start at indexFirstItemX)
            return (indexFirstItemX + nearestDataPointIndex) % this.BufferSize;
        }

        /// <summary>
        /// Gets the minimum and maximum sampling period from the source buffer.
        /// </summary>
        /// <param name="minSamplingPeriod">Minimum sampling period value</param>
        /// <param name="maxSamplingPeriod">Maximum sampling period value</param>
        public override void GetMinMaxSamplingPeriodFromSourceBuffer(out double minSamplingPeriod, out double maxSamplingPeriod)
        {
            // Sentinel values that are replaced by 0 when fewer than two samples exist, because no
            // difference was computed.
            minSamplingPeriod = double.MaxValue;
            maxSamplingPeriod = double.MinValue;

            long firstOptimized = valueStoreAccessXT.IndexOfFirstItem;

            long bufferSize = valueStoreAccessXT.IndexOfLastItem - firstOptimized + 1;

            if (bufferSize <= 0)
            {
                bufferSize += BufferSize;
            }

            // Reads the whole filled range of the X store, oldest first. The loop compares
            // consecutive x values.
            double[] xSourceVal = valueStoreAccessXT.FillDoubleArrayX(firstOptimized, bufferSize);

            double tempTime = xSourceVal[0];

            for (int i = 1; i < xSourceVal.Length; i++)
            {
                double diff = xSourceVal[i] - tempTime;

                minSamplingPeriod = Math.Min(diff, minSamplingPeriod);
                maxSamplingPeriod = Math.Max(diff, maxSamplingPeriod);

                tempTime = xSourceVal[i];
            }

            if (minSamplingPeriod == double.MaxValue)
            {
                minSamplingPeriod = 0;
            }

            if (maxSamplingPeriod == double.MinValue)
            {
                maxSamplingPeriod = 0;
            }
        }

        /// <summary>
        /// Gets the timing value (x-axis value) at the given buffer index.
        /// </summary>
        /// <param name="bufferIndex">Buffer index</param>
        /// <returns>Time value</returns>    
        public override double GetTimeValue(long bufferIndex)
        {
            return this.valueStoreAccessXT.GetXValue(bufferIndex);
        }

        /// <summary>
        /// Gets the valuestore index from the given time-value
        /// </summary>
        /// <param name="time">Time value</param>
        /// <returns>Buffer index</returns>
        public long GetValueStoreIndexFromTime(double time)
        {
            // Returns 0 when the X store is unavailable, -1 when the time lies outside the data,
            // and otherwise the found ring index.
            if (this.valueStoreAccessXT.ValueStoreAvailable)
            {
                // Best mode returns the last sample at or before the time.
                BufferIndexSearchInfo searchInfo = new BufferIndexSearchInfo(time, BufferIndexSearchConstants.Best);

                GetDataBufferIndexLinearSearch(this.valueStoreAccessXT, this.valueStoreAccessXT.IndexOfFirstItem, this.valueStoreAccessXT.IndexOfLastItem, ref searchInfo);

                if (searchInfo.InsideDataRange)
                {
                    return searchInfo.BufferIndex;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets a range from the source buffer given as buffer index.
        /// </summary>
        /// <param name="firstIndex">First buffer index</param>
        /// <param name="lastIndex">Last buffer index</param>
        /// <param name="minValue">Start of range</param>
        /// <param name="maxValue">End of range</param>
        public override void GetXRangeFromSourceBuffer(long firstIndex, long lastIndex, ref double minValue, ref double maxValue)
        {
            // Without both stores the ref values stay untouched, so callers keep their previous
            // range.
            if (!ValueStoreAvailable)
            {
                return;
            }

            //calculate the number of values between the indexes
            long bufferSize = lastIndex - firstIndex + 1;
            if (bufferSize <= 0)
            {
                bufferSize += this.BufferSize;
            }

            //limit to max data points for optimization
            if (!curve.VectorModeEnabled && DataPointLimitationEnabled && (bufferSize > DataPointLimitation))
            {
                bufferSize = this.DataPointLimitation;
                firstIndex = lastIndex - this.DataPointLimitation + 1;

                if (firstIndex < 0)
                {
                    firstIndex += this.BufferSize;
                }
            }

            //buffer for actual values
            double[] xValues = valueStoreAccessXT.FillDoubleArrayY(firstIndex, bufferSize);

            //Get Minimum/Maximum-Values
            double minVal = double.MaxValue;
            double maxVal = double.MinValue;
            long indexAct = 0;

            while (indexAct < xValues.Length)
            {
                if (xValues[indexAct] < minVal)
                {
                    minVal = xValues[indexAct];
                }

                if (xValues[indexAct] > maxVal)
                {
                    maxVal = xValues[indexAct];
                }

                indexAct++;
            }

            // The extremes are found on raw values and only the two results are converted.
            minValue = minVal * base.Signal.XConversionFactor + base.Signal.XConversionOffset;
            maxValue = maxVal * base.Signal.XConversionFactor + base.Signal.XConversionOffset;
        }

        /// <summary>
        /// Gets a range from the source buffer given as time range.
        /// </summary>
        /// <param name="firstTime">Start of time range</param>
        /// <param name="lastTime">End of time range</param>
        /// <param name="minValue">Start of range</param>
        /// <param name="maxValue">End of range</param>
        public override void GetXRangeFromSourceBuffer(double firstTime, double lastTime, ref double minValue, ref double maxValue)
        {
            if (!ValueStoreAvailable)
            {
                return;
            }

            long firstItem;
            long lastItem;

            //get indexes of the ValueStore blocks to be plotted
            if (curve.VectorModeEnabled)
            {
                if (!curve.MeasurementRunning && curve.Instrument.TimeCursor.Visible && curve.Instrument.TimeCursor.Enabled)
                {
                    firstItem = curve.TimeCursorFrameIndex;
                    lastItem = curve.TimeCursorFrameIndex;
                }
                else
                {
                    firstItem = valueStoreAccessXT.IndexOfLastItem;
                    lastItem = valueStoreAccessXT.IndexOfLastItem;
                }
            }
            else
            {
                firstItem = valueStoreAccessXT.IndexOfFirstItem;
                lastItem = valueStoreAccessXT.IndexOfLastItem;
            }

            GetXRangeFromSourceBuffer(firstItem, lastItem, ref minValue, ref maxValue);
        }

        /// <summary>
        /// Gets a range from the source buffer given as time range.
        /// </summary>
        /// <param name="minValue">Start of range</param>
        /// <param name="maxValue">End of range</param>
        public override void GetXRangeFromSourceBuffer(ref double minValue, ref double maxValue)
        {
            if (!ValueStoreAvailable)
            {
                return;
            }

            long firstItem;
            long lastItem;

            //get indexes of the ValueStore blocks to be plotted
            if (curve.VectorModeEnabled)
            {
                if (!curve.MeasurementRunning && curve.Instrument.TimeCursor.Visible && curve.Instrument.TimeCursor.Enabled)
                {
                    firstItem = curve.TimeCursorFrameIndex;
                    lastItem = curve.TimeCursorFrameIndex;
                }
                else
                {
                    firstItem = valueStoreAccessXT.IndexOfLastItem;
                    lastItem = valueStoreAccessXT.IndexOfLastItem;
                }
            }
            else
            {
                firstItem = valueStoreAccessXT.IndexOfFirstItem;
                lastItem = valueStoreAccessXT.IndexOfLastItem;
            }

            GetXRangeFromSourceBuffer(firstItem, lastItem, ref minValue, ref maxValue);
        }

        /// <summary>
        /// Gets the x-axis values between the given index range.
        /// </summary>
        /// <param name="indexOfFirstItem">Index of first store item</param>
        /// <param name="indexOfLastItem">Index of last store item</param>
        /// <returns>Array of x-axis values for the time range</returns>
        public override double[] GetXTValues(long indexOfFirstItem, long indexOfLastItem)
        {
            long firstItem = this.valueStoreAccessXT.IndexOfFirstItem;
            long bufferSize = this.valueStoreAccessXT.IndexOfLastItem - firstItem + 1;

            if (bufferSize <= 0)
            {
                bufferSize += this.BufferSize;
            }

            // The full filled range of the X store is always returned; the index parameters do not
            // change the result.
            return valueStoreAccessXT.FillDoubleArrayY(firstItem, bufferSize);
        }

        /// <summary>
        /// Gets x and y value from valueStore at the given point (buffer index for y pan x block).
        /// </summary>
        /// <param name="valueStorePoint">Valuestore index</param>
        /// <param name="xVal">X value</param>
        /// <param name="yVal">Y value</param>
        public void GetXYValuesFromValueStoreIndex(long valueStorePoint, ref double xVal, ref double yVal)
        {
            // Both stores are read at the same index; this pairing is what forms an XY point.
            xVal = valueStoreAccessXT.GetYValue(valueStorePoint);
            yVal = valueStoreAccessYT.GetYValue(valueStorePoint);

            xVal = xVal * base.Signal.XConversionFactor + base.Signal.XConversionOffset;
            yVal = yVal * base.Signal.YConversionFactor + base.Signal.YConversionOffset;
        }

        /// <summary>
        /// Gets a range from the source buffer given as time range.
        /// </summary>
        /// <param name="firstTime">Start of time range</param>
        /// <param name="lastTime">End of time range</param>
        /// <param name="minValue">Start of range</param>
        /// <param name="maxValue">End of range</param>
        public override void GetYRangeFromSourceBuffer(double firstTime, double lastTime, ref double minValue, ref double maxValue)
        {
            if (!ValueStoreAvailable)
            {
                return;
            }

            long firstItem;
            long lastItem;

            //get indexes of the ValueStore blocks to be plotted
            if (curve.VectorModeEnabled)
            {
                if (!curve.MeasurementRunning && curve.Instrument.TimeCursor.Visible && curve.Instrument.TimeCursor.Enabled)
                {
                    firstItem = curve.TimeCursorFrameIndex;
                    lastItem = curve.TimeCursorFrameIndex;
                }
                else
                {
                    firstItem = valueStoreAccessXT.IndexOfLastItem;
                    lastItem = valueStoreAccessXT.IndexOfLastItem;
                }
            }
            else
            {
                firstItem = valueStoreAccessXT.IndexOfFirstItem;
                lastItem = valueStoreAccessXT.IndexOfLastItem;
            }

            GetYRangeFromSourceBuffer(firstItem, lastItem, ref minValue, ref maxValue);
        }

        /// <summary>
        /// Gets a range from the source buffer given as buffer index.
        /// </summary>
        /// <param name="firstIndex">First buffer index</param>
        /// <param name="lastIndex">Last buffer index</param>
        /// <param name="minValue">Start of range</param>
        /// <param name="maxValue">End of range</param>
        public override void GetYRangeFromSourceBuffer(long firstIndex, long lastIndex, ref double minValue, ref double maxValue)
        {
            if (!ValueStoreAvailable)
            {
                return;
            }

            //calculate the number of values between the indexes
            long bufferSize = lastIndex - firstIndex + 1;
            if (bufferSize <= 0)
            {
                bufferSize += this.BufferSize;
            }

            //limit to max data points for optimization
            if (!curve.VectorModeEnabled && DataPointLimitationEnabled && (bufferSize > DataPointLimitation))
            {
                bufferSize = this.DataPointLimitation;
                firstIndex = lastIndex - this.DataPointLimitation + 1;

                if (firstIndex < 0)
                {
                    firstIndex += this.BufferSize;
                }
            }

            //buffer for actual values
            double[] yValues = valueStoreAccessYT.FillDoubleArrayY(firstIndex, bufferSize);

            //Get Minimum/Maximum-Values
            double minVal = double.MaxValue;
            double maxVal = double.MinValue;
            long indexAct = 0;

            while (indexAct < yValues.Length)
            {
                if (yValues[indexAct] < minVal)
                {
                    minVal = yValues[indexAct];
                }

                if (yValues[indexAct] > maxVal)
                {
                    maxVal = yValues[indexAct];
                }

                indexAct++;
            }

            minValue = minVal * base.Signal.YConversionFactor + base.Signal.YConversionOffset;
            maxValue = maxVal * base.Signal.YConversionFactor + base.Signal.YConversionOffset;
        }

        /// <summary>
        /// Gets a range from the source buffer given as time range.
        /// </summary>
        /// <param name="minValue">Start of range</param>
        /// <param name="maxValue">End of range</param>
        public override void GetYRangeFromSourceBuffer(ref double minValue, ref double maxValue)
        {
            if (!ValueStoreAvailable)
            {
                return;
            }

            long firstItem;
            long lastItem;

            //get indexes of the ValueStore blocks to be plotted
            if (curve.VectorModeEnabled)
            {
                if (!curve.MeasurementRunning && curve.Instrument.TimeCursor.Visible && curve.Instrument.TimeCursor.Enabled)
                {
                    firstItem = curve.TimeCursorFrameIndex;
                    lastItem = curve.TimeCursorFrameIndex;
                }
                else
                {
                    firstItem = valueStoreAccessXT.IndexOfLastItem;
                    lastItem = valueStoreAccessXT.IndexOfLastItem;
                }
            }
            else
            {
                firstItem = valueStoreAccessXT.IndexOfFirstItem;
                lastItem = valueStoreAccessXT.IndexOfLastItem;
            }

            GetYRangeFromSourceBuffer(firstItem, lastItem, ref minValue, ref maxValue);
        }

        /// <summary>
        /// Gets the y-axis values between the given index range.
        /// </summary>
        /// <param name="indexOfFirstItem">Index of first store item</param>
        /// <param name="indexOfLastItem">Index of last store item</param>
        /// <returns>Array of y values for the time range</returns>
        public override double[] GetYTValues(long indexOfFirstItem, long indexOfLastItem)
        {
            return this.valueStoreAccessYT.FillDoubleArrayY(indexOfFirstItem, indexOfLastItem - indexOfFirstItem + 1);
        }

        /// <summary>
        /// Checks the state for reconnection
        /// </summary>
        public override void InitForNewMeasurement()
        {
            //check on RM start
            this.xBufferState = ValueChangedState.None;
            this.yBufferState = ValueChangedState.None;

            // Buffer states are cleared first, so an earlier change is not reported after the new
            // measurement starts.
            this.valueStoreAccessXT.InitForNewMeasurement();
            this.valueStoreAccessYT.InitForNewMeasurement();
        }

        /// <summary>
        /// Called after data has been transmitted so chart (depending on this signal) can be updated. Until
        /// this method is not called, changes on the chart signal have no effect in the chart itself.
        /// </summary>
        /// <returns>Boolean true if the provided data should be appended to existing data displayed in the 
        /// UI</returns>
        public override bool OnDataTransmissionComplete()
        {
            //return value to indicate if a new ue is available
            bool isAvailable = false;

            //set dont screenshoot because when destination is add, then is dataTransmissionComplete reset before logging
            this.curve.Logger.AddScreenShot = false; //otherwise screenshots will be automatically written for any plot

            //exit after resetting the data
            if (this.curve.ChartSignal.Enabled == false ||
                fullUpdateOccurredInDtcStep == true ||
                valueStoreAccessXT.NumberOfMeasuredItems == 0 ||
                valueStoreAccessYT.NumberOfMeasuredItems == 0)
            {
                // Exits when the signal is disabled, when a full update already ran in this step,
                // or when either store holds no measured items.
                return false;
            }

            //process data
            if (this.xBufferState != ValueChangedState.None ||
                this.yBufferState != ValueChangedState.None)
            {
                //signal available
                isAvailable = true;

                // Vector mode always redraws completely because each frame replaces the whole
                // curve; appending only applies to continuous data.
                if (this.ForceFullUpdateNextStep ||
                    this.xBufferState == ValueChangedState.FullUpdate ||
                    this.yBufferState == ValueChangedState.FullUpdate ||
                    this.curve.VectorModeEnabled)
                {
                    // One-shot flag, cleared as soon as it has been honoured.
                    this.ForceFullUpdateNextStep = false;

                    this.curve.Logger.AddScreenShot = true;//otherwise screenshots will be automatically written for any plot
                    this.ExecuteFullUpdate();
                }
                else
                {
                    this.curve.Logger.AddScreenShot = true;//otherwise screenshots will be automatically written for any plot
                    this.ExecuteAppendUpdate();
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// Initial step in data transmission. Resets the buffer states and starts a new log entry.
        /// </summary>
        public override void OnDataTransmissionPrepare()
        {
            // Cleared at the start of each step so that OnDataTransmissionComplete decides only on
            // changes reported during this step.
            fullUpdateOccurredInDtcStep = false;

            //reset invalid states to default
            this.xBufferState = ValueChangedState.None;
            this.yBufferState = ValueChangedState.None;

            //start new log time in case of tracing is On
            if (this.curve.Logger.LoggingEnabled)
            {
                // A log still in progress is closed first so that the new entry does not nest
                // inside it.
                if (this.curve.Logger.LoggingInProgress)
                {
                    this.curve.Logger.EndLog("OnDataTransmissionPrepare");
                }

                this.curve.Logger.StartLog("XYPlot UpdateFromSourceBuffer", "Call: OnDataTransmissionPrepare", 2, 2);
            }
        }

        /// <summary>
        /// Add or replace a source buffer, can be called repeatedly.
        /// </summary>
        /// <param name="valueStoreY_XT">Source buffer for x values</param>
        public override void SetSourceBufferXT(object valueStoreY_XT)
        {
            // A value that is not an IValueStore4 arrives at SetSourceBuffers as null.
            this.valueStoreAccessXT.SetSourceBuffers(valueStoreY_XT as IValueStore4);
        }

        /// <summary>
        /// Add or replace a source buffer, can be called repeatedly.
        /// </summary>
        /// <param name="valueStoreY_YT">Source buffer for y values</param>
        public override void SetSourceBufferYT(object valueStoreY_YT)
        {
            this.valueStoreAccessYT.SetSourceBuffers(valueStoreY_YT as IValueStore4);
        }

        /// <summary>
        /// Update using data from source buffers already set.
        /// </summary>
        /// <param name="changedReason">Reason for making the updata</param>
        public override void UpdataFromSourceBuffer(SignalUpdateMode changedReason)
        {
            // With no stores or disabled variables, the signal is cleared. This still counts as a
            // full update, so the completion step does not append afterwards.
            if (!ValueStoreAvailable || !curve.VariablesEnabled)
            {
                this.Signal.SetData(null, null, 0, 0, 0, SignalUpdateMode.Reset);
                fullUpdateOccurredInDtcStep = true;
                return;
            }

            bool logging = curve.Logger.LoggingEnabled;
            if (logging)
            {
                if (curve.Logger.LoggingInProgress)
                {
                    this.curve.Logger.EndLog("UpdataFromSourceBuffer: " + changedReason.ToString());
                }

                this.curve.Logger.StartLog("XYPlot UpdateFromSourceBuffer", "UpdataFromSourceBuffer: " + changedReason.ToString(), 2, 2);
            }

            //new optimization with optimal indexes from valuestore in vector y
            long firstOptimized = 0;
            long lastOptimized = 0;

            //get indexes of the ValueStore blocks to be plotted
            if (curve.VectorModeEnabled)
            {
                // The same frame choice as the range queries, but the newest frame comes from the
                // Y store index here.
                if (!curve.MeasurementRunning && curve.Instrument.TimeCursor.Visible && curve.Instrument.TimeCursor.Enabled)
                {
                    firstOptimized = curve.TimeCursorFrameIndex;
                    lastOptimized = curve.TimeCursorFrameIndex;
                }
                else
                {
                    firstOptimized = valueStoreAccessYT.IndexOfLastItem;
                    lastOptimized = valueStoreAccessYT.IndexOfLastItem;
                }
            }
            else
            {
                // The zero start values are overwritten with the intersection of both stores,
                // including the point limitation.
                CalculateIntersectionItems(ref firstOptimized, ref lastOptimized);
            }

            //calculate the number of values between the indexes, can't do the simple minus because of full buffers and overruns
            long bufferSize = lastOptimized - firstOptimized + 1;
            // Wrapped range example: capacity 100, first 95, last 4 gives 4 - 95 + 1 = -90, plus
            // 100 = 10 items.
            if (lastOptimized < firstOptimized)
            {
                bufferSize += valueStoreAccessXT.BufferSize;
            }

            // An empty range leaves the signal data as it was, but still moves firstNewItem and
            // sets the full-update flag.
            if (bufferSize > 0)
            {
                //buffer for actual values
                double[] xValues = valueStoreAccessXT.FillDoubleArrayY(firstOptimized, bufferSize);
                double[] yValues = valueStoreAccessYT.FillDoubleArrayY(firstOptimized, bufferSize);

                if (logging)
                {
                    this.valueStoreAccessXT.LogValueStoreData(curve.Logger, "XValueStore", 0, 0);
                }

                if (logging)
                {
                    this.valueStoreAccessYT.LogValueStoreData(curve.Logger, "YValueStore", 0, 1);
                }

                //set to internal ChartSignal
                this.Signal.SetData(xValues, yValues, 0, 0, xValues.Length - 1, changedReason);
            }

            //index of first datapoint which is not part of the signal values --> starting point for next add operation, don't use firstPtr for this!
            firstNewItem = lastOptimized + 1;

            //loop around to 0 at end of store of ChartSignal (on the left side)
            long storeBufferSize = valueStoreAccessXT.BufferSize;
            // Wraps to 0 at capacity. For example, capacity 100 with last 99 gives a next index of
            // 0.
            if (firstNewItem >= storeBufferSize)
            {
                firstNewItem = 0;
            }

            //successfully executed a complete update
            fullUpdateOccurredInDtcStep = true;
        }

        /// <summary>
        /// Update using data from source buffers already set for a given data range.
        /// </summary>
        /// <param name="startIndex">Index of first store item</param>
        /// <param name="stopIndex">Index of last store item</param>
        /// <param name="changedReason">Reason for making the update</param>
        public override void UpdataFromSourceBuffer(long startIndex, long stopIndex, SignalUpdateMode changedReason)
        {
            bool logging = curve.Logger.LoggingEnabled;
            if (logging)
            {
                if (curve.Logger.LoggingInProgress)
                {
                    this.curve.Logger.EndLog("UpdataFromSourceBuffer: " + changedReason.ToString());
                }

                //start new log time in case of tracing is On
                this.curve.Logger.StartLog("XYPlot UpdateFromSourceBuffer", "UpdataFromSourceBuffer: " + changedReason.ToString(), 1, 2);
            }

            // The logging above runs even when the stores are unavailable.
            if (!ValueStoreAvailable)
            {
                return;
            }

            long firstOptimized = startIndex;
            long lastOptimized = stopIndex;

            //calculate the number of values between the indexes, can't do the simple minus because of full buffers and overruns
            long bufferSize = lastOptimized - firstOptimized + 1;
            if (lastOptimized < firstOptimized)
            {
                bufferSize += valueStoreAccessXT.BufferSize;
            }

            //buffer for actual values
            double[] xValues = valueStoreAccessXT.FillDoubleArrayY(firstOptimized, bufferSize);
            double[] yValues = valueStoreAccessYT.FillDoubleArrayY(firstOptimized, bufferSize);

            if (logging)
            {
                this.valueStoreAccessXT.LogValueStoreData(curve.Logger, "XValueStore", 0, 0);
            }

            if (logging)
            {
                this.valueStoreAccessYT.LogValueStoreData(curve.Logger, "YValueStore", 0, 0);
            }

            //set to internal ChartSignal
            this.Signal.SetData(xValues, yValues, 0, 0, (xValues.Length - 1), changedReason);

            //successfully executed a complete update
            fullUpdateOccurredInDtcStep = true;
        }

        /// <summary>
        /// Update using data from source buffers already set for a given time range.
        /// </summary>
        /// <param name="firstTime">Start time stamp in seconds</param>
        /// <param name="lastTime">End time stamp in seconds</param>
        /// <param name="changedReason">Reason for making the update</param>
        public override void UpdateFromSourceBuffer(double firstTime, double lastTime, SignalUpdateMode changedReason)
        {
            //because XYPlot doesn't use timevalues we will allways do a full update
            this.UpdataFromSourceBuffer(SignalUpdateMode.Reset);
        }
        #region - valueStore -

        /// <summary>
        /// Updats the values
        /// </summary>        
        public void UpdateValues()
        {           
            // X is checked before Y. When no measurement is running, each call triggers its own
            // full update, so the curve is redrawn twice.
            this.ValueChangedXT();            
            this.ValueChangedYT();
        }

        /// <summary>
        /// Updates the ValueStores for the given variables
        /// </summary>
        /// <param name="xVariable">XVariable for updating XValueStore</param>
        /// <param name="yVariable">YVariable for updating YValueStore</param>
        public void UpdateValueStores(CurveVariable xVariable, CurveVariable yVariable)
        {
            //update XT-Valuestore when connected, let go of it when not
            if (xVariable.IsConnected)
            {
                // Only connected variables are used. A source that is not an IValueStore4 leaves
                // the current buffer in place.
                IValueStore4 variableValue = ((IValueAccessAsObject)xVariable.VariableManager).SourceValue as IValueStore4;

                if (variableValue != null)
                {
                    this.SetSourceBufferXT(variableValue);
                }
            }
            else
            {
                this.SetSourceBufferXT(null);
            }

            //update YT-Valuestore when connected, let go of it when not
            if (yVariable.IsConnected)
            {
                IValueStore4 variableValue = ((IValueAccessAsObject)yVariable.VariableManager).SourceValue as IValueStore4;

                if (variableValue != null)
                {
                    this.SetSourceBufferYT(variableValue);
                }
            }
            else
            {
                this.SetSourceBufferYT(null);
            }
        }

        public override void ValueChangedXT()
        {
            // While measuring, only the buffer state is recorded; drawing waits for
            // OnDataTransmissionComplete.
            if (this.curve.MeasurementRunning)
            {
                this.xBufferState = this.valueStoreAccessXT.CheckBufferState();
            }
            else
            {
                //full update if measurement is not running
                this.ExecuteFullUpdate();
            }

            //log
            if (this.curve.Logger.LoggingEnabled)
            {
                this.valueStoreAccessXT.LogValueStoreData(this.curve.Logger, "XValueStore", 0, 0);
            }
        }

        public override void ValueChangedYT()
        {
            if (this.curve.MeasurementRunning)
            {
                this.yBufferState = this.valueStoreAccessYT.CheckBufferState();
            }
            else
            {
                //full update if measurement is not running
                this.ExecuteFullUpdate();
            }

            //log
            if (this.curve.Logger.LoggingEnabled)
            {
                this.valueStoreAccessYT.LogValueStoreData(this.curve.Logger, "YValueStore", 0, 1);
            }
        }

        #endregion - valueStore -

        /// <summary>
        /// Clears ChartControl Signal values
        /// </summary>
        internal void ClearChartSignal()
        {
            //set to internal ChartSignal
            this.Signal?.SetData(null, null, 0, 0, 0, SignalUpdateMode.Reset);
        }

        /// <summary>
        /// Get index of data buffer using linear search.
        /// It works also for buffers, which fill status isn't 100% (SYMPAT)
        /// Note: sometimes firt=0 and last=1, then the optimization will cancel
        /// </summary>
        /// <param name="valueStoreAccess">Valuestore to use</param>
        /// <param name="firstIndex">First buffer index for search</param>
        /// <param name="lastIndex">Last buffer index for search</param>
        /// <param name="searchInfo">Holds all necessary search parameters</param>
        protected void GetDataBufferIndexLinearSearch(ValueStoreAccess valueStoreAccess, long firstIndex, long lastIndex, ref BufferIndexSearchInfo searchInfo)
        {
            // For a null store or out-of-range indexes the method returns early and searchInfo is
            // left unchanged.
            if (valueStoreAccess == null)
            {
                return;
            }

            long bufferSize = valueStoreAccess.BufferSize;

            //checks
            if (firstIndex < 0 || firstIndex >= bufferSize ||
                lastIndex < 0 || lastIndex >= bufferSize)
            {
                return;  //error
            }

            //one value only, no search - just return this point
            if (firstIndex == lastIndex)
            {
                // A single-item range needs no search.
                searchInfo.BufferIndex = firstIndex;
                return;
            }

            //get initial time values of first and last time defining search range
            double firstTime = valueStoreAccess.GetXValue(firstIndex);
            double lastTime = valueStoreAccess.GetXValue(lastIndex);

            //additional checks
            double range = lastTime - firstTime;

            //number of possibly valid values in this range
            long valuesCount = lastIndex - firstIndex + 1;
            if (valuesCount <= 0)
            {
                valuesCount += bufferSize;  //overrun occured
            }

            //time being searched for
            double searchTime = searchInfo.Time;
            BufferIndexSearchConstants searchMode = searchInfo.SearchMode;

            //this is mainly for the VDS SYMPAT-LogData, which tendencially writes values quicker than 10kHz to its buffer,
            //but isn't so exact in providing the time stamp of exactly this time (its an average or so)
            double maxSamplingJitter = Math.Max(0, this.curve.XVariable?.SamplingRate ?? 0);

            //check if search time lays outsides of searched range
            if (searchTime <= firstTime + maxSamplingJitter)
            {
                // A time within the jitter before the first sample still counts as inside the
                // range; in either case the first index is returned.
                if (searchTime < (firstTime - maxSamplingJitter))
                {
                    searchInfo.InsideDataRange = false;
                }

                searchInfo.BufferIndex = firstIndex;
                return;
            }
            else if (searchTime >= lastTime)
            {
                // A time equal to the last sample is inside the range; a later time is reported as
                // outside, but the last index is still returned.
                if (searchTime > lastTime)
                {
                    searchInfo.InsideDataRange = false;
                }

                searchInfo.BufferIndex = lastIndex;
                return;
            }

            //time inside searched range
            //now calculate approximated index assuming sampling time using linear interpolation method
            double deltaTime = searchTime - firstTime;
            // Linear estimate assuming even sampling. For example, first 10, valuesCount 101,
            // range 1.0 and delta 0.25 give 25 + 10 = 35.
            long approxSearchIndex = (long)(valuesCount * deltaTime / range) + firstIndex;

            //loop around to 0 on overflow by adding up firstIndex, because of not empty buffer at start yet
            if (approxSearchIndex >= bufferSize)
            {
                // The estimate can pass the ring end when the range wraps, so it is folded back
                // into the ring.
                approxSearchIndex -= bufferSize;
            }

            //there is no more new data being transmitted, so use last buffer entry
            if (valueStoreAccess.CompletelyFilled == false && (approxSearchIndex) > lastIndex)
            {
                searchInfo.BufferIndex = lastIndex;
                return;
            }

            //calculate exact result using mayby complicated loop with comparison
            double calcActual = valueStoreAccess.GetXValue(approxSearchIndex);
            long loopCounter = 0;

            if (calcActual < searchTime)  //the approx. search index points to a smaller time than the one searched for
            {
                // Walks forward, wrapping at the ring end, until a time at or after the search
                // time is reached.
                while (calcActual < searchTime)
                {
                    approxSearchIndex++;

                    //loop around
                    if (approxSearchIndex >= bufferSize)
                    {
                        approxSearchIndex = 0;
                    }

                    calcActual = valueStoreAccess.GetXValue(approxSearchIndex);  //getting next time and so next loop

                    //for new system with ring buffer and buffer at begin with (erased data!)
                    loopCounter++;
                    if (loopCounter > 10 && loopCounter >= bufferSize)
                    {
                        searchInfo.BufferIndex = 0;
                    }
                }

                //if mode is best and search time is between last and current time 
                if (calcActual > searchTime && searchMode == BufferIndexSearchConstants.Best)
                {
                    approxSearchIndex = approxSearchIndex - 1;

                    if (approxSearchIndex < 0)
                    {
                        approxSearchIndex = approxSearchIndex + bufferSize;
                    }
                }
            }
            else if (calcActual > searchTime)  //the approx. search index points to a bigger time than the one searched for
            {
                // Walks backward, wrapping below 0, until a time at or before the search time is
                // reached.
                while (calcActual > searchTime)
                {
                    approxSearchIndex = approxSearchIndex - 1;

                    //loop around
                    if (approxSearchIndex < 0)
                    {
                        approxSearchIndex = approxSearchIndex + bufferSize;
                    }

                    calcActual = valueStoreAccess.GetXValue(approxSearchIndex);  //getting next time and so next loop

                    //for new system with ring buffer and buffer at begin with (erased data!)
                    loopCounter++;
                    if (loopCounter > 10 && loopCounter >= bufferSize)
                    {
                        searchInfo.BufferIndex = 0;
                    }
                }

                //if mode is nearest and search time is between last and current time 
                if (calcActual < searchTime && searchMode == BufferIndexSearchConstants.Nearest)
                {
                    approxSearchIndex = approxSearchIndex + 1;

                    //loop around
                    if (approxSearchIndex >= bufferSize)
                    {
                        approxSearchIndex = 0;
                    }
                }
            }

            //search finished
            searchInfo.BufferIndex = approxSearchIndex;
        }

        /// <summary>
        /// Calculate the start and stop indexes for the intersection of both Valuestore items and the datpoint limitation
        /// </summary>
        /// <param name="firstItem">The found first index</param>
        /// <param name="lastItem">The found last index</param>
        private void CalculateIntersectionItems(ref long firstItem, ref long lastItem)
        {
            //get max last index, this avoid the effect from overrun
            long lastStoreIndexXT = valueStoreAccessXT.IndexOfLastItem;
            long lastStoreIndexYT = valueStoreAccessYT.IndexOfLastItem;
            long firstItemLimitation;
            long firstItemLimitationXT;
            long firstItemLimitationYT;

            // With limitation active, each store's start is counted back from its own last index
            // by the limit. The condition depends only on how full the X store is.
            if (DataPointLimitationEnabled && (valueStoreAccessXT.BufferSizeCurrentlyFilled > DataPointLimitation))
            {
                firstItemLimitation = lastStoreIndexXT - DataPointLimitation + 1;

                // The start index may fall below 0 and is then wrapped. For example, last 3 with
                // limit 10 gives -6, plus capacity 100 = 94.
                if (firstItemLimitation < 0)
                {
                    firstItemLimitation += valueStoreAccessXT.BufferSize;
                }

                //adjust limit to available buffer size
                long bufferSizeCurrently = lastStoreIndexXT - firstItemLimitation + 1;
                if (bufferSizeCurrently < 0)
                {
                    bufferSizeCurrently += valueStoreAccessXT.BufferSize;
                }

                if (bufferSizeCurrently < DataPointLimitation)
                {
                    firstItemLimitation = bufferSizeCurrently;
                }

                firstItemLimitationXT = firstItemLimitation;

                //adjust limit to available buffer size YVectorSize
                firstItemLimitation = lastStoreIndexYT - DataPointLimitation + 1;
                if (firstItemLimitation < 0)
                {
                    firstItemLimitation += valueStoreAccessYT.BufferSize;
                }

                bufferSizeCurrently = lastStoreIndexYT - firstItemLimitation + 1;
                if (bufferSizeCurrently < 0)
                {
                    bufferSizeCurrently += valueStoreAccessYT.BufferSize;
                }

                if (bufferSizeCurrently < DataPointLimitation)
                {
                    firstItemLimitation = bufferSizeCurrently;
                }

                firstItemLimitationYT = firstItemLimitation;
            }
            else
            {
                // Without limitation, the range begins at each store's current block start.
                firstItemLimitationXT = valueStoreAccessXT.CurrentBlockStartIndex;
                firstItemLimitationYT = valueStoreAccessYT.CurrentBlockStartIndex;
            }

            bool xtOverrun = valueStoreAccessXT.RingBufferOverrun;
            bool ytOverrun = valueStoreAccessYT.RingBufferOverrun;
            // After an overrun, the larger last index is taken. Otherwise the smaller one is used,
            // so only indexes that both stores have written are drawn.
            if (xtOverrun || ytOverrun)
            {
                firstItem = Math.Max(firstItemLimitationYT, firstItemLimitationXT);
                lastItem = Math.Max(lastStoreIndexYT, lastStoreIndexXT);
            }
            else
            {
                firstItem = Math.Max(firstItemLimitationYT, firstItemLimitationXT);
                lastItem = Math.Min(lastStoreIndexYT, lastStoreIndexXT);
            }
        }

        /// <summary>
        /// Takes the smaller last index when both stores or neither store has overrun, and the
        /// larger one when exactly one store has overrun.
        /// </summary>
        private long CalculateLastIntersectionItem()
        {
            long lastItem;

            bool xtOverrun = valueStoreAccessXT.RingBufferOverrun;
            bool ytOverrun = valueStoreAccessYT.RingBufferOverrun;

            if (xtOverrun && ytOverrun)
            {
                lastItem = Math.Min(valueStoreAccessYT.IndexOfLastItem, valueStoreAccessXT.IndexOfLastItem);
            }
            else if (xtOverrun || ytOverrun)
            {
                lastItem = Math.Max(valueStoreAccessYT.IndexOfLastItem, valueStoreAccessXT.IndexOfLastItem);
            }
            else
            {
                lastItem = Math.Min(valueStoreAccessYT.IndexOfLastItem, valueStoreAccessXT.IndexOfLastItem);
            }

            return lastItem;
        }

        /// <summary>
        /// Appends all points behind the first new item
        /// </summary>
        private void ExecuteAppendUpdate()
        {
            long bufferSize = valueStoreAccessXT.BufferSize;
            // The append range runs from firstNewItem up to the last index common to both stores.
            long lastItem = CalculateLastIntersectionItem();

            //calculate count of new data
            long bufferSizeNewData = lastItem - firstNewItem + 1;
            if (lastItem < firstNewItem)
            {
                bufferSizeNewData += bufferSize;
            }

            //limit to max data points for optimization
            if (DataPointLimitationEnabled && (bufferSizeNewData > DataPointLimitation))
            {
                bufferSizeNewData = DataPointLimitation;
                firstNewItem = lastItem - bufferSizeNewData + 1;

                if (firstNewItem < 0)
                {
                    firstNewItem += bufferSize;
                }
            }

            // With no new data, firstNewItem stays where it is and the signal is not touched.
            if (bufferSizeNewData > 0)
            {
                //buffer for actual values
                double[] xValues = valueStoreAccessXT.FillDoubleArrayY(firstNewItem, bufferSizeNewData);
                double[] yValues = valueStoreAccessYT.FillDoubleArrayY(firstNewItem, bufferSizeNewData);

                //add to internal ChartSignal
                this.Signal.SetData(xValues, yValues, 0, 0, xValues.Length - 1, SignalUpdateMode.PointAdd);

                //set to next new index
                firstNewItem = lastItem + 1;
                // Wraps to 0 at capacity, matching the full-update path.
                if (firstNewItem >= bufferSize)
                {
                    firstNewItem = 0;
                }
            }
        }

        #endregion
    }
}
