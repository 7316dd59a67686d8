// Stand-in for the host's core: the instrument base classes (InstrumentCore, InstrumentRoot, ConnectableInstrument). Written from what the XY plotter calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Common.Keyboard;
using torneTec.Common.Types.Automation.Events;
using torneTec.Common.Visualization;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization
{
    /// <summary>
    /// Base of every instrument. The host (the InstrumentContainer) creates it, calls OnEndCreating once,
    /// then routes extent, painting, mouse, window messages, menus, commands and drops to it.
    /// Coordinates: Position is the extent in the container's layout; InnerExtent, Bounds and the hit-test
    /// points are relative to the instrument; the child window covers InnerExtent.
    /// </summary>
    [Serializable]
    public abstract class InstrumentCore : ISerializable, INotifyPropertyChanged, IInstrumentCoreInternal, IViInstrumentCoreEvents, IViInstrumentCoreUserInputEvents
    {
        private static int nextUniqueId = 1;
        private Control childWindow;
        private Rectangle position = new Rectangle(0, 0, 400, 400);
        private bool isActive = true;
        private bool isSelected;
        private bool endCreatingDone;
        private INavigatorInfo navigatorInfo;
        private SelectionBorderStyle selectionBorderStyle;

        protected InstrumentCore()
        {
            this.UniqueID = nextUniqueId++;
            this.GlobalProperties = new GlobalProperties();
            this.Name = this.GetType().Name + this.UniqueID;
        }

        protected InstrumentCore(SerializationInfo info, StreamingContext context)
        {
            this.UniqueID = nextUniqueId++;
            this.GlobalProperties = new GlobalProperties();
            this.Name = info.GetString("Name");
            this.Description = info.GetString("Description");
            this.ToolTip = info.GetString("ToolTip");
            this.CustomData = info.GetString("CustomData");
            this.position = info.GetValue<Rectangle>("Position");
            this.isActive = info.GetBoolean("Active");
            this.GlobalProperties.UseCustomColors = info.GetBoolean("UseCustomColors");
            this.GlobalProperties.UseCustomFonts = info.GetBoolean("UseCustomFonts");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised by OnObjectChanged: the object shown in the property grid changed.</summary>
        public event EventHandler ObjectChanged;

        /// <summary>Raised by SetModified.</summary>
        public event EventHandler Modified;

        public string Name { get; set; }

        public string Description { get; set; }

        public string ToolTip { get; set; }

        [Browsable(false)]
        public string CustomData { get; set; }

        [Browsable(false)]
        public int UniqueID { get; }

        [Browsable(false)]
        public bool IsDeleted { get; private set; }

        [Browsable(false)]
        public virtual bool IsValid => !this.IsDeleted;

        [Browsable(false)]
        public bool IsActive => this.isActive;

        [Browsable(false)]
        public bool IsModified { get; private set; }

        [Browsable(false)]
        public GlobalProperties GlobalProperties { get; }

        public bool UseCustomColors
        {
            get => this.GlobalProperties.UseCustomColors;
            set => this.GlobalProperties.UseCustomColors = value;
        }

        public bool UseCustomFonts
        {
            get => this.GlobalProperties.UseCustomFonts;
            set => this.GlobalProperties.UseCustomFonts = value;
        }

        /// <summary>The container that hosts this instrument, or null.</summary>
        [Browsable(false)]
        public InstrumentContainer InstrumentContainer { get; internal set; }

        /// <summary>Extent in the container's layout coordinates.</summary>
        [Browsable(false)]
        public Rectangle Position => this.position;

        /// <summary>The instrument's own area, relative to itself.</summary>
        [Browsable(false)]
        public Rectangle Bounds => new Rectangle(Point.Empty, this.position.Size);

        /// <summary>The area inside border and bevel, relative to the instrument.</summary>
        [Browsable(false)]
        public Rectangle InnerExtent
        {
            get
            {
                int inset = this.BorderInset;
                return new Rectangle(inset, inset, Math.Max(0, this.position.Width - 2 * inset), Math.Max(0, this.position.Height - 2 * inset));
            }
        }

        /// <summary>The inner extent in the container's layout coordinates.</summary>
        [Browsable(false)]
        public Rectangle ClientPosition
        {
            get
            {
                Rectangle inner = this.InnerExtent;
                inner.Offset(this.position.Location);
                return inner;
            }
        }

        /// <summary>How far the container window is scrolled (layout = window client + ScrollOffset).</summary>
        [Browsable(false)]
        public Point ScrollOffset => this.InstrumentContainer?.ScrollOffset ?? Point.Empty;

        [Browsable(false)]
        public Control ChildWindow
        {
            get => this.childWindow;
            set
            {
                this.childWindow = value;
                if (value != null)
                {
                    if (this.InstrumentContainer != null)
                    {
                        this.InstrumentContainer.AttachChildWindow(this, value);
                    }
                    else if (!value.IsHandleCreated)
                    {
                        value.Bounds = this.InnerExtent;
                        value.CreateControl();
                        IntPtr handle = value.Handle;
                    }
                }
            }
        }

        [Browsable(false)]
        public INavigatorInfo NavigatorInfo => this.navigatorInfo ?? (this.navigatorInfo = this.CreateNavigatorInfo());

        [Browsable(false)]
        public virtual IKeyboardContext KeyboardContext => new KeyboardContextImpl("Instrument", null);

        protected virtual bool IsCopyValueSupported => false;

        /// <summary>Border plus bevel width; overridden by InstrumentRoot.</summary>
        internal virtual int BorderInset => 0;

        /// <summary>Screen point to the container window's client coordinates.</summary>
        public Point PointToClient(Point screenPoint)
        {
            Control window = this.InstrumentContainer?.ContainerWindow as Control;
            return window != null ? window.PointToClient(screenPoint) : screenPoint;
        }

        public void SetModified()
        {
            this.IsModified = true;
            this.Modified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Repaints the instrument's area and its child window.</summary>
        public void Invalidate()
        {
            this.InstrumentContainer?.InvalidateInstrument(this);
            this.childWindow?.Invalidate();
        }

        public void Select() => this.Select(false);

        public void Select(bool addToSelection)
        {
            if (this.InstrumentContainer != null)
            {
                this.InstrumentContainer.SelectInstrument(this, addToSelection);
            }
            else
            {
                this.SetSelected(true);
            }
        }

        public bool IsSelected() => this.isSelected;

        public T GetClientComponent<T>() where T : class
        {
            return this.InstrumentContainer != null ? this.InstrumentContainer.GetClientComponent<T>() : ServiceProvider.Instance.GetService<T>();
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", this.Name);
            info.AddValue("Description", this.Description);
            info.AddValue("ToolTip", this.ToolTip);
            info.AddValue("CustomData", this.CustomData);
            info.AddValue("Position", this.position);
            info.AddValue("Active", this.isActive);
            info.AddValue("UseCustomColors", this.UseCustomColors);
            info.AddValue("UseCustomFonts", this.UseCustomFonts);
        }

        public virtual ContextMenuStrip GetContextMenu(Point point) => new ContextMenuStrip();

        public virtual Cursor GetCursor(Point position, InstrRegionType region) => null;

        public virtual System.Windows.Forms.IDropTarget GetRelevantDropTarget(DragEventArgs e) => null;

        public virtual bool HandleMouseWheel(Point p) => false;

        public virtual CommandIDSupportedType IsCommandIDSupported(string commandId) => CommandIDSupportedType.Support;

        /// <summary>The host's search found a variable manager of this instrument: the instrument is selected.</summary>
        public virtual void HandleSearchResultCallback(Guid variableManagerGuid) => this.Select();

        protected abstract INavigatorInfo CreateNavigatorInfo();

        protected abstract CaptionCollection CreateCaptionCollection();

        protected abstract OpEltCollection CreateOpEltCollection();

        protected virtual void Draw(PaintEventArgs e)
        {
        }

        protected virtual bool HandleCommandMessage(string message) => false;

        protected virtual void OnActiveStateChanged(object sender, ActiveStateChangedEventArgs e) => this.Invalidate();

        protected virtual void OnEndCreating()
        {
        }

        protected virtual void OnStartDeleting()
        {
            this.deleting?.Invoke();
            this.IsDeleted = true;
            if (this.childWindow != null)
            {
                this.childWindow.Parent = null;
            }
        }

        protected virtual void OnWindowMessage(Message msg)
        {
        }

        /// <summary>Redraws the instrument's content (its child window).</summary>
        protected virtual void PerformInvalidation() => this.childWindow?.Invalidate();

        protected virtual InstrRegionType QueryHitPointExInternal(Point point)
        {
            if (!this.Bounds.Contains(point))
            {
                return InstrRegionType.Unknown;
            }
            return this.InnerExtent.Contains(point) ? InstrRegionType.DataRegion : InstrRegionType.Border;
        }

        /// <summary>Takes the new extent (layout coordinates) and moves the child window; returns the extent.</summary>
        protected virtual Rectangle SetExtent(Rectangle extentRect)
        {
            this.position = extentRect;
            this.InstrumentContainer?.PlaceChildWindow(this);
            return extentRect;
        }

        protected void OnPropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void OnObjectChanged() => this.ObjectChanged?.Invoke(this, EventArgs.Empty);

        // Entry points of the host (the container) into the protected hooks.
        internal void HostEndCreating()
        {
            if (!this.endCreatingDone)
            {
                this.endCreatingDone = true;
                this.OnEndCreating();
            }
        }

        internal void HostStartDeleting() => this.OnStartDeleting();

        internal Rectangle HostSetExtent(Rectangle extent) => this.SetExtent(extent);

        internal void HostDraw(PaintEventArgs e) => this.Draw(e);

        internal InstrRegionType HostQueryHitPoint(Point point) => this.QueryHitPointExInternal(point);

        internal void HostWindowMessage(Message msg) => this.OnWindowMessage(msg);

        internal bool HostCommandMessage(string message) => this.HandleCommandMessage(message);

        internal void SetActive(bool active)
        {
            if (this.isActive != active)
            {
                this.isActive = active;
                // An inactive instrument is shown by its own Draw (disabled look), not by its child window.
                if (this.childWindow != null)
                {
                    this.childWindow.Visible = active;
                }
                this.OnActiveStateChanged(this, new ActiveStateChangedEventArgs(active));
            }
        }

        internal void SetSelected(bool selected)
        {
            if (this.isSelected != selected)
            {
                this.isSelected = selected;
                this.selectionStateChanged?.Invoke(selected);
                this.Invalidate();
            }
        }

        // Raises the user input events of the automation interface (called by the container).
        internal void RaiseMouseEvent(string kind, MouseEventArgs e)
        {
            int button = e.Button == MouseButtons.Left ? 1 : e.Button == MouseButtons.Right ? 2 : e.Button == MouseButtons.Middle ? 4 : 0;
            int shift = ShiftState();
            switch (kind)
            {
                case "Down": this.mouseDown?.Invoke(button, shift, e.X, e.Y); break;
                case "Up": this.mouseUp?.Invoke(button, shift, e.X, e.Y); break;
                case "Move": this.mouseMove?.Invoke(button, shift, e.X, e.Y); break;
                case "Click": this.mouseClick?.Invoke(button, shift, e.X, e.Y); break;
                case "DoubleClick": this.mouseDoubleClick?.Invoke(button, shift, e.X, e.Y); break;
                case "Wheel": this.mouseWheel?.Invoke(e.Delta, shift, e.X, e.Y); break;
            }
        }

        internal void RaiseMouseEnterLeave(bool enter)
        {
            if (enter)
            {
                this.mouseEnter?.Invoke();
            }
            else
            {
                this.mouseLeave?.Invoke();
            }
        }

        internal void RaiseKeyEvent(bool down, KeyEventArgs e)
        {
            if (down)
            {
                this.keyDown?.Invoke(e.KeyValue, ShiftState());
            }
            else
            {
                this.keyUp?.Invoke(e.KeyValue, ShiftState());
            }
        }

        internal void RaiseKeyPress(char c) => this.keyPress?.Invoke(c);

        private static int ShiftState()
        {
            Keys modifiers = Control.ModifierKeys;
            return ((modifiers & Keys.Shift) != 0 ? 1 : 0) | ((modifiers & Keys.Control) != 0 ? 2 : 0) | ((modifiers & Keys.Alt) != 0 ? 4 : 0);
        }

        // IInstrumentCoreInternal: the automation members of every instrument.
        bool IInstrumentCoreInternal.Active
        {
            get => this.isActive;
            set => this.SetActive(value);
        }

        string IInstrumentCoreInternal.CustomData
        {
            get => this.CustomData;
            set => this.CustomData = value;
        }

        IViCustomProperties IInstrumentCoreInternal.CustomProperties => null;

        string IInstrumentCoreInternal.Description
        {
            get => this.Description;
            set => this.Description = value;
        }

        bool IInstrumentCoreInternal.IsMainItem { get; set; }

        string IInstrumentCoreInternal.LayoutName => this.InstrumentContainer?.Name;

        string IInstrumentCoreInternal.Name
        {
            get => this.Name;
            set
            {
                this.Name = value;
                this.OnPropertyChanged("Name");
            }
        }

        object IInstrumentCoreInternal.Parent => this.InstrumentContainer;

        IRectangle IInstrumentCoreInternal.Position => new InstrumentRectangle(this.position);

        object IInstrumentCoreInternal.ProcessControl => null;

        IViInstrumentScript IInstrumentCoreInternal.Script => null;

        bool IInstrumentCoreInternal.Selected => this.isSelected;

        SelectionBorderStyle IInstrumentCoreInternal.SelectionBorderStyle
        {
            get => this.selectionBorderStyle;
            set => this.selectionBorderStyle = value;
        }

        string IInstrumentCoreInternal.ToolTip
        {
            get => this.ToolTip;
            set => this.ToolTip = value;
        }

        string IInstrumentCoreInternal.TypeName => this.GetType().Name;

        int IInstrumentCoreInternal.UniqueID => this.UniqueID;

        void IInstrumentCoreInternal.Delete()
        {
            if (this.InstrumentContainer != null)
            {
                this.InstrumentContainer.RemoveInstrument(this);
            }
            else
            {
                this.OnStartDeleting();
            }
        }

        void IInstrumentCoreInternal.Deselect()
        {
            if (this.InstrumentContainer != null)
            {
                this.InstrumentContainer.DeselectInstrument(this);
            }
            else
            {
                this.SetSelected(false);
            }
        }

        void IInstrumentCoreInternal.Redraw() => this.PerformInvalidation();

        void IInstrumentCoreInternal.Select() => this.Select(false);

        void IInstrumentCoreInternal.SelectMulti() => this.Select(true);

        // The CLR events of the automation interfaces (explicit, so the derived class can forward to them).
        private IInstrumentCoreEvents_CustomPropertyChanged_EventHandler customPropertyChanged;
        private IInstrumentCoreEvents_Deleting_EventHandler deleting;
        private IInstrumentCoreEvents_SelectionStateChanged_EventHandler selectionStateChanged;
        private IInstrumentCoreUserInputEvents_KeyDown_EventHandler keyDown;
        private IInstrumentCoreUserInputEvents_KeyPress_EventHandler keyPress;
        private IInstrumentCoreUserInputEvents_KeyUp_EventHandler keyUp;
        private IInstrumentCoreUserInputEvents_MouseClick_EventHandler mouseClick;
        private IInstrumentCoreUserInputEvents_MouseDoubleClick_EventHandler mouseDoubleClick;
        private IInstrumentCoreUserInputEvents_MouseDown_EventHandler mouseDown;
        private IInstrumentCoreUserInputEvents_MouseEnter_EventHandler mouseEnter;
        private IInstrumentCoreUserInputEvents_MouseHover_EventHandler mouseHover;
        private IInstrumentCoreUserInputEvents_MouseLeave_EventHandler mouseLeave;
        private IInstrumentCoreUserInputEvents_MouseMove_EventHandler mouseMove;
        private IInstrumentCoreUserInputEvents_MouseUp_EventHandler mouseUp;
        private IInstrumentCoreUserInputEvents_MouseWheel_EventHandler mouseWheel;

        event IInstrumentCoreEvents_CustomPropertyChanged_EventHandler IViInstrumentCoreEvents.CustomPropertyChanged { add => this.customPropertyChanged += value; remove => this.customPropertyChanged -= value; }
        event IInstrumentCoreEvents_Deleting_EventHandler IViInstrumentCoreEvents.Deleting { add => this.deleting += value; remove => this.deleting -= value; }
        event IInstrumentCoreEvents_SelectionStateChanged_EventHandler IViInstrumentCoreEvents.SelectionStateChanged { add => this.selectionStateChanged += value; remove => this.selectionStateChanged -= value; }
        event IInstrumentCoreUserInputEvents_KeyDown_EventHandler IViInstrumentCoreUserInputEvents.KeyDown { add => this.keyDown += value; remove => this.keyDown -= value; }
        event IInstrumentCoreUserInputEvents_KeyPress_EventHandler IViInstrumentCoreUserInputEvents.KeyPress { add => this.keyPress += value; remove => this.keyPress -= value; }
        event IInstrumentCoreUserInputEvents_KeyUp_EventHandler IViInstrumentCoreUserInputEvents.KeyUp { add => this.keyUp += value; remove => this.keyUp -= value; }
        event IInstrumentCoreUserInputEvents_MouseClick_EventHandler IViInstrumentCoreUserInputEvents.MouseClick { add => this.mouseClick += value; remove => this.mouseClick -= value; }
        event IInstrumentCoreUserInputEvents_MouseDoubleClick_EventHandler IViInstrumentCoreUserInputEvents.MouseDoubleClick { add => this.mouseDoubleClick += value; remove => this.mouseDoubleClick -= value; }
        event IInstrumentCoreUserInputEvents_MouseDown_EventHandler IViInstrumentCoreUserInputEvents.MouseDown { add => this.mouseDown += value; remove => this.mouseDown -= value; }
        event IInstrumentCoreUserInputEvents_MouseEnter_EventHandler IViInstrumentCoreUserInputEvents.MouseEnter { add => this.mouseEnter += value; remove => this.mouseEnter -= value; }
        event IInstrumentCoreUserInputEvents_MouseHover_EventHandler IViInstrumentCoreUserInputEvents.MouseHover { add => this.mouseHover += value; remove => this.mouseHover -= value; }
        event IInstrumentCoreUserInputEvents_MouseLeave_EventHandler IViInstrumentCoreUserInputEvents.MouseLeave { add => this.mouseLeave += value; remove => this.mouseLeave -= value; }
        event IInstrumentCoreUserInputEvents_MouseMove_EventHandler IViInstrumentCoreUserInputEvents.MouseMove { add => this.mouseMove += value; remove => this.mouseMove -= value; }
        event IInstrumentCoreUserInputEvents_MouseUp_EventHandler IViInstrumentCoreUserInputEvents.MouseUp { add => this.mouseUp += value; remove => this.mouseUp -= value; }
        event IInstrumentCoreUserInputEvents_MouseWheel_EventHandler IViInstrumentCoreUserInputEvents.MouseWheel { add => this.mouseWheel += value; remove => this.mouseWheel -= value; }

        internal void RaiseMouseHover() => this.mouseHover?.Invoke();
    }

    /// <summary>Instrument with border, background, colours and z-order.</summary>
    [Serializable]
    public abstract class InstrumentRoot : InstrumentCore, ISupportsBackgroundInternal, ISupportsBorderInternal, ISupportsCustomColorInternal, ISupportsCustomFontInternal, IZOrderInternal
    {
        private IBackground background;

        protected InstrumentRoot()
        {
        }

        protected InstrumentRoot(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.InstrumentBorder.Width = info.GetInt32("BorderWidth");
            this.InstrumentBorder.BevelWidth = info.GetInt32("BevelWidth");
        }

        [Browsable(false)]
        public InstrumentColorProvider ColorProvider { get; } = new InstrumentColorProvider();

        [Browsable(false)]
        public InstrumentBorder InstrumentBorder { get; } = new InstrumentBorder();

        /// <summary>The background made by CreateBackground (first use after the derived constructor).</summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IBackground Background => this.background ?? (this.background = this.CreateBackground());

        internal override int BorderInset => this.InstrumentBorder.Width + this.InstrumentBorder.BevelWidth;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BorderWidth", this.InstrumentBorder.Width);
            info.AddValue("BevelWidth", this.InstrumentBorder.BevelWidth);
        }

        protected abstract IBackground CreateBackground();

        /// <summary>Paints border, bevel and selection frame (graphics in instrument coordinates).</summary>
        protected override void Draw(PaintEventArgs e)
        {
            Rectangle bounds = this.Bounds;
            Color back = this.IsActive ? SystemColors.Control : this.ColorProvider.BackgroundDisabledUnsel;
            using (var brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, bounds);
            }
            if (this.InstrumentBorder.Width > 0)
            {
                using (var pen = new Pen(this.IsSelected() ? SystemColors.Highlight : SystemColors.ControlDark, this.InstrumentBorder.Width))
                {
                    float half = this.InstrumentBorder.Width / 2f;
                    e.Graphics.DrawRectangle(pen, half, half, bounds.Width - this.InstrumentBorder.Width, bounds.Height - this.InstrumentBorder.Width);
                }
            }
            if (this.InstrumentBorder.BevelWidth > 0)
            {
                int w = this.InstrumentBorder.Width;
                ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(w, w, bounds.Width - 2 * w, bounds.Height - 2 * w), Border3DStyle.SunkenOuter);
            }
            (this.Background as IDrawAndExtentCore)?.Draw(e);
        }

        protected override Rectangle SetExtent(Rectangle extentRect)
        {
            Rectangle result = base.SetExtent(extentRect);
            (this.Background as IDrawAndExtentBase)?.SetExtent(this.InnerExtent);
            return result;
        }

        IViBackground ISupportsBackgroundInternal.Background => this.Background as IViBackground;

        IViBorder ISupportsBorderInternal.Border => this.InstrumentBorder;

        bool ISupportsCustomColorInternal.UseCustomColors
        {
            get => this.UseCustomColors;
            set => this.UseCustomColors = value;
        }

        bool ISupportsCustomFontInternal.UseCustomFonts
        {
            get => this.UseCustomFonts;
            set => this.UseCustomFonts = value;
        }

        void IZOrderInternal.MoveDown() => this.InstrumentContainer?.MoveInstrument(this, -1);

        void IZOrderInternal.MoveToBottom() => this.InstrumentContainer?.MoveInstrument(this, int.MinValue);

        void IZOrderInternal.MoveToTop() => this.InstrumentContainer?.MoveInstrument(this, int.MaxValue);

        void IZOrderInternal.MoveUp() => this.InstrumentContainer?.MoveInstrument(this, 1);
    }

    /// <summary>Instrument that shows variables: owns the connection object and the red "not connected" border.</summary>
    [Serializable]
    public abstract class ConnectableInstrument : InstrumentRoot, IViConnectableInstrumentEvents
    {
        private ConnectionObject connectionObject;
        private ConnectionStateBorder connectionStateBorder;

        protected ConnectableInstrument()
        {
        }

        protected ConnectableInstrument(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.connectionObject = info.GetValue<ConnectionObject>("ConnectionObject");
        }

        [Browsable(false)]
        public virtual bool IsConnectionAssignmentSupported => false;

        /// <summary>The connection object made by CreateConnectionObject on first use, or the deserialized one.</summary>
        [Browsable(false)]
        public ConnectionObject ConnectionObjectInternal => this.connectionObject ?? (this.connectionObject = this.CreateConnectionObject());

        [Browsable(false)]
        public ConnectionStateBorder ConnectionStateBorder => this.connectionStateBorder ?? (this.connectionStateBorder = new ConnectionStateBorder(this));

        /// <summary>The host's connection assignment mode; the stand-in host has none.</summary>
        public bool IsConnectionAssignmentEnabled() => false;

        public void UpdateRedBorderState() => this.ConnectionStateBorder.UpdateVisibility();

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ConnectionObject", this.ConnectionObjectInternal, typeof(ConnectionObject));
        }

        protected abstract ConnectionObject CreateConnectionObject();

        protected override void Draw(PaintEventArgs e)
        {
            base.Draw(e);
            this.ConnectionStateBorder.Draw(e.Graphics, this.Bounds);
        }

        protected override void OnStartDeleting()
        {
            base.OnStartDeleting();
            this.connectionObject?.Dispose();
        }

        private IConnectableInstrumentEvents_ConnectionAdded_EventHandler connectionAdded;
        private IConnectableInstrumentEvents_ConnectionAdding_EventHandler connectionAdding;
        private IConnectableInstrumentEvents_ConnectionDeleted_EventHandler connectionDeleted;
        private IConnectableInstrumentEvents_ConnectionDeleting_EventHandler connectionDeleting;
        private IConnectableInstrumentEvents_ValidStateChanged_EventHandler validStateChanged;

        event IConnectableInstrumentEvents_ConnectionAdded_EventHandler IViConnectableInstrumentEvents.ConnectionAdded { add => this.connectionAdded += value; remove => this.connectionAdded -= value; }
        event IConnectableInstrumentEvents_ConnectionAdding_EventHandler IViConnectableInstrumentEvents.ConnectionAdding { add => this.connectionAdding += value; remove => this.connectionAdding -= value; }
        event IConnectableInstrumentEvents_ConnectionDeleted_EventHandler IViConnectableInstrumentEvents.ConnectionDeleted { add => this.connectionDeleted += value; remove => this.connectionDeleted -= value; }
        event IConnectableInstrumentEvents_ConnectionDeleting_EventHandler IViConnectableInstrumentEvents.ConnectionDeleting { add => this.connectionDeleting += value; remove => this.connectionDeleting -= value; }
        event IConnectableInstrumentEvents_ValidStateChanged_EventHandler IViConnectableInstrumentEvents.ValidStateChanged { add => this.validStateChanged += value; remove => this.validStateChanged -= value; }

        // Called by the connection object around connection changes.
        internal void RaiseConnectionModification(ConnectionModificationType type, bool start)
        {
            if (type == ConnectionModificationType.Creating)
            {
                if (start)
                {
                    this.connectionAdding?.Invoke(null);
                }
                else
                {
                    this.connectionAdded?.Invoke(null);
                }
            }
            else if (start)
            {
                this.connectionDeleting?.Invoke(null);
            }
            else
            {
                this.connectionDeleted?.Invoke(null);
            }
        }

        internal void RaiseValidStateChanged(bool valid) => this.validStateChanged?.Invoke(valid);
    }
}
