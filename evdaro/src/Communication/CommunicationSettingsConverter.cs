/*
 * Lets a property grid show CommunicationSettings as an expandable object whose collapsed text is
 * its ToString result, which is InfoString. ConvertTo handles only string targets for
 * CommunicationSettings values and passes every other case to ExpandableObjectConverter.
 * CanConvertTo also reports true when the target type is CommunicationSettings.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace evdaro.Communication
{
    public class CommunicationSettingsConverter:ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(CommunicationSettings))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is CommunicationSettings)
            {
                return ((CommunicationSettings)value).ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

    }
}
