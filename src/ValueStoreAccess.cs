using torneTec.Common.Interop.COM;
using torneTec.ValueStoreKernelLib3;
using torneTec.Visualization.Instruments.XChart;
using System;

namespace torneTec.Visualization.Instruments.XYPlotter {
	/// <summary>
	/// Contains all necessary methods to access ValueStore buffer.
	/// </summary>
	public class ValueStoreAccess : IDisposable {
		//_______________________________________________________________________________________________________________
		//
		// Private properties 
		//_______________________________________________________________________________________________________________
		private const int VTR8 = 5;
		private UInt32 previousMagicNumber = 0xaaaaaaaa;
		private IValueStoreFastRedefinition valueStoreFastX;
		private IValueStoreFastRedefinition valueStoreFastY;
		private IValueStore4 valueStoreX;
		private IValueStore4 valueStoreY;

		/// <summary>
		/// Size of ValueStore buffer.
		/// </summary>
		public long BufferSize {
			get {
				int retVal = -1;
				if (valueStoreY != null) {
					retVal = valueStoreY.MaximumNumberOfMeasuredItems;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Buffer size which is currently filled with data.
		/// </summary>
		public long BufferSizeCurrentlyFilled {
			get {
				long retVal = NumberOfMeasuredItems;
				// Once the ring has wrapped, the measured count exceeds the buffer size, so the
				// value is capped at the size.
				if (retVal > BufferSize) {
					retVal = BufferSize;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Function to calculate converted values.
		/// </summary>
		public CalculateConvertedValuesDelegate CalculateConvertedValueFunction { get; set; }
		/// <summary>
		/// Check if needed buffer size is reached.
		/// </summary>
		public bool CompletelyFilled {
			get {
				return NumberOfMeasuredItems >= BufferSize;
			}
		}
		/// <summary>
		/// Start index of current block.
		/// </summary>
		public long CurrentBlockStartIndex {
			get {
				long retVal = 0;
				// A negative block index yields 0. If the block start is negative, the start falls
				// back to the first valid item.
				valueStoreY.GetCurrentBlockIndex((int)IndexOfLastItem, out int indexBlock);
				if (indexBlock >= 0) {
					valueStoreY.GetCurrentBlockStartIndex((int)IndexOfLastItem, out int startIndex, out _);
					retVal = startIndex >= 0 ? startIndex : IndexOfFirstItem;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Index of first valid entry in the ValueStore.
		/// </summary>
		public long IndexOfFirstItem {
			get {
				long retVal = 0;
				if (valueStoreY != null) {
					retVal = valueStoreY.IndexOfFirstItem;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Index of last valid entry (of last block in the ValueStore).
		/// </summary>
		public long IndexOfLastItem {
			get {
				int retVal = -1;
				long validIndexes = NumberOfMeasuredItems - 1;
				if (validIndexes >= 0) {
					// The count keeps growing past the buffer size, so it is mapped back into the
					// ring. With 250 items and BufferSize 100, the last item is at index 49. With
					// no items, the result is -1.
					retVal = (int)(validIndexes % BufferSize);  // restore valid lastIndex in ValueStore
				}
				return retVal;
			}
		}
		/// <summary>
		/// Magic number of the ValueStore (identifies the measurement and device configuration).
		/// </summary>
		public int MagicNumber {
			get {
				return valueStoreY.MagicNumber;
			}
		}
		/// <summary>
		/// Number of base values contained in source store item.
		/// </summary>
		public long NumberOfBaseItemsY {
			get {
				long retVal = 0;
				if (valueStoreY != null) {
					retVal = valueStoreY.NumberOfBaseValuesInItem;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Number of measured items for yStore.
		/// </summary>
		public long NumberOfMeasuredItems {
			get {
				long retVal = 0;
				if (valueStoreY != null) {
					retVal = ((long)valueStoreY.NumberOfMeasuredItemsHigh << 32) + (uint)valueStoreY.NumberOfMeasuredItemsLow;
				}
				return retVal;
			}
		}
		/// <summary>
		/// Check if the ring buffer is currently overwriting older values.
		/// </summary>
		public bool RingBufferOverrun {
			get {
				// An index of 0 for the last item is excluded, so the state just after a wrap to
				// slot 0 is not reported as an overrun.
				return ((IndexOfLastItem > 0) && (IndexOfLastItem < IndexOfFirstItem));
			}
		}
		/// <summary>
		/// Check if ValueStore is available for reading data.
		/// </summary>
		public bool ValueStoreAvailable {
			get {
				return ((valueStoreY != null) && (valueStoreY.NumberOfMeasuredItems > 0)
					&& (valueStoreX != null) && (valueStoreX.NumberOfMeasuredItems > 0));
			}
		}
		/// <summary>
		/// Check if ValueStore has changed (by magic number).
		/// </summary>
		/// <returns>ValueChangedState None, AppendPoints or FullUpdate</returns>
		public ValueChangedState CheckBufferState() {
			ValueChangedState retVal = ValueChangedState.None;
			if ((valueStoreX != null) && (valueStoreY != null)) {
				// check for new streaming ID (SLD redefined)
				UInt32 newMagicNumber = (UInt32)MagicNumber;
				if (newMagicNumber != previousMagicNumber) {
					// A change in the upper 16 bits means the buffer was redefined; a change only
					// in the lower 16 bits is reported as AppendPoints. For example, a move from
					// 0x00120005 to 0x00120006 gives AppendPoints, while a move from 0x00120005 to
					// 0x00130005 gives FullUpdate.
					retVal = ((newMagicNumber & 0xffff0000) != (previousMagicNumber & 0xffff0000)) ? ValueChangedState.FullUpdate : ValueChangedState.AppendPoints;
				}
				// The stored number is updated on every call, so each change is reported only
				// once, on the first call that sees it.
				previousMagicNumber = newMagicNumber;
			}
			return retVal;
		}

		/// <summary>
		/// Make sure all ValueStore objects are released.
		/// </summary>
		public void Dispose() {
			valueStoreY = null;
			valueStoreFastY = null;
			valueStoreX = null;
			valueStoreFastX = null;
		}

		/// <summary>
		/// Fill double array with X values from ValueStore.
		/// </summary>
		/// <param name="indexOfFirstItem">ValueStore index of first item.</param>
		/// <param name="numberOfItems">Number of items.</param>
		public double[] FillDoubleArrayX(long indexOfFirstItem, long numberOfItems) {
			double[] doubleArrayX = new double[numberOfItems];
			// On an invalid range or an exception, the array is still returned at full length,
			// filled with zeros.
			try {
				if ((indexOfFirstItem >= 0) && (indexOfFirstItem < BufferSize) && (NumberOfMeasuredItems > 0)) {
					if (indexOfFirstItem + numberOfItems <= BufferSize) {
						// VTR8 is passed as the value type code for every read in this class.
						valueStoreFastX.Fill8ByteArray((int)numberOfItems, doubleArrayX, VTR8, (int)indexOfFirstItem);
					} else {
						// The read wraps around the ring end and is split into two reads. With
						// BufferSize 100, first index 90 and 25 items, part 1 reads 10 items from
						// index 90 and part 2 reads 15 items from index 0.
						long numberOfItemsPart1 = BufferSize - indexOfFirstItem;
						long numberOfItemsPart2 = numberOfItems - BufferSize + indexOfFirstItem;
						double[] doubleArrayXTmp = new double[numberOfItemsPart1];
						double[] doubleArrayXTmp2 = new double[numberOfItemsPart2];
						valueStoreFastX.Fill8ByteArray((int)numberOfItemsPart1, doubleArrayXTmp, VTR8, (int)indexOfFirstItem);
						valueStoreFastX.Fill8ByteArray((int)numberOfItemsPart2, doubleArrayXTmp2, VTR8, 0);
						Array.Copy(doubleArrayXTmp, 0, doubleArrayX, 0, numberOfItemsPart1);
						Array.Copy(doubleArrayXTmp2, 0, doubleArrayX, numberOfItemsPart1, numberOfItemsPart2);
					}
					return doubleArrayX;
				}
			} catch (Exception) {
				// ignore
			}
			return doubleArrayX;
		}
		/// <summary>
		/// Fill double array with Y values from ValueStore.
		/// </summary>
		/// <param name="indexOfFirstItem">ValueStore index of first item.</param>
		/// <param name="numberOfItems">Number of items.</param>
		public double[] FillDoubleArrayY(long indexOfFirstItem, long numberOfItems) {
			long numberOfBasevaluesInItem = NumberOfBaseItemsY;
			// Each item holds NumberOfBaseItemsY doubles. Item counts and store offsets are
			// multiplied by that count, so with 2 base values, item 10 starts at raw offset 20.
			double[] doubleArrayY = new double[numberOfItems * numberOfBasevaluesInItem];
			try {
				if ((indexOfFirstItem >= 0) && (indexOfFirstItem < BufferSize) && (NumberOfMeasuredItems > 0)) {
					if ((indexOfFirstItem + numberOfItems) <= BufferSize) {
						valueStoreFastY.Fill8ByteArray((int)(numberOfItems * numberOfBasevaluesInItem), doubleArrayY, VTR8, (int)(indexOfFirstItem * numberOfBasevaluesInItem));
					} else {
						// Same wrap split as for X, counted in base values instead of items.
						long numberOfItemsPart1 = (BufferSize - indexOfFirstItem) * numberOfBasevaluesInItem;
						long numberOfItemsPart2 = (numberOfItems - BufferSize + indexOfFirstItem) * numberOfBasevaluesInItem;
						double[] doubleArrayYTmp = new double[numberOfItemsPart1];
						double[] doubleArrayYTmp2 = new double[numberOfItemsPart2];
						valueStoreFastY.Fill8ByteArray((int)numberOfItemsPart1, doubleArrayYTmp, VTR8, (int)(indexOfFirstItem * numberOfBasevaluesInItem));
						valueStoreFastY.Fill8ByteArray((int)numberOfItemsPart2, doubleArrayYTmp2, VTR8, 0);
						Array.Copy(doubleArrayYTmp, 0, doubleArrayY, 0, numberOfItemsPart1);
						Array.Copy(doubleArrayYTmp2, 0, doubleArrayY, numberOfItemsPart1, numberOfItemsPart2);
					}
					// Conversion runs only after both parts are copied, so it sees the whole array
					// at once. Zero-filled arrays from the failure paths are not converted.
					CalculateConvertedValueFunction?.Invoke(doubleArrayY);
					return doubleArrayY;
				}
			} catch (Exception) {
				// ignore
			}
			return doubleArrayY;
		}
		/// <summary>
		/// Get first value from Y ValueStore.
		/// </summary>
		/// <returns></returns>
		public double GetFirstYValue() {
			return GetValue(valueStoreFastY, IndexOfFirstItem);
		}
		/// <summary>
		/// Get last value from Y ValueStore.
		/// </summary>
		/// <returns></returns>
		public double GetLastYValue() {
			return GetValue(valueStoreFastY, IndexOfLastItem);
		}
		/// <summary>
		/// Get value from ValueStore.
		/// </summary>
		/// <param name="store">Store.</param>
		/// <param name="index">Index to value to be taken from ValueStore.</param>
		/// <returns></returns>
		public double GetValue(IValueStoreFastRedefinition store, long index) {
			double[] value = new double[1];
			// No range or null check is done here, and exceptions reach the caller.
			store.Fill8ByteArray(1, value, VTR8, (int)index);
			return value[0];
		}
		/// <summary>
		/// Get value from ValueStore.
		/// </summary>
		/// <param name="valueStoreIndex">Index to value to be taken from ValueStore.</param>
		/// <returns></returns>
		public double GetXValue(long valueStoreIndex) {
			double[] valueDouble = new double[1];
			try {
				if ((valueStoreFastX != null) && (valueStoreIndex >= 0) && (valueStoreIndex < BufferSize)) {
					valueStoreFastX.Fill8ByteArray(1, valueDouble, VTR8, (int)valueStoreIndex);
				}
			} catch {
			}
			return valueDouble[0];
		}
		/// <summary>
		/// Get Y value from ValueStore.
		/// </summary>
		/// <param name="valueStoreIndex">Index to value to be taked from ValueStore.</param>
		/// <returns></returns>
		public double GetYValue(long valueStoreIndex) {
			double[] valueDouble = new double[1];
			try {
				// Y reads are limited to the filled part of the buffer, while GetXValue accepts
				// any index below BufferSize.
				if ((valueStoreIndex >= 0) && (valueStoreIndex < BufferSizeCurrentlyFilled)) {
					valueStoreFastY.Fill8ByteArray(1, valueDouble, VTR8, (int)valueStoreIndex);
					CalculateConvertedValueFunction?.Invoke(valueDouble);
				}
			} catch {
			}
			return valueDouble[0];
		}
		/// <summary>
		/// Initialize fields for new measurement.
		/// </summary>
		public void InitForNewMeasurement() {
			// Resets to the same start value as the field initializer, so the next
			// CheckBufferState reports a change unless the store's magic number equals that value.
			previousMagicNumber = 0xaaaaaaaa;
		}
		/// <summary>
		/// Log values to writer object.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="title"></param>
		/// <param name="row"></param>
		/// <param name="column"></param>
		public void LogValueStoreData(DataLogWriter logger, string title, int row, int column) {
			logger.AddChart(title, row, column);
			logger.AddTextInfo("ValueStore:");
			logger.AddTextInfo("Size:", valueStoreY.MaximumNumberOfMeasuredItems);
			logger.AddTextInfo("NumberOfMeasuredItems:", NumberOfMeasuredItems);
			logger.AddTextInfo("IndexOfFirstItem:", valueStoreY.IndexOfFirstItem);
			logger.AddTextInfo("IndexOfLastItem (Calc):", IndexOfLastItem);
			logger.AddTextInfo("MagicNumber:", valueStoreY.MagicNumber);
			valueStoreY.GetDataBlockCount(out int blockCount);
			logger.AddTextInfo("BlockCount:", blockCount);

			// At most one buffer length is logged, starting at index 0. The data is in storage
			// order, not time order, once the ring has wrapped.
			long itemsToLog = Math.Min((int)NumberOfMeasuredItems, BufferSize);
			int blockState = 0;
			if (itemsToLog > 0) {
				double[] xArray = FillDoubleArrayX(0L, itemsToLog);
				double[] yArray = FillDoubleArrayY(0L, itemsToLog);
				logger.AddData(xArray, yArray, "Blue");
				valueStoreY.GetDataBlockCount(out int numBlocks);
				if (numBlocks > 0) {
					var iStartBlock = new int[numBlocks];
					var iEndBlock = new int[numBlocks];
					// Blocks are chained. Each start is looked up from the previous block's end,
					// so this order must be kept.
					valueStoreY.GetFirstBlockStartIndex(ref iStartBlock[0]);   // get index of first item
					valueStoreY.GetCurrentBlockEndIndex(iStartBlock[0], ref iEndBlock[0], ref blockState);   // index for end of block
					for (int i = 1; i < numBlocks; i++) {
						valueStoreY.GetNextBlockStartIndex(iEndBlock[i - 1], ref iStartBlock[i], ref blockState);     // index for specified item
						valueStoreY.GetCurrentBlockEndIndex(iStartBlock[i], ref iEndBlock[i], ref blockState);   // index for end of block
					}
					var xBlockStart = new double[numBlocks];
					var yBlockStart = new double[numBlocks];
					for (int iStart = 0; iStart < numBlocks; iStart++) {
						double xValue, yValue;
						// Indexes outside the logged arrays are plotted at (0, -1) so that each
						// block still gets a marker.
						if ((iStartBlock[iStart] < 0) || (iStartBlock[iStart] >= xArray.Length)) {
							xValue = 0.0;
							yValue = -1.0;
						} else {
							// Block indexes are used directly as positions in the X and Y arrays.
							// This holds because the arrays start at store index 0.
							xValue = xArray[iStartBlock[iStart]];
							yValue = yArray[iStartBlock[iStart]];
						}
						xBlockStart[iStart] = xValue;
						yBlockStart[iStart] = yValue;
					}
					var xBlockEnd = new double[numBlocks];
					var yBlockEnd = new double[numBlocks];
					for (int iEnd = 0; iEnd < numBlocks; iEnd++) {
						double xValue, yValue;
						if ((iEndBlock[iEnd] < 0) || (iEndBlock[iEnd] >= xArray.Length)) {
							xValue = 0.0;
							yValue = -1.0;
						} else {
							xValue = xArray[iEndBlock[iEnd]];
							yValue = yArray[iEndBlock[iEnd]];
						}
						xBlockEnd[iEnd] = xValue;
						yBlockEnd[iEnd] = yValue;
					}
					logger.AddData(xBlockStart, yBlockStart, "Transparent", SignalPointStyle.Triangle, 22, SignalLineStyle.NoLine, "StartTrigger");
					logger.AddData(xBlockEnd, yBlockEnd, "Transparent", SignalPointStyle.Triangle, 15, SignalLineStyle.NoLine, "StopTrigger");
				}
			}else {
				logger.AddTextInfo("BlockCount = 0 !!!!!");
			}
			logger.EndChart();
		}
		/// <summary>
		/// Use given instances for block signals.
		/// </summary>
		/// <param name="valueStoreYTmp"></param>
		public void SetSourceBuffers(IValueStore4 valueStoreYTmp) {
			if (valueStoreYTmp != null) {
				try {
					valueStoreY = valueStoreYTmp;
					// Both interfaces are taken with as, so a store that lacks the fast interface
					// leaves the fast field null. Exceptions here leave the fields set up to the
					// point of failure.
					valueStoreFastY = valueStoreYTmp as IValueStoreFastRedefinition;
					// The X store is always the time axis of the Y store.
					valueStoreX = valueStoreY.TimeAxis as IValueStore4;
					valueStoreFastX = valueStoreY.TimeAxis as IValueStoreFastRedefinition;
				} catch (Exception) {
					// ignore
				}
			} else {
				valueStoreY = null;
				valueStoreFastY = null;
				valueStoreX = null;
				valueStoreFastX = null;
			}
		}
	}
}
