/*
 * The states a connection can report, from Disconnected through Established, or Error.
 */
namespace evdaro.Communication
{
    public enum enumConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Established,
        Error
    }
}
