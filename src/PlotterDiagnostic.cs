namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System.Windows.Forms;

    /// <summary>
    /// Contains methods for diagnosing the instrument.
    /// </summary>
    public class PlotterDiagnostic
    {
        private readonly XYPlotterInstrument instrument;
        private int logCount;
        private bool loggingInProcess;
        /// <summary>
        /// Holds the keys typed between Left and Right; at most nine are stored, so the last slot
        /// stays as it was.
        /// </summary>
        private readonly char[] diagnosticCode = new char[10];

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotterDiagnostic"/> class.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        public PlotterDiagnostic(XYPlotterInstrument instrument)
        {
            this.instrument = instrument;
        }

        /// <summary>
        /// Handles the KeyDown event of the instrument.
        /// </summary>
        /// <param name="e">An <see cref="KeyEventArgs"/> that contains the event data.</param>
        public void KeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Left)
            {
                // Left starts a new code: the count restarts at zero, but earlier characters stay
                // in the buffer until overwritten.
                this.loggingInProcess = true;
                this.logCount = 0;
                return;
            }

            if (e.KeyCode == Keys.Right && this.loggingInProcess)
            {
                // Right runs the function for the buffered code and ends recording; the Right key
                // itself is not stored because recording is switched off first.
                this.ExcecuteDiagnosticFunction();
                this.loggingInProcess = false;
            }

            if (this.loggingInProcess)
            {
                // A tenth key aborts recording without storing it, so indexes never reach past the
                // buffer.
                if (this.logCount >= 9)
                {
                    this.loggingInProcess = false;
                    return;
                }

                this.diagnosticCode[this.logCount] = (char)e.KeyValue;
                this.logCount++;
            }
        }

        private void ExcecuteDiagnosticFunction()
        {
            // The whole buffer is turned into a string, including slots left from an earlier,
            // longer code, so only the prefix checks below decide the action.
            string diagnostikCode = new string(this.diagnosticCode);

            // Only the first five characters are compared; anything typed after them is ignored.
            if (diagnostikCode.StartsWith("00001"))
            {
                // Toggle curve logging
                this.instrument.ToggleCurveLogging();
            }
            else if (diagnostikCode.StartsWith("00002"))
            {
                // Show Internal Objects in Tracing Window
                this.instrument.ShowInternalObjects = !this.instrument.ShowInternalObjects;
            }
            else if (diagnostikCode.StartsWith("00003"))
            {
                // Show PropertyGrid (go to root of navigator tree)
                this.instrument.SetSelectedElement(this.instrument.ChartContainer);
            }
            else if (diagnostikCode.StartsWith("00004"))
            {
                // Show profiler view
                this.instrument.ActiveXYPlot.ShowProfilerView = !this.instrument.ActiveXYPlot.ShowProfilerView;
                return;
            }
            else if (diagnostikCode.StartsWith("00005"))
            {
                // Show DataStatistic
                this.instrument.ActiveXYPlot.ShowDataStatistic = !this.instrument.ActiveXYPlot.ShowDataStatistic;
                return;
            }
        }
    }
}
