using System;
using System.Resources;

namespace evdaro.Localization
{
    /// <summary>
    /// Base of an assembly's text table; GetText looks up a key in a resource manager.
    /// </summary>
    public abstract class WpfLocalization
    {
        public abstract ResourceManager GetResourceManager();

        /// <summary>
        /// A key with no entry gives a visible marker, a failing lookup an empty text; with
        /// arguments the text is a format.
        /// </summary>
        public static string GetText(ResourceManager resourceManager, string key, params object[] args)
        {
            string text;
            try
            {
                text = resourceManager.GetString(key);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            if (text == null)
                return "RESX ENTRY NOT LOCALIZED";
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
