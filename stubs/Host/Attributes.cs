// Stand-in for the host's core: the attributes an instrument declares itself with (registration, supported variables, help ids). Written from what the XY plotter calls.
using System;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization
{
    /// <summary>Registers an instrument class with the host: name, default size, icon, connection limits.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class InstrumentAttributesAttribute : Attribute
    {
        public InstrumentAttributesAttribute(Type instrumentType)
        {
            this.InstrumentType = instrumentType;
        }

        public Type InstrumentType { get; }
        public bool CanRead { get; set; }
        public bool CanWrite { get; set; }
        public int DefaultWidth { get; set; }
        public int DefaultHeight { get; set; }
        public int DefaultPositionX { get; set; }
        public int DefaultPositionY { get; set; }
        public string DisplayNameResourceKey { get; set; }
        public string DescriptionResourceKey { get; set; }
        public bool Hidden { get; set; }
        /// <summary>The InstrumentIcon type of the catalog icon.</summary>
        public Type Icon { get; set; }
        /// <summary>-1: unlimited.</summary>
        public int MaxConnections { get; set; }
        public string Name { get; set; }
        public bool NeedsOwnLayout { get; set; }
        public Type RequiredArrayInstrument { get; set; }
        public bool SupportsBitVariables { get; set; }
        public bool SupportsIncrements { get; set; }
        public bool SupportsBitmask { get; set; }
        public bool SupportsDataSource { get; set; }
        public string UniqName { get; set; }
    }

    public enum DSTEnumSupportedDataType
    {
        Core,
        VarAccess
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedDataTypeAttribute : Attribute
    {
        public SupportedDataTypeAttribute(DSTEnumSupportedDataType[] dataTypes)
        {
            this.DataTypes = dataTypes;
        }

        public DSTEnumSupportedDataType[] DataTypes { get; }
    }

    /// <summary>Variable characteristics an instrument accepts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class VariableCharacteristicAttribute : Attribute
    {
        public VariableCharacteristicAttribute(VaVariableCharacteristicsConstants[] characteristics)
        {
            this.Characteristics = characteristics;
        }

        public VaVariableCharacteristicsConstants[] Characteristics { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedDisplayFormatsAttribute : Attribute
    {
        public bool SupportsDisplayFormats { get; set; }
        public bool SupportsBin { get; set; }
        public bool SupportsDec { get; set; }
        public bool SupportsHex { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstrumentSupportsConvertedAttribute : Attribute
    {
        public bool SupportsConverted { get; set; }
        public bool SupportsConvertedForVerbalConversion { get; set; }
    }

    /// <summary>Help topic of a class or property.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class HelpIDAttribute : Attribute
    {
        public HelpIDAttribute(int helpId)
        {
            this.HelpId = helpId;
        }

        public int HelpId { get; }
    }

    /// <summary>Display name of a common instrument property; the key names a host resource, shown here as plain text.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InstrumentFundamentalsDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
    {
        public InstrumentFundamentalsDisplayNameAttribute(string key)
            : base(KeyText(key, "INSTRFUNDAMENTALS_DISPLAYNAME_"))
        {
        }

        /// <summary>"PREFIX_BACKGROUND_COLOR" gives "Background color".</summary>
        internal static string KeyText(string key, string prefix)
        {
            string text = (key ?? string.Empty).StartsWith(prefix) ? key.Substring(prefix.Length) : key ?? string.Empty;
            text = text.Replace('_', ' ').ToLowerInvariant();
            return text.Length > 0 ? char.ToUpperInvariant(text[0]) + text.Substring(1) : text;
        }
    }

    /// <summary>Description of a common instrument property; the key names a host resource, shown here as plain text.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InstrumentFundamentalsDescriptionAttribute : System.ComponentModel.DescriptionAttribute
    {
        public InstrumentFundamentalsDescriptionAttribute(string key)
            : base(InstrumentFundamentalsDisplayNameAttribute.KeyText(key, "INSTRFUNDAMENTALS_DESCRIPTION_"))
        {
        }
    }
}

namespace InstrumentFundamentals
{
    // The host's common instrument resources live here; the plotter imports the namespace only.
    internal static class InstrumentFundamentalsNamespace
    {
    }
}
