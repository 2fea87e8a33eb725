using System;

namespace Daldemex.WTN.Slip
{
  /// <summary>
  /// Frames a payload between SOH and EOT and escapes SOH, EOT and DLE as DLE followed by a
  /// substitute byte, so a frame never holds a bare EOT before its end.
  /// </summary>
  public class DaldemexSLIPer
  {
    // Reserved character special meanings
    public const byte SOH = 0x01;

    // EndOfTransmission for Rs485
    public const byte EOT = 0x04;    // for Rs485
    public const byte DLE = 0x10;

    //For Rs485
    public const byte DLE_SOH = 0x81;
    public const byte DLE_EOT = 0x84;
    public const byte DLE_DLE = 0x90;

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

      // Only scans up to the byte before the last, since the last byte must be the closing EOT; a
      // later SOH moves the start so only the last frame's data is kept.
      for (int i = 0; i < count - 1; i++)
      {
        switch (data[i])
        {
          case SOH:
            // An SOH after data has been counted means a second frame started mid-packet, which is
            // rejected.
            if (dataLength != 0)
            {
              throw new IllegalSlipPacketException(data);
            }
            beginDataIndex = i + 1;
            dataLength = 0;
            break;

          case EOT:
            break;

          case DLE:
            break;

          default:
            dataLength++;
            break;

        }
      }

      // Throw if last character isn't EOT
      if (data[count - 1] != EOT)
      {
        throw new IllegalSlipPacketException(data);
      }

      // Create packet excluding control characters
      byte[] packet = new byte[count - 1 - beginDataIndex];
      int index = 0;
      for (int i = beginDataIndex; i < count - 1; i++)
      {
        // Check for DLE
        if (data[i] == DLE)
        {
          // Skips the DLE and decodes the next byte; a DLE right before the closing EOT would
          // consume the EOT itself as data.
          i++;
          switch (data[i])
          {
            case DLE_DLE:
              packet[index++] = DLE;
              break;
            case DLE_EOT:
              packet[index++] = EOT;
              break;
            case DLE_SOH:
              packet[index++] = SOH;
              break;
            // An unknown byte after DLE is kept as-is rather than rejected.
            default:
              packet[index++] = data[i];
              break;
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
    /// Add framing and escape reserved characters before sending
    /// </summary>
    public static byte[] Slip(byte[] data)
    {
      // Add space for control characters (start and end)
      int length = 2 + data.Length;

      // Add some more space in the packet for any character that needs escaping
      for (int i = 0; i < data.Length; i++)
      {
        switch (data[i])
        {
          case SOH:
          case EOT:
          case DLE:
            length++;
            break;
        }
      }

      byte[] packet = new byte[length];
      int index = 0;
      packet[index++] = SOH;
      for (int i = 0; i < data.Length; i++)
      {
        switch (data[i])
        {
          case EOT:
            packet[index++] = DLE;
            packet[index++] = DLE_EOT;
            break;
          case SOH:
            packet[index++] = DLE;
            packet[index++] = DLE_SOH;
            break;
          case DLE:
            packet[index++] = DLE;
            packet[index++] = DLE_DLE;
            break;
          default:
            packet[index++] = data[i];
            break;
        }
      }
      // Written by position rather than index so the frame always ends in EOT.
      packet[length - 1] = EOT;

      return packet;
    }

  }
}
