namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System.Collections;
    using torneTec.Visualization.Automation;

    /// <summary>
    /// Enumerator for CurveManager.
    /// </summary>
    public class CurvesEnumerator : IEnumerator
    {
        /// <summary>
        /// An instance of the <see cref="CurveManager"/>.
        /// </summary>
        private readonly CurveManager curveManager;

        /// <summary>
        /// The current index.
        /// </summary>
        private int currentIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurvesEnumerator"/> class.
        /// </summary>
        /// <param name="curveManager">An instance of <see cref="CurveManager"/>.</param>
        public CurvesEnumerator(CurveManager curveManager)
        {
            this.curveManager = curveManager;
        }

        /// <summary>
        /// Gets the current curve.
        /// </summary>
        /// <value>The current curve.</value>
        public object Current
        {
            get
            {
                // Reads the curve through the automation interface on each access, so curves added
                // or removed while enumerating change what is returned.
                return ((IViXYPlotterCurves)this.curveManager).Item(this.currentIndex);
            }
        }

        /// <summary>
        /// Advances the enumerator to the next element of the collection.
        /// </summary>
        /// <returns>
        /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
        /// </returns>
        public bool MoveNext()
        {
            var returnValue = true;

            // The index is advanced even at the end, so further calls keep returning false until
            // Reset.
            this.currentIndex++;

            if (this.currentIndex >= ((IViXYPlotterCurves)this.curveManager).Count)
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            this.currentIndex = -1;
        }
    }
}
