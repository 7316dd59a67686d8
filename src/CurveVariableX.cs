namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using torneTec.Common.VariableAccessLib;
    using torneTec.Visualization.Automation;
    using torneTec.Visualization.Instruments.XYPlotter.Properties;
    using torneTec.Visualization.Navigator;

    /// <summary>
    /// Contains the x-variable and properties of a curve.
    /// </summary>
    /// <seealso cref="CurveVariable" />
    [Serializable]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IViXYPlotterVariable))]
    public class CurveVariableX : CurveVariable, IConnectableElement
    {
        /// <summary>
        /// The <see cref="Bitmap"/> for the X-Variable.
        /// </summary>
        private static Bitmap curveVariableXIcon = Resources.XAxis;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveVariableX"/> class.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <param name="variableManager">The <see cref="VariableManagerPlotter"/>.</param>
        public CurveVariableX(Curve curve, VariableManagerPlotter variableManager)
            : base(curve, variableManager)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveVariableX"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains context for the deserialization.</param>
        protected CurveVariableX(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the <see cref="Bitmap"/> to use when displaying variables.
        /// </summary>
        /// <value>The <see cref="Bitmap"/>.</value>
        Bitmap IConnectableElement.Icon
        {
            // One bitmap is shared by every x variable, so it must not be disposed or changed
            // through a single instance.
            get { return curveVariableXIcon; }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        string IConnectableElement.Path
        {
            get
            {
                var curve = this.Curve;

                if (curve != null && curve.Instrument != null)
                {
                    // The path has the form instrument/curve/axis label, e.g. "Plotter1/Curve1/"
                    // plus the x axis resource text.
                    return $"{this.Curve.Instrument.Name}/{this.Curve.Name}/{Resources.NavigatorInfo_XAxis}";
                }

                // A variable not yet attached to a curve in an instrument has an empty path.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the <see cref="CurvePart"/>.
        /// </summary>
        /// <value>The <see cref="CurvePart"/>.</value>
        protected override CurvePart CurvePart
        {
            get { return CurvePart.XVariable; }
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("CurveVariableXVersion", 1);
        }

        /// <summary>
        /// Creates the NavigatorInfoBase.
        /// </summary>
        /// <returns>The <see cref="NavigatorInfoBase"/>.</returns>
        protected override NavigatorInfoBase CreateNavigatorInfo()
        {
            return new XVariableNavigatorInfo(this);
        }

        /// <summary>
        /// Source mode plots the stored values as they are; the other modes convert them with the variable's conversion.
        /// </summary>
        internal override void UpdateConversionModeParameters()
        {
            this.Curve.ValueStoreAdapter?.CalculateConvertedValueFunctionX = this.VariableManager.ValueConversionMode == ValueConversionMode.SourceMode ? null : this.VariableManager.ConvertValues;
        }

        /// <summary>
        /// Variable changed event handler.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void VariableChanged(object sender, EventArgs e)
        {
            base.VariableChanged(sender, e);

            // Marks the navigator entry as an alert whenever the variable manager is disabled.
            if (this.NavigatorInfo != null)
            {
                ((XVariableNavigatorInfo)this.NavigatorInfo).IsAlertInternal = !this.VariableManager.Enabled;
                this.NavigatorInfo.UpdateContent();
            }

            // Only the x side of the axis annotations is refreshed, since only the x variable
            // changed.
            this.Curve.UpdateAxisAnnotations(true, false);
        }
    }
}
