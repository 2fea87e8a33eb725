/*
 * Finds the running IPv4 network adapters, sends a UDP discovery broadcast from each one and
 * forwards the answers to a registered outside owner. ParseTheRealPrivateNetworkAdapter fills the
 * adapter list and picks the 192.168.x.x and 169.254.x.x addresses, while
 * DiscoverOverAllUpNICAdapters only raises a request flag. A System.Threading.Timer, started by
 * the constructor with a 150 ms period, does the work: one tick creates a UDPBroadcastClient per
 * adapter and sends, later ticks pump those clients, and after a countdown a tick closes and
 * disposes them. Clients report responses and timeouts to this manager, which passes them on. The
 * adapter list and the client list are used both by callers and by the timer thread and are
 * guarded by one monitor object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;


namespace WebSocketLibrary
{
    /// <summary>
    /// Describes one camera that answered a discovery broadcast; it is handed on, together with the
    /// responding address, through IUBc2OGotDiscoveryResponse.
    /// </summary>
    public class DiscoveryACamera
    {
        public Int32 nCameraID;
        public IPAddress hCamResponseIPAddress;
        public string strCamUserName;
        public string strQ7SwVersion;
        public string strCamMacAddress;
        public string strPCNicIPAddress;
        public string strSerialNumber;
        public int nTimerModulIsUsedFlag;
    }

    /// <summary>
    /// Owns the adapter list and the per-adapter broadcast clients and implements
    /// IUDPBroadastClient2Owner itself, so every client it creates reports back here first.
    /// </summary>
    public class ManageNetworkAdapters : IUDPBroadastClient2Owner
    {
        #region Public Consts

        /// <summary>
        /// Period of the discovery timer in milliseconds; at this rate the cleanup countdown of 15
        /// ticks lasts about 2.25 s.
        /// </summary>
        public const int c_TimeTickInMs = 150;

        #endregion


        #region Private Members

        private string m_strLastException;
        private bool m_bDebugMode;

        private IPAddress m_hPrivateNICAddress;
        private IPAddress m_hLinkLocalNICAddress;
        private IPAddressRange m_hPrivateNetworkAddressRange;
        private IPAddressRange m_hLinkLocalAddressAddressRange;

        private List<AdapterInfo> m_hListOfNICAdapters;
        private List<UDPBroadcastClient> m_hListOfUDPBClients;
        private System.Threading.Timer m_spTimer;
        private TimerCallback m_TimerDelegate;

        /// <summary>
        /// True from the end of InnerDiscoverOverAllUpNICAdapters until
        /// SaveDisposeAllUDPBroadcastClients; while it is true and no other request is pending,
        /// each tick pumps the clients.
        /// </summary>
        private bool m_bDiscoveryIsInProgress;
        /// <summary>
        /// Requests raised by public methods and consumed by the next timer tick, which clears each
        /// flag before acting on it.
        /// </summary>
        private bool m_bDoANewDiscovery;
        /// <summary>
        /// Set only around the PumpTheUdpClients call inside a tick; a tick that finds it true
        /// skips pumping.
        /// </summary>
        private bool m_bPumpTheUdpClients;
        private bool m_bSaveDisposeAllTheUdpClients;
        /// <summary>
        /// Guards the adapter list and the client list between ParseTheRealPrivateNetworkAdapter
        /// and the timer callback.
        /// </summary>
        private Object m_hMonitorObject = new Object();

        /// <summary>
        /// Ticks left until the clients are closed; 0 means no countdown is running.
        /// </summary>
        private Int32 m_nCleanUpCounter;

        /// <summary>
        /// Passed to each new client by InnerDiscoverOverAllUpNICAdapters, so a change affects only
        /// clients created afterwards.
        /// </summary>
        private Boolean m_bShowConditionInfoMessage = true;

        /// <summary>
        /// Owner handed to every client; the constructor sets it to this manager, so replies come
        /// back through the IUBc2O methods below.
        /// </summary>
        private IUDPBroadastClient2Owner m_hIUDPBroadastClient2Owner;

        #endregion

        #region Property's and messages

        /// <summary>
        /// The timer is started last, after the lists and the address ranges exist; from then on
        /// its callback can run on another thread.
        /// </summary>
        public ManageNetworkAdapters()
        {
            ReadTheDebugMode();

            try
            {
                m_hListOfNICAdapters = new List<AdapterInfo>();
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }


            try
            {
                m_hListOfUDPBClients = new List<UDPBroadcastClient>();
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            
            try
            {
                m_hIUDPBroadastClient2Owner = this;
            }
            catch (InvalidCastException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            
            CreateTheAddressRangeMembers();
            CreateTheTimer(c_TimeTickInMs);
        }

        /// <summary>
        /// If creating a range fails, its field stays null and the matching Check method returns
        /// false for every address.
        /// </summary>
        private void CreateTheAddressRangeMembers()
        {
            IPAddress hLowerMask, hUpperMask;
            try
            {
                hLowerMask = IPAddress.Parse("192.168.0.0");
                hUpperMask = IPAddress.Parse("192.168.255.255");
                m_hPrivateNetworkAddressRange = new IPAddressRange(hLowerMask, hUpperMask);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            try
            {
                hLowerMask = IPAddress.Parse("169.254.0.0");
                hUpperMask = IPAddress.Parse("169.254.255.255");
                m_hLinkLocalAddressAddressRange = new IPAddressRange(hLowerMask, hUpperMask); 
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            
        }

        /// <summary>
        /// The property registers every exception message that accures in the class. If the message is not null it will printed out and
        /// handed on to the debug queue of the main thread
        /// </summary>
        /// <returns>string</returns>
        public String PropLastException
        {
            get { return m_strLastException; }

            // Every non-null message gets a class prefix and goes to the registered debug sink, or
            // to HLib.DebugWriteLine when none is registered; setting null only clears the stored
            // text.
            set
            {
                m_strLastException = value;
                if (m_strLastException != null)
                {
                    string strLastException = HLib.SaveFormat("ManageNetworkAdapters Exception: {0}", m_strLastException);
                    if (m_hIWsDebugMessages != null)
                    {
                        m_hIWsDebugMessages.IWsNewDebugMessages(strLastException);
                    }
                    else
                    {
                        HLib.DebugWriteLine(strLastException);
                    }
                }
            }
        }


        
        public void WarningMessage(string format, params object[] args)
        {
            string strWarning = HLib.SaveFormat("ManageNetworkAdapters Warning: {0}", HLib.SaveFormat(format, args));
            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strWarning);
            }
            else
            {
                HLib.DebugWriteLine(strWarning);
            }
        }

        /// <summary>
        /// Unlike the exception and warning texts, info text carries no class-name prefix.
        /// </summary>
        public void InfoMessage(string format, params object[] args)
        {
            string strWarning = HLib.SaveFormat("Info: {0}", HLib.SaveFormat(format, args));
            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strWarning);
            }
            else
            {
                HLib.DebugWriteLine(strWarning);
            }
        }



        IWsDebugMessages m_hIWsDebugMessages;
        /// <summary>
        /// The sink is also handed to each client created later by SaveCreateTheUDPBroadcastClient;
        /// clients that already exist keep the value they were given.
        /// </summary>
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }


        IUDPBroadastClient2Owner m_hIOutSideUDPBroadastClient2Owner;
        /// <summary>
        /// Receiver of the forwarded discovery responses and timeouts; until one is registered,
        /// those events are dropped.
        /// </summary>
        public void RegisterTheOutSideUDPBroadastClient2Owner(IUDPBroadastClient2Owner hIOutSideUDPBroadastClient2Owner)
        {
            m_hIOutSideUDPBroadastClient2Owner = hIOutSideUDPBroadastClient2Owner;
        }



        private bool ReadTheDebugMode()
        {
            return (m_bDebugMode);
        }


        /// <summary>
        /// A due time of 0 runs the first tick at once and then every nTimerTickInMilliSec ms; a
        /// negative period other than Timeout.Infinite makes the Timer constructor throw
        /// ArgumentOutOfRangeException, which is only logged, and no timer is stored.
        /// </summary>
        public void CreateTheTimer(Int32 nTimerTickInMilliSec)
        {
            //---------------------------------
            try
            {
                m_TimerDelegate = this.TimerCallbackMethode;
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            //-----------------------------
            try
            {
                // Create the timer which invokes TimerCallbackMethode, starting without delay.
                m_spTimer = new System.Threading.Timer(m_TimerDelegate, null, 0, nTimerTickInMilliSec);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        /// <summary>
        /// Takes effect for clients created by the next discovery.
        /// </summary>
        public void SetConditionalInfoMessage(Boolean bShowInfoMessage)
        {
            m_bShowConditionInfoMessage = bShowInfoMessage;
        }

        #endregion //public Property's

        #region Private Methods and Functions

        /// <summary>
        /// Rebuilds the adapter list from the live interfaces and returns how many IPv4 addresses
        /// were kept; a NIC with two IPv4 addresses gives two entries. Discovery creates clients
        /// only for entries in this list.
        /// </summary>
        public Int32 ParseTheRealPrivateNetworkAdapter()
        {
            AdapterInfo hAdapterData = default(AdapterInfo);
            NetworkInterface[] aNetworkInterfaces = null;
            Int32 ReturnValue = 0;
            Int32 nAdapterCounter = 0;
            

            //-----------------------------------
            try
            {
                // If this throws, the array stays null; the loop below then throws too, the
                // general handler catches that, and the returned count is 0.
                aNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            
            //--------------------------------
            // The timer builds its clients from the same list, so it is rebuilt under the timer's
            // monitor.
            lock (m_hMonitorObject)
            {
                if (m_hListOfNICAdapters != null)
                {
                    if (m_hListOfNICAdapters.Count > 0)
                    {
                        m_hListOfNICAdapters.Clear();
                    }

                    try
                    {
                        foreach (NetworkInterface nic in aNetworkInterfaces)
                        {
                            // Look for an Ip address which is bind to the Nic Adapter
                            foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                            {
                                // Only IPv4 addresses of named NICs that are up
                                if ((ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                         && (!ip.Address.Equals(IPAddress.Loopback))
                                         && (nic.OperationalStatus == OperationalStatus.Up)
                                         && (!String.IsNullOrEmpty(nic.Name))
                                         )
                                {
                                    hAdapterData.hAdapterIPAddress = ip.Address;
                                    hAdapterData.hAdapterNicInterface = nic;
                                    // IDs run 0, 1, 2 and so on in the order the addresses are
                                    // found, counting only the addresses that are kept.
                                    hAdapterData.nAdapterID = nAdapterCounter;
                                    m_hListOfNICAdapters.Add(hAdapterData);
                                    nAdapterCounter++;
                                    // These picks are overwritten by EvaluateTheNICAdapters below,
                                    // which recomputes them from the finished list.
                                    if (CheckThePrivateIPAddressRange(ip.Address))
                                    {
                                        m_hPrivateNICAddress = ip.Address;
                                    }
                                    if (CheckTheLinkLocalAddressRange(ip.Address))
                                    {
                                        m_hLinkLocalNICAddress = ip.Address;
                                    }
                                }
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }


                    // Still runs inside the lock, so the returned count matches the list just
                    // built.
                    ReturnValue = EvaluateTheNICAdapters();
                }
            }

            return (ReturnValue);
        }



        /// <summary>
        /// False when the range could not be created, for a null address, or for any non-IPv4
        /// address, since IPAddressRange matches only the address family of its borders.
        /// </summary>
        public bool CheckTheLinkLocalAddressRange(IPAddress Address)
        {
            bool bReturn = false;

            if (m_hLinkLocalAddressAddressRange != null)
            {
                bReturn = m_hLinkLocalAddressAddressRange.IsThisAddressInRange(Address);
            }

            return (bReturn);
        }



        /// <summary>
        /// Returns false under the same conditions as the link-local check.
        /// </summary>
        public bool CheckThePrivateIPAddressRange(IPAddress Address)
        {
            bool bReturn = false;

            if (m_hPrivateNetworkAddressRange != null)
            {
                bReturn = m_hPrivateNetworkAddressRange.IsThisAddressInRange(Address);
            }

            return (bReturn);
        }


        /// <summary>
        /// Only raises the flag; the next tick closes and disposes the clients and ends the
        /// in-progress state.
        /// </summary>
        public void CloseTheDiscoveryUDPBroadcastClients()
        {
            m_bSaveDisposeAllTheUdpClients = true;
        }



        private Int32 EvaluateTheNICAdapters()
        {
            Int32 nReturn = 0;
            m_hPrivateNICAddress = null;
            m_hLinkLocalNICAddress = null;

            if (m_hListOfNICAdapters != null)
            {
                // Number of NIC Adapters
                nReturn = m_hListOfNICAdapters.Count;

                foreach (AdapterInfo hAdapterInfo in m_hListOfNICAdapters)
                {
                    if (CheckThePrivateIPAddressRange(hAdapterInfo.hAdapterIPAddress))
                    {
                        m_hPrivateNICAddress = hAdapterInfo.hAdapterIPAddress;
                    }

                    if (CheckTheLinkLocalAddressRange(hAdapterInfo.hAdapterIPAddress))
                    {
                        m_hLinkLocalNICAddress = hAdapterInfo.hAdapterIPAddress;
                    }
                }
            }

            return (nReturn);
        }




        

        /// <summary>
        /// Only schedules the work, and the next tick builds the clients and sends. That tick also
        /// takes the counter from 15 to 14; the 15th tick brings it to 0 and raises the dispose
        /// request, and the 16th tick carries it out, about 2.25 s at 150 ms.
        /// </summary>
        public void DiscoverOverAllUpNICAdapters()
        {
            m_bDoANewDiscovery = true;
            m_nCleanUpCounter = 15;
        }

        /// <summary>
        /// Called only from the timer tick, while the monitor is held.
        /// </summary>
        private void InnerDiscoverOverAllUpNICAdapters()
        {
            UDPBroadcastClient hUdpBroadcastClient = null;
            short i16UdpPackageNumber = 0;

            if ((m_hListOfNICAdapters!=null) && (m_hListOfUDPBClients!=null))
            {
                Int32 nNumberOfAdapters = m_hListOfNICAdapters.Count;

                // Clients from an earlier round are closed first, so the list holds only this
                // round's clients.
                this.SaveDisposeAllUDPBroadcastClients();

                foreach (AdapterInfo hAdapterInfo in m_hListOfNICAdapters)
                {
                    hUdpBroadcastClient = SaveCreateTheUDPBroadcastClient(hAdapterInfo);

                    if (hUdpBroadcastClient != null)
                    {
                        m_hListOfUDPBClients.Add(hUdpBroadcastClient);
                        hUdpBroadcastClient.SetConditionalInfoMessage(m_bShowConditionInfoMessage);
                        hUdpBroadcastClient.RegisterTheIUDPBroadastClient2Owner(m_hIUDPBroadastClient2Owner);
                        // Package numbers 0, 1, 2 and so on go to the clients in creation order;
                        // an adapter whose client could not be built uses no number.
                        hUdpBroadcastClient.SendTheBroadcastPackage(i16UdpPackageNumber);
                        i16UdpPackageNumber++;
                    }
                }


                // Set even when no client was created, in which case later ticks pump an empty
                // list until the countdown ends.
                m_bDiscoveryIsInProgress = true;
            }
        }

        



        /// <summary>
        /// Returns null only when the constructor throws; otherwise the client is returned even
        /// without an address to bind, and it is then neither bound nor receiving.
        /// </summary>
        private UDPBroadcastClient SaveCreateTheUDPBroadcastClient(AdapterInfo hAdapterInfo)
        {
            UDPBroadcastClient hUDPBroadcastClient = null;

            try
            {
                hUDPBroadcastClient = new UDPBroadcastClient( hAdapterInfo);
            }
            catch (OutOfMemoryException ex) 
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex) 
            {
                PropLastException = ex.Message;
            }


            if (hUDPBroadcastClient != null)
            {
                hUDPBroadcastClient.RegisterTheIWsDebugMessages(m_hIWsDebugMessages);
                hUDPBroadcastClient.CreateTheUdpSocket();

                if (hAdapterInfo.hAdapterIPAddress != null)
                {
                    // NIC and Port
                    hUDPBroadcastClient.BindTheNICAdapterToEndpoint(hAdapterInfo.hAdapterIPAddress, 61621);
                    // Receiving is started only after the bind to the adapter's address and port
                    // 61621.
                    hUDPBroadcastClient.BeginReceiveUdpPacketFrom();
                }
                else
                {
                    WarningMessage("hAdapterInfo.hIPAddress == null");
                }
            }

            return (hUDPBroadcastClient);
        }




        /// <summary>
        /// Shuts down, closes and disposes each client in that order, then leaves the list empty
        /// and the in-progress flag false.
        /// </summary>
        private void SaveDisposeAllUDPBroadcastClients()
        {
            m_bDiscoveryIsInProgress = false;

            if (m_hListOfUDPBClients != null)
            {
                if (m_hListOfUDPBClients.Count > 0)
                {
                    foreach (UDPBroadcastClient hUDPBroadcastClient in m_hListOfUDPBClients)
                    {
                        if (hUDPBroadcastClient != null)
                        {
                            hUDPBroadcastClient.ShutDownTheSocket();
                            hUDPBroadcastClient.CloseTheSocket();
                            hUDPBroadcastClient.Dispose();
                        }
                    }

                    if (m_hListOfUDPBClients.Count > 0)
                    {
                        m_hListOfUDPBClients.Clear();
                    }
                }
            }
        }




        /// <summary>
        /// Handles at most one request per tick, in priority order: dispose, then new discovery,
        /// then pumping. The countdown runs on every tick that obtains the monitor, whichever
        /// branch ran; when HLib.SaveMonitorEnter returns false the whole tick is skipped,
        /// countdown included.
        /// </summary>
        private void TimerCallbackMethode(Object stateInfo)
        {
            if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
                if (m_bSaveDisposeAllTheUdpClients)
                {
                    // Cleared before the work, so a request raised while the work runs waits for
                    // the next tick instead of being wiped.
                    m_bSaveDisposeAllTheUdpClients = false;
                    
                    SaveDisposeAllUDPBroadcastClients();

                }
                else if (m_bDoANewDiscovery)
                {
                    m_bDoANewDiscovery = false;

                    InnerDiscoverOverAllUpNICAdapters();
                }
                else if ((!m_bPumpTheUdpClients) && (m_bDiscoveryIsInProgress))
                {
                    m_bPumpTheUdpClients = true;
                    PumpTheUdpClients();
                    m_bPumpTheUdpClients = false;
                }



                // When the count reaches 0, the dispose request is raised and carried out on the
                // next tick.
                if (m_nCleanUpCounter > 0)
                {
                    m_nCleanUpCounter--;

                    if (m_nCleanUpCounter == 0)
                    {
                        m_bSaveDisposeAllTheUdpClients = true;
                    }
                }

                
                HLib.SaveMonitorExit(m_hMonitorObject);
            }

            
            
        }







        /// <summary>
        /// Gives every client one DoTheTimerTick. It is public and takes no lock itself; if the
        /// list changes during the loop, the enumerator throws InvalidOperationException, which is
        /// logged, and the remaining clients miss this tick.
        /// </summary>
        public void PumpTheUdpClients()
        {
            if (m_hListOfUDPBClients!=null)
            {
                if (m_hListOfUDPBClients.Count>0)
                {
                    try
                    {
                        foreach (UDPBroadcastClient hUDPBroadcastClient in m_hListOfUDPBClients)
                        {
                            if (hUDPBroadcastClient != null)
                            {
                                hUDPBroadcastClient.DoTheTimerTick();
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
        }

        #endregion  // private Methods

        #region Event handler for a vc webserver response

        /// <summary>
        /// Called by the clients through the owner interface; without a registered outside owner
        /// the response is discarded.
        /// </summary>
        public void IUBc2OGotDiscoveryResponse(AdapterInfo hAdapterInfo, System.Net.IPAddress hResponseCamIPAddress, DiscoveryACamera hCameraInfo)
        {
            if (m_hIOutSideUDPBroadastClient2Owner != null)
            {
                m_hIOutSideUDPBroadastClient2Owner.IUBc2OGotDiscoveryResponse(hAdapterInfo, hResponseCamIPAddress, hCameraInfo);
            }
        }

        public void IUBc2ODiscoverTimeOutOccurred(AdapterInfo hAdapterInfo)
        {
            if (m_hIOutSideUDPBroadastClient2Owner != null)
            {
                m_hIOutSideUDPBroadastClient2Owner.IUBc2ODiscoverTimeOutOccurred(hAdapterInfo);
            }
        }
        #endregion


    }
}
