// Stand-in for the host's automation interfaces: the COM interfaces of the instrument framework and the
// internal interfaces the COM entry points forward to. Written from what the XY plotter calls.
using System;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Common.Types.Automation.Events;

namespace torneTec.Visualization.Automation
{
    public interface IViBackground
    {
        int Color { get; set; }
        IViPicture Picture { get; }
    }

    public interface IViPicture
    {
        bool Embedded { get; set; }
        string Path { get; set; }
        PictureStyleConstants Style { get; set; }
        bool Visible { get; set; }
    }

    public interface IViBorder
    {
    }

    public interface IViCustomProperties
    {
    }

    public interface IViInstrumentScript
    {
    }

    public interface IViConnectionAssignment
    {
    }

    public interface IViCustomValueConversion
    {
    }

    public interface IViConnectableInstrumentEvents
    {
        event IConnectableInstrumentEvents_ConnectionAdded_EventHandler ConnectionAdded;
        event IConnectableInstrumentEvents_ConnectionAdding_EventHandler ConnectionAdding;
        event IConnectableInstrumentEvents_ConnectionDeleted_EventHandler ConnectionDeleted;
        event IConnectableInstrumentEvents_ConnectionDeleting_EventHandler ConnectionDeleting;
        event IConnectableInstrumentEvents_ValidStateChanged_EventHandler ValidStateChanged;
    }

    public interface IViInstrumentCoreEvents
    {
        event IInstrumentCoreEvents_CustomPropertyChanged_EventHandler CustomPropertyChanged;
        event IInstrumentCoreEvents_Deleting_EventHandler Deleting;
        event IInstrumentCoreEvents_SelectionStateChanged_EventHandler SelectionStateChanged;
    }

    public interface IViInstrumentCoreUserInputEvents
    {
        event IInstrumentCoreUserInputEvents_KeyDown_EventHandler KeyDown;
        event IInstrumentCoreUserInputEvents_KeyPress_EventHandler KeyPress;
        event IInstrumentCoreUserInputEvents_KeyUp_EventHandler KeyUp;
        event IInstrumentCoreUserInputEvents_MouseClick_EventHandler MouseClick;
        event IInstrumentCoreUserInputEvents_MouseDoubleClick_EventHandler MouseDoubleClick;
        event IInstrumentCoreUserInputEvents_MouseDown_EventHandler MouseDown;
        event IInstrumentCoreUserInputEvents_MouseEnter_EventHandler MouseEnter;
        event IInstrumentCoreUserInputEvents_MouseHover_EventHandler MouseHover;
        event IInstrumentCoreUserInputEvents_MouseLeave_EventHandler MouseLeave;
        event IInstrumentCoreUserInputEvents_MouseMove_EventHandler MouseMove;
        event IInstrumentCoreUserInputEvents_MouseUp_EventHandler MouseUp;
        event IInstrumentCoreUserInputEvents_MouseWheel_EventHandler MouseWheel;
    }

    // Names the interface whose events a class raises to CLR automation clients.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CLRAutomationEventInterfaceAttribute : Attribute
    {
        public CLRAutomationEventInterfaceAttribute(Type eventInterface)
        {
            EventInterface = eventInterface;
        }

        public Type EventInterface { get; }
    }
}

// COM source (dispatch) interfaces of the framework's events; only named in [ComSourceInterfaces].
namespace torneTec.Visualization.Automation.COMEvents
{
    public interface IViConnectableInstrumentEvents
    {
    }

    public interface IViInstrumentCoreEvents
    {
    }

    public interface IViInstrumentCoreUserInputEvents
    {
    }
}

// The host's automation wrapper classes; the plotter imports the namespace but uses none of them.
namespace torneTec.Visualization.Automation.Wrapper
{
    internal static class NamespaceMarker
    {
    }
}

namespace torneTec.Visualization.Automation.Internal
{
    public interface IInstrumentCoreInternal
    {
        bool Active { get; set; }
        string CustomData { get; set; }
        IViCustomProperties CustomProperties { get; }
        string Description { get; set; }
        bool IsMainItem { get; set; }
        string LayoutName { get; }
        string Name { get; set; }
        object Parent { get; }
        IRectangle Position { get; }
        object ProcessControl { get; }
        IViInstrumentScript Script { get; }
        bool Selected { get; }
        SelectionBorderStyle SelectionBorderStyle { get; set; }
        string ToolTip { get; set; }
        string TypeName { get; }
        int UniqueID { get; }
        void Delete();
        void Deselect();
        void Redraw();
        void Select();
        void SelectMulti();
    }

    public interface ISupportsBackgroundInternal
    {
        IViBackground Background { get; }
    }

    public interface ISupportsBorderInternal
    {
        IViBorder Border { get; }
    }

    public interface ISupportsCustomColorInternal
    {
        bool UseCustomColors { get; set; }
    }

    public interface ISupportsCustomFontInternal
    {
        bool UseCustomFonts { get; set; }
    }

    public interface IZOrderInternal
    {
        void MoveDown();
        void MoveToBottom();
        void MoveToTop();
        void MoveUp();
    }

    public interface IBackgroundInternal
    {
        int Color { get; set; }
        IViPicture Picture { get; }
    }

    public interface IPictureInternal
    {
        bool Embedded { get; set; }
        string Path { get; set; }
        PictureStyleConstants Style { get; set; }
        bool Visible { get; set; }
    }

    public interface ICustomValueConversionInternal
    {
        event EventHandler EnabledChanged;
    }

    public interface IConnectionAssignmentInternal
    {
    }

    public interface ISupportsConnectionAssignment
    {
        IConnectionAssignmentInternal ConnectionAssignment { get; }
    }

    public interface ISupportsConnectionInternal
    {
        object Connection { get; set; }
    }

    public interface ISupportsMainVariableInternal
    {
        bool IsMainVariableValid { get; }
        object MainVariable { get; set; }
    }
}
