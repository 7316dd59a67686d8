// Stand-in for the host's chart library: the element base, its styles, alignment and the element list. Written from what the XY plotter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Base of every chart element: position, styles, alignment slots, lock counter, mouse event.
    /// An element registers in its parent container on construction and leaves it on Dispose.
    /// </summary>
    [Serializable]
    public abstract class BaseElement : IUserInteraction, IDisposable
    {
        private Rectangle position;
        private int lockCount;
        private bool disposed;
        private bool visible = true;

        [field: NonSerialized]
        public event MouseDownDelegate OnMouseDown;

        protected BaseElement(IChartContainer parent, Rectangle position)
        {
            this.position = position;
            BaseStyle.Owner = this;
            ChartContainer = parent;
            parent?.VisualElements.Add(this);
        }

        /// <summary>Only for elements that restore themselves through ISerializable.</summary>
        protected BaseElement()
        {
            BaseStyle.Owner = this;
        }

        public IChartContainer ChartContainer { get; private set; }

        /// <summary>The chart container at the top of the parent chain.</summary>
        public ChartContainer RootContainer
        {
            get
            {
                IChartContainer parent = ChartContainer;
                while (parent is BaseElement element)
                {
                    parent = element.ChartContainer;
                }

                return parent as ChartContainer;
            }
        }

        public virtual Rectangle Position
        {
            get => position;
            set
            {
                if (position != value)
                {
                    position = value;
                    Invalidate();
                }
            }
        }

        public BaseStyle BaseStyle { get; } = new BaseStyle();

        public ElementAlignment Alignment { get; } = new ElementAlignment();

        public IChartClient ChartClient { get; set; }

        public ColorProfileElementType ColorProfileElementType { get; set; }

        public bool OwnPositionHandling { get; set; } = true;

        public bool Resizeable { get; set; }

        public bool Moveable { get; set; }

        public bool UseProfileColor { get; set; }

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible != value)
                {
                    visible = value;
                    RootContainer?.Invalidate();
                }
            }
        }

        public bool UserInputVisible { get; set; } = true;

        public bool LayoutLocked => lockCount > 0;

        public bool IsDisposed => disposed;

        public virtual void Lock()
        {
            lockCount++;
        }

        public virtual void Unlock()
        {
            if (lockCount > 0 && --lockCount == 0)
            {
                Invalidate();
            }
        }

        public void LockParent()
        {
            ChartContainer?.Lock();
        }

        public void UnlockParent()
        {
            ChartContainer?.Unlock();
        }

        /// <summary>Asks the chart container for a repaint (deferred while locked).</summary>
        public virtual void Invalidate()
        {
            if (!LayoutLocked)
            {
                RootContainer?.Invalidate();
            }
        }

        /// <summary>Paints the element; the renderer calls it in z-order.</summary>
        public virtual void Draw(Graphics graphics)
        {
            DrawFrame(graphics);
        }

        /// <summary>The size the element wants when the layout asks for its Width or Height.</summary>
        internal virtual Size GetPreferredSize()
        {
            return Position.Size;
        }

        /// <summary>The elements at the point, topmost first (signals only when asked for).</summary>
        internal virtual IEnumerable<BaseElement> HitAll(Point point, bool withSignals)
        {
            if (Visible && UserInputVisible && Position.Contains(point))
            {
                yield return this;
            }
        }

        /// <summary>The profile foreground while UseProfileColor is on, else the element's own colour.</summary>
        protected Color ElementColor(Color own)
        {
            return UseProfileColor ? RootContainer?.ColorProfileManager.ForeColor ?? own : own;
        }

        /// <summary>Back colour, image, border and highlight of BaseStyle.</summary>
        protected void DrawFrame(Graphics graphics)
        {
            Rectangle r = Position;
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }

            if (BaseStyle.BackColor.A > 0)
            {
                using (var brush = new SolidBrush(BaseStyle.BackColor))
                {
                    graphics.FillRectangle(brush, r);
                }
            }

            ImageStyle image = BaseStyle.Image;
            Bitmap bitmap = image != null && image.ImageDrawingEnabled ? image.GetBitmap(RootContainer) : null;
            if (image != null && image.ImageDrawingEnabled && image.UseImageColor)
            {
                using (var brush = new SolidBrush(image.ImageColor))
                {
                    graphics.FillRectangle(brush, r);
                }
            }

            if (bitmap != null)
            {
                graphics.DrawImage(bitmap, r);
            }

            if (BaseStyle.BorderDrawingEnabled && (this is IconElement || this is MatrixContainerElement))
            {
                using (var pen = new Pen(BaseStyle.BorderColor))
                {
                    graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }

            if (BaseStyle.HighlightingEnabled)
            {
                using (var pen = new Pen(BaseStyle.HighlightColor, 3))
                {
                    graphics.DrawRectangle(pen, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
                }
            }
        }

        /// <summary>Mouse wheel over the element; true when handled.</summary>
        public virtual bool MouseWheel(Point point, double speed)
        {
            return false;
        }

        /// <summary>Raises OnMouseDown; called by the input handling.</summary>
        protected internal virtual void RaiseMouseDown(Point point, MouseButtons mouseButton, MouseClickType clickType)
        {
            OnMouseDown?.Invoke(point, mouseButton, clickType);
        }

        public virtual void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            ChartContainer root = RootContainer;
            if (ChartContainer != null)
            {
                ChartContainer.VisualElements.Remove(this);
                (ChartContainer as ContainerElement)?.OnChildRemoved(this);
            }

            root?.Invalidate();
        }
    }

    /// <summary>
    /// The image of an element; every change repaints the element. An embedded image (IsResourceBitmap)
    /// is kept in the document itself, so it is drawn after loading even without its file.
    /// </summary>
    [Serializable]
    public class ImageStyle : IDisposable
    {
        [NonSerialized]
        private Bitmap bitmap;
        private byte[] embeddedImage;
        private string resourceIdentifier;
        private bool imageDrawingEnabled;
        private bool useImageColor;
        private Color imageColor;

        internal BaseStyle Style { get; set; }

        public string ResourceIdentifier
        {
            get => resourceIdentifier;
            set
            {
                resourceIdentifier = value;
                bitmap = null;
                embeddedImage = null;
                Changed();
            }
        }

        public bool ImageDrawingEnabled { get => imageDrawingEnabled; set => Changed(imageDrawingEnabled = value); }

        public int ImageTransparency { get; set; }

        public bool UseImageColor { get => useImageColor; set => Changed(useImageColor = value); }

        public Color ImageColor { get => imageColor; set => Changed(imageColor = value); }

        public bool IsResourceBitmap { get; set; }

        /// <summary>The image for ResourceIdentifier, resolved once through the container's resource callback.</summary>
        public Bitmap GetBitmap(ChartContainer container)
        {
            if (bitmap == null && embeddedImage != null)
            {
                bitmap = new Bitmap(new System.IO.MemoryStream(embeddedImage));
            }
            else if (bitmap == null && !string.IsNullOrEmpty(resourceIdentifier) && container?.ResourceCallback != null)
            {
                string id = resourceIdentifier;
                bitmap = container.ResourceCallback(ref id);
            }

            return bitmap;
        }

        public void Dispose()
        {
            bitmap = null;
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (!IsResourceBitmap)
            {
                embeddedImage = null;
            }
            else if (embeddedImage == null && GetBitmap(Style?.Owner?.RootContainer) != null)
            {
                var stream = new System.IO.MemoryStream();
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                embeddedImage = stream.ToArray();
            }
        }

        private void Changed(object value = null)
        {
            Style?.Owner?.Invalidate();
        }
    }

    /// <summary>Back colour, border, highlight and image of an element; every change repaints the element.</summary>
    [Serializable]
    public class BaseStyle
    {
        private Color backColor = Color.Transparent;
        private bool borderDrawingEnabled = true;
        private Color borderColor = Color.Gray;
        private bool highlightingEnabled;
        private Color highlightColor = Color.FromArgb(180, Color.Tomato);
        private ImageStyle image;

        public BaseStyle()
        {
            Image = new ImageStyle();
        }

        internal BaseElement Owner { get; set; }

        public Color BackColor { get => backColor; set => Changed(backColor = value); }

        public bool BorderDrawingEnabled { get => borderDrawingEnabled; set => Changed(borderDrawingEnabled = value); }

        public Color BorderColor { get => borderColor; set => Changed(borderColor = value); }

        public bool HighlightingEnabled { get => highlightingEnabled; set => Changed(highlightingEnabled = value); }

        public Color HighlightColor { get => highlightColor; set => Changed(highlightColor = value); }

        public ImageStyle Image
        {
            get => image;
            set
            {
                image = value;
                if (value != null)
                {
                    value.Style = this;
                }

                Changed();
            }
        }

        private void Changed(object value = null)
        {
            Owner?.Invalidate();
        }
    }

    [Serializable]
    public class ElementToolTip
    {
        public string Text { get; set; }

        public int Duration { get; set; } = 5000;
    }

    /// <summary>One alignment slot: how an edge or a size of an element is found.</summary>
    [Serializable]
    public class AlignmentDataElement
    {
        public AlignmentDataElement(AlignmentType alignmentType)
        {
            AlignmentType = alignmentType;
        }

        public AlignmentDataElement(AlignmentType alignmentType, int value)
        {
            AlignmentType = alignmentType;
            Value = value;
        }

        public AlignmentDataElement(AlignmentType alignmentType, BaseElement element)
        {
            AlignmentType = alignmentType;
            Element = element;
        }

        public AlignmentType AlignmentType { get; }

        public int Value { get; }

        public BaseElement Element { get; }
    }

    [Serializable]
    public class ElementAlignment
    {
        public AlignmentDataElement Left { get; set; }

        public AlignmentDataElement Top { get; set; }

        public AlignmentDataElement Right { get; set; }

        public AlignmentDataElement Bottom { get; set; }

        public AlignmentDataElement Width { get; set; }

        public AlignmentDataElement Height { get; set; }
    }

    /// <summary>The signals of a container, in drawing order (last drawn on top).</summary>
    [Serializable]
    public class SignalCollection : IEnumerable<ChartSignal>
    {
        private readonly List<ChartSignal> signals = new List<ChartSignal>();

        public int Count => signals.Count;

        public ChartSignal this[int index] => signals[index];

        public bool Contains(ChartSignal signal) => signals.Contains(signal);

        internal void Add(ChartSignal signal) => signals.Add(signal);

        internal void Remove(ChartSignal signal) => signals.Remove(signal);

        public void MoveToTop(ChartSignal signal)
        {
            if (signals.Remove(signal))
            {
                signals.Add(signal);
            }
        }

        public void MoveToBottom(ChartSignal signal)
        {
            if (signals.Remove(signal))
            {
                signals.Insert(0, signal);
            }
        }

        public IEnumerator<ChartSignal> GetEnumerator() => signals.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The elements of a container, in drawing order (last drawn on top). Signals are kept apart.</summary>
    [Serializable]
    public class VisualElementCollection : IEnumerable<BaseElement>
    {
        private readonly List<BaseElement> elements = new List<BaseElement>();

        public SignalCollection Signals { get; } = new SignalCollection();

        public int Count => elements.Count;

        public BaseElement this[int index] => elements[index];

        public bool Contains(BaseElement element) => elements.Contains(element) || (element is ChartSignal s && Signals.Contains(s));

        public void Add(BaseElement element)
        {
            if (element is ChartSignal signal)
            {
                Signals.Add(signal);
            }
            else if (!elements.Contains(element))
            {
                elements.Add(element);
            }
        }

        public void Remove(BaseElement element)
        {
            if (element is ChartSignal signal)
            {
                Signals.Remove(signal);
            }
            else
            {
                elements.Remove(element);
            }
        }

        public void MoveToTop(BaseElement element)
        {
            if (element is ChartSignal signal)
            {
                Signals.MoveToTop(signal);
            }
            else if (elements.Remove(element))
            {
                elements.Add(element);
            }
        }

        public void MoveToBottom(BaseElement element)
        {
            if (element is ChartSignal signal)
            {
                Signals.MoveToBottom(signal);
            }
            else if (elements.Remove(element))
            {
                elements.Insert(0, element);
            }
        }

        public IEnumerator<BaseElement> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Writes and reads all serializable fields of a type and its bases (for elements that are ISerializable).</summary>
    internal static class ElementSerialization
    {
        public static void Save(object obj, Type type, SerializationInfo info)
        {
            var members = FormatterServices.GetSerializableMembers(type);
            object[] values = FormatterServices.GetObjectData(obj, members);
            for (int i = 0; i < members.Length; i++)
            {
                info.AddValue(Key(members[i]), values[i]);
            }
        }

        public static void Load(object obj, Type type, SerializationInfo info)
        {
            var members = FormatterServices.GetSerializableMembers(type);
            object[] values = new object[members.Length];
            for (int i = 0; i < members.Length; i++)
            {
                values[i] = info.GetValue(Key(members[i]), ((System.Reflection.FieldInfo)members[i]).FieldType);
            }

            FormatterServices.PopulateObjectMembers(obj, members, values);
        }

        private static string Key(System.Reflection.MemberInfo member) => member.DeclaringType.Name + "." + member.Name;
    }
}
