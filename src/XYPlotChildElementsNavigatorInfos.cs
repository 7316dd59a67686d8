/*
 * Supplies the fixed child entries shown under a plot in the navigator: the X axis at index 0, the
 * Y axis at index 1 and a curves entry for every other index. The axis entries are taken from the
 * axes through INavigatorInfoAccess. The curves entry is created and owned here and is released on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using torneTec.Visualization.Instruments.Editors;
using torneTec.Visualization.Instruments.Navigator.Commands;
using torneTec.Visualization.Navigator;

namespace torneTec.Visualization.Instruments.XYPlotter {
	public class XYPlotChildElementsNavigatorInfos : INavigatorInfos, IEnumerable<INavigatorInfo>, IDisposable {
		private CurvesNavigatorInfo curvesNavigatorInfo;
		internal INavigatorInfosCallback NotificationSink { get; private set; }

		private XYPlot plot;

        /// <summary>
        /// New instances start expanded.
        /// </summary>
        public bool Expanded {
            get; set;
        }     = true;

		public XYPlotChildElementsNavigatorInfos(XYPlot plot) {
			this.plot = plot;
			this.curvesNavigatorInfo = new CurvesNavigatorInfo(plot);
		}

		public int Count {
			// Stays 3 even when an axis is missing, in which case the indexer returns null for
			// that slot.
			get { return 3; }
		}

		public INavigatorInfo this[int index] {
			get {
				INavigatorInfo result = null;

				// After Dispose the plot is null, so every index yields null.
				if (plot != null) {
					if (index == 0) {
						if (plot.XAxis != null) {
							result = ((INavigatorInfoAccess)plot.XAxis).NavigatorInfo;
						}
					} else if (index == 1) {
						if (plot.YAxis != null) {
							result = ((INavigatorInfoAccess)plot.YAxis).NavigatorInfo;
						}
					} else {
						// Any index other than 0 or 1, including negative ones or ones past 2,
						// yields the curves entry.
						result = curvesNavigatorInfo;
					}
				}

				return result;
			}
		}

		public void Dispose() {
			// Clearing the field makes a second Dispose call do nothing.
			if (curvesNavigatorInfo != null) {
				curvesNavigatorInfo.Dispose();
				curvesNavigatorInfo = null;
			}
			plot = null;
		}

		public IEnumerator<INavigatorInfo> GetEnumerator() {
			return new NavigatorInfoEnumerator(this);
		}

		public void SetNotificationSink(INavigatorInfosCallback sink) {
			NotificationSink = sink;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return new NavigatorInfoEnumerator(this);
		}
	}
}
