// Stand-in for the host's chart library: the signal (a curve's points) and the source buffer adapter base. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace torneTec.Visualization.Instruments.XChart
{
    [Serializable]
    public class DrawingBufferSettings
    {
        /// <summary>Number of points kept; -1 means the TimeRange decides.</summary>
        public long FixedSize { get; set; } = 1000;

        public double SamplingRate { get; set; }

        public double TimeRange { get; set; }
    }

    [Serializable]
    public class SignalColor
    {
        public Color SolidColor { get; set; } = Color.Blue;
    }

    [Serializable]
    public class SignalStatistics
    {
        public long IndexOfFirstSourceBufferItem { get; set; }

        public long IndexOfLastSourceBufferItem { get; set; }

        public long NumberOfPoints { get; set; }
    }

    /// <summary>
    /// The points of one curve, drawn against an x and a y axis. The points arrive through
    /// SetData, normally from the signal's SourceBufferAdapter.
    /// </summary>
    [Serializable]
    public class ChartSignal : BaseElement
    {
        private readonly List<double> xValues = new List<double>();
        private readonly List<double> yValues = new List<double>();
        [NonSerialized]
        private SourceBufferAdapter sourceBufferAdapter;
        private bool enabled = true;
        private SignalPointStyle pointStyle;
        private SignalLineStyle lineStyle = SignalLineStyle.Straight;
        private int lineWidth = 1;
        private int pointSize = 3;

        [field: NonSerialized]
        public event SignalDataChangedDelegate SignalDataChanged;

        public ChartSignal(IChartContainer parent, ChartAxis xAxis, ChartAxis yAxis)
            : base(parent, Rectangle.Empty)
        {
            XAxis = xAxis;
            YAxis = yAxis;
        }

        public ChartAxis XAxis { get; }

        public ChartAxis YAxis { get; }

        public SourceBufferAdapter SourceBufferAdapter
        {
            get => sourceBufferAdapter;
            internal set => sourceBufferAdapter = value;
        }

        public DrawingBufferSettings DrawingBufferSettings { get; } = new DrawingBufferSettings();

        public SignalColor SignalColor { get; } = new SignalColor();

        /// <summary>The same value as SignalColor.SolidColor.</summary>
        public Color Color
        {
            get => SignalColor.SolidColor;
            set
            {
                SignalColor.SolidColor = value;
                Invalidate();
            }
        }

        public SignalStatistics Statistics { get; } = new SignalStatistics();

        public SignalPointStyle PointStyle { get => pointStyle; set => Restyle(ref pointStyle, value); }

        public SignalLineStyle LineStyle { get => lineStyle; set => Restyle(ref lineStyle, value); }

        public int LineWidth { get => lineWidth; set => Restyle(ref lineWidth, value); }

        public int PointSize { get => pointSize; set => Restyle(ref pointSize, value); }

        public bool MultiSamplingEnabled { get; set; }

        public bool InvalideValuesExists { get; set; }

        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                Invalidate();
            }
        }

        public double XConversionFactor { get; set; } = 1.0;

        public double XConversionOffset { get; set; }

        public double YConversionFactor { get; set; } = 1.0;

        public double YConversionOffset { get; set; }

        public int PointCount => xValues.Count;

        /// <summary>The stored point i with the conversion applied.</summary>
        public PointD GetPoint(int index)
        {
            return new PointD(xValues[index] * XConversionFactor + XConversionOffset, yValues[index] * YConversionFactor + YConversionOffset);
        }

        /// <summary>
        /// Stores points x[firstIndex..lastIndex]: Reset replaces the points, PointAdd appends them
        /// (the oldest are dropped beyond DrawingBufferSettings.FixedSize). Null arrays clear the signal.
        /// </summary>
        public void SetData(double[] x, double[] y, long sourceBufferIndex, long firstIndex, long lastIndex, SignalUpdateMode updateMode)
        {
            if (updateMode != SignalUpdateMode.PointAdd)
            {
                xValues.Clear();
                yValues.Clear();
                Statistics.IndexOfFirstSourceBufferItem = sourceBufferIndex;
            }

            if (x != null && y != null)
            {
                long last = Math.Min(lastIndex, Math.Min(x.Length, y.Length) - 1);
                for (long i = Math.Max(0, firstIndex); i <= last; i++)
                {
                    xValues.Add(x[i]);
                    yValues.Add(y[i]);
                }
            }

            long limit = DrawingBufferSettings.FixedSize;
            if (limit > 0 && xValues.Count > limit)
            {
                int excess = (int)(xValues.Count - limit);
                xValues.RemoveRange(0, excess);
                yValues.RemoveRange(0, excess);
                Statistics.IndexOfFirstSourceBufferItem += excess;
            }

            Statistics.NumberOfPoints = xValues.Count;
            Statistics.IndexOfLastSourceBufferItem = Statistics.IndexOfFirstSourceBufferItem + xValues.Count - 1;
            foreach (ChartAxis axis in new[] { XAxis, YAxis })
            {
                if (axis != null && axis.AutoScalingModeEnabled)
                {
                    axis.AutoScale(false);
                }
            }

            Invalidate();
            SignalDataChanged?.Invoke();
        }

        /// <summary>Forgets the data range learned so far (it is recomputed from the points).</summary>
        public void ResetDataRangeSettings()
        {
            Invalidate();
        }

        /// <summary>Min and max of the converted x (or y) values; false without valid points.</summary>
        public bool GetDataRange(bool xValuesWanted, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            for (int i = 0; i < xValues.Count; i++)
            {
                PointD p = GetPoint(i);
                double v = xValuesWanted ? p.X : p.Y;
                if (!double.IsNaN(v) && !double.IsInfinity(v))
                {
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            }

            return min <= max;
        }

        /// <summary>Pixel distance from a point to the nearest line segment (or point) of the signal.</summary>
        public double GetPixelDistance(int x, int y)
        {
            double best = double.MaxValue;
            PointF? previous = null;
            for (int i = 0; i < xValues.Count; i++)
            {
                PointD p = GetPoint(i);
                if (double.IsNaN(p.X) || double.IsNaN(p.Y))
                {
                    previous = null;
                    continue;
                }

                var current = new PointF((float)XAxis.AxisPositionToPixelPosition(p.X), (float)YAxis.AxisPositionToPixelPosition(p.Y));
                PointF start = LineStyle != SignalLineStyle.None && previous.HasValue ? previous.Value : current;
                best = Math.Min(best, SegmentDistance(x, y, start, current));
                previous = current;
            }

            return best;
        }

        /// <summary>The points as a polyline (broken at invalid values) and the point symbols, mapped through the two axes.</summary>
        public override void Draw(Graphics graphics)
        {
            Color color = ElementColor(Color);
            using (var pen = new Pen(color, Math.Max(1, LineWidth)))
            using (var brush = new SolidBrush(color))
            {
                var run = new List<PointF>();
                for (int i = 0; i <= xValues.Count; i++)
                {
                    PointD p = i < xValues.Count ? GetPoint(i) : new PointD(double.NaN, double.NaN);
                    if (double.IsNaN(p.X) || double.IsNaN(p.Y) || double.IsInfinity(p.X) || double.IsInfinity(p.Y))
                    {
                        if (LineStyle != SignalLineStyle.None && run.Count > 1)
                        {
                            graphics.DrawLines(pen, run.ToArray());
                        }

                        run.Clear();
                        continue;
                    }

                    var pixel = new PointF(Clamp(XAxis.AxisPositionToPixelPosition(p.X)), Clamp(YAxis.AxisPositionToPixelPosition(p.Y)));
                    run.Add(pixel);
                    if (PointStyle != SignalPointStyle.None)
                    {
                        DrawPoint(graphics, pen, brush, pixel);
                    }
                }
            }
        }

        private void DrawPoint(Graphics graphics, Pen pen, Brush brush, PointF p)
        {
            float h = Math.Max(1, PointSize) / 2f + 0.5f;
            var box = new RectangleF(p.X - h, p.Y - h, 2 * h, 2 * h);
            PointF[] up = { new PointF(p.X, p.Y - h), new PointF(p.X + h, p.Y + h), new PointF(p.X - h, p.Y + h) };
            PointF[] down = { new PointF(p.X - h, p.Y - h), new PointF(p.X + h, p.Y - h), new PointF(p.X, p.Y + h) };
            PointF[] diamond = { new PointF(p.X, p.Y - h), new PointF(p.X + h, p.Y), new PointF(p.X, p.Y + h), new PointF(p.X - h, p.Y) };
            switch (PointStyle)
            {
                case SignalPointStyle.Dotted: graphics.FillRectangle(brush, p.X - 0.5f, p.Y - 0.5f, 1.5f, 1.5f); break;
                case SignalPointStyle.TriangleUp: graphics.FillPolygon(brush, up); break;
                case SignalPointStyle.TriangleDown: graphics.FillPolygon(brush, down); break;
                case SignalPointStyle.Diamond: graphics.FillPolygon(brush, diamond); break;
                case SignalPointStyle.OpenTriangleUp: graphics.DrawPolygon(pen, up); break;
                case SignalPointStyle.OpenTriangleDown: graphics.DrawPolygon(pen, down); break;
                case SignalPointStyle.OpenDiamond: graphics.DrawPolygon(pen, diamond); break;
                case SignalPointStyle.Circle: graphics.FillEllipse(brush, box); break;
                case SignalPointStyle.Square: graphics.FillRectangle(brush, box); break;
                case SignalPointStyle.Cross:
                    graphics.DrawLine(pen, p.X - h, p.Y, p.X + h, p.Y);
                    graphics.DrawLine(pen, p.X, p.Y - h, p.X, p.Y + h);
                    break;
                case SignalPointStyle.DiagCross:
                    graphics.DrawLine(pen, p.X - h, p.Y - h, p.X + h, p.Y + h);
                    graphics.DrawLine(pen, p.X - h, p.Y + h, p.X + h, p.Y - h);
                    break;
                case SignalPointStyle.Star:
                    graphics.DrawLine(pen, p.X - h, p.Y, p.X + h, p.Y);
                    graphics.DrawLine(pen, p.X, p.Y - h, p.X, p.Y + h);
                    graphics.DrawLine(pen, p.X - h, p.Y - h, p.X + h, p.Y + h);
                    graphics.DrawLine(pen, p.X - h, p.Y + h, p.X + h, p.Y - h);
                    break;
            }
        }

        private void Restyle<T>(ref T field, T value)
        {
            field = value;
            Invalidate();
        }

        private static float Clamp(double pixel) => (float)Math.Max(-100000, Math.Min(100000, pixel));

        public override void Dispose()
        {
            base.Dispose();
            SignalDataChanged = null;
        }

        private static double SegmentDistance(double x, double y, PointF a, PointF b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            double lengthSquared = dx * dx + dy * dy;
            double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((x - a.X) * dx + (y - a.Y) * dy) / lengthSquared));
            double px = a.X + t * dx - x;
            double py = a.Y + t * dy - y;
            return Math.Sqrt(px * px + py * py);
        }
    }

    /// <summary>
    /// Base of the adapters that feed a signal from a measurement buffer. The derived class reads
    /// its buffers and calls Signal.SetData; this base offers the shared search and statistics.
    /// </summary>
    public abstract class SourceBufferAdapter : IDisposable
    {
        protected SourceBufferAdapter(ChartSignal signal)
        {
            Signal = signal;
            signal.SourceBufferAdapter = this;
        }

        public ChartSignal Signal { get; private set; }

        /// <summary>Maximum number of points shown while the limitation is enabled.</summary>
        public long DataPointLimitation { get; set; }

        public bool CustomDataPointLimitationEnabled { get; set; }

        public bool DataPointLimitationEnabled => CustomDataPointLimitationEnabled;

        public abstract long BufferSize { get; }

        public abstract long FilledBufferSize { get; }

        public abstract double FirstXValue { get; }

        public abstract double FirstYValue { get; }

        public abstract double LastXValue { get; }

        public abstract double LastYValue { get; }

        public abstract bool SupportsTimeValues { get; }

        public abstract DataCharacteristicsXY CalculateXYStatisticValues(long indexOfFirstItem, long indexOfLastItem, double xMin, double xMax, double yMin, double yMax);

        public abstract long FindNearestDataPoint(ref double xSource, ref double ySource, double axisRatio, out double distance);

        public abstract void GetMinMaxSamplingPeriodFromSourceBuffer(out double minSamplingPeriod, out double maxSamplingPeriod);

        public abstract double GetTimeValue(long bufferIndex);

        public abstract void GetXRangeFromSourceBuffer(long firstIndex, long lastIndex, ref double minValue, ref double maxValue);

        public abstract void GetXRangeFromSourceBuffer(double firstTime, double lastTime, ref double minValue, ref double maxValue);

        public abstract void GetXRangeFromSourceBuffer(ref double minValue, ref double maxValue);

        public abstract void GetYRangeFromSourceBuffer(long firstIndex, long lastIndex, ref double minValue, ref double maxValue);

        public abstract void GetYRangeFromSourceBuffer(double firstTime, double lastTime, ref double minValue, ref double maxValue);

        public abstract void GetYRangeFromSourceBuffer(ref double minValue, ref double maxValue);

        public abstract double[] GetXTValues(long indexOfFirstItem, long indexOfLastItem);

        public abstract double[] GetYTValues(long indexOfFirstItem, long indexOfLastItem);

        public abstract void InitForNewMeasurement();

        public abstract bool OnDataTransmissionComplete();

        public abstract void OnDataTransmissionPrepare();

        public abstract void SetSourceBufferXT(object valueStore);

        public abstract void SetSourceBufferYT(object valueStore);

        public abstract void UpdataFromSourceBuffer(SignalUpdateMode changedReason);

        public abstract void UpdataFromSourceBuffer(long startIndex, long stopIndex, SignalUpdateMode changedReason);

        public abstract void UpdateFromSourceBuffer(double firstTime, double lastTime, SignalUpdateMode changedReason);

        public abstract void ValueChangedXT();

        public abstract void ValueChangedYT();

        public virtual void Dispose()
        {
            if (Signal != null && Signal.SourceBufferAdapter == this)
            {
                Signal.SourceBufferAdapter = null;
            }

            Signal = null;
        }

        /// <summary>
        /// Index of the point nearest to (x, y) among xs/ys (converted with the ConversionInfo);
        /// y distances are scaled by axisRatio (x range / y range) into x units. -1 when there is none.
        /// </summary>
        protected long FindNearestDataPoint(double x, double y, double[] xs, double[] ys, double axisRatio, ConversionInfo conversionInfo, out double distance)
        {
            distance = double.MaxValue;
            long nearest = -1;
            if (xs == null || ys == null)
            {
                return nearest;
            }

            long count = Math.Min(xs.LongLength, ys.LongLength);
            for (long i = 0; i < count; i++)
            {
                double dx = xs[i] * conversionInfo.XConversionFactor + conversionInfo.XConversionOffset - x;
                double dy = (ys[i] * conversionInfo.YConversionFactor + conversionInfo.YConversionOffset - y) * axisRatio;
                double d = Math.Sqrt(dx * dx + dy * dy);
                if (d < distance)
                {
                    distance = d;
                    nearest = i;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Min, max and mean of the points (xValues[i], yValues[i]) that lie inside the limits, their
        /// number, and the mean sampling period of their time stamps (xTimes, else yTimes).
        /// </summary>
        protected DataCharacteristicsXY CalculateStatisticValuesXY(double[] xValues, double[] xTimes, double[] yValues, double[] yTimes, long indexOfFirstItem, long indexOfLastItem, double xMin, double xMax, double yMin, double yMax)
        {
            var result = new DataCharacteristicsXY
            {
                XMin = double.NaN, XMax = double.NaN, XMean = double.NaN,
                YMin = double.NaN, YMax = double.NaN, YMean = double.NaN,
                SamplingRateMean = double.NaN
            };
            if (xValues == null || yValues == null)
            {
                return result;
            }

            double[] times = xTimes ?? yTimes;
            long count = Math.Min(xValues.LongLength, yValues.LongLength);
            long n = 0;
            double xSum = 0, ySum = 0;
            double firstTime = double.NaN, lastTime = double.NaN;
            for (long i = 0; i < count; i++)
            {
                double x = xValues[i];
                double y = yValues[i];
                if (!(x >= xMin && x <= xMax && y >= yMin && y <= yMax))
                {
                    continue;
                }

                result.XMin = n == 0 ? x : Math.Min(result.XMin, x);
                result.XMax = n == 0 ? x : Math.Max(result.XMax, x);
                result.YMin = n == 0 ? y : Math.Min(result.YMin, y);
                result.YMax = n == 0 ? y : Math.Max(result.YMax, y);
                xSum += x;
                ySum += y;
                if (times != null && i < times.LongLength)
                {
                    if (double.IsNaN(firstTime))
                    {
                        firstTime = times[i];
                    }

                    lastTime = times[i];
                }

                n++;
            }

            result.NumberOfDataPoints = n;
            if (n > 0)
            {
                result.XMean = xSum / n;
                result.YMean = ySum / n;
            }

            if (n > 1 && !double.IsNaN(firstTime))
            {
                result.SamplingRateMean = (lastTime - firstTime) / (n - 1);
            }

            return result;
        }
    }
}
