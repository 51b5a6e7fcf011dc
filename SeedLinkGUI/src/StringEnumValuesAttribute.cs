using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.WinControls.UI;


namespace SeedLinkGUI
{

    [AttributeUsage(AttributeTargets.Property)]
    public class StringEnumValuesAttribute : Attribute
    {
        public Type EnumType { get; }

        public StringEnumValuesAttribute(Type enumType)
        {
            EnumType = enumType;
        }


    }

    /// <summary>
    /// Maps enum names to positions and positions to names. The static constructor runs once for
    /// each TEnum.
    /// </summary>
    public static class ListBoxHelper<TEnum> where TEnum : struct
    {
        private static readonly Dictionary<string, int> StringToIndex;
        private static readonly Dictionary<int, string> IndexToString;
        private static readonly string DefaultStringValue;

        static ListBoxHelper()
        {
            // The index is the position of the name, not the enum value, in both maps.
            StringToIndex = Enum.GetNames(typeof(TEnum))
                .Select((name, index) => new { name, index })
                .ToDictionary(x => x.name, x => x.index);

            IndexToString = Enum.GetNames(typeof(TEnum))
                .Select((name, index) => new { name, index })
                .ToDictionary(x => x.index, x => x.name);

            // The first field marked DefaultEnumValue is used. If none is marked this is null, and
            // GetDefaultIndex then throws because TryGetValue does not accept a null key.
            DefaultStringValue = typeof(TEnum).GetFields()
                .Where(f => f.GetCustomAttributes(typeof(DefaultEnumValueAttribute), false).Length > 0)
                .Select(f => f.Name)
                .FirstOrDefault();
        }

        /// <summary>
        /// Passing null throws instead of returning -1.
        /// </summary>
        public static int GetIndexFromString(string value)
        {
            return StringToIndex.TryGetValue(value, out int index) ? index : -1; // -1 means "not found"
        }

        public static string GetStringFromIndex(int index)
        {
            return IndexToString.TryGetValue(index, out string value) ? value : null;
        }

        public static string[] GetNames() => Enum.GetNames(typeof(TEnum));

        public static string GetDefaultStringValue()
        {
            return DefaultStringValue;
        }

        public static int GetDefaultIndex()
        {
            return GetIndexFromString(DefaultStringValue);
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings and undefined numbers, so "7" parses even if
        /// no member has the value 7.
        /// </summary>
        public static TEnum ParseEnumOrDefault(string input)
        {
            if (!typeof(TEnum).IsEnum)
                throw new ArgumentException("TEnum must be an enumerated type.");

            // Try to parse the input string to the enum
            if (Enum.TryParse(input, out TEnum result))
                return result;

            // Fallback to the default string value
            if (!string.IsNullOrEmpty(DefaultStringValue) && Enum.TryParse(DefaultStringValue, out TEnum defaultResult))
                return defaultResult;

            // Final fallback to `default(TEnum)`
            return default;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DefaultEnumValueAttribute : Attribute
    {

    }

    /// <summary>
    /// String converter for a string property that holds an enum name: its standard values are the
    /// names of the enum given by the property's StringEnumValuesAttribute, in declaration order.
    /// </summary>
    public class EnumStringConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context) => true;

        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Without the attribute there is no enum to list, so the list is empty.
            var attr = context?.PropertyDescriptor?.Attributes[typeof(StringEnumValuesAttribute)] as StringEnumValuesAttribute;
            return new StandardValuesCollection(attr != null ? Enum.GetNames(attr.EnumType) : new string[0]);
        }
    }

}
