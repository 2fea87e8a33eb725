using System;
using System.Windows.Markup;

namespace evdaro.Localization
{
    /// <summary>
    /// XAML markup extension that stands for a localized text; subclasses look the key up.
    /// </summary>
    public abstract class WpfLocalizationExtension : MarkupExtension
    {
        public string LocalizationKey { get; set; }

        protected WpfLocalizationExtension(string key)
        {
            LocalizationKey = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalizationKey;
        }
    }
}
