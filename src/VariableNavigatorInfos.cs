using System.Collections;
using System.Collections.Generic;

using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents a collection of navigator information for X and Y variables,
    /// implementing the <see cref="INavigatorInfos"/> interface for iteration.
    /// </summary>
    public class VariableNavigatorInfos : INavigatorInfos
    {
        #region Fields

        /// <summary>
        /// Holds the navigator information for the X variable as part of the `VariableNavigatorInfos` class.
        /// </summary>
        private readonly XVariableNavigatorInfo xVariableNavigatorInfo;

        /// <summary>
        /// Holds an instance of <see cref="YVariableNavigatorInfo"/> which provides navigation information for the Y axis.
        /// </summary>
        /// <remarks>
        /// This field is part of the <see cref="VariableNavigatorInfos"/> class and is used to represent
        /// navigation information for the Y variable specifically.
        /// </remarks>
        private readonly YVariableNavigatorInfo yVariableNavigatorInfo;
        #endregion

        #region Properties

        /// <inheritdoc/>
        public bool Expanded { get; set; } = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableNavigatorInfos"/> class with the specified curve.
        /// </summary>
        /// <param name="curve">The curve object containing X and Y variables.</param>
        public VariableNavigatorInfos(Curve curve)
        {
            // Both navigator infos are captured once at construction, so later replacing a curve's
            // X or Y variable is not reflected here.
            this.xVariableNavigatorInfo = (XVariableNavigatorInfo)((INavigatorInfoAccess)curve.XVariable).NavigatorInfo!;
            this.yVariableNavigatorInfo = (YVariableNavigatorInfo)((INavigatorInfoAccess)curve.YVariable).NavigatorInfo!;
        }

        /// <inheritdoc/>
        public int Count => 2;

        /// <summary>
        /// Gets the notification sink for the navigator info collection, 
        /// which is used to notify changes to the UI or other components.
        /// </summary>
        /// <value>
        /// Returns an instance of <see cref="INavigatorInfosCallback"/> used to handle notifications 
        /// about changes to navigator information objects, or <b>null</b> if no callback is set.
        /// </value>
        internal INavigatorInfosCallback? NotificationSink { get; private set; }

        /// <inheritdoc/>
        public INavigatorInfo this[int index] => index == 0 ? this.xVariableNavigatorInfo : this.yVariableNavigatorInfo;
        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns an enumerator that iterates through the collection of navigator information objects.
        /// </summary>
        /// <returns>An enumerator for the collection of navigator information objects.</returns>
        public IEnumerator<INavigatorInfo> GetEnumerator() => new NavigatorInfoEnumerator(this);

        /// <inheritdoc/>
        public void SetNotificationSink(INavigatorInfosCallback sink) => this.NotificationSink = sink;

        /// <summary>
        /// Returns an enumerator that iterates through the collection of navigator information objects.
        /// </summary>
        /// <returns>An enumerator for the collection of navigator information objects.</returns>
        IEnumerator IEnumerable.GetEnumerator() => new NavigatorInfoEnumerator(this);
        #endregion Methods
    }
}
