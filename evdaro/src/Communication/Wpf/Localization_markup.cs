/*
 * Supplies localized Strings texts to XAML markup and to attributes on properties and enum
 * members. Every lookup goes through Localization.GetText, so a missing key shows its marker text.
 * The attributes resolve their text once, in their constructors, using the culture that is current
 * at that moment.
 */
using evdaro.Communication.Wpf;
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Markup;

namespace evdaro.Communication.Wpf
{
    public class LocalizationExtension : MarkupExtension
    {
        public string LocalizationKey { get; set; }

        public LocalizationExtension()
        {
            
        }

        public LocalizationExtension(string localizationkey)
        {
            LocalizationKey = localizationkey;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns a plain string resolved in the current culture, so the text does not follow
            // later language changes.
            return Localization.GetText(Strings.ResourceManager, LocalizationKey);
               
        }
    }

    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string descriptionKey)
        {
            // Appends "Description" to the given key. For example, "Port" looks up
            // "PortDescription".
            string descriptionResourceKey = descriptionKey + "Description";
            DescriptionValue = Localization.GetText(descriptionResourceKey);
        }
    }

    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string displayNameKey)
        {
            DisplayNameValue = Localization.GetText(displayNameKey);
        }
    }


    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedEnumDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedEnumDisplayNameAttribute(string displayNameKey)
        {
            DisplayNameValue = Localization.GetText(displayNameKey);
        }
    }
}
