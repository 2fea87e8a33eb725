using System;
using System.Net;
using System.Net.Sockets;

namespace WebSocketLibrary
{
    /// <summary>
    /// Checks if a given IPAddress is in of a certain IP-Range.
    /// </summary>
    public class IPAddressRange
    {
        private readonly AddressFamily m_AddressFamily = AddressFamily.InterNetwork;
        private readonly byte[] m_LowerBytes;
        private readonly byte[] m_UpperBytes;

        private string m_strLastException;

        /// <summary>
        /// The property registers every exception message that accures in the class. If the message is not null it will printed out and
        /// handed on to the debug queue of the main thread
        /// </summary>
        /// <returns>string</returns>
        public String PropLastException
        {
            get { return m_strLastException; }

            set
            {
                m_strLastException = value;
                if (m_strLastException != null)
                {
                    string strLastException = HLib.SaveFormat("IPAddressRange Exception = {0}", m_strLastException);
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
            string strWarning=HLib.SaveFormat("IPAddressRange Warning: {0}", HLib.SaveFormat(format, args));
            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strWarning);
            }
            else
            {
                HLib.DebugWriteLine(strWarning);
            }
        }

        public void InfoMessage(string format, params object[] args)
        {
            string strWarning = HLib.SaveFormat("IPAddressRange Info: {0}", HLib.SaveFormat(format, args));
            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strWarning);
            }
            else
            {
                HLib.DebugWriteLine(strWarning);
            }
        }



        bool m_bDebugMode;
        IWsDebugMessages m_hIWsDebugMessages;

        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }


        private bool ReadTheDebugMode()
        {
            return (m_bDebugMode);
        }



        /// <param name="IPAddLower">the lower border of the addressrange</param>
        /// <param name="IPAddUpper">the upper border of the addressrange</param>
        public IPAddressRange(IPAddress IPAddLower, IPAddress IPAddUpper)
        {
            // With a null border both byte arrays stay null, and every probe is out of range.
            if (IPAddLower != null && IPAddUpper!=null)
            {
                if (IPAddLower.Equals(IPAddUpper))
                {
                    WarningMessage("IPAddLower={0} does equal IPAddUpper={1}", IPAddLower.ToString(), IPAddUpper.ToString());
                }
                // The range takes its family from the lower border only; the upper border is
                // assumed to match.
                m_AddressFamily = IPAddLower.AddressFamily;
                m_LowerBytes = IPAddLower.GetAddressBytes();
                m_UpperBytes = IPAddUpper.GetAddressBytes();
            }
        }

        /// <param name="hAddress2Probe">the address that should be checked</param>
        public bool IsThisAddressInRange(IPAddress hAddress2Probe)
        {
            /*
             * This method will compare the bytes contained in these addresses.
             * 
             * Limitations : 
             * This class supports v4 IP Addresses.
             * 
             * Example IP Range : Start IP - 203.0.113.10 , End IP - 203.0.113.200 and subject IP = 203.0.113.160 .
             * The subject IP is in the defined IP range. This class will successfully return true if tested with above values.
             */

            bool Lowerthan = true;        // part of the address is lower than what we looked for - but not detected before
            bool Greaterthan = true;      // part of the address is greater than what we looked for - but not detected before 
            bool NotInRange = false;  // marker that shows, we cannot detect the address in the scope 
            Boolean bIsThisAddressInRange = false;
            byte[] ProbeBytes = null;

            // A null probe is reported as out of range.
            if (hAddress2Probe != null)
            {
                //--------------------------------------------
                if (hAddress2Probe.AddressFamily != m_AddressFamily || m_LowerBytes == null)
                {
                    return bIsThisAddressInRange;
                }
                //--------------------------------------------
                ProbeBytes = hAddress2Probe.GetAddressBytes();

                if (ProbeBytes != null)
                {
                    // The loop ends early once the probe differs from both borders, because every
                    // later byte is then free. Probe and borders are assumed to have the same byte
                    // length, which the family check guarantees for IPv4.
                    for (Int32 i = 0;  i < m_LowerBytes.Length && (Lowerthan || Greaterthan); i++)
                    {
                        if ((Lowerthan && ProbeBytes[i] < m_LowerBytes[i])    // This is not our range 
                          || (Greaterthan && ProbeBytes[i] > m_UpperBytes[i]))
                        {
                            NotInRange = true;
                        }
                        // Only if this byte was the same in the lower and the upper border, because we already checked this border and it was OK
                        // then we have to check further (but only concerning the upper border - or vice versa, so we set the switch Lower or Greater to false)
                        Lowerthan &= ProbeBytes[i] == m_LowerBytes[i];    // This byte was the same as in the lower border
                        Greaterthan &= ProbeBytes[i] == m_UpperBytes[i];  // This byte was the same as in the upper border        
                    }
                }

                if (NotInRange)
                {
                    bIsThisAddressInRange = false;
                }
                else
                {
                    bIsThisAddressInRange = true;
                }
            }

            return bIsThisAddressInRange;
        }

    }
}
