using System;

namespace WebSocketLibrary
{
    /// <summary>
    /// Native Winsock error codes, compared against the code taken from an exception in the receive
    /// loop.
    /// </summary>
    public class Wsa
    {
        public const Int32 c_WSAEWOULDBLOCK = 10035;
        public const Int32 c_WSAECONNABORTED = 10053; // Connection aborted
        public const Int32 c_WSAECONNRESET = 10054; // Connection reset by peer
        public const Int32 c_WSAENOTCONN = 10057; // Socket is not connected
        public const Int32 c_WSAETIMEDOUT = 10060; // Connection timed out
        public const Int32 c_WSAECONNREFUSED = 10061; // Connection refused
        public const Int32 c_WSAEHOSTUNREACH = 10065; // No route to host
    }
}
