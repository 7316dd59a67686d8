using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Indicates, if a curve can be connected with variables through a Drag&amp;Drop mechanism
    /// Drop onto XYPlot: creates a new curve and connect it (the first variable is used as Y-Variable, the second  one, if existing, as X-Variable)
    /// Drop onto Axes: connects all curves of the current plot (X/Y Axis XY-Plot; Slope: all curves of plot that have the same XAxis)
    /// </summary>
    public interface IVariableDropTarget
    {
        /// <summary>
        /// Connect the curve with a list of variables.
        /// </summary>
        /// <param name="keyState">the status of the alt, ctrl and shift keys.</param>
        /// <param name="xCoord">the x-Coordinate of the object being dragged as absolute screen coordinate.</param>
        /// <param name="yCoord">the y-Coordinate of the object being dragged as absolute screen coordinate.</param>
        /// <param name="variables">the variables that should be connected to the curve.</param>
        /// <returns>Returns if the data object can be connected</returns>
        System.Windows.Forms.DragDropEffects ConnectWithVariables(
            int keyState,
            int xCoord,
            int yCoord,
            IVaVariableInfos variables);
    }    
}
