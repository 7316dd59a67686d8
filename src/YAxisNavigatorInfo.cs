/*
 * Represents a Y axis as a navigator entry with an icon and a caption. Selection requests go to
 * the owning plotter instrument, and drag events go to the axis itself. Full-text search matches
 * only the fixed caption text. Selection goes through a null-conditional chain, so an axis that
 * has no plot or instrument ignores it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using torneTec.Visualization.DragAndDrop;
using torneTec.Visualization.Instruments.Editors;
using torneTec.Visualization.Instruments.Navigator;
using torneTec.Visualization.Instruments.Navigator.Commands;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.Searching;
using torneTec.Visualization.UI.PropertyGrid;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Layouter;
using torneTec.Visualization;

namespace torneTec.Visualization.Instruments.XYPlotter {
	public class YAxisNavigatorInfo : NavigatorInfoBase, ISearchFullText2, ISearchFullText {

		private readonly YAxis axis;

		public YAxisNavigatorInfo(YAxis axis) {
			this.axis = axis;
			// Only the icon element has the alert overlay enabled; the text element added next has
			// none.
			ElementsInternal.Add(new NavigatorItemImageElement(Resources.YAxis, Resources.NavigatorInfo_YAxis) { EnableAlertOverlay = true });
			ElementsInternal.Add(new NavigatorItemTextElement(Resources.NavigatorInfo_YAxis, Resources.NavigatorInfo_YAxis));
		}

		/// <summary>
		/// Resolved through the axis and its plot on each access, so it yields null when either
		/// link is missing instead of keeping an old instrument.
		/// </summary>
		private XYPlotterInstrument Instrument => axis?.XYPlot?.Instrument;

		public override void AddToSelection() {
			// Differs from Select only in the flag passed to the instrument: true here, false
			// there.
			Instrument?.Select(true);
		}

		public override void DeselectInternal() {
		}

		public override void OnDragDrop(DragEventArgs e) {
			// Drag handling is forwarded only when the full feature set is enabled; otherwise drag
			// events are ignored.
			if (VisualizationFeatures.Full) {
				axis.OnDragDrop(e);
			}
		}

		public override void OnDragEnter(DragEventArgs e) {
			if (VisualizationFeatures.Full) {
				axis.OnDragEnter(e);
			}
		}

		public override void OnDragLeave(EventArgs e) {
			if (VisualizationFeatures.Full) {
				axis.OnDragLeave(e);
			}
		}

		public override void OnDragOver(DragEventArgs e) {
			if (VisualizationFeatures.Full) {
				axis.OnDragOver(e);
			}
		}

		public bool Search(string searchPattern, bool withRegularExpressions) {
			// Matches against the fixed caption resource, not any axis data, so every Y axis entry
			// answers a pattern the same way.
			return SearchHelper.Search(Resources.NavigatorInfo_YAxis, searchPattern, withRegularExpressions, true);
		}

		public bool Search(string searchPhrase) {
			// The plain overload delegates with regular expressions turned off.
			return Search(searchPhrase, false);
		}

		public override void Select() {
			Instrument?.Select(false);
		}
	}
}
