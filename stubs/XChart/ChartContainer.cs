// Stand-in for the host's chart library: the chart container bound to the render window, input manager and colour profile. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The top of the element tree. Initialize binds it to a render window: on a resize it lays the
    /// elements out at once (and raises SizeChanged), every change marks the picture dirty, and the
    /// window's Paint draws the elements into an off-screen bitmap (when dirty) and copies it. The
    /// window's mouse events go to the UserInputManager. It is saved with the instrument, the window is not.
    /// </summary>
    [Serializable]
    public class ChartContainer : IChartContainer, IDisposable
    {
        [NonSerialized]
        private Control renderWindow;
        [NonSerialized]
        private IChartDataTransmission dataTransmissionProvider;
        [NonSerialized]
        private UserInputManager userInputManager;
        [NonSerialized]
        private bool invalidatePending;
        [NonSerialized]
        private Bitmap buffer;
        [NonSerialized]
        private bool dirty;
        [NonSerialized]
        private bool busy;
        private int lockCount;
        private Rectangle position;
        private Color backColor = SystemColors.Window;
        private bool disposed;

        [field: NonSerialized]
        public event SizeChangedDelegate SizeChanged;

        public ChartContainer()
        {
            userInputManager = new UserInputManager(this);
        }

        public VisualElementCollection VisualElements { get; } = new VisualElementCollection();

        public ColorProfileManager ColorProfileManager { get; } = new ColorProfileManager();

        public UserInputManager UserInputManager => userInputManager ?? (userInputManager = new UserInputManager(this));

        /// <summary>Not provided by this chart library; the plug-in skips it when null.</summary>
        public ChartToolbar ChartToolbar => null;

        public bool ForceMainThreadRendering { get; set; }

        public DrawingModeConstants DrawingMode { get; private set; }

        [field: NonSerialized]
        public ResourceCallbackDelegate ResourceCallback { get; set; }

        public IChartDataTransmission DataTransmissionProvider
        {
            get => dataTransmissionProvider;
            set
            {
                if (dataTransmissionProvider != null)
                {
                    dataTransmissionProvider.OnChartDataTransmissionComplete -= OnDataTransmissionComplete;
                }

                dataTransmissionProvider = value;
                if (dataTransmissionProvider != null)
                {
                    dataTransmissionProvider.OnChartDataTransmissionComplete += OnDataTransmissionComplete;
                }
            }
        }

        public Control RenderWindow => renderWindow;

        public Color BackColor
        {
            get => backColor;
            set
            {
                backColor = value;
                Invalidate();
            }
        }

        /// <summary>The client rectangle of the render window.</summary>
        public Rectangle Position
        {
            get => position;
            private set
            {
                if (position != value)
                {
                    Rectangle old = position;
                    position = value;
                    PerformLayout();
                    SizeChanged?.Invoke(this, new PositionChangedEventArgs(old, value));
                    Invalidate();
                }
            }
        }

        public Rectangle ChartClientPosition => Position;

        public bool LayoutLocked => lockCount > 0;

        public bool MeasurementRunning { get; private set; }

        /// <summary>Binds the container to its render window (paint, resize and mouse) and creates the window handle.</summary>
        public void Initialize(Control window, DrawingModeConstants drawingMode)
        {
            renderWindow = window;
            DrawingMode = drawingMode;
            if (window != null)
            {
                window.Paint += RenderWindow_Paint;
                window.Resize += (s, e) => UpdatePosition();
                window.MouseDown += (s, e) => UserInputManager.MouseDown(e);
                window.MouseMove += (s, e) => UserInputManager.MouseMove(e);
                window.MouseUp += (s, e) => UserInputManager.MouseUp(e);
                window.MouseWheel += (s, e) => UserInputManager.MouseWheel(e);
                IntPtr handle = window.Handle;
                UpdatePosition();
            }
        }

        /// <summary>Receives every message of the render window after the window has handled it.</summary>
        public void WndProc(ref Message m)
        {
            const int WM_SIZE = 0x0005;
            if (m.Msg == WM_SIZE)
            {
                UpdatePosition();
            }
        }

        public void Lock()
        {
            lockCount++;
        }

        public void Unlock()
        {
            if (lockCount > 0 && --lockCount == 0)
            {
                PerformLayout();
                if (invalidatePending)
                {
                    Invalidate();
                }
            }
        }

        void IChartContainer.LockParent()
        {
            Lock();
        }

        void IChartContainer.UnlockParent()
        {
            Unlock();
        }

        /// <summary>Marks the picture dirty and requests a repaint of the render window; deferred until the last Unlock.</summary>
        public void Invalidate()
        {
            if (busy)
            {
                return;
            }

            if (LayoutLocked)
            {
                invalidatePending = true;
                return;
            }

            invalidatePending = false;
            dirty = true;
            if (renderWindow != null && !renderWindow.IsDisposed && renderWindow.IsHandleCreated)
            {
                renderWindow.Invalidate();
            }
        }

        /// <summary>Lays the elements out: the alignment slots, the cells of matrices, then axis-bound elements follow their axes.</summary>
        public void PerformLayout()
        {
            if (busy || LayoutLocked)
            {
                return;
            }

            busy = true;
            try
            {
                ChartLayout.Arrange(VisualElements, Position);
            }
            finally
            {
                busy = false;
            }

            foreach (AxisElement element in VisualElements.OfType<AxisElement>().ToList())
            {
                element.FollowAxes();
            }
        }

        /// <summary>Draws the background and every visible element, bottom first.</summary>
        public void Render(Graphics graphics)
        {
            PerformLayout();
            busy = true;
            Profiler.BeginPass();
            try
            {
                graphics.Clear(Color.FromArgb(255, backColor));
                foreach (BaseElement element in VisualElements.ToList())
                {
                    if (element.Visible)
                    {
                        element.Draw(graphics);
                    }
                }
            }
            finally
            {
                busy = false;
                Profiler.EndPass();
            }
        }

        public void OnMeasurementStarted()
        {
            MeasurementRunning = true;
        }

        public void OnMeasurementStopped()
        {
            MeasurementRunning = false;
            Invalidate();
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            DataTransmissionProvider = null;
            if (renderWindow != null)
            {
                renderWindow.Paint -= RenderWindow_Paint;
            }

            renderWindow = null;
            buffer?.Dispose();
            buffer = null;
        }

        /// <summary>The elements at a point, topmost first (root elements drawn last come first).</summary>
        internal IEnumerable<BaseElement> HitAll(Point point, bool withSignals)
        {
            return VisualElements.Reverse().ToList().SelectMany(e => e.HitAll(point, withSignals));
        }

        private void UpdatePosition()
        {
            if (renderWindow != null && !renderWindow.IsDisposed)
            {
                Position = renderWindow.ClientRectangle;
            }
        }

        private void RenderWindow_Paint(object sender, PaintEventArgs e)
        {
            Size size = renderWindow?.ClientSize ?? Size.Empty;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            if (buffer == null || buffer.Size != size)
            {
                buffer?.Dispose();
                buffer = new Bitmap(size.Width, size.Height);
                dirty = true;
            }

            if (dirty && !LayoutLocked)
            {
                using (Graphics graphics = Graphics.FromImage(buffer))
                {
                    Render(graphics);
                }

                dirty = false;
            }

            e.Graphics.DrawImageUnscaled(buffer, 0, 0);
        }

        private void OnDataTransmissionComplete()
        {
            Invalidate();
        }
    }

    /// <summary>
    /// Hit testing and the mouse over the elements of a chart container. A press captures the topmost
    /// element (CaptureChanged) and raises its OnMouseDown; a left drag then moves the data cursor or an
    /// AxisElement, pans an axis with interactive scaling, or zooms (rubber band) or pans in the data area.
    /// </summary>
    public class UserInputManager
    {
        private readonly ChartContainer container;
        private BaseElement pressed;
        private bool doublePress;
        private Point pressPoint;
        private bool moved;
        private Action<Point> drag;
        private Action<Point> drop;
        private IconElement regionIcon;

        public event CaptureChangedDelegate CaptureChanged;

        internal UserInputManager(ChartContainer container)
        {
            this.container = container;
        }

        public bool HandleMouseCursor { get; set; }

        /// <summary>The element that holds the mouse capture, if any.</summary>
        public IUserInteraction CapturedElement { get; private set; }

        /// <summary>The element under the mouse at the last mouse move.</summary>
        public BaseElement HoverElement { get; set; }

        /// <summary>
        /// The chart client of the topmost element at the point (render window client coordinates): a
        /// signal within 4 px, an axis, an icon, the plot... An icon there gets its ActiveRegion updated.
        /// </summary>
        public IChartClient SearchClientTopElement(Point point)
        {
            List<BaseElement> hits = container.HitAll(point, true).ToList();
            UpdateRegion(hits.OfType<IconElement>().FirstOrDefault(), point);
            return hits.Select(h => h.ChartClient).FirstOrDefault(c => c != null);
        }

        /// <summary>The chart client of the element under the mouse now.</summary>
        public IChartClient GetClientTopLevelElement()
        {
            return HoverElement?.ChartClient;
        }

        /// <summary>Sets the captured element and raises CaptureChanged.</summary>
        public void SetCapture(IUserInteraction element)
        {
            CapturedElement = element;
            CaptureChanged?.Invoke(element);
        }

        internal void MouseDown(MouseEventArgs e)
        {
            Point point = e.Location;
            pressPoint = point;
            moved = false;
            doublePress = e.Clicks >= 2;
            drag = null;
            drop = null;
            List<BaseElement> hits = container.HitAll(point, false).ToList();
            pressed = hits.FirstOrDefault();
            if (pressed == null)
            {
                return;
            }

            SetCapture(pressed);
            if (e.Button == MouseButtons.Left && !doublePress)
            {
                StartDrag(point, hits);
            }

            pressed.RaiseMouseDown(point, e.Button, doublePress ? MouseClickType.DoubleClick : MouseClickType.ButtonDown);
        }

        internal void MouseMove(MouseEventArgs e)
        {
            Point point = e.Location;
            if (pressed != null && e.Button != MouseButtons.None)
            {
                moved |= Math.Abs(point.X - pressPoint.X) > 2 || Math.Abs(point.Y - pressPoint.Y) > 2;
                if (moved)
                {
                    drag?.Invoke(point);
                }

                return;
            }

            List<BaseElement> hits = container.HitAll(point, true).ToList();
            HoverElement = hits.FirstOrDefault(h => h.ChartClient != null) ?? hits.FirstOrDefault();
            UpdateRegion(hits.OfType<IconElement>().FirstOrDefault(), point);
        }

        internal void MouseUp(MouseEventArgs e)
        {
            BaseElement element = pressed;
            pressed = null;
            if (element == null)
            {
                return;
            }

            if (moved)
            {
                drop?.Invoke(e.Location);
            }

            drag = null;
            drop = null;
            element.RaiseMouseDown(e.Location, e.Button, doublePress ? MouseClickType.UpDouble : MouseClickType.ButtonUp);
            if (!doublePress && !moved)
            {
                element.RaiseMouseDown(e.Location, e.Button, MouseClickType.Click);
            }
        }

        internal void MouseWheel(MouseEventArgs e)
        {
            AxisElement element = container.HitAll(e.Location, false).OfType<AxisElement>().FirstOrDefault();
            element?.MouseWheel(e.Location, e.Delta / 120.0 * 10);
        }

        private void StartDrag(Point point, List<BaseElement> hits)
        {
            var plot = hits.OfType<ContainerElementPostProcessing>().FirstOrDefault(p => p.ActiveXAxis != null);
            int cursor = plot != null && plot.DataArea.Contains(point) ? plot.DataCursor.HitCursor(point) : -1;
            if (cursor >= 0)
            {
                drag = p => plot.DataCursor.MoveCursor(cursor, p);
            }
            else if (pressed is AxisElement axisElement && axisElement.Moveable)
            {
                drag = axisElement.MoveToPixel;
            }
            else if (pressed is ChartAxis axis && axis.InteractiveScalingModeEnabled)
            {
                double min = axis.MinValue, max = axis.MaxValue;
                drag = p => axis.PanPixels(min, max, axis.IsHorizontal ? p.X - point.X : p.Y - point.Y);
            }
            else if (pressed == plot && plot.DataArea.Contains(point) && plot.ZoomModeEnabled)
            {
                drag = p => plot.ZoomRectangle = Rectangle.FromLTRB(Math.Min(p.X, point.X), Math.Min(p.Y, point.Y), Math.Max(p.X, point.X), Math.Max(p.Y, point.Y));
                drop = p =>
                {
                    Rectangle band = plot.ZoomRectangle;
                    plot.ZoomRectangle = Rectangle.Empty;
                    if (band.Width > 3 && band.Height > 3)
                    {
                        ChartAxis x = plot.ActiveXAxis, y = plot.ActiveYAxis;
                        plot.Zoom(x.PixelPositionToAxisPosition(band.Left), x.PixelPositionToAxisPosition(band.Right),
                            y.PixelPositionToAxisPosition(band.Bottom), y.PixelPositionToAxisPosition(band.Top));
                    }
                };
            }
            else if (pressed == plot && plot.DataArea.Contains(point) && plot.MoveModeEnabled)
            {
                ChartAxis x = plot.ActiveXAxis, y = plot.ActiveYAxis;
                double xMin = x.MinValue, xMax = x.MaxValue, yMin = y.MinValue, yMax = y.MaxValue;
                drag = p =>
                {
                    container.Lock();
                    x.PanPixels(xMin, xMax, p.X - point.X);
                    y.PanPixels(yMin, yMax, p.Y - point.Y);
                    container.Unlock();
                };
            }
        }

        /// <summary>The icon whose region was set last (by the chart or its client): cleared when the pointer is elsewhere.</summary>
        internal void TrackRegion(IconElement icon)
        {
            if (regionIcon != null && regionIcon != icon)
            {
                regionIcon.ActiveRegion = null;
            }

            regionIcon = icon;
        }

        private void UpdateRegion(IconElement icon, Point point)
        {
            TrackRegion(icon);
            icon?.UpdateActiveRegion(point);
        }
    }

    [Serializable]
    public class ColorProfileManager
    {
        public ColorProfileType ColorProfileType { get; set; }

        public Color BackColor { get; private set; } = SystemColors.Window;

        public Color ForeColor { get; private set; } = SystemColors.WindowText;

        public void SetColor(Color backColor, Color foreColor)
        {
            BackColor = backColor;
            ForeColor = foreColor;
        }
    }

    /// <summary>The chart's tool bar; this chart library shows none (ChartContainer.ChartToolbar is null).</summary>
    public class ChartToolbar
    {
        public IChartClient ChartClient { get; set; }

        public bool OverlayModeEnabled { get; set; }

        public float Transparency { get; set; }

        public ContainerElementPostProcessing PostprocessingComponents { get; set; }
    }
}
