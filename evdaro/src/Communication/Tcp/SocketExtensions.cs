/*
 * Turns on TCP keep-alive for a socket with an idle time and probe interval in milliseconds, set
 * through the KeepAliveValues I/O control. The parameterless overload passes the defaults below.
 * Socket errors are written to the console and not rethrown.
 */
using System;

namespace evdaro.Communication.Tcp
{
    public static class SocketExtensions
    {
        /// <summary>
        /// Default idle time before the first probe, and also the lowest time accepted.
        /// </summary>
        private const ulong tcp_keep_alive_milliseconds = 1000;
        /// <summary>
        /// Default gap between probes, and also the lowest interval accepted.
        /// </summary>
        private const ulong tcp_keep_alive_interval_milliseconds = 250;

        /// <summary>
        /// Width of each packed field, so only the low 32 bits of each value are written.
        /// </summary>
        private static int bytesInULong = 4;
        private static int bitsInByte = 8;


        public static void SetKeepAlive(this System.Net.Sockets.Socket socket)
        {
            SetKeepAlive(socket, tcp_keep_alive_milliseconds, tcp_keep_alive_interval_milliseconds);
        }
        /// <summary>
        /// Example: time 500 and interval 100 become 1000 and 250, while a zero in either leaves
        /// the socket untouched.
        /// </summary>
        public static void SetKeepAlive(this System.Net.Sockets.Socket socket, ulong time, ulong interval)
        {
            if (time == 0 || interval == 0)
            {
                return;
            }
            if (time > 0)
            {
                if (time < tcp_keep_alive_milliseconds)
                {
                    time = tcp_keep_alive_milliseconds;
                }
                if (interval < tcp_keep_alive_interval_milliseconds)
                {
                    interval = tcp_keep_alive_interval_milliseconds;
                }
            }
            try
            {
                // The first field is the on flag, which is always 1 here after the early return.
                ulong[] keepAliveOptions = new ulong[3] { (ulong)(time == 0 || interval == 0 ? 0 : 1), time, interval };
                byte[] optionInValue = new byte[3 * bytesInULong];
                for (int i = 0; i < keepAliveOptions.Length; i++)
                {
                    // Puts the least significant byte at the lowest offset, so 1000 (0x3E8) packs
                    // as E8 03 00 00.
                    optionInValue[i * bytesInULong + 3] = (byte)((keepAliveOptions[i] >> ((bytesInULong - 1) * bitsInByte)) & 0xff);
                    optionInValue[i * bytesInULong + 2] = (byte)((keepAliveOptions[i] >> ((bytesInULong - 2) * bitsInByte)) & 0xff);
                    optionInValue[i * bytesInULong + 1] = (byte)((keepAliveOptions[i] >> ((bytesInULong - 3) * bitsInByte)) & 0xff);
                    optionInValue[i * bytesInULong] = (byte)((keepAliveOptions[i] >> ((bytesInULong - 4) * bitsInByte)) & 0xff);
                }
                byte[] optionOutValue = BitConverter.GetBytes(0);
                socket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, true);
                socket.IOControl(System.Net.Sockets.IOControlCode.KeepAliveValues, optionInValue, optionOutValue);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Callers cannot tell from a return value whether keep-alive was applied.
                Console.WriteLine(q.wp(32355), e.ErrorCode, e);
                return;
            }
            return;
        }
    }

}
