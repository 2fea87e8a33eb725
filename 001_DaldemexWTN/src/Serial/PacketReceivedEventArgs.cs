using System;
using System.IO.Ports;

namespace Daldemex.WTN.Serial
{
  /// <summary>
  /// Port is the port the packet arrived on, for handlers serving several ports.
  /// </summary>
  public class PacketReceivedEventArgs : EventArgs
  {
    public SerialPacket Packet { get; private set; }
    public SerialPort Port { get; private set; }

    public PacketReceivedEventArgs(SerialPacket packet, SerialPort port)
      : base()
    {
      Packet = packet;
      Port = port;
    }
  }
}
