/*
 * Finds a TCP server by listening for UDP broadcast advertisements and points the TCP client at
 * the advertising host. A UDP receiver is created on the first Connect and kept across reconnects.
 * Each received server information object raises BroadcastAdvertisementReceived. While the client
 * is disconnected, that object may replace RemoteHost and RemotePort and start a TCP connect.
 * Changes of target are limited to one per two seconds through lastBroadcastChange, and every
 * decision is written to the console.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;

using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Broadcast;
using evdaro.Communication.Packets;
using evdaro.Communication.Tcp;

namespace evdaro.Communication.BroadcastTcp
{
    internal class BroadcastClient : TcpClient
    {
        /// <summary>
        /// UDP receiver for advertisements; null until the first Connect and again after a full
        /// Disconnect.
        /// </summary>
        public Communication broadcast;
        protected BroadcastClientSettings m_broadcastSettings { get { return (BroadcastClientSettings)settings; } }

        /// <summary>
        /// Starts at MinValue so the first changed advertisement always passes the two-second
        /// check.
        /// </summary>
        private DateTime lastBroadcastChange = DateTime.MinValue;

        #region Constructor
        public BroadcastClient(ISynchronizeInvoke synchronizationObject, BroadcastClientSettings settings)
            : base(synchronizationObject, settings, true)
        {
            // The target is cleared so that any advertised host and port differ from it and count
            // as a change.
            m_broadcastSettings.RemoteHost = "";
            m_broadcastSettings.RemotePort = 0;
            Connect(true);
        }
        #endregion

        #region UDP Received
        private void OnUdpReceived(object sender, ObjectReceivedEventArgs e)
        {
            Communication c = sender as Communication;

            if (e.Object is BroadcastServerInformation)
            {
                // The host comes from the UDP packet's source address, while the port is taken
                // from the advertisement itself.
                OnBroadcastReceived(c.LastReceivedUdpEndpoint as IPEndPoint, e.Object as BroadcastServerInformation);
            }
        }

        private void OnBroadcastReceived(IPEndPoint ep, BroadcastServerInformation bsi)
        {
            string remoteHost = ep.Address.ToString();
            int remotePort = bsi.RemotePort;

            bool hasChanged = settings.RemoteHost != remoteHost || settings.RemotePort != remotePort;

            string text = "UDP Received " + remoteHost + ":" + remotePort + (hasChanged ? " CHANGED!" : "");
            RaiseBroadcastReceived(bsi, remoteHost, remotePort);

            if (ConnectionState == enumConnectionState.Disconnected)
            {
                if (hasChanged)
                {
                    // Example: after a change applied at t=0, a differing advertisement at t=1.5
                    // is only logged, and the next one at t=2 or later takes effect.
                    if (DateTime.Now.Subtract(lastBroadcastChange).TotalSeconds >= 2.0)
                    {
                        lastBroadcastChange = DateTime.Now;

                        settings.RemoteHost = remoteHost;
                        settings.RemotePort = remotePort;

                        // Calls the base directly, since the UDP receiver already exists.
                        base.Connect(true);

                        text += " -> trying TCP connect";
                    }
                    else

                        text += " -> waiting 2 more seconds.";
                }
                else
                    text += " -> no tcp connect";
            }
            else text += " -> " + (hasChanged ? "trying TCP connect" : "no tcp connect") + " [" + ConnectionState + "]";

            Console.WriteLine(text);
        }
        #endregion

        #region Broadcast Advertisement received
        public event EventHandler<BroadcastAdvertisementReceivedEventArgs> BroadcastAdvertisementReceived;

        private void RaiseBroadcastReceived(BroadcastServerInformation bsi, string remoteHost, int remotePort)
        {
            Events.OnEvent(BroadcastAdvertisementReceived, this, new BroadcastAdvertisementReceivedEventArgs { BroadcastInformation = bsi, RemoteHost = remoteHost, RemotePort = remotePort }, synchronizationObject);
        }
        #endregion

        #region Connect / Disconnect

        public override void Connect(bool isNotReconnect)
        {
            if (broadcast == null)
            {
                broadcast = new Communication(synchronizationObject, CommunicationSettings.CreateUdpReceiver((settings as BroadcastClientSettings).BroadcastUdpPort, false, "", true));
                broadcast.ObjectReceived += OnUdpReceived;
                broadcast.Connect();
            }

            base.Connect(isNotReconnect);
        }

        public override void Disconnect(bool isDisconnectNotReconnect)
        {
            // A disconnect that comes before a reconnect keeps the UDP receiver, so advertisements
            // still arrive while the TCP link is down.
            if (broadcast != null && isDisconnectNotReconnect)
            {
                broadcast.Disconnect();
                broadcast.ObjectReceived -= OnUdpReceived;
                broadcast = null;
            }

            base.Disconnect(isDisconnectNotReconnect);
        }
        #endregion
    }
}
