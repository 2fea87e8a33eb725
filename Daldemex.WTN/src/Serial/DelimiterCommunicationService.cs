using System;
using System.IO.Ports;

namespace Daldemex.WTN.Serial
{
  /// <summary>
  /// Sends and receives packages over serial line, split at a delimiter byte
  /// </summary>
  public class DelimiterCommunicationService : SerialCommunicationService
  {
    private byte _delimiter;

    /// <summary>
    /// Create SerialCommunicationService object. Need to set default parameters. Remaining parameters can be set by methods
    /// </summary>
    /// <param name="delimiter">Byte that ends each received packet</param>
    public DelimiterCommunicationService(byte delimiter, String port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = 1024)
      : base(port, baudRate, parity, dataBits, stopBits, rtsCtsEnable, receiveBufferSize)
    {
      _delimiter = delimiter;
    }


    protected override void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      byte[] bytes = new byte[_serialPort.BytesToRead];
      _serialPort.Read(bytes, 0, bytes.Length);

      int i = 0;
      while (i < bytes.Length)
      {
        // On overflow the buffer restarts at zero, so a packet longer than the buffer loses its
        // first bytes.
        if (_receiveBufferOffset >= _receiveBuffer.Length)
        {
          _receiveBufferOffset = 0;
        }
        _receiveBuffer[_receiveBufferOffset++] = bytes[i];

        // The delimiter is kept as the last byte of the packet handed on; no unescaping is done
        // here.
        if(bytes[i] == _delimiter)
        {
          byte[] tempData = new byte[_receiveBufferOffset];
          Array.Copy(_receiveBuffer, 0, tempData, 0, _receiveBufferOffset);
          SerialPacket packet = new SerialPacket(tempData);

          _receiveBufferOffset = 0;
          AddReceivedPacket(packet);
        }
        i++;
      }
    }

    /// <summary>
    /// Sent as given, with no framing added; the caller must include the delimiter.
    /// </summary>
    public override void SendData(byte[] data)
    {
      _dataToSend.Add(data);
    }
  }
}
