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
    /// one; so does a selected element that changed without it, before the grid is used again.
    /// PropertyChanged and Modified of the instrument, and PropertyChanged of each object whose entries are
    /// shown, only redraw the values. The selected element's entry is kept open. Enum values that carry
    /// LocalizableEnumDescription show and take their texts; pictures show as expandable objects.
    /// </summary>
    public class PropertyPanel : System.Windows.Forms.PropertyGrid
    {
        private readonly HashSet<INotifyPropertyChanged> watched = new HashSet<INotifyPropertyChanged>();
        private InstrumentCore instrument;
        private TypeDescriptionProvider provider;
        private object shownElement;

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
                    this.instrument.Modified -= this.Instrument_ValueChanged;
                    Application.Idle -= this.Application_Idle;
                    TypeDescriptor.RemoveProvider(this.provider, this.instrument);
                }
                foreach (INotifyPropertyChanged shown in this.watched)
                {
                    shown.PropertyChanged -= this.Instrument_ValueChanged;
                }
                this.watched.Clear();
                this.instrument = value;
                if (value != null)
                {
                    value.ObjectChanged += this.Instrument_ObjectChanged;
                    value.Modified += this.Instrument_ValueChanged;
                    this.Watch(value);
                    Application.Idle += this.Application_Idle;
                    // The grid lists the instrument's properties through its own converters and properties (Entry...).
                    this.provider = new EntryProvider(this, TypeDescriptor.GetProvider(value));
                    TypeDescriptor.AddProvider(this.provider, value);
                }
                this.SelectedObject = value;
                this.shownElement = this.SelectedElement;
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

        private object SelectedElement => this.instrument == null ? null : TypeDescriptor.GetProperties(this.instrument)["SelectedElement"]?.GetValue(this.instrument);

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

        // The entries belong to the element that was selected when they were built.
        private void Application_Idle(object sender, EventArgs e)
        {
            if (!Equals(this.SelectedElement, this.shownElement))
            {
                this.Instrument_ObjectChanged(this, EventArgs.Empty);
            }
        }

        // An object whose entries are listed: its changes redraw the values.
        internal void Watch(object value)
        {
            if (value is INotifyPropertyChanged shown && this.watched.Add(shown))
            {
                shown.PropertyChanged += this.Instrument_ValueChanged;
            }
        }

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
            this.shownElement = this.SelectedElement;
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

    /// <summary>The instrument's type description, its converter wrapped in an EntryConverter.</summary>
    internal class EntryProvider : TypeDescriptionProvider
    {
        private readonly PropertyPanel panel;

        public EntryProvider(PropertyPanel panel, TypeDescriptionProvider parent) : base(parent)
        {
            this.panel = panel;
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance) => new Descriptor(this.panel, base.GetTypeDescriptor(objectType, instance));

        private class Descriptor : CustomTypeDescriptor
        {
            private readonly PropertyPanel panel;

            public Descriptor(PropertyPanel panel, ICustomTypeDescriptor parent) : base(parent)
            {
                this.panel = panel;
            }

            public override TypeConverter GetConverter() => new EntryConverter(this.panel, base.GetConverter());
        }
    }

    /// <summary>A converter as the grid uses it: the properties it lists are EntryDescriptors, and their owner is watched.</summary>
    internal class EntryConverter : TypeConverter
    {
        private readonly PropertyPanel panel;
        private readonly TypeConverter inner;

        public EntryConverter(PropertyPanel panel, TypeConverter inner)
        {
            this.panel = panel;
            this.inner = inner;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => this.inner.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => this.inner.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => this.inner.ConvertFrom(context, culture, value);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) => this.inner.ConvertTo(context, culture, value, destinationType);

        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues) => this.inner.CreateInstance(context, propertyValues);

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) => this.inner.GetCreateInstanceSupported(context);

        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => this.inner.GetPropertiesSupported(context);

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            this.panel.Watch(value);
            PropertyDescriptorCollection properties = this.inner.GetProperties(context, value, attributes);
            return properties == null ? null : new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>().Select(p => new EntryDescriptor(this.panel, p)).ToArray());
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => this.inner.GetStandardValuesSupported(context);

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) => this.inner.GetStandardValuesExclusive(context);

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) => this.inner.GetStandardValues(context);

        public override bool IsValid(ITypeDescriptorContext context, object value) => this.inner.IsValid(context, value);
    }

    /// <summary>
    /// A property as the grid edits it. A value edited under UseCustomSettings(name) is a custom setting: the
    /// owner's switch of that name is turned on, so the edited value is the one used. An edit that fails is
    /// reported ("Invalid property value"), not passed on. A picture shows as an expandable object.
    /// </summary>
    internal class EntryDescriptor : PropertyDescriptor
    {
        private readonly PropertyPanel panel;
        private readonly PropertyDescriptor inner;
        private TypeConverter converter;

        public EntryDescriptor(PropertyPanel panel, PropertyDescriptor inner) : base(inner)
        {
            this.panel = panel;
            this.inner = inner;
        }

        public override string Category => this.inner.Category;

        public override string Description => this.inner.Description;

        public override string DisplayName => this.inner.DisplayName;

        public override Type ComponentType => this.inner.ComponentType;

        public override bool IsReadOnly => this.inner.IsReadOnly;

        public override Type PropertyType => this.inner.PropertyType;

        public override TypeConverter Converter =>
            this.converter ?? (this.converter = new EntryConverter(this.panel, this.PropertyType == typeof(IPicture) ? new ExpandableObjectConverter() : this.inner.Converter));

        public override object GetEditor(Type editorBaseType) => this.inner.GetEditor(editorBaseType);

        public override bool CanResetValue(object component) => this.inner.CanResetValue(component);

        public override void ResetValue(object component) => this.inner.ResetValue(component);

        public override bool ShouldSerializeValue(object component) => this.inner.ShouldSerializeValue(component);

        public override object GetValue(object component) => this.inner.GetValue(component);

        public override void SetValue(object component, object value)
        {
            try
            {
                this.inner.SetValue(component, value);
                var custom = (UseCustomSettingsAttribute)this.Attributes[typeof(UseCustomSettingsAttribute)];
                if (custom != null)
                {
                    TypeDescriptor.GetProperties(component)[custom.PropertyName]?.SetValue(component, true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(this.panel, "Invalid property value: " + (e.InnerException ?? e).Message, this.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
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
