// Stand-in for the host's property-grid dialogs: the configuration dialog for collections and the
// collection editor that opens it. Written from what the XY plotter calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace torneTec.Visualization.PropertyGrid.Dialogs
{
    // Lists the elements of a ConfigurationCollectionDescriptor, adds and deletes them through it and
    // shows the selected element in a property grid.
    public class ConfigurationDialog : Form
    {
        private readonly Label captionLabel = new Label { Dock = DockStyle.Top, Height = 20 };
        private readonly ListBox list = new ListBox { Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawFixed, IntegralHeight = false };
        private readonly System.Windows.Forms.PropertyGrid grid = new System.Windows.Forms.PropertyGrid { Dock = DockStyle.Fill };
        private readonly Button addButton = new Button { Text = "Add", Width = 75 };
        private readonly Button deleteButton = new Button { Text = "Delete", Width = 75 };
        private readonly Button closeButton = new Button { Text = "Close", Width = 75, DialogResult = DialogResult.OK };
        private ConfigurationCollectionDescriptor items;

        public ConfigurationDialog(string title)
        {
            Text = title;
            Size = new Size(600, 420);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { closeButton, deleteButton, addButton });
            var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 200 };
            split.Panel1.Controls.Add(list);
            split.Panel2.Controls.Add(grid);
            Controls.Add(split);
            Controls.Add(captionLabel);
            Controls.Add(buttons);
            AcceptButton = closeButton;
            CancelButton = closeButton;

            list.DrawItem += List_DrawItem;
            list.SelectedIndexChanged += (s, e) => UpdateSelection();
            grid.PropertyValueChanged += (s, e) => list.Invalidate();
            addButton.Click += (s, e) =>
            {
                items.Add(new ConfigurationCollectionAddElementInfo());
                Reload(items.Items.LastOrDefault()?.Instance);
            };
            deleteButton.Click += (s, e) =>
            {
                if (list.SelectedItem is ConfigurationDescriptor selected)
                {
                    items.Delete(selected);
                    Reload(null);
                }
            };
        }

        public string Caption
        {
            get => captionLabel.Text;
            set => captionLabel.Text = value;
        }

        public ConfigurationCollectionDescriptor Items
        {
            get => items;
            set
            {
                items = value;
                Reload(null);
            }
        }

        private void Reload(object selectInstance)
        {
            list.Items.Clear();
            if (items != null)
            {
                foreach (ConfigurationDescriptor descriptor in items.Items)
                {
                    list.Items.Add(descriptor);
                }
            }
            int index = list.Items.Cast<ConfigurationDescriptor>().ToList().FindIndex(d => d.Instance == selectInstance);
            list.SelectedIndex = index >= 0 ? index : list.Items.Count > 0 ? 0 : -1;
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            var selected = list.SelectedItem as ConfigurationDescriptor;
            grid.SelectedObject = selected?.Instance;
            addButton.Enabled = items != null && items.IsAddSupported();
            deleteButton.Enabled = selected != null && items.IsDeletingSupported(selected);
        }

        private void List_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0)
            {
                return;
            }
            var descriptor = (ConfigurationDescriptor)list.Items[e.Index];
            Rectangle textBounds = e.Bounds;
            if (descriptor.GetPaintValueSupported(null))
            {
                var swatch = new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 1, 20, e.Bounds.Height - 2);
                descriptor.PaintValue(new PaintValueEventArgs(null, descriptor.Instance, e.Graphics, swatch));
                textBounds = new Rectangle(swatch.Right + 4, e.Bounds.Y, e.Bounds.Width - swatch.Width - 6, e.Bounds.Height);
            }
            TextRenderer.DrawText(e.Graphics, descriptor.Text, e.Font, textBounds, e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            e.DrawFocusRectangle();
        }
    }

    // Opens the configuration dialog for a collection property. The property's
    // ConfigurationCollectionDescriptorAttribute names the descriptor type; otherwise the plain one is used.
    public class CollectionEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (!(value is IEnumerable collection))
            {
                return value;
            }
            ConfigurationCollectionDescriptor descriptor = CreateDescriptor(context?.PropertyDescriptor, collection);
            string name = context?.PropertyDescriptor?.DisplayName ?? string.Empty;
            using (var dialog = new ConfigurationDialog(name) { Items = descriptor, Caption = name })
            {
                dialog.ShowDialog();
            }
            return value;
        }

        /// <summary>The descriptor the dialog edits: the type the property's ConfigurationCollectionDescriptorAttribute names, or the plain one.</summary>
        public static ConfigurationCollectionDescriptor CreateDescriptor(PropertyDescriptor property, IEnumerable collection)
        {
            var attribute = property?.Attributes[typeof(ConfigurationCollectionDescriptorAttribute)] as ConfigurationCollectionDescriptorAttribute;
            return attribute != null
                ? (ConfigurationCollectionDescriptor)Activator.CreateInstance(attribute.DescriptorType, collection)
                : new ConfigurationCollectionDescriptor(collection);
        }
    }
}
