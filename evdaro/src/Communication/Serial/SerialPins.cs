/*
 * The serial control lines whose changes are reported in pin-changed events.
 */
namespace evdaro.Communication.Serial
{
    public enum SerialPins
    {
        CarrierDetected,
        ClearToSend,
        DatasetReady,
        DataTerminalReady
    }
}
