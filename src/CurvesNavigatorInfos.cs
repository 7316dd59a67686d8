using System.Collections;
using System.Collections.Generic;

using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Manages the collection of curve navigator information and provides a mechanism
    /// to access and manipulate it as part of the navigator system.
    /// </summary>
    /// <remarks>
    /// This class implements the <see cref="INavigatorInfos"/> interface and is used
    /// to encapsulate curve data into the navigator system for display and interaction.
    /// </remarks>
    public class CurvesNavigatorInfos : INavigatorInfos
    {
        #region Private Fields

        /// <summary>
        /// Holds an instance of <see cref="CurveManager"/> responsible for managing curves
        /// within the navigator and providing operations related to curve manipulation.
        /// </summary>
        private readonly CurveManager curveManager;
        #endregion

        #region Properties
        /// <inheritdoc/>
        public bool Expanded { get; set; } = true;
        /// <summary>
        /// Initializes a new instance of the <see cref="CurvesNavigatorInfos"/> class.
        /// </summary>
        public CurvesNavigatorInfos(CurveManager curveManager)
        {
            // This class keeps no copy of the curves; count and indexer read the manager on every
            // call, so they always match its current list.
            this.curveManager = curveManager;
        }

        /// <summary>
        /// Gets the number of items contained in the navigator collection.
        /// </summary>
        /// <value>
        /// An <see cref="int"/> representing the count of items within the collection.
        /// </value>
        /// <inheritdoc/>
        public int Count => this.curveManager.Curves.Count;

        /// <summary>
        /// Gets the notification sink for the navigator infos callback.
        /// </summary>
        /// <value>
        /// Represents the instance of <see cref="INavigatorInfosCallback"/> used for notifying changes or events.
        /// </value>
        internal INavigatorInfosCallback? NotificationSink { get; private set; }

        /// <inheritdoc/>
        public INavigatorInfo this[int index] => ((INavigatorInfoAccess)this.curveManager.Curves[index]).NavigatorInfo!;
        #endregion

        #region Methods
        /// <summary>
        /// Returns an enumerator that iterates through the collection of navigator information objects.
        /// </summary>
        /// <returns>An enumerator for the collection of <see cref="INavigatorInfo"/> objects.</returns>
        public IEnumerator<INavigatorInfo> GetEnumerator()
        {
            // Enumeration goes through the indexer and Count, so curves added or removed during
            // iteration change what is visited.
            return new NavigatorInfoEnumerator(this);
        }

        /// <inheritdoc/>
        public void SetNotificationSink(INavigatorInfosCallback sink) => this.NotificationSink = sink;

        /// <summary>
        /// Returns an enumerator that iterates through the collection of navigator information objects.
        /// </summary>
        /// <returns>An enumerator for the collection of navigator information objects.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new NavigatorInfoEnumerator(this);
        }
        #endregion
    }
}
