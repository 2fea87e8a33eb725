namespace evdaro.Communication.Udp {
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;
	using System.Runtime.Serialization.Formatters.Binary;
	using evdaro.Assorted;

	public class UdpReceive {
		/// <summary>
		/// Network endpoint for received bytes. The default value is to a local endpoint.
		/// </summary>
		public EndPoint ReceivedRemoteEndpoint = new IPEndPoint(0, 0);

		protected ISynchronizeInvoke synchronizationObject;
		private Socket udp;

		/// <summary>
		/// Communication Settings
		/// </summary>
		private CommunicationSettings settings;

		/// <summary>
		/// Remote Network endpoint for sending bytes to
		/// </summary>
		private EndPoint host = new IPEndPoint(0, 0);

		/// <summary>
		/// Buffer holding received bytes for binary deserialization.
		/// </summary>
		private MemoryStream bufferLine = new MemoryStream();

		/// <summary>
		/// Data from Port
		/// </summary>
		private byte[] buffer = new byte[4096];

		/// <summary>
		/// For BinaryFormatter
		/// </summary>
		private BinaryFormatter binary = new BinaryFormatter { Binder = new ReceivedTypesBinder() };

		/// <summary>
		/// Constructor for UDP Receive.
		/// This class sends and receives bytes to a port and will raise an
		/// BytesReceived event when bytes have been received.
		/// </summary>
		/// <param name="synchronizationObject">User interface view to MarshalTo and Invoke events back into the user interface thread</param>
		/// <param name="settings">Communication Settings</param>
		public UdpReceive(ISynchronizeInvoke synchronizationObject, CommunicationSettings settings) {
			this.synchronizationObject = synchronizationObject;
			this.settings = settings;

			udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			udp.EnableBroadcast = true;
		}

		/// <summary>
		/// Broadcast on all nic interfaces for the port specified.
		/// </summary>
		/// <param name="bytes">Bytes to send</param>
		/// <param name="remotePort">Port to send to</param>
		public void Broadcast(byte[] bytes, int remotePort) {
			var nics = NetworkInterface.GetAllNetworkInterfaces();

			// Get each NIC
			foreach (NetworkInterface nic in nics) {

				// Ignore if NIC not up
				if (nic.OperationalStatus != OperationalStatus.Up) continue;

				// Get IP Information
				IPInterfaceProperties properties = nic.GetIPProperties();

				// Cycle through each IP information
				foreach (UnicastIPAddressInformation address in properties.UnicastAddresses) {

					// Only check for IPv4 Addresses
					if (address.Address.AddressFamily != AddressFamily.InterNetwork) continue;

					// IPv4 Mask of this address
					IPAddress mask = address.IPv4Mask;

					// If IPv4 Mask is null, we do not get an IPv4 address
					if (mask == null) continue;

					// Calculate Broadcast Address From The IPv4 Address And Mask
					IPAddress broadcast = UdpSend.GetBroadCastIp(address.Address, mask);

					// Send
					udp.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, new IPEndPoint(broadcast, remotePort), null, null);
				}
			}

		}

		/// <summary>
		/// Event raised when a Port Connection State has changed.
		/// </summary>
		public event EventHandler<PortConnectionStateChangedEventArgs> ConnectionStateChanged;

		/// <summary>
		/// Event raised when bytes have been received.
		/// </summary>
		public event EventHandler<BytesReceivedEventArgs> BytesReceived;

		/// <summary>
		/// Event raised when a line has been Sent.
		/// </summary>
		public event EventHandler<LineSentEventArgs> LineSent;

		/// <summary>
		/// Event raised when a debug message occurs.
		/// </summary>
		public event EventHandler<DebugOccuredEventArgs> DebugOccured;

		/// <summary>
		/// Event raised when an object is received.
		/// </summary>
		public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;

		/// <summary>
		/// Raise ConnectionStateChanged Event
		/// </summary>
		/// <param name="connectionState">Current connection state to be sent with ConnectionStateChanged event</param>
		protected void OnConnectionStateChanged(enumConnectionState connectionState) {
			Events.OnEvent(ConnectionStateChanged, this, new PortConnectionStateChangedEventArgs() {
				ConnectionState = connectionState
			}, synchronizationObject);
		}
		/// <summary>
		/// Raise LineSent Event
		/// </summary>
		/// <param name="line">Line that was sent</param>
		protected void OnLineSent(string line) {
			Events.OnEvent(LineSent, this, new LineSentEventArgs() {
				Line = line
			}, synchronizationObject);
		}
		/// <summary>
		/// Raise BytesReceived Event
		/// </summary>
		/// <param name="bytes">Bytes that were received</param>
		/// <param name="endpoint">Endpoint the bytes were received from</param>
		protected void OnBytesReceived(byte[] bytes, IPEndPoint endpoint) {
			Events.OnEvent(BytesReceived, this, new BytesReceivedEventArgs() {
				Bytes = bytes,
				UdpReceiverIpEndpoint = endpoint
			}, synchronizationObject);
		}
		/// <summary>
		/// Raise ObjectReceived Event
		/// </summary>
		/// <param name="obj">Object that was received</param>
		protected void OnObjectReceived(object obj) {
			Events.OnEvent(ObjectReceived, this, new ObjectReceivedEventArgs() {
				Object = obj,
				UdpRemoteSender = (IPEndPoint)ReceivedRemoteEndpoint
			}, synchronizationObject);
		}
		/// <summary>
		/// Raise DebugOccured Event
		/// </summary>
		/// <param name="debug">Debug message to be sent with DebugOccured event</param>
		protected void OnDebugOccured(string debug) {
			Events.OnEvent(DebugOccured, this, new DebugOccuredEventArgs() {
				Message = debug
			}, synchronizationObject);
		}

		/// <summary>
		/// Called when data has been received.
		/// </summary>
		/// <param name="ar">Async Result</param>
		private void ListenCompleted(IAsyncResult ar) {
			int bytesReceived = 0;
			Socket socket = (Socket)ar.AsyncState;

			// Get number of bytes received
			try {
				bytesReceived = socket.EndReceiveFrom(ar, ref ReceivedRemoteEndpoint);
			} catch (Exception e) {
				OnDebugOccured("EndReceiveFrom failed with exception: " + e.Message);
			}

			// Look only if something was received, and only if in only reporting correct sender
			IPEndPoint endpoint = (IPEndPoint)ReceivedRemoteEndpoint;
			if (bytesReceived > 0 && (settings.UdpReceiveSettings.RemoteHostOnly == "" || endpoint.Address.ToString() == settings.UdpReceiveSettings.RemoteHostOnly)) {
				// Binary Serialization
				if (settings.UseStreamSerialization) {
					BinaryListenCompleted(bytesReceived);
				} else {
					// Delineate bytes received
					int offset = 0;
					if (settings.UdpReceiveSettings.AppendLineEndOnNewPacket && settings.lineEndParsed.Length > 0) offset = 1;

					byte[] received = new byte[bytesReceived + offset];
					Buffer.BlockCopy(buffer, 0, received, 0, bytesReceived);

					// Replace last byte with end of line bytes
					if (settings.UdpReceiveSettings.AppendLineEndOnNewPacket && settings.lineEndParsed.Length > 0)
						received[received.Length - 1] = settings.encodingParsed.GetBytes(settings.lineEndParsed)[0];


					// Send All Bytes To Sender
					OnBytesReceived(received, endpoint);
				}
			}

			// Start query again
			try {
				socket.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref ReceivedRemoteEndpoint, ListenCompleted, socket);
			} catch (Exception) { }
		}

		/// <summary>
		/// Binary Serialize Received Bytes
		/// </summary>
		/// <param name="bytesReceived">Size of bytes stored in buffer</param>
		private void BinaryListenCompleted(int bytesReceived) {
			object obj = null;

			// Deserialize from stream
			try {
				// Stuff received bytes into Binary Stream
				bufferLine.Write(buffer, 0, bytesReceived);

				// Move position back for reading
				bufferLine.Position = 0;

				// Deserialize object
				obj = binary.Deserialize(bufferLine);
			} catch (Exception) { }

			// Raise Object Received Event if deserialization worked
			if (obj != null)
				OnObjectReceived(obj);

			// Clear bytes in buffer
			bufferLine.SetLength(0);
		}


		/// <summary>
		/// Send Bytes to host specified
		/// </summary>
		/// <param name="bytes">Bytes to send</param>
		public void Send(byte[] bytes) {
			try {
				udp.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, host, null, null);
			} catch (Exception e) {
				OnDebugOccured(e.Message);
			}
		}
		/// <summary>
		/// Send Bytes to host specified synchronously
		/// </summary>
		/// <param name="bytes">Bytes to send</param>
		/// <param name="host">Host to send bytes to</param>
		/// <param name="port">Port to send bytes to</param>
		public void SendSynchronous(byte[] bytes, string host, int port) {
			try {
				UdpSend.Send(bytes, host, port);
			} catch (Exception e) {
				OnDebugOccured(e.Message);
			}
		}

		/// <summary>
		/// Connect to remote host as specified in attributes
		/// </summary>
		public void Connect() {
			try {
				if (settings.UdpSendSettings.RemoteHost != "")
					host = new IPEndPoint(Array.Find(Dns.GetHostAddresses(settings.UdpSendSettings.RemoteHost), a => a.AddressFamily == AddressFamily.InterNetwork), settings.UdpSendSettings.RemotePort);
				else
					host = new IPEndPoint(IPAddress.Broadcast, settings.UdpSendSettings.RemotePort);

				// Bind to listening port
				udp.Bind(new IPEndPoint(IPAddress.Any, settings.UdpReceiveSettings.ListeningPort));

				// Start query for incoming data
				udp.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref ReceivedRemoteEndpoint, ListenCompleted, udp);

			} catch (Exception e) {
				OnDebugOccured("Could not bind socket with exception: " + e.Message);
			}

			OnConnectionStateChanged(udp.IsBound ? enumConnectionState.Established : enumConnectionState.Error);
		}
		/// <summary>
		/// Disconnect from host if connected
		/// </summary>
		public void Disconnect() {
			if (udp.IsBound) {
				try {
					udp.Close();
				} catch (Exception e) {
					OnDebugOccured("Could not disconnect socket with exception: " + e.Message);
				}

				// A new socket for the next Connect
				udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				udp.EnableBroadcast = true;
				OnConnectionStateChanged(enumConnectionState.Disconnected);
			}
		}

	}
}
