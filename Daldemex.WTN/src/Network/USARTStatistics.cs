/*
 * Alive-message record holding two USART statistics entries, each an error count and an RFU byte
 * read from consecutive buffer bytes.
 */
#region Using directives
using System;
using log4net.Appender;
using log4net.Layout;
using log4net;
#endregion

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class USARTStatistics : AliveMessageItemType
    {
        #region Properties

        private const int UsartStatisticsSize = 2;
        
        #endregion

        public enum Index
        {
            HalUsartStatistics = 1
        }

        /// <summary>
        /// Plain holder for one entry's two bytes, detached from the record's buffer.
        /// </summary>
        public class HalUsartStatistics
        {
            public HalUsartStatistics(byte errorCount, byte rfu)
            {
                ErrorCount = errorCount;
                RFU = rfu;
            }

            public byte ErrorCount { get; set; }

            public byte RFU { get; set; }
        }

        #region Constructors

        public USARTStatistics(byte[] data) : base(data)
        {
        }

        #endregion

        #region Public methods

        public HalUsartStatistics[] HalUsarStatistics
        {
            get
            {
                // Entry i takes bytes 1 + 2i and 2 + 2i, so the two entries cover bytes 1–4. Each
                // read builds new objects, and setting their properties does not write back to the
                // buffer.
                var retVal = new HalUsartStatistics[UsartStatisticsSize];

                for (int i = 0; i < UsartStatisticsSize; i++)
                {
                    byte errorCount = (_data[(int)Index.HalUsartStatistics + (2*i)]);
                    byte rfu = (_data[(int) Index.HalUsartStatistics + (2*i) + 1]);

                    retVal[i] = new HalUsartStatistics(errorCount, rfu);
                }

                return retVal;
            }
        }

        #endregion
    }
}
