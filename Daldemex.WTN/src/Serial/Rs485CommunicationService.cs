/*
 * Assembles received serial bytes into SOH…EOT frames in the base receive buffer. Each frame is
 * optionally unstuffed with DaldemexSLIPer, stamped with the elapsed time of a stopwatch started
 * at construction, and queued through AddReceivedPacket. Outgoing data is framed and DLE-escaped
 * by SendData, or queued as is by SendDataRaw.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using Daldemex.WTN.Slip;

namespace Daldemex.WTN.Serial
{
  /// <summary>
  /// Handles communication over serial line. Encapsulate, reformat data if needed.
  /// Sends and receives packages over serial line
  /// </summary>
  public class Rs485CommunicationService : SerialCommunicationService
  {
    public const int defaultReceiveBufferSize = 1024;
    public const int defaultSendDelayMs = 80;
    public const uint maxBlockSize = 16;
    /// <summary>
    /// Runs from construction onward, so a packet's RecvTime is measured from when this service was
    /// created.
    /// </summary>
    public Stopwatch Stopwatch { get; private set; }

    bool _unstuffIncomingPackets;


    /// <summary>
    /// Create SerialCommunicationService object. Need to set default parameters. Remaining parameters can be set by methods
    /// </summary>
    /// <param name="unstuffIncomingPackets">Remove framing and escaping from received packets</param>
    public Rs485CommunicationService(bool unstuffIncomingPackets, String port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = defaultReceiveBufferSize, int sendDelayMs = defaultSendDelayMs)
      : base(port, baudRate, parity, dataBits, stopBits, rtsCtsEnable, receiveBufferSize)
    {
      _unstuffIncomingPackets = unstuffIncomingPackets;
      SendDelayMs = (uint)sendDelayMs;

      Stopwatch = new Stopwatch();
      Stopwatch.Start();
    }

    /// <summary>
    /// A frame may span several reads, so _receiveBufferOffset carries over between calls.
    /// </summary>
    protected override void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      try
      {
        byte[] bytes = new byte[_serialPort.BytesToRead];
        _serialPort.Read(bytes, 0, bytes.Length);

        int i = 0;
        while (i < bytes.Length)
        {
          // When the buffer is full, writing wraps to index 0, so a frame longer than the buffer
          // (1024 bytes by default) overwrites its own start.
          if (_receiveBufferOffset >= _receiveBuffer.Length)
          {
            _receiveBufferOffset = 0;
          }

          switch (bytes[i])
          {
            // Any partial frame is discarded, so bytes before a start marker are dropped.
            case DaldemexSLIPer.SOH:
              // new start
              _receiveBufferOffset = 0;
              _receiveBuffer[_receiveBufferOffset++] = bytes[i];
              break;
            case DaldemexSLIPer.EOT:
              _receiveBuffer[_receiveBufferOffset++] = bytes[i];

              // Unwrap packet and copy to new packet
              SerialPacket packet = null;

              byte[] tempData = null;
              if (_unstuffIncomingPackets)
              {
                // An invalid frame raises IllegalSlipPacketException. The catch below then ends
                // processing of this read.
                tempData = DaldemexSLIPer.Unslip(_receiveBuffer, _receiveBufferOffset);
              }
              else
              {
                // In raw mode the packet keeps its SOH and EOT bytes.
                tempData = new byte[_receiveBufferOffset];
                Array.Copy(_receiveBuffer, 0, tempData, 0, tempData.Length);
              }
              packet = new SerialPacket(tempData, Stopwatch.Elapsed);

              // Add new packet to list
              AddReceivedPacket(packet);

              // Start over
              _receiveBufferOffset = 0;
              break;
            default:
              _receiveBuffer[_receiveBufferOffset++] = bytes[i];
              break;
          }

          i++;
        }
      }
      catch (Exception ex) {
        Console.WriteLine(ex.Message);
      }
    }

    public override void SendData(byte[] data)
    {
      // For example, {0x01, 0x41} becomes SOH, DLE, 0x81, 0x41, EOT, which is 5 bytes.
      byte[] stuffedData = DaldemexSLIPer.Slip(data);

      Console.WriteLine("Stuffed data size: {0}", stuffedData.Length);

      _dataToSend.Add(stuffedData);
    }

    /// <summary>
    /// Queues bytes unframed, so the caller supplies any SOH/EOT framing.
    /// </summary>
    public void SendDataRaw(byte[] data) {
      _dataToSend.Add(data);
    }
  }
}
