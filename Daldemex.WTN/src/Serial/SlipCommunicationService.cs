using System;
using System.IO.Ports;
using Daldemex.WTN.Slip;

namespace Daldemex.WTN.Serial
{
  /// <summary>
  /// Handles communication over serial line using the SLIP protocol. Encapsulate, reformat data if needed.
  /// Sends and receives packages over serial line
  /// </summary>
  public class SlipCommunicationService : SerialCommunicationService
  {
    /// <summary>
    /// Create SerialCommunicationService object. Need to set default parameters. Remaining parameters can be set by methods
    /// </summary>
    public SlipCommunicationService(String port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = 1024)
      : base(port, baudRate, parity, dataBits, stopBits, rtsCtsEnable, receiveBufferSize)
    {
    }
    /// <summary>
    /// Each END closes a frame; SLIPer.Unslip is handed the buffer up to and including that END.
    /// </summary>
    protected override void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      byte[] bytes = new byte[_serialPort.BytesToRead];
      _serialPort.Read(bytes, 0, bytes.Length);

      int i = 0;
      while (i < bytes.Length)
      {
        if (_receiveBufferOffset >= _receiveBuffer.Length)
        {
          _receiveBufferOffset = 0;
        }
        _receiveBuffer[_receiveBufferOffset++] = bytes[i];

        if (bytes[i] == SLIPer.END)
        {
          // Unwrap packet and copy to new packet
          byte[] tempData = SLIPer.Unslip(_receiveBuffer, _receiveBufferOffset);
          SerialPacket packet = new SerialPacket(tempData);

          // Start over
          _receiveBufferOffset = 0;

          // Add new packet to list
          AddReceivedPacket(packet);
        }
        i++;
      }
    }

    public override void SendData(byte[] data)
    {
      byte[] stuffedData = SLIPer.Slip(data);

      _dataToSend.Add(stuffedData);
    }
  }
}
