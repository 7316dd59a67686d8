// Stand-in for the host's property window: a property grid on the selected instrument that follows the object changes it raises. Written from what the XY plotter calls.
using System;
using System.Linq;
using System.Windows.Forms;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// Shows the properties of an instrument (through its type converter, as the grid does) and shows them
    /// anew when the instrument raises ObjectChanged (its selected element changed) or PropertyChanged.
    /// The selected element's entry is kept open.
    /// </summary>
    public class PropertyPanel : System.Windows.Forms.PropertyGrid
    {
        private InstrumentCore instrument;

        public PropertyPanel()
        {
            this.PropertySort = PropertySort.Categorized;
        }

        public InstrumentCore Instrument
        {
            get => this.instrument;
            set
            {
                if (this.instrument != null)
                {
                    this.instrument.ObjectChanged -= this.Instrument_Changed;
                    this.instrument.PropertyChanged -= this.Instrument_Changed;
                }
                this.instrument = value;
                if (value != null)
                {
                    value.ObjectChanged += this.Instrument_Changed;
                    value.PropertyChanged += this.Instrument_Changed;
                }
                this.SelectedObject = value;
                this.ExpandSelectedElement();
            }
        }

        /// <summary>The entry of the property path (property names, e.g. "SelectedElement", "Name"), or null.</summary>
        public GridItem FindItem(params string[] path)
        {
            GridItem root = this.SelectedGridItem;
            while (root?.Parent != null)
            {
                root = root.Parent;
            }
            GridItem item = root;
            foreach (string name in path)
            {
                item = item == null ? null : FindChild(item, name);
            }
            return item;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Instrument = null;
            }
            base.Dispose(disposing);
        }

        // Searches below the categories too.
        private static GridItem FindChild(GridItem parent, string name)
        {
            foreach (GridItem child in parent.GridItems)
            {
                if (child.GridItemType == GridItemType.Category)
                {
                    GridItem found = FindChild(child, name);
                    if (found != null)
                    {
                        return found;
                    }
                }
                else if (child.PropertyDescriptor?.Name == name)
                {
                    return child;
                }
            }
            return null;
        }

        private void Instrument_Changed(object sender, EventArgs e)
        {
            this.Refresh();
            this.ExpandSelectedElement();
        }

        private void ExpandSelectedElement()
        {
            GridItem item = this.FindItem("SelectedElement");
            if (item != null && item.Expandable && !item.Expanded)
            {
                item.Expanded = true;
            }
        }
    }
}
