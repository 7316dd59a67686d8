// Stand-in for the host's chart library: icon, text and axis-bound elements. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>A sensitive part of an icon, given as a polygon in relative (0..1) coordinates.</summary>
    [Serializable]
    public class IconRegion
    {
        public PointF[] RelativeSensitiveRegionPoints { get; set; }

        public string UniqueName { get; set; }
    }

    /// <summary>Draws a bitmap named by ResourceIdentifier (resolved through the container's resource callback).</summary>
    [Serializable]
    public class IconElement : BaseElement
    {
        public IconElement(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        public string ResourceIdentifier
        {
            get => BaseStyle.Image?.ResourceIdentifier;
            set
            {
                if (BaseStyle.Image == null)
                {
                    BaseStyle.Image = new ImageStyle();
                }

                BaseStyle.Image.ResourceIdentifier = value;
                Invalidate();
            }
        }

        public ElementToolTip ToolTip { get; } = new ElementToolTip();

        public IList<IconRegion> IconRegions { get; } = new List<IconRegion>();

        private IconRegion activeRegion;

        /// <summary>The region under the mouse or drag position; null outside all regions. The chart clears it once the pointer leaves the icon.</summary>
        public IconRegion ActiveRegion
        {
            get => activeRegion;
            set
            {
                activeRegion = value;
                if (value != null)
                {
                    RootContainer?.UserInputManager.TrackRegion(this);
                }
            }
        }

        internal override Size GetPreferredSize() => new Size(16, 16);

        /// <summary>Sets ActiveRegion to the region (polygon of relative points, y measured up from the bottom edge) that contains the point, or null.</summary>
        internal void UpdateActiveRegion(Point point)
        {
            IconRegion found = null;
            Rectangle r = Position;
            foreach (IconRegion region in IconRegions)
            {
                PointF[] relative = region.RelativeSensitiveRegionPoints;
                if (relative == null || relative.Length < 3 || r.Width <= 0 || r.Height <= 0)
                {
                    continue;
                }

                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    path.AddPolygon(Array.ConvertAll(relative, p => new PointF(r.Left + p.X * r.Width, r.Bottom - p.Y * r.Height)));
                    if (path.IsVisible(point))
                    {
                        found = region;
                        break;
                    }
                }
            }

            if (ActiveRegion != found)
            {
                ActiveRegion = found;
                Invalidate();
            }
        }
    }

    /// <summary>A piece of text.</summary>
    [Serializable]
    public class TextElement : BaseElement
    {
        private string text = string.Empty;

        public TextElement(IChartContainer parent)
            : base(parent, Rectangle.Empty)
        {
        }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? string.Empty;
                Invalidate();
            }
        }

        public Color TextColor { get; set; } = Color.Black;

        public Font Font { get; set; } = Control.DefaultFont;

        public bool AutoSizeEnabled { get; set; }

        public AlignmentHorizontal TextAlignmentHorizontal { get; set; }

        public int Margin { get; set; }

        public string ToolTipText { get; set; }

        internal override Size GetPreferredSize() => NeededSize;

        public override void Draw(Graphics graphics)
        {
            if (AutoSizeEnabled && Position.Size != NeededSize)
            {
                Position = new Rectangle(Position.Location, NeededSize);
            }

            DrawFrame(graphics);
            using (var brush = new SolidBrush(ElementColor(TextColor)))
            {
                graphics.DrawString(text, Font ?? Control.DefaultFont, brush, Position.Left + Margin, Position.Top + Margin);
            }
        }

        /// <summary>The size the text needs with the current font and margin.</summary>
        public Size NeededSize
        {
            get
            {
                SizeF size = ChartLayout.MeasureGraphics.MeasureString(text.Length > 0 ? text : " ", Font ?? Control.DefaultFont);
                return new Size((int)Math.Ceiling(size.Width) + 2 * Margin, (int)Math.Ceiling(size.Height) + 2 * Margin);
            }
        }
    }

    /// <summary>
    /// An element placed at a point in axis coordinates (XAxisPosition, YAxisPosition). Dragging it
    /// asks OnPixelPositionCheck for the final place, then raises OnAxisElementChanged.
    /// </summary>
    [Serializable]
    public class AxisElement : BaseElement, ISerializable
    {
        private double xAxisPosition;
        private double yAxisPosition;

        [field: NonSerialized]
        public event OnAxisElementPositionCheck OnPixelPositionCheck;

        [field: NonSerialized]
        public event OnAxisElementChangedDelegate OnAxisElementChanged;

        public AxisElement(IChartContainer parent, Size elementSize, ChartAxis xAxis, ChartAxis yAxis, double xPos, double yPos)
            : base(parent, new Rectangle(Point.Empty, elementSize))
        {
            ElementSize = elementSize;
            XAxis = xAxis;
            YAxis = yAxis;
            xAxisPosition = xPos;
            yAxisPosition = yPos;
        }

        protected AxisElement(SerializationInfo info, StreamingContext context)
        {
            ElementSerialization.Load(this, typeof(AxisElement), info);
        }

        public ChartAxis XAxis { get; private set; }

        public ChartAxis YAxis { get; private set; }

        public Size ElementSize { get; set; }

        public AxisPositionElementSizeUnit SizeUnit { get; set; }

        public double XAxisPosition
        {
            get => xAxisPosition;
            set
            {
                xAxisPosition = value;
                UpdatePosition();
            }
        }

        public double YAxisPosition
        {
            get => yAxisPosition;
            set
            {
                yAxisPosition = value;
                UpdatePosition();
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ElementSerialization.Save(this, typeof(AxisElement), info);
        }

        /// <summary>Moves the element to a pixel point (a drag): the handler may adjust it, then OnAxisElementChanged is raised.</summary>
        public void MoveToPixel(Point mousePoint)
        {
            double xPos = mousePoint.X;
            double yPos = mousePoint.Y;
            double xValue = XAxis.PixelPositionToAxisPosition(xPos);
            double yValue = YAxis.PixelPositionToAxisPosition(yPos);
            double ratio = YAxis.AxisRange != 0 ? XAxis.AxisRange / YAxis.AxisRange : 1.0;
            OnPixelPositionCheck?.Invoke(ref xPos, ref yPos, ref xValue, ref yValue, ratio);
            xAxisPosition = xValue;
            yAxisPosition = yValue;
            SetPixelPosition((int)Math.Round(xPos), (int)Math.Round(yPos));
            OnAxisElementChanged?.Invoke(xValue, yValue, (int)Math.Round(xPos), (int)Math.Round(yPos), new PointD(xValue, yValue), mousePoint);
        }

        /// <summary>A ring of the element's size, then the image over it.</summary>
        public override void Draw(Graphics graphics)
        {
            Rectangle r = Position;
            using (var pen = new Pen(ElementColor(Color.DarkOrange), 2))
            {
                graphics.DrawEllipse(pen, r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2);
            }

            DrawFrame(graphics);
        }

        /// <summary>Follows the axes after a layout or range change (reported like any other move).</summary>
        internal void FollowAxes()
        {
            if (XAxis == null || YAxis == null)
            {
                return;
            }

            int xPixel = (int)Math.Round(Math.Max(-100000, Math.Min(100000, XAxis.AxisPositionToPixelPosition(xAxisPosition))));
            int yPixel = (int)Math.Round(Math.Max(-100000, Math.Min(100000, YAxis.AxisPositionToPixelPosition(yAxisPosition))));
            if (Position.X != xPixel - ElementSize.Width / 2 || Position.Y != yPixel - ElementSize.Height / 2)
            {
                UpdatePosition();
            }
        }

        /// <summary>Places the element at its axis position and reports the change.</summary>
        protected void UpdatePosition()
        {
            if (XAxis == null || YAxis == null)
            {
                return;
            }

            int xPixel = (int)Math.Round(XAxis.AxisPositionToPixelPosition(xAxisPosition));
            int yPixel = (int)Math.Round(YAxis.AxisPositionToPixelPosition(yAxisPosition));
            SetPixelPosition(xPixel, yPixel);
            OnAxisElementChanged?.Invoke(xAxisPosition, yAxisPosition, xPixel, yPixel, new PointD(xAxisPosition, yAxisPosition), new Point(xPixel, yPixel));
        }

        private void SetPixelPosition(int xPixel, int yPixel)
        {
            Position = new Rectangle(xPixel - ElementSize.Width / 2, yPixel - ElementSize.Height / 2, ElementSize.Width, ElementSize.Height);
        }
    }
}
