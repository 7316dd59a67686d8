// Stand-in for the host's value store: ring buffers that hold a variable's measured values and their time axis. Written from what the XY plotter calls.
using System;
using torneTec.Common.Interop.COM;

namespace torneTec.Common.Interop.COM
{
    /// <summary>Value type codes of the raw store reads.</summary>
    public static class ValueTypeCodes
    {
        /// <summary>8-byte floating point (double).</summary>
        public const int VTR8 = 5;
    }
}

namespace torneTec.ValueStoreKernelLib3
{
    /// <summary>
    /// Store of measured items in a ring buffer. NumberOfMeasuredItems counts every item ever written
    /// (it keeps growing past the capacity); item n sits at ring index n % MaximumNumberOfMeasuredItems.
    /// </summary>
    public interface IValueStore4
    {
        int MaximumNumberOfMeasuredItems { get; }
        int IndexOfFirstItem { get; }
        int NumberOfMeasuredItems { get; }
        int NumberOfMeasuredItemsHigh { get; }
        int NumberOfMeasuredItemsLow { get; }
        int NumberOfBaseValuesInItem { get; }
        /// <summary>Low 16 bits change with new data, high 16 bits when the buffer is redefined.</summary>
        int MagicNumber { get; }
        /// <summary>The store holding one time stamp (seconds) per item, or null.</summary>
        object TimeAxis { get; }
        void GetDataBlockCount(out int blockCount);
        void GetCurrentBlockIndex(int itemIndex, out int blockIndex);
        void GetCurrentBlockStartIndex(int itemIndex, out int startIndex, out int blockState);
        void GetFirstBlockStartIndex(ref int startIndex);
        void GetCurrentBlockEndIndex(int startIndex, ref int endIndex, ref int blockState);
        void GetNextBlockStartIndex(int endIndex, ref int nextStartIndex, ref int blockState);
    }

    /// <summary>Bulk read of raw base values.</summary>
    public interface IValueStoreFastRedefinition
    {
        /// <summary>Copies count base values from raw offset rawStartIndex (no wrapping) into destination.</summary>
        void Fill8ByteArray(int count, double[] destination, int valueType, int rawStartIndex);
    }

    /// <summary>Gives the value source (the value store) of a variable connection.</summary>
    public interface IValueAccessAsObject
    {
        object SourceValue { get; }
    }

    /// <summary>
    /// Ring buffer of scalar doubles (one base value an item), one data block. A store made with a
    /// time axis keeps a second store of the same capacity for the time stamps, written in step.
    /// </summary>
    public class ValueStore : IValueStore4, IValueStoreFastRedefinition
    {
        private readonly object sync = new object();
        private readonly double[] buffer;
        private readonly ValueStore timeAxis;
        private long count;
        private int generation = 1;
        private int writeCounter;

        public ValueStore(int capacity, bool withTimeAxis)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }
            this.buffer = new double[capacity];
            this.timeAxis = withTimeAxis ? new ValueStore(capacity, false) : null;
        }

        /// <summary>Appends one item; with a time axis, its time stamp (seconds) too.</summary>
        public void Append(double value, double time)
        {
            this.timeAxis?.Append(time, 0.0);
            lock (this.sync)
            {
                this.buffer[this.count % this.buffer.Length] = value;
                this.count++;
                this.writeCounter++;
            }
        }

        /// <summary>Drops all items (redefinition: the high part of the magic number changes).</summary>
        public void Clear()
        {
            this.timeAxis?.Clear();
            lock (this.sync)
            {
                this.count = 0;
                this.writeCounter = 0;
                this.generation++;
            }
        }

        public int MaximumNumberOfMeasuredItems => this.buffer.Length;

        public int IndexOfFirstItem
        {
            get
            {
                lock (this.sync)
                {
                    return this.count <= this.buffer.Length ? 0 : (int)(this.count % this.buffer.Length);
                }
            }
        }

        public int NumberOfMeasuredItems
        {
            get { lock (this.sync) { return (int)Math.Min(this.count, int.MaxValue); } }
        }

        public int NumberOfMeasuredItemsHigh
        {
            get { lock (this.sync) { return (int)(this.count >> 32); } }
        }

        public int NumberOfMeasuredItemsLow
        {
            get { lock (this.sync) { return (int)(this.count & 0xffffffffL); } }
        }

        public int NumberOfBaseValuesInItem => 1;

        public int MagicNumber
        {
            get { lock (this.sync) { return (this.generation << 16) | (this.writeCounter & 0xffff); } }
        }

        public object TimeAxis => this.timeAxis;

        public void Fill8ByteArray(int count, double[] destination, int valueType, int rawStartIndex)
        {
            if (valueType != ValueTypeCodes.VTR8)
            {
                throw new NotSupportedException("Only 8-byte floating point reads are supported.");
            }
            lock (this.sync)
            {
                Array.Copy(this.buffer, rawStartIndex, destination, 0, count);
            }
        }

        // One block holds everything: it starts at the oldest item and ends at the newest.
        private int LastIndex => this.count > 0 ? (int)((this.count - 1) % this.buffer.Length) : -1;

        public void GetDataBlockCount(out int blockCount)
        {
            lock (this.sync) { blockCount = this.count > 0 ? 1 : 0; }
        }

        public void GetCurrentBlockIndex(int itemIndex, out int blockIndex)
        {
            lock (this.sync) { blockIndex = this.count > 0 ? 0 : -1; }
        }

        public void GetCurrentBlockStartIndex(int itemIndex, out int startIndex, out int blockState)
        {
            blockState = 0;
            startIndex = this.NumberOfMeasuredItems > 0 ? this.IndexOfFirstItem : -1;
        }

        public void GetFirstBlockStartIndex(ref int startIndex)
        {
            startIndex = this.NumberOfMeasuredItems > 0 ? this.IndexOfFirstItem : -1;
        }

        public void GetCurrentBlockEndIndex(int startIndex, ref int endIndex, ref int blockState)
        {
            lock (this.sync) { endIndex = this.LastIndex; }
        }

        public void GetNextBlockStartIndex(int endIndex, ref int nextStartIndex, ref int blockState)
        {
            nextStartIndex = -1;
        }
    }
}
