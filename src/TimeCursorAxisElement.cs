namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System;
    using System.Drawing;
    using System.Runtime.Serialization;
    using torneTec.Visualization.Instruments.XChart;

    /// <summary>
    /// An axis element that will be drawn at the current cursor position.
    /// </summary>
    [Serializable]
    public class TimeCursorAxisElement : AxisElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCursorAxisElement"/> class.
        /// </summary>
        /// <param name="chartContainer">A reference to the <see cref="IChartContainer" />.</param>
        /// <param name="elementSize">The size of the element.</param>
        /// <param name="xAxis">The x axis.</param>
        /// <param name="yAxis">The y axis.</param>
        /// <param name="xPos">The x position.</param>
        /// <param name="yPos">The y position.</param>
        public TimeCursorAxisElement(IChartContainer chartContainer, Size elementSize, ChartAxis xAxis, ChartAxis yAxis, double xPos, double yPos)
            : base(chartContainer, elementSize, xAxis, yAxis, xPos, yPos)
        {
            this.ColorProfileElementType = XChart.ColorProfileElementType.TimeCursor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeCursorAxisElement"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains context for the deserialization.</param>
        protected TimeCursorAxisElement(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ColorProfileElementType = XChart.ColorProfileElementType.TimeCursor;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("TTimeCursorAxisElementVersion", 1);
        }

        /// <summary>
        /// Default implementation for the ChartAxis MouseWheel-event which is redirected to this method.
        /// </summary>
        /// <param name="point">The point which was passed through from the ChartAxis to the ChartAxisElement</param>
        /// <param name="speed">The speed in percent (value between 0 and 100)<br />
        /// The value is limited because of usability reasons.</param>
        /// <returns>True if the event handler was called; otherwise false.
        /// If false is returned, the mouse wheel eventarg.Handled property will be false upon returning the event.
        /// This means, that the element below this one (if there is any) will also get the wheel events.</returns>
        public override bool MouseWheel(System.Drawing.Point point, double speed)
        {
            // The relative position of the time cursor on the axis (0 at the minimum, 1 at the maximum),
            // so that the cursor keeps its place while the range is scaled around it.
            var currentPosition = (this.XAxisPosition - this.XAxis.MinValue) / this.XAxis.AxisRange;
            // Each notch shrinks the range by speed percent, split by the cursor's relative place
            // so its screen position is kept. Example: range 0..100, cursor at 25, speed 10: scale
            // 10, new range 2.5..92.5, cursor still a quarter of the way in.
            var scale = 0.01 * speed * this.XAxis.AxisRange;
            var newMinX = this.XAxis.MinValue + (scale * currentPosition);
            var newMaxX = this.XAxis.MaxValue - (scale * (1 - currentPosition));
            // A step that would leave the cursor outside the new range is skipped, so the cursor
            // always stays visible.
            if (this.XAxisPosition >= newMinX && this.XAxisPosition <= newMaxX)
            {
                // The two limits are set while the axis is locked so it is not redrawn or checked
                // with a half-changed range.
                this.XAxis.Lock();
                this.XAxis.MinValue = newMinX;
                this.XAxis.MaxValue = newMaxX;
                this.XAxis.Unlock();
            }

            // Repeats the same scaling for the y axis; newMinX and newMaxX are reused here for the
            // y limits.
            currentPosition = (this.YAxisPosition - this.YAxis.MinValue) / this.YAxis.AxisRange;
            scale = 0.01 * speed * this.YAxis.AxisRange;
            newMinX = this.YAxis.MinValue + (scale * currentPosition);
            newMaxX = this.YAxis.MaxValue - (scale * (1 - currentPosition));
            if (this.YAxisPosition >= newMinX && this.YAxisPosition <= newMaxX)
            {
                this.YAxis.Lock();
                this.YAxis.MinValue = newMinX;
                this.YAxis.MaxValue = newMaxX;
                this.YAxis.Unlock();
            }

            // Always reports the wheel as handled, so elements below never receive it.
            return true;
        }
    }
}
