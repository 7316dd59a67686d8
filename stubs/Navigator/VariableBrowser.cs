// Stand-in for the host's variable browser: the measurement's variables in a plain list, its selection and the drag of its variables. Written from what the XY plotter and the navigator commands call.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.DragAndDrop;

namespace torneTec.Visualization.Navigator
{
    /// <summary>
    /// Lists the access manager's variables (name, path, type). It is the manager's variable selection
    /// when the host sets it so: "Select in variable browser" selects variables in it, "Add variable"
    /// takes its selected ones, and its selected entries are dragged as the navigator's variable nodes are.
    /// </summary>
    public class VariableBrowser : ListView, IVaVariableSelection2, IDragDataProvider
    {
        private readonly VariableAccessManager accessManager;

        public VariableBrowser(VariableAccessManager accessManager)
        {
            this.accessManager = accessManager;
            this.View = View.Details;
            this.FullRowSelect = true;
            this.HideSelection = false;
            this.Columns.Add("Name", 80);
            this.Columns.Add("Path", 140);
            this.Columns.Add("Type", 70);
        }

        /// <summary>The variables of the selected entries.</summary>
        public IEnumerable<IVaVariableInfo> SelectedVariables => this.SelectedItems.Cast<ListViewItem>().Select(item => (IVaVariableInfo)item.Tag);

        /// <summary>Lists the access manager's variables.</summary>
        public void Fill()
        {
            this.BeginUpdate();
            this.Items.Clear();
            foreach (VariableInfo info in this.accessManager.Variables)
            {
                this.Items.Add(new ListViewItem(new[] { info.Name, info.Path, info.DataType.ToString() }) { Tag = info });
            }
            this.EndUpdate();
        }

        public void ClearGUISelection() => this.SelectedItems.Clear();

        /// <summary>Selects or deselects the entries of the variables; selected ones are scrolled into view.</summary>
        public void SelectVariables(IVaVariableInfos variables, bool select)
        {
            foreach (ListViewItem item in this.Items)
            {
                if (variables.Contains((IVaVariableInfo)item.Tag))
                {
                    item.Selected = select;
                    if (select)
                    {
                        item.EnsureVisible();
                    }
                }
            }
        }

        string[] IDragDataProvider.GetSupportedDragFormats() => new[] { DragDataMergerVariables.VariableInformationFormat };

        IDragDataMerger IDragDataProvider.CreateDragDataMerger(string format) =>
            format == DragDataMergerVariables.VariableInformationFormat ? new DragDataMergerVariables(this.accessManager) : null;

        void IDragDataProvider.InsertDragData(IDragDataMerger merger)
        {
            foreach (IVaVariableInfo info in this.SelectedVariables)
            {
                merger.Append(info);
            }
        }

        /// <summary>Starts the variable drag of the selected entries, with the navigator's drag data.</summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            DataObject data = NavigatorTree.CreateDragData(this);
            if (data != null)
            {
                this.DoDragDrop(data, DragDropEffects.Link | DragDropEffects.Copy);
            }
        }
    }
}
