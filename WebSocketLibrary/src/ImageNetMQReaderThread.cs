/*
 * Runs a receive loop on a NetMQ subscriber socket connected to a configured URL, and hands each
 * received frame, as a fresh copy, to a processing stage. SetTheThreadParameter must be called
 * before ThreadProc, which otherwise just stops. ThreadProc is meant to run on its own thread.
 * ThreadLeaveWorkingLoop or ThreadStopRunning end it by clearing the shared run flag and by
 * unsubscribing or closing the socket the loop stored. Errors are recorded through
 * PropLastException, which passes them to a registered debug sink or to the debug output. Connect
 * failures and context termination are also reported to the reader interface, and a process memory
 * minimisation starts once every 31 frames.
 */
using System;
using NetMQ;
using NetMQ.Sockets;
using System.Threading;

namespace WebSocketLibrary
{
    /// <summary>
    /// Start parameters for the reader thread; only the URL and the processing stage are read here.
    /// </summary>
    public class IMZMQ_THREAD_PARAMETER
    {
        /// <summary>
        /// Passed unchanged to the subscriber socket's Connect; a malformed or unreachable address
        /// shows up as one of the caught connect exceptions, not as a failed start.
        /// </summary>
        public String strConnectUrl;
        public bool bDoRun;
        /// <summary>
        /// Copied into the reader when the parameters are set, so changing this field later has no
        /// effect on a reader that was already configured.
        /// </summary>
        public IJpegToProcessingStage hIToRecordingStage;
    }



    /// <summary>
    /// Receives frames from a subscriber socket on its own thread and passes each one on as a new
    /// buffer.
    /// </summary>
    public class ImageNetMQReaderThread
    {

        #region Public Property's

        /// <summary>
        /// Gates only the optional info and warning messages; error recording through
        /// PropLastException does not depend on it.
        /// </summary>
        private bool m_bDebugMode;

        /// <summary>
        /// Holds only the most recent error message; each new error overwrites the previous one.
        /// </summary>
        private String m_strLastException;

        public String PropLastException
        {
            get { return m_strLastException; }

            set
            {
                // Assigning null stores null and emits nothing, so it clears the last message
                // without reporting it.
                m_strLastException = value;
                if (m_strLastException != null)
                {
                    String strLastException = HLib.SaveFormat("NetMQThread Exception: {0}", m_strLastException);

                    if (m_hIWslDebugMessages != null)
                    {
                        m_hIWslDebugMessages.IWsNewDebugMessages(strLastException);
                    }
                    else
                    {
                        HLib.DebugWriteLine(strLastException);
                    }
                }
            }
        }



        public void WarningMessage(string format, params object[] args)
        {
            // Formats twice: first the caller's format with its arguments, then that text inside
            // the prefixed template.
            String strWarning = HLib.SaveFormat("NetMQThread WarningMessage: {0}", HLib.SaveFormat(format, args));

            if (m_hIWslDebugMessages != null)
            {
                m_hIWslDebugMessages.IWsNewDebugMessages(strWarning);
            }
            else
            {
                HLib.DebugWriteLine(strWarning);
            }
        }

        public void InfoMessage(string format, params object[] args)
        {
            String strWarning = HLib.SaveFormat("NetMQThread Info: {0}", HLib.SaveFormat(format, args));

            if (m_hIWslDebugMessages != null)
            {
                m_hIWslDebugMessages.IWsNewDebugMessages(strWarning);
            }
            else
            {
                HLib.DebugWriteLine(strWarning);
            }
        }








        private bool ReadTheDebugMode()
        {
            return (m_bDebugMode);
        }



        /// <summary>
        /// Optional sink; while it is null, every exception, warning and info message goes to
        /// HLib.DebugWriteLine.
        /// </summary>
        IWsDebugMessages m_hIWslDebugMessages;
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWslDebugMessages)
        {
            m_hIWslDebugMessages = hIWslDebugMessages;
        }


        IMZMQ_THREAD_PARAMETER m_hThreadParameter;
        INetMQImageReaderInterface m_hINetMQImageReaderInterface;
        IJpegToProcessingStage m_hIJpegToProcessingStage;

        /// <summary>
        /// The parameter object must not be null, since its processing stage is read here
        /// unchecked. Always returns 1.
        /// </summary>
        public int SetTheThreadParameter(IMZMQ_THREAD_PARAMETER hThreadParameter, INetMQImageReaderInterface hINetMQImageReaderInterface)
        {
            ReadTheDebugMode();

            m_hThreadParameter = hThreadParameter;
            m_hINetMQImageReaderInterface = hINetMQImageReaderInterface;
            // Cached separately so the per-frame path reads one field instead of going through the
            // parameter object.
            m_hIJpegToProcessingStage = hThreadParameter.hIToRecordingStage;

            return (1);
        }

        #endregion


        #region Thread Methode

        /// <summary>
        /// Shared without a lock between the loop thread, which reads it once per iteration, and
        /// the callers of the two stop methods, which clear it.
        /// </summary>
        bool m_bThreadRun = true;
        /// <summary>
        /// The empty topic subscribes to every message.
        /// </summary>
        String m_strTopic = String.Empty;

        /// <summary>
        /// Recorded only for the start message of the loop.
        /// </summary>
        Int32 m_nManagedThreadID;

        /// <summary>
        /// Each receive writes a new array reference here; the previous frame is not reused.
        /// </summary>
        Byte[] m_byFrameBuff;

        /// <summary>
        /// Tells ThreadLeaveWorkingLoop whether the loop may currently be waiting inside a receive.
        /// </summary>
        bool m_bReceiveAFrameInProgress = false;

        /// <summary>
        /// Incremented for every frame handed to the copy step, before the null check there.
        /// </summary>
        Int32 m_nReceivedFrameCounter;
        

        public void ThreadProc()
        {
            // Without parameters no socket is created, and control falls straight through to
            // ThreadStopRunning.
            if (m_hThreadParameter!=null)
            {
                m_nManagedThreadID = Thread.CurrentThread.ManagedThreadId;

                // Re-arms the loop flag so the same object can run again after a stop.
                if (!m_bThreadRun)
                {
                    m_bThreadRun = true;
                }

                try
                {
                    // Subscriber socket subscribes to all messages (empty string)
                    using (var subSocket = new SubscriberSocket())
                    {
                        // A socket just created with new is never null, so this block always runs.
                        if (subSocket != null)
                        {
                            // Kept so another thread can unsubscribe and close the socket to
                            // unblock the receive.
                            m_hSubSocket = subSocket;
                            // Connecting to publisher
                            try
                            {
                                // A failed connect is reported but the loop still starts and keeps
                                // trying to receive.
                                subSocket.Connect(m_hThreadParameter.strConnectUrl);
                            }
                            catch (NetMQ.TerminatingException ex) 
                            {
                                PropLastException = ex.Message;
                                ForwardINetMQThreadConnectException(ex.Message);
                            }
                            catch (System.ObjectDisposedException ex)
                            {
                                PropLastException = ex.Message;
                                ForwardINetMQThreadConnectException(ex.Message);
                            }
                            catch (NetMQ.AddressAlreadyInUseException ex)
                            {
                                PropLastException = ex.Message;
                                ForwardINetMQThreadConnectException(ex.Message);
                            }
                            catch (NetMQ.NetMQException ex)
                            {
                                PropLastException = ex.Message;
                                ForwardINetMQThreadConnectException(ex.Message);
                            }
                            catch (Exception ex)
                            {
                                PropLastException = ex.Message;
                                ForwardINetMQThreadConnectException(ex.Message);
                            }
                            

                            // All messages are subscribed
                            try
                            {
                                // A subscriber socket without a subscription delivers no messages
                                // at all, so a failure here is recorded and the loop then receives
                                // nothing.
                                subSocket.Subscribe(m_strTopic);
                            }
                            catch (Exception ex)
                            {
                                PropLastException = ex.Message;
                            }
                            
                        }

                        if (m_bDebugMode)
                        {
                            InfoMessage("ImageNetMQReaderThread work loop is started with the ThreadID={0}", m_nManagedThreadID);
                        }

                        // The receive waits at most a second, so clearing the flag ends the loop
                        // even when no frame comes.
                        while (m_bThreadRun)
                        {
                            if (subSocket!=null)
                            {
                                try
                                {
                                    m_bReceiveAFrameInProgress = true;
                                    // On a one-second timeout, continue goes back to the flag
                                    // check, and the in-progress flag stays true.
                                    if (!subSocket.TryReceiveFrameBytes(TimeSpan.FromSeconds(1), out m_byFrameBuff))
                                        continue;
                                    // Stays true if the receive throws, so a later leave request
                                    // still unsubscribes.
                                    m_bReceiveAFrameInProgress = false;
                                    // Processing runs on this thread, so the time the stage takes
                                    // delays the next receive.
                                    CopyOutThisImageFrameAndProcessIt(m_byFrameBuff);
                                    // Counted only for frames that arrived, not for receive
                                    // timeouts.
                                    DoCyclicCompactTheMemory();
                                }
                                catch (System.ObjectDisposedException ex)
                                {
                                    PropLastException = ex.Message;
                                }
                                catch (NetMQ.NetMQException ex)
                                {
                                    // For any other NetMQ error the message is only recorded, and
                                    // the loop carries on with the next receive.
                                    PropLastException = ex.Message;
                                    // Termination is recognised by the exact message text, so a
                                    // different wording in the library goes unnoticed.
                                    if (ex.Message == "CheckContextTerminated - yes, is terminated.")
                                    {
                                        if (m_hINetMQImageReaderInterface != null)
                                        {
                                            m_hINetMQImageReaderInterface.INetMQTerminationMessage(ex.Message);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The native code is used only when a user disconnect is in
                                    // progress.
                                    Int32 dwLastNativeError = HLib.GiveMeTheNativeErrorCode(ex);

                                    // During a user disconnect, would-block and connection-reset
                                    // errors are expected and not recorded.
                                    if (m_bUserDisconnectIsInProgress)
                                    {
                                        if (!SocketExceptionHandlerInReceiveLoop(ex, dwLastNativeError))
                                        {
                                            PropLastException = ex.Message;
                                        }
                                    }
                                    else
                                    {
                                        PropLastException = ex.Message;
                                    }
                                }
                            }
                        }
                        
                    }
                }
                catch (OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                
            }

            // Runs on every exit path, also when no parameters were set.
            ThreadStopRunning();

            if (m_bDebugMode)
            {
                InfoMessage("###ImageNetMQReaderThread work loop end");
            }
        }

        /// <summary>
        /// Returns true only for would-block and connection-reset codes while the socket is still
        /// held, so the caller skips recording them; any other code returns false.
        /// </summary>
        private bool SocketExceptionHandlerInReceiveLoop(Exception ex, Int32 nNativeErrorCode)
        {
            bool bRetVal = false;

            // After ThreadStopRunning has closed the socket and set this reference to null, even
            // the two expected codes return false and are recorded.
            if (m_hSubSocket!=null)
            {
                switch (nNativeErrorCode)
                {
                    case Wsa.c_WSAEWOULDBLOCK:
                        bRetVal = true;
                        if (m_bDebugMode)
                        {
                            WarningMessage("WSAEWOULDBLOCK={0}", nNativeErrorCode);
                        }
                        break;

                    case Wsa.c_WSAECONNRESET:
                        bRetVal = true;
                        if (m_bDebugMode)
                        {
                            WarningMessage("WSAECONNRESET={0}", nNativeErrorCode);
                        }
                        break;
                }
            }

            return (bRetVal);
        }

        const Int32 c_CompactThreshold = 30;

        Int32 m_nCompactCounter;
        private void DoCyclicCompactTheMemory()
        {
            m_nCompactCounter++;
            // Triggers on every 31st frame, because the counter must exceed 30.
            if (m_nCompactCounter > c_CompactThreshold)
            {
                m_nCompactCounter = 0;
                // Example: the counter runs 1, 2, … 31; on the 31st frame it is reset to 0 and
                // this call starts. The counter is not reset when the loop starts again.
                HLib.StartMinimizeMemoryAsProcess();
            }
        }

        /// <summary>
        /// Without a registered reader interface the connect failure is only recorded, not
        /// forwarded.
        /// </summary>
        private void ForwardINetMQThreadConnectException(String strMessage)
        {
            if (m_hINetMQImageReaderInterface!=null)
            {
                m_hINetMQImageReaderInterface.INetMQThreadConnectException(strMessage);
            }
        }




        /// <summary>
        /// Returns the length of the received frame, or 0 for a null frame; a frame is passed on
        /// only when both the stage and the copy exist.
        /// </summary>
        private Int32 CopyOutThisImageFrameAndProcessIt(Byte[] byFrameBuff)
        {
            Int32 nLength = 0;

            m_nReceivedFrameCounter++; 

            if (byFrameBuff!=null)
            {
                nLength = byFrameBuff.Length;
                // Copies the frame so the stage owns a buffer that the next receive does not
                // touch.
                Byte[] byRet = FastCopyAndCreateNewBuffer(byFrameBuff, nLength);
                if (m_hIJpegToProcessingStage != null)
                {
                    if (byRet != null)
                    {
                        // The length passed alongside the buffer equals the copy's own length,
                        // since the copy was allocated with exactly nLength bytes.
                        m_hIJpegToProcessingStage.IAsyJpegImageBlock(byRet, nLength);
                    }
                }
            }

            return (nLength);
        }




        /// <summary>
        /// Returns a new array holding the first nLength bytes of the receive buffer, or null when
        /// the allocation fails; copy errors are only recorded.
        /// </summary>
        private Byte[] FastCopyAndCreateNewBuffer(Byte[] byReceiveFrameBuff, Int32 nLength)
        {
            Byte[] byReturnBuff = null;

            try
            {
                // For a failed allocation the copy below then fails too and null is returned, so
                // no frame is passed on.
                byReturnBuff = new Byte[nLength];
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            
            try
            {
                Array.Copy(byReceiveFrameBuff, byReturnBuff, nLength);
            }
            catch (ArgumentNullException ex)
            {
                PropLastException = ex.Message;
            }
            catch (RankException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArrayTypeMismatchException ex)
            {
                PropLastException = ex.Message;
            }
            catch (InvalidCastException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            return (byReturnBuff);
        }

        /// <summary>
        /// Unsubscribes only while a receive is waiting; otherwise the loop ends at its next check
        /// of the flag.
        /// </summary>
        public void ThreadLeaveWorkingLoop()
        {
            // While the loop is processing a frame or is between receives, only the run flag is
            // cleared below.
            if (m_bReceiveAFrameInProgress)
            {
                SaveUnsubscribeTheSocket();

                if (m_bDebugMode)
                {
                    InfoMessage("ThreadLeaveWorkingLoop bReceiveAFrameInProgress={0}", m_bReceiveAFrameInProgress);
                }
            }
            
            // The loop sees this at its next check, at the latest once the current receive reaches
            // its one-second timeout.
            m_bThreadRun = false;
        }

        private void SaveUnsubscribeTheSocket()
        {
            if (m_hSubSocket!=null)
            {
                try
                {
                    m_hSubSocket.Unsubscribe(m_strTopic);
                }
                catch (System.ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
        }

        /// <summary>
        /// Set by ThreadStopRunning; from then on the receive loop filters the expected socket
        /// errors instead of recording them.
        /// </summary>
        bool m_bUserDisconnectIsInProgress;
        NetMQ.Sockets.SubscriberSocket m_hSubSocket;

        public void ThreadStopRunning()
        {
            // Cleared first so the loop exits at its next check even if the unsubscribe or close
            // below fails.
            m_bThreadRun = false;

            if (m_hSubSocket != null)
            {
                // Set before closing so that exceptions thrown in the receive loop are treated as
                // part of the disconnect.
                m_bUserDisconnectIsInProgress = true;
                // Any exception from unsubscribing or closing a socket that the loop's using block
                // has already disposed is only recorded.
                SaveUnsubscribeTheSocket();
                try
                {
                    m_hSubSocket.Close();
                    // Cleared only after a successful close; if the close throws, the reference is
                    // kept and a later call tries again.
                    m_hSubSocket = null;
                }
                catch (System.ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
        }
        #endregion
    }
}
