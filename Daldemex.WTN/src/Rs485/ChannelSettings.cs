/*
 * Byte-valued enums for channel baud rate, edge mode and edge type, each value being the byte
 * itself.
 */
namespace Daldemex.WTN.Rs485
{
    [System.Serializable]
    public enum Baudrate : byte
    {
        /// <summary>
        /// Off is 0x00, unlike the other rates, which run consecutively from 0x31.
        /// </summary>
        Off = 0x00,
        Baud2400 = 0x31,
        Baud4800 = 0x32,
        Baud9600 = 0x33,
        Baud19200 = 0x34,
        Baud38400 = 0x35,
        Baud57600 = 0x36,
        Baud115200 = 0x37
    }

    [System.Serializable]
    public enum EdgeMode : byte
    {
        OneEdgeMode = 0x31,
        TwoEdgesMode = 0x32
    }

    [System.Serializable]
    public enum EdgeType : byte
    {
        FallingEdge = 0,
        RisingEdge = 1
    }
}
