// Stand-in for the host's property window: a property grid on the selected instrument that follows the object changes it raises. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Common.PropertyGrid;

namespace torneTec.Visualization.PropertyGrid
{
    /// <summary>
    /// Shows the properties of an instrument (through its type converter, as the grid does). ObjectChanged
    /// (its selected element changed) builds the entries anew, keeping the open entries and the selected
    /// one; PropertyChanged and Modified only redraw the values. The selected element's entry is kept open.
    /// Enum values that carry LocalizableEnumDescription show and take their texts.
    /// </summary>
    public class PropertyPanel : System.Windows.Forms.PropertyGrid
    {
        private InstrumentCore instrument;

        static PropertyPanel()
        {
            TypeDescriptor.AddProvider(new LocalizableEnumProvider(TypeDescriptor.GetProvider(typeof(Enum))), typeof(Enum));
        }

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
                    this.instrument.ObjectChanged -= this.Instrument_ObjectChanged;
                    this.instrument.PropertyChanged -= this.Instrument_ValueChanged;
                    this.instrument.Modified -= this.Instrument_ValueChanged;
                }
                this.instrument = value;
                if (value != null)
                {
                    value.ObjectChanged += this.Instrument_ObjectChanged;
                    value.PropertyChanged += this.Instrument_ValueChanged;
                    value.Modified += this.Instrument_ValueChanged;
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

        /// <summary>
        /// A value edited under UseCustomSettings(name) is a custom setting: the object's switch of that name
        /// is turned on, so the edited value is the one used.
        /// </summary>
        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            var custom = (UseCustomSettingsAttribute)e.ChangedItem?.PropertyDescriptor?.Attributes[typeof(UseCustomSettingsAttribute)];
            object owner = e.ChangedItem?.Parent?.Value ?? this.SelectedObject;
            if (custom != null && owner != null)
            {
                TypeDescriptor.GetProperties(owner)[custom.PropertyName]?.SetValue(owner, true);
            }
            base.OnPropertyValueChanged(e);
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

        // The grid reads the values when it paints them (its view lies two controls deep).
        private void Instrument_ValueChanged(object sender, EventArgs e) => Repaint(this);

        private static void Repaint(Control control)
        {
            control.Invalidate();
            foreach (Control child in control.Controls)
            {
                Repaint(child);
            }
        }

        // Refresh makes all entries anew (open, scrolled to the top): their open state and the selected
        // entry are put back by path.
        private void Instrument_ObjectChanged(object sender, EventArgs e)
        {
            var open = new Dictionary<string, bool>();
            Walk(this.FindItem(), string.Empty, (item, path) => open[path] = item.Expanded);
            string selected = PathOf(this.SelectedGridItem);
            GridItem select = null;
            this.Refresh();
            Walk(this.FindItem(), string.Empty, (item, path) =>
            {
                if (item.Expandable && open.TryGetValue(path, out bool expanded) && item.Expanded != expanded)
                {
                    item.Expanded = expanded;
                }
                select = path == selected ? item : select;
            });
            this.ExpandSelectedElement();
            if (select != null)
            {
                this.SelectedGridItem = select;
            }
        }

        private static string Key(GridItem item) => item.GridItemType == GridItemType.Category ? item.Label : item.PropertyDescriptor?.Name;

        private static string PathOf(GridItem item) => item?.Parent == null ? string.Empty : PathOf(item.Parent) + "/" + Key(item);

        // Visits the entries below parent, and below each open one.
        private static void Walk(GridItem parent, string path, Action<GridItem, string> visit)
        {
            if (parent == null)
            {
                return;
            }
            foreach (GridItem child in parent.GridItems)
            {
                string childPath = path + "/" + Key(child);
                visit(child, childPath);
                if (child.Expanded)
                {
                    Walk(child, childPath, visit);
                }
            }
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

    /// <summary>Shows an enum value as the text of its LocalizableEnumDescription and takes that text back.</summary>
    public class LocalizableEnumConverter : EnumConverter
    {
        public LocalizableEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && this.EnumType.IsInstanceOfType(value))
            {
                string name = Enum.GetName(this.EnumType, value);
                string text = name == null ? null : Description(this.EnumType.GetField(name))?.DisplayName;
                if (text != null)
                {
                    return text;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                FieldInfo field = this.EnumType.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => Description(f)?.DisplayName == text);
                if (field != null)
                {
                    return field.GetValue(null);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        internal static LocalizableEnumDescription Description(FieldInfo field) =>
            (LocalizableEnumDescription)Attribute.GetCustomAttribute(field, typeof(LocalizableEnumDescription));
    }

    // Gives enums with LocalizableEnumDescription values the LocalizableEnumConverter (registered for System.Enum).
    internal class LocalizableEnumProvider : TypeDescriptionProvider
    {
        public LocalizableEnumProvider(TypeDescriptionProvider parent) : base(parent)
        {
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            ICustomTypeDescriptor descriptor = base.GetTypeDescriptor(objectType, instance);
            Type type = objectType ?? instance?.GetType();
            bool localized = type != null && type.IsEnum && type.GetFields(BindingFlags.Public | BindingFlags.Static).Any(f => LocalizableEnumConverter.Description(f) != null);
            return localized ? new Descriptor(descriptor, type) : descriptor;
        }

        private class Descriptor : CustomTypeDescriptor
        {
            private readonly Type type;

            public Descriptor(ICustomTypeDescriptor parent, Type type) : base(parent)
            {
                this.type = type;
            }

            public override TypeConverter GetConverter() => new LocalizableEnumConverter(this.type);
        }
    }
}
