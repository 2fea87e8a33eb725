/*
 * Groups several Communication channels behind one object: it builds one channel per settings
 * entry and forwards Connect, Disconnect and each Send variant to every channel in list order.
 * Events from the channels are re-raised as this object's own events, with this object as sender,
 * so the channel that raised them is no longer visible to subscribers. ConnectionState rolls the
 * per-channel states up into one value. GetSettings turns the channel list back into a
 * MultipleCommunicationSettings that the settings constructor can take again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO.Ports;
using System.Net.Sockets;
using System.Security.Cryptography;
using evdaro.Assorted;

namespace evdaro.Communication
{
    public class MultipleCommunication
    {
        /// <summary>
        /// Public setter: a list assigned after RegisterEvents has no handlers on its channels
        /// until RegisterEvents runs again.
        /// </summary>
        public List<Communication> Ports { get; set; }

        /// <summary>
        /// Given to each channel at construction and passed to Events.OnEvent on every re-raise;
        /// changing it later only affects the re-raised events, not what the channels already hold.
        /// </summary>
        public ISynchronizeInvoke SynchronizationObject;

        /// <summary>
        /// Creates an empty channel list and subscribes to nothing.
        /// </summary>
        public MultipleCommunication()
        {
            this.Ports = new List<Communication>();
        }

        public MultipleCommunication(CommunicationSettings[] settings)
            : this(null, settings)
        {
        }

        /// <summary>
        /// The chained this() must run first so Ports exists before channels are added; a null
        /// settings array makes the foreach throw NullReferenceException.
        /// </summary>
        public MultipleCommunication(ISynchronizeInvoke synchronizationObject, CommunicationSettings[] settings) : this()
        {
            this.SynchronizationObject = synchronizationObject;

            foreach (CommunicationSettings x in settings)
            {
                // Each channel gets the same synchronization object as this aggregate.
                Communication c = new Communication(synchronizationObject, x);
                this.Ports.Add(c);
            }

            // Subscribes only after all channels are in the list, so every channel created here is
            // covered exactly once.
            this.RegisterEvents();
        }

        /// <summary>
        /// Covers only the channels in Ports at call time; calling it twice adds each handler
        /// twice, so every event would be raised twice.
        /// </summary>
        public virtual void RegisterEvents()
        {
            foreach (Communication c in this.Ports)
            {
                c.PortConnectionStateChanged += c_PortConnectionStateChanged;
                c.ClientConnectionStateChanged += c_ClientConnectionStateChanged;
                c.LineReceived += c_LineReceived;
                c.ObjectReceived += c_ObjectReceived;
                c.LineSent += c_LineSent;
            }
        }

        /// <summary>
        /// Must see the same channel list as the matching RegisterEvents, or handlers stay attached
        /// to the old channels.
        /// </summary>
        public virtual void UnregisterEvents()
        {
            foreach (Communication c in this.Ports)
            {
                c.PortConnectionStateChanged -= c_PortConnectionStateChanged;
                c.ClientConnectionStateChanged -= c_ClientConnectionStateChanged;
                c.LineReceived -= c_LineReceived;
                c.ObjectReceived -= c_ObjectReceived;
                c.LineSent -= c_LineSent;
            }
        }

        public void Connect()
        {
            foreach (Communication c in this.Ports)
            {
                c.Connect();
            }
        }

        public void Disconnect()
        {
            foreach (Communication c in this.Ports)
            {
                c.Disconnect();
            }
        }

        /// <summary>
        /// Sends the same object to each channel in turn; an exception from one channel stops the
        /// loop before the remaining channels.
        /// </summary>
        public virtual void Send(object obj)
        {
            foreach (Communication c in this.Ports)
            {
                c.Send(obj);
            }
        }

        public void SendEncapsulated(string line)
        {
            foreach (Communication c in this.Ports)
            {
                c.SendEncapsulated(line);
            }
        }

        public void SendPlain(string line)
        {
            foreach (Communication c in this.Ports)
            {
                c.SendPlain(line);
            }
        }

        /// <summary>
        /// Connected only when every channel is connected, Disconnected only when every channel is
        /// disconnected, and Connecting for any mix. Example: with 3 channels, 2 connected and 1
        /// disconnected, neither count equals 3, so the result is Connecting. An empty list gives 0
        /// == 0 and reports Connected.
        /// </summary>
        public enumConnectionState ConnectionState
        {
            get
            {
                // Each count walks the list again and reads the live state, so the two counts can
                // be taken at slightly different moments.
                int cConnected = this.CountConnected;
                int cPortsCount = this.Ports.Count;

                if (cConnected == cPortsCount)
                {
                    return enumConnectionState.Connected;
                }
                else if (this.CountDisconnected == this.Ports.Count)
                {
                    return enumConnectionState.Disconnected;
                }
                else
                {
                    return enumConnectionState.Connecting;
                }
            }
        }

        public int CountConnected
        {
            get
            {
                int cConnected = 0;

                foreach (Communication c in this.Ports)
                {
                    if (c.ConnectionState == enumConnectionState.Connected)
                    {
                        cConnected++;
                    }
                }

                return cConnected;
            }
        }

        public int CountConnecting
        {
            get
            {
                int cConnecting = 0;

                foreach (Communication c in this.Ports)
                {
                    if (c.ConnectionState == enumConnectionState.Connecting)
                    {
                        cConnecting++;
                    }
                }

                return cConnecting;
            }
        }

        public int CountDisconnected
        {
            get
            {
                int cDisconnected = 0;

                foreach (Communication c in this.Ports)
                {
                    if (c.ConnectionState == enumConnectionState.Disconnected)
                    {
                        cDisconnected++;
                    }
                }

                return cDisconnected;
            }
        }

        private void c_PortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            this.OnConnectionStateChanged(sender, e);
        }

        private void c_ClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            this.OnClientConnectionStateChanged(sender, e);
        }

        private void c_LineReceived(object sender, LineReceivedEventArgs e)
        {
            this.OnLineReceived(sender, e);
        }

        private void c_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            this.OnObjectReceived(sender, e);
        }

        /// <summary>
        /// Unlike the other handlers, this one calls a private method, so subclasses cannot
        /// override how LineSent is raised.
        /// </summary>
        private void c_LineSent(object sender, LineSentEventArgs e)
        {
            this.c_LineSent_HandlerInEventThread(sender, e);
        }

        public event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;

        protected virtual void OnConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // Passes this as sender rather than the original sender, so subscribers see the
            // aggregate and not the individual channel.
            Events.OnEvent(this.PortConnectionStateChanged, this, e, this.SynchronizationObject);
        }

        public event EventHandler<ClientConnectionStateChangedEventArgs> ClientConnectionStateChanged;

        protected virtual void OnClientConnectionStateChanged(object sender, ClientConnectionStateChangedEventArgs e)
        {
            Events.OnEvent(this.ClientConnectionStateChanged, this, e, this.SynchronizationObject);
        }

        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;

        protected virtual void OnObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            Events.OnEvent(this.ObjectReceived, this, e, this.SynchronizationObject);
        }

        public event EventHandler<LineReceivedEventArgs> LineReceived;

        protected virtual void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            Events.OnEvent(this.LineReceived, this, e, this.SynchronizationObject);
        }

        public event EventHandler<LineSentEventArgs> LineSent;

        private void c_LineSent_HandlerInEventThread(object sender, LineSentEventArgs e)
        {
            Events.OnEvent(this.LineSent, this, e, this.SynchronizationObject);
        }

        /// <summary>
        /// Reads each channel's Settings into a new array in list order, so the result can recreate
        /// the channels in the same order.
        /// </summary>
        internal MultipleCommunicationSettings GetSettings()
        {
            var settings = new MultipleCommunicationSettings();

            List<CommunicationSettings> lsSettings = this.Ports.Select(x => x.Settings).ToList();

            settings.Ports = lsSettings.ToArray();

            return settings;
        }
    }

    /// <summary>
    /// Holds one CommunicationSettings entry per channel, in the order the channels are created.
    /// </summary>
    public class MultipleCommunicationSettings
    {
        public CommunicationSettings[] Ports { get; set; }
    }
}
