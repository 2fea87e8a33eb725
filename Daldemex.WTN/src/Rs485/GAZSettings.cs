/*
 * Byte-valued enums for on/off, team, radio channel, RF power and serial baud rate settings, each
 * value being the byte itself.
 */
namespace Daldemex.WTN.Rs485
{
    public enum OnOff : byte
    {
        Off = 0x30,
        On = 0x31
    }

    /// <summary>
    /// Fifteen members; the values jump from 0x39 for Team9 to 0x41 for TeamA, so a byte from 0x3A
    /// to 0x40 casts to no named member.
    /// </summary>
    public enum Team : byte
    {
        Team1 = 0x31,
        Team2 = 0x32,
        Team3 = 0x33,
        Team4 = 0x34,
        Team5 = 0x35,
        Team6 = 0x36,
        Team7 = 0x37,
        Team8 = 0x38,
        Team9 = 0x39,
        TeamA = 0x41,
        TeamB = 0x42,
        TeamC = 0x43,
        TeamD = 0x44,
        TeamE = 0x45,
        TeamF = 0x46
    }

    public enum RadioChannel : byte
    {
        ChannelA = 0x41,
        ChannelB = 0x42,
        ChannelC = 0x43,
        ChannelD = 0x44,
        ChannelE = 0x45,
        ChannelF = 0x46,
        ChannelG = 0x47,
        ChannelH = 0x48,
        ChannelI = 0x49,
        ChannelJ = 0x4A,
        ChannelK = 0x4B,
        ChannelL = 0x4C,
        ChannelM = 0x4D,
        ChannelN = 0x4E,
        ChannelO = 0x4F,
        ChannelP = 0x50
    }

    public enum RFPower : byte
    {
        PowerLow = 0x30,
        Power10mW = 0x31,
        Power25mW = 0x32,
        Power50mW = 0x33,
        Power100mW = 0x34
    }

    public enum SerialBaudrate : byte
    {
        /// <summary>
        /// Off here is 0x30, while Baudrate.Off in ChannelSettings is 0x00, so values must not be
        /// carried between the two baud enums by a cast.
        /// </summary>
        Off = 0x30,
        B9600 = 0x31,
        B19200 = 0x32,
        B38400 = 0x33,
        B57600 = 0x34,
        B115200 = 0x35,
        B230400 = 0x36
    }
}
