// Stand-in for the host's chart library: curve colour cycler, data logging and the render profiler. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>Hands out distinct curve colours in turn, skipping colours close to a forbidden one (e.g. the background).</summary>
    [Serializable]
    public class ColorProvider
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(0, 114, 189), Color.FromArgb(217, 83, 25), Color.FromArgb(237, 177, 32),
            Color.FromArgb(126, 47, 142), Color.FromArgb(119, 172, 48), Color.FromArgb(77, 190, 238),
            Color.FromArgb(162, 20, 47), Color.Black, Color.White, Color.FromArgb(255, 0, 255),
            Color.FromArgb(0, 160, 0), Color.FromArgb(128, 128, 128)
        };

        private readonly List<Color> forbidden = new List<Color>();
        private int next;

        public Color GetNextColor()
        {
            for (int tries = 0; tries < Palette.Length; tries++)
            {
                Color candidate = Palette[next];
                next = (next + 1) % Palette.Length;
                if (!forbidden.Any(f => IsClose(f, candidate)))
                {
                    return candidate;
                }
            }

            Color fallback = Palette[next];
            next = (next + 1) % Palette.Length;
            return fallback;
        }

        public void Reset()
        {
            next = 0;
        }

        public void AddForbiddenColor(Color color)
        {
            forbidden.Add(color);
        }

        public void ClearForbiddenColors()
        {
            forbidden.Clear();
        }

        private static bool IsClose(Color a, Color b)
        {
            int dr = a.R - b.R, dg = a.G - b.G, db = a.B - b.B;
            return dr * dr + dg * dg + db * db < 48 * 48;
        }
    }

    /// <summary>
    /// Writes a diagnostic text log (and bitmaps) into LogDirectory while LoggingEnabled: the first
    /// entry after logging was switched on opens a new file (one a log, named by its start time),
    /// EndLog or Dispose closes it. While logging is off every call does nothing.
    /// </summary>
    public class DataLogWriter : IDisposable
    {
        private StreamWriter writer;

        public string LogDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "XChartDataLog");

        public bool LoggingEnabled { get; set; }

        public bool LoggingInProgress => writer != null;

        /// <summary>The file the current (or last) log went to.</summary>
        public string LogFile { get; private set; }

        public bool AddScreenShot { get; set; }

        public void ClearDirectory()
        {
            if (Directory.Exists(LogDirectory))
            {
                foreach (string file in Directory.GetFiles(LogDirectory))
                {
                    File.Delete(file);
                }
            }
        }

        public void AddBitmapResource(Bitmap bitmap, string key)
        {
            if (LoggingEnabled && bitmap != null)
            {
                Directory.CreateDirectory(LogDirectory);
                bitmap.Save(Path.Combine(LogDirectory, key + ".png"), ImageFormat.Png);
            }
        }

        public void StartLog(string title, string info, int rows, int columns)
        {
            EndLog(string.Empty);
            if (Writer() != null)
            {
                writer.WriteLine("# " + title);
                writer.WriteLine(info);
                writer.WriteLine("layout " + rows + "x" + columns);
            }
        }

        public void EndLog(string info)
        {
            if (writer != null)
            {
                writer.WriteLine(info);
                writer.Dispose();
                writer = null;
            }
        }

        public void AddChart(string title, int row, int column)
        {
            Writer()?.WriteLine("## " + title + " [" + row + "," + column + "]");
        }

        public void AddTextInfo(string text)
        {
            Writer()?.WriteLine(text);
        }

        public void AddTextInfo(string text, object value)
        {
            Writer()?.WriteLine(text + " " + Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public void AddData(double[] x, double[] y, string color)
        {
            AddData(x, y, color, SignalPointStyle.None, 0, SignalLineStyle.Straight, null);
        }

        public void AddData(double[] x, double[] y, string color, SignalPointStyle pointStyle, int pointSize, SignalLineStyle lineStyle, string bitmapKey)
        {
            if (x == null || y == null || Writer() == null)
            {
                return;
            }

            writer.WriteLine("data " + color + " " + pointStyle + " " + pointSize + " " + lineStyle + " " + bitmapKey);
            for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
            {
                writer.WriteLine(x[i].ToString("R", CultureInfo.InvariantCulture) + ";" + y[i].ToString("R", CultureInfo.InvariantCulture));
            }

            writer.Flush();
        }

        public void EndChart()
        {
            Writer()?.WriteLine();
        }

        public void Dispose()
        {
            EndLog(string.Empty);
        }

        /// <summary>The open log file, opened now if logging is on and none is open; null while logging is off.</summary>
        private StreamWriter Writer()
        {
            if (writer == null && LoggingEnabled)
            {
                Directory.CreateDirectory(LogDirectory);
                string name = DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff", CultureInfo.InvariantCulture) + ".log";
                LogFile = Path.Combine(LogDirectory, name);
                writer = new StreamWriter(LogFile);
            }

            return LoggingEnabled ? writer : null;
        }
    }

    /// <summary>The log writer shared by the chart library.</summary>
    public static class DataLogger
    {
        public static DataLogWriter DataLogWriter { get; set; }
    }

    /// <summary>An element that shows the profiler's timings.</summary>
    [Serializable]
    public abstract class ProfilerView : BaseElement
    {
        protected ProfilerView(IChartContainer parent)
            : base(parent, new Rectangle(5, 5, 200, 60))
        {
        }

        /// <summary>Called by the profiler with the last measured render time.</summary>
        public virtual void Report(TimeSpan renderTime)
        {
            LastRenderTime = renderTime;
        }

        public TimeSpan LastRenderTime { get; private set; }

        public override void Draw(Graphics graphics)
        {
            using (var brush = new SolidBrush(ElementColor(Color.Black)))
            {
                graphics.DrawString("Render pass: " + LastRenderTime.TotalMilliseconds.ToString("0.0", CultureInfo.CurrentCulture) + " ms", System.Windows.Forms.Control.DefaultFont, brush, Position.Location);
            }
        }
    }

    [Serializable]
    public class ProfilerViewDrawing : ProfilerView
    {
        public ProfilerViewDrawing(IChartContainer parent)
            : base(parent)
        {
        }
    }

    /// <summary>Measures render passes and reports them to ProfileView.</summary>
    public static class Profiler
    {
        private static readonly Stopwatch Stopwatch = new Stopwatch();

        public static ProfilerView ProfileView { get; set; }

        public static bool MeasurementRunning { get; private set; }

        public static void StartMeasurement()
        {
            MeasurementRunning = true;
        }

        public static void StopMeasurement()
        {
            MeasurementRunning = false;
        }

        /// <summary>Called by the renderer around each pass.</summary>
        public static void BeginPass()
        {
            Stopwatch.Restart();
        }

        public static void EndPass()
        {
            Stopwatch.Stop();
            if (MeasurementRunning)
            {
                ProfileView?.Report(Stopwatch.Elapsed);
            }
        }
    }
}
