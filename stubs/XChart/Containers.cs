// Stand-in for the host's chart library: container elements (plot area, matrix, info table) and the data cursor. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>An element that holds other elements.</summary>
    [Serializable]
    public abstract class ContainerElement : BaseElement, IChartContainer
    {
        protected ContainerElement(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        public VisualElementCollection VisualElements { get; } = new VisualElementCollection();

        /// <summary>Called when a child leaves this container (it was disposed).</summary>
        protected internal virtual void OnChildRemoved(BaseElement child)
        {
        }

        /// <summary>Places the children inside this element (called by the layout after this element got its place).</summary>
        internal virtual void ArrangeChildren()
        {
            ChartLayout.Arrange(VisualElements, Position);
        }

        public override void Draw(Graphics graphics)
        {
            DrawFrame(graphics);
            foreach (BaseElement child in VisualElements.ToList())
            {
                if (child.Visible)
                {
                    child.Draw(graphics);
                }
            }
        }

        internal override IEnumerable<BaseElement> HitAll(Point point, bool withSignals)
        {
            if (!Visible)
            {
                yield break;
            }

            foreach (BaseElement child in VisualElements.Reverse().ToList())
            {
                foreach (BaseElement hit in child.HitAll(point, withSignals))
                {
                    yield return hit;
                }
            }

            if (UserInputVisible && Position.Contains(point))
            {
                yield return this;
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            foreach (BaseElement child in VisualElements.Cast<BaseElement>().Concat(VisualElements.Signals).ToList())
            {
                child.Dispose();
            }

            base.Dispose();
        }
    }

    /// <summary>
    /// The plot area: holds axes, grid, signals and cursors, and offers zoom and move modes. The
    /// data area is the rectangle between the active axes; signals are clipped to it.
    /// </summary>
    [Serializable]
    public class ContainerElementPostProcessing : ContainerElement
    {
        private ChartDataCursor dataCursor;
        private bool zoomModeEnabled;
        private bool moveModeEnabled;
        [NonSerialized]
        private Rectangle zoomRectangle;

        public ContainerElementPostProcessing(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        /// <summary>Zoom by dragging a rectangle; exclusive with MoveModeEnabled.</summary>
        public bool ZoomModeEnabled
        {
            get => zoomModeEnabled;
            set
            {
                zoomModeEnabled = value;
                if (value)
                {
                    moveModeEnabled = false;
                }
            }
        }

        /// <summary>Pan by dragging; exclusive with ZoomModeEnabled.</summary>
        public bool MoveModeEnabled
        {
            get => moveModeEnabled;
            set
            {
                moveModeEnabled = value;
                if (value)
                {
                    zoomModeEnabled = false;
                }
            }
        }

        public ChartAxis ActiveXAxis { get; set; }

        public ChartAxis ActiveYAxis { get; set; }

        public ChartDataCursor DataCursor => dataCursor ?? (dataCursor = new ChartDataCursor(this));

        /// <summary>The rectangle between the active axes (the whole element without them).</summary>
        public Rectangle DataArea => ActiveXAxis != null && ActiveYAxis != null
            ? Rectangle.FromLTRB(ActiveXAxis.Position.Left, ActiveYAxis.Position.Top, ActiveXAxis.Position.Right, ActiveYAxis.Position.Bottom)
            : Position;

        /// <summary>The rubber band of a zoom drag (empty when none).</summary>
        internal Rectangle ZoomRectangle
        {
            get => zoomRectangle;
            set
            {
                zoomRectangle = value;
                Invalidate();
            }
        }

        internal override void ArrangeChildren()
        {
            ChartLayout.Arrange(VisualElements, Position, this);
        }

        /// <summary>Sets the ranges of the active axes and turns their auto-scaling off.</summary>
        public void Zoom(double xMin, double xMax, double yMin, double yMax)
        {
            Lock();
            if (ActiveXAxis != null)
            {
                ActiveXAxis.AutoScalingModeEnabled = false;
                ActiveXAxis.SetRange(xMin, xMax);
            }

            if (ActiveYAxis != null)
            {
                ActiveYAxis.AutoScalingModeEnabled = false;
                ActiveYAxis.SetRange(yMin, yMax);
            }

            Unlock();
        }

        /// <summary>The enabled signal nearest to the pixel point, and its distance in pixels; null when there is none.</summary>
        public ChartSignal FindNearestSignal(int x, int y, out double distance)
        {
            distance = double.MaxValue;
            ChartSignal nearest = null;
            foreach (ChartSignal signal in VisualElements.Signals)
            {
                if (signal.Enabled && signal.Visible)
                {
                    double d = signal.GetPixelDistance(x, y);
                    if (d < distance)
                    {
                        distance = d;
                        nearest = signal;
                    }
                }
            }

            return nearest;
        }

        /// <summary>Background, grid, signals (clipped to the data area), the other children, data cursor, zoom band.</summary>
        public override void Draw(Graphics graphics)
        {
            DrawFrame(graphics);
            List<BaseElement> children = VisualElements.ToList();
            foreach (ChartGrid grid in children.OfType<ChartGrid>())
            {
                if (grid.Visible)
                {
                    grid.Draw(graphics);
                }
            }

            Region clip = graphics.Clip;
            graphics.SetClip(DataArea);
            foreach (ChartSignal signal in VisualElements.Signals.ToList())
            {
                if (signal.Visible && signal.Enabled)
                {
                    signal.Draw(graphics);
                }
            }

            graphics.Clip = clip;
            foreach (BaseElement child in children)
            {
                if (child.Visible && !(child is ChartGrid) && !(child is ChartDataCursor))
                {
                    child.Draw(graphics);
                }
            }

            if (dataCursor != null && dataCursor.Visible)
            {
                dataCursor.Draw(graphics);
            }

            if (zoomRectangle.Width > 0 || zoomRectangle.Height > 0)
            {
                using (var pen = new Pen(ElementColor(Color.Black)) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
                {
                    graphics.DrawRectangle(pen, zoomRectangle);
                }
            }
        }

        internal override IEnumerable<BaseElement> HitAll(Point point, bool withSignals)
        {
            if (!Visible)
            {
                yield break;
            }

            foreach (BaseElement child in VisualElements.Reverse().ToList())
            {
                foreach (BaseElement hit in child.HitAll(point, withSignals))
                {
                    yield return hit;
                }
            }

            if (withSignals && DataArea.Contains(point))
            {
                ChartSignal signal = FindNearestSignal(point.X, point.Y, out double distance);
                if (signal != null && distance <= 4)
                {
                    yield return signal;
                }
            }

            if (UserInputVisible && Position.Contains(point))
            {
                yield return this;
            }
        }
    }

    /// <summary>A grid of cells; each cell holds one element.</summary>
    [Serializable]
    public class MatrixContainerElement : ContainerElement
    {
        [Serializable]
        private class Cell
        {
            public BaseElement Element;
            public int Row;
            public int Column;
        }

        [Serializable]
        public struct CellSize
        {
            public CellSizeSettings Setting;
            public int Size;
            public AlignmentConstants Alignment;
        }

        private readonly List<Cell> cells = new List<Cell>();
        private readonly List<CellSize> rowSizes = new List<CellSize>();
        private readonly List<CellSize> columnSizes = new List<CellSize>();

        public MatrixContainerElement(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        public bool ChildsUIProcessing { get; set; }

        public int Margin { get; set; }

        public int RowCount
        {
            get => rowSizes.Count;
            set => Resize(rowSizes, value);
        }

        public int ColumnCount
        {
            get => columnSizes.Count;
            set => Resize(columnSizes, value);
        }

        public void SetColumnSize(int column, CellSizeSettings setting, int size, AlignmentConstants alignment)
        {
            columnSizes[column] = new CellSize { Setting = setting, Size = size, Alignment = alignment };
            Invalidate();
        }

        public void SetRowSize(int row, CellSizeSettings setting, int size)
        {
            rowSizes[row] = new CellSize { Setting = setting, Size = size, Alignment = AlignmentConstants.Center };
            Invalidate();
        }

        public void AddCell(BaseElement element, int row, int column)
        {
            cells.RemoveAll(c => c.Element == element || (c.Row == row && c.Column == column));
            cells.Add(new Cell { Element = element, Row = row, Column = column });
            Invalidate();
        }

        /// <summary>The row of the element, or -1 when it is not in the matrix.</summary>
        public int GetRowIndex(BaseElement element)
        {
            return element == null ? -1 : cells.FirstOrDefault(c => c.Element == element)?.Row ?? -1;
        }

        /// <summary>Removes a row (its elements leave the matrix; the caller disposes them); later rows move up.</summary>
        public void RemoveRowAt(int row)
        {
            cells.RemoveAll(c => c.Row == row);
            cells.ForEach(c => c.Row = c.Row > row ? c.Row - 1 : c.Row);
            rowSizes.RemoveAt(row);
            Invalidate();
        }

        /// <summary>Removes a column (its elements leave the matrix; the caller disposes them); later columns move left.</summary>
        public void RemoveColumnAt(int column)
        {
            cells.RemoveAll(c => c.Column == column);
            cells.ForEach(c => c.Column = c.Column > column ? c.Column - 1 : c.Column);
            columnSizes.RemoveAt(column);
            Invalidate();
        }

        protected internal override void OnChildRemoved(BaseElement child)
        {
            cells.RemoveAll(c => c.Element == child);
        }

        /// <summary>Column widths and row heights: Absolute sizes as given, Adapting ones from the cells' wanted sizes.</summary>
        private void Measure(out int[] widths, out int[] heights)
        {
            widths = new int[ColumnCount];
            heights = new int[RowCount];
            for (int c = 0; c < widths.Length; c++)
            {
                widths[c] = columnSizes[c].Setting == CellSizeSettings.Absolute ? columnSizes[c].Size : 0;
            }

            for (int r = 0; r < heights.Length; r++)
            {
                heights[r] = rowSizes[r].Setting == CellSizeSettings.Absolute ? rowSizes[r].Size : 0;
            }

            foreach (Cell cell in cells)
            {
                if (cell.Row >= heights.Length || cell.Column >= widths.Length || !cell.Element.Visible)
                {
                    continue;
                }

                Size size = cell.Element.GetPreferredSize();
                if (columnSizes[cell.Column].Setting == CellSizeSettings.Adapting)
                {
                    widths[cell.Column] = Math.Max(widths[cell.Column], size.Width);
                }

                if (rowSizes[cell.Row].Setting == CellSizeSettings.Adapting)
                {
                    heights[cell.Row] = Math.Max(heights[cell.Row], size.Height);
                }
            }
        }

        internal override Size GetPreferredSize()
        {
            Measure(out int[] widths, out int[] heights);
            return new Size(widths.Sum() + (widths.Length + 1) * Margin, heights.Sum() + (heights.Length + 1) * Margin);
        }

        /// <summary>Places each cell's element in its cell.</summary>
        internal override void ArrangeChildren()
        {
            Measure(out int[] widths, out int[] heights);
            foreach (Cell cell in cells)
            {
                if (cell.Row >= heights.Length || cell.Column >= widths.Length)
                {
                    continue;
                }

                int x = Position.Left + Margin + widths.Take(cell.Column).Sum() + cell.Column * Margin;
                int y = Position.Top + Margin + heights.Take(cell.Row).Sum() + cell.Row * Margin;
                cell.Element.Position = new Rectangle(x, y, widths[cell.Column], heights[cell.Row]);
            }
        }

        internal override IEnumerable<BaseElement> HitAll(Point point, bool withSignals)
        {
            if (Visible && ChildsUIProcessing)
            {
                foreach (BaseElement hit in base.HitAll(point, withSignals))
                {
                    yield return hit;
                }
            }
            else if (Visible && UserInputVisible && Position.Contains(point))
            {
                yield return this;
            }
        }

        private void Resize(List<CellSize> sizes, int count)
        {
            while (sizes.Count > count)
            {
                sizes.RemoveAt(sizes.Count - 1);
            }

            while (sizes.Count < count)
            {
                sizes.Add(new CellSize { Setting = CellSizeSettings.Adapting, Alignment = AlignmentConstants.Center });
            }

            Invalidate();
        }
    }

    /// <summary>The text elements of one info table row.</summary>
    public class InfoTableElements
    {
        public IconElement Icon { get; internal set; }

        public TextElement Label { get; internal set; }

        public TextElement Value { get; internal set; }

        public TextElement Unit { get; internal set; }

        public string Name { get; internal set; }
    }

    /// <summary>A table of labelled values drawn in a matrix container.</summary>
    public class InfoTable : IDisposable
    {
        private readonly List<InfoTableElements> rows = new List<InfoTableElements>();

        public InfoTable(IChartContainer parent, Rectangle position)
        {
            EmbeddedContainer = new MatrixContainerElement(parent, position) { ColumnCount = 4 };
        }

        public MatrixContainerElement EmbeddedContainer { get; }

        public IReadOnlyList<InfoTableElements> Rows => rows;

        /// <summary>Adds a row: icon, label, value and unit.</summary>
        public InfoTableElements AddRow(string name, Bitmap icon, string label, string initialValue, string unit)
        {
            MatrixContainerElement matrix = EmbeddedContainer;
            int row = matrix.RowCount;
            matrix.RowCount = row + 1;
            var elements = new InfoTableElements { Name = name };
            if (icon != null)
            {
                elements.Icon = new IconElement(matrix, Rectangle.Empty);
                matrix.AddCell(elements.Icon, row, 0);
            }

            elements.Label = new TextElement(matrix) { Text = label };
            elements.Value = new TextElement(matrix) { Text = initialValue };
            elements.Unit = new TextElement(matrix) { Text = unit ?? string.Empty };
            matrix.AddCell(elements.Label, row, 1);
            matrix.AddCell(elements.Value, row, 2);
            matrix.AddCell(elements.Unit, row, 3);
            rows.Add(elements);
            return elements;
        }

        public void Dispose()
        {
            EmbeddedContainer.Dispose();
            rows.Clear();
        }
    }

    /// <summary>
    /// The chart's data cursor: one (or in DeltaMode two) cross-hairs in the data area that read out
    /// the point of the active signal (the topmost enabled one) nearest to them. A cursor is dragged
    /// with the left button; with StickOnCurve it sits on that point. The info field follows the
    /// cursor (SignalWise) or stays in the upper left corner (Stacked).
    /// </summary>
    [Serializable]
    public class ChartDataCursor : BaseElement
    {
        private readonly PointD[] cursors = { new PointD(double.NaN, double.NaN), new PointD(double.NaN, double.NaN) };
        private bool enabled;
        private bool deltaMode;

        public ChartDataCursor(IChartContainer parent)
            : base(parent, Rectangle.Empty)
        {
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                Invalidate();
            }
        }

        public bool DeltaMode
        {
            get => deltaMode;
            set
            {
                deltaMode = value;
                Invalidate();
            }
        }

        public bool InfoElementCaptionEnabled { get => infoElementCaptionEnabled; set => Changed(infoElementCaptionEnabled = value); }

        public bool LimitToAxisRange { get => limitToAxisRange; set => Changed(limitToAxisRange = value); }

        public bool StickOnCurve { get; set; }

        public DataCursorInfoType DataCursorInfoType { get => dataCursorInfoType; set => Changed(dataCursorInfoType = value); }

        private bool infoElementCaptionEnabled;
        private bool limitToAxisRange;
        private DataCursorInfoType dataCursorInfoType;

        private void Changed(object value) => Invalidate();

        private ContainerElementPostProcessing Plot => ChartContainer as ContainerElementPostProcessing;

        /// <summary>The signal the cursor reads: the topmost enabled signal with points.</summary>
        public ChartSignal ActiveSignal => Plot?.VisualElements.Signals.LastOrDefault(s => s.Enabled && s.Visible && s.PointCount > 0);

        /// <summary>The points read by the cursors (one, or two in delta mode); empty while disabled or without data.</summary>
        public PointD[] Readout
        {
            get
            {
                var points = new List<PointD>();
                ChartSignal signal = ActiveSignal;
                if (!enabled || signal == null)
                {
                    return points.ToArray();
                }

                for (int i = 0; i < (deltaMode ? 2 : 1); i++)
                {
                    int index = NearestIndex(signal, CursorPosition(i));
                    if (index >= 0)
                    {
                        points.Add(signal.GetPoint(index));
                    }
                }

                return points.ToArray();
            }
        }

        /// <summary>The lines of the info field.</summary>
        public string[] InfoLines
        {
            get
            {
                PointD[] points = Readout;
                ChartSignal signal = ActiveSignal;
                var lines = new List<string>();
                if (points.Length == 0)
                {
                    return lines.ToArray();
                }

                if (InfoElementCaptionEnabled)
                {
                    lines.Add(deltaMode ? "Delta cursor" : "Data cursor");
                }

                for (int i = 0; i < points.Length; i++)
                {
                    string prefix = deltaMode ? (i + 1) + ": " : string.Empty;
                    lines.Add(prefix + "X = " + Format(signal.XAxis, points[i].X) + "  Y = " + Format(signal.YAxis, points[i].Y));
                }

                if (deltaMode && points.Length == 2)
                {
                    lines.Add("dX = " + Format(signal.XAxis, points[1].X - points[0].X) + "  dY = " + Format(signal.YAxis, points[1].Y - points[0].Y));
                }

                return lines.ToArray();
            }
        }

        /// <summary>Places cursor i (0 or 1) at a pixel point, on the curve while StickOnCurve.</summary>
        public void MoveCursor(int i, Point pixel)
        {
            ChartSignal signal = ActiveSignal;
            if (signal == null)
            {
                return;
            }

            var position = new PointD(signal.XAxis.PixelPositionToAxisPosition(pixel.X), signal.YAxis.PixelPositionToAxisPosition(pixel.Y));
            int index = StickOnCurve ? NearestIndex(signal, position) : -1;
            cursors[i] = index >= 0 ? signal.GetPoint(index) : position;
            Invalidate();
        }

        /// <summary>The cursor (0 or 1) whose lines pass within 5 pixels of the point, else -1.</summary>
        internal int HitCursor(Point point)
        {
            ChartSignal signal = ActiveSignal;
            if (!enabled || !Visible || signal == null)
            {
                return -1;
            }

            PointD[] points = Readout;
            for (int i = points.Length - 1; i >= 0; i--)
            {
                PointF p = ToPixel(signal, StickOnCurve ? points[i] : CursorPosition(i));
                if (Math.Abs(p.X - point.X) <= 5 || Math.Abs(p.Y - point.Y) <= 5)
                {
                    return i;
                }
            }

            return -1;
        }

        public override void Draw(Graphics graphics)
        {
            ChartSignal signal = ActiveSignal;
            ContainerElementPostProcessing plot = Plot;
            if (!enabled || signal == null || plot == null)
            {
                return;
            }

            Rectangle area = plot.DataArea;
            Color color = ElementColor(Color.Black);
            PointD[] points = Readout;
            using (var pen = new Pen(color) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
            using (var brush = new SolidBrush(color))
            {
                for (int i = 0; i < points.Length; i++)
                {
                    PointF p = ToPixel(signal, StickOnCurve ? points[i] : CursorPosition(i));
                    graphics.DrawLine(pen, p.X, area.Top, p.X, area.Bottom);
                    graphics.DrawLine(pen, area.Left, p.Y, area.Right, p.Y);
                    PointF q = ToPixel(signal, points[i]);
                    graphics.FillRectangle(brush, q.X - 3, q.Y - 3, 7, 7);
                }

                string text = string.Join(Environment.NewLine, InfoLines);
                Font font = System.Windows.Forms.Control.DefaultFont;
                SizeF size = graphics.MeasureString(text, font);
                PointF at = new PointF(area.Left + 4, area.Top + 4);
                if (DataCursorInfoType == DataCursorInfoType.SignalWise && points.Length > 0)
                {
                    PointF p = ToPixel(signal, points[points.Length - 1]);
                    at = new PointF(Math.Min(p.X + 8, area.Right - size.Width - 2), Math.Min(p.Y + 8, area.Bottom - size.Height - 2));
                }

                Color back = RootContainer?.BackColor ?? Color.White;
                using (var fill = new SolidBrush(Color.FromArgb(220, back)))
                {
                    graphics.FillRectangle(fill, at.X, at.Y, size.Width, size.Height);
                }

                graphics.DrawRectangle(Pens.Gray, at.X, at.Y, size.Width, size.Height);
                graphics.DrawString(text, font, brush, at);
            }
        }

        /// <summary>Cursor i in axis values; a cursor never placed starts at a third (second: two thirds) of the axes.</summary>
        private PointD CursorPosition(int i)
        {
            ChartSignal signal = ActiveSignal;
            if (double.IsNaN(cursors[i].X) && signal != null)
            {
                double f = deltaMode ? (i + 1) / 3.0 : 0.5;
                return new PointD(signal.XAxis.MinValue + f * signal.XAxis.AxisRange, signal.YAxis.MinValue + f * signal.YAxis.AxisRange);
            }

            return cursors[i];
        }

        /// <summary>Index of the point nearest (in pixels) to an axis position; only visible points while LimitToAxisRange.</summary>
        private int NearestIndex(ChartSignal signal, PointD position)
        {
            PointF target = ToPixel(signal, position);
            int best = -1;
            double bestDistance = double.MaxValue;
            for (int i = 0; i < signal.PointCount; i++)
            {
                PointD p = signal.GetPoint(i);
                if (double.IsNaN(p.X) || double.IsNaN(p.Y))
                {
                    continue;
                }

                if (LimitToAxisRange && (p.X < signal.XAxis.MinValue || p.X > signal.XAxis.MaxValue || p.Y < signal.YAxis.MinValue || p.Y > signal.YAxis.MaxValue))
                {
                    continue;
                }

                PointF q = ToPixel(signal, p);
                double d = (q.X - target.X) * (q.X - target.X) + (q.Y - target.Y) * (q.Y - target.Y);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i;
                }
            }

            return best;
        }

        private static PointF ToPixel(ChartSignal signal, PointD p)
        {
            return new PointF((float)signal.XAxis.AxisPositionToPixelPosition(p.X), (float)signal.YAxis.AxisPositionToPixelPosition(p.Y));
        }

        private static string Format(ChartAxis axis, double value)
        {
            return axis.AxisStyle.LabelFormatter.ToString(value, 2, true);
        }
    }
}
