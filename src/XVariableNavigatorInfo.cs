/*
 * Presents a curve's X variable as a navigator entry with icon, caption, connection, type and name
 * elements plus variable editing commands, all backed by the variable's VariableManager. Selection
 * marks the curve active and then selects its instrument. Drag events reach the curve only while
 * the instrument is active and the full feature set is on. It supplies variable information as
 * drag data and answers the navigator's searches by name, invalid or unresolved mapping and
 * missing connection. Full-text search is reduced to the name search.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;
using torneTec.Visualization.Instruments.Navigator;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;
using torneTec.Visualization.Instruments.Navigator.Commands;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Layouter;
using torneTec.Visualization;
using torneTec.Visualization.Xml;

namespace torneTec.Visualization.Instruments.XYPlotter {
    public class XVariableNavigatorInfo : NavigatorInfoBase, ISearchByVariableName2, ISearchByVariableName, ISearchByInvalidConnection, ISearchByUnconnected, ISearchFullText2, ISearchFullText, IDragDataProvider, ISearchByUnresolvedMapping {

		private readonly CurveVariableX variable;
		/// <summary>
		/// Extra alert flag that IsAlert combines with the base alert.
		/// </summary>
		private bool isAlertInternal;

		public XVariableNavigatorInfo(CurveVariableX variable) {
			this.variable = variable;
            var imageElement = new NavigatorItemImageElement(Resources.ImageXAxis, Resources.NavigatorInfo_XVariable);
            imageElement.EnableAlertOverlay = true;
            ElementsInternal.Add(imageElement);

			ElementsInternal.Add(new NavigatorItemTextElement(Resources.NavigatorInfo_XVariable, Resources.NavigatorInfo_XVariable));

			// Elements and commands receive the manager as read at construction, so a variable
			// without a manager at that point gives them null.
			ElementsInternal.Add(new ConnectionElement(VariableManager));
			ElementsInternal.Add(new VariableTypeElement(VariableManager));
			ElementsInternal.Add(new VariableNameElement(VariableManager));

			// Only the add command is configured to allow multiple connections.
			CommandsInternal.Add(new VariableAddCommand(VariableManager) { NavigatorInfo = this, SupportsMultiConnection = SupportsMultiConnection.Yes });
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
        /// True only when the instrument exists and is selected and this curve is the active one; a
        /// missing curve counts as not selected.
        /// </summary>
        public override bool IsSelected => Instrument != null && Instrument.IsSelected() && Curve?.Active == true;

        internal bool IsAlertInternal {
			get { return isAlertInternal; }
			set {
				// Notifies only on an actual change, so setting the same value again raises no
				// content-changed notification.
				if (isAlertInternal != value) {
					isAlertInternal = value;
					OnChildContentChanged();
				}
			}
		}

		private Curve Curve => variable?.Curve;

		private IconElement IconElement => Curve?.IconElement;

		private XYPlotterInstrument Instrument => Curve?.Instrument;

		private VariableManager VariableManager => variable?.VariableManager;

		public override void AddToSelection() {
			// Marking the curve active before selecting the instrument makes IsSelected true
			// afterwards, since it needs both; neither Curve nor Instrument is null-checked here.
			Curve.Active = true;
			Instrument.Select(true);
		}

		public override void DeselectInternal() {
        }

		public override void OnDragDrop(DragEventArgs e) {
			// While the instrument is in connection assignment mode the drop is swallowed and not
			// forwarded to the curve.
			if (Instrument != null && Instrument.IsConnectionAssignmentEnabled()) {
				return;
			}

			if (VisualizationFeatures.Full) {
				XYPlotterInstrument instrument = Instrument;
				if (instrument != null && instrument.IsActive) {
					Curve.OnDragDrop(e);
				}
			}
		}

		public override void OnDragEnter(DragEventArgs e) {
			if (VisualizationFeatures.Full) {
				// Multi-dimensional measurement arrays leave drag enter before the icon region
				// changes; one-dimensional arrays and non-array variables go on.
				if (variable.IsMeasurementArray && !variable.IsOneDimensionsMeasurementArray) {
					return;
				}

				if (IconElement != null) {
					// Sets the curve icon's active region to the entry at index 1 of its regions.
					IconElement.ActiveRegion = IconElement.IconRegions[1];
				}

				XYPlotterInstrument instrument = Instrument;
				if (instrument != null && instrument.IsActive) {
					Curve.OnDragEnter(e);
				}
			}
		}

		public override void OnDragLeave(EventArgs e) {
			if (VisualizationFeatures.Full) {
				XYPlotterInstrument instrument = Instrument;
				if (instrument != null && instrument.IsActive) {
					Curve.OnDragLeave(e);
				}
			}
		}

		public override void OnDragOver(DragEventArgs e) {
			if (VisualizationFeatures.Full) {
				XYPlotterInstrument instrument = Instrument;
				if (instrument != null && instrument.IsActive) {
					// This is the same array check as in OnDragEnter, made after the instrument
					// check, so such variables never pass drag-over to the curve.
					if (variable.IsMeasurementArray && !variable.IsOneDimensionsMeasurementArray) {
						return;
					}

					Curve.OnDragOver(e);
				}
			}
		}

		public override void Select() {
			Curve.Active = true;
			Instrument.Select(false);
		}

		#region IDragDataProvider Members

		IDragDataMerger IDragDataProvider.CreateDragDataMerger(string format) {
			IDragDataMerger merger = null;

			// Only this format gets a merger, and any other format returns null. The merger is
			// built from the instrument's variable access manager, so Instrument must be present
			// here.
			if (format == "torneTec Variable Information") {
				merger = new DragDataMergerVariables(Instrument.GetClientComponent<torneTec.Common.VariableAccessLib.IVaVariableAccessManager>());
			}

			return merger;
		}

		string[] IDragDataProvider.GetSupportedDragFormats() {
			return new string[] { "torneTec Variable Information" };
		}

		void IDragDataProvider.InsertDragData(IDragDataMerger data) {
			// Other formats are ignored, and a missing manager appends nothing.
			if (data.Format == "torneTec Variable Information") {
				if (this.VariableManager != null) {
					data.Append(this.VariableManager.GetVariableInfo());
				}
			}
		}

		#endregion

		#region ISearchByInvalidConnection Members

		bool ISearchByInvalidConnection.Search() {
			VariableManager variableManager = VariableManager;
			// Invalid means the manager is disabled, or it maps variable info through a mapping
			// that is not valid; a missing manager is not reported.
			return variableManager != null && (!variableManager.Enabled || (variableManager.IsMappingVariableInfo && !variableManager.IsMappingValid));
		}

		#endregion

		#region ISearchByUnconnected Members

		bool ISearchByUnconnected.Search() {
			VariableManager variableManager = VariableManager;
			// A missing manager is not reported as unconnected.
			return variableManager != null && !variableManager.IsConnected;
		}

		#endregion

		#region ISearchByVariableName Members

		bool ISearchByVariableName.Search(string searchPhrase) {
			return ((ISearchByVariableName2) this).Search(searchPhrase, false);
		}

		bool ISearchByVariableName2.Search(string searchPhrase, bool withRegularExpressions) {
			// Searches the manager's display name, and with no manager nothing matches.
			return VariableManager != null && SearchHelper.Search(VariableManager.DisplayName, searchPhrase, withRegularExpressions, true);
		}

		#endregion

		#region ISearchFullText Members

		bool ISearchFullText.Search(string searchPhrase) {
			// Full-text search is the variable-name search, so the caption text is never searched.
			return ((ISearchByVariableName) this).Search(searchPhrase);
		}

		bool ISearchFullText2.Search(string searchPattern, bool withRegularExpressions) {
			return ((ISearchByVariableName2) this).Search(searchPattern, withRegularExpressions);
		}

        #endregion

        #region ISearchByUnresolvedMapping Members

        bool ISearchByUnresolvedMapping.Search() {
			VariableManager m = this.VariableManager;
			// Unresolved means the mapping is valid but not resolved to a variable; invalid
			// mappings are left to the invalid-connection search.
			return m != null && m.IsMappingVariableInfo && !m.IsMappingResolvedToVariable && m.IsMappingValid;
		}
		#endregion
	}
}
