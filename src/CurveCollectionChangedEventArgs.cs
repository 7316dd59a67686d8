using System;
using InstrumentsGlobalTypes;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Describes the payload for events CurveAdded, CurveRemoved, and CurvesMoved.
    /// </summary>
    public class CurveCollectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of CurveCollectionChangedEventArgs
        /// </summary>
        /// <param name="curve">Curve involved in the event</param>
        public CurveCollectionChangedEventArgs(Curve curve)
        {
            // The curve is stored as given; it may be null and can be replaced later through the
            // setter.
            Curve = curve;
        }

        /// <summary>
        /// Get or sets the curve
        /// </summary>
        public Curve Curve
        {
            get;
            set;
        }
    }
}
