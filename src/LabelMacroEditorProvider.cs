using System.Collections.Generic;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Label editor for curve
    /// </summary>
    public class LabelMacroEditorProvider : MacroEditorProvider
    {
        /// <summary>
        /// Each entry keeps the {%NAME%} form so the editor offers exactly the text users type into
        /// a curve label.
        /// </summary>
        static string[] s_IntelliSenseList = { "{%VARIABLE%}", "{%UNIT%}", "{%PATH%}", "{%BLOCK%}", "{%DEVICE%}", "{%DATATYPE%}", "{%MODE%}", "{%DESCRIPTION%}" };

        public LabelMacroEditorProvider()
        {
        }

        /// <summary>
        /// List of symbols for IntelliSense
        /// </summary>
        public override string[] IntelliSenseList
        {
            // Returns the shared static array, so every editor instance sees the same list.
            get { return s_IntelliSenseList; }
        }
    }
}
