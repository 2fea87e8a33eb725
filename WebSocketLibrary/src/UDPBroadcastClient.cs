/*
 * Discovers cameras over UDP on one adapter. The socket must be made first: CreateTheUdpSocket,
 * BindTheNICAdapterToEndpoint, BeginReceiveUdpPacketFrom, then SendTheBroadcastPackage, with
 * DoTheTimerTick called periodically; ShutDownTheSocket and CloseTheSocket end it. Receiving keeps
 * one receive outstanding into a shared buffer and rearms it after each datagram. m_eLastEvent
 * links send, answer and timer: a send starts the tick count and an answer stops it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace WebSocketLibrary
{
    /// <summary>
    /// Camera discovery on one network adapter: sends the discovery request from the adapter's
    /// socket and turns each acknowledge into a DiscoveryACamera for the owner. Without an
    /// acknowledge after 10 timer ticks it reports a time-out, once.
    /// </summary>
    public class UDPBroadcastClient : IDisposable
    {
        /// <summary>
        /// Shorter datagrams are never taken as acknowledges.
        /// </summary>
        private const int c_DiscoveryAckSize = 256;
        private const int c_TicksUntilTimeOut = 10;

        /// <summary>Where the discovery request goes; the camera's broadcast address by default.</summary>
        public static string DiscoveryTargetAddress { get; set; } = Def.c_BroadcastAddress;
        /// <summary>
        /// Static like the address, so changing either redirects every client's next request.
        /// </summary>
        public static int DiscoveryTargetPort { get; set; } = Def.c_DefBroadcastPort;

        private readonly AdapterInfo m_hAdapterInfo;
        /// <summary>
        /// One buffer for every receive; it is parsed before the next receive starts, so a new
        /// datagram cannot overwrite one still being read.
        /// </summary>
        private readonly byte[] m_byReceiveBuffer = new byte[1024];
        private Socket m_hUdpSocket;
        private IWsDebugMessages m_hIWsDebugMessages;
        private IUDPBroadastClient2Owner m_hOwner;
        private bool m_bShowConditionInfoMessage;
        /// <summary>
        /// Starts as EV_Tick, so timer ticks count nothing until a request has been sent.
        /// </summary>
        private Events4Discovery m_eLastEvent = Events4Discovery.EV_Tick;
        private int m_nTicks;
        /// <summary>
        /// Grows with each acknowledge, so a camera that answers twice gets two ids.
        /// </summary>
        private int m_nCameraCount;

        public UDPBroadcastClient(AdapterInfo hAdapterInfo)
        {
            m_hAdapterInfo = hAdapterInfo;
        }

        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }

        public void RegisterTheIUDPBroadastClient2Owner(IUDPBroadastClient2Owner hOwner)
        {
            m_hOwner = hOwner;
        }

        public void SetConditionalInfoMessage(bool bShow)
        {
            m_bShowConditionInfoMessage = bShow;
        }

        private void Log(string strMessage)
        {
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
            else
                HLib.DebugWriteLine(strMessage);
        }

        public void CreateTheUdpSocket()
        {
            m_hUdpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };
        }

        public void BindTheNICAdapterToEndpoint(IPAddress hAddress, int nPort)
        {
            try
            {
                // A failed bind is only logged; the socket stays unbound and later calls go on.
                m_hUdpSocket.Bind(new IPEndPoint(hAddress, nPort));
            }
            catch (Exception ex)
            {
                Log(HLib.SaveFormat("UDPBroadcastClient: bind to {0}:{1} failed: {2}", hAddress, nPort, ex.Message));
            }
        }

        public void BeginReceiveUdpPacketFrom()
        {
            try
            {
                // IPAddress.Any with port 0 accepts datagrams from any sender.
                EndPoint hRemote = new IPEndPoint(IPAddress.Any, 0);
                m_hUdpSocket.BeginReceiveFrom(m_byReceiveBuffer, 0, m_byReceiveBuffer.Length, SocketFlags.None, ref hRemote, EndReceiveFrom, null);
            }
            catch (Exception ex)
            {
                Log("UDPBroadcastClient: receive failed: " + ex.Message);
            }
        }

        private void EndReceiveFrom(IAsyncResult ar)
        {
            int nLength;
            try
            {
                EndPoint hRemote = new IPEndPoint(IPAddress.Any, 0);
                // Any error here ends the receive loop, since no new receive is started.
                nLength = m_hUdpSocket.EndReceiveFrom(ar, ref hRemote);
            }
            catch (Exception)
            {
                // The socket was closed.
                return;
            }

            // Status 0 and answer 0x0003 make a discovery acknowledge.
            if (nLength >= c_DiscoveryAckSize && m_byReceiveBuffer[0] == 0 && m_byReceiveBuffer[1] == 0
                && m_byReceiveBuffer[2] == 0x00 && m_byReceiveBuffer[3] == 0x03)
            {
                // Marking the answer stops DoTheTimerTick from reporting a time-out for this
                // request.
                m_eLastEvent = Events4Discovery.EV_GotResponse;
                DiscoveryACamera hCamera = ToCamera(m_byReceiveBuffer);
                if (m_bShowConditionInfoMessage)
                    Log(HLib.SaveFormat("UDPBroadcastClient: camera {0} answered on {1}", hCamera.hCamResponseIPAddress, hCamera.strPCNicIPAddress));
                m_hOwner?.IUBc2OGotDiscoveryResponse(m_hAdapterInfo, hCamera.hCamResponseIPAddress, hCamera);
            }
            // Rearmed after every datagram, acknowledge or not, so a stray packet does not stop
            // discovery.
            BeginReceiveUdpPacketFrom();
        }

        private DiscoveryACamera ToCamera(byte[] byAck)
        {
            // Pinned so the buffer's address stays fixed while its bytes are copied into a
            // DiscoveryResponse; the handle is freed even if that fails.
            GCHandle hHandle = GCHandle.Alloc(byAck, GCHandleType.Pinned);
            DiscoveryResponse hResponse;
            try
            {
                hResponse = (DiscoveryResponse)Marshal.PtrToStructure(hHandle.AddrOfPinnedObject(), typeof(DiscoveryResponse));
            }
            finally
            {
                hHandle.Free();
            }
            // The four DALDEMEXSpecific bytes form one int with B3 highest: B3..B0 of 0, 0, 1, 2
            // give 0x0102 (258). The MAC is written as uppercase hex pairs joined by colons.
            return new DiscoveryACamera
            {
                nCameraID = m_nCameraCount++,
                hCamResponseIPAddress = new IPAddress(hResponse.CurrentCamIP),
                strCamUserName = Text(hResponse.UserDefinedName),
                strQ7SwVersion = Text(hResponse.DeviceVersion),
                strCamMacAddress = string.Join(":", hResponse.MacAddress.Select(b => b.ToString("X2"))),
                strPCNicIPAddress = m_hAdapterInfo.hAdapterIPAddress?.ToString(),
                strSerialNumber = Text(hResponse.SerialNumber),
                nTimerModulIsUsedFlag = (hResponse.DALDEMEXSpecificB3 << 24) | (hResponse.DALDEMEXSpecificB2 << 16) | (hResponse.DALDEMEXSpecificB1 << 8) | hResponse.DALDEMEXSpecificB0
            };
        }

        private static string Text(byte[] byField)
        {
            // Fixed-size ASCII fields are padded with NULs, which are cut from the end.
            return Encoding.ASCII.GetString(byField).TrimEnd('\0');
        }

        /// <summary>Sends the discovery request, with request id i16PackageNumber + 1.</summary>
        public void SendTheBroadcastPackage(short i16PackageNumber)
        {
            // The id wraps: -1 gives 0, 5 gives 6 and 32767 gives 32768; its high byte goes before
            // its low byte in the last two bytes.
            ushort u16RequestId = (ushort)(i16PackageNumber + 1);
            byte[] byRequest = { 0x42, 0x11, 0x00, 0x02, 0x00, 0x00, (byte)(u16RequestId >> 8), (byte)u16RequestId };
            // The tick count and state are reset before sending, so a failed send is still
            // reported as a time-out after 10 ticks.
            m_nTicks = 0;
            m_eLastEvent = Events4Discovery.EV_DiscoveryIsSend;
            try
            {
                m_hUdpSocket.SendTo(byRequest, new IPEndPoint(IPAddress.Parse(DiscoveryTargetAddress), DiscoveryTargetPort));
            }
            catch (Exception ex)
            {
                Log("UDPBroadcastClient: send failed: " + ex.Message);
            }
        }

        public void DoTheTimerTick()
        {
            // Ticks count only while waiting: after a send, ticks 1 to 9 return, and the 10th
            // reports the time-out and sets EV_Tick, so it fires once.
            if (m_eLastEvent != Events4Discovery.EV_DiscoveryIsSend || ++m_nTicks < c_TicksUntilTimeOut)
                return;
            m_eLastEvent = Events4Discovery.EV_Tick;
            m_hOwner?.IUBc2ODiscoverTimeOutOccurred(m_hAdapterInfo);
        }

        public void ShutDownTheSocket()
        {
            try
            {
                // Any exception from Shutdown is ignored; closing is a separate call.
                m_hUdpSocket?.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
        }

        public void CloseTheSocket()
        {
            // Closing makes the pending receive fail, which ends the receive loop.
            m_hUdpSocket?.Close();
        }

        public void Dispose()
        {
            CloseTheSocket();
        }
    }
}
