/*
 * Decodes the 267-byte OSALMemoryStatistics item. It holds a failure byte at offset 1, a 256-byte
 * block at offsets 2..257, a reserved byte at 258 and two 32-bit counters at 259 and 263.
 */
using System;
namespace Daldemex.WTN.Network {

    /// <summary>
    /// Used to send out heapAllocObjects etc.  - values
    /// only with AliveMessages
    /// </summary>
    [Serializable]
    public class OSALMemoryStatistics : AliveMessageItemType {

        /// <summary>
        /// Must match the gap between Index.HeapAllocObjects and Index.HeapRFU: 258 - 2 = 256.
        /// </summary>
        private int HeapAllocObjectsSize = 256;

        public enum Index {
            HeapAllocFailure = 1,
            HeapAllocObjects = 2,
            HeapRFU = 258,
            GcAttempts = 259,
            GcSuccess = 263
        }

        public OSALMemoryStatistics(byte[] data)
            : base(data) {
        }

        public byte HeapAllocFailure { get { return _data[(int)Index.HeapAllocFailure];}}
        public Byte[] HeapAllocObjects
        {
            get
            {
                // Builds a new copy on each call, so changes to the result do not reach _data.
                var item = new Byte[HeapAllocObjectsSize];
                Array.Copy(_data, (int) Index.HeapAllocObjects, item, 0, HeapAllocObjectsSize);
                return item;
            }
        }
        public byte HeapRFU { get { return _data[(int)Index.HeapRFU]; } }
        /// <summary>
        /// Read in machine byte order from bytes 259..262. GcSuccess follows at 263..266, which
        /// ends at the item's last byte.
        /// </summary>
        public UInt32 GcAttempts { get { return BitConverter.ToUInt32(_data, (int)Index.GcAttempts); } }
        public UInt32 GcSuccess { get { return BitConverter.ToUInt32(_data, (int)Index.GcSuccess); } }
    }
}
