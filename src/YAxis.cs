namespace torneTec.Visualization.Instruments.XYPlotter
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
    using torneTec.Common.VariableAccessLib;
    using torneTec.Visualization.Automation;
    using torneTec.Visualization.Instruments.XYPlotter.Properties;
    using torneTec.Visualization.Navigator;

    /// <summary>
    /// The y axis of an XY plot.
    /// </summary>
    /// <seealso cref="Axis" />
    [Serializable]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IViXYPlotterAxis))]
    [AxisImage]
    public class YAxis : Axis
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="YAxis"/> class.
        /// </summary>
        /// <param name="xyplot">The XY plot.</param>
        public YAxis(XYPlot xyplot)
            : base(xyplot)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YAxis"/> class.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains context for the deserialization.</param>
        protected YAxis(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the name of the axis.
        /// </summary>
        /// <value>The name.</value>
        [XYPlotterDisplayName("SelectedElement_DisplayName_Name")]
        [XYPlotterDescription("Axis_SelectedElement_Description_Name")]
        [Visualization.PropertyGrid.SortOrder(100)]
        [HelpID(503451663)]
        public override string Name
        {
            // Name and ToString both return the same resource text, so the property grid and any
            // list showing the axis agree.
            get { return Resources.YAxis_DisplayName; }
        }

        /// <summary>
        /// Connects the specified variables to the y variables of the curves.
        /// </summary>
        /// <param name="keyState">The key state.</param>
        /// <param name="xCoord">The x coordinate.</param>
        /// <param name="yCoord">The y coordinate.</param>
        /// <param name="variables">The variables.</param>
        /// <returns>The resulting <see cref="DragDropEffects"/>.</returns>
        public override DragDropEffects ConnectWithVariables(int keyState, int xCoord, int yCoord, IVaVariableInfos variables)
        {
            var effect = DragDropEffects.None;
            // An empty selection leaves every curve unchanged and reports None, so the drop is
            // refused rather than linked.
            if (variables.Count > 0)
            {
                // Every dropped variable goes to the y side of the curves; the x axis passes
                // CurveConnectSource.XAxis to the same call instead.
                this.XYPlot.Curves.ConnectCurve(CurveConnectSource.YAxis, variables);
                effect = DragDropEffects.Link;
            }

            return effect;
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize this instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> that contains the object data.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Written after the base data so the base keys are not affected; the version lets
            // later readers tell which fields a YAxis stream holds.
            info.AddValue("YAxisVersion", 1);
        }

        /// <summary>
        /// Returns the display name of the axis.
        /// </summary>
        /// <returns>The display name.</returns>
        public override string ToString()
        {
            return Resources.YAxis_DisplayName;
        }

        /// <summary>
        /// Creates the NavigatorInfoBase.
        /// </summary>
        /// <returns>The <see cref="NavigatorInfoBase"/>.</returns>
        protected override NavigatorInfoBase CreateNavigatorInfo()
        {
            return new YAxisNavigatorInfo(this);
        }

        /// <summary>
        /// Replaces the macros in the specified text using the y variable of the active curve.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The text with the macros replaced.</returns>
        protected override string ReplaceMacros(string text)
        {
            var result = text;
            // With no active curve there is no variable to resolve macros from, so the text is
            // returned unchanged.
            if (this.XYPlot.Curves.ActiveCurve != null)
            {
                // The cast requires the y variable's manager to be a VariableManagerBase; any
                // other type throws InvalidCastException here.
                result = ((VariableManagerBase)this.XYPlot.Curves.ActiveCurve.YVariable.VariableManager).ReplaceMacros(text);
            }

            return result;
        }
    }
}
