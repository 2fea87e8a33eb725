using System;
using System.IO.Ports;
using System.Threading;
using Daldemex.WTN.Collections;
using static Daldemex.WTN.Utility.Log;

/// <summary>
/// Namespace for handling serial communication services.
/// </summary>
namespace Daldemex.WTN.Serial
{
	/// <summary>
	/// Represents a serial communication service.
	/// </summary>
	public abstract class SerialCommunicationService
	{
		/// <summary>
		/// Blocking queue for data to be sent.
		/// </summary>
		protected BlockingCollection<byte[]> _dataToSend;

		/// <summary>
		/// Blocking queue for received data.
		/// </summary>
		protected BlockingCollection<SerialPacket> _receivedPackets;

		/// <summary>
		/// Flag indicating whether the service is running.
		/// </summary>
		protected bool _isRunning;

		/// <summary>
		/// Thread for receiving data.
		/// </summary>
		private Thread _receiveThread;

		/// <summary>
		/// Thread for sending data.
		/// </summary>
		private Thread _sendThread;

		/// <summary>
		/// The serial port object.
		/// </summary>
		protected SerialPort _serialPort;

		/// <summary>
		/// The port name.
		/// </summary>
		protected string _port;

		/// <summary>
		/// The baud rate.
		/// </summary>
		protected int _baudRate;

		/// <summary>
		/// The parity setting.
		/// </summary>
		protected Parity _parity;

		/// <summary>
		/// The number of data bits.
		/// </summary>
		protected int _dataBits;

		/// <summary>
		/// The number of stop bits.
		/// </summary>
		protected StopBits _stopBits;

		/// <summary>
		/// Flag indicating whether RTS/CTS is enabled.
		/// </summary>
		protected bool _rtsCtsEnable;

		/// <summary>
		/// The receive buffer.
		/// </summary>
		protected byte[] _receiveBuffer;

		/// <summary>
		/// Offset within the receive buffer.
		/// </summary>
		protected int _receiveBufferOffset = 0;

		/// <summary>
		/// The SerialPort object.
		/// </summary>
		public SerialPort SerialPort
		{
			get { return _serialPort; }
		}

		/// <summary>
		/// The delay after sending in millisecond
		/// </summary>
		public uint SendDelayMs { get; set; }

		/// <summary>
		/// Initializes a new instance of the SerialCommunicationService class.
		/// </summary>
		/// <param name="port">The port name.</param>
		/// <param name="baudRate">The baud rate.</param>
		/// <param name="parity">The parity setting.</param>
		/// <param name="dataBits">The number of data bits.</param>
		/// <param name="stopBits">The number of stop bits.</param>
		/// <param name="rtsCtsEnable">Flag indicating whether RTS/CTS is enabled.</param>
		/// <param name="receiveBufferSize">The size of the receive buffer.</param>
		public SerialCommunicationService(string port, int baudRate, Parity parity, int dataBits, StopBits stopBits, bool rtsCtsEnable, int receiveBufferSize = 1024)
		{
			_port = port;
			_baudRate = baudRate;
			_parity = parity;
			_dataBits = dataBits;
			_stopBits = stopBits;
			_rtsCtsEnable = rtsCtsEnable;
			_receiveBuffer = new byte[receiveBufferSize];

			_receivedPackets = new BlockingCollection<SerialPacket>();
		}
		
		protected abstract void HandleSerialDataReceived(object sender, SerialDataReceivedEventArgs e);

		public abstract void SendData(byte[] data);
		/// <summary>
		/// Event raised when data is received.
		/// </summary>
		public event PacketReceivedEventHandler PacketReceivedEvent;

		public event SerialErrorReceivedEventHandler ErrorReceivedEvent;

		/// <summary>
		/// Indicates whether the service is running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				return _isRunning;
			}
		}

		private void PerformSendTask()
		{
			while (_isRunning && Thread.CurrentThread == _sendThread)
			{
				// Take blocks until an item is queued, so the loop only rechecks _isRunning after
				// each item; Stop queues a null item to wake this thread.
				var data = _dataToSend.Take();

				// A null item skips the write and pauses one second before the loop checks
				// _isRunning again.
				if (data != null)
				{
					try
					{
						// Write failures, including the 1000 ms write timeout set in Start, are
						// swallowed here so one bad write does not end the send loop.
						_serialPort.Write(data, 0, data.Length);
						
						// The pause follows every successful write, so with SendDelayMs of 50 ten
						// queued items take at least 500 ms to go out.
						if (SendDelayMs != 0)
							Thread.Sleep((int) SendDelayMs);
					}
					catch (Exception)
					{
					}
				}
				else
					Thread.Sleep(1000);
			}
		}

		private void PerformReceivedTask()
		{
			while (_isRunning && Thread.CurrentThread == _receiveThread)
			{
				try
				{
					// As in the send loop, this blocks until a packet arrives; Stop queues a null
					// packet so a stopped service's thread ends, and a thread of an earlier run
					// ends once a new Start has replaced it.
					var packetReceived = _receivedPackets.Take();

					if (packetReceived != null)
					{
						HandleBufferReceived(packetReceived);
					}
				}
				catch (Exception ex)
				{
					// Any exception thrown by a listener is logged here, so one failing handler
					// does not end the receive loop.
					DefaultLog.Error("SerialCommunicationService PacketReceivedEvent couldn't be firede, original message: " + ex.StackTrace);
				}
			}
		}

		/// <summary>
		/// Adds a packet to the received packets queue.
		/// </summary>
		/// <param name="packet">The packet to add.</param>
		protected void AddReceivedPacket(SerialPacket packet)
		{
			// Each added packet is raised to PacketReceivedEvent on the receive thread, not on the
			// port's event thread.
			_receivedPackets.Add(packet);
		}

		/// <summary>
		/// Handles the received packet event.
		/// </summary>
		/// <param name="packet">The received packet.</param>
		private void HandleBufferReceived(SerialPacket packet)
		{
			if (PacketReceivedEvent != null)
				PacketReceivedEvent(this, new PacketReceivedEventArgs(packet, this._serialPort));
		}

		/// <summary>
		/// Handles errors received event.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event arguments.</param>
		protected virtual void HandleErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			if (ErrorReceivedEvent != null)
				ErrorReceivedEvent(sender, e);
		}

		/// <summary>
		/// Starts the serial communication service.
		/// </summary>
		public void Start()
		{
			// A second call while running does nothing, so the port is not opened twice.
			if (!this._isRunning)
			{
				_serialPort = new SerialPort(_port, _baudRate, _parity, _dataBits, _stopBits);

				if (_rtsCtsEnable)
				{
					_serialPort.Handshake = Handshake.RequestToSend;
				}
				
				// No write timeout applies until the port is open; finite timeouts are set only
				// after Open succeeds.
				_serialPort.WriteTimeout = -1;
				// A fresh queue on every start means anything still queued from an earlier run is
				// not sent.
				_dataToSend = new BlockingCollection<byte[]>();

				try
				{
					_serialPort.Open();
					
					_serialPort.ReadTimeout = 1000;
					_serialPort.WriteTimeout = 1000;
					
					// Clear any stale data in the serial port buffer
					while (_serialPort.BytesToRead > 0)
					{
						// Bytes left in the driver buffer are read and dropped before DataReceived
						// is hooked, so the handlers never see data from before this start.
						_serialPort.ReadByte();
					}
					
					_serialPort.DataReceived += HandleSerialDataReceived;
					_serialPort.ErrorReceived += HandleErrorReceived;

					// The flag must be true before the threads start, since both loops exit at
					// once when they find it false.
					this._isRunning = true;

					_receiveThread = new Thread(PerformReceivedTask);
					_receiveThread.IsBackground = true;
					_receiveThread.Start();

					_sendThread = new Thread(PerformSendTask);
					_sendThread.IsBackground = true;
					_sendThread.Start();
				}
				catch (UnauthorizedAccessException uaex)
				{
					DefaultLog.Error("SerialCommunicationService", uaex);
					throw uaex;
				}
				catch (Exception ex)
				{
					DefaultLog.Error("SerialCommunicationService", ex);
					throw ex;
				}
			}
		}

		/// <summary>
		/// Stops the serial communication service.
		/// </summary>
		public void Stop()
		{
			// Clearing the flag lets each loop end after its current blocking Take returns,
			// which the null items below make happen now.
			this._isRunning = false;
			_dataToSend?.Add(null);
			_receivedPackets.Add(null);

			if (_serialPort != null)
			{
				try
				{
					// ErrorReceived stays attached here; the port is disposed right after, and a
					// new one is built on the next Start.
					_serialPort.DataReceived -= HandleSerialDataReceived;

					if (_serialPort.IsOpen)
						_serialPort.Close();

					_serialPort.Dispose();
				}
				catch
				{
				}
			}
		}
	}
}
