/*
 * Categories a log entry is written under, shown as Logging's type field.
 */
namespace evdaro.Logging
{
    public enum LogTypes
    {
        Debug,
        Information,
        Warning,
        Acquisition
    }
}
