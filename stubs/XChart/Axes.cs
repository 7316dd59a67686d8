// Stand-in for the host's chart library: axes, their style and range settings, and the grid. Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Globalization;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>Formats tic label values in the axis' LabelFormat.</summary>
    [Serializable]
    public class LabelFormatter
    {
        private static readonly string[] Prefixes = { "y", "z", "a", "f", "p", "n", "µ", "m", "", "k", "M", "G", "T", "P", "E", "Z", "Y" };

        public LabelFormat LabelFormat { get; set; } = LabelFormat.WithUnit;

        public string Unit { get; set; } = string.Empty;

        /// <summary>Formats a value with <paramref name="precision"/> extra significant digits; the unit is appended when asked for.</summary>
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
                case LabelFormat.WithUnit:
                    {
                        int index = (int)Math.Floor(exponent / 3.0) + 8;
                        if (index < 0 || index >= Prefixes.Length)
                        {
                            index = 8;
                        }

                        double scaled = value / Math.Pow(10, (index - 8) * 3);
                        string prefix = Prefixes[index];
                        return scaled.ToString(digits, CultureInfo.CurrentCulture) + (prefix.Length + unit.Length > 0 ? " " + prefix + unit : string.Empty);
                    }
                default:
                    return value.ToString(digits, CultureInfo.CurrentCulture) + Suffix(unit);
            }
        }

        private static string Suffix(string unit) => string.IsNullOrEmpty(unit) ? string.Empty : " " + unit;
    }

    [Serializable]
    public class AxisStyle
    {
        public LabelFormatter LabelFormatter { get; } = new LabelFormatter();

        public LabelFormat LabelFormat
        {
            get => LabelFormatter.LabelFormat;
            set => LabelFormatter.LabelFormat = value;
        }

        public string AnnotationText { get; set; } = string.Empty;

        public Font AnnotationFont { get; set; } = System.Windows.Forms.Control.DefaultFont;

        public Font LabelFont { get; set; } = System.Windows.Forms.Control.DefaultFont;

        public int MinorTicCount { get; set; } = 5;

        public bool DrawAnnotation { get; set; } = true;

        public bool DrawLabels { get; set; } = true;

        public bool DrawScale { get; set; } = true;

        public int OffsetStartLine { get; set; }

        public int OffsetEndLine { get; set; }

        public double LabelDistanceFactor { get; set; } = 1.0;
    }

    [Serializable]
    public class DataRangeManager
    {
        public AxisScalingMode ScalingMode { get; set; } = AxisScalingMode.Percentage;

        public double FixedMinValue { get; set; }

        public double FixedMaxValue { get; set; } = 1.0;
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
        }

        /// <summary>True for an x (horizontal) axis.</summary>
        public abstract bool IsHorizontal { get; }

        public AxisStyle AxisStyle { get; } = new AxisStyle();

        public DataRangeManager DataRangeManager { get; } = new DataRangeManager();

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

        /// <summary>Fits the range to the data of the signals on this axis and turns auto-scaling back on.</summary>
        public void ScaleToVisibleDataRange()
        {
            AutoScalingModeEnabled = true;
            if (TryGetDataRange(out double min, out double max))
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
    }
}
