/*
 * Wraps a System.IO.Ports serial port that is configured from CommunicationSettings and served by
 * two background threads, which Connect starts and Disconnect aborts. The receiver thread works in
 * one of two modes, chosen by settings.UseStreamSerialization. In one mode it polls for raw bytes
 * and raises BytesReceived. In the other it deserializes objects from the port stream with a
 * BinaryFormatter and raises ObjectReceived. Send queues byte arrays or objects under a single
 * lock, and the sender thread drains both queues onto the port. All events except PinChanged are
 * raised through Events.OnEvent together with the synchronization object given to the constructor.
 */
using evdaro.Assorted;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace evdaro.Communication.Serial
{
    /// <summary>
    /// Utility class for serial communication
    /// </summary>
    public class SerialPort
    {
        /// <summary>
        /// The applications serial port
        /// </summary>
        private System.IO.Ports.SerialPort _port = null;

        /// <summary>
        /// The synchronization object used to synchronize access to the port
        /// </summary>
        protected System.ComponentModel.ISynchronizeInvoke synchronizationObject;

        /// <summary>
        /// Event that fires the connection state changed event
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>
        /// Event that fires when bytes are received from the serial port as byte arrays
        /// </summary>
        public event EventHandler<BytesReceivedEventArgs> BytesReceived;

        /// <summary>
        /// Event that fires when a text line has been sent
        /// </summary>
        public event EventHandler<LineSentEventArgs> LineSent;

        /// <summary>
        /// Event that fires upon debug messages
        /// </summary>
        public event EventHandler<DebugOccuredEventArgs> DebugOccured;

        /// <summary>
        /// Event that fires when an object is received
        /// </summary>
        public event EventHandler<ObjectReceivedEventArgs> ObjectReceived;

        /// <summary>
        /// Binary formatter to serialize/deserialize objects
        /// </summary>
        BinaryFormatter formatter = new BinaryFormatter { Binder = new ReceivedTypesBinder() };

        /// <summary>
        /// The thread that takes care of receiving bytes from the serial port
        /// </summary>
        Thread thdReceiver;

        /// <summary>
        /// The thread that takes care of sending data from the internal line send buffer to the serial port
        /// </summary>
        Thread thdSender;

        /// <summary>
        /// Buffer of objects to send to the serial port
        /// </summary>
        Queue<object> toSend = new Queue<object>();

        /// <summary>
        /// Buffer of bytes send to the serial port
        /// </summary>
        Queue<byte[]> bytesToSend = new Queue<byte[]>();

        /// <summary>
        /// Settings that apply to this instance
        /// </summary>
        CommunicationSettings settings;

        /// <summary>
        /// Event fired when serial pins change
        /// </summary>
        public event EventHandler<SerialPinChangedEventArgs> PinChanged;

        /// <summary>
        /// Cached last-seen line states, used by _port_PinChanged to raise PinChanged only on a
        /// real change: shouldBeClear holds DSR, shouldBeHolding holds CTS and
        /// carrierShouldBeDetected holds CD. All three start as false.
        /// </summary>
        bool shouldBeClear;
        bool shouldBeHolding;
        bool carrierShouldBeDetected;

        /// <summary>
        /// Only configures the port; opening it is left to Connect. Corrected values are written
        /// back into settings.SerialSettings, so the caller's settings object reflects them
        /// afterwards.
        /// </summary>
        public SerialPort(ISynchronizeInvoke synchronizationObject, CommunicationSettings settings)
        {
            this.synchronizationObject = synchronizationObject;
            this.settings = settings;

            _port = new System.IO.Ports.SerialPort();

            // An empty port name is replaced here, and the replacement is stored in the shared
            // settings as well as applied to the port.
            if (settings.SerialSettings.Port == "")
            {
                settings.SerialSettings.Port = "COM1 (default)";
            }

            _port.PortName = settings.SerialSettings.Port;
            _port.BaudRate = settings.SerialSettings.Baudrate;

            _port.Handshake = settings.SerialSettings.Handshake;

            // RTS and DTR are driven from UseHardwareHandshakeWhenNone only when no handshake is
            // configured. With any other handshake mode both are left as the port sets them.
            if (_port.Handshake == Handshake.None)
            {
                _port.RtsEnable = settings.SerialSettings.UseHardwareHandshakeWhenNone;
                _port.DtrEnable = settings.SerialSettings.UseHardwareHandshakeWhenNone;
            }

            // Clamps the data bits to the range 5 to 8 and stores the result in the settings, so 9
            // becomes 8 and 3 becomes 5.
            if (settings.SerialSettings.Databits < 5)
            {
                settings.SerialSettings.Databits = 5;
            }
            else if (settings.SerialSettings.Databits > 8)
            {
                settings.SerialSettings.Databits = 8;
            }

            _port.DataBits = settings.SerialSettings.Databits;

            _port.Parity = settings.SerialSettings.Parity;

            // StopBits.None is turned into StopBits.One, both in the settings and on the port.
            if (settings.SerialSettings.Stopbits == StopBits.None)
            {
                settings.SerialSettings.Stopbits = StopBits.One;
            }

            _port.StopBits = settings.SerialSettings.Stopbits;

            // Bounds a blocked write from the sender thread or SendSynchronous to 500 ms; after
            // that the write throws and the error is reported through DebugOccured instead of
            // stalling the caller.
            _port.WriteTimeout = 500;

            // Subscribed once for the lifetime of the instance, independent of Connect and
            // Disconnect.
            _port.PinChanged += _port_PinChanged;
        }

        #region Event invocation methods
        /// <summary>
        /// Fires the ConnectionStateChanged event
        /// </summary>
        /// <param name="connectionState"></param>
        protected void OnConnectionStateChanged(enumConnectionState connectionState)
        {
            // These On* methods are called from the receiver and sender threads as well as from
            // the caller's thread, so every event carries the synchronization object passed to the
            // constructor.
            Events.OnEvent<PortConnectionStateChangedEventArgs>(ConnectionStateChanged,
                                                                this,
                                                                new PortConnectionStateChangedEventArgs()
                                                                {
                                                                    ConnectionState = connectionState
                                                                },
                                                                this.synchronizationObject);
        }

        /// <summary>
        /// Fires the LineSent event
        /// </summary>
        /// <param name="line"></param>
        protected void OnLineSent(string line)
        {
            Events.OnEvent<LineSentEventArgs>(LineSent, this, new LineSentEventArgs() { Line = line }, this.synchronizationObject);
        }

        /// <summary>
        /// Fires the BytesReceived event
        /// </summary>
        /// <param name="bytes"></param>
        protected void OnBytesReceived(byte[] bytes)
        {
            Events.OnEvent<BytesReceivedEventArgs>(this.BytesReceived, this, new BytesReceivedEventArgs() { Bytes = bytes }, this.synchronizationObject);
        }

        /// <summary>
        /// Fires the DebugOccured event
        /// </summary>
        /// <param name="debug"></param>
        protected void OnDebugOccured(string debug)
        {
            Events.OnEvent<DebugOccuredEventArgs>(this.DebugOccured, this, new DebugOccuredEventArgs() { Message = debug }, this.synchronizationObject);
        }

        /// <summary>
        /// Fires the ObjectReceived event
        /// </summary>
        /// <param name="obj"></param>
        protected void OnObjectReceived(object obj)
        {
            Events.OnEvent<ObjectReceivedEventArgs>(this.ObjectReceived, this, new ObjectReceivedEventArgs() { Object = obj }, this.synchronizationObject);
        }
        #endregion Event invocation methods

        #region Internal data receiver thread
        /// <summary>
        /// Handles receiving data from the serial port thread
        /// </summary>
        private void ReceiveInThread()
        {
            // Loops until the thread is aborted, which surfaces as ThreadAbortException and breaks
            // out. Every other exception is reported or swallowed, and the loop keeps running.
            while (true)
            {
                try
                {
                    // Raw mode polls BytesToRead and sleeps 1 ms whenever nothing is pending or
                    // the port is closed, which keeps the loop from spinning at full speed.
                    if (!this.settings.UseStreamSerialization)
                    {
                        //Put the received bytes in internal buffer:
                        if (_port.IsOpen)
                        {
                            int c = this._port.BytesToRead;

                            if (c > 0)
                            {
                                // Reads everything pending in one go: with 12 bytes waiting, one
                                // 12-byte array is raised as a single BytesReceived. Chunks follow
                                // arrival timing, not the sender's message boundaries.
                                byte[] bytes = new byte[_port.BytesToRead];
                                _port.Read(bytes, 0, bytes.Length);
                                OnBytesReceived(bytes);
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    else if (_port.IsOpen)
                    {
                        // In stream mode Deserialize blocks on the port's BaseStream until a
                        // complete object has been read, resolving types through
                        // ReceivedTypesBinder. This branch has no sleep.
                        OnObjectReceived(formatter.Deserialize(_port.BaseStream));
                    }

                    // When the port is found closed, Disconnect is called from this thread.
                    // Disconnect aborts thdReceiver, which is this thread, so the resulting
                    // ThreadAbortException ends the loop.
                    if (!_port.IsOpen)
                    {
                        Disconnect();
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (InvalidOperationException ex)
                {
                    try
                    {
                        // The closed-port message is filtered out, so closing during a read does
                        // not flood DebugOccured. The inner try/catch keeps an exception thrown by
                        // a DebugOccured handler from escaping the loop.
                        if (!ex.Message.Contains("The port is closed."))
                        {
                            OnDebugOccured("Receiver thread exception: " + ex.Message);
                        }
                    }
                    catch
                    {
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        OnDebugOccured("Receiver thread exception: " + ex.Message);
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion Internal data receiver thread

        #region Internal data sender thread
        /// <summary>
        /// Returns immediately. The array is written later by the sender thread, in FIFO order, and
        /// only while that thread is running after Connect.
        /// </summary>
        public void Send(byte[] bytes)
        {
            lock (this.bytesToSend)
            {
                this.bytesToSend.Enqueue(bytes);
            }
        }
        /// <summary>
        /// Locks on bytesToSend rather than toSend, so both queues share one lock with the dequeues
        /// in SendInThread. The object is serialized by the sender thread whatever
        /// UseStreamSerialization says.
        /// </summary>
        public void Send(object obj)
        {
            lock (this.bytesToSend)
            {
                this.toSend.Enqueue(obj);
            }
        }
        /// <summary>
        /// Writes on the caller's thread and bypasses both queues, so these bytes can overtake data
        /// that is still queued. It blocks for at most WriteTimeout, and failures are raised as
        /// DebugOccured rather than thrown.
        /// </summary>
        public void SendSynchronous(byte[] bytes)
        {
            try
            {
                this._port.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                OnDebugOccured("Exception when sending: " + ex.Message);
            }
        }

        /// <summary>
        /// Each pass writes at most one byte array and one object, then sleeps 1 ms; three queued
        /// arrays therefore take three passes. The counts are read without the lock, but in this
        /// class only this thread dequeues, so a positive count still holds when Dequeue runs.
        /// </summary>
        private void SendInThread()
        {
            while (true)
            {
                try
                {
                    //First send raw bytes:
                    int numberOfByteArraysToSend = this.bytesToSend.Count;

                    if (numberOfByteArraysToSend > 0)
                    {
                        byte[] bytes;
                        lock (this.bytesToSend)
                        {
                            bytes = this.bytesToSend.Dequeue();
                        }

                        // Reports the write timeout before each raw write and the remaining output
                        // buffer count after it.
                        OnDebugOccured("Write timeout is set to " + this._port.WriteTimeout + "ms");
                        this._port.Write(bytes, 0, bytes.Length);
                        OnDebugOccured("Bytes to write: " + this._port.BytesToWrite);
                    }

                    //then the objects:
                    if (toSend.Count > 0)
                    {
                        object toWrite;
                        lock (this.bytesToSend)
                        {
                            toWrite = toSend.Dequeue();
                        }

                        // A queued null is dequeued and dropped without writing anything.
                        if (toWrite != null)
                        {
                            this.formatter.Serialize(this._port.BaseStream, toWrite);
                        }
                    }

                    Thread.Sleep(1);
                }
                catch (ThreadAbortException)
                {
                    // Abort ends the loop. InvalidOperationException is ignored because it is
                    // expected while the port is closed, and the other errors are reported with
                    // their type name before the loop continues.
                    break;
                }
                catch (System.Runtime.Serialization.SerializationException ex)
                {
                    OnDebugOccured("Serialization error: " + ex.Message + ", thrown by " + ex.GetType().Name + "!");
                }
                catch (System.IO.IOException ex)
                {
                    OnDebugOccured("IO error: " + ex.Message + ", thrown by " + ex.GetType().Name + "!");
                }
                catch (InvalidOperationException)
                {
                    //happens when the port is closed
                }
                catch (Exception ex)
                {
                    OnDebugOccured("Exception " + ex.GetType().Name + " occured: " + ex.Message + ", thrown by " + ex.GetType().Name + "!");
                }
            }
        }
        #endregion Internal data sender thread

        #region Methods
        /// <summary>
        /// Connect
        /// </summary>
        public void Connect()
        {
            try
            {
                // If Open throws, the catch reports it and no threads are started.
                // ConnectionStateChanged is raised afterwards either way, based on the real IsOpen
                // state.
                _port.Open();
                if (_port.IsOpen)
                {
                    //Start the internal receiver thread
                    thdReceiver = new Thread(new ThreadStart(ReceiveInThread));
                    // Background threads do not keep the process alive. The port name in the
                    // thread names tells instances apart.
                    thdReceiver.IsBackground = true;
                    thdReceiver.Name = _port.PortName + " receiving thread";
                    thdReceiver.Start();

                    //Start the internal sender thread
                    thdSender = new Thread(new ThreadStart(SendInThread));
                    thdSender.IsBackground = true;
                    thdSender.Name = _port.PortName + " sending thread";
                    thdSender.Start();
                }
            }
            catch (Exception ex)
            {
                this.OnDebugOccured("Exception when connecting to: " + ex.Message);
            }
            OnConnectionStateChanged(_port.IsOpen ? enumConnectionState.Connected : enumConnectionState.Disconnected);
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // Closes first so a blocking read or write fails out, then reports the state, then
                // aborts both threads.
                _port.Close();
            }
            catch (System.Exception ex)
            {
                OnDebugOccured("Exception when disconnecting: " + ex.Message);
            }
            // Reports Disconnected unless Close failed and left the port open.
            OnConnectionStateChanged(_port.IsOpen ? enumConnectionState.Connected : enumConnectionState.Disconnected);

            try
            {
                thdReceiver?.Abort();
                thdSender?.Abort();
            }
            catch (Exception ex)
            {
                OnDebugOccured("Exception when aborting threads: " + ex.Message);
            }
        }

        /// <summary>
        /// AvailablePorts queries the system's port names on every access, and each property
        /// returns a new array. The baud rate list matches the one BaudrateConverter offers.
        /// </summary>
        public static string[] AvailablePorts => System.IO.Ports.SerialPort.GetPortNames();
        public static int[] ValidBaudrates => new[] { 2400, 4800, 9600, 19200, 38400 };
        public static int[] ValidDatabits => new[] { 5, 6, 7, 8, 9 };

        #endregion Methods

        #region Serial pins
        private void _port_PinChanged(object sender, System.IO.Ports.SerialPinChangedEventArgs e)
        {
            // Break and Ring are ignored. For CD, CTS and DSR the current line state is read and
            // compared with its cached value, so PinChanged fires only on an actual transition,
            // with the new state.
            switch (e.EventType)
            {
                case SerialPinChange.CDChanged:
                    bool r = this._port.CDHolding;
                    if (r != carrierShouldBeDetected)
                    {
                        this.carrierShouldBeDetected = r;

                        InvokePinChanged(SerialPins.CarrierDetected, r);
                    }
                    break;

                case SerialPinChange.Break:
                    break;

                case SerialPinChange.CtsChanged:
                    bool h = this._port.CtsHolding;
                    if (h != shouldBeHolding)
                    {
                        this.shouldBeHolding = h;
                        InvokePinChanged(SerialPins.ClearToSend, h);
                    }
                    break;

                case SerialPinChange.DsrChanged:
                    bool c = this._port.DsrHolding;
                    if (c != shouldBeClear)
                    {
                        this.shouldBeClear = c;
                        InvokePinChanged(SerialPins.DatasetReady, c);
                    }
                    break;

                case SerialPinChange.Ring:
                    break;
            }
        }

        private void InvokePinChanged(SerialPins pin, bool isSet)
        {
            // Unlike the other events, PinChanged is raised without the synchronization object, on
            // whichever thread raised the port's own PinChanged event.
            Events.OnEvent<SerialPinChangedEventArgs>(this.PinChanged, this, new SerialPinChangedEventArgs(pin, isSet));
        }

        /// <summary>
        /// Sets a serial pin to the given state
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="state"></param>
        internal void Set(SerialPins pin, bool state)
        {
            // Only DataTerminalReady can be set here; a request for any other pin is ignored
            // without an error.
            if(pin == SerialPins.DataTerminalReady)
            {
                this._port.DtrEnable = state;
            }
        }
        #endregion
    }
}
