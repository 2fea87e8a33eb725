/*
 * Listens for TCP connections on a configured local port across all IPv4 addresses and keeps a
 * locked list of connected clients, relaying each client's received bytes, lines, objects and
 * debug messages through its own events, raised via the synchronizing object. Connect binds the
 * socket and starts an asynchronous accept loop; each successful accept arms the next one before
 * the new client is added. A client's state-change event removes it from the list and reports the
 * remaining count. Send broadcasts one buffer to a snapshot of the clients, and Disconnect closes
 * the listener and then each client.
 */
namespace evdaro.Communication {
    using evdaro.Assorted;
    using evdaro.Communication.Tcp;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Net.Sockets;

    internal class TcpServer {
        private Socket socket;
        private IPEndPoint localEndPoint;
        private ISynchronizeInvoke synchronizingObject;
        protected CommunicationSettings settings;
        public Communication communication;
        /// <summary>
        /// Describes the listening socket, not individual clients; SetConnectionState writes it
        /// before raising PortConnectionStateChanged, so handlers that read it see the new value.
        /// </summary>
        public enumConnectionState ConnectionState = enumConnectionState.Disconnected;
        /// <summary>
        /// Locked on itself because accept callbacks run on thread-pool threads while Send and
        /// ConnectedClients run on callers' threads; readers work from copies.
        /// </summary>
        private List<TcpServerClient> clients = new List<TcpServerClient>();

        public TcpServer(ISynchronizeInvoke synchronizingObject, CommunicationSettings settings, Communication communication) {
            this.synchronizingObject = synchronizingObject;
            this.settings = settings;
            this.communication = communication;
        }

        public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;

        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;

        public event EventHandler<LineReceivedEventArgs> LineReceived;

        public event EventHandler<LineSentEventArgs> LineSent;

        public event EventHandler<DebugOccuredEventArgs> DebugOccured;

        public event EventHandler<BytesReceivedEventArgs> BytesReceived;

        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;

        protected void SetConnectionState(enumConnectionState connectionState) {
            ConnectionState = connectionState;
            Events.OnEvent<PortConnectionStateChangedEventArgs>(PortConnectionStateChanged, this, new PortConnectionStateChangedEventArgs { ConnectionState = connectionState }, synchronizingObject);
        }

        /// <summary>
        /// EndAccept completes the pending accept and BeginAccept is issued at once so the listener
        /// keeps taking connections while this one is set up. Once Disconnect has closed the
        /// socket, EndAccept throws, which ends the loop and reports Disconnected. If EndAccept
        /// succeeded but BeginAccept threw, clientSocket is still set and the client is added
        /// anyway.
        /// </summary>
        private void AcceptCallback(IAsyncResult asyncResult) {
            Socket clientSocket = null;
            try {
                clientSocket = socket.EndAccept(asyncResult);
                socket.BeginAccept(new AsyncCallback(AcceptCallback), null);
            } catch (Exception exception) {
                OnDebug(q.wp(32261) + exception.Message, exception);
                SetConnectionState(enumConnectionState.Disconnected);
            }
            if (clientSocket != null) {
                AddClient(clientSocket);
            }
        }

        private void OnDebug(string message, Exception exception = null) {
            Events.OnEvent<DebugOccuredEventArgs>(DebugOccured, this, new DebugOccuredEventArgs { Message = message, Exception = exception }, synchronizingObject);
        }

        private void AddClient(Socket clientSocket) {
            // Turns off Nagle batching for each client, as Connect does for the listener.
            clientSocket.NoDelay = true;
            TcpServerClient client = new TcpServerClient(null, clientSocket, settings, communication);
            lock (clients) {
                clients.Add(client);
            }
            client.BytesReceived += new EventHandler<BytesReceivedEventArgs>(Client_BytesReceived);
            client.LineReceived += new EventHandler<LineReceivedEventArgs>(Client_LineReceived);
            client.ObjectReceived += new EventHandler<ObjectReceivedEventArgs>(Client_ObjectReceived);
            client.DebugOccured += new EventHandler<DebugOccuredEventArgs>(Client_DebugOccured);
            // Reading starts once the handlers above are attached; the client's own Connected state
            // is raised before RemoveClient listens for its state.
            client.Connect();
            client.ClientConnectionStateChanged += new EventHandler<ClientConnectionStateChangedEventArgs>(Client_ClientConnectionStateChanged);
            // The count comes from a snapshot taken after the add, so the first client to connect
            // reports 1.
            Events.OnEvent<ClientConnectionStateChangedEventArgs>(ClientConnectionStateChanged, this, new ClientConnectionStateChangedEventArgs { ConnectionState = enumConnectionState.Connected, Client = client, ConnectedClients = this.ConnectedClients.Count }, synchronizingObject);
        }

        private void Client_LineReceived(object sender, LineReceivedEventArgs e) {
            Events.OnEvent<LineReceivedEventArgs>(LineReceived, this, e, synchronizingObject);
        }

        private void Client_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e) {
            RemoveClient((TcpServerClient) sender, e);
        }

        private void Client_DebugOccured(object sender, DebugOccuredEventArgs e) {
            Events.OnEvent<DebugOccuredEventArgs>(DebugOccured, this, e, synchronizingObject);
        }

        private void Client_ObjectReceived(object sender, ObjectReceivedEventArgs e) {
            Events.OnEvent<ObjectReceivedEventArgs>(ObjectReceived, this, e, synchronizingObject);
        }

        private void Client_BytesReceived(object sender, BytesReceivedEventArgs e) {
            Events.OnEvent<BytesReceivedEventArgs>(BytesReceived, this, e, synchronizingObject);
        }

        /// <summary>
        /// Detaching with new delegate instances works because delegates compare equal by target
        /// and method. Detaching the state handler here also means a client reports its disconnect
        /// at most once.
        /// </summary>
        private void RemoveClient(TcpServerClient client, ClientConnectionStateChangedEventArgs e) {
            client.BytesReceived -= new EventHandler<BytesReceivedEventArgs>(Client_BytesReceived);
            client.LineReceived -= new EventHandler<LineReceivedEventArgs>(Client_LineReceived);
            client.ObjectReceived -= new EventHandler<ObjectReceivedEventArgs>(Client_ObjectReceived);
            client.DebugOccured -= new EventHandler<DebugOccuredEventArgs>(Client_DebugOccured);
            client.ClientConnectionStateChanged -= new EventHandler<ClientConnectionStateChangedEventArgs>(Client_ClientConnectionStateChanged);
            lock (clients) {
                clients.Remove(client);
            }
            // Overwrites the count in the client's own event arguments with the count after
            // removal; for example, with 3 clients and one dropping, handlers see 2.
            e.ConnectedClients = this.ConnectedClients.Count;
            Events.OnEvent<ClientConnectionStateChangedEventArgs>(ClientConnectionStateChanged, this, e, synchronizingObject);
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while the accept callback or RemoveClient
        /// changes the list.
        /// </summary>
        public List<TcpServerClient> ConnectedClients {
            get {
                List<TcpServerClient> list;
                lock (clients) {
                    list = new List<TcpServerClient>(clients);
                }
                return list;
            }
        }

        public void Send(byte[] buffer) {
            // A null buffer becomes an empty array, so each client still receives a Send call.
            if (buffer == null) {
                buffer = new byte[0];
            }
            List<TcpServerClient> list = null;
            // The sends happen outside the lock on a snapshot; a client added after the snapshot
            // misses this buffer.
            lock (clients) {
                list = new List<TcpServerClient>(clients);
            }
            foreach (TcpServerClient client in list) {
                client.Send(buffer);
            }
        }

        public virtual void Connect() {
            try {
                // Binds to every local IPv4 address on the configured port; Listen(5) sets the
                // backlog of pending connections.
                localEndPoint = new IPEndPoint(IPAddress.Any, settings.TcpServerSettings.LocalPort);
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Bind(localEndPoint);
                socket.Listen(5);
                socket.NoDelay = true;
                socket.DontFragment = true;
                socket.BeginAccept(new AsyncCallback(AcceptCallback), null);
                // Connected is reported only after bind, listen and the first BeginAccept succeed;
                // any failure there reports Disconnected instead.
                SetConnectionState(enumConnectionState.Connected);
            } catch (Exception exception) {
                OnDebug(q.wp(24853) + exception.Message, null);
                SetConnectionState(enumConnectionState.Disconnected);
            }
        }

        public virtual void Disconnect() {
            try {
                // Closing the listener first ends the pending accept, whose callback also reports
                // Disconnected.
                socket.Close();
                List<TcpServerClient> list = null;
                lock (clients) {
                    list = new List<TcpServerClient>(clients);
                }
                foreach (TcpServerClient client in list) {
                    // Each client is handled in its own try, so one failing client does not stop
                    // the others from being closed.
                    try {
                        client.Disconnect(false);
                        clients.Remove(client);
                        // RemoveClient replaces the 0 given here with the actual remaining count.
                        RemoveClient(client, new ClientConnectionStateChangedEventArgs { ConnectedClients = 0, Client = client, ConnectionState = enumConnectionState.Disconnected });
                    } catch (Exception) {
                    }
                }
            } catch (Exception exception) {
                OnDebug(q.wp(24847) + exception.Message, null);
            }
            // Raised even when closing the listener throws, so listeners always end up seeing
            // Disconnected.
            SetConnectionState(enumConnectionState.Disconnected);
        }
    }
}
