// Stand-in for the host's core: the variable managers (one connection place of an instrument: main variable, values, conversion). Written from what the XY plotter calls.
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common.DataTypes;
using torneTec.Common.VariableAccessLib;
using torneTec.ValueStoreKernelLib3;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization
{
    public class ConnectionChangeEventArgs : EventArgs
    {
        public ConnectionChangeEventArgs(IVaVariableAccessor oldAccessor, IVaVariableAccessor newAccessor)
        {
            this.OldAccessor = oldAccessor;
            this.NewAccessor = newAccessor;
        }

        public IVaVariableAccessor OldAccessor { get; }

        public IVaVariableAccessor NewAccessor { get; }
    }

    public delegate void MainConnectionChangeEventHandler(VariableManagerBase sender, ConnectionChangeEventArgs e);

    public delegate void ValueConversionModeChangedEventHandler(ValueConversionMode newMode);

    /// <summary>The main variable of a manager, as the connection sees it.</summary>
    public class MainVariableConnection
    {
        internal IVaVariableInfo VariableInfo { get; set; }

        public IVaVariableInfo GetVariableInfo() => this.VariableInfo;
    }

    /// <summary>The accessor that delivers the main variable's values.</summary>
    public class MainVariableAdapter
    {
        public IVaVariableAccessor VariableAccessor { get; internal set; }
    }

    /// <summary>
    /// One connection place of an instrument. SetMainConnection takes the accessor of the connected
    /// variable (null: disconnected) and raises MainConnectionChanged and VariableChanged; new values of
    /// the accessor are passed on as ValueChanged (sender: this manager).
    /// </summary>
    [Serializable]
    public abstract class VariableManagerBase : ISerializable, IDisposable
    {
        private IVaVariableAccessor accessor;
        private string savedVariablePath;

        protected VariableManagerBase()
        {
            this.Guid = Guid.NewGuid();
        }

        protected VariableManagerBase(SerializationInfo info, StreamingContext context)
        {
            this.Guid = info.GetValue<Guid>("Guid");
            this.Enabled = info.GetBoolean("Enabled");
            this.savedVariablePath = info.GetString("MainVariablePath");
        }

        public event EventHandler VariableChanged;

        public event EventHandler ValueChanged;

        public event MainConnectionChangeEventHandler MainConnectionChanged;

        public Guid Guid { get; }

        public bool Enabled { get; set; } = true;

        public ConnectionObject ConnectionObject { get; private set; }

        public object Owner { get; private set; }

        public MainVariableConnection MainVariable { get; } = new MainVariableConnection();

        public MainVariableAdapter MainVariableAdapter { get; } = new MainVariableAdapter();

        public bool IsConnected => this.accessor != null;

        public IVaVariableInfo GetVariableInfo() => this.MainVariable.GetVariableInfo();

        public VaVariableCharacteristicsConstants VariableCharacteristics => this.GetVariableInfo()?.VariableCharacteristics ?? VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_VALUE;

        public int[] Dimensions
        {
            get
            {
                var dimensions = this.GetVariableInfo()?.Dimensions;
                if (dimensions == null)
                {
                    return null;
                }
                var result = new int[dimensions.Count];
                dimensions.CopyTo(result, 0);
                return result;
            }
        }

        public BaseType DataType => this.GetVariableInfo()?.DataType ?? BaseType.Invalid;

        public double SamplingPeriod => (this.GetVariableInfo() as IVaDeviceVariableInfo)?.SamplingPeriod ?? 0.0;

        public bool IsRecordedVariable => false;

        public bool IsMappingVariableInfo => this.GetVariableInfo() is IVaMappingVariableInfo;

        public bool IsMappingValid => true;

        public bool IsMappingResolvedToVariable => (this.GetVariableInfo() as IVaMappingVariableInfo)?.IsResolved ?? true;

        public string DisplayName => this.GetVariableInfo()?.Name ?? string.Empty;

        public string DeviceDisplayName => (this.GetVariableInfo() as IVaDeviceVariableInfo)?.DeviceName;

        public string RasterName => (this.GetVariableInfo() as IVaDeviceVariableInfo)?.RasterName;

        /// <summary>The source of the connected variable's values (its value store), or null.</summary>
        public object SourceValue => this.accessor?.SourceValue;

        /// <summary>Binds the manager to its instrument; owner is the instrument, whose connection object it uses.</summary>
        public void Initialize(object clientComponentAccessProvider, object owningInstrumentsAttributes, object globalDisplayFormat, object owner)
        {
            this.Owner = owner;
            this.ConnectionObject = (owner as ConnectableInstrument)?.ConnectionObjectInternal;
        }

        public void SetMainConnection(IVaVariableAccessor variableAccessor)
        {
            IVaVariableAccessor old = this.accessor;
            if (ReferenceEquals(old, variableAccessor))
            {
                return;
            }
            if (old != null)
            {
                old.ValuesChanged -= this.Accessor_ValuesChanged;
            }
            this.accessor = variableAccessor;
            this.MainVariable.VariableInfo = variableAccessor?.VariableInfo;
            this.MainVariableAdapter.VariableAccessor = variableAccessor;
            if (variableAccessor != null)
            {
                variableAccessor.ValuesChanged += this.Accessor_ValuesChanged;
            }
            this.MainConnectionChanged?.Invoke(this, new ConnectionChangeEventArgs(old, variableAccessor));
            this.VariableChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool VariableIsSupported(IVaVariableInfo variable) => this.ConnectionObject?.VariableIsSupported(variable) ?? true;

        /// <summary>
        /// Replaces the label macros with the connected variable's data: name ({%CONNECTION%},
        /// {%VARIABLE%}, {%SIGNALNAME%}), unit, path, block (the path before the name), platform,
        /// data type, value mode and instrument name; the ones the stand-in variables lack become empty.
        /// </summary>
        public string ReplaceMacros(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            IVaVariableInfo info = this.GetVariableInfo();
            string name = info?.Name ?? string.Empty;
            string unit = info?.Unit ?? string.Empty;
            string path = (info as IVaDeviceVariableInfo)?.Path ?? name;
            int slash = path.LastIndexOf('/');
            string block = slash > 0 ? path.Substring(0, slash) : string.Empty;
            text = text
                .Replace("{%CONNECTION%}", name).Replace("{%VARIABLE%}", name).Replace("{%SIGNALNAME%}", name)
                .Replace("{%CONUNIT%}", unit).Replace("{%UNIT%}", unit)
                .Replace("{%ORIGINPATH%}", path).Replace("{%PATH%}", path).Replace("{%URI%}", path)
                .Replace("{%CONBLOCK%}", block).Replace("{%BLOCK%}", block).Replace("{%STRUCT%}", block)
                .Replace("{%DEVICE%}", this.DeviceDisplayName ?? string.Empty)
                .Replace("{%DATATYPE%}", info != null ? info.DataType.ToString() : string.Empty)
                .Replace("{%DISPLAYMODE%}", this.ModeText).Replace("{%MODE%}", this.ModeText)
                .Replace("{%INSTRUMENTDESCRIPTION%}", string.Empty)
                .Replace("{%INSTRUMENT%}", (this.Owner as InstrumentCore)?.Name ?? string.Empty);
            foreach (string empty in new[] { "{%DESCRIPTION%}", "{%INDEX%}", "{%MAXHARDLIMIT%}", "{%MAXWEAKLIMIT%}", "{%MINHARDLIMIT%}", "{%MINWEAKLIMIT%}" })
            {
                text = text.Replace(empty, string.Empty);
            }
            return text;
        }

        /// <summary>Reconnects the variable saved with the manager (after loading; Initialize first).</summary>
        public void LoadConnections()
        {
            if (!string.IsNullOrEmpty(this.savedVariablePath) && this.ConnectionObject != null && !this.IsConnected)
            {
                IVaVariableInfo info = FindVariable(this.ConnectionObject.VarAccessManager, this.savedVariablePath);
                if (info != null)
                {
                    bool ignore = this.ConnectionObject.IgnoreConnectingAllowed;
                    this.ConnectionObject.IgnoreConnectingAllowed = true;
                    this.ConnectionObject.ConnectAsMainVariable(info, this);
                    this.ConnectionObject.IgnoreConnectingAllowed = ignore;
                }
            }
        }

        /// <summary>Remembers the connected variable's path for saving.</summary>
        public void SaveConnections()
        {
            IVaVariableInfo info = this.GetVariableInfo();
            this.savedVariablePath = (info as IVaDeviceVariableInfo)?.Path ?? info?.Name;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            this.SaveConnections();
            info.AddValue("Guid", this.Guid);
            info.AddValue("Enabled", this.Enabled);
            info.AddValue("MainVariablePath", this.savedVariablePath);
        }

        public virtual void Dispose()
        {
            if (this.accessor != null)
            {
                this.accessor.ValuesChanged -= this.Accessor_ValuesChanged;
                this.accessor = null;
            }
        }

        internal virtual string ModeText => string.Empty;

        /// <summary>Finds a variable by path or name through the access manager's text drop format.</summary>
        internal static IVaVariableInfo FindVariable(IVaVariableAccessManager manager, string pathOrName)
        {
            if (manager == null || string.IsNullOrEmpty(pathOrName))
            {
                return null;
            }
            var data = new DataObject();
            data.SetData(ConnectionObject.VariableClipboardFormats[1], pathOrName);
            IVaVariableInfos infos = manager.GetVariableDataObject(data)?.VariableInfos;
            return infos != null && infos.Count > 0 ? infos.Item(0) : null;
        }

        private void Accessor_ValuesChanged(object sender, EventArgs e) => this.ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Custom value conversion of a variable manager (off unless enabled).</summary>
    public class CustomValueConversion : ICustomValueConversionInternal, IViCustomValueConversion
    {
        private bool enabled;

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get => this.enabled;
            set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    this.EnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>Connection assignment of a variable manager (the host's assignment mode).</summary>
    public class ConnectionAssignment : IConnectionAssignmentInternal, IViConnectionAssignment
    {
    }

    /// <summary>
    /// The variable manager instruments derive from: adds value conversion, the property-grid view and
    /// automation access to the main variable.
    /// </summary>
    [Serializable]
    public class VariableManager : VariableManagerBase, IValueAccessAsObject, ISupportsMainVariableInternal
    {
        private ValueConversionMode valueConversionMode = ValueConversionMode.ConvertedMode;
        private VariableManagerPropertyAccess propertyAccess;

        public VariableManager()
        {
        }

        protected VariableManager(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.valueConversionMode = info.GetValue<ValueConversionMode>("ValueConversionMode");
        }

        public event ValueConversionModeChangedEventHandler ValueConversionModeChanged;

        public virtual VaVariableAccessType VarAccessType => VaVariableAccessType.Vatio;

        public ValueConversionMode ValueConversionMode
        {
            get => this.valueConversionMode;
            set
            {
                if (this.valueConversionMode != value)
                {
                    this.valueConversionMode = value;
                    this.ValueConversionModeChanged?.Invoke(value);
                }
            }
        }

        public CustomValueConversion CustomValueConversion { get; } = new CustomValueConversion();

        public IConnectionAssignmentInternal ConnectionAssignment { get; } = new ConnectionAssignment();

        public VariableManagerPropertyAccess VariableManagerPropertyAccess => this.propertyAccess ?? (this.propertyAccess = this.CreateVariableManagerPropertyAccess());

        protected virtual object RelatedAutomationObject => null;

        internal override string ModeText => this.valueConversionMode.ToString();

        public virtual VariableManagerPropertyAccess CreateVariableManagerPropertyAccess() => new VariableManagerPropertyAccess(this);

        /// <summary>Converts source values to the shown values in place (the stand-in variables carry no conversion).</summary>
        public void ConvertValues(double[] values)
        {
        }

        /// <summary>Shows the manager's properties in a small property-grid window.</summary>
        public void ShowProperties()
        {
            using (var form = new Form { Text = this.DisplayName, Width = 400, Height = 400, StartPosition = FormStartPosition.CenterParent })
            {
                var close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(new System.Windows.Forms.PropertyGrid { Dock = DockStyle.Fill, SelectedObject = this.VariableManagerPropertyAccess });
                form.Controls.Add(close);
                form.AcceptButton = form.CancelButton = close;
                form.ShowDialog();
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ValueConversionMode", this.valueConversionMode);
        }

        bool ISupportsMainVariableInternal.IsMainVariableValid => this.IsConnected;

        object ISupportsMainVariableInternal.MainVariable
        {
            get
            {
                IVaVariableInfo info = this.GetVariableInfo();
                return (info as IVariablePathSerialization)?.ConnectionAutomationObject ?? info;
            }
            set
            {
                if (this.ConnectionObject is IAutomationMainVariableSupport support)
                {
                    support.ConnectMainVariable(value, this);
                }
                else
                {
                    this.ConnectionObject?.ConnectAsMainVariable(this.ConnectionObject.GetVariableInfoForAutomationObject(value), this);
                }
            }
        }
    }
}
