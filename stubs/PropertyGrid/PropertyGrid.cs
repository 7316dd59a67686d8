// Stand-in for the host's property grid: localized attributes, property attributes, configuration
// descriptors, editors and the variable manager's grid view. Written from what the XY plotter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.PropertyGrid;

namespace torneTec.Visualization.PropertyGrid
{
    // Category text resolved through ResourceManager(baseName, assembly); the key if not found.
    public class LocalizableCategoryAttribute : CategoryAttribute
    {
        private readonly string resourceBaseName;
        private readonly string assemblyName;

        public LocalizableCategoryAttribute(string key, string resourceBaseName, string assemblyName)
            : base(key)
        {
            this.resourceBaseName = resourceBaseName;
            this.assemblyName = assemblyName;
        }

        public LocalizableCategoryAttribute(string key, string resourceBaseName, string assemblyName, int sortOrder)
            : this(key, resourceBaseName, assemblyName)
        {
            SortOrder = sortOrder;
        }

        public int SortOrder { get; }

        protected override string GetLocalizedString(string value) => ResourceLookup.GetString(value, resourceBaseName, assemblyName);
    }

    public class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly string resourceBaseName;
        private readonly string assemblyName;
        private bool resolved;

        public LocalizableDescriptionAttribute(string key, string resourceBaseName, string assemblyName)
            : base(key)
        {
            this.resourceBaseName = resourceBaseName;
            this.assemblyName = assemblyName;
        }

        public override string Description
        {
            get
            {
                if (!resolved)
                {
                    DescriptionValue = ResourceLookup.GetString(DescriptionValue, resourceBaseName, assemblyName);
                    resolved = true;
                }
                return DescriptionValue;
            }
        }
    }

    public class LocalizableDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly string resourceBaseName;
        private readonly string assemblyName;
        private bool resolved;

        public LocalizableDisplayNameAttribute(string key, string resourceBaseName, string assemblyName)
            : base(key)
        {
            this.resourceBaseName = resourceBaseName;
            this.assemblyName = assemblyName;
        }

        public override string DisplayName
        {
            get
            {
                if (!resolved)
                {
                    DisplayNameValue = ResourceLookup.GetString(DisplayNameValue, resourceBaseName, assemblyName);
                    resolved = true;
                }
                return DisplayNameValue;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class SortOrderAttribute : Attribute
    {
        public SortOrderAttribute(int sortOrder)
        {
            SortOrder = sortOrder;
        }

        public int SortOrder { get; }
    }

    // Ties the property's availability in the grid to the value of another property.
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DependencyInvokeBindingAttribute : Attribute
    {
        public DependencyInvokeBindingAttribute(string propertyName, bool value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; }

        public bool Value { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UseCustomSettingsAttribute : Attribute
    {
        public UseCustomSettingsAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AlphaChannelSupportedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyIdentifierAttribute : Attribute
    {
        public PropertyIdentifierAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    // Spin buttons on a min/max pair, named by their property identifiers, within the given bounds.
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SpinButtonIncrementAttribute : Attribute
    {
        public SpinButtonIncrementAttribute(string minimumPropertyId, string maximumPropertyId, double minimum, double maximum)
        {
            MinimumPropertyId = minimumPropertyId;
            MaximumPropertyId = maximumPropertyId;
            Minimum = minimum;
            Maximum = maximum;
        }

        public string MinimumPropertyId { get; }

        public string MaximumPropertyId { get; }

        public double Minimum { get; }

        public double Maximum { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MacrosAttribute : Attribute
    {
        public MacrosAttribute(string[] macros)
        {
            Macros = macros;
        }

        public string[] Macros { get; }
    }

    // Names the ConfigurationCollectionDescriptor type the collection editor wraps the value in.
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationCollectionDescriptorAttribute : Attribute
    {
        public ConfigurationCollectionDescriptorAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }

    // An image shown for an object in the grid.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class ImageAttribute : Attribute
    {
        public virtual Image GetImage(object objectValue) => null;
    }

    // Supplies the symbols offered while editing a macro text.
    public class MacroEditorProvider
    {
        public virtual string[] IntelliSenseList => new string[0];
    }

    // One element of a configurable collection, as shown in the configuration dialog.
    public class ConfigurationDescriptor
    {
        public ConfigurationDescriptor(object instance)
        {
            Instance = instance;
        }

        public object Instance { get; }

        public virtual string Text => Instance?.ToString() ?? string.Empty;

        public virtual bool GetPaintValueSupported(ITypeDescriptorContext context) => false;

        public virtual void PaintValue(PaintValueEventArgs e)
        {
        }

        public override string ToString() => Text;
    }

    public class ConfigurationCollectionAddElementInfo
    {
    }

    // A configurable collection: its elements and what the dialog may do with them.
    public class ConfigurationCollectionDescriptor
    {
        public ConfigurationCollectionDescriptor(IEnumerable instance)
        {
            Instance = instance;
        }

        public IEnumerable Instance { get; }

        public virtual IEnumerable<ConfigurationDescriptor> Items => Instance.Cast<object>().Select(item => new ConfigurationDescriptor(item));

        public virtual void Add(ConfigurationCollectionAddElementInfo infoText)
        {
        }

        public virtual void Delete(ConfigurationDescriptor descriptor)
        {
        }

        public virtual bool IsAddSupported() => false;

        public virtual bool IsDeletingSupported(ConfigurationDescriptor descriptor) => false;

        public virtual bool IsMoveUpSupported(ConfigurationDescriptor descriptor) => false;

        public virtual bool IsMoveDownSupported(ConfigurationDescriptor descriptor) => false;
    }

    // Picks a picture file.
    public class PictureFileDialogUITypeEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var dialog = new OpenFileDialog { Filter = "Pictures|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico;*.emf;*.wmf|All files|*.*", FileName = value as string })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : value;
            }
        }
    }

    // The grid view of a variable manager; derived views add their properties.
    public class VariableManagerPropertyAccess
    {
        public VariableManagerPropertyAccess(VariableManagerBase variableManager)
        {
            VariableManager = variableManager;
        }

        [Browsable(false)]
        public VariableManagerBase VariableManager { get; }
    }
}
