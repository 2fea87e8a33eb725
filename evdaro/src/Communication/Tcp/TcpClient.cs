/*
 * Keeps one TCP link using asynchronous socket calls. Connect starts a connect, and EndConnect
 * starts the receive loop. EndReceive hands each chunk on, either as raw bytes or as objects
 * deserialized through BufferProcessing. Any failure or closed connection goes to LinkLost, which
 * closes the socket and, unless the client is stopped, schedules a reconnect. The socket, the
 * retry timer and the stopped flag are shared between caller threads and callback threads and are
 * changed only under the sync lock. Events are raised outside that lock, through the
 * synchronization object.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using evdaro.Assorted;

namespace evdaro.Communication.Tcp
{
    /// <summary>
    /// Connects to RemoteHost:RemotePort and keeps the link: after a drop or a failed attempt it
    /// reports Disconnected and tries again every 2 s, until Disconnect(true). With no host or
    /// port it reports Disconnected and does not try.
    /// </summary>
    public class TcpClient
    {
        private const int RetryIntervalMs = 2000;

        protected ISynchronizeInvoke synchronizationObject;
        protected TcpClientSettings settings;
        private readonly bool useStreamSerialization;
        /// <summary>
        /// A single receive buffer serves every receive. Each socket has at most one receive
        /// pending, and a new one starts only after the previous chunk has been handled.
        /// </summary>
        private readonly BufferProcessing bufferProcessing = new BufferProcessing();
        /// <summary>
        /// Guards socket, retryTimer and stopped, which are touched by caller threads as well as by
        /// socket and timer callbacks.
        /// </summary>
        private readonly object sync = new object();
        private Socket socket;
        private Timer retryTimer;
        /// <summary>
        /// Stays true until Connect(true) runs, and becomes true again after Disconnect(true).
        /// While it is true, a reconnect started by the retry timer does nothing.
        /// </summary>
        private bool stopped = true;

        public enumConnectionState ConnectionState { get; private set; } = enumConnectionState.Disconnected;

        public event EventHandler<PortConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<DebugOccuredEventArgs> DebugOccured;
        public event EventHandler<BytesReceivedEventArgs> BytesReceived;
        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;

        public TcpClient(ISynchronizeInvoke synchronizationObject, TcpClientSettings settings, bool useStreamSerialization)
        {
            this.synchronizationObject = synchronizationObject;
            this.settings = settings;
            this.useStreamSerialization = useStreamSerialization;
        }

        private void SetConnectionState(enumConnectionState connectionState)
        {
            // The event is raised only on a real change, so repeated Disconnected reports during
            // retries produce a single event.
            if (ConnectionState == connectionState)
                return;
            ConnectionState = connectionState;
            Events.OnEvent(ConnectionStateChanged, this, new PortConnectionStateChangedEventArgs() { ConnectionState = connectionState }, synchronizationObject);
        }

        private void OnDebugOccured(string message, Exception exception)
        {
            Events.OnEvent(DebugOccured, this, new DebugOccuredEventArgs() { Message = message, Exception = exception }, synchronizationObject);
        }

        /// <summary>
        /// Connects anew; a reconnect (isNotReconnect false) does nothing once Disconnect(true) ran.
        /// </summary>
        public virtual void Connect(bool isNotReconnect)
        {
            // The new socket is kept in a local so that the connect can start outside the lock,
            // and later callbacks can compare it with the field to tell whether it is still
            // current.
            Socket s = null;
            lock (sync)
            {
                if (isNotReconnect)
                    stopped = false;
                else if (stopped)
                    return;
                // Closes any previous socket and cancels a pending retry, so only one attempt is
                // live at a time.
                CloseSocket();
                if (!string.IsNullOrEmpty(settings.RemoteHost) && settings.RemotePort != 0)
                    s = socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }
            // With no host or no port, the client reports Disconnected and schedules no retry.
            if (s == null)
            {
                SetConnectionState(enumConnectionState.Disconnected);
                return;
            }
            SetConnectionState(enumConnectionState.Connecting);
            try
            {
                // EndConnect runs on a pool thread and receives s as its state.
                s.BeginConnect(settings.RemoteHost, settings.RemotePort, EndConnect, s);
            }
            catch (Exception ex)
            {
                // A failure while starting the connect takes the same path as a failed connect, so
                // it is retried as well.
                LinkLost(s, ex);
            }
        }

        private void EndConnect(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            try
            {
                s.EndConnect(ar);
                // Small writes are sent at once instead of being held back to combine them.
                s.NoDelay = true;
                SocketExtensions.SetKeepAlive(s, settings.KeepAliveInterval, settings.KeepAliveFailureInterval);
                // The state becomes Connected before the first receive starts, so a handler of
                // this event can already call Send.
                SetConnectionState(enumConnectionState.Connected);
                s.BeginReceive(bufferProcessing.ReceiveBuffer, 0, bufferProcessing.ReceiveBuffer.Length, SocketFlags.None, EndReceive, s);
            }
            catch (Exception ex)
            {
                LinkLost(s, ex);
            }
        }

        private void EndReceive(IAsyncResult ar)
        {
            Socket s = (Socket)ar.AsyncState;
            int count = 0;
            try
            {
                // An exception here, for example on a socket that Disconnect has closed, leaves
                // count at 0 and is treated as a closed link.
                count = s.EndReceive(ar);
            }
            catch (Exception)
            {
            }
            // A zero-byte read means the peer closed the connection.
            if (count == 0)
            {
                LinkLost(s, null);
                return;
            }

            if (useStreamSerialization)
            {
                // Bytes of an object that is not yet complete stay in bufferProcessing and are
                // finished by later chunks, so one object may span several receives.
                foreach (object o in bufferProcessing.DeserializeStream(count))
                    Events.OnEvent(ObjectReceived, this, new ObjectReceivedEventArgs() { Object = o }, synchronizationObject);
            }
            else
            {
                byte[] bytes = new byte[count];
                // The bytes are copied because the next receive reuses the same buffer.
                Array.Copy(bufferProcessing.ReceiveBuffer, bytes, count);
                Events.OnEvent(BytesReceived, this, new BytesReceivedEventArgs() { Bytes = bytes }, synchronizationObject);
            }

            try
            {
                // The next receive starts only after the handlers above have returned, because
                // events are raised either directly or through Invoke, and both wait for the
                // handler.
                s.BeginReceive(bufferProcessing.ReceiveBuffer, 0, bufferProcessing.ReceiveBuffer.Length, SocketFlags.None, EndReceive, s);
            }
            catch (Exception ex)
            {
                LinkLost(s, ex);
            }
        }

        /// <summary>
        /// The link of socket s is gone: close it and try again later, unless it was replaced or
        /// stopped meanwhile.
        /// </summary>
        private void LinkLost(Socket s, Exception exception)
        {
            lock (sync)
            {
                // A callback from a socket that has already been replaced, or closed by
                // Disconnect, returns here. It neither closes the current socket nor schedules
                // another retry.
                if (s != socket)
                    return;
                CloseSocket();
                // Schedules one retry after 2 s. If that attempt fails, LinkLost schedules the
                // next, so attempts repeat every 2 s.
                if (!stopped)
                    retryTimer = new Timer(state => Connect(false), null, RetryIntervalMs, Timeout.Infinite);
            }
            // The exception is null when the peer closed the link normally, so only actual errors
            // reach DebugOccured.
            if (exception != null)
                OnDebugOccured("Exception when connecting to " + settings.ToShortString() + ": " + exception.Message, exception);
            SetConnectionState(enumConnectionState.Disconnected);
        }

        public virtual void Disconnect(bool isDisconnectNotReconnect)
        {
            lock (sync)
            {
                // With false, the socket closes but stopped keeps its value. No retry is
                // scheduled, and a later LinkLost for the closed socket returns early, so the link
                // stays down until Connect is called.
                if (isDisconnectNotReconnect)
                    stopped = true;
                CloseSocket();
            }
            SetConnectionState(enumConnectionState.Disconnected);
        }

        private void CloseSocket()
        {
            // Disposing the timer cancels a retry that has not fired yet.
            retryTimer?.Dispose();
            retryTimer = null;
            socket?.Close();
            socket = null;
        }

        public void Send(byte[] bytes)
        {
            // The field is read once, so a concurrent close cannot set it to null between the
            // check and the send. A send on a socket closed in the meantime ends in the catch.
            Socket s = socket;
            if (s == null || ConnectionState != enumConnectionState.Connected)
                return;
            try
            {
                // No completion callback is given, so only errors raised while starting the send
                // reach DebugOccured.
                s.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, null, null);
            }
            catch (Exception ex)
            {
                OnDebugOccured("Exception on sending: " + ex.Message, ex);
            }
        }

        public void SendSynchronous(byte[] bytes)
        {
            Socket s = socket;
            if (s == null || ConnectionState != enumConnectionState.Connected)
                return;
            try
            {
                // Blocks until the socket has taken the bytes; errors go to DebugOccured and are
                // not rethrown.
                s.Send(bytes);
            }
            catch (Exception ex)
            {
                OnDebugOccured("Exception on sending: " + ex.Message, ex);
            }
        }
    }
}
