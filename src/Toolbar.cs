/*
 * Registers itself in its constructor as the chart client of a given ChartToolbar. It supplies a
 * context menu whose "Overlay mode" item flips that toolbar's overlay flag.
 */
using torneTec.Visualization.Instruments.XChart;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    public class Toolbar : IChartClient
    {
        private readonly ChartToolbar chartToolbar;

        /// <summary>
        /// The binding happens at construction, and a null argument fails on the ChartClient
        /// assignment.
        /// </summary>
        public Toolbar(ChartToolbar chartToolbar)
        {
            this.chartToolbar = chartToolbar;
            this.chartToolbar.ChartClient = this;
        }

        public string UniqueName
        {
            get { return "XYPlotterToolbar"; }
        }

        /// <summary>
        /// Builds a new menu on each call, and only the overlay item is added to it.
        /// </summary>
        public ContextMenuStrip GetContextMenu(Point point)
        {
            ContextMenuStrip overlayContextMenu = new ContextMenuStrip();

            ToolStripMenuItem overlayItem = new ToolStripMenuItem("Overlay mode");
            overlayItem.Click += this.OverlayItem_Click;

            ToolStripMenuItem transparencyItem = new ToolStripMenuItem("Transparency");
            transparencyItem.Click += TransparencyItem_Click;

            overlayContextMenu.Items.Add(overlayItem);

            return overlayContextMenu;
        }

        private void OverlayItem_Click(object sender, EventArgs e)
        {
            // Each click inverts the current flag, turning overlay on if it was off and off if it
            // was on.
            chartToolbar.OverlayModeEnabled = !chartToolbar.OverlayModeEnabled;
        }

        private static void TransparencyItem_Click(object sender, EventArgs e)
        {
        }
    }
}
