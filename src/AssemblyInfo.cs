using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using torneTec.Visualization.XGrid;
using torneTec.Visualization.XGrid.Types;
using torneTec.Visualization.Types;
using torneTec.Common.VariableAccessLib;


[assembly: System.Runtime.InteropServices.ComVisible(false)]
[assembly: System.Reflection.AssemblyVersionAttribute("1.0.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("XYPlotter.Tests")]
