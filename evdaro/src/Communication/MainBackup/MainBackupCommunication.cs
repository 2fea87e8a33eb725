using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Tcp;
using evdaro.Settings;

using evdaro.Competition;
using evdaro.Communication.BroadcastTcp;

namespace evdaro.Communication.MainBackup
{
    /// <summary>
    /// Coordinates main and backup instances over UDP. Each instance sends text datagrams to
    /// Settings.Host on Settings.Port and listens on that same port. An instance that becomes Main
    /// sends PING, and a Main peer on another machine that receives it steps down to Backup.
    /// </summary>
    public class MainBackupCommunication
    {
        #region Fields

        internal const int DefaultPort = 9999;

        private byte[] m_buffer = new byte[4096];

        private ISynchronizeInvoke synchronizationObject;

        private MainBackupCommunicationSettings m_Settings;
        private UdpClient m_udp;

        private bool m_isUdpConnected;
        public MainBackupCommunicationSettings Settings { get => m_Settings; set => m_Settings = value; }
        public bool IsUdpConnected { get => m_isUdpConnected; set => m_isUdpConnected = value; }

        private MainBackupTypes m_CurrentType;
        public MainBackupTypes CurrentType { get => m_CurrentType; set => m_CurrentType = value; }

        #endregion

        public MainBackupCommunication(ISynchronizeInvoke synchronizationObject, MainBackupCommunicationSettings settings)
        {
            this.synchronizationObject = synchronizationObject;

            Settings = settings;
            // CurrentType starts from the saved setting, and ChangeType writes every later change
            // back to Settings.Type.
            CurrentType = settings.Type;

            // Connect ends in ChangeType, so a saved Main type sends PING at startup, even when
            // binding fails.
            Connect();
        }

        private void Connect()
        {
            // When disabled, no socket is opened and Send does nothing, because m_udp stays null
            // and the exception is caught.
            if (Settings.Enabled == false) return;

            try
            {
                // Binding fails if the port is already held. The instance then reports itself
                // disconnected.
                m_udp = new UdpClient(Settings.Port);
                m_udp.BeginReceive(new AsyncCallback(OnReceive), null);

                OnConnectionStateChanged(true);
            }
            catch (System.Exception)
            {
                OnConnectionStateChanged(false);
            }
        }

        internal void SwitchMainBackup()
        {
            // None is left as it is; only Main and Backup swap.
            switch (CurrentType)
            {
                case MainBackupTypes.Main:
                    ChangeType(MainBackupTypes.Backup); break;
                case MainBackupTypes.Backup:
                    ChangeType(MainBackupTypes.Main); break;
            }
        }

        internal void SwitchMainNone()
        {
            // Anything other than None goes to None, and None goes to Backup.
            if (CurrentType != MainBackupTypes.None)
                ChangeType(MainBackupTypes.None);
            else
                ChangeType(MainBackupTypes.Backup);
        }

        private void Disconnect()
        {
            try
            {
                m_udp.Close();
            }
            catch (System.Exception)
            {
            }

            OnConnectionStateChanged(false);
        }

        public void Send(string text, string header = "")
        {
            try
            {
                // The layout is machine|instance|type|time[|header]|text. The header slot is
                // written when a header is given or when text contains '|', so the receiver can
                // find where text starts. Send("A|B") gives PC1|Inst|Main|<time>||A|B.
                text = $"{System.Environment.MachineName}|{Settings.InstanceName}|{CurrentType}|{DateTime.Now}{(!string.IsNullOrEmpty(header) || text.Contains("|") ? "|" + header : "")}|{text}";
                var data = Encoding.UTF8.GetBytes(text);
                // Host must be a literal IP address. A name fails to parse, and that datagram is
                // dropped.
                var ip = new IPEndPoint(IPAddress.Parse(Settings.Host), Settings.Port);
                m_udp.BeginSend(data, data.Length, ip, null, null);
            }
            catch (System.Exception)
            {
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            IPEndPoint ip = null;
            byte[] data = null;

            try
            {
                // If EndReceive fails, data stays null and the datagram is skipped. Receiving is
                // still re-armed below.
                data = m_udp.EndReceive(ar, ref ip);
            }
            catch (System.Exception)
            {
            }

            // Datagrams that arrive after Enabled is cleared are read and discarded.
            if (data != null && data.Length > 0 && Settings.Enabled == true)
            {
                string text = Encoding.UTF8.GetString(data);

                string[] fields = text.Split('|');

                // At least machine, instance, type and time are required, and the type must parse
                // as a MainBackupTypes value.
                if (fields.Length >= 4 && Enum.TryParse(fields[2], out MainBackupTypes type))
                {
                    DataReceivedEventArgs e = new DataReceivedEventArgs
                    {
                        MachineName = fields[0],
                        InstanceName = fields[1],
                        Type = type,
                        Timestamp = new Time(fields[3], true),
                    };

                    // Datagrams carrying this machine's name are ignored, so two instances on one
                    // PC do not see each other.
                    if (e.MachineName != System.Environment.MachineName)
                    {
                        string h = $"{fields[0]}|{fields[1]}|{fields[2]}|{fields[3]}";

                        // Six or more fields means a header slot is present, and an empty header
                        // becomes null. For a|b|Main|t|H|X the header is H and the line is X.
                        e.MessageHeader = fields.Length >= 6 && fields[4] != "" ? fields[4] : null;
                        if (fields.Length >= 6) h += "|" + fields[4];

                        // Math.Min keeps Substring in range for a bare four-field datagram such as
                        // a|b|Main|t. The line is then empty.
                        string line = text.Substring(Math.Min(h.Length + 1, text.Length));
                        string[] lineFields = line.Split('|');

                        e.Line = line;
                        e.Array = lineFields;

                        OnDataReceived(e);
                    }
                }
            }

            try
            {
                // Re-arming after each datagram keeps the loop going. Once the socket is closed
                // this throws and the loop ends.
                m_udp.BeginReceive(new AsyncCallback(OnReceive), null);
            }
            catch (System.Exception)
            {
            }
        }

        #region Data Received

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        private void OnDataReceived(DataReceivedEventArgs e)
        {
            if (synchronizationObject != null)
            {
                // Do_DataReceived runs on the synchronization object's thread, before subscribers
                // are notified.
                if (synchronizationObject.InvokeRequired == true)
                    synchronizationObject.Invoke(new System.Action(() => { Do_DataReceived(e); }), null);
                else
                    Do_DataReceived(e);
            }
            else Do_DataReceived(e);

            Events.OnEvent(DataReceived, this, e, synchronizationObject);
        }

        private void Do_DataReceived(DataReceivedEventArgs e)
        {
            int length = e.Array.Length;
            if (length >= 1)
            {
                switch (e.Array[0])
                {
                    // A PING from another machine means that machine has become Main, so a Main
                    // instance here steps down. Backup and None ignore it.
                    case "PING":
                        if (CurrentType == MainBackupTypes.Main)
                            ChangeType(MainBackupTypes.Backup);
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion

        #region Connection State Changed

        public event EventHandler<ConnectionStateChanged> ConnectionStateChanged;

        public void OnConnectionStateChanged(bool isUdpConnected)
        {
            IsUdpConnected = isUdpConnected;

            Events.OnEvent(ConnectionStateChanged, this, new ConnectionStateChanged { IsUdpConnected = isUdpConnected });

            // Re-applying the current type refreshes TypeChanged listeners, and a Main instance
            // sends PING again.
            ChangeType(CurrentType);
        }

        #endregion

        #region Type changed

        public event EventHandler<TypeChangedEventArgs> TypeChanged;

        public void ChangeType(MainBackupTypes t)
        {
            CurrentType = t;
            Settings.Type = t;

            Events.OnEvent(TypeChanged, this, new TypeChangedEventArgs { Type = t });

            // Announcing Main makes any other Main instance step down.
            if (t == MainBackupTypes.Main)
                Send("PING");
        }

        #endregion
    }

    [Serializable]
    [TypeConverter(typeof(ExpandableConverter<MainBackupCommunicationSettings>))]
    public class MainBackupCommunicationSettings
    {
        public bool Enabled { get; set; } = true;
        public MainBackupTypes Type { get; set; } = MainBackupTypes.Backup;
        public string InstanceName { get; set; } = "";
        /// <summary>
        /// The default is the limited broadcast address, which reaches every host on the local
        /// segment.
        /// </summary>
        public string Host { get; set; } = "255.255.255.255";
        public int Port { get; set; } = MainBackupCommunication.DefaultPort;
    }

    public class TypeChangedEventArgs : EventArgs
    {
        private MainBackupTypes m_t;
        public MainBackupTypes Type { get => m_t; set => m_t = value; }
    }

    public class ConnectionStateChanged : EventArgs
    {
        private bool m_isUdpConnected;
        public bool IsUdpConnected { get => m_isUdpConnected; set => m_isUdpConnected = value; }
    }

    /// <summary>
    /// Represents the DataReceived event arguments.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        #region Fields

        private string m_MachineName;
        private string m_InstanceName;
        private MainBackupTypes m_Type;
        private Time m_Timestamp;

        private string m_line;
        private string[] m_array;
        private string m_MessageHeader;

        public string MachineName { get => m_MachineName; set => m_MachineName = value; }
        public string InstanceName { get => m_InstanceName; set => m_InstanceName = value; }
        public MainBackupTypes Type { get => m_Type; set => m_Type = value; }
        public Time Timestamp { get => m_Timestamp; set => m_Timestamp = value; }

        public string Line { get => m_line; set => m_line = value; }
        public string[] Array { get => m_array; set => m_array = value; }
        public string MessageHeader { get => m_MessageHeader; set => m_MessageHeader = value; }

        #endregion
    }

    /// <summary>
    /// A status bar item that shows this instance's role and UDP state. Its context menu switches
    /// the role.
    /// </summary>
    public class MainBackupCommunicationElement
    {
        #region Fields

        private MainBackupCommunication comm;
        private System.Windows.Controls.Primitives.StatusBarItem statusBarItem;

        #endregion

        #region Constructor

        public MainBackupCommunicationElement(MainBackupCommunication comm, System.Windows.Controls.Primitives.StatusBar statusBar)
        {
            this.comm = comm;

            statusBarItem = new System.Windows.Controls.Primitives.StatusBarItem();
            statusBar.Items.Add(statusBarItem);

            ConstructorShared();
        }

        public MainBackupCommunicationElement(MainBackupCommunication comm, System.Windows.Controls.Primitives.StatusBarItem statusBarItem)
        {
            this.comm = comm;
            this.statusBarItem = statusBarItem;

            ConstructorShared();
        }

        private void ConstructorShared()
        {
            statusBarItem.Content = "-";
            statusBarItem.MouseDown += SessionStatus_MouseDown;

            var cm = new ContextMenu();
            var item = new MenuItem { Header = "Um PC umschalten \u2194" };
            cm.Items.Add(item);
            item.Click += MasterBackupSwitch_Click;
            item = new MenuItem { Header = "Auf Main oder Backup-Only umschalten" };
            cm.Items.Add(item);
            item.Click += BackupMasterSwitch_Click;
            statusBarItem.ContextMenu = cm;

            comm.ConnectionStateChanged += Comm_ConnectionStateChanged;
            comm.TypeChanged += Comm_TypeChanged;

            RefreshUI();
        }

        #endregion

        #region Connection

        private void Comm_TypeChanged(object sender, TypeChangedEventArgs e)
        {
            RefreshUI();
        }

        private void Comm_ConnectionStateChanged(object sender, ConnectionStateChanged e)
        {
            RefreshUI();
        }

        /// <summary>
        /// OFFLINE replaces the role whenever UDP is not connected. None shows as SLAVE with the
        /// default background, and an unknown type throws.
        /// </summary>
        private void RefreshUI()
        {
            if (comm.IsUdpConnected)
            {
                switch (comm.CurrentType)
                {
                    case MainBackupTypes.Main:
                        statusBarItem.Content = "Main";
                        statusBarItem.Background = new SolidColorBrush(Colors.LightGreen);
                        break;

                    case MainBackupTypes.Backup:
                        statusBarItem.Content = "BACKUP";
                        statusBarItem.Background = new SolidColorBrush(Colors.Orange);
                        break;

                    case MainBackupTypes.None:
                        statusBarItem.Content = "SLAVE";
                        statusBarItem.ClearValue(Control.BackgroundProperty);
                        break;

                    default:
                        throw new System.NotSupportedException();
                }
            }
            else
            {
                statusBarItem.Content = "OFFLINE";
                statusBarItem.Background = new SolidColorBrush(Colors.Salmon);
            }
        }

        #endregion

        #region Events

        private void SessionStatus_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void BackupMasterSwitch_Click(object sender, RoutedEventArgs e)
        {
            comm.SwitchMainNone();
        }

        private void MasterBackupSwitch_Click(object sender, RoutedEventArgs e)
        {
            comm.SwitchMainBackup();
        }

        #endregion
    }
}
