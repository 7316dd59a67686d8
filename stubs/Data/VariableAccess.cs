// Stand-in for the host's variable access library: variable infos, accessors, the access manager and its data transmission events. Written from what the XY plotter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.DataTypes;
using torneTec.Common.MeasurementConfiguration;
using torneTec.ValueStoreKernelLib3;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace torneTec.Common.VariableAccessLib
{
    public enum VaVariableAccessType
    {
        Vatio
    }

    public enum VaVariableCharacteristicsConstants
    {
        VA_AUTOREFRESHED_VALUE,
        VA_FIELD_OR_EQUIVALENT_DATA_MEMBER,
        VA_AUTOREFRESHED_ARRAY_SIGNAL,
        VA_VALUE_OF_CONTINUOUS_EQUATIONS,
        Vaoo_Device,
        BIT_VARIABLE,
        DERIVED,
        IMPLICIT,
        MEMBER_OF_ARRAY,
        MEMBER_OF_STRUCT
    }

    /// <summary>How a variable's values are shown: raw source values or converted values.</summary>
    public enum ValueConversionMode
    {
        SourceMode,
        ConvertedMode,
        ValueConversion,
        CustomValueConversion
    }

    public interface IVaVariableInfo
    {
        string Name { get; }
        string Unit { get; }
        BaseType DataType { get; }
        VaVariableCharacteristicsConstants VariableCharacteristics { get; }
        /// <summary>Array dimensions; null for scalars.</summary>
        IList<int> Dimensions { get; }
    }

    /// <summary>Variable of a platform (device).</summary>
    public interface IVaDeviceVariableInfo : IVaVariableInfo
    {
        string Path { get; }
        string DeviceName { get; }
        string RasterName { get; }
        string DefaultRaster { get; }
        double SamplingPeriod { get; }
    }

    public interface IVaBufferSignal
    {
        IRaster Raster { get; }
    }

    /// <summary>Variable that is measured in one or more rasters.</summary>
    public interface IVaBufferVariableInfo : IVaVariableInfo
    {
        IVaBufferSignal Signal { get; }
        IEnumerable<IRaster> UsedRasters { get; }
        IVaVariableInfo GetVariableInfo(IRaster raster);
    }

    [Guid("b4f9ed9a-407b-4c8d-8876-c6c9b94608cf")]
    public interface IVaVariableInfos : IEnumerable<IVaVariableInfo>
    {
        int Count { get; }
        IVaVariableInfo Item(int index);
        void Add(IVaVariableInfo variableInfo);
    }

    /// <summary>A variable that stands for another one (a mapping), resolved while that variable exists.</summary>
    public interface IVaMappingVariableInfo : IVaVariableInfo
    {
        bool IsResolved { get; }
    }

    /// <summary>Serializable form of a variable connection, as automation sees it.</summary>
    public interface IVariablePathSerialization
    {
        object ConnectionAutomationObject { get; }
    }

    /// <summary>Access to one variable's values.</summary>
    public interface IVaVariableAccessor
    {
        IVaVariableInfo VariableInfo { get; }
        /// <summary>The value source (an IValueStore4).</summary>
        object SourceValue { get; }
        /// <summary>Raised (sender = accessor) after new values were written to the source.</summary>
        event EventHandler ValuesChanged;
    }

    /// <summary>Accessor that can be asked to deliver its values.</summary>
    public interface IVaRequestValue
    {
        bool SupportsSectionLoading { get; }
        ulong NumberOfSamples { get; }
        void RequestIndexSection(ulong startIndex, ulong endIndex);
        void Request();
    }

    /// <summary>Variable browser selection.</summary>
    public interface IVaVariableSelection2
    {
        void ClearGUISelection();
        void SelectVariables(IVaVariableInfos variables, bool select);
    }

    /// <summary>Variables decoded from drag-and-drop or clipboard data.</summary>
    public interface IVaVariableDataObject
    {
        IVaVariableInfos VariableInfos { get; }
    }

    public interface IVaVariableAccessManager
    {
        IVaVariableAccessor GetVariableAccessor(IVaVariableInfo variableInfo, VaVariableAccessType accessType);
        /// <summary>Creates an empty collection for typeof(IVaVariableInfos).GUID; null for other ids.</summary>
        object CreateInstance(Guid typeId);
        IVaVariableDataObject GetVariableDataObject(ComTypes.IDataObject dataObject);
        /// <summary>The variable browser selection; null when there is no browser.</summary>
        object VariableSelection { get; }
    }

    public delegate void VaDataTransmissionEventHandler();

    /// <summary>Raised around each batch of new values.</summary>
    public interface IVaVariableAccessManagerEvents
    {
        event VaDataTransmissionEventHandler OnDataTransmissionPrepare;
        event VaDataTransmissionEventHandler OnDataTransmissionComplete;
    }

    public class VariableInfoCollection : IVaVariableInfos
    {
        private readonly List<IVaVariableInfo> items = new List<IVaVariableInfo>();

        public int Count => this.items.Count;

        public IVaVariableInfo Item(int index) => this.items[index];

        public void Add(IVaVariableInfo variableInfo) => this.items.Add(variableInfo);

        public IEnumerator<IVaVariableInfo> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();
    }

    /// <summary>A measured scalar variable with its value store (values plus time axis).</summary>
    public class VariableInfo : IVaDeviceVariableInfo, IVariablePathSerialization, IVaBufferVariableInfo, IVaBufferSignal
    {
        internal VariableInfo(string name, string unit, MeasurementPlatform platform, int capacity)
        {
            this.Name = name;
            this.Unit = unit ?? string.Empty;
            this.DeviceName = platform.Name;
            this.Raster = platform.Raster;
            this.Store = new ValueStore(capacity, true);
            this.Accessor = new VariableAccessor(this);
        }

        public string Name { get; }
        public string Unit { get; }
        public string DeviceName { get; }
        public string Path => this.DeviceName + "/" + this.Name;
        public string RasterName => null;
        public string DefaultRaster => null;
        /// <summary>Time between two samples in seconds; 0 when unknown.</summary>
        public double SamplingPeriod { get; set; }
        public BaseType DataType => BaseType.Float64;
        public VaVariableCharacteristicsConstants VariableCharacteristics => VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_VALUE;
        public IList<int> Dimensions => null;
        public ValueStore Store { get; }
        public VariableAccessor Accessor { get; }
        /// <summary>The raster the variable is measured in.</summary>
        public IRaster Raster { get; }
        public IVaBufferSignal Signal => this;
        public IEnumerable<IRaster> UsedRasters => new[] { this.Raster };
        public IVaVariableInfo GetVariableInfo(IRaster raster) => raster == this.Raster ? this : null;
        /// <summary>The variable info itself stands for the connection in automation.</summary>
        public object ConnectionAutomationObject => this;

        public override string ToString() => this.Path;
    }

    /// <summary>A mapping to the variable with the target name; it keeps its own values.</summary>
    public class MappingVariableInfo : VariableInfo, IVaMappingVariableInfo
    {
        private readonly VariableAccessManager manager;

        internal MappingVariableInfo(string name, string targetName, MeasurementPlatform platform, int capacity, VariableAccessManager manager)
            : base(name, string.Empty, platform, capacity)
        {
            this.TargetName = targetName;
            this.manager = manager;
        }

        public string TargetName { get; }

        public bool IsResolved => this.manager.FindVariable(this.TargetName) != null;
    }

    /// <summary>The one accessor of a variable: gives its value store and tells about new values.</summary>
    public class VariableAccessor : IVaVariableAccessor, IVaRequestValue
    {
        private readonly VariableInfo info;

        internal VariableAccessor(VariableInfo info)
        {
            this.info = info;
        }

        public IVaVariableInfo VariableInfo => this.info;
        public object SourceValue => this.info.Store;
        public event EventHandler ValuesChanged;

        public bool SupportsSectionLoading => false;
        public ulong NumberOfSamples => (ulong)this.info.Store.NumberOfMeasuredItems;

        // The values are already in the store: a request only announces them again.
        public void RequestIndexSection(ulong startIndex, ulong endIndex) => this.RaiseValuesChanged();
        public void Request() => this.RaiseValuesChanged();

        internal void RaiseValuesChanged() => this.ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Knows the measured variables, gives their accessors and writes new values. Values written
    /// between BeginTransmission and EndTransmission form one data transmission:
    /// OnDataTransmissionPrepare, then ValuesChanged of each written variable, then OnDataTransmissionComplete.
    /// A Write outside a transmission announces its value at once.
    /// </summary>
    public class VariableAccessManager : IVaVariableAccessManager, IVaVariableAccessManagerEvents
    {
        /// <summary>Drag-and-drop / clipboard format of variable lists (one the plug-in accepts).</summary>
        public const string VariableClipboardFormat = "torneTec Variable Information";

        private readonly List<VariableInfo> variables = new List<VariableInfo>();
        private readonly List<VariableInfo> written = new List<VariableInfo>();
        private readonly int capacity;
        private readonly MeasurementPlatform platform;
        private bool transmitting;

        /// <param name="deviceName">Platform name, the first part of each variable path.</param>
        /// <param name="capacity">Ring buffer size (items) of each variable's value store.</param>
        public VariableAccessManager(string deviceName = "Platform", int capacity = 100000)
        {
            this.platform = new MeasurementPlatform(deviceName, "Periodic");
            this.capacity = capacity;
        }

        public string DeviceName => this.platform.Name;

        public IReadOnlyList<VariableInfo> Variables => this.variables;

        /// <summary>The variable browser's selection (an IVaVariableSelection2) the host sets; null while there is no browser.</summary>
        public object VariableSelection { get; set; }

        public event VaDataTransmissionEventHandler OnDataTransmissionPrepare;
        public event VaDataTransmissionEventHandler OnDataTransmissionComplete;

        /// <summary>Registers a measured scalar variable; capacity 0 takes the manager's store size.</summary>
        public VariableInfo AddVariable(string name, string unit = "", int capacity = 0)
        {
            var info = new VariableInfo(name, unit, this.platform, capacity > 0 ? capacity : this.capacity);
            this.variables.Add(info);
            return info;
        }

        /// <summary>Registers a mapping variable that stands for the variable named targetName.</summary>
        public MappingVariableInfo AddMapping(string name, string targetName)
        {
            var info = new MappingVariableInfo(name, targetName, this.platform, this.capacity, this);
            this.variables.Add(info);
            return info;
        }

        /// <summary>The variable with this name or path; null if unknown.</summary>
        public VariableInfo FindVariable(string nameOrPath)
        {
            return this.variables.Find(v => v.Name == nameOrPath || v.Path == nameOrPath);
        }

        public IVaVariableAccessor GetVariableAccessor(IVaVariableInfo variableInfo, VaVariableAccessType accessType)
        {
            return (variableInfo as VariableInfo)?.Accessor ?? this.FindVariable(variableInfo?.Name)?.Accessor;
        }

        public object CreateInstance(Guid typeId)
        {
            return typeId == typeof(IVaVariableInfos).GUID ? new VariableInfoCollection() : null;
        }

        /// <summary>Data object carrying the given variables in VariableClipboardFormat.</summary>
        public static DataObject CreateDataObject(IEnumerable<IVaVariableInfo> variableInfos)
        {
            var collection = new VariableInfoCollection();
            foreach (IVaVariableInfo info in variableInfos)
            {
                collection.Add(info);
            }
            var data = new DataObject();
            data.SetData(VariableClipboardFormat, collection);
            return data;
        }

        /// <summary>
        /// Reads the variables from a data object in VariableClipboardFormat: a variable list,
        /// a single variable or text with one variable name or path a line.
        /// </summary>
        public IVaVariableDataObject GetVariableDataObject(ComTypes.IDataObject dataObject)
        {
            var result = new VariableInfoCollection();
            object data = (dataObject as System.Windows.Forms.IDataObject)?.GetData(VariableClipboardFormat);
            if (data is IEnumerable<IVaVariableInfo> list)
            {
                foreach (IVaVariableInfo info in list)
                {
                    result.Add(info);
                }
            }
            else if (data is IVaVariableInfo single)
            {
                result.Add(single);
            }
            else if (data is string text)
            {
                foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    VariableInfo info = this.FindVariable(line.Trim());
                    if (info != null)
                    {
                        result.Add(info);
                    }
                }
            }
            return new VariableDataObject(result);
        }

        /// <summary>Starts a data transmission: raises OnDataTransmissionPrepare.</summary>
        public void BeginTransmission()
        {
            lock (this.written)
            {
                this.transmitting = true;
            }
            this.OnDataTransmissionPrepare?.Invoke();
        }

        /// <summary>Ends a data transmission: announces the written variables, then raises OnDataTransmissionComplete.</summary>
        public void EndTransmission()
        {
            VariableInfo[] changed;
            lock (this.written)
            {
                this.transmitting = false;
                changed = this.written.ToArray();
                this.written.Clear();
            }
            foreach (VariableInfo info in changed)
            {
                info.Accessor.RaiseValuesChanged();
            }
            this.OnDataTransmissionComplete?.Invoke();
        }

        /// <summary>Appends one sample (time in seconds) to the variable's value store.</summary>
        public void Write(VariableInfo variable, double time, double value)
        {
            variable.Store.Append(value, time);
            lock (this.written)
            {
                if (this.transmitting)
                {
                    if (!this.written.Contains(variable))
                    {
                        this.written.Add(variable);
                    }
                    return;
                }
            }
            variable.Accessor.RaiseValuesChanged();
        }

        /// <summary>Appends one sample to every registered variable, values in registration order.</summary>
        public void WriteRow(double time, params double[] values)
        {
            for (int i = 0; i < values.Length && i < this.variables.Count; i++)
            {
                this.Write(this.variables[i], time, values[i]);
            }
        }

        /// <summary>Drops all values of all variables (the stores report a redefinition).</summary>
        public void ClearValues()
        {
            foreach (VariableInfo info in this.variables)
            {
                info.Store.Clear();
                info.Accessor.RaiseValuesChanged();
            }
        }

        private sealed class VariableDataObject : IVaVariableDataObject
        {
            public VariableDataObject(IVaVariableInfos infos)
            {
                this.VariableInfos = infos;
            }

            public IVaVariableInfos VariableInfos { get; }
        }
    }
}
