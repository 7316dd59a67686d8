using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using torneTec.Common.Automation.Enums;
using torneTec.Common.PropertyGrid;

namespace torneTec.Visualization.Instruments
{
    /// <summary>
    /// This class translates the enumeration TicFormatConstants into a textual representation.
    /// </summary>
    public class TicFormatTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of
        /// this converter, using the specified context.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Strings are accepted so that the names picked in the drop-down can be turned back
            // into enum values.
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }


        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(TicFormatConstants))
                return true;

            return base.CanConvertTo(context, destinationType);
        }


        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s != null)
            {
                // GetMembers returns every public member of the enum type, not only its values, so
                // each member is filtered by the LocalizableEnumDescription attribute below.
                MemberInfo[] members = typeof(TicFormatConstants).GetMembers();
                if (members != null && members.Length >= 1)
                {
                    foreach (MemberInfo mi in members)
                    {
                        LocalizableEnumDescription enumDescriptionAttribute = Attribute.GetCustomAttribute(mi, typeof(LocalizableEnumDescription)) as LocalizableEnumDescription;
                        // The match is an exact, case-sensitive comparison with the display name,
                        // so text typed in a different case or with extra spaces falls through to
                        // the base converter.
                        if (enumDescriptionAttribute != null && enumDescriptionAttribute.DisplayName == s)
                        {
                            // Member name found by display text; Enum.Parse maps it back to the
                            // value, so the lookup depends on display names being unique, and the
                            // first match wins.
                            return Enum.Parse(typeof(TicFormatConstants), mi.Name);
                        }
                    }
                }
            }
            // Strings without a matching display name, and non-string input, go to the base
            // TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }


        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                string strRet = string.Empty;
                // The enum value's ToString gives its member name, which GetMember looks up to
                // reach its attributes.
                MemberInfo[] members = typeof(TicFormatConstants).GetMember(value.ToString());
                if (members != null && members.Length >= 1)
                {
                    LocalizableEnumDescription enumDescriptionAttribute = Attribute.GetCustomAttribute(members[0], typeof(LocalizableEnumDescription)) as LocalizableEnumDescription;
                    // A member found without the attribute leaves the result as an empty string
                    // rather than falling back to the member name.
                    if (enumDescriptionAttribute != null)
                    {
                        strRet = enumDescriptionAttribute.DisplayName;
                    }
                }
                else
                {
                    // Reached only when no member matches the text, for example a numeric value
                    // that is not a defined enum member.
                    strRet = base.ConvertTo(context, culture, value, destinationType)?.ToStringOverride();
                }
                return strRet;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }


        /// <summary>
        /// Retrieves a collection containing a set of standard values for the data type this validator is designed for.
        /// This method is used for editors which enabling the selection from a list.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // get a list of all possible enumerations, except TicFormatNone
            var tics = from TicFormatConstants t in Enum.GetValues(typeof(TicFormatConstants))
                           where t != TicFormatConstants.TicFormatNone
                           select t;

            // convert the enumeration to strings
            var ticStrings = tics.Select(tic => ConvertTo(tic, typeof(string))).ToList();

            // Return only the converted TicFormatConstants, do not allow to enter any arbitrary values
            return new StandardValuesCollection(ticStrings);
        }

        /// <summary>
        /// In this method it is defined whether the values returned from GetStandardValues are an exclusive list.
        /// If the method returns true, the editor will only allow selection from the standard values list, if it
        /// returns false, the user can enter any arbitrary value, which might be invalid.
        /// </summary>
        /// <returns>Return always true to allow only selections from the standard values</returns>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Only the listed names may be chosen, because free text that matches no display name
            // cannot be converted.
            return true;
        }


        /// <summary>
        /// Gets a value indicating whether this converter supports a standard set of values that can be picked from a list.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;
    }
}
