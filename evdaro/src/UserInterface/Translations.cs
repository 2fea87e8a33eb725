namespace evdaro.UserInterface
{
    /// <summary>
    /// The texts are their own English keys; no other language table exists.
    /// </summary>
    public static class Translations
    {
        public static string Translate(string text)
        {
            return text;
        }
    }
}
