/*
 * Two byte-sized flag sets of event kinds; each member is a single bit, so several can be combined
 * with |.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Flags]
    public enum EventMask1 : byte
    {
        NumberOfNeigborStateChanges = 0x01,
        GAZDataReceived = 0x02,
        SerialDataReceived = 0x04,
        ChannelDataReceived = 0x08,
        RfWriteMemoryReceived = 0x10,
        SyncChanged = 0x20,
        LQIRssiChanged = 0x40,
        TriggerOccurred = 0x80
    }

    /// <summary>
    /// Uses only the low four bits; bits 0x10–0x80 have no member.
    /// </summary>
    [Flags]
    public enum EventMask2 : byte
    {
        SettingsChanged = 0x01,
        RemotingCommandReceived = 0x02,
        MaintenanceCommandReceived = 0x04,
        OldVersionDetected = 0x08
    }
}
