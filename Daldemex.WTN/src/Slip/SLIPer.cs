using System;

namespace Daldemex.WTN.Slip
{
  /// <summary>
  /// SLIP style framing: the frame ends in END, and END and ESC inside data become ESC followed by
  /// ESC_END or ESC_ESC; there is no start byte.
  /// </summary>
  public class SLIPer
  {
    // Reserved character special meanings
    public const byte END = (byte)'\xC0';
    public const byte ESC = (byte)'\xDB';
    public const byte ESC_END = (byte)'\xDC';
    public const byte ESC_ESC = (byte)'\xDD';

    /// <summary>
    /// Strip data before use
    /// </summary>
    /// <param name="count">Number of bytes in data buffer (not the entire length) to un-slip</param>
    public static byte[] Unslip(byte[] data, int count)
    {
      if (count < 1 || count > data.Length)
      {
        throw new IllegalSlipPacketException(data);
      }

      int dataLength = 0;
      int beginDataIndex = 0;

      // An END before the last byte marks the end of an earlier frame, so decoding starts after
      // the last one found.
      for (int i = 0; i < count - 1; i++)
      {
        switch (data[i])
        {
          case END:
            beginDataIndex = i + 1;
            dataLength = 0;
            break;

          case ESC:
            break;

          default:
            dataLength++;
            break;

        }
      }

      // Throw if last character isn't END
      if (data[count - 1] != END)
      {
        throw new IllegalSlipPacketException(data);
      }

      // Create packet excluding control characters
      byte[] packet = new byte[count - 1 - beginDataIndex];
      int index = 0;
      for (int i = beginDataIndex; i < count - 1; i++)
      {
        // Check for ESC
        if (data[i] == ESC)
        {
          // Consumes the escape pair; an ESC directly before the final END would decode END as a
          // data byte.
          i++;
          if (data[i] == ESC_END)
          {
            packet[index++] = END;
          }
          else if (data[i] == ESC_ESC)
          {
            packet[index++] = ESC;
          }
          else
          {
            packet[index++] = data[i];
          }
        }
        else
        {
          packet[index++] = data[i];
        }
      }

      if (index != packet.Length)
      {
        Array.Resize(ref packet, index);
      }

      return packet;
    }

    /// <summary>
    /// Escape reserved characters and append END before sending
    /// </summary>
    public static byte[] Slip(byte[] data)
    {
      // Add some space for control characters
      int length = 1 + data.Length;

      // Add some more space in the packet for any character that needs escaping
      for (int i = 0; i < data.Length; i++)
      {
        if (data[i] == END || data[i] == ESC)
        {
          length++;
        }
      }

      byte[] packet = new byte[length];
      int index = 0;
      for (int i = 0; i < data.Length; i++)
      {
        switch (data[i])
        {
          case END:
            packet[index++] = ESC;
            packet[index++] = ESC_END;
            break;
          case ESC:
            packet[index++] = ESC;
            packet[index++] = ESC_ESC;
            break;
          default:
            packet[index++] = data[i];
            break;
        }
      }
      packet[length - 1] = END;

      return packet;
    }

  }
}
