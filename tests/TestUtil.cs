/*
 * Shared helpers for the tests. WaitFor polls a condition every 20 ms until it holds or the
 * timeout passes. FreePort returns a loopback port that can be bound for both TCP and UDP at the
 * moment of the check.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IDCam.Tests
{
    internal static class TestUtil
    {
        /// <summary>Waits until the condition holds, at most timeout ms.</summary>
        public static bool WaitFor(Func<bool> condition, int timeout = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is tested again after each sleep, so a condition that turns true
                // during the last sleep still returns true.
                if (watch.ElapsedMilliseconds > timeout)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>A TCP and UDP port on 127.0.0.1 that nothing listens on now.</summary>
        public static int FreePort()
        {
            while (true)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The listener is stopped so the caller can bind the port. If the UDP bind fails,
                // the port is busy for UDP and the loop draws a new one.
                listener.Stop();
                try
                {
                    new UdpClient(port).Close();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
