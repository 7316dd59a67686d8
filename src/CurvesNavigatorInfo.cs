using System.Linq;

using torneTec.Visualization.Instruments.Navigator.Commands;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Contains the navigator information of the curves of the XYPlot.
    /// </summary>
    /// <seealso cref="torneTec.Visualization.Navigator.NavigatorInfoBase" />
    /// <seealso cref="torneTec.Visualization.Searching.ISearchFullText2" />
    public class CurvesNavigatorInfo : NavigatorInfoBase, ISearchFullText2
    {
        #region Fields

        /// <summary>
        /// Plot of which the navigator info is adapted.
        /// </summary>
        private readonly XYPlot plot;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CurvesNavigatorInfo"/> class.
        /// </summary>
        /// <param name="plot">The plot.</param>
        public CurvesNavigatorInfo(XYPlot plot)
        {
            this.plot = plot;
            // Children are taken from the curve collection, so the tree follows curves being added
            // or removed without this class being rebuilt.
            this.Children = ((INavigatorInfosAccess)this.plot.Curves).NavigatorInfos;
            // The icon bitmap is produced once here and kept for the life of this entry.
            NavigatorItemImageElement imageElement = new NavigatorItemImageElement(Resources.CurvesIcon.ToBitmap(), Resources.NavigatorInfo_Curves);
            // The alert overlay lets an alert from any curve show on the group icon.
            imageElement.EnableAlertOverlay = true;
            this.ElementsInternal.Add(imageElement);

            NavigatorItemTextElement textElement = new NavigatorItemTextElement(Resources.NavigatorInfo_Curves, Resources.NavigatorInfo_Curves);
            this.ElementsInternal.Add(textElement);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets Instrument of the <see cref="plot"></see>.
        /// </summary>
        /// <value>
        /// Instrument of the plot.
        /// </value>
        private XYPlotterInstrument? Instrument => this.plot?.Instrument;
        #endregion

        #region Methods

        /// <summary>
        /// Adds instrument to selection.
        /// </summary>
        public override void AddToSelection() => this.Instrument?.Select(true);

        /// <summary>
        /// Deselect children of instrument.
        /// </summary>
        public override void DeselectInternal()
        {
            // Not used for this implementation
        }

        /// <summary>
        /// Search in this <see cref="plot">XYPlot</see>.
        /// </summary>
        /// <param name="searchPattern">The search pattern.</param>
        /// <param name="withRegularExpressions">Indicates whether the search pattern should be interpreted as regular expression.</param>
        /// <returns>Returns true if searchPhrase matches this object; false otherwise.</returns>
        public bool Search(string searchPattern, bool withRegularExpressions) => SearchHelper.Search(Resources.NavigatorInfo_Curves, searchPattern, withRegularExpressions, true);

        /// <summary>
        /// Search in this <see cref="plot">XYPlot</see>.
        /// </summary>
        /// <param name="searchPhrase">The search phrase.</param>
        /// <returns>Returns true if searchPhrase matches this object; false otherwise.</returns>
        public bool Search(string searchPhrase) => Search(searchPhrase, false);

        /// <summary>
        /// Selects this instance.
        /// </summary>
        public override void Select() => this.Instrument?.Select();
        #endregion
    }
}
