using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Diagnostics;
using System.IO;
using evdaro.Assorted;
using evdaro.Communication.Serial;
using evdaro.Communication.Udp;
using evdaro.Communication.Packets;
using evdaro.Communication.Broadcast;
using evdaro.Communication.BroadcastTcp;
using System.Threading;
using evdaro.Communication.Tcp;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using evdaro.Communication.Wpf;
using evdaro.Logging;
using System.ComponentModel;


namespace evdaro.Communication
{
    /// <summary>
    /// Main class for communication.
    /// </summary>
    public class Communication : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The stream communication delimiter.
        /// </summary>
        public static byte[] Delimiter = new byte[8] { 1, 1, 2, 2, 3, 3, 0, 0 };

        /// <summary>
        /// For serial communication.
        /// </summary>
        internal SerialPort SerialPort = null;

        /// <summary>
        /// For udp receiving communication.
        /// </summary>
        UdpReceive UdpReceiver = null;

        /// <summary>
        /// For udp sending communication.
        /// </summary>
        UdpSend UdpSender = null;

        /// <summary>
        /// For Tcp Client communication.
        /// </summary>
        TcpClient TcpClient = null;

        /// <summary>
        /// For Tcp Server communication.
        /// </summary>
        TcpServer TcpServer = null;

        /// <summary>
        /// For Broadcast Server communication.
        /// </summary>
        BroadcastServer BroadcastServer = null;

        /// <summary>
        /// For Broadcast Client communication.
        /// </summary>
        BroadcastClient BroadcastClient = null;

        /// <summary>
        /// Serializer object.
        /// </summary>
        internal BinaryFormatter Serializer = new BinaryFormatter();

        /// <summary>
        /// Buffer stream for serialization.
        /// </summary>
        private MemoryStream Stream;

        /// <summary>
        /// Determines if the port has been connecte.
        /// </summary>
        private enumConnectionState connectionState = enumConnectionState.Disconnected;
        /// <summary>
        /// To track the duration of pings.
        /// </summary>
        Stopwatch Timer = new Stopwatch();

        /// <summary>
        /// Text buffer.
        /// </summary>
        protected string buffer = "";

        /// <summary>
        /// Bytes received that do not yet form a complete line.
        /// </summary>
        protected byte[] byteBuffer = new byte[0];

        /// <summary>
        /// Thread sending continuous pings.
        /// </summary>
        Thread pingThread;

        #endregion

        #region Fields

        /// <summary>
        /// Triggered when the port connection state changes.
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;
        /// <summary>
        /// Triggered when the client connection state changes.
        /// </summary>
        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;
        /// <summary>
        /// Triggered when a line is received.
        /// </summary>
        public event EventHandler<LineReceivedEventArgs> LineReceived;
        /// <summary>
        /// Triggered when a  line is sent.
        /// </summary>
        public event EventHandler<LineSentEventArgs> LineSent;
        /// <summary>
        /// Triggered when bytes are received.
        /// </summary>
        public event EventHandler<BytesReceivedEventArgs> BytesReceived;
        /// <summary>
        /// Triggered when a debug message occurs.
        /// </summary>
        public event EventHandler<DebugOccuredEventArgs> Debug;
        /// <summary>
        /// Triggered when an object is received.
        /// </summary>
        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;
        /// <summary>
        /// Triggered when a broadcast server is detected.
        /// </summary>
        public event EventHandler<BroadcastAdvertisementReceivedEventArgs> BroadcastAdvertisementReceived;
        /// <summary>
        /// The object for creating thread safe invoke calls.
        /// </summary>
        public ISynchronizeInvoke synchronizationObject;

        /// <summary>
        /// Helper for processing any arbitrary buffers according to the serialization system.
        /// Creates objects from the given buffers.
        /// </summary>
        BufferProcessing BufferProcessing = new BufferProcessing();

        #endregion

        #region Events

        /// <summary>
        /// Triggered when the Serial pin changes.
        /// </summary>
        public event EventHandler<SerialPinChangedEventArgs> SerialPinChanged;
        /// <summary>
        /// Raised when the Serialport pin changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            evdaro.Assorted.Events.OnEvent(SerialPinChanged, this, e, synchronizationObject);
        }

        /// <summary>
        /// Triggered when a port connection state changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            e.Port = this;

            // For UI handling
            evdaro.Assorted.Events.OnEvent(PortConnectionStateChanged, this, e, synchronizationObject);
        }
        /// <summary>
        /// Triggered when a client connection state changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            e.Port = this;

            // For UI handling
            evdaro.Assorted.Events.OnEvent(ClientConnectionStateChanged, this, e, synchronizationObject);
        }
        /// <summary>
        /// Invokes the LineReceived event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            evdaro.Assorted.Events.OnEvent(LineReceived, this, e, synchronizationObject);
        }
        /// <summary>
        /// Invokes the BytesReceived event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnBytesReceived(object sender, BytesReceivedEventArgs e)
        {
            evdaro.Assorted.Events.OnEvent(BytesReceived, this, e, synchronizationObject);
        }
        /// <summary>
        /// Invokes the ObjectReceived event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            evdaro.Assorted.Events.OnEvent(ObjectReceived, this, e, synchronizationObject);
        }
        /// <summary>
        /// Invokes the LineSent event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnLineSent(object sender, LineSentEventArgs e)
        {
            evdaro.Assorted.Events.OnEvent(LineSent, this, e, synchronizationObject);
        }
        /// <summary>
        /// Invokes the Debug event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		protected virtual void OnDebug(object sender, DebugOccuredEventArgs e)
        {
            evdaro.Assorted.Events.OnEvent(Debug, this, e, synchronizationObject);
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public Communication(CommunicationSettings settings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="synchronizationObject">Required to make invocations thread-safe</param>
        public Communication(ISynchronizeInvoke synchronizationObject, CommunicationSettings settings):this(settings)
        {
            this.synchronizationObject = synchronizationObject;
        }

        /// <summary>
        /// Connection state for the main communication module.
        /// </summary>
        public enumConnectionState ConnectionState
        {
            get
            {
                return connectionState;
            }

            internal set
            {
                connectionState = value;
                                
                OnPropertyChanged("ConnectionState");
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("IsConnecting");
                OnPropertyChanged("IsDisconnected");
            }
        }

        /// <summary>
        /// Returns true if the device is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return ConnectionState == enumConnectionState.Connected;
            }
        }

        /// <summary>
        /// Returns true if the device is connecting.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                return ConnectionState == enumConnectionState.Connecting;
            }
        }

        /// <summary>
        /// Return true if the port is closed.
        /// </summary>
        public bool IsDisconnected
        {
            get
            {
                return ConnectionState == enumConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Communication settings.
        /// </summary>
        protected CommunicationSettings settings = new CommunicationSettings();
        /// <summary>
        /// Serial port settings.
        /// </summary>
        public CommunicationSettings Settings
        {
            get
            {
                return this.settings;
            }

            set
            {
                settings = value;
                ApplySettings();
            }
        }

        /// <summary>
        /// Applies settings.
        /// </summary>
        public virtual void ApplySettings()
        {
            bool wasConnected = false;

            if (ConnectionState != enumConnectionState.Disconnected)
            {
                wasConnected = true;
                Disconnect();
            }

            switch (settings.Encoding)
            {
                case "Ascii":
                    settings.encodingParsed = Encoding.ASCII;
                    break;
                case "Default":
                    settings.encodingParsed = Encoding.Default;
                    break;
                case "UTF-16LE":
                    settings.encodingParsed = Encoding.Unicode;
                    break;
                case "UTF-16BE":
                    settings.encodingParsed = Encoding.BigEndianUnicode;
                    break;
                case "UTF-32":
                    settings.encodingParsed = Encoding.UTF32;
                    break;
                case "UTF-8":
                    settings.encodingParsed = Encoding.UTF8;
                    break;
                case "UTF-7":
                    settings.encodingParsed = Encoding.UTF7;
                    break;
                default:
                    try
                    {
                        settings.encodingParsed = Encoding.GetEncoding(settings.Encoding);
                    }
                    catch (Exception)
                    {
                        settings.encodingParsed = Encoding.UTF8;
                    }
                    break;
            }

            settings.lineByteBegins = settings.LineBeginDelimiter.Select(p => (byte)p).ToArray();
            settings.lineByteEnds = settings.LineEndDelimiter.Select(p => (byte)p).ToArray();

            settings.lineBeginParsed = new string(settings.lineByteBegins.Select(p => (char)p).ToArray());
            settings.lineEndParsed = new string(settings.lineByteEnds.Select(p => (char)p).ToArray());

            if (wasConnected)
                Connect();
        }

        /// <summary>
        /// Opens the port and begins listening for incoming data.
        /// </summary>
        public virtual void Connect()
        {
            this.Disconnect();

            if (!settings.Enabled)
                return;

            if (Settings.UseStreamSerialization)
                Stream = new MemoryStream(1000);
            else
                Stream = null;

            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    SerialPort = new Serial.SerialPort(null, settings);
                    SerialPort.ConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    SerialPort.BytesReceived += SerialPort_BytesReceived;
                    SerialPort.DebugOccured += SerialPort_DebugOccured;
                    SerialPort.LineSent += SerialPort_LineSent;
                    SerialPort.ObjectReceived += SerialPort_ObjectReceived;
                    SerialPort.PinChanged += SerialPort_PinChanged;
                    SerialPort.Connect();
                    break;
                case CommunicationSettings.enumLayer.UdpReceiver:
                    UdpReceiver = new UdpReceive(null, settings);
                    UdpReceiver.ConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    UdpReceiver.LineSent += SerialPort_LineSent;
                    UdpReceiver.BytesReceived += SerialPort_BytesReceived;
                    UdpReceiver.DebugOccured += SerialPort_DebugOccured;
                    UdpReceiver.ObjectReceived += SerialPort_ObjectReceived;
                    UdpReceiver.Connect();
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    UdpSender = new UdpSend(null, settings);
                    UdpSender.ConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    UdpSender.DebugOccured += SerialPort_DebugOccured;
                    UdpSender.Connect();
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                    TcpClient = new TcpClient(null, settings.TcpClientSettings, settings.UseStreamSerialization);
                    TcpClient.ConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    TcpClient.DebugOccured += SerialPort_DebugOccured;
                    TcpClient.BytesReceived += SerialPort_BytesReceived;
                    TcpClient.ObjectReceived += SerialPort_ObjectReceived;
                    TcpClient.Connect(true);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                    TcpServer = new TcpServer(null, settings, this);
                    TcpServer.PortConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    TcpServer.ClientConnectionStateChanged += SerialPort_ClientConnectionStateChanged;
                    TcpServer.DebugOccured += SerialPort_DebugOccured;
                    TcpServer.LineSent += SerialPort_LineSent;
                    TcpServer.LineReceived += SerialPort_LineReceived;
                    TcpServer.BytesReceived += SerialPort_BytesReceived;
                    TcpServer.ObjectReceived += SerialPort_ObjectReceived;
                    TcpServer.Connect();
                    break;
                case CommunicationSettings.enumLayer.BroadcastServer:
                    BroadcastServer = new BroadcastServer(null, settings);
                    BroadcastServer.PortConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    BroadcastServer.ClientConnectionStateChanged += SerialPort_ClientConnectionStateChanged;
                    BroadcastServer.DebugOccured += SerialPort_DebugOccured;
                    BroadcastServer.LineSent += SerialPort_LineSent;
                    BroadcastServer.BytesReceived += SerialPort_BytesReceived;
                    BroadcastServer.ObjectReceived += SerialPort_ObjectReceived;
                    BroadcastServer.Connect();
                    break;
                case CommunicationSettings.enumLayer.BroadcastClient:
                    BroadcastClient = new BroadcastClient(synchronizationObject, settings.BroadcastClientSettings);
                    BroadcastClient.ConnectionStateChanged += SerialPort_ConnectionStateChanged;
                    BroadcastClient.DebugOccured += SerialPort_DebugOccured;
                    BroadcastClient.BytesReceived += SerialPort_BytesReceived;
                    BroadcastClient.ObjectReceived += SerialPort_ObjectReceived;
                    BroadcastClient.BroadcastAdvertisementReceived += BroadcastClient_BroadcastAdvertisementReceived;
                    BroadcastClient.Connect(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes the port.
        /// </summary>
		public virtual void Disconnect()
        {
            if (this.SerialPort != null)
            {
                this.SerialPort.Disconnect();
                this.SerialPort.ConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.SerialPort.BytesReceived -= SerialPort_BytesReceived;
                this.SerialPort.DebugOccured -= SerialPort_DebugOccured;
                this.SerialPort.LineSent -= SerialPort_LineSent;
                this.SerialPort.ObjectReceived -= SerialPort_ObjectReceived;
                this.SerialPort.PinChanged -= SerialPort_PinChanged;
                this.SerialPort = null;
            }

            if (this.UdpReceiver != null)
            {
                this.UdpReceiver.Disconnect();
                this.UdpReceiver.ConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.UdpReceiver.LineSent -= SerialPort_LineSent;
                this.UdpReceiver.BytesReceived -= SerialPort_BytesReceived;
                this.UdpReceiver.DebugOccured -= SerialPort_DebugOccured;
                this.UdpReceiver.ObjectReceived -= SerialPort_ObjectReceived;
                this.UdpReceiver = null;
            }

            if (this.UdpSender != null)
            {
                this.UdpSender.Disconnect();
                this.UdpSender.ConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.UdpSender.DebugOccured -= SerialPort_DebugOccured;
                this.UdpSender = null;
            }

            if (this.TcpClient != null)
            {
                this.TcpClient.Disconnect(true);
                this.TcpClient.ConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.TcpClient.BytesReceived -= SerialPort_BytesReceived;
                this.TcpClient.DebugOccured -= SerialPort_DebugOccured;
                this.TcpClient.ObjectReceived -= SerialPort_ObjectReceived;
                this.TcpClient = null;
            }

            if (this.TcpServer != null)
            {
                this.TcpServer.Disconnect();
                this.TcpServer.PortConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.TcpServer.ClientConnectionStateChanged -= SerialPort_ClientConnectionStateChanged;
                this.TcpServer.LineSent -= SerialPort_LineSent;
                this.TcpServer.BytesReceived -= SerialPort_BytesReceived;
                this.TcpServer.LineReceived -= SerialPort_LineReceived;
                this.TcpServer.DebugOccured -= SerialPort_DebugOccured;
                this.TcpServer.ObjectReceived -= SerialPort_ObjectReceived;
                this.TcpServer = null;
            }

            if (this.BroadcastServer != null)
            {
                this.BroadcastServer.Disconnect();
                this.BroadcastServer.PortConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.BroadcastServer.DebugOccured -= SerialPort_DebugOccured;
                this.BroadcastServer.LineSent -= SerialPort_LineSent;
                this.BroadcastServer.BytesReceived -= SerialPort_BytesReceived;
                this.BroadcastServer.ObjectReceived -= SerialPort_ObjectReceived;
                this.BroadcastServer = null;
            }

            if (this.BroadcastClient != null)
            {
                this.BroadcastClient.Disconnect(true);
                this.BroadcastClient.ConnectionStateChanged -= SerialPort_ConnectionStateChanged;
                this.BroadcastClient.DebugOccured -= SerialPort_DebugOccured;
                this.BroadcastClient.BytesReceived -= SerialPort_BytesReceived;
                this.BroadcastClient.ObjectReceived -= SerialPort_ObjectReceived;
                this.BroadcastClient.BroadcastAdvertisementReceived -= BroadcastClient_BroadcastAdvertisementReceived;
                this.BroadcastClient = null;
            }

            if (Settings.UseStreamSerialization)
            {
                if (Stream != null)
                {
                    Stream.Close();
                    Stream = null;
                }
            }
        }

        /// <summary>
        /// Helper method. Equivalent to Disconnect() and Connect();
        /// </summary>
        public void Reconnect()
        {
            this.Disconnect();
            this.Connect();
        }

        /// <summary>
        /// Sets the value of a Serial pin if Serial communication.
        /// </summary>
        /// <param name="pin"></param>
        public void SetSerialPin(SerialPins pin, bool isSet)
        {
            if(this.SerialPort != null)
                this.SerialPort.Set(pin, isSet);            
        }

        /// <summary>
        /// Handles communication managers events about objects received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            // For user
            this.OnObjectReceived(this, e);
        }

        /// <summary>
        /// Handles communication managers events about connection state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // Tracks the ConnectionState property
            this.ConnectionState = e.ConnectionState;
           
            // For main communication UI
            this.OnPortConnectionStateChanged(this, e);
        }
        /// <summary>
        /// Handles tcp server client events about connection state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            // For main communication UI
            this.OnClientConnectionStateChanged(this, e);
        }
        /// <summary>
        /// Handles communication managers events about bytes received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_BytesReceived(object sender, BytesReceivedEventArgs e)
        {
            // When using the communication serialization system
            if (Settings.UseStreamSerialization)
            {
                // When streaming is used
                if (this.Stream != null)
                {
                    // Process [all] objects in the received buffer
                    BufferProcessing.ReceiveBuffer = e.Bytes;
                    foreach (var obj in BufferProcessing.GetAllObjects(e.Bytes.Length))
                    {
                        this.OnObjectReceived(this, new ObjectReceivedEventArgs() { Object = obj });
                    }
                    return;
                }
            }

            // When streaming is not used, the data is passed on as raw bytes
            this.OnBytesReceived(this, new BytesReceivedEventArgs() { Bytes = e.Bytes });

            // When we need to process lines
            // Full serialisation send provides all object endings appropriately
            if (!(sender is TcpServer))
            {
                ProcessLines(sender, e.Bytes);
            }
        }

        /// <summary>
        /// Processes lines from a buffer.
        /// </summary>
        /// <param name="e"></param>
        void ProcessLines(object sender, byte[] bytes)
        {
            if (settings.LineEndDelimiter.Length == 0)
                return;

            // Join buffer with previously received bytes
            this.byteBuffer = ArrayExtensions.ConcatArrays(byteBuffer, bytes);

            // Find non overlapping indexes of the delimiter
            int[] indexes = byteBuffer.Locate(this.settings.lineByteEnds);
            int lastIndex = -1;
            // Read lines until no index can be found
            for (int i = 0; i < indexes.Length; i++)
            {
                // Start of the line
                int currentStart = 0;

                // Need to offset to have the correct start of the line
                if (lastIndex >= 0)
                    currentStart = lastIndex + settings.LineEndDelimiter.Length;

                // Extract line
                int currentEnd = indexes[i];
                byte[] lineBytes = new byte[currentEnd - currentStart];
                Buffer.BlockCopy(byteBuffer, currentStart, lineBytes, 0, lineBytes.Length);

                // Invoke
                string line = settings.encodingParsed.GetString(lineBytes);
                OnLineReceived(this, new LineReceivedEventArgs() { Line = line, Bytes = lineBytes });

                lastIndex = currentEnd;
            }

            // If delimiter found, update buffer, if not, received bytes are incomplete. Wait until the end of the line
            if (lastIndex >= 0)
            {
                // Discard extracted line from buffer
                byteBuffer = this.byteBuffer.GetElementsFromEnd(lastIndex + this.settings.LineEndDelimiter.Length);
            }
        }

        /// <summary>
        /// Handles communication managers events about debugging infos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_DebugOccured(object sender, DebugOccuredEventArgs e)
        {
            // Debug message
             this.OnDebug(sender, e);
        }
        /// <summary>
        /// Handles communication managers events about lines received.
        /// Handles tcp server events about lines received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            // For user
            this.OnLineReceived(this, e);
        }
        /// <summary>
        /// Handles communication managers events about lines sent.
        /// Handles tcp server events about lines sent.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPort_LineSent(object sender, LineSentEventArgs e)
        {
            // For user
            this.OnLineSent(this, e);
        }
        /// <summary>
        /// Handles broadcast clientevents about advertisements received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BroadcastClient_BroadcastAdvertisementReceived(object sender, BroadcastAdvertisementReceivedEventArgs e)
        {
            // For UI
            evdaro.Assorted.Events.OnEvent(BroadcastAdvertisementReceived, this, e, synchronizationObject);
        }
        #region Send methods

        /// <summary>
        /// Sends an object.
        /// </summary>
        /// <param name="obj"></param>
        public virtual void Send(object obj)
        {
            if (this.settings.UseStreamSerialization)
            {
                if (ConnectionState != enumConnectionState.Connected)
                    return;

                // Object serialized will contain possibly removed delimiters in parts inside
                byte[] objBytes = new byte[0];
                // The stream is shared by every thread that sends, the ping thread among them
                lock (this.Serializer)
                {
                    try
                    {
                        // We append the object to be sent
                        this.Serializer.Serialize(this.Stream, obj);
                        this.Stream.Write(Delimiter, 0, Delimiter.Length);
                        objBytes = this.Stream.ToArray();

                        // Make sure to reset the stream property
                        this.Stream.SetLength(0);
                    }
                    catch (Exception e)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();

                        this.Stream.SetLength(0);
                        this.OnDebug(this, new DebugOccuredEventArgs() { Message = "Error when attempting to serialize: " + e.Message, Exception = e });
                        return;
                    }
                }

                #region Processing to send
                switch (settings.Layer)
                {
                    case CommunicationSettings.enumLayer.Serial:
                        if (this.SerialPort != null)
                            this.SerialPort.Send(objBytes);
                        break;
                    case CommunicationSettings.enumLayer.UdpReceiver:
                        // Do not do anything
                        break;
                    case CommunicationSettings.enumLayer.UdpSender:
                        if (this.UdpSender != null)
                            this.UdpSender.Send(objBytes);
                        break;
                    case CommunicationSettings.enumLayer.TcpClient:
                        if (this.TcpClient != null)
                            this.TcpClient.Send(objBytes);
                        break;
                    case CommunicationSettings.enumLayer.TcpServer:
                        if (this.TcpServer != null)
                            this.TcpServer.Send(objBytes);
                        break;
                    case CommunicationSettings.enumLayer.BroadcastClient:
                        if (this.BroadcastClient != null)
                            this.BroadcastClient.Send(objBytes);
                        break;
                    case CommunicationSettings.enumLayer.BroadcastServer:
                        if (this.BroadcastServer != null)
                            this.BroadcastServer.Send(objBytes);
                        break;

                    default:
                        break;
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns the string that would be sent for this line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public string GetEncapsulatedLine(string message)
        {
            return settings.lineBeginParsed + message + settings.lineEndParsed;
        }

        /// <summary>
        /// Sends a line
        /// </summary>
        /// <param name="line"></param>
        public virtual void SendEncapsulated(string message)
        {
            SendPlain(this.GetEncapsulatedLine(message));
        }

        /// <summary>
        /// Sends a line
        /// </summary>
        /// <param name="line"></param>
        public virtual void SendEncapsulatedSynchronous(string message)
        {
            if (ConnectionState != enumConnectionState.Connected)
                return;

            byte[] buffer = settings.encodingParsed.GetBytes(settings.lineBeginParsed + message + settings.lineEndParsed);

            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    if (this.SerialPort != null)
                        this.SerialPort.SendSynchronous(buffer);
                    break;
                case CommunicationSettings.enumLayer.UdpReceiver:
                    // Do not do anything
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    if (this.UdpSender != null)
                        this.UdpSender.Send(buffer);
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                    if (this.TcpClient != null)
                        this.TcpClient.SendSynchronous(buffer);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                    // Do not do anything
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends a message synchronously.
        /// </summary>
        /// <param name="message"></param>
        public virtual void SendPlainSynchronous(string message)
        {
            if (ConnectionState != enumConnectionState.Connected)
                return;

            byte[] buffer = settings.encodingParsed.GetBytes(message);

            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    if (this.SerialPort != null)
                        this.SerialPort.SendSynchronous(buffer);
                    break;
                case CommunicationSettings.enumLayer.UdpReceiver:
                    // Do not do anything
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    if (this.UdpSender != null)
                        this.UdpSender.Send(buffer);
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                    if (this.TcpClient != null)
                        this.TcpClient.SendSynchronous(buffer);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                    // Do not do anything
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends a line
        /// </summary>
        /// <param name="line"></param>
        public virtual void SendPlain(string line)
        {
            if (ConnectionState != enumConnectionState.Connected)
                return;

            byte[] buffer = settings.encodingParsed.GetBytes(line);

            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    if (this.SerialPort != null)
                        this.SerialPort.Send(buffer);
                    break;
                case CommunicationSettings.enumLayer.UdpReceiver:
                    if (this.UdpReceiver != null)
                        this.UdpReceiver.Send(buffer);
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    if (this.UdpSender != null)
                        this.UdpSender.Send(buffer);
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                    if (this.TcpClient != null)
                        this.TcpClient.Send(buffer);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                    if (this.TcpServer != null)
                        this.TcpServer.Send(buffer);
                    break;
                default:
                    break;
            }

            evdaro.Assorted.Events.OnEvent(LineSent, this, new LineSentEventArgs() { Line = line }, synchronizationObject);
        }

        /// <summary>
        /// Sends a byte array.
        /// </summary>
        /// <param name="bytes"></param>
        public virtual void SendBytes(byte[] bytes, string udpReceiverRemoteHostToSendTo = null)
        {
            if (ConnectionState != enumConnectionState.Connected)
                return;

            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    if (this.SerialPort != null)
                        this.SerialPort.Send(bytes);
                    break;
                case CommunicationSettings.enumLayer.UdpReceiver:
                    if (this.UdpReceiver != null)
                        this.UdpReceiver.SendSynchronous(bytes, udpReceiverRemoteHostToSendTo ?? this.Settings.UdpReceiveSettings.RemoteHostOnly, this.settings.UdpReceiveSettings.ListeningPort);
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    if (this.UdpSender != null)
                        this.UdpSender.Send(bytes);
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                    if (this.TcpClient != null)
                        this.TcpClient.Send(bytes);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                    if (this.TcpServer != null)
                        this.TcpServer.Send(bytes);
                    break;
                default:
                    break;
            }

            evdaro.Assorted.Events.OnEvent(LineSent, this, new LineSentEventArgs() { Line = Encoding.UTF8.GetString(bytes) }, synchronizationObject);
        }

        /// <summary>
        /// Sends part of a byte array.
        /// </summary>
        /// <param name="bytes"></param>
        public void SendBytes(byte[] bytes, int index, int length)
        {
            if (ConnectionState != enumConnectionState.Connected)
                return;

            byte[] toSend = new byte[length];
            Array.Copy(bytes, index, toSend, 0, length);

            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.Serial:
                    if (this.SerialPort != null)
                        this.SerialPort.Send(toSend);
                    break;
                case CommunicationSettings.enumLayer.UdpSender:
                    if (this.UdpSender != null)
                        this.UdpSender.Send(toSend);
                    break;
                case CommunicationSettings.enumLayer.TcpClient:
                    if (this.TcpClient != null)
                        this.TcpClient.Send(toSend);
                    break;
                case CommunicationSettings.enumLayer.TcpServer:
                    if (this.TcpServer != null)
                        this.TcpServer.Send(toSend);
                    break;
                default:
                    break;
            }

            evdaro.Assorted.Events.OnEvent(LineSent, this, new LineSentEventArgs() { Line = Encoding.UTF8.GetString(toSend) }, synchronizationObject);
        }

        #endregion

        #region Server methods
        /// <summary>
        /// Returns a list with the server clients.
        /// </summary>
        public List<TcpServerClient> ConnectedClients
        {
            get
            {
                if (this.TcpServer != null)
                    return this.TcpServer.ConnectedClients;
                else if (this.BroadcastServer != null)
                    return this.BroadcastServer.ConnectedClients;
                else
                    return new List<TcpServerClient>();
            }
        }
        /// <summary>
        /// Counts the server clients.
        /// </summary>
        public int ConnectedClientsCount
        {
            get
            {
                if (this.TcpServer != null)
                    return this.TcpServer.ConnectedClients.Count;
                else if (this.BroadcastServer != null)
                    return this.BroadcastServer.ConnectedClients.Count;
                else
                    return 0;
            }
        }

        public Communication GetBroadcastUdpPort()
        {
            switch (settings.Layer)
            {
                case CommunicationSettings.enumLayer.BroadcastClient:
                    return this.BroadcastClient.broadcast;
                default:
                    if (settings.Layer == CommunicationSettings.enumLayer.BroadcastServer)
                        return this.BroadcastServer.Communication;
                    else
                        return null;
            }
        }

        #endregion

        #region Debug methods

        /// <summary>
        /// Load a file and feed it to the receive buffer as if it were received during operation.
        /// </summary>
        /// <param name="path"></param>
        public void LoadFromFile(string path)
        {
            FileStream av_StreamIn = new FileStream(path, FileMode.Open);

            //Declare a char type array ((string)) to hold the characters that you read in from the 
            byte[] av_Chars = new byte[av_StreamIn.Length];

            //Use the read function of the FileStream object to read in characters from our 
            //   file and insert them into the char array ((string)),  av_Chars(())
            //  Use 0 as the offset parameter to indicate that we want to start reading characters in from the 
            //   beginning of the file and use av_StreamIn.Lenght to indicate that we want to read the entire 
            //   file into our buffer
            av_StreamIn.Read(av_Chars, 0, ((int)av_Chars.Length));
            //Close our filestream object
            av_StreamIn.Close();


            SerialPort_BytesReceived(null, new BytesReceivedEventArgs() { Bytes = av_Chars });
        }

        /// <summary>
        /// Feeds the module as if data were received.
        /// </summary>
        /// <param name="text"></param>
        public void Feed(string text)
        {
            byte[] data = Settings.encodingParsed.GetBytes(text);
            this.SerialPort_BytesReceived(null, new BytesReceivedEventArgs() { Bytes = data });
        }

        #endregion


        #region Helper methods
        /// <summary>
        /// Initializes many ports as required by the ports settings,
        /// and connects them depending on the ports settings.
        /// Intended to be done as early as possible in the application
        /// to start listening to connections.
        /// </summary>
        /// <param name="communicationSettings"></param>
        /// <returns></returns>
        public static Communication[] Initialize(CommunicationSettings[] communicationSettings, System.Windows.Forms.Form form, bool startNow)
        {
            Communication[] communications = new Communication[communicationSettings.Length];

            for (int i = 0; i < communications.Length; i++)
            {
                communications[i] = new Communication(form, communicationSettings[i]);

                if (startNow)
                    communications[i].Connect();
            }

            return communications;
        }
        #endregion

        #region Pings

        /// <summary>
        /// Makes it perform automatic pings when enabled.
        /// </summary>
        public bool ContinouosPings
        {
            get
            {
                return this.pingThread != null;
            }
            set
            {
                if (value == true)
                    StartPings();
                else
                    StopPings();
            }
        }

        /// <summary>
        /// Starts the thread that sends continuous pings.
        /// </summary>
        void StartPings()
        {
            // Only starts if was not previously started
            if (this.pingThread != null)
                return;

            // Not compatible
            if (!settings.UseStreamSerialization)
                return;

            pingThread = new Thread(new ThreadStart(PingsThreadMethod));
            pingThread.IsBackground = true;

            pingThread.Start();
        }

        /// <summary>
        /// Stops the ping thread.
        /// </summary>
        void StopPings()
        {
            if (this.pingThread == null)
                return;

            // We might be joining ourselves:
            Thread t = this.pingThread;

            t.Abort();
            this.pingThread.Join();

            pingThread = null;
        }

        /// <summary>
        /// Pings thread.
        /// </summary>
        void PingsThreadMethod()
        {
            DateTime lastPing = DateTime.MinValue;

            while (true)
            {
                try
                {
                    DateTime now = DateTime.Now;

                    if (now.Subtract(lastPing).TotalSeconds >= 1)
                    {
                        Send(new Packets.Ping());
                        lastPing = now;
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                    continue;
                }
                Thread.Sleep(1);
            }
        }

        #endregion

        public override string ToString()
        {
            return settings.ToString();
        }

        #region Log handling

        /// <summary>
        /// Triggered when a log event occurs.
        /// </summary>
        public event EventHandler<LogEventArgs> Log;
        /// <summary>
        /// Triggers the Log event.
        /// Use this to avoid execution in case the Log event does not have any subscribers.
        /// </summary>
        /// <param name="text"></param>
        public void OnLog(string text)
        {
            this.OnLog(new LogEventArgs() { Text = text });
        }
        /// <summary>
        /// Triggers the Log event.
        /// Use this to avoid execution in case the Log event does not have any subscribers.
        /// </summary>
        /// <param name="text"></param>
        public void OnLog(LogEventArgs e)
        {
            if (Log == null)
                return;

            if (synchronizationObject != null)
            {
                if (synchronizationObject.InvokeRequired)
                {
                    synchronizationObject.Invoke(Log, new object[] { this, e });
                    return;
                }
            }

            Log(this, e);
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Notifies when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper method for firing proper events.
        /// </summary>
        /// <param name="propertyName"></param>
		public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            // If there are not subscribers there is no need
            // to continue
            if (handler == null)
                return;

            if (synchronizationObject == null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
                return;
            }

            if (synchronizationObject.InvokeRequired)
            {
                // Invoke the event
                synchronizationObject.Invoke(handler, new object[] { this, new PropertyChangedEventArgs(propertyName) });
            }
            else
            {
                // Or onvoke normally
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Viewing methods

        /// <summary>
        /// Shows a window with the status of this port.
        /// </summary>
        public void ShowWindow(string title)
        {
            CommunicationWindow window = new CommunicationWindow(this, title);
            window.ShowDialog();
        }

        public void ShowWindow()
        {
            this.ShowWindow("Comunication window");
        }

        #endregion

        /// <summary>
        /// Available only when a UDP receiver communication exists, returns
        /// the last received UDP endpoint, in order to respond to whoever sent us the UDP.
        /// </summary>
        public EndPoint LastReceivedUdpEndpoint
        {
            get
            {
                if (UdpReceiver == null)
                    return null;

                return UdpReceiver.ReceivedRemoteEndpoint;
            }

        }

        /// <summary>
        /// Tries to disconnect if this object is destroyed.
        /// </summary>
        ~Communication()
        {
            try
            {
                this.Disconnect();
            }
            catch (Exception)
            {
                // disposed, no worries
            }
        }

        /// <summary>
        /// For debug.
        /// </summary>
        /// <param name="line"></param>
        public void OnDebugLineReceived(string line)
        {
            OnLineReceived(this, new LineReceivedEventArgs() { Line = line });
        }
    }
}
