/*
 * Sends UDP datagrams either to one resolved remote endpoint or, in broadcast mode, to the subnet
 * broadcast address of every active IPv4 interface. Connect resolves the configured host and binds
 * the socket. Send uses the endpoint that Connect stored, or works out broadcast addresses anew on
 * each call. Disconnect closes the socket and replaces it so Connect can run again. State changes
 * and errors are raised through Events.OnEvent with the supplied synchronization object, while the
 * static Send overloads ignore instance state and use a fresh UdpClient per call.
 */
using System;
using evdaro.Assorted;
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace evdaro.Communication.Udp
{
	public class UdpSend
	{
		protected ISynchronizeInvoke synchronizationObject;

		/// <summary>
		/// Replaced in Disconnect because a closed Socket cannot be bound again.
		/// </summary>
		private Socket socket;
		/// <summary>
		/// Set only by Connect and read only by the non-broadcast branch of Send.
		/// </summary>
		private EndPoint remoteEndPoint;

		public event EventHandler<PortConnectionStateChangedEventArgs> ConnectionStateChanged;

		public event EventHandler<DebugOccuredEventArgs> DebugOccured;

		private CommunicationSettings settings;

		public UdpSend(ISynchronizeInvoke synchronizationObject, CommunicationSettings settings)
		{
			this.synchronizationObject = synchronizationObject;
			this.settings = settings;
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// Broadcast must be enabled for the per-interface mode, which sends to subnet
			// broadcast addresses.
			socket.EnableBroadcast = true;
		}
		#region Events
		protected void OnConnectionStateChanged(enumConnectionState connectionState)
		{
			Events.OnEvent(this.ConnectionStateChanged, this, new PortConnectionStateChangedEventArgs() { ConnectionState = connectionState }, this.synchronizationObject);
		}

		protected void OnDebugOccured(string debug)
		{
			Events.OnEvent(this.DebugOccured, this, new DebugOccuredEventArgs() { Message = debug }, this.synchronizationObject);
		}
		#endregion
		
        public void Send(byte[] bytes)
		{

			// In this mode the endpoint from Connect is ignored, and one datagram goes to each
			// qualifying address at RemotePort.
			if (settings.UdpSendSettings.BroadcastOnAllPortsSeperately)
			{
				foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (ni.OperationalStatus != OperationalStatus.Up)
						continue;

					IPInterfaceProperties properties = ni.GetIPProperties();
					
					foreach (UnicastIPAddressInformation unicastAddress in  properties.UnicastAddresses) {

						IPAddress ipAddress = unicastAddress.Address;

						// Only IPv4 addresses with a known mask are used, since GetBroadCastIp
						// combines the two byte by byte.
						if (ipAddress.AddressFamily != (System.Net.Sockets.AddressFamily.InterNetwork))
							continue;
					
						IPAddress subnetMask = unicastAddress.IPv4Mask;

						if (subnetMask == null)
							continue;

						IPAddress insterAddress = GetBroadCastIp(ipAddress, subnetMask);

						// The send starts asynchronously with no callback, so completion and send
						// errors are not observed here.
						this.socket.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, new IPEndPoint(insterAddress, settings.UdpSendSettings.RemotePort), null, null);
					}
				}
			}
			else
				this.socket.BeginSendTo(bytes, 0, bytes.Length, SocketFlags.None, this.remoteEndPoint, null, null);
		}

		internal static IPAddress GetBroadCastIp(IPAddress address, IPAddress subnetMask)
		{

			var ipAdressBytes = address.GetAddressBytes();
			var subnetMaskBytes = subnetMask.GetAddressBytes();

			
			var broadcastAddress = new byte[ipAdressBytes.Length];

			for (int i = 0; i < broadcastAddress.Length; i++) {
				broadcastAddress [i] = (byte)(ipAdressBytes [i] | (subnetMaskBytes [i] ^ 255));
			}

			return new IPAddress (broadcastAddress);
		}
		#region Control
		public void Connect()
		{
			try
			{
                if (!string.IsNullOrEmpty(settings.UdpSendSettings.RemoteHost))
                {
	                // Of the resolved addresses, only the first IPv4 one is taken, matching the
	                // InterNetwork socket.
	                IPAddress[] addresses = Dns.GetHostAddresses(settings.UdpSendSettings.RemoteHost);
	                this.remoteEndPoint = new IPEndPoint(Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork), settings.UdpSendSettings.RemotePort);
                }
                else
	                this.remoteEndPoint =
		                new IPEndPoint(IPAddress.Loopback, settings.UdpSendSettings.RemotePort);

				// Port 0 lets the OS pick the local port.
				this.socket.Bind(new IPEndPoint(IPAddress.Any, 0));
			}
			catch (Exception e)
			{
				this.OnDebugOccured("Error Binding socket: " + e.Message);
			}
				// If DNS resolution throws, Bind is skipped, so IsBound stays false and
				// Disconnected is reported.
				if (this.socket.IsBound)
					this.OnConnectionStateChanged(enumConnectionState.Connected);
				else
					this.OnConnectionStateChanged(enumConnectionState.Disconnected);

		}

		public void Disconnect()
		{
			// Does nothing, and raises no event, when the socket was never bound.
			if (this.socket.IsBound)
			{
				try
				{
					this.socket.Close();
				}
				catch (Exception e)
				{
					OnDebugOccured("Error Closing Terminal: " + e.Message);
				}
				// A new socket for the next Connect
				this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// The replacement needs broadcast enabled again, as in the constructor.
				this.socket.EnableBroadcast = true;
				this.OnConnectionStateChanged(enumConnectionState.Disconnected);
			}
        }
		#endregion
		#region Static Sends
		private static BinaryFormatter binaryFormatter = new BinaryFormatter();
		public static void Send(object obj, string host, int port) 
		{
			MemoryStream ms = new MemoryStream();
			byte[] bytes = new byte[0];
			
			try
			{
				// The delimiter is appended after the serialized object; if serialization throws,
				// nothing is sent.
				binaryFormatter.Serialize(ms,obj);
				ms.Write(Communication.Delimiter,0,Communication.Delimiter.Length);
				bytes = ms.ToArray();
				ms.SetLength(0);
			}
			catch (Exception) { return; }

            // A new client is created on each call, and the send is not awaited.
            UdpClient c = new UdpClient() { EnableBroadcast = true };
            c.BeginSend(bytes, bytes.Length, host,port,null,null);
		}

		public static void Send(byte[] bytes, string host, int port)
		{
			// The bytes are sent as given, with no delimiter appended.
			var c = new UdpClient() { EnableBroadcast = true };
            

			c.BeginSend(bytes, bytes.Length, host, port,null,null);
        }
        #endregion
    }
}
