/*
 * Holds the configuration of one communication port: the transport layer it uses, one settings
 * object per layer, the encoding name, line delimiters and whether stream serialization is used.
 * Layer picks which per-layer settings object matters; the others keep their values, and the
 * display methods switch on Layer to choose one. The class serializes to XML through its public
 * read/write properties, while XmlIgnore fields hold parsed forms that nothing in this class fills
 * in. Static factory methods build instances for each layer, and the text helpers build the
 * strings shown in lists and property grids.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using evdaro.Communication;
using evdaro.Communication.Serial;
using evdaro.Communication.Udp;
using evdaro.Communication.Tcp;
using evdaro.Communication.Broadcast;
using evdaro.Communication.Packets;

namespace evdaro.Communication
{
    /// <summary>
    /// The type converter makes property grids show this object as expandable, with its collapsed
    /// text taken from ToString, which is InfoString.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(evdaro.Communication.CommunicationSettingsConverter))]
    public class CommunicationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// LayerIndex casts to and from int, so the order here is significant: 0 is Serial and 6 is
        /// BroadcastClient, and reordering changes what stored indexes mean. The display name
        /// attributes supply the text shown for each value through the converter on Layer.
        /// </summary>
        public enum enumLayer { [Wpf.LocalizedEnumDisplayName("Serial")] Serial, [Wpf.LocalizedEnumDisplayName("TcpClient")] TcpClient, [Wpf.LocalizedEnumDisplayName("TcpServer")] TcpServer, [Wpf.LocalizedEnumDisplayName("UdpSender")] UdpSender, [Wpf.LocalizedEnumDisplayName("UdpReceiver")] UdpReceiver, [Wpf.LocalizedEnumDisplayName("BroadcastServer")]BroadcastServer, [Wpf.LocalizedEnumDisplayName("BroadcastClient")] BroadcastClient };

        /// <summary>
        /// New instances start enabled; InfoString adds the DISABLED prefix only when this is
        /// false.
        /// </summary>
        private bool enabled = true;
        /// <summary>
        /// A settings object for every layer is created up front, so switching Layer finds one
        /// ready unless a setter has replaced it with null.
        /// </summary>
        private SerialSettings serialSettings = new SerialSettings();
        private UdpReceiveSettings udpReceiveSettings = new UdpReceiveSettings();
        private UdpSendSettings udpSendSettings = new UdpSendSettings();
        private TcpServerSettings tcpServerSettings = new TcpServerSettings();
        private TcpClientSettings tcpClientSettings = new TcpClientSettings();
        private BroadcastServerSettings broadcastServerSettings = new BroadcastServerSettings();
        private BroadcastClientSettings broadcastClientSettings = new BroadcastClientSettings();
        /// <summary>
        /// Kept as a name string so it serializes; the default is UTF8 and EncodingConverter offers
        /// the choices.
        /// </summary>
        private string encoding = "UTF8";
        /// <summary>
        /// XmlIgnore keeps these public fields out of the XML; nothing in this class assigns
        /// encodingParsed or the parsed line strings, so they hold only what other code puts there.
        /// </summary>
        [XmlIgnore]
        public System.Text.Encoding encodingParsed;
        [XmlIgnore]
         public string lineBeginParsed = "", lineEndParsed = "";

        /// <summary>
        /// Set by the two-argument constructor and the UseStreamSerialization property;
        /// LayerInformation and ToShortString add " / Serialized" when it is true.
        /// </summary>
        protected bool useStreamSerialization;
        /// <summary>
        /// An empty description is treated by InfoString and ToShortString as no description.
        /// </summary>
        private string description="";

        /// <summary>
        /// The byte forms of the delimiters are XmlIgnore and start empty; only the int arrays
        /// below are persisted.
        /// </summary>
        [XmlIgnore]
        public byte[] lineByteBegins = new byte[0];
        private int[] lineBegins = new int[0];
        [XmlIgnore]
        public byte[] lineByteEnds = new byte[0];
        /// <summary>
        /// By default a line has no begin delimiter and one end delimiter value, 13.
        /// </summary>
        private int[] lineEnds = new int[] { 13 };

        /// <summary>
        /// Raises PropertyChanged so bound views refresh; the backing field starts at Serial, the
        /// enum's first value.
        /// </summary>
        [Category("Access Layer Technology"), TypeConverter(typeof(Wpf.LocalizableEnumDisplayNameTypeConverter))]
        public CommunicationSettings.enumLayer Layer {
            get {
                return layer;
            }
            set
            {
                layer = value;
                OnPropertyChanged("Layer");
            }
        }
        /// <summary>
        /// Integer view of Layer for index-based bindings: setting 2 gives TcpServer and raises
        /// PropertyChanged for Layer, not for LayerIndex. Values outside 0..6 are accepted and
        /// later make LayerInformation and ToShortString throw.
        /// </summary>
        [Browsable(false)]
        public int LayerIndex
        {
            get
            {
                return (int)Layer;
            }
            set
            {
                Layer = (enumLayer)value;
            }
        }

        [Category("Access Layer Technology"), Wpf.LocalizedDisplayName("Enabled")]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// These setters replace the whole settings object and raise PropertyChanged with the
        /// property name; changes made inside the object raise nothing here.
        /// </summary>
        [Category(catSerial), Wpf.LocalizedDisplayName("SerialSettings")]
        public SerialSettings SerialSettings
        {
            get
            {
                return serialSettings;
            }
            set
            {
                serialSettings = value;
                OnPropertyChanged("SerialSettings");
            }
        }
        
        [Category(catUdp), Wpf.LocalizedDisplayName("UdpReceiveSettings")]
        public UdpReceiveSettings UdpReceiveSettings
        {
            get
            {
                return udpReceiveSettings;
            }
            set
            {
                udpReceiveSettings = value;
                OnPropertyChanged("UdpReceiveSettings");
            }
        }
        [Category(catUdp), Wpf.LocalizedDisplayName("UdpSendSettings")]
        public UdpSendSettings UdpSendSettings
        {
            get
            {
                return udpSendSettings;
            }
            set
            {
                udpSendSettings = value;
                OnPropertyChanged("UdpSendSettings");
            }
        }

        [Category(catTcp), Wpf.LocalizedDisplayName("TcpServerSettings")]
        public evdaro.Communication.Tcp.TcpServerSettings TcpServerSettings
        {
            get
            {
                return tcpServerSettings;
            }
            set
            {
                tcpServerSettings = value;
                OnPropertyChanged("TcpServerSettings");
            }
        }
        [Category(catTcp), Wpf.LocalizedDisplayName("TcpClientSettings")]
        public evdaro.Communication.Tcp.TcpClientSettings TcpClientSettings
        {
            get
            {
                return tcpClientSettings;
            }
            set
            {
                tcpClientSettings = value;
                OnPropertyChanged("TcpClientSettings");
            }
        }
        [Category(catBroadcast), Wpf.LocalizedDisplayName("BroadcastServerSettings")]
        public evdaro.Communication.Broadcast.BroadcastServerSettings BroadcastServerSettings
        {
            get
            {
                return broadcastServerSettings;
            }
            set
            {
                broadcastServerSettings = value;
                OnPropertyChanged("BroadcastServerSettings");
            }
        }
        [Category(catBroadcast), Wpf.LocalizedDisplayName("BroadcastClientSettings")]
        public evdaro.Communication.Broadcast.BroadcastClientSettings BroadcastClientSettings
        {
            get
            {
                return broadcastClientSettings;
            }
            set
            {
                broadcastClientSettings = value;
                OnPropertyChanged("BroadcastClientSettings");
            }
        }

        /// <summary>
        /// Unlike Layer and the settings objects, Encoding, Description, UseStreamSerialization and
        /// both delimiter arrays raise no PropertyChanged when set. The converter adds a drop-down
        /// of encoding names.
        /// </summary>
        [Category(catAssorted), Wpf.LocalizedDisplayName("Encoding")]
        [TypeConverter(typeof(EncodingConverter))]
        public string Encoding
        {
            get
            {
                return encoding;
            }
            set
            {
                encoding = value;
            }
        }
        [Category("Access Layer Technology"), Wpf.LocalizedDisplayName("Description")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        [Category(catAssorted), Wpf.LocalizedDisplayName("UseStreamSerialization")]
        public bool UseStreamSerialization
        {
            get
            {
                return useStreamSerialization;
            }
            set
            {
                useStreamSerialization = value;
            }
        }

        /// <summary>
        /// The arrays are stored by reference, so changing an element of the returned array changes
        /// these settings without passing through the setter.
        /// </summary>
        [Category(catAssorted), Wpf.LocalizedDisplayName("LineBeginDelimiter")]
        public int[] LineBeginDelimiter
        {
            set
            {
                lineBegins = value;
            }
            get
            {
                return lineBegins;
            }
        }

        [Category(catAssorted), Wpf.LocalizedDisplayName("LineEndDelimiter")]
        public int[] LineEndDelimiter
        {
            set
            {
                lineEnds = value;
            }
            get
            {
                return lineEnds;
            }
        }

        /// <summary>
        /// Adds details only for Serial and UdpReceiver; other layers end with a comma and a space.
        /// Example: Serial on COM1 at 9600 with UTF8 gives "Serial (UTF8, COM1, 9600)", while
        /// TcpServer gives "TcpServer (UTF8, )".
        /// </summary>
        public string GetOverview()
        {
            StringBuilder sb = new StringBuilder(Layer.ToString() + " (" + Encoding + ", ");

            switch (Layer)
            {
                case enumLayer.Serial:
                    sb.Append(SerialSettings.Port + ", " + SerialSettings.Baudrate);
                    break;

                case enumLayer.UdpReceiver:
                    // The host part is added only when RemoteHostOnly is not null; with it null
                    // and port 5000 the result is "UdpReceiver (UTF8, Port 5000)".
                    sb.Append((UdpReceiveSettings.RemoteHostOnly != null ? UdpReceiveSettings.RemoteHostOnly + ", " : "") + "Port " + UdpReceiveSettings.ListeningPort);
                    break;
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns InfoString, which is also the text CommunicationSettingsConverter shows for this
        /// object.
        /// </summary>
        public override string ToString()
        {
            return InfoString;
        }

        /// <summary>
        /// Puts the active layer's settings text in parentheses after the layer name, and
        /// Browsable(false) hides it from the property grid. A Layer value outside the enum, which
        /// LayerIndex allows, reaches the default branch and throws NotImplementedException.
        /// </summary>
        [Browsable(false)]
        public string LayerInformation
        {
            get
            {
                string s = "";
                s += Layer.ToString() + " (";
                switch (Layer)
                {
                    case enumLayer.Serial:
                        s += SerialSettings.ToString();
                        break;
                    case enumLayer.UdpReceiver:
                        s += UdpReceiveSettings.ToString();
                        break;
                    case enumLayer.UdpSender:
                        s += UdpSendSettings.ToString();
                        break;
                    case enumLayer.TcpClient:
                        s += TcpClientSettings.ToString();
                        break;
                    case enumLayer.TcpServer:
                        s += TcpServerSettings.ToString();
                        break;
                    case enumLayer.BroadcastClient:
                        s += BroadcastClientSettings.ToString();
                        break;
                    case enumLayer.BroadcastServer:
                        s += broadcastServerSettings.ToString();
                        break;
                    default:
                        throw new NotImplementedException();
                }
                // For a serialized TcpClient the text ends as "TcpClient (<settings text> /
                // Serialized)".
                return s + (UseStreamSerialization ? " / Serialized" : "") + ")";
            }
        }

        /// <summary>
        /// Same layout as LayerInformation, but it uses each settings object's short form and puts
        /// a non-empty description first, as in "TcpServer (Lab - &lt;short text&gt;)".
        /// </summary>
        public string ToShortString()
        {
            string s = "";
            s += Layer.ToString() + " (";
            if (Description != "")
            {
                s += Description + " - ";
            }
            switch (Layer)
            {
                case enumLayer.Serial:
                    s += SerialSettings.ToShortString();
                    break;
                case enumLayer.UdpReceiver:
                    s += UdpReceiveSettings.ToShortString();
                    break;
                case enumLayer.UdpSender:
                    s += UdpSendSettings.ToShortString();
                    break;
                case enumLayer.TcpClient:
                    s += TcpClientSettings.ToShortString();
                    break;
                case enumLayer.TcpServer:
                    s += TcpServerSettings.ToShortString();
                    break;
                case enumLayer.BroadcastClient:
                    s += BroadcastClientSettings.ToShortString();
                    break;
                case enumLayer.BroadcastServer:
                    s += BroadcastServerSettings.ToShortString();
                    break;
                default:
                    throw new NotImplementedException();
            }
            return s + (UseStreamSerialization ? " / Serialized" : "") + ")";
        }

        /// <summary>
        /// XmlSerializer uses the parameterless constructor; it leaves Layer at Serial, Enabled
        /// true, encoding UTF8 and stream serialization off.
        /// </summary>
        public CommunicationSettings() { }

        /// <summary>
        /// Layer is set through the property, so PropertyChanged fires, though nothing can have
        /// subscribed yet.
        /// </summary>
        public CommunicationSettings(enumLayer layer, bool useSerialization)
        {
            Layer = layer;
            useStreamSerialization = useSerialization;
        }

        /// <summary>
        /// The factories use nested object initializers, which set properties on the settings
        /// object the field initializer already created instead of replacing it, so no
        /// PropertyChanged is raised for the settings property. Both broadcast factories always
        /// turn stream serialization on.
        /// </summary>
        public static CommunicationSettings CreateBroadcastClient(Int32 broadcastPort)
        {
            return new CommunicationSettings(enumLayer.BroadcastClient, true)
            {
                BroadcastClientSettings = { BroadcastUdpPort = broadcastPort }
            };
        }

        public static CommunicationSettings CreateBroadcastServer(string broadcastHost, Int32 broadcastPort, Int32 localPort)
        {
            return new CommunicationSettings(enumLayer.BroadcastServer, true)
            {
                BroadcastServerSettings = { BroadcastUdpPort = broadcastPort, BroadcastUdpHost = broadcastHost, LocalPort = localPort }
            };
        }

        /// <summary>
        /// Unlike the public overload, this also sets RemoteHostOnly; both initializers reach the
        /// same object, once through the property getter and once through the field.
        /// </summary>
        internal static CommunicationSettings CreateUdpReceiver(int listeningPort, bool appendLineEnd, string remoteHostOnly, bool useStreamSerialization)
        {
            return new CommunicationSettings(enumLayer.UdpReceiver, useStreamSerialization)
            {
                UdpReceiveSettings = { ListeningPort = listeningPort },
                udpReceiveSettings = { AppendLineEndOnNewPacket = appendLineEnd, RemoteHostOnly = remoteHostOnly }
            };
        }

        public static CommunicationSettings CreateUdpSender(string remoteHost, int remotePort, bool broadcastOnAllPortsSeperately, bool useStreamSerialization)
        {
            return new CommunicationSettings(enumLayer.UdpSender, useStreamSerialization)
            {
                UdpSendSettings = { RemoteHost = remoteHost, RemotePort = remotePort },
                udpSendSettings = { BroadcastOnAllPortsSeperately = broadcastOnAllPortsSeperately }
            };
        }


        public static CommunicationSettings CreateTcpClient(string host, int port, bool useStreamSerialization)
        {
            return new CommunicationSettings(enumLayer.TcpClient, useStreamSerialization)
            {
                tcpClientSettings = { RemoteHost = host, RemotePort = port }
            };
        }

        public static CommunicationSettings CreateTcpServer(int port, bool useStreamSerialization)
        {
            return new CommunicationSettings(enumLayer.TcpServer, useStreamSerialization)
            {
                tcpServerSettings = { LocalPort = port }
            };
        }

        /// <summary>
        /// RemoteHostOnly keeps the default of UdpReceiveSettings.
        /// </summary>
        public static CommunicationSettings CreateUdpReceiver(int port, bool appendLineOnPacket, bool useStreamSerialization)
        {
            return new CommunicationSettings(enumLayer.UdpReceiver, useStreamSerialization)
            {
                udpReceiveSettings = { ListeningPort = port, AppendLineEndOnNewPacket = appendLineOnPacket }
            };
        }

        public static CommunicationSettings CreateSerial(string port, int baudrate, bool useStreamSerialization)
        {
            return new CommunicationSettings(enumLayer.Serial, useStreamSerialization)
            {
                serialSettings = { Port = port, Baudrate = baudrate }
            };
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a null reference. It is public so other code,
        /// such as the WPF user control raising InfoString, can signal derived properties that have
        /// no setter.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Gives only the address part for the active layer, such as "host:5000" for a TcpClient or
        /// "5000" for a TcpServer; both broadcast layers and any unknown value give an empty string
        /// instead of throwing.
        /// </summary>
        public string ToCompactString()
        {
            switch (layer)
            {
                case enumLayer.Serial:
                    return serialSettings.Port;
                case enumLayer.TcpClient:
                    return (tcpClientSettings.RemoteHost + ":" + tcpClientSettings.RemotePort);
                case enumLayer.TcpServer:
                    return tcpServerSettings.LocalPort.ToString();
                case enumLayer.UdpSender:
                    return (udpSendSettings.RemoteHost + ":" + udpSendSettings.RemotePort);
                case enumLayer.UdpReceiver:
                    return udpReceiveSettings.ListeningPort.ToString();
                case enumLayer.BroadcastClient:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Example: a disabled TcpServer with description "Lab" gives "DISABLED Lab - TcpServer
        /// (...)". It is recomputed on every read and has no setter, so other code signals its
        /// change by calling OnPropertyChanged("InfoString").
        /// </summary>
        public string InfoString
        {
            get
            {
                return (Enabled ? "" : "DISABLED ") + (description != "" ? description + " - " : "") + LayerInformation;
            }
        }

        /// <summary>
        /// These are the category names for the property grid. The literal "Access Layer
        /// Technology" on Layer, Enabled and Description has the same text as catLayer, so all of
        /// them fall in one category.
        /// </summary>
        const string catLayer = "Access Layer Technology";
        const string catSerial = "Serial Port";
        const string catUdp = "UDP";
        const string catTcp = "TCP";
        const string catBroadcast = "Broadcast";
        const string catAssorted = "Other Settings";

        /// <summary>
        /// Backing field of Layer; when unset it is Serial, the first enum value.
        /// </summary>
        private enumLayer layer;
    }
}
