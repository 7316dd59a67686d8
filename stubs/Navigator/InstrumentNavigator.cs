// Stand-in for the host's instrument navigator parts: the instrument node, the variable elements and the node commands. Written from what the XY plotter calls.
using System.Drawing;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Instruments.Navigator
{
    /// <summary>The node of a connectable instrument: shows the instrument name, selects the instrument.</summary>
    public class ConnectableInstrumentNavigatorInfo : NavigatorInfoBase
    {
        public ConnectableInstrumentNavigatorInfo(ConnectableInstrument instrument)
        {
            this.Instrument = instrument;
            this.ElementsInternal.Add(new InstrumentNameElement(instrument));
        }

        public ConnectableInstrument Instrument { get; }

        public override bool IsSelected => this.Instrument.IsSelected();

        public override void Select() => this.Instrument.Select();

        public override void AddToSelection() => this.Instrument.Select(true);

        public override void DeselectInternal()
        {
        }

        private sealed class InstrumentNameElement : NavigatorItemTextElement
        {
            private readonly ConnectableInstrument instrument;

            public InstrumentNameElement(ConnectableInstrument instrument)
            {
                this.instrument = instrument;
            }

            public override string Text => this.instrument.Name;
        }
    }

    /// <summary>A dot showing the connection state of a variable: green connected, gray unconnected, red disabled.</summary>
    public class ConnectionElement : NavigatorItemElement
    {
        public ConnectionElement(VariableManager variableManager)
        {
            this.VariableManager = variableManager;
        }

        public VariableManager VariableManager { get; }

        public override int NecessaryWidth => 12;

        public override void Draw(Graphics g, NavigatorItemState state)
        {
            VariableManager vm = this.VariableManager;
            Brush brush = vm == null || !vm.IsConnected ? Brushes.Gray : vm.Enabled ? Brushes.LimeGreen : Brushes.Red;
            Rectangle r = this.Bounds;
            int size = System.Math.Min(8, System.Math.Min(r.Width, r.Height));
            g.FillEllipse(brush, r.Left + (r.Width - size) / 2, r.Top + (r.Height - size) / 2, size, size);
        }
    }

    /// <summary>The data type of the connected variable (empty while unconnected).</summary>
    public class VariableTypeElement : NavigatorItemTextElement
    {
        public VariableTypeElement(VariableManager variableManager)
        {
            this.VariableManager = variableManager;
        }

        public VariableManager VariableManager { get; }

        public override string Text => this.VariableManager != null && this.VariableManager.IsConnected ? this.VariableManager.DataType.ToString() : string.Empty;
    }

    /// <summary>The display name of the connected variable.</summary>
    public class VariableNameElement : NavigatorItemTextElement
    {
        public VariableNameElement(VariableManager variableManager)
        {
            this.VariableManager = variableManager;
        }

        public VariableManager VariableManager { get; }

        public override string Text => this.VariableManager?.DisplayName ?? string.Empty;
    }
}

namespace torneTec.Visualization.Instruments.Navigator.Commands
{
    /// <summary>Implemented by a node that can be deleted through the navigator.</summary>
    public interface INavigatorDeleteSupport
    {
        bool IsDeletingPossible { get; }

        void Deleting();

        void Delete();

        void Deleted();
    }

    public class DeleteCommand : NavigatorCommand
    {
        private readonly INavigatorDeleteSupport target;

        public DeleteCommand(INavigatorDeleteSupport target)
            : base("Delete")
        {
            this.target = target;
        }

        public override bool IsEnabled => this.target.IsDeletingPossible;

        public override void Execute()
        {
            if (!this.target.IsDeletingPossible)
            {
                return;
            }

            this.target.Deleting();
            this.target.Delete();
            this.target.Deleted();
        }
    }

    /// <summary>Whether adding a variable may connect several variables at once.</summary>
    public enum SupportsMultiConnection
    {
        No,
        Yes,
        Always,
    }

    /// <summary>Base of the commands that act on the variable of a node.</summary>
    public abstract class VariableCommand : NavigatorCommand
    {
        protected VariableCommand(VariableManager variableManager, string text)
            : base(text)
        {
            this.VariableManager = variableManager;
        }

        /// <summary>The host's variable clipboard: the variable the last Cut or Copy took, or null.</summary>
        public static IVaVariableInfo ClipboardVariable { get; protected set; }

        public VariableManager VariableManager { get; }

        /// <summary>The node the command belongs to.</summary>
        public INavigatorInfo NavigatorInfo { get; set; }

        public override bool IsEnabled => this.VariableManager != null;

        /// <summary>Connects the variable (null: disconnects) through the instrument's connection object, as a drop does.</summary>
        protected void Connect(IVaVariableInfo variable) => this.VariableManager.ConnectionObject?.ConnectFromNavigator(variable, this.VariableManager);
    }

    /// <summary>Connects the variable selected in the host's variable browser.</summary>
    public class VariableAddCommand : VariableCommand
    {
        public VariableAddCommand(VariableManager variableManager)
            : base(variableManager, "Add variable")
        {
        }

        public SupportsMultiConnection SupportsMultiConnection { get; set; }

        public override bool IsEnabled => this.SelectedVariable != null;

        // The first variable selected in the browser that the variable manager supports, or null.
        private IVaVariableInfo SelectedVariable
        {
            get
            {
                if (this.VariableManager?.ConnectionObject?.VarAccessManager?.VariableSelection is VariableBrowser browser)
                {
                    foreach (IVaVariableInfo variable in browser.SelectedVariables)
                    {
                        if (this.VariableManager.VariableIsSupported(variable))
                        {
                            return variable;
                        }
                    }
                }
                return null;
            }
        }

        public override void Execute()
        {
            IVaVariableInfo variable = this.SelectedVariable;
            if (variable != null)
            {
                this.Connect(variable);
            }
        }
    }

    /// <summary>Takes the variable to the clipboard and disconnects it.</summary>
    public class VariableCutCommand : VariableCommand
    {
        public VariableCutCommand(VariableManager variableManager)
            : base(variableManager, "Cut")
        {
        }

        public override bool IsEnabled => this.VariableManager != null && this.VariableManager.IsConnected;

        public override void Execute()
        {
            ClipboardVariable = this.VariableManager.GetVariableInfo();
            this.Connect(null);
        }
    }

    public class VariableCopyCommand : VariableCommand
    {
        public VariableCopyCommand(VariableManager variableManager)
            : base(variableManager, "Copy")
        {
        }

        public override bool IsEnabled => this.VariableManager != null && this.VariableManager.IsConnected;

        public override void Execute() => ClipboardVariable = this.VariableManager.GetVariableInfo();
    }

    /// <summary>Connects the clipboard's variable.</summary>
    public class VariablePasteCommand : VariableCommand
    {
        public VariablePasteCommand(VariableManager variableManager)
            : base(variableManager, "Paste")
        {
        }

        public override bool IsEnabled => this.VariableManager != null && ClipboardVariable != null && this.VariableManager.VariableIsSupported(ClipboardVariable);

        public override void Execute()
        {
            if (this.IsEnabled)
            {
                this.Connect(ClipboardVariable);
            }
        }
    }

    /// <summary>Removes the connection of the variable.</summary>
    public class VariableDeleteCommand : VariableCommand
    {
        public VariableDeleteCommand(VariableManager variableManager)
            : base(variableManager, "Delete variable")
        {
        }

        public override bool IsEnabled => this.VariableManager != null && this.VariableManager.IsConnected;

        public override void Execute() => this.Connect(null);
    }

    /// <summary>Shows the variable in the host's variable browser.</summary>
    public class SelectInVariableBrowserCommand : VariableCommand
    {
        public SelectInVariableBrowserCommand(VariableManager variableManager)
            : base(variableManager, "Select in variable browser")
        {
        }

        private IVaVariableSelection2 Selection => this.VariableManager?.ConnectionObject?.VarAccessManager?.VariableSelection as IVaVariableSelection2;

        public override bool IsEnabled => this.VariableManager != null && this.VariableManager.IsConnected && this.Selection != null;

        public override void Execute()
        {
            IVaVariableSelection2 selection = this.Selection;
            var variables = (IVaVariableInfos)this.VariableManager.ConnectionObject.VarAccessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
            variables.Add(this.VariableManager.GetVariableInfo());
            selection.ClearGUISelection();
            selection.SelectVariables(variables, true);
        }
    }

    public class ShowVariableInfoCommand : VariableCommand
    {
        public ShowVariableInfoCommand(VariableManager variableManager)
            : base(variableManager, "Variable properties")
        {
        }

        public override void Execute() => this.VariableManager?.ShowProperties();
    }
}
