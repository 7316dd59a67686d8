/*
 * Presents one Y-axis curve variable of an XY plotter as a navigator item. The constructor builds
 * the item's display elements and its commands; the connection, type and name elements and the
 * variable commands are given the variable's manager. Selection and drag-and-drop calls are
 * forwarded to the variable's curve and its owning instrument. The search interfaces answer from
 * the manager's display name or its connection and mapping state, and drag data is exchanged in a
 * single variable-information format.
 */
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.DragAndDrop;
using torneTec.Visualization.Instruments.Navigator;
using torneTec.Visualization.Instruments.Navigator.Commands;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;
using System;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    public class YVariableNavigatorInfo : NavigatorInfoBase, ISearchByVariableName2, ISearchByVariableName, ISearchByInvalidConnection, ISearchByUnconnected, ISearchFullText2, ISearchFullText, IDragDataProvider, ISearchByUnresolvedMapping
    {
        /// <summary>
        /// Curve, Instrument, IconElement and VariableManager are all reached through this field
        /// with null-conditional access, so a null variable makes each of them null.
        /// </summary>
        readonly CurveVariableY variable;

        bool isAlertInternal;

        public YVariableNavigatorInfo(CurveVariableY variable)
        {
            this.variable = variable;

            NavigatorItemImageElement imageElement = new NavigatorItemImageElement(Properties.Resources.ImageYAxis, Properties.Resources.NavigatorInfo_YVariable);
            // The alert overlay on the icon reflects IsAlert, which also includes the internal
            // alert flag below.
            imageElement.EnableAlertOverlay = true;
            ElementsInternal.Add(imageElement);

            NavigatorItemTextElement textElement = new NavigatorItemTextElement(Properties.Resources.NavigatorInfo_YVariable, Properties.Resources.NavigatorInfo_YVariable);
            ElementsInternal.Add(textElement);

            // VariableManager is read here, so the field must already be assigned above; otherwise
            // these elements and commands would receive null.
            ElementsInternal.Add(new ConnectionElement(VariableManager));
            ElementsInternal.Add(new VariableTypeElement(VariableManager));
            ElementsInternal.Add(new VariableNameElement(VariableManager));

            CommandsInternal.Add(new VariableAddCommand(VariableManager) { NavigatorInfo = this, SupportsMultiConnection = SupportsMultiConnection.Always });
            CommandsInternal.Add(new VariableCutCommand(VariableManager) { NavigatorInfo = this });
            CommandsInternal.Add(new VariableCopyCommand(VariableManager) { NavigatorInfo = this });
            CommandsInternal.Add(new VariablePasteCommand(VariableManager) { NavigatorInfo = this });
            CommandsInternal.Add(new VariableDeleteCommand(VariableManager) { NavigatorInfo = this });

            CommandsInternal.Add(new SelectInVariableBrowserCommand(VariableManager));
            CommandsInternal.Add(new ShowVariableInfoCommand(VariableManager));
        }

        public override IDragDataProvider DragDataProvider => this;

        public override bool IsAlert => base.IsAlert || IsAlertInternal;

        /// <summary>
        /// Selected only when an instrument exists, the instrument reports itself selected and the
        /// curve is active; any missing link yields false.
        /// </summary>
        public override bool IsSelected
        {
            get
            {
                if (Instrument != null)
                {
                    if (Instrument.IsSelected())
                    {
                        Curve? curve = Curve;
                        if (curve != null)
                        {
                            return curve.Active;
                        }
                    }
                }
                return false;
            }
        }

        internal bool IsAlertInternal
        {
            get
            {
                return isAlertInternal;
            }
            set
            {
                // Raising OnChildContentChanged only on an actual change keeps repeated sets of
                // the same value from triggering refreshes.
                if (isAlertInternal != value)
                {
                    isAlertInternal = value;

                    OnChildContentChanged();
                }
            }
        }

        Curve? Curve => variable?.Curve;


        IconElement? IconElement => Curve?.IconElement;


        XYPlotterInstrument? Instrument => Curve?.Instrument;

        VariableManager? VariableManager => variable?.VariableManager;

        /// <summary>
        /// Differs from Select only in passing true to Instrument.Select; both first make this
        /// curve the active one.
        /// </summary>
        public override void AddToSelection()
        {
            Curve.Active = true;
            Instrument.Select(true);
        }

        public override void DeselectInternal()
        {
        }

        public override void OnDragDrop(DragEventArgs e)
        {
            // While the instrument has connection assignment enabled, drops are ignored here
            // entirely.
            if (Instrument != null && Instrument.IsConnectionAssignmentEnabled()) return;

            if (VisualizationFeatures.Full)
            {
                // Drops reach the curve only in full-feature mode and only while the instrument is
                // active.
                if (Instrument is { IsActive: true })
                    Curve.OnDragDrop(e);
            }
        }

        public override void OnDragEnter(DragEventArgs e)
        {
            if (VisualizationFeatures.Full)
            {
                // Multi-dimensional measurement arrays are rejected before the icon is
                // highlighted; non-arrays and one-dimensional arrays continue.
                if (variable.IsMeasurementArray && !variable.IsOneDimensionsMeasurementArray) return;

                if (IconElement != null)
                {
                    // Marks the first icon region as active for the duration of the drag.
                    IconElement.ActiveRegion = IconElement.IconRegions[0];
                }

                if (Instrument is { IsActive: true })
                    Curve.OnDragEnter(e);
            }
        }

        public override void OnDragLeave(EventArgs e)
        {
            if (VisualizationFeatures.Full)
            {
                if (Instrument is { IsActive: true })
                    Curve.OnDragLeave(e);
            }
        }

        public override void OnDragOver(DragEventArgs e)
        {
            if (VisualizationFeatures.Full)
            {
                if (Instrument is { IsActive: true })
                {
                    // Same array filter as in OnDragEnter, but here it is checked only once the
                    // instrument is known to be active.
                    if (variable.IsMeasurementArray && !variable.IsOneDimensionsMeasurementArray) return;
                    Curve.OnDragOver(e);
                }
            }
        }

        public override void Select()
        {
            Curve.Active = true;
            Instrument.Select(false);
        }

        IDragDataMerger IDragDataProvider.CreateDragDataMerger(string format)
        {
            IDragDataMerger? dragDataMerger = null;
            // Any other format yields null; the merger is built with the variable access manager
            // obtained from the instrument's client components.
            if (format == "torneTec Variable Information")
            {
                dragDataMerger = new DragDataMergerVariables(Instrument.GetClientComponent<IVaVariableAccessManager>());
            }
            return dragDataMerger;
        }

        string[] IDragDataProvider.GetSupportedDragFormats()
        {
            return new string[] { "torneTec Variable Information" };
        }

        void IDragDataProvider.InsertDragData(IDragDataMerger data)
        {
            // Variable info is appended only for the variable-information format and only when a
            // manager is present; otherwise the merger is left unchanged.
            if (data.Format == "torneTec Variable Information")
            {
                if (VariableManager != null)
                    data.Append(VariableManager.GetVariableInfo());
            }
        }

        // Search by invalid connection
        bool ISearchByInvalidConnection.Search()
        {
            VariableManager? manager = VariableManager;
            // Matches a disabled manager, or one holding mapping info whose mapping is invalid;
            // with no manager nothing matches.
            return manager != null && (!manager.Enabled || (manager.IsMappingVariableInfo && !manager.IsMappingValid));
        }

        // Search for unconnected
        bool ISearchByUnconnected.Search()
        {
            VariableManager? manager = VariableManager;
            // With no manager this returns false, so items lacking a manager are never reported as
            // unconnected.
            return manager != null && !manager.IsConnected;
        }

        bool ISearchByVariableName.Search(string searchPhrase)
        {
            // The plain search is the regex-capable search with regular expressions turned off.
            return ((ISearchByVariableName2)this).Search(searchPhrase, false);
        }

        bool ISearchByVariableName2.Search(string searchPhrase, bool withRegularExpressions)
        {
            return VariableManager != null && SearchHelper.Search(VariableManager.DisplayName, searchPhrase, withRegularExpressions, true);
        }

        /// <summary>
        /// Full-text search reuses the variable-name search, so it matches only against the
        /// manager's display name.
        /// </summary>
        bool ISearchFullText.Search(string searchPhrase)
        {
            return ((ISearchByVariableName)this).Search(searchPhrase);
        }

        bool ISearchFullText2.Search(string searchPattern, bool withRegularExpressions)
        {
            return ((ISearchByVariableName2)this).Search(searchPattern, withRegularExpressions);
        }

        // check for unresolved connecitons (with valid info, but not registered instruments)
        bool ISearchByUnresolvedMapping.Search()
        {
            VariableManager? manager = VariableManager;
            // Matches a valid mapping that has not been resolved to a variable; invalid mappings
            // are left to the invalid-connection search.
            return manager != null && manager.IsMappingVariableInfo && !manager.IsMappingResolvedToVariable && manager.IsMappingValid;
        }
    }
}
