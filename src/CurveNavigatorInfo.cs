using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

using torneTec.Visualization.Instruments.Navigator.Commands;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Represents navigation information for an <b>XYPlotter Curve</b>.
    /// </summary>
    public class CurveNavigatorInfo : NavigatorInfoBase, INavigatorDeleteSupport, ISearchFullText2
    {
        #region Fields

        /// <summary>
        /// Represents the curve associated with this navigator information.
        /// This field holds the reference to the <see cref="Curve"/> instance.
        /// </summary>
        private readonly Curve curve;

        /// <summary>
        /// The image element that shows the color of the curve in the navigator.
        /// </summary>
        private readonly CurveImageElement navigatorImageElement;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveNavigatorInfo"/> class with the specified <b>curve</b>.
        /// </summary>
        /// <param name="curve">The curve associated with this navigator info.</param>
        public CurveNavigatorInfo(Curve curve)
        {
            this.curve = curve;
            // The child list reads the navigator infos of XVariable and YVariable right away, so
            // both variables must exist before this info is built.
            this.Children = new VariableNavigatorInfos(curve);
            // The swatch starts with the current color; later changes reach it only through
            // ColorChanged.
            this.navigatorImageElement = new CurveImageElement(this.curve.Color)
            {
                ToolTipText = Resources.NavigatorInfo_Curve
            };
            this.ElementsInternal.Add(this.navigatorImageElement);

            // A null curve name yields an empty text element, so search then runs against that
            // text.
            this.TextElement = this.curve?.Name != null ? new NavigatorItemTextElement(this.curve.Name, this.curve.Name) : new NavigatorItemTextElement();
            this.ElementsInternal.Add(this.TextElement);
            // The delete command is always added; whether it is enabled depends on
            // IsDeletingPossible.
            this.CommandsInternal.Add(new DeleteCommand(this));
        }

        #endregion Constructors

        #region Properties

        /// <inheritdoc/>
        public override bool IsAlert
        {
            get
            {
                // Default: alert state of the base
                bool isAlert = base.IsAlert;

                // If Curve and all Children exists
                if (this.curve is not null && this.curve.XVariable is not null && this.curve.YVariable is not null)
                {
                    // Query X- / YVariableNavigation-Infos
                    var xVariableNavigatorInfo = (XVariableNavigatorInfo)((INavigatorInfoAccess)this.curve.XVariable).NavigatorInfo!;
                    // The casts are hard casts, so a variable whose navigator info has a different
                    // type throws here instead of falling through to the null check.
                    var yVariableNavigatorInfo = (YVariableNavigatorInfo)((INavigatorInfoAccess)this.curve.YVariable).NavigatorInfo!;

                    // Null check of variables
                    if (xVariableNavigatorInfo is not null && yVariableNavigatorInfo is not null)
                    {
                        // Use the warning state from variables and combine with default
                        isAlert = isAlert || xVariableNavigatorInfo.IsAlert || yVariableNavigatorInfo.IsAlert;
                    }
                }

                // The curve shows an alert when the base or either variable is in alert, which
                // lets a variable problem bubble up to the curve entry.
                return isAlert;
            }
        }

        /// <inheritdoc/>
        public override bool IsSelected => this.Instrument!.IsSelected() && this.curve.Active;

        /// <inheritdoc/>
        bool INavigatorDeleteSupport.IsDeletingPossible => VisualizationFeatures.Full;

        /// <summary>
        /// Gets the navigator item text element associated with this navigator information.
        /// </summary>
        internal NavigatorItemTextElement TextElement { get; }

        /// <summary>
        /// Gets the XYPlotter instrument associated with the current curve.
        /// </summary>
        private XYPlotterInstrument? Instrument => this.curve?.Instrument;

        #endregion Properties

        #region Methods

        /// <inheritdoc/>
        public override void AddToSelection()
        {
            this.curve.Active = true;
            // Passing true adds to the current selection instead of replacing it, and the curve is
            // marked active before the instrument is selected.
            this.Instrument!.Select(true);
        }

        /// <inheritdoc/>
        public override void DeselectInternal() => this.curve.Active = false;

        /// <inheritdoc/>
        public override void OnParentContentChanged()
        {
            base.OnParentContentChanged();

            // Content is refreshed after the base reacts, so parent changes reach this entry's
            // elements.
            this.UpdateContent();
        }

        /// <inheritdoc/>
        public override void Select()
        {
            this.curve.Active = true;
            // The curve is marked active before the instrument is selected, and IsSelected needs
            // both to be true.
            this.Instrument!.Select();
        }

        /// <inheritdoc/>
        void INavigatorDeleteSupport.Delete() => this.curve.Delete();

        /// <inheritdoc/>
        void INavigatorDeleteSupport.Deleted()
        {
            // Is actually not used.
        }

        /// <inheritdoc/>
        void INavigatorDeleteSupport.Deleting()
        {
            // Is actually not used.
        }

        /// <inheritdoc/>
        bool ISearchFullText.Search(string searchPhrase) => ((ISearchFullText2)this).Search(searchPhrase, false);

        /// <inheritdoc/>
        bool ISearchFullText2.Search(string searchPattern, bool withRegularExpressions) => SearchHelper.Search(this.TextElement.Text, searchPattern, withRegularExpressions, true);

        /// <summary>
        /// Handles the change of the curve color.
        /// </summary>
        internal void ColorChanged()
        {           
            // Change color of navigator image element
            this.navigatorImageElement.FillColor = this.curve.Color;

            // Force refresh of NavigatorControl
            this.NotificationSink?.OnContentChanged();
        }
        #endregion Methods
    }
}
