/*
 * Alive-message record whose ModuleState byte at offset 1 packs three flags into bits 0–2, with
 * byte 2 holding the assigned socket number; the setters write straight into the base buffer.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class SocketModeData : AliveMessageItemType
    {
        public enum Index
        {
            ModuleState = 1,
            AssignedSocketNumber = 2
        }

        #region Constructors

        public SocketModeData(byte[] data)
            : base(data)
        {
        }

        #endregion

        #region Public methods

        public bool SocketEnumerationActive
        {
            get { return Convert.ToBoolean(_data[(int)Index.ModuleState] & 0x01); }
            // Clears bit 0 and ORs in the 1 or 0 from Convert.ToByte, leaving bits 1–7 alone; the
            // other two flag setters do the same at bits 1 and 2.
            set { _data[(int)Index.ModuleState] = (byte)((_data[(int)Index.ModuleState] & ~0x01) | Convert.ToByte(value)); }
        }

        public bool SocketEnumerationRequested
        {
            get { return (_data[(int) Index.ModuleState] & 0x02) == 0x02; }
            set { _data[(int) Index.ModuleState] = (byte) ((_data[(int) Index.ModuleState] & ~0x02) | (Convert.ToByte(value) << 1)); }
        }

        public bool IsMaster
        {
            get { return (_data[(int) Index.ModuleState] & 0x04) == 0x04; }
            // For example, ModuleState 0x05 set to false becomes 0x01.
            set { _data[(int) Index.ModuleState] = (byte) ((_data[(int) Index.ModuleState] & ~0x04) | (Convert.ToByte(value) << 2)); }
        }

        public byte AssignedSocketNumber
        {
            get { return _data[(int) Index.AssignedSocketNumber]; }
            set { _data[(int) Index.AssignedSocketNumber] = value; }
        }

        #endregion
    }
}
