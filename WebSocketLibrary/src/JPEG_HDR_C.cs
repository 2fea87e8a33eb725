using System;

namespace WebSocketLibrary
{
    /// <summary>
    /// Header values sent with an image frame; the two time stamps hold the same time in different
    /// types.
    /// </summary>
    public class JPEG_HDR_C
    {
        public short n16LineRate;          // Can have 1, 2, or 4 lines per RX timing module clock - has the same value for all frames of the same image
        public int nNumberOfLines;         // The number of line this module has sent
        public int n32FrameCount;             // This modules internal new frame counter
        public double dbLineTickInMicroSec;
        public double db64TimeStamp;
        public Int64 n64TimeStamp;
    }
}
