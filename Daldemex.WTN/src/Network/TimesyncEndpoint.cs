/*
 * Fixed endpoint address and command ids for the time-sync endpoint.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class TimesyncEndpoint
    {
        #region Properties

        /// <summary>
        /// Same value, 8, as TIMESYNCPROFILE_REMOTING_ENDPOINT in NetworkPacketHeader's endpoint
        /// enum.
        /// </summary>
        private const byte _address = 0x08;

        public static byte Address
        {
            get { return _address; }
        }

        #endregion

        //+++++++++++++++++++++++++++++++++
        //  CommandId
        //+++++++++++++++++++++++++++++++++

        #region enums

        public enum CommandId : byte
        {
            AliveMessage = 0x01,
        }

        #endregion
    }
}
