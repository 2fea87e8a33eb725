/*
 * Carries either a raw serial packet with its port, or a parsed Rs485 command. Which members are
 * set depends on the constructor used.
 */
using System;
using System.IO.Ports;

namespace Daldemex.WTN.Serial
{
  public class PacketReceivedEventArgs : EventArgs
  {
    public SerialPacket Packet { get; private set; }
    public SerialPort Port { get; private set; }
    public Rs485.Rs485Command commandData;

    public PacketReceivedEventArgs(SerialPacket packet, SerialPort port)
      : base()
    {
      Packet = packet;
      Port = port;
    }

    public PacketReceivedEventArgs(Rs485.Rs485Command commandData)
    {
      this.commandData = commandData;
    }
  }
}
