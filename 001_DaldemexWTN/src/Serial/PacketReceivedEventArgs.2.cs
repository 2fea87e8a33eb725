using System;

namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// Carries the decoded command of a received packet.
    /// </summary>
    public class PacketReceivedEventArgs : EventArgs
    {
        public CommandData commandData;

        public PacketReceivedEventArgs(CommandData commandData)
		{
            this.commandData = commandData;
		}
    }    
}
