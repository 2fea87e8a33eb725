using System;
using System.ComponentModel;
using System.Globalization;

namespace evdaro.Settings
{
    /// <summary>
    /// Lets the property grid expand a T while showing its ToString text as the collapsed value.
    /// </summary>
    public class ExpandableConverter<T> : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(T))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
