/*
 * Holds one selectable UI language as a culture name plus a display label, and can build an
 * English fallback instance.
 */
using System.Windows;

namespace evdaro.Communication.Wpf
{
    public class Language
    {
        #region Public Properties

        public string Name { get; set; }
        public string FriendlyName { get; set; }

        #endregion

        #region Private Methods

        internal static Language GetInvariantLanguage()
        {
            var item = new Language() { Name = "en", FriendlyName = "English" };
            return item;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // Label first, then the code in brackets. For example, FriendlyName "Deutsch" with
            // Name "de" gives "Deutsch (de)".
            return FriendlyName + " (" + Name + ")";
        }

        #endregion

    }
}
