namespace IDCam.Library.Localization
{
    /// <inheritdoc />
    class LocalizationExtension : evdaro.Localization.WpfLocalizationExtension
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationExtension"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        public LocalizationExtension(string key)
            : base(key)
        {
        }

        /// <inheritdoc />
        /// <summary>
        /// Returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            // Returns the text once when the XAML is loaded, so a later language change does not
            // update the bound property.
            return evdaro.Localization.WpfLocalization.GetText(IDCam.Library.Localization.Strings.ResourceManager, base.LocalizationKey);
        }
    }
}
