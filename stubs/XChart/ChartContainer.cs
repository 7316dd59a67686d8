// Stand-in for the host's chart library: the chart container bound to the render window, input manager and colour profile. Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// The top of the element tree. It is bound to a render window by Initialize and receives that
    /// window's messages through WndProc. It is saved with the instrument, the window is not.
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
                    SizeChanged?.Invoke(this, new PositionChangedEventArgs(old, value));
                    Invalidate();
                }
            }
        }

        public Rectangle ChartClientPosition => Position;

        public bool LayoutLocked => lockCount > 0;

        public bool MeasurementRunning { get; private set; }

        /// <summary>Binds the container to its render window and creates the window handle.</summary>
        public void Initialize(Control window, DrawingModeConstants drawingMode)
        {
            renderWindow = window;
            DrawingMode = drawingMode;
            if (window != null)
            {
                IntPtr handle = window.Handle;
                Position = window.ClientRectangle;
            }
        }

        /// <summary>Receives every message of the render window after the window has handled it.</summary>
        public void WndProc(ref Message m)
        {
            const int WM_SIZE = 0x0005;
            if (m.Msg == WM_SIZE && renderWindow != null)
            {
                Position = renderWindow.ClientRectangle;
            }
        }

        public void Lock()
        {
            lockCount++;
        }

        public void Unlock()
        {
            if (lockCount > 0 && --lockCount == 0 && invalidatePending)
            {
                Invalidate();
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

        /// <summary>Requests a repaint of the render window; deferred until the last Unlock.</summary>
        public void Invalidate()
        {
            if (LayoutLocked)
            {
                invalidatePending = true;
                return;
            }

            invalidatePending = false;
            if (renderWindow != null && !renderWindow.IsDisposed)
            {
                renderWindow.Invalidate();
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
            renderWindow = null;
        }

        private void OnDataTransmissionComplete()
        {
            Invalidate();
        }
    }

    /// <summary>Hit testing and mouse capture over the elements of a chart container.</summary>
    public class UserInputManager
    {
        private readonly ChartContainer container;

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

        /// <summary>The chart client of the topmost element at the point (render window client coordinates).</summary>
        public IChartClient SearchClientTopElement(Point point)
        {
            return null;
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
