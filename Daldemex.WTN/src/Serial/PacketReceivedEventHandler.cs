/*
 * Handler signature for events that pass a PacketReceivedEventArgs.
 */
namespace Daldemex.WTN.Serial
{
    public delegate void PacketReceivedEventHandler(object sender, PacketReceivedEventArgs args);
}
