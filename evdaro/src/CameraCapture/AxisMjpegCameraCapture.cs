/*
 * Extends the MJPEG reader for Axis cameras. The base reader's stream-opened and stream-closed
 * hooks become ConnectionStateChanged events, raised through the camera's synchronization object.
 * SerialNumber and SerialNumberState are set from outside, and outside code calls
 * OnSerialNumberQueried to announce the result.
 */
using System;
using System.ComponentModel;
using evdaro.Assorted;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// An Axis network camera's MJPEG stream. It reports whether its stream is open, and keeps the
    /// serial number that the program finds for it.
    /// </summary>
    public class AxisMjpegCameraCapture : MjpegCameraCapture
    {
        public enum SerialNumberStates
        {
            Searching,
            Queried
        }

        /// <summary>
        /// The new keyword hides the base Settings with the Axis type. The base
        /// MjpegCameraCapture.Settings stays null here, because only the public base constructor
        /// sets it and this class uses the protected one.
        /// </summary>
        public new AxisMjpegCameraCaptureSettings Settings { get; }

        public string SerialNumber { get; set; }

        public SerialNumberStates SerialNumberState { get; set; }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        public event EventHandler SerialNumberQueried;

        /// <summary>
        /// Passes the settings' Url to the base reader as the stream address; Host is not used in
        /// this class.
        /// </summary>
        public AxisMjpegCameraCapture(ISynchronizeInvoke sync, AxisMjpegCameraCaptureSettings settings)
            : base(sync, settings, settings.Url)
        {
            Settings = settings;
        }

        public void OnSerialNumberQueried()
        {
            // This event is raised directly on the calling thread, unlike the connection events,
            // which go through the synchronization object.
            SerialNumberQueried?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnStreamOpened()
        {
            // Runs on the reader thread once the 200 response and its headers have been read.
            OnConnectionStateChanged(ConnectionStateChangedEventArgs.ConnectionStates.Connected);
        }

        protected override void OnStreamClosed()
        {
            OnConnectionStateChanged(ConnectionStateChangedEventArgs.ConnectionStates.Disconnected);
        }

        private void OnConnectionStateChanged(ConnectionStateChangedEventArgs.ConnectionStates state)
        {
            Events.OnEvent(ConnectionStateChanged, this, new ConnectionStateChangedEventArgs { ConnectionState = state }, synchronizationObject);
        }
    }
}
