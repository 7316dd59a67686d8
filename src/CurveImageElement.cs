using System.Drawing;
using System.Drawing.Drawing2D;

using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents an image element for displaying a curve in a navigator plot.
    /// </summary>
    /// <seealso cref="torneTec.Visualization.Navigator.NavigatorItemImageElement" />
    public class CurveImageElement : NavigatorItemImageElement
    {
        #region Fields

        /// <summary>
        /// Represents the inflation offset used to adjust the size of a visual element. 
        /// This value determines the amount by which an element should be reduced or expanded.
        /// </summary>
        private readonly int inflateOffset = -4;

        /// <summary>
        /// Represents the line color used for rendering curves.
        /// </summary>
        private readonly Color lineColor = Color.Gray;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveImageElement"/> class.
        /// </summary>
        /// <param name="fillColorInit">The fill color initialize.</param>
        public CurveImageElement(Color fillColorInit)
        {
            this.FillColor = fillColorInit;
            this.EnableAlertOverlay = true;
        }
        #endregion

        #region Properties

        /// <inheritdoc/>
        public override int NecessaryWidth => 16;

        /// <summary>
        /// Gets the fill color of the element.
        /// </summary>
        /// <value>
        /// The fill color of the element.
        /// </value>
        internal Color FillColor { get; set; }
        #endregion

        #region Methods

        /// <inheritdoc/>
        public override void Draw(Graphics g, NavigatorItemState state)
        {
            // Bounds is a struct, so inflating the copy leaves the element's own bounds unchanged.
            Rectangle r = this.Bounds;
            // A negative offset shrinks the swatch on every side; with 16 pixels of width the
            // square becomes 8 pixels wide.
            r.Inflate(this.inflateOffset, this.inflateOffset);

            // A selected curve shows its solid color; otherwise a gray hatch hides the color
            // entirely.
            if (state.HasFlag(NavigatorItemState.Selected))
            {
                using SolidBrush brush = new SolidBrush(this.FillColor);
                g.FillRectangle(brush, r);
                using Pen pen = new Pen(this.lineColor);
                g.DrawRectangle(pen, r);

            }
            else
            {
                using HatchBrush brush = new HatchBrush(HatchStyle.LightDownwardDiagonal, this.lineColor, Color.LightGray);
                g.FillRectangle(brush, r);
                using Pen pen = new Pen(this.lineColor);
                g.DrawRectangle(pen, r);
            }

            // The base is drawn last so its alert overlay lands on top of the swatch.
            base.Draw(g, state);
        }
        #endregion
    }
}
