namespace IDCam.Library
{
    /// <inheritdoc />
    /// <summary>
    /// Class for Localization.
    /// </summary>
    class LocalizationHelper : evdaro.Localization.WpfLocalization
    {
        /// <inheritdoc />
        /// <summary>
        /// Gets the resource manager.
        /// </summary>
        /// <returns>ResourceManager.</returns>
        public override System.Resources.ResourceManager GetResourceManager()
        {
            // Points the shared localization base at this library's resource strings.
            return IDCam.Library.Localization.Strings.ResourceManager;
        }

        /// <summary>
        /// Gets the localized text for the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="args">The format arguments.</param>
        /// <returns>The localized text.</returns>
        public static string GetText(string key, params object[] args)
        {
            // Static shortcut for code that has no instance; args are passed on for formatting the
            // looked-up text.
            return evdaro.Localization.WpfLocalization.GetText(IDCam.Library.Localization.Strings.ResourceManager, key, args);
        }
    }
}
