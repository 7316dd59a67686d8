using torneTec.Visualization.Instruments.XChart;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    public class RenderWindow : Control
    {
        /// <summary>
          /// The chart control container
          /// </summary>
        public ChartContainer ChartContainer { get; set; }

        /// <summary>
        /// Releases all resources used by the <see cref="RenderWindow"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container reference is dropped after the base dispose, so WndProc stops
            // forwarding messages to it.
            base.Dispose(disposing);
            this.ChartContainer = null;
        }

        /// <summary>
        /// Determines if the specified key is a regular input key or a special key that requires preprocessing.
        /// </summary>
        /// <param name="keyData">One of the <see cref="Keys"/> values.</param>
        /// <returns></returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // handle this key itself
            switch (keyData)
            {
                // Arrow keys are claimed as input so the control receives them, instead of the
                // form using them to move focus.
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Forwards window messages to the chart container.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The base handling runs first, then the chart container sees the same message. The
            // container is skipped when it is null, for example after Dispose.
            base.WndProc(ref m);

            ChartContainer?.WndProc(ref m);
        }
    }
}
