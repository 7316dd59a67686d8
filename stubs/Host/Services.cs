// Stand-in for the host's services and helpers: service provider, tool states, keyboard contexts, menus, icons, converters, extensions, messages. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.Common.Visualization;

namespace torneTec.Common.Visualization
{
    public delegate void InstrumentToolStateEventHandler(object sender);

    public delegate void SyncCursorPosChangedEventHandler(double newPos);

    /// <summary>The state the host's tools share with every instrument: measurement and synchronized time cursor.</summary>
    public interface IInstrumentToolState
    {
        bool TimeCursorAllowed { get; }
        bool SyncCursorEnabled { get; set; }
        double SyncCursorPosition { get; set; }
        bool MeasurementRunning { get; }
    }

    public interface IInstrumentToolStateEvents
    {
        event InstrumentToolStateEventHandler AfterMeasurementStarted;
        event InstrumentToolStateEventHandler AfterMeasurementStopped;
        event InstrumentToolStateEventHandler SyncCursorEnabled;
        event InstrumentToolStateEventHandler SyncCursorDisabled;
        event SyncCursorPosChangedEventHandler SyncCursorPosChanged;
    }

    /// <summary>The host's one tool-state object: starts and stops the measurement, keeps the time cursor.</summary>
    public class InstrumentToolState : IInstrumentToolState, IInstrumentToolStateEvents
    {
        private bool syncCursorEnabled;
        private double syncCursorPosition;
        private InstrumentToolStateEventHandler afterMeasurementStarted;
        private InstrumentToolStateEventHandler afterMeasurementStopped;
        private InstrumentToolStateEventHandler syncCursorEnabledEvent;
        private InstrumentToolStateEventHandler syncCursorDisabled;
        private SyncCursorPosChangedEventHandler syncCursorPosChanged;

        public bool TimeCursorAllowed => true;

        public bool MeasurementRunning { get; private set; }

        public bool SyncCursorEnabled
        {
            get => this.syncCursorEnabled;
            set
            {
                if (this.syncCursorEnabled != value)
                {
                    this.syncCursorEnabled = value;
                    (value ? this.syncCursorEnabledEvent : this.syncCursorDisabled)?.Invoke(this);
                }
            }
        }

        public double SyncCursorPosition
        {
            get => this.syncCursorPosition;
            set
            {
                this.syncCursorPosition = value;
                this.syncCursorPosChanged?.Invoke(value);
            }
        }

        public void StartMeasurement()
        {
            if (!this.MeasurementRunning)
            {
                this.MeasurementRunning = true;
                this.afterMeasurementStarted?.Invoke(this);
            }
        }

        public void StopMeasurement()
        {
            if (this.MeasurementRunning)
            {
                this.MeasurementRunning = false;
                this.afterMeasurementStopped?.Invoke(this);
            }
        }

        event InstrumentToolStateEventHandler IInstrumentToolStateEvents.AfterMeasurementStarted { add => this.afterMeasurementStarted += value; remove => this.afterMeasurementStarted -= value; }
        event InstrumentToolStateEventHandler IInstrumentToolStateEvents.AfterMeasurementStopped { add => this.afterMeasurementStopped += value; remove => this.afterMeasurementStopped -= value; }
        event InstrumentToolStateEventHandler IInstrumentToolStateEvents.SyncCursorEnabled { add => this.syncCursorEnabledEvent += value; remove => this.syncCursorEnabledEvent -= value; }
        event InstrumentToolStateEventHandler IInstrumentToolStateEvents.SyncCursorDisabled { add => this.syncCursorDisabled += value; remove => this.syncCursorDisabled -= value; }
        event SyncCursorPosChangedEventHandler IInstrumentToolStateEvents.SyncCursorPosChanged { add => this.syncCursorPosChanged += value; remove => this.syncCursorPosChanged -= value; }
    }

    /// <summary>The host's services by type. The tool state and the variable access manager exist from the start.</summary>
    public class ServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        private ServiceProvider()
        {
            var toolState = new InstrumentToolState();
            this.services[typeof(IInstrumentToolState)] = toolState;
            this.services[typeof(InstrumentToolState)] = toolState;
            var variables = new VariableAccessManager();
            this.services[typeof(IVaVariableAccessManager)] = variables;
            this.services[typeof(VariableAccessManager)] = variables;
        }

        public static ServiceProvider Instance { get; } = new ServiceProvider();

        public T GetService<T>() where T : class
        {
            lock (this.services)
            {
                return this.services.TryGetValue(typeof(T), out object service) ? service as T : null;
            }
        }

        /// <summary>Registers (or replaces) the service of type T.</summary>
        public void AddService<T>(T service) where T : class
        {
            lock (this.services)
            {
                this.services[typeof(T)] = service;
            }
        }
    }
}

namespace torneTec.Common.Keyboard
{
    /// <summary>A named set of keyboard shortcuts, layered on a parent context.</summary>
    public interface IKeyboardContext
    {
        string Name { get; }
        IKeyboardContext Parent { get; }
    }

    public class KeyboardContextImpl : IKeyboardContext
    {
        public KeyboardContextImpl(string name, IKeyboardContext parent)
        {
            this.Name = name;
            this.Parent = parent;
        }

        public string Name { get; }

        public IKeyboardContext Parent { get; }
    }
}

namespace torneTec.Visualization.Instruments.Messages
{
    /// <summary>A message for the host's message list.</summary>
    public abstract class VisualizationMessage
    {
        protected VisualizationMessage(string text)
        {
            this.Text = text;
        }

        public string Text { get; }

        public override string ToString() => this.Text;
    }

    public class WarningConnectionImportFailed : VisualizationMessage
    {
        public WarningConnectionImportFailed(string instrumentName, string variablePath)
            : base($"Instrument '{instrumentName}': the connection to '{variablePath}' could not be imported.")
        {
        }
    }

    public class WarningConnectionImportWrongParameters : VisualizationMessage
    {
        public WarningConnectionImportWrongParameters(string instrumentName)
            : base($"Instrument '{instrumentName}': a connection could not be imported because of wrong parameters.")
        {
        }
    }

    /// <summary>Collects the messages and writes them to the trace.</summary>
    public class MessageHandler
    {
        private readonly List<VisualizationMessage> messages = new List<VisualizationMessage>();

        public static MessageHandler Instance { get; } = new MessageHandler();

        public event EventHandler MessageSubmitted;

        public IReadOnlyList<VisualizationMessage> Messages => this.messages;

        public void SubmitMessage(VisualizationMessage message)
        {
            this.messages.Add(message);
            Trace.WriteLine(message.Text, message is WarningConnectionImportFailed || message is WarningConnectionImportWrongParameters ? "Warning" : "Message");
            this.MessageSubmitted?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace torneTec.Visualization
{
    /// <summary>The feature set of the running host. The stand-in host runs with the full set.</summary>
    public static class VisualizationFeatures
    {
        public static bool Full => true;
    }

    public static class ContextMenuStripMerger
    {
        /// <summary>Appends the items of second to first (after a separator if asked); returns the merged menu.</summary>
        public static ContextMenuStrip Merge(ContextMenuStrip first, ContextMenuStrip second, bool separator)
        {
            if (first == null)
            {
                return second;
            }
            if (second == null || second.Items.Count == 0)
            {
                return first;
            }
            if (separator && first.Items.Count > 0)
            {
                first.Items.Add(new ToolStripSeparator());
            }
            var items = new ToolStripItem[second.Items.Count];
            second.Items.CopyTo(items, 0);
            foreach (ToolStripItem item in items)
            {
                first.Items.Add(item);
            }
            return first;
        }
    }

    /// <summary>Files an instrument refers to (pictures). The stand-in host keeps them where they are.</summary>
    public static class InstrumentRelatedFileManagerAccess
    {
        public static void Register(ref string path, object client)
        {
        }
    }

    /// <summary>The icon the host's instrument catalog shows for an instrument type.</summary>
    public class InstrumentIcon
    {
        public InstrumentIcon(Icon icon)
        {
            this.Icon = icon;
        }

        public Icon Icon { get; }
    }

    /// <summary>Type converter of instruments: the property grid shows their browsable properties.</summary>
    public class InstrumentRootConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return value == null ? PropertyDescriptorCollection.Empty : TypeDescriptor.GetProperties(value, attributes ?? new Attribute[] { BrowsableAttribute.Yes });
        }
    }

    public static class HostExtensions
    {
        /// <summary>The value stored under name, as T.</summary>
        public static T GetValue<T>(this SerializationInfo info, string name) => (T)info.GetValue(name, typeof(T));

        /// <summary>The text cut to at most maxLength characters.</summary>
        public static string Limit(this string text, int maxLength) => text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
    }
}

// Host namespaces the plotter imports without using anything from them.
namespace torneTec.Common.Attributes { internal static class NamespaceMarker { } }
namespace torneTec.Runtime.InteropServices { internal static class NamespaceMarker { } }
namespace torneTec.Instruments.Variables { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.XGrid.Types { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.Types { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.Extensibility { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.Helpers { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.Xml { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.DragDrop { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.UI.PropertyGrid { internal static class NamespaceMarker { } }
namespace torneTec.Visualization.Instruments.Editors { internal static class NamespaceMarker { } }
