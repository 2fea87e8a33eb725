/*
 * Marks a command packet rejected for its CRC; it can be caught as the general invalid-packet
 * exception.
 */
namespace Daldemex.WTN.Command
{
    public class InvalidCommandPacketCRCException : InvalidCommandPacketException
    {
        public InvalidCommandPacketCRCException()
            : base()
        {
        }
    }
}
