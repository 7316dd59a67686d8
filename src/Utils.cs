using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Provides utility methods for the Visualization.XYPlotter package.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Checks whether any of the given formats are present in the drag event's clipboard data.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs"/> containing the data to inspect.</param>
        /// <param name="formatsToCheck">An array of format names to check against the drag event data.</param>
        /// <returns><b>true</b> if at least one of the formats is present in the drag event data; otherwise, <b>false</b>.</returns>
        public static bool IsFormatOnClipboard(this DragEventArgs e, string[] formatsToCheck)
        {
            bool result = false;

            // Every format is compared with every allowed format, so the cost is the product of
            // both list lengths.
            foreach (string format in e.Data.GetFormats())
            {
                foreach (string allowedFormat in formatsToCheck)
                {
                    if (format == allowedFormat)
                    {
                        result = true;
                        // This break leaves only the inner loop; the outer loop keeps running,
                        // which changes no result because result never goes back to false.
                        break;
                    }
                }
            }

            return result;
        }
    }
}
