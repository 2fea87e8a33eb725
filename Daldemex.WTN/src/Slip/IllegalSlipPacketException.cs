using System;

namespace Daldemex.WTN.Slip
{
  /// <summary>
  /// Thrown for framing errors; Packet holds the whole buffer given to Unslip, not only the faulty
  /// frame.
  /// </summary>
  public class IllegalSlipPacketException : ApplicationException
  {
    public byte[] Packet { get; private set; }

    //Illegal slip data (e.g. END found in middle of packet)
    public IllegalSlipPacketException(byte[] packet)
    {
      Packet = packet;
    }
  }
}
