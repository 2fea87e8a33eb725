/*
 * Converts enum values to their DisplayNameAttribute text and back again. ConvertTo stores each
 * label it produces in a static cache that every instance and enum type shares. The cache key is
 * the enum's full type name plus the label. ConvertFrom looks the label up in that cache, so a
 * label parses back only after ConvertTo has produced it; any other input goes to the base
 * EnumConverter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using evdaro.Communication.Wpf;

namespace evdaro.Communication.Wpf
{
    public class LocalizableEnumDisplayNameTypeConverter : EnumConverter
    {
        public LocalizableEnumDisplayNameTypeConverter(Type type) : base(type) { }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // GetField looks up the declared member by name. For a combined flags value or
                    // an undefined number, ToString gives no member name, so fi is null and the
                    // method returns empty text.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        DisplayNameAttribute[] attributes = (DisplayNameAttribute[])fi.GetCustomAttributes(typeof(DisplayNameAttribute), false);
                        // Uses the member name when the field has no attribute or its display name
                        // is empty.
                        string resultName = (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].DisplayName)) ? attributes[0].DisplayName : value.ToString();
                        // Storing the label here lets ConvertFrom map it back to the same enum
                        // value later.
                        _enumCache[value.GetType().FullName + resultName] = value;
                        return resultName;
                    }
                }
                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value != null)
            {
                if (_enumCache.ContainsKey(EnumType.FullName + value.ToString()))
                {
                    return _enumCache[EnumType.FullName + value.ToString()];
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
        private static Dictionary<string, object> _enumCache = new Dictionary<string, object>();

    }

}
