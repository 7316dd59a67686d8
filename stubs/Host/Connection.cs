// Stand-in for the host's core: the connection object of a connectable instrument (variable drops, connect, import/export). Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization
{
    public enum ConnectionImportType
    {
        Dynamic,
        KeyBased
    }

    public enum ConnectionModificationType
    {
        Exchanging,
        Creating
    }

    /// <summary>One exported connection: the main variable and the key of the place it is connected to.</summary>
    public class ConnectionInfo
    {
        public ConnectionInfo(IVaVariableInfo mainVariable, List<string> key, object additionalData = null)
        {
            this.MainVariable = mainVariable;
            this.Key = key;
            this.AdditionalData = additionalData;
        }

        public IVaVariableInfo MainVariable { get; }

        public List<string> Key { get; }

        public object AdditionalData { get; }
    }

    public class VariableManagerCollection : List<VariableManagerBase>
    {
    }

    /// <summary>Connection object that lets automation set a manager's main variable.</summary>
    public interface IAutomationMainVariableSupport
    {
        void ConnectMainVariable(object var, VariableManagerBase varManager);
    }

    /// <summary>
    /// Connects variables to the variable managers of one instrument. It is the instrument's drop
    /// target for variables: a left drop calls ConnectWithVariables(keyState, x, y, infos), a right
    /// drop shows the menu FillContextMenu builds.
    /// </summary>
    [Serializable]
    public class ConnectionObject : System.Windows.Forms.IDropTarget, ISerializable, IDisposable
    {
        /// <summary>Clipboard formats of variable lists the host understands.</summary>
        public static readonly string[] VariableClipboardFormats =
        {
            "torneTec Variable Description Element",
            "torneTec Variable Information",
            "torneTec Measurement Variable Description Element"
        };

        private readonly ConnectableInstrument owner;
        private int dragKeyState;

        public ConnectionObject(ConnectableInstrument owner)
        {
            this.owner = owner;
        }

        protected ConnectionObject(SerializationInfo info, StreamingContext context)
        {
            this.owner = info.GetValue<ConnectableInstrument>("Owner");
        }

        public object Owner => this.owner;

        /// <summary>The variable access manager of the host (a client component).</summary>
        public IVaVariableAccessManager VarAccessManager => this.owner?.GetClientComponent<IVaVariableAccessManager>();

        /// <summary>Gives the variable managers the host's client components (the owning instrument).</summary>
        public object ClientComponentAccessProvider => this.owner;

        public InstrumentAttributesAttribute OwningInstrumentsAttributes =>
            this.owner == null ? null : (InstrumentAttributesAttribute)Attribute.GetCustomAttribute(this.owner.GetType(), typeof(InstrumentAttributesAttribute));

        /// <summary>The layout's display format for values (none in the stand-in host).</summary>
        public object GlobalDisplayFormat => null;

        /// <summary>While true, connecting is allowed although the host would block it (imports, raster switches).</summary>
        public bool IgnoreConnectingAllowed { get; set; }

        public bool Disposed { get; private set; }

        /// <summary>The menu shown for the last right-button drop, or null.</summary>
        public ContextMenuStrip DropMenu { get; private set; }

        /// <summary>The element under the mouse during a variable drag; the plotter keeps its own typed one.</summary>
        public object VariableDropTarget { get; set; }

        protected virtual VaVariableAccessType VarAccessType => VaVariableAccessType.Vatio;

        /// <summary>Connects the variable (null: disconnects) as the manager's main variable.</summary>
        public virtual void ConnectAsMainVariable(IVaVariableInfo variable, VariableManagerBase variableManagerBase)
        {
            if (variableManagerBase != null && this.VariableIsSupported(variable))
            {
                IVaVariableAccessor accessor = variable == null ? null : this.VarAccessManager?.GetVariableAccessor(variable, this.VarAccessType);
                variableManagerBase.SetMainConnection(accessor);
            }
        }

        /// <summary>Connects (null: disconnects) a node's variable as a drop does: between the start and end notifications, which update the border.</summary>
        internal void ConnectFromNavigator(IVaVariableInfo variable, VariableManagerBase variableManagerBase)
        {
            ConnectionModificationType type = variable == null ? ConnectionModificationType.Exchanging : ConnectionModificationType.Creating;
            this.OnStartConnectionModification(type);
            try
            {
                this.ConnectAsMainVariable(variable, variableManagerBase);
            }
            finally
            {
                this.OnEndConnectionModification(type);
            }
        }

        /// <summary>The instrument was created with these variables.</summary>
        public virtual void ConnectWithVariables(IVaVariableInfos variables)
        {
        }

        public virtual List<ConnectionInfo> ExportConnections(bool writeWithUnconnectedObjects) => new List<ConnectionInfo>();

        public virtual void ImportConnections(List<ConnectionInfo> connectionInfos, ConnectionImportType importType, bool keepInvalidConnections)
        {
        }

        /// <summary>True when every variable manager of the instrument is connected.</summary>
        public virtual bool IsSufficientConnected() => this.GetAllVariableManagers().TrueForAll(vm => vm.IsConnected);

        /// <summary>Called by the host after loading; the instrument's managers are loaded by the derived class.</summary>
        public virtual void LoadConnections()
        {
        }

        /// <summary>Called by the host before saving.</summary>
        public virtual void SaveConnections()
        {
        }

        public virtual bool VariablesAreSupported(IVaVariableInfos variables)
        {
            if (variables == null || variables.Count == 0)
            {
                return false;
            }
            foreach (IVaVariableInfo variable in variables)
            {
                if (!this.VariableIsSupported(variable))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Null (disconnect) is supported; so is every variable the access manager gives an accessor for.</summary>
        public bool VariableIsSupported(IVaVariableInfo variable) =>
            variable == null || this.VarAccessManager == null || this.VarAccessManager.GetVariableAccessor(variable, this.VarAccessType) != null;

        public void DisconnectVariables()
        {
            foreach (VariableManagerBase vm in this.GetAllVariableManagers())
            {
                if (vm.IsConnected)
                {
                    this.ConnectAsMainVariable(null, vm);
                }
            }
            this.owner?.UpdateRedBorderState();
        }

        /// <summary>The variable an automation object stands for: a variable info, its automation object, or null.</summary>
        public IVaVariableInfo GetVariableInfoForAutomationObject(object automationObject)
        {
            if (automationObject is IVaVariableInfo info)
            {
                return info;
            }
            return null;
        }

        public void CheckVariableForAutomation(object automationObject, VariableManagerBase variableManager)
        {
            if (automationObject == null)
            {
                return;
            }
            IVaVariableInfo info = this.GetVariableInfoForAutomationObject(automationObject);
            if (info == null || !this.VariableIsSupported(info) || (variableManager != null && !variableManager.VariableIsSupported(info)))
            {
                throw new COMException("The variable is not supported.");
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ConnectionObjectVersion", 1);
            info.AddValue("Owner", this.owner, typeof(ConnectableInstrument));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.Disposed = true;
        }

        protected void OnStartConnectionModification(ConnectionModificationType type) => this.owner?.RaiseConnectionModification(type, true);

        protected void OnEndConnectionModification(ConnectionModificationType type)
        {
            this.owner?.RaiseConnectionModification(type, false);
            this.owner?.SetModified();
            this.owner?.UpdateRedBorderState();
        }

        protected bool IsClipboardSupported(DragEventArgs e)
        {
            if (e?.Data == null)
            {
                return false;
            }
            foreach (string format in VariableClipboardFormats)
            {
                if (e.Data.GetDataPresent(format))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Connects dropped variables; returns the drop effect.</summary>
        protected virtual DragDropEffects ConnectWithVariables(int keyState, int x, int y, IVaVariableInfos variables) => DragDropEffects.None;

        protected virtual void FillContextMenu(ref ContextMenuStrip toFill, Point point, DragEventArgs e)
        {
        }

        protected virtual VariableManagerCollection GetAllVariableManagers() => new VariableManagerCollection();

        protected virtual VariableManagerCollection GetSelectedVariableManagers() => new VariableManagerCollection();

        protected virtual void HighlightSensitiveRegions(int keyState, int xCoord, int yCoord, IVaVariableInfos variables)
        {
        }

        protected virtual bool SupportsAdditionalWriteConnections() => true;

        private IVaVariableInfos GetDroppedVariables(DragEventArgs e)
        {
            if (!this.IsClipboardSupported(e) || this.VarAccessManager == null || !(e.Data is System.Runtime.InteropServices.ComTypes.IDataObject data))
            {
                return null;
            }
            return this.VarAccessManager.GetVariableDataObject(data)?.VariableInfos;
        }

        void System.Windows.Forms.IDropTarget.OnDragEnter(DragEventArgs e) => this.DragOver(e);

        void System.Windows.Forms.IDropTarget.OnDragOver(DragEventArgs e) => this.DragOver(e);

        void System.Windows.Forms.IDropTarget.OnDragLeave(EventArgs e)
        {
        }

        void System.Windows.Forms.IDropTarget.OnDragDrop(DragEventArgs e)
        {
            IVaVariableInfos variables = this.GetDroppedVariables(e);
            if (variables == null || !this.VariablesAreSupported(variables) || !(this.owner?.IsActive ?? false))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if ((this.dragKeyState & 2) != 0)
            {
                // Right-button drop: the menu decides.
                var menu = new ContextMenuStrip();
                this.FillContextMenu(ref menu, new Point(e.X, e.Y), e);
                this.DropMenu?.Dispose();
                this.DropMenu = menu;
                if (menu != null && menu.Items.Count > 0)
                {
                    menu.Show(new Point(e.X, e.Y));
                }
                return;
            }
            this.OnStartConnectionModification(ConnectionModificationType.Creating);
            try
            {
                e.Effect = this.ConnectWithVariables(e.KeyState, e.X, e.Y, variables);
            }
            finally
            {
                this.OnEndConnectionModification(ConnectionModificationType.Creating);
            }
        }

        private void DragOver(DragEventArgs e)
        {
            this.dragKeyState = e.KeyState;
            IVaVariableInfos variables = this.GetDroppedVariables(e);
            if (variables != null && (this.owner?.IsActive ?? false) && this.VariablesAreSupported(variables))
            {
                this.HighlightSensitiveRegions(e.KeyState, e.X, e.Y, variables);
                e.Effect = (e.AllowedEffect & DragDropEffects.Link) != 0 ? DragDropEffects.Link : DragDropEffects.Copy & e.AllowedEffect;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }
    }
}
