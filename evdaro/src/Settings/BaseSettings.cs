/*
 * Opens a modal property-grid window, titled as given, over a settings object.
 */
using evdaro.UserInterface;

namespace evdaro.Settings
{
    public static class BaseSettings
    {
        public static void ShowDialog(object settings, string title)
        {
            new EditSettings(title, settings).ShowDialog();
        }
    }
}
