/*
 * Navigator entry for an XY plotter whose children are built once from the plot active at
 * construction; it counts as unconnected when it has no curves.
 */
using System;
using System.Linq;
using torneTec.Visualization.Instruments.Navigator;
using torneTec.Visualization.Searching;

namespace torneTec.Visualization.Instruments.XYPlotter {
	public class XYPlotterNavigatorInfo : ConnectableInstrumentNavigatorInfo, ISearchByUnconnected {

		public XYPlotterNavigatorInfo(XYPlotterInstrument instrument) : base(instrument) {
			Children = new XYPlotChildElementsNavigatorInfos(instrument.ActiveXYPlot);
		}

		#region ISearchByUnconnected Members

		public bool Search() {
			XYPlotterInstrument plotter = Instrument as XYPlotterInstrument;
			// A null Curves gives null == 0, which is false, so only an empty collection counts.
			return plotter == null ? false : plotter.Curves?.Count() == 0;
		}

		#endregion
	}
}
