/*
 * Base exception for a malformed command packet, carrying no message or data of its own.
 */
using System;

namespace Daldemex.WTN.Command
{
    public class InvalidCommandPacketException : ApplicationException
    {
        public InvalidCommandPacketException()
        {
        }
    }
}
