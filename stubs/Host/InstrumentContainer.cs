// Stand-in for the host's instrument container: the window that hosts instruments and routes extent, painting, mouse, keys, menus, drops, commands and saving to them. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using torneTec.Common.Visualization;
using torneTec.Visualization.Automation.Internal;

namespace torneTec.Visualization
{
    /// <summary>
    /// Hosts instruments the way the host's layout does: it gives each one its extent, parents its child
    /// window, calls OnEndCreating once its own window handle exists, paints the instrument frames and
    /// passes the user's input on. Layout coordinates are this window's client coordinates plus ScrollOffset.
    /// </summary>
    public class InstrumentContainer : Panel
    {
        private readonly List<InstrumentCore> instruments = new List<InstrumentCore>();
        private System.Windows.Forms.IDropTarget dragTarget;

        public InstrumentContainer()
        {
            this.DoubleBuffered = true;
            this.AllowDrop = true;
            this.AutoScroll = true;
        }

        /// <summary>False while an instrument shows its own context menu instead of the container's.</summary>
        public bool AllowContextMenu { get; set; } = true;

        /// <summary>The window instrument menus are shown on.</summary>
        public object ContainerWindow => this;

        /// <summary>The client (document) of this layout; the container itself unless set.</summary>
        public object Client { get; set; }

        public IReadOnlyList<InstrumentCore> Instruments => this.instruments;

        public Point ScrollOffset => new Point(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y);

        public object GetClient() => this.Client ?? this;

        public T GetClientComponent<T>() where T : class => ServiceProvider.Instance.GetService<T>();

        /// <summary>Adds an instrument at the extent (layout coordinates) and finishes its creation.</summary>
        public void AddInstrument(InstrumentCore instrument, Rectangle extent)
        {
            IntPtr handle = this.Handle;
            instrument.InstrumentContainer = this;
            this.instruments.Add(instrument);
            instrument.HostSetExtent(extent);
            instrument.HostEndCreating();
            if (instrument.ChildWindow != null)
            {
                this.AttachChildWindow(instrument, instrument.ChildWindow);
            }
            // Once more now that the instrument's parts exist, as the layout does after creation.
            instrument.HostSetExtent(extent);
            this.InvalidateInstrument(instrument);
        }

        public void RemoveInstrument(InstrumentCore instrument)
        {
            if (this.instruments.Remove(instrument))
            {
                instrument.HostStartDeleting();
                instrument.InstrumentContainer = null;
                this.Invalidate();
            }
        }

        public void SetInstrumentExtent(InstrumentCore instrument, Rectangle extent)
        {
            this.InvalidateInstrument(instrument);
            instrument.HostSetExtent(extent);
            this.InvalidateInstrument(instrument);
        }

        public void SetInstrumentActive(InstrumentCore instrument, bool active) => ((IInstrumentCoreInternal)instrument).Active = active;

        /// <summary>
        /// Sends a command message to the selected instruments; true if one of them handled it. Only
        /// NotSupported keeps the message back: NotSupportedDisabled greys the host's button, but the
        /// message still reaches the instrument.
        /// </summary>
        public bool ExecuteCommand(string commandId)
        {
            bool handled = false;
            foreach (InstrumentCore instrument in this.instruments.ToArray())
            {
                if (instrument.IsSelected() && instrument.IsCommandIDSupported(commandId) != CommandIDSupportedType.NotSupported)
                {
                    handled |= instrument.HostCommandMessage(commandId);
                }
            }
            return handled;
        }

        /// <summary>Saves an instrument (its connections first) with the BinaryFormatter.</summary>
        public void SaveInstrument(InstrumentCore instrument, Stream stream)
        {
            (instrument as ConnectableInstrument)?.ConnectionObjectInternal.SaveConnections();
            new BinaryFormatter().Serialize(stream, instrument);
        }

        /// <summary>Loads an instrument saved by SaveInstrument, reconnects it and adds it at its saved extent.</summary>
        public InstrumentCore LoadInstrument(Stream stream)
        {
            var instrument = (InstrumentCore)new BinaryFormatter().Deserialize(stream);
            (instrument as ConnectableInstrument)?.ConnectionObjectInternal.LoadConnections();
            this.AddInstrument(instrument, instrument.Position);
            return instrument;
        }

        internal void AttachChildWindow(InstrumentCore instrument, Control child)
        {
            if (child.Parent != this)
            {
                child.Parent = this;
                child.AllowDrop = true;
                child.MouseDown += (s, e) => this.ChildMouse(instrument, child, e, true);
                child.MouseUp += (s, e) => this.ChildMouse(instrument, child, e, false);
                child.MouseMove += (s, e) => instrument.RaiseMouseEvent("Move", e);
                child.MouseClick += (s, e) => instrument.RaiseMouseEvent("Click", e);
                child.MouseDoubleClick += (s, e) => instrument.RaiseMouseEvent("DoubleClick", e);
                child.MouseWheel += (s, e) => this.ChildWheel(instrument, child, e);
                child.MouseEnter += (s, e) => instrument.RaiseMouseEnterLeave(true);
                child.MouseLeave += (s, e) => instrument.RaiseMouseEnterLeave(false);
                child.MouseHover += (s, e) => instrument.RaiseMouseHover();
                child.KeyDown += (s, e) => instrument.RaiseKeyEvent(true, e);
                child.KeyUp += (s, e) => instrument.RaiseKeyEvent(false, e);
                child.KeyPress += (s, e) => instrument.RaiseKeyPress(e.KeyChar);
                child.DragEnter += (s, e) => this.DragEvent(instrument, e, 0);
                child.DragOver += (s, e) => this.DragEvent(instrument, e, 0);
                child.DragDrop += (s, e) => this.DragEvent(instrument, e, 1);
                child.DragLeave += (s, e) => this.EndDrag(e);
            }
            this.PlaceChildWindow(instrument);
            child.Visible = instrument.IsActive;
            if (!child.IsHandleCreated)
            {
                child.CreateControl();
                IntPtr handle = child.Handle;
            }
        }

        internal void PlaceChildWindow(InstrumentCore instrument)
        {
            if (instrument.ChildWindow != null && instrument.ChildWindow.Parent == this)
            {
                Rectangle client = instrument.ClientPosition;
                client.Offset(this.AutoScrollPosition);
                instrument.ChildWindow.Bounds = client;
            }
        }

        internal void InvalidateInstrument(InstrumentCore instrument)
        {
            Rectangle area = instrument.Position;
            area.Offset(this.AutoScrollPosition);
            area.Inflate(1, 1);
            this.Invalidate(area);
        }

        internal void SelectInstrument(InstrumentCore instrument, bool addToSelection)
        {
            if (!addToSelection)
            {
                foreach (InstrumentCore other in this.instruments)
                {
                    if (other != instrument)
                    {
                        other.SetSelected(false);
                    }
                }
            }
            instrument.SetSelected(true);
        }

        internal void DeselectInstrument(InstrumentCore instrument) => instrument.SetSelected(false);

        /// <summary>Moves the instrument in the z-order by delta places (int.MinValue/MaxValue: to bottom/top).</summary>
        internal void MoveInstrument(InstrumentCore instrument, int delta)
        {
            int index = this.instruments.IndexOf(instrument);
            if (index < 0)
            {
                return;
            }
            this.instruments.RemoveAt(index);
            long target = Math.Max(0, Math.Min(this.instruments.Count, (long)index + delta));
            this.instruments.Insert((int)target, instrument);
            instrument.ChildWindow?.BringToFront();
            for (int i = this.instruments.Count - 1; i >= 0; i--)
            {
                this.instruments[i].ChildWindow?.BringToFront();
            }
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (InstrumentCore instrument in this.instruments)
            {
                Rectangle area = instrument.Position;
                area.Offset(this.AutoScrollPosition);
                if (!area.IntersectsWith(e.ClipRectangle))
                {
                    continue;
                }
                var state = e.Graphics.Save();
                e.Graphics.SetClip(area);
                e.Graphics.TranslateTransform(area.X, area.Y);
                instrument.HostDraw(new PaintEventArgs(e.Graphics, new Rectangle(Point.Empty, area.Size)));
                e.Graphics.Restore(state);
            }
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            foreach (InstrumentCore instrument in this.instruments)
            {
                this.PlaceChildWindow(instrument);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            InstrumentCore instrument = this.InstrumentAt(e.Location);
            if (instrument == null)
            {
                return;
            }
            instrument.Select(ModifierKeys == Keys.Control);
            instrument.RaiseMouseEvent("Down", e);
            if (e.Button == MouseButtons.Right)
            {
                this.ShowInstrumentMenu(instrument, this.ToInstrument(instrument, e.Location), e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            InstrumentCore instrument = this.InstrumentAt(e.Location);
            if (instrument != null)
            {
                Point point = this.ToInstrument(instrument, e.Location);
                Cursor cursor = instrument.GetCursor(point, instrument.HostQueryHitPoint(point));
                this.Cursor = cursor ?? Cursors.Default;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            InstrumentCore instrument = this.InstrumentAt(e.Location);
            Point layout = e.Location;
            layout.Offset(this.ScrollOffset);
            if (instrument != null && instrument.HandleMouseWheel(layout))
            {
                if (e is HandledMouseEventArgs handled)
                {
                    handled.Handled = true;
                }
                return;
            }
            base.OnMouseWheel(e);
        }

        protected override void OnDragEnter(DragEventArgs e) => this.DragEvent(this.InstrumentAt(this.PointToClient(new Point(e.X, e.Y))), e, 0);

        protected override void OnDragOver(DragEventArgs e) => this.DragEvent(this.InstrumentAt(this.PointToClient(new Point(e.X, e.Y))), e, 0);

        protected override void OnDragDrop(DragEventArgs e) => this.DragEvent(this.InstrumentAt(this.PointToClient(new Point(e.X, e.Y))), e, 1);

        protected override void OnDragLeave(EventArgs e) => this.EndDrag(e);

        private InstrumentCore InstrumentAt(Point clientPoint)
        {
            Point layout = clientPoint;
            layout.Offset(this.ScrollOffset);
            for (int i = this.instruments.Count - 1; i >= 0; i--)
            {
                if (this.instruments[i].Position.Contains(layout))
                {
                    return this.instruments[i];
                }
            }
            return null;
        }

        private Point ToInstrument(InstrumentCore instrument, Point clientPoint)
        {
            Point point = clientPoint;
            point.Offset(this.ScrollOffset.X - instrument.Position.X, this.ScrollOffset.Y - instrument.Position.Y);
            return point;
        }

        // Right button on the child window: the instrument sees the window message first, then the
        // container shows the instrument's menu unless the instrument switched that off.
        private void ChildMouse(InstrumentCore instrument, Control child, MouseEventArgs e, bool down)
        {
            instrument.RaiseMouseEvent(down ? "Down" : "Up", e);
            if (down)
            {
                instrument.Select(ModifierKeys == Keys.Control);
            }
            if (e.Button != MouseButtons.Right)
            {
                return;
            }
            var lParam = (IntPtr)((e.Y << 16) | (e.X & 0xFFFF));
            instrument.HostWindowMessage(Message.Create(child.Handle, down ? 0x204 : 0x205, (IntPtr)2, lParam));
            if (!down)
            {
                Point client = this.PointToClient(child.PointToScreen(e.Location));
                this.ShowInstrumentMenu(instrument, this.ToInstrument(instrument, client), client);
            }
        }

        // The wheel over the child window: when the instrument takes it, it does not go on to the container.
        private void ChildWheel(InstrumentCore instrument, Control child, MouseEventArgs e)
        {
            instrument.RaiseMouseEvent("Wheel", e);
            Point layout = this.PointToClient(child.PointToScreen(e.Location));
            layout.Offset(this.ScrollOffset);
            if (instrument.HandleMouseWheel(layout) && e is HandledMouseEventArgs handled)
            {
                handled.Handled = true;
            }
        }

        private void ShowInstrumentMenu(InstrumentCore instrument, Point instrumentPoint, Point clientPoint)
        {
            if (!this.AllowContextMenu)
            {
                return;
            }
            ContextMenuStrip menu = instrument.GetContextMenu(instrumentPoint);
            if (menu != null && menu.Items.Count > 0)
            {
                menu.Show(this, clientPoint);
            }
        }

        // kind 0: enter/over, 1: drop.
        private void DragEvent(InstrumentCore instrument, DragEventArgs e, int kind)
        {
            System.Windows.Forms.IDropTarget target = null;
            if (instrument != null)
            {
                target = instrument.GetRelevantDropTarget(e) ?? (instrument as ConnectableInstrument)?.ConnectionObjectInternal;
            }
            if (!ReferenceEquals(target, this.dragTarget))
            {
                this.dragTarget?.OnDragLeave(EventArgs.Empty);
                this.dragTarget = target;
                target?.OnDragEnter(e);
            }
            else if (kind == 0)
            {
                target?.OnDragOver(e);
            }
            if (target == null)
            {
                e.Effect = DragDropEffects.None;
            }
            if (kind == 1)
            {
                target?.OnDragDrop(e);
                this.dragTarget = null;
            }
        }

        private void EndDrag(EventArgs e)
        {
            this.dragTarget?.OnDragLeave(e);
            this.dragTarget = null;
        }
    }
}
