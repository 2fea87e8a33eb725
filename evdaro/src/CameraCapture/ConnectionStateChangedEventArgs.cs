/*
 * Event data telling whether a camera's stream is now connected or disconnected.
 */
using System;

namespace evdaro.CameraCapture
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public enum ConnectionStates
        {
            Disconnected,
            Connected
        }

        public ConnectionStates ConnectionState { get; set; }
    }
}
