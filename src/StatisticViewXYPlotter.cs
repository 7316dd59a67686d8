using System;
using System.Drawing;

using torneTec.Visualization.Instruments.XChart;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents a statistical view for a <b>Signal</b> in an XYPlotter chart, providing statistical information such as mean values.
    /// </summary>
    public class StatisticViewXYPlotter : IDisposable
    {
        #region Fields

        /// <summary>
        /// The container object that represents the chart.
        /// </summary>
        private IChartContainer chartContainer;

        /// <summary>
        /// The statistics element that represents the Number of Data Points. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? numberOfDataPointsElements;

        /// <summary>
        /// The statistics element that represents the sampling rate mean. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? samplingRateMeanElements;

        /// <summary>
        /// The object that represents the signal that should show the statistics.
        /// </summary>
        private ChartSignal? signal;

        /// <summary>
        /// The statistics element that represents the maximum value of the x axis. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? xmaxElements;

        /// <summary>
        /// The statistics element that represents the mean value of the x axis. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? xmeanElements;

        /// <summary>
        /// The statistics element that represents the minimum value of the x axis. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? xminElements;

        /// <summary>
        /// The statistics element that represents the maximum value of the signal. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? ymaxElements;

        /// <summary>
        /// The statistics element that represents the mean value of the signal. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? ymeanElements;

        /// <summary>
        /// The statistics element that represents the minimum value of the signal. The element is a sub element of the Container element <b>infoTable</b>.
        /// </summary>
        private InfoTableElements? yminElements;
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticViewXYPlotter"/> class. 
        /// You have to use this if you want to use instance of this class and if you don"t get it from the tooling. 
        /// </summary>
        /// <param name="chartContainer">The container object that represents the chart.</param>
        public StatisticViewXYPlotter(IChartContainer chartContainer)
        {
            this.chartContainer = chartContainer;

            // Rows are created only once, here, so the Enabled flags must be set before
            // construction; changing them later adds or removes no rows.
            this.InitializeElement(InitializeReason.Added);
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// The info table that manage the alignment of the info table elements to be shown.
        /// </summary>
        public InfoTable? InfoTable { get; private set; }

        /// <summary>
        /// Gets or sets the object that represents the signal that should show the statistics.
        /// </summary>
        public ChartSignal? Signal
        {
            get
            {
                return this.signal;
            }

            set
            {
                // The handler moves from a previous signal to the new one; Dispose removes it from
                // the current one.
                if (this.signal != value)
                {
                    if (this.signal != null)
                    {
                        this.signal.SignalDataChanged -= this.SignalDataChanged;
                    }
                    this.signal = value;

                    if (this.signal != null)
                    {
                        // Statistics refresh when the signal reports new data; data it already
                        // holds is shown at once.
                        this.signal.SignalDataChanged += this.SignalDataChanged;
                        if (this.signal.Statistics.IndexOfLastSourceBufferItem >= this.signal.Statistics.IndexOfFirstSourceBufferItem)
                        {
                            this.SignalDataChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the number of data points should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the number of data points should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool NumberOfDataPointsEnabed { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the sampling rate should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the sampling rate should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool SamplingRateMeanEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the maximum value of the x axis should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the maximum value of the x axis should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool XMaxEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the mean value of the x axis should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the mean value of the x axis should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool XMeanEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the minimum value of the x axis should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the minimum value of the x axis should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool XMinEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the maximum value of the signal should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the maximum value of the signal should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool YMaxEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the mean value of the signal should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the mean value of the signal should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool YMeanEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the minimum value of the signal should be visible for the statistics signal.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the minimum value of the signal should be visible; otherwise, <b>false</b>.
        /// </value>
        public bool YMinEnabled { get; set; } = true;
        #endregion Properties

        #region Methods
        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // The container reference is cleared first; InitializeElement must not be called after
            // Dispose.
            this.chartContainer = null;

            if (this.signal != null)
            {
                this.signal.SignalDataChanged -= this.SignalDataChanged;
                this.signal = null;
            }

            if (this.InfoTable != null)
            {
                this.InfoTable.Dispose();
                this.InfoTable = null;
            }
        }

        /// <summary>
        /// Initializes the element with the specified reason.
        /// </summary>
        /// <param name="reason">The reason for initializing the element.</param>
        public void InitializeElement(InitializeReason reason)
        {
            // Only the Added reason builds the table; any other reason leaves the current state
            // untouched.
            if (reason == InitializeReason.Added)
            {
                // The container stays locked while the table and its rows are created, so they
                // appear together instead of one at a time.
                this.chartContainer.Lock();

                // Create a new instance of the infoTable-Container with the Bounds x:0, y:0, width: 100, height: 100   
                this.InfoTable = new InfoTable(this.chartContainer, new Rectangle(0, 0, 100, 100))
                {
                    // Get the object which is used to manage the alignment of the several infoTable elements;
                    // use also the change of the orientation with the use of the property <b>AlignToView</b>
                    EmbeddedContainer =
                    {
                        // Set the spaces the element to has to the elements around it. Default value is 8.
                        Margin = 1,

                        // Get or set a value indicating whether profile color or BaseStyle.BackColor should be used.
                        UseProfileColor = false,

                        // Get the color used for drawing the background.
                        BaseStyle =
                        {
                            BackColor = Color.Transparent
                        },

                        // Indicates whether refactoring should be done in case of certain actions.
                        OwnPositionHandling = false,

                        // Get Alignment-Object; in this case the element have to be at the right side weil elements of the containers have to be located up in the upper right corner.
                        Alignment =
                        {
                            // Define the horizontal position of the container which contains the Info-Table-Elements. Name it Right because Right is used for the default or theMainAlignment
                            Right = new AlignmentDataElement(AlignmentType.ToRight),

                            // Define the vertical orientation top if the Info-Table-Element are positioned like a row 
                            Top = new AlignmentDataElement(AlignmentType.ToTop),

                            // Resizing of the height of the info element isn't allowed
                            Height = new AlignmentDataElement(AlignmentType.FixedHeight),

                            // Resizing of the width of the info element isn't allowed
                            Width = new AlignmentDataElement(AlignmentType.FixedWidth)
                        }
                    }
                };

                // Initialize the element which are added to the infoTable
                this.InitilizeInfoTable();

                // Unlock is not in a finally block, so an exception while building the table
                // leaves the container locked.
                this.chartContainer.Unlock();
            }
        }

        /// <summary>
        /// Initializes the info table.
        /// </summary>
        private void InitilizeInfoTable()
        {
            // Row order here fixes the display order: Y statistics first, then X, then mean
            // sampling rate, then point count. A disabled flag leaves its field null so
            // UpdateValues skips it.
            if (this.YMinEnabled)
            {
                this.yminElements = this.InfoTable.AddRow("YMin", null, "YMin", "0.00", null);
            }

            if (this.YMaxEnabled)
            {
                this.ymaxElements = this.InfoTable.AddRow("YMax", null, "YMax", "0.00", null);
            }

            if (this.YMeanEnabled)
            {
                this.ymeanElements = this.InfoTable.AddRow("YMean", null, "YMean", "0.00", null);
            }

            if (this.XMinEnabled)
            {
                this.xminElements = this.InfoTable.AddRow("XMin", null, "XMin", "0.00", null);
            }

            if (this.XMaxEnabled)
            {
                this.xmaxElements = this.InfoTable.AddRow("XMax", null, "XMax", "0.00", null);
            }

            if (this.XMeanEnabled)
            {
                this.xmeanElements = this.InfoTable.AddRow("XMean", null, "XMean", "0.00", null);
            }

            if (this.SamplingRateMeanEnabled)
            {
                this.samplingRateMeanElements = this.InfoTable.AddRow("tMean", null, "tMean", "0.00", null);
            }

            if (this.NumberOfDataPointsEnabed)
            {
                // The count row starts with the same "0.00" placeholder as the others even though
                // it is later filled with an integer.
                this.numberOfDataPointsElements = this.InfoTable.AddRow("N", null, "N", "0.00", null);
            }
        }

        /// <summary>
        /// Event handler that is raised when the data of the signal is changed in the Chart.
        /// </summary>
        private void SignalDataChanged()
        {
            if (signal is not null)
            {
                // Statistics cover only the source buffer range tracked by the signal and are
                // clipped to the current axis limits, so zooming changes the numbers shown.
                DataCharacteristicsXY? dataCharacteristics = this.signal.SourceBufferAdapter.CalculateXYStatisticValues(this.signal.Statistics.IndexOfFirstSourceBufferItem, this.signal.Statistics.IndexOfLastSourceBufferItem, this.signal.XAxis.MinValue, this.signal.XAxis.MaxValue, this.signal.YAxis.MinValue, this.signal.YAxis.MaxValue);

                this.UpdateValues(dataCharacteristics);
            }
        }

        /// <summary>
        /// Updates the values of the data characteristics in the InfoTable.
        /// </summary>
        /// <param name="dataCharacteristics">The data characteristics to update.</param>
        private void UpdateValues(DataCharacteristicsXY? dataCharacteristics)
        {
            // A null result leaves the previous texts in place rather than clearing them.
            if (dataCharacteristics == null)
            {
                return;
            }

            if (this.yminElements != null)
            {
                // Y values use the Y axis label formatter and X values the X axis one, so the
                // table shows the same units and format as the axes.
                this.yminElements.Value.Text = this.signal?.YAxis.AxisStyle.LabelFormatter.ToString(dataCharacteristics.YMin, 1, true);
            }

            if (this.ymaxElements != null)
            {
                this.ymaxElements.Value.Text = this.signal?.YAxis.AxisStyle.LabelFormatter.ToString(dataCharacteristics.YMax, 1, true);
            }

            if (this.ymeanElements != null)
            {
                this.ymeanElements.Value.Text = this.signal?.YAxis.AxisStyle.LabelFormatter.ToString(dataCharacteristics.YMean, 1, true);
            }

            if (this.xminElements != null)
            {
                this.xminElements.Value.Text = this.signal?.XAxis.AxisStyle.LabelFormatter.ToString(dataCharacteristics.XMin, 1, true);
            }

            if (this.xmaxElements != null)
            {
                this.xmaxElements.Value.Text = this.signal?.XAxis.AxisStyle.LabelFormatter.ToString(dataCharacteristics.XMax, 1, true);
            }

            if (this.xmeanElements != null)
            {
                this.xmeanElements.Value.Text = this.signal?.XAxis.AxisStyle.LabelFormatter.ToString(dataCharacteristics.XMean, 1, true);
            }

            if (this.samplingRateMeanElements != null)
            {
                // The sampling rate uses a fixed n5 format, for example 0.001 shows as "0.00100"
                // with culture-specific separators.
                this.samplingRateMeanElements.Value.Text = $"{dataCharacteristics.SamplingRateMean:n5}";
            }

            if (this.numberOfDataPointsElements != null)
            {
                this.numberOfDataPointsElements.Value.Text = dataCharacteristics.NumberOfDataPoints.ToString();
            }
        }
        #endregion Methods
    }
}
