// Stand-in for the host's automation event delegates: the handlers of the instrument's COM events.
// Written from what the XY plotter calls (it only forwards these events to its base class).
namespace torneTec.Common.Types.Automation.Events
{
    public delegate void IConnectableInstrumentEvents_ConnectionAdded_EventHandler(object connection);
    public delegate void IConnectableInstrumentEvents_ConnectionAdding_EventHandler(object connection);
    public delegate void IConnectableInstrumentEvents_ConnectionDeleted_EventHandler(object connection);
    public delegate void IConnectableInstrumentEvents_ConnectionDeleting_EventHandler(object connection);
    public delegate void IConnectableInstrumentEvents_ValidStateChanged_EventHandler(bool valid);

    public delegate void IInstrumentCoreEvents_CustomPropertyChanged_EventHandler(string name);
    public delegate void IInstrumentCoreEvents_Deleting_EventHandler();
    public delegate void IInstrumentCoreEvents_SelectionStateChanged_EventHandler(bool selected);

    public delegate void IInstrumentCoreUserInputEvents_KeyDown_EventHandler(int keyCode, int shift);
    public delegate void IInstrumentCoreUserInputEvents_KeyPress_EventHandler(int keyAscii);
    public delegate void IInstrumentCoreUserInputEvents_KeyUp_EventHandler(int keyCode, int shift);
    public delegate void IInstrumentCoreUserInputEvents_MouseClick_EventHandler(int button, int shift, int x, int y);
    public delegate void IInstrumentCoreUserInputEvents_MouseDoubleClick_EventHandler(int button, int shift, int x, int y);
    public delegate void IInstrumentCoreUserInputEvents_MouseDown_EventHandler(int button, int shift, int x, int y);
    public delegate void IInstrumentCoreUserInputEvents_MouseEnter_EventHandler();
    public delegate void IInstrumentCoreUserInputEvents_MouseHover_EventHandler();
    public delegate void IInstrumentCoreUserInputEvents_MouseLeave_EventHandler();
    public delegate void IInstrumentCoreUserInputEvents_MouseMove_EventHandler(int button, int shift, int x, int y);
    public delegate void IInstrumentCoreUserInputEvents_MouseUp_EventHandler(int button, int shift, int x, int y);
    public delegate void IInstrumentCoreUserInputEvents_MouseWheel_EventHandler(int delta, int shift, int x, int y);
}
