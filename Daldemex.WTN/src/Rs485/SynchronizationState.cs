/*
 * Two byte values, locally and remotely, for a synchronization state.
 */
using Daldemex.WTN.Network;

namespace Daldemex.WTN.Rs485
{
    public enum SynchronizationState : byte
    {
        locally = 0x30, remotely = 0x31
    }
}
