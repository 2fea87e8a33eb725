/*
 * Supplies the encoding names offered in the property grid for CommunicationSettings.Encoding.
 * GetStandardValuesExclusive is not overridden, so the list is not exclusive and other names can
 * be typed.
 */
using System.ComponentModel;

namespace evdaro.Communication
{
    public class EncodingConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { "UTF8", "ASCII", "UTF32", "Unicode", "BigEndianUnicode","GB2312","ISO-8859-6","UTF-16LE" });
        }
    }
}
