// Stand-in for the host's chart library: axes, their style and range settings, and the grid. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>Formats tic label values in the axis' LabelFormat.</summary>
    [Serializable]
    public class LabelFormatter
    {
        internal LabelFormat labelFormat = LabelFormat.WithUnit;

        public LabelFormat LabelFormat
        {
            get => labelFormat;
            set => labelFormat = value;
        }

        public string Unit { get; set; } = string.Empty;

        /// <summary>
        /// Formats a value with <paramref name="precision"/> extra significant digits: Normal (and WithUnit)
        /// plain, Exponent as mantissa and power of ten, Engineering with a power of ten that is a multiple
        /// of three. The unit is appended when asked for.
        /// </summary>
        public string ToString(double value, int precision, bool withUnit)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }

            string digits = "G" + Math.Max(1, 4 + precision);
            string unit = withUnit ? Unit : string.Empty;
            int exponent = value == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(value)));
            switch (LabelFormat)
            {
                case LabelFormat.Exponent:
                    return value.ToString("0.###E+0", CultureInfo.CurrentCulture) + Suffix(unit);
                case LabelFormat.Engineering:
                    {
                        int e3 = (int)Math.Floor(exponent / 3.0) * 3;
                        return (value / Math.Pow(10, e3)).ToString(digits, CultureInfo.CurrentCulture) + (e3 != 0 ? "E" + e3 : string.Empty) + Suffix(unit);
                    }
                default:
                    return value.ToString(digits, CultureInfo.CurrentCulture) + Suffix(unit);
            }
        }

        private static string Suffix(string unit) => string.IsNullOrEmpty(unit) ? string.Empty : " " + unit;
    }

    /// <summary>How an axis is drawn; every change repaints the chart.</summary>
    [Serializable]
    public class AxisStyle
    {
        private readonly BaseElement owner;
        private string annotationText = string.Empty;
        private Font annotationFont = System.Windows.Forms.Control.DefaultFont;
        private Font labelFont = System.Windows.Forms.Control.DefaultFont;
        private int minorTicCount = 5;
        private bool drawAnnotation = true;
        private bool drawLabels = true;
        private bool drawScale = true;
        private int offsetStartLine;
        private int offsetEndLine;
        private double labelDistanceFactor = 1.0;

        internal AxisStyle(BaseElement owner)
        {
            this.owner = owner;
        }

        public LabelFormatter LabelFormatter { get; } = new LabelFormatter();

        public LabelFormat LabelFormat
        {
            get => LabelFormatter.LabelFormat;
            set => Set(ref LabelFormatter.labelFormat, value);
        }

        public string AnnotationText { get => annotationText; set => Set(ref annotationText, value ?? string.Empty); }

        public Font AnnotationFont { get => annotationFont; set => Set(ref annotationFont, value); }

        public Font LabelFont { get => labelFont; set => Set(ref labelFont, value); }

        /// <summary>Subdivisions of a major interval (1: no minor tics).</summary>
        public int MinorTicCount { get => minorTicCount; set => Set(ref minorTicCount, value); }

        public bool DrawAnnotation { get => drawAnnotation; set => Set(ref drawAnnotation, value); }

        public bool DrawLabels { get => drawLabels; set => Set(ref drawLabels, value); }

        public bool DrawScale { get => drawScale; set => Set(ref drawScale, value); }

        public int OffsetStartLine { get => offsetStartLine; set => Set(ref offsetStartLine, value); }

        public int OffsetEndLine { get => offsetEndLine; set => Set(ref offsetEndLine, value); }

        public double LabelDistanceFactor { get => labelDistanceFactor; set => Set(ref labelDistanceFactor, value); }

        private void Set<T>(ref T field, T value)
        {
            field = value;
            owner?.Invalidate();
        }
    }

    /// <summary>The scaling mode of an axis and its fixed range; a change of mode rescales an auto-scaling axis.</summary>
    [Serializable]
    public class DataRangeManager
    {
        private readonly ChartAxis axis;
        private AxisScalingMode scalingMode = AxisScalingMode.Percentage;
        private double fixedMinValue;
        private double fixedMaxValue = 1.0;
        private bool fixedRangeSet;

        internal DataRangeManager(ChartAxis axis)
        {
            this.axis = axis;
        }

        /// <summary>Switching to Fixed before a fixed range was given takes the current range as the fixed one.</summary>
        public AxisScalingMode ScalingMode
        {
            get => scalingMode;
            set
            {
                if (value == AxisScalingMode.Fixed && !fixedRangeSet)
                {
                    fixedMinValue = axis.MinValue;
                    fixedMaxValue = axis.MaxValue;
                    fixedRangeSet = true;
                }

                scalingMode = value;
                if (axis.AutoScalingModeEnabled)
                {
                    axis.AutoScale(true);
                }
            }
        }

        public double FixedMinValue
        {
            get => fixedMinValue;
            set
            {
                fixedMinValue = value;
                fixedRangeSet = true;
            }
        }

        public double FixedMaxValue
        {
            get => fixedMaxValue;
            set
            {
                fixedMaxValue = value;
                fixedRangeSet = true;
            }
        }
    }

    /// <summary>
    /// An axis: a value range mapped onto its element rectangle (x left to right, y bottom to top).
    /// </summary>
    [Serializable]
    public abstract class ChartAxis : BaseElement
    {
        private double minValue;
        private double maxValue = 1.0;

        protected ChartAxis(IChartContainer parent)
            : base(parent, Rectangle.Empty)
        {
            DataRangeManager = new DataRangeManager(this);
            AxisStyle = new AxisStyle(this);
        }

        /// <summary>True for an x (horizontal) axis.</summary>
        public abstract bool IsHorizontal { get; }

        public AxisStyle AxisStyle { get; }

        public DataRangeManager DataRangeManager { get; }

        public SelectionOffsets SelectionOffset { get; set; }

        public bool AutoScalingModeEnabled { get; set; } = true;

        public bool InteractiveScalingModeEnabled { get; set; }

        public double MinValue
        {
            get => minValue;
            set
            {
                minValue = value;
                Invalidate();
            }
        }

        public double MaxValue
        {
            get => maxValue;
            set
            {
                maxValue = value;
                Invalidate();
            }
        }

        public double AxisRange => maxValue - minValue;

        /// <summary>Sets both limits; a zero-width range is widened.</summary>
        public void SetRange(double min, double max)
        {
            if (max < min)
            {
                (min, max) = (max, min);
            }

            if (max == min)
            {
                double half = min == 0 ? 0.5 : Math.Abs(min) * 0.05;
                min -= half;
                max += half;
            }

            minValue = min;
            maxValue = max;
            Invalidate();
        }

        /// <summary>Fits the range to the data of the signals on this axis (in the scaling mode) and turns auto-scaling back on.</summary>
        public void ScaleToVisibleDataRange()
        {
            AutoScalingModeEnabled = true;
            AutoScale(true);
        }

        /// <summary>
        /// Sets the range from the data in the scaling mode: Floating fits the data, Percentage fits it with
        /// 10 % margin on each side, Extended only grows (unless <paramref name="refit"/>), Fixed takes the
        /// fixed range.
        /// </summary>
        internal void AutoScale(bool refit)
        {
            AxisScalingMode mode = DataRangeManager.ScalingMode;
            if (mode == AxisScalingMode.Fixed)
            {
                SetRange(DataRangeManager.FixedMinValue, DataRangeManager.FixedMaxValue);
                return;
            }

            if (!TryGetDataRange(out double min, out double max))
            {
                return;
            }

            if (mode == AxisScalingMode.Percentage)
            {
                double margin = (max - min) * 0.1;
                min -= margin;
                max += margin;
            }
            else if (mode == AxisScalingMode.Extended && !refit)
            {
                min = Math.Min(min, minValue);
                max = Math.Max(max, maxValue);
            }

            if (min != minValue || max != maxValue)
            {
                SetRange(min, max);
            }
        }

        /// <summary>The data range of all enabled signals drawn against this axis.</summary>
        public bool TryGetDataRange(out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            if (ChartContainer != null)
            {
                foreach (ChartSignal signal in ChartContainer.VisualElements.Signals)
                {
                    if (signal.Enabled && (signal.XAxis == this || signal.YAxis == this)
                        && signal.GetDataRange(signal.XAxis == this, out double sMin, out double sMax))
                    {
                        min = Math.Min(min, sMin);
                        max = Math.Max(max, sMax);
                    }
                }
            }

            return min <= max;
        }

        /// <summary>The annotation as drawn: macros ({%...%}) nobody replaced are left out.</summary>
        internal string AnnotationToDraw => Regex.Replace(AxisStyle.AnnotationText ?? string.Empty, @"\{%[^%]*%\}", string.Empty).Trim();

        /// <summary>Major tic values: a 1-2-5 step that leaves about 50 px (x, times LabelDistanceFactor) or 30 px (y) between tics.</summary>
        internal List<double> MajorTics(out double step)
        {
            var tics = new List<double>();
            double pixels = Math.Max(20, IsHorizontal ? Position.Width : Position.Height);
            double spacing = IsHorizontal ? 50 * Math.Max(0.5, AxisStyle.LabelDistanceFactor) : 30;
            double raw = AxisRange / Math.Max(1, pixels / spacing);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double mantissa = raw / magnitude;
            step = (mantissa <= 1 ? 1 : mantissa <= 2 ? 2 : mantissa <= 5 ? 5 : 10) * magnitude;
            if (!(step > 0) || double.IsInfinity(step))
            {
                return tics;
            }

            for (double i = Math.Ceiling(minValue / step - 1e-9); i * step <= maxValue + step * 1e-9 && tics.Count < 200; i++)
            {
                double value = i * step;
                tics.Add(Math.Abs(value) < step * 1e-9 ? 0 : value);
            }

            return tics;
        }

        /// <summary>Minor tic values between (and around) the major tics: MinorTicCount - 1 per interval.</summary>
        internal List<double> MinorTics()
        {
            var minor = new List<double>();
            List<double> major = MajorTics(out double step);
            int count = AxisStyle.MinorTicCount;
            if (count < 2 || major.Count == 0)
            {
                return minor;
            }

            for (double start = major[0] - step; start <= maxValue; start += step)
            {
                for (int k = 1; k < count; k++)
                {
                    double value = start + k * step / count;
                    if (value >= minValue && value <= maxValue)
                    {
                        minor.Add(value);
                    }
                }
            }

            return minor;
        }

        internal string Label(double value) => AxisStyle.LabelFormatter.ToString(value, 0, true);

        /// <summary>Width (y axis) or height (x axis) for scale, labels and annotation.</summary>
        internal override Size GetPreferredSize()
        {
            Graphics g = ChartLayout.MeasureGraphics;
            int labels = 0;
            if (AxisStyle.DrawLabels)
            {
                foreach (double value in MajorTics(out _))
                {
                    SizeF size = g.MeasureString(Label(value), AxisStyle.LabelFont);
                    labels = Math.Max(labels, (int)Math.Ceiling(IsHorizontal ? size.Height : size.Width));
                }

                labels = Math.Max(labels, (int)Math.Ceiling(IsHorizontal ? g.MeasureString("0", AxisStyle.LabelFont).Height : 0)) + 3;
            }

            int annotation = AxisStyle.DrawAnnotation && AnnotationToDraw.Length > 0
                ? (int)Math.Ceiling(g.MeasureString(AnnotationToDraw, AxisStyle.AnnotationFont).Height) + 2 : 0;
            int extent = 2 + (AxisStyle.DrawScale ? 6 : 0) + labels + annotation;
            return IsHorizontal ? new Size(Position.Width, extent) : new Size(extent, Position.Height);
        }

        /// <summary>The axis line on the data area side, tics, labels and the annotation (rotated for y).</summary>
        public override void Draw(Graphics graphics)
        {
            Rectangle r = Position;
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }

            Color color = ElementColor(Color.Black);
            GetPixelRange(out double start, out double end);
            using (var pen = new Pen(color))
            using (var brush = new SolidBrush(color))
            {
                int line = IsHorizontal ? r.Top : r.Right - 1;
                DrawLine(graphics, pen, line, start, line, end);
                int scale = AxisStyle.DrawScale ? 6 : 0;
                if (AxisStyle.DrawScale)
                {
                    foreach (double value in MinorTics())
                    {
                        double p = AxisPositionToPixelPosition(value);
                        DrawLine(graphics, pen, line, p, IsHorizontal ? line + 3 : line - 3, p);
                    }
                }

                var format = new StringFormat();
                foreach (double value in MajorTics(out _))
                {
                    double p = AxisPositionToPixelPosition(value);
                    if (AxisStyle.DrawScale)
                    {
                        DrawLine(graphics, pen, line, p, IsHorizontal ? line + 6 : line - 6, p);
                    }

                    if (AxisStyle.DrawLabels)
                    {
                        string text = Label(value);
                        SizeF size = graphics.MeasureString(text, AxisStyle.LabelFont);
                        PointF at = IsHorizontal
                            ? new PointF((float)p - size.Width / 2, line + scale + 1)
                            : new PointF(line - scale - 2 - size.Width, (float)p - size.Height / 2);
                        graphics.DrawString(text, AxisStyle.LabelFont, brush, at, format);
                    }
                }

                string annotation = AnnotationToDraw;
                if (AxisStyle.DrawAnnotation && annotation.Length > 0)
                {
                    SizeF size = graphics.MeasureString(annotation, AxisStyle.AnnotationFont);
                    if (IsHorizontal)
                    {
                        graphics.DrawString(annotation, AxisStyle.AnnotationFont, brush, (float)((start + end) / 2 - size.Width / 2), r.Bottom - size.Height - 1);
                    }
                    else
                    {
                        var state = graphics.Save();
                        graphics.TranslateTransform(r.Left + 1, (float)((start + end) / 2 + size.Width / 2));
                        graphics.RotateTransform(-90);
                        graphics.DrawString(annotation, AxisStyle.AnnotationFont, brush, 0, 0);
                        graphics.Restore(state);
                    }
                }
            }

            DrawFrame(graphics);
        }

        internal override IEnumerable<BaseElement> HitAll(Point point, bool withSignals)
        {
            if (UserInputVisible && IsMouseOver(point) == HitResult.HitHard)
            {
                yield return this;
            }
        }

        /// <summary>Shifts the range by a pixel distance (a drag), turning auto-scaling off.</summary>
        internal void PanPixels(double startMin, double startMax, int pixels)
        {
            GetPixelRange(out double start, out double end);
            double delta = end == start ? 0 : pixels / (end - start) * (startMax - startMin);
            AutoScalingModeEnabled = false;
            SetRange(startMin - delta, startMax - delta);
        }

        // Along the axis: x1/x2 across, a1/a2 along (pixels).
        private void DrawLine(Graphics graphics, Pen pen, double across1, double along1, double across2, double along2)
        {
            if (IsHorizontal)
            {
                graphics.DrawLine(pen, (float)along1, (float)across1, (float)along2, (float)across2);
            }
            else
            {
                graphics.DrawLine(pen, (float)across1, (float)along1, (float)across2, (float)along2);
            }
        }

        /// <summary>HitHard when the point lies on the axis rectangle widened by SelectionOffset.</summary>
        public HitResult IsMouseOver(Point point)
        {
            Rectangle area = Rectangle.FromLTRB(
                Position.Left - SelectionOffset.Left,
                Position.Top - SelectionOffset.Top,
                Position.Right + SelectionOffset.Right,
                Position.Bottom + SelectionOffset.Bottom);
            return Visible && Position.Width > 0 && Position.Height > 0 && area.Contains(point) ? HitResult.HitHard : HitResult.None;
        }

        /// <summary>The pixel coordinate (x for a horizontal, y for a vertical axis) of an axis value.</summary>
        public double AxisPositionToPixelPosition(double axisPosition)
        {
            GetPixelRange(out double start, out double end);
            return AxisRange == 0 ? start : start + (axisPosition - minValue) / AxisRange * (end - start);
        }

        /// <summary>The axis value at a pixel coordinate (x for a horizontal, y for a vertical axis).</summary>
        public double PixelPositionToAxisPosition(double pixelPosition)
        {
            GetPixelRange(out double start, out double end);
            return end == start ? minValue : minValue + (pixelPosition - start) / (end - start) * AxisRange;
        }

        /// <summary>The pixels of MinValue (start) and MaxValue (end).</summary>
        protected void GetPixelRange(out double start, out double end)
        {
            if (IsHorizontal)
            {
                start = Position.Left + AxisStyle.OffsetStartLine;
                end = Position.Right - AxisStyle.OffsetEndLine;
            }
            else
            {
                start = Position.Bottom - AxisStyle.OffsetStartLine;
                end = Position.Top + AxisStyle.OffsetEndLine;
            }
        }
    }

    [Serializable]
    public class HorizontalAxis : ChartAxis
    {
        public HorizontalAxis(IChartContainer parent)
            : base(parent)
        {
        }

        public override bool IsHorizontal => true;
    }

    [Serializable]
    public class VerticalAxis : ChartAxis
    {
        public VerticalAxis(IChartContainer parent)
            : base(parent)
        {
        }

        public override bool IsHorizontal => false;
    }

    /// <summary>Grid lines at the major and minor tics of two axes.</summary>
    [Serializable]
    public class ChartGrid : BaseElement
    {
        private bool enabled = true;

        public ChartGrid(IChartContainer parent, ChartAxis xAxis, ChartAxis yAxis)
            : base(parent, Rectangle.Empty)
        {
            XAxis = xAxis;
            YAxis = yAxis;
        }

        public ChartAxis XAxis { get; }

        public ChartAxis YAxis { get; }

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                Invalidate();
            }
        }

        public Color MajorLineColor { get; set; } = Color.FromArgb(80, Color.Gray);

        public Color MinorLineColor { get; set; } = Color.FromArgb(30, Color.Gray);

        /// <summary>Lines across the data area at the major and minor tics of both axes; with UseProfileColor in the profile foreground at alpha 80 (major) and 30 (minor).</summary>
        public override void Draw(Graphics graphics)
        {
            if (!enabled || XAxis == null || YAxis == null)
            {
                return;
            }

            Rectangle area = Rectangle.FromLTRB(XAxis.Position.Left, YAxis.Position.Top, XAxis.Position.Right, YAxis.Position.Bottom);
            Color fore = ElementColor(Color.Gray);
            Color major = UseProfileColor ? Color.FromArgb(80, fore) : MajorLineColor;
            Color minor = UseProfileColor ? Color.FromArgb(30, fore) : MinorLineColor;
            using (var majorPen = new Pen(major))
            using (var minorPen = new Pen(minor))
            {
                foreach (ChartAxis axis in new[] { XAxis, YAxis })
                {
                    foreach (var lines in new[] { (axis.MinorTics(), minorPen), (axis.MajorTics(out _), majorPen) })
                    {
                        foreach (double value in lines.Item1)
                        {
                            float p = (float)axis.AxisPositionToPixelPosition(value);
                            if (axis.IsHorizontal)
                            {
                                graphics.DrawLine(lines.Item2, p, area.Top, p, area.Bottom);
                            }
                            else
                            {
                                graphics.DrawLine(lines.Item2, area.Left, p, area.Right, p);
                            }
                        }
                    }
                }
            }
        }
    }
}
