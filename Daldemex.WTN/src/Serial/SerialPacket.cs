/*
 * Holds one frame's bytes, plus its receive time when given. Otherwise RecvTime stays zero.
 */
using System;

namespace Daldemex.WTN.Serial
{
  public class SerialPacket
  {
    public byte[] Data { get; set; }
    public TimeSpan RecvTime { get; set; }

    public SerialPacket(byte[] data, TimeSpan recvTime)
      : this(data)
    {
      RecvTime = recvTime;
    }

    public SerialPacket(byte[] data)
    {
      Data = data;
    }
  }
}
