/*
 * Drives a timer module over one TCP connection. Commands are queued as ASCII strings, and a 50 ms
 * timer sends them one at a time through a two-state machine that waits for an answer or a
 * timeout. An async receive loop splits incoming bytes into messages, decodes them by length and
 * prefix, and reports results through the static ITimerModuleInterface callback. A second path
 * switches the link into an RS485 mode, writes SLIP-framed binary commands straight to the socket
 * and switches back; while that mode flag is set, received bytes go to a SLIP decoder instead. A
 * successful connect starts receiving and queues an initialization sequence, and a zero-byte read
 * triggers a capped reconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Net;
using System.Net.Sockets;

using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

using System.Reflection;

using Daldemex.WTN.Command;
using Daldemex.WTN.Slip;
using Daldemex.WTN.Rs485;



namespace WebSocketLibrary
{
    /// <summary>
    /// Holds the socket, command queue, timer and decoding state for one connection. The debug
    /// sink, the interface callback and the last exception text are static fields, so registering
    /// them through one instance changes them for every instance.
    /// </summary>
    public class TimerModuleController : IDisposable
    {
        /// <summary>
        /// Static text of the most recent caught exception, written only through PropLastException.
        /// </summary>
        private static string m_strLastException = null;
        //---------------------------------------------------------
        private const int c_WaitWtn = 20;

        /// <summary>
        /// Passed as the address and terminal arguments of ChannelDelayTimeCommand in
        /// SetChannelDelayTime.
        /// </summary>
        private const byte c_Addr = 0;
        private const byte c_Terminal = 0;

        private const byte c_AckResponseOffset = 0x80;
        private const byte c_AckRespCRCOffset = 0xC0;
        
        /// <summary>
        /// Only a final Disconnect clears this. While it is true, a zero-byte read in
        /// OnReceiveCallBack calls Reconnect. ConnectToTheTimerModule sets it back to true after
        /// its own final disconnect.
        /// </summary>
        private bool m_bKeepTheConnectionAlive = true;

        /// <summary>
        /// Upper bound for Reconnect's count of consecutive calls with the same reason.
        /// </summary>
        private const int c_SameReconnectMax = 50;

        /// <summary>
        /// Size of the one receive buffer; a single completed read can deliver at most this many
        /// bytes.
        /// </summary>
        private const int c_ReceiveBufferSize = 100000;

        /// <summary>
        /// The time field of a channel message is taken from characters 10 through 22 (start 10,
        /// length 13).
        /// </summary>
        private const int c_ChanTimeStartIndex = 10;
        /// <summary>
        /// Its value 13 is also compared as a byte in TheAsciiModeSplitter and DecodeAsPhotocell to
        /// find message ends. DoTheTestMethode writes this same value, 0x0D, as '\r'.
        /// </summary>
        private const int c_ChanTimeSubStringLength = 13;

        /// <summary>
        /// With a 50 ms tick, Wait4Answer gives up when the counter exceeds 19. That happens on the
        /// 20th tick, about 20 × 50 = 1000 ms after the send.
        /// </summary>
        private const int c_TimerTickInMs = 50;
        private const int c_MaxAnswerTimeOutCounter = 19;

        /// <summary>
        /// Arguments for Disconnect: false means a temporal disconnect that leaves reconnecting
        /// allowed, and true means a final one that clears m_bKeepTheConnectionAlive.
        /// </summary>
        public const bool c_bDoATemporalDisconnect = false;
        public const bool c_bDoAFinalDisconnect = true;

        // keep values
        public const ulong c_ulTime = 1000;
        /// <summary>
        /// c_ulTime and c_ulInterval are the two timing values handed to HLib.SetKeepAlive in
        /// Connect before BeginConnect.
        /// </summary>
        public const ulong c_ulInterval = 750;

        public const int c_nMaxRecord = 5000;

        /// <summary>
        /// Static length of the helper buffer, starting at 300. TheAsciiModeSplitter raises it when
        /// a later message in one read is longer. Because it is static, the length is shared by all
        /// instances.
        /// </summary>
        public static int m_nHelperByteLen = 300;

        /// <summary>
        /// Set by a temporal disconnect and cleared only by a final one; Connect leaves it as it
        /// is. While it is set, ArgumentException and InvalidOperationException from EndReceive are
        /// not recorded.
        /// </summary>
        private bool m_bTemporalUserDisconnect = false;

        private bool m_bDebugMode = false;

        private bool m_bDoRecord = false;

        /// <summary>
        /// Rebuilt on every Connect. It stays null when the address is empty or cannot be parsed,
        /// and then no BeginConnect is made.
        /// </summary>
        private IPEndPoint m_IPRemoteEndpoint = null;
        
        /// <summary>
        /// Receives copies of the second and later messages that TheAsciiModeSplitter finds in one
        /// read.
        /// </summary>
        private byte[] m_byHelperByteBuffer = HLib.CreateSaveByteArray(m_nHelperByteLen);

        private object m_oLocking = new object();

        /// <summary>
        /// Single buffer given to every BeginReceive. OnReceiveCallBack copies the received bytes
        /// into a fresh array and parses that copy before it arms the next read.
        /// </summary>
        private byte[] m_bufferProcessing = null;

        /// <summary>
        /// Replaced by Connect and set to null at the end of Disconnect. The timer callback, sends
        /// and the receive callback all test it for null first.
        /// </summary>
        private Socket m_hTcpSocket = null;
		
        private string m_strRemoteHostIPAddress = null;
        private int m_nRemotePort = 0;
		
        /// <summary>
        /// Identifier passed with most interface callbacks so the receiver can tell which module
        /// reported.
        /// </summary>
        private int m_nCamID = 0;
		
		/// <summary>
		/// Counts consecutive Reconnect calls with the same reason; OnReceiveCallBack resets it to
		/// 0 whenever data arrives.
		/// </summary>
		private int m_nReconnectCounter = 0;
        private RECONNECT_REASON m_eLastReconnectReason =RECONNECT_REASON.NO_RECONNECT;

        /// <summary>
        /// Thread-safe FIFO of outgoing commands. CommandToSendingQueue fills it from any thread,
        /// and the timer-driven state machine takes one message per send.
        /// </summary>
        private ConcurrentQueue<TMSendMessage> m_hMessageListTS = null;

        /// <summary>
        /// Last message handed to the socket. It is passed to ITmTcpMissingMsgAnswerTimeout when no
        /// answer comes, and stays set after an answer until the next send overwrites it.
        /// </summary>
        private TMSendMessage m_hPendingMessage = null;
        /// <summary>
        /// Incremented before each enqueue, so the first queued message gets ID 1.
        /// </summary>
        private int m_nTransactionID = 0;

        /// <summary>
        /// The Timer is kept in a field so that a referenced System.Threading.Timer keeps firing
        /// instead of being collected.
        /// </summary>
        private Timer m_spTimer = null;
        private TimerCallback m_TimerDelegate = null;

        /// <summary>
        /// Result of SendTheHeadMessage. Nothing also covers an empty queue, a message without
        /// bytes and a failed BeginSend.
        /// </summary>
        public enum TmDequeue
        {
            Nothing,
            AnswerExpected,
            NoAnswerCmd
        }

        /// <summary>
        /// Init means the next tick may send. Wait4Answer means a command that expects an answer
        /// was sent and ticks now count toward the timeout.
        /// </summary>
        public enum TmMessState
        {
            Init = 0,
            Wait4Answer = 1
        }

        /// <summary>
        /// The timer raises EvTimerTick, every read with data raises EvAnswerDone, and
        /// MessageEventStateMachineLocked raises EvEnterNextState after a state change.
        /// </summary>
        public enum TmMessEvent
        {
            EvSendDone = 0,
            EvAnswerDone = 1,
            EvTimerTick = 2,
            EvEnterNextState = 3
        }

        /// <summary>
        /// Current state. Within this file it is stored only inside MessageEventStateMachineLocked
        /// while the monitor is held.
        /// </summary>
        private TmMessState m_eTmMessStateNow = TmMessState.Init;

        /// <summary>
        /// Chooses the decoder for received bytes: false means ASCII splitting, true means SLIP
        /// decoding.
        /// </summary>
        private bool m_bWeAreInRS485Mode = false;
        /// <summary>
        /// Ticks counted in Wait4Answer; reset on every send attempt, on an answer and after a
        /// timeout.
        /// </summary>
        private int m_nAnswerTimeOutCounter = 0;

        /// <summary>
        /// Lock object that serializes state machine events coming from timer threads and receive
        /// callbacks.
        /// </summary>
        private object m_hMonitorObject = new object();

        private static IWsDebugMessages m_hIWsDebugMessages = null;
        private static ITimerModuleInterface m_hITimerModuleInterface = null;
        /// <summary>
        /// Turns on logging of queued outgoing commands and of several decoded answers.
        /// </summary>
        private bool m_bShowMessagesToTimerM = true;

        /// <summary>
        /// Time text of the last manual stop. The C1 handler compares a begin event against it,
        /// marks a match with "M" and clears it.
        /// </summary>
        private string m_strLatchManualStopTime = null;
        /// <summary>
        /// Time text of the last start sent with SendStartTimeOnC0. A C0 begin event with exactly
        /// this time is not forwarded.
        /// </summary>
        private string m_strLatchSSTStartTime = null;
        /// <summary>
        /// Set by ManualAStartImpulseOnChannelC0; the next qualifying C0 begin event is marked "M"
        /// and clears it.
        /// </summary>
        private bool m_bManualAStartImpulsePending = false;

        /// <summary>
        /// Makes ITmTcpNativeErrorOnSending fire at most once per connection; Connect resets it
        /// when BeginConnect is started.
        /// </summary>
        bool m_nReportSocketErrorOnSendOnce = false;

        //---------------------------------------------------------
        public TimerModuleController()
        {            
            ReadTheDebugMode();

            // The queue and receive buffer exist before the timer starts. The timer fires at once,
            // but its callback does nothing until Connect has set m_hTcpSocket.
            CreateTheInnerClasses();
            CreateTheReceiveBuffer();

            CreateTheTimer(c_TimerTickInMs);
        }

        private bool ReadTheDebugMode()
        {
            bool bDebugMode = m_bDebugMode;

            return bDebugMode;
        }

        /// <summary>
        /// Starts a System.Threading.Timer with due time 0 and period nTimerTick ms. Its callbacks
        /// run on thread-pool threads in parallel with socket callbacks, so they enter the state
        /// machine only through MessageEventStateMachineLocked. An invalid period raises an
        /// exception that is recorded in PropLastException.
        /// </summary>
        public void CreateTheTimer(int nTimerTick)
        {
            try
            {
                m_TimerDelegate = new TimerCallback(TimerCallbackMethode);                
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            try
            {
                m_spTimer = new Timer(m_TimerDelegate, null, 0, nTimerTick);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        private void TimerCallbackMethode(Object stateInfo)
        {
            // Without a socket there is nothing to send, so ticks before the first Connect or
            // after a final Disconnect are ignored.
            if (m_hTcpSocket != null)
            {
                MessageEventStateMachineLocked(TmMessEvent.EvTimerTick);
            }
        }

        private void CreateTheInnerClasses()
        {
            try
            {
                m_hMessageListTS = new ConcurrentQueue<TMSendMessage>();                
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

        /// <summary>
        /// Returns 0 when the queue was never created, so the state machine then never tries to
        /// send.
        /// </summary>
        private int GetCountMessageList()
        {
            int nCount = 0;

            if (m_hMessageListTS != null)
            {
                nCount = m_hMessageListTS.Count;
            }

            return nCount;
        }

        //-------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);            
            GC.SuppressFinalize(this);
        }

        ~TimerModuleController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the disposing path acts, with a final disconnect that also clears
        /// m_bKeepTheConnectionAlive so that no reconnect follows.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                Disconnect(c_bDoAFinalDisconnect);
            }
        }

        //--------------------------------------------------------
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            // Stored in a static field, so the sink receives debug text from every instance.
            m_hIWsDebugMessages = hIWsDebugMessages;
        }

        public void RegisterTheITimerModuleInterface(ITimerModuleInterface hITimerModuleInterface)
        {
            // Stored in a static field; all instances report their events to the last registered
            // interface and identify themselves by m_nCamID.
            m_hITimerModuleInterface = hITimerModuleInterface;
        }

        //-------------------------------------------------------------
        public static string PropLastException
        {
            // Storing null clears the text silently. Any other value is logged as "TMController
            // Exception: <text>" to the registered debug sink, or to HLib.DebugWriteLine when no
            // sink is registered.
            set
            {
                m_strLastException = value;

                if (m_strLastException != null)
                {
                    string strDebugMessage = HLib.SaveFormat("TMController Exception: {0}", m_strLastException);

                    if (m_hIWsDebugMessages != null)
                    {
                        m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
                    }
                    else
                    {
                        HLib.DebugWriteLine(strDebugMessage);
                    }
                }
            }

            get
            {
                return m_strLastException;
            }
        }

        /// <summary>
        /// Formats twice: first the caller's format with its arguments, then the result inside the
        /// "TMController Warning: {0}" prefix.
        /// </summary>
        public static void WarningMessage(string format, params object[] args)
        {
            string strWarnMessage = HLib.SaveFormat(format, args);
            string strDebugMessage = HLib.SaveFormat("TMController Warning: {0}", strWarnMessage);

            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
            }
            else
            {
                HLib.DebugWriteLine(strDebugMessage);
            }
        }

        /// <summary>
        /// Formats first and removes the return with HLib.CutAwayTheReturn, then passes the
        /// finished text to WarningMessage as its format string with no arguments.
        /// </summary>
        public static void WarningCutAwayTheCR(string format, params object[] args)
        {
            string strWarnMessage = HLib.SaveFormat(format, args);
            strWarnMessage = HLib.CutAwayTheReturn(strWarnMessage);

            WarningMessage(strWarnMessage);
        }

        /// <summary>
        /// Unlike WarningMessage, it adds no prefix, and it strips the return from the formatted
        /// text before output.
        /// </summary>
        public static void InfoMessage(string format, params object[] args)
        {
            string strDebugMessage = HLib.SaveFormat(format, args);

            strDebugMessage = HLib.CutAwayTheReturn(strDebugMessage);

            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
            }
            else
            {
                HLib.DebugWriteLine(strDebugMessage);
            }
        }

        /// <summary>
        /// The text is stripped here and again inside InfoMessage, because it is passed on as
        /// InfoMessage's format string.
        /// </summary>
        public static void InfoCutAwayTheCR(string format, params object[] args)
        {
            string strWarnMessage = HLib.SaveFormat(format, args);
            strWarnMessage = HLib.CutAwayTheReturn(strWarnMessage);

            InfoMessage(strWarnMessage);
        }

        //--------------------------------------------------------
        private void InitializeTheTimerModule()
        {
            // Queues the startup sequence in this order: version query, sync state query, the two
            // EDGE settings, the two DTK settings, the KAMU setting and CLR. Every entry expects
            // an answer, so they leave one at a time, each after an answer or a timeout of about
            // one second. The KAMU text goes to the interface as soon as it is queued, before the
            // module has confirmed it.
            AskForTheTimerModuleVersion();
            AskForTheSyncState();

            CommandToSendingQueue("EDGE:1:B", true);
            CommandToSendingQueue("EDGE:0:B", true);
            CommandToSendingQueue("DTK1B00.00", true);
            CommandToSendingQueue("DTK0B00.01", true);

            string strKamuSetting = "KAMU1111";
            CommandToSendingQueue(strKamuSetting, true);

            if (m_hITimerModuleInterface != null)
            {
                m_hITimerModuleInterface.ITmTimerModuleKAMUSetting(m_nCamID, strKamuSetting);
            }

            SetCLR();
        }

        /// <summary>
        /// The command is converted to ASCII bytes when it is queued, not when it is sent. A null
        /// or empty command, or a missing queue, queues nothing and does not advance the
        /// transaction ID.
        /// </summary>
        public int CommandToSendingQueue(string strCommand, bool bAnswerExpected)
        {
            int nResult = -1;
            TMSendMessage hMessage = null;

            if (m_hMessageListTS != null && !string.IsNullOrEmpty(strCommand))
            {
                try
                {
                    hMessage = new TMSendMessage();
                }
                catch (OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                if (hMessage != null)
                {
                    byte[] bySendBuffer = HLib.TransformTheUCStringToAsciiBytes(strCommand);

                    m_nTransactionID++;
                    hMessage.nTrID = m_nTransactionID;
                    hMessage.strCommandString = strCommand;
                    hMessage.bySendBuffer = bySendBuffer;
                    hMessage.bAnswerExpected = bAnswerExpected;

                    m_hMessageListTS.Enqueue(hMessage);
                }
            }

            return nResult;
        }

        /// <summary>
        /// Takes the head message and starts its send. The message becomes m_hPendingMessage even
        /// if BeginSend fails, but a failed send returns Nothing, so the machine stays in Init and
        /// the message is not queued again. A message with a null buffer is dropped.
        /// </summary>
        private TmDequeue SendTheHeadMessage()
        {
            TmDequeue eDequeue = TmDequeue.Nothing;

            if (m_hMessageListTS != null && m_hMessageListTS.Count > 0)
            {
                TMSendMessage hMessage = DequeueATmMessage();

                if (hMessage != null)
                {
                    byte[] bySendBuffer = hMessage.bySendBuffer;

                    if (bySendBuffer != null)
                    {
                        bool bSendSuccess = RawAsySendToTimerModule(bySendBuffer, m_bShowMessagesToTimerM);
                        m_hPendingMessage = hMessage;

                        if (bSendSuccess)
                        {
                            if (m_hPendingMessage.bAnswerExpected)
                            {
                                eDequeue = TmDequeue.AnswerExpected;
                            }
                            else
                            {
                                eDequeue = TmDequeue.NoAnswerCmd;
                            }
                        }
                    }
                }
            }

            return eDequeue;
        }

        private TMSendMessage DequeueATmMessage()
        {
            TMSendMessage hMessage = null;

            if (m_hMessageListTS != null)
            {
                // TryDequeue leaves hMessage null when another thread emptied the queue after the
                // count check.
                m_hMessageListTS.TryDequeue(out hMessage);
            }

            return hMessage;
        }

        public void AskForTheSyncState()
        {
            CommandToSendingQueue("GETSYNCSTATE?", true);
        }

        public void AskForTheTimerModuleVersion()
        {
            CommandToSendingQueue("NSF?", true);
        }

        public void AskForTheWTNPowerOnOff()
        {
            CommandToSendingQueue("WTN?", true);
        }

        /// <summary>
        /// Example: at 14:05:09.12345 the format "HH:mm:ss.ffff" gives "SYNA14:05:09.1234", with
        /// four fractional digits and no date. The DateTime used for the command is returned so the
        /// caller holds the same instant.
        /// </summary>
        public DateTime AutomaticTimeSync()
        {
            DateTime hTimeNow = DateTime.Now;
            string strCommand = PcDayTimeAsAutoSync("SYNA", hTimeNow);

            CommandToSendingQueue(strCommand, true);

            return hTimeNow;
        }

        public void SetCLR()
        {
            CommandToSendingQueue("CLR", true);
        }

        public void ManualAStartImpulseOnChannelC0()
        {
            // The flag is set before queueing, so an impulse reported before the command is even
            // sent is already marked "M".
            m_bManualAStartImpulsePending = true;
            CommandToSendingQueue("AST", true);
        }

        /// <summary>
        /// Accepts 0 to 4. For example, 3 queues "PRE3", while 5 only logs a warning and queues
        /// nothing.
        /// </summary>
        public void SetThePrecision(int nPrecisionParameter)
        {
            if (nPrecisionParameter >= 0 && nPrecisionParameter <= 4)
            {
                string strCommand = HLib.SaveFormat("PRE{0}", nPrecisionParameter);
                CommandToSendingQueue(strCommand, true);
            }
            else
            {
                WarningMessage("SetThePrecision parameter={0} is out of range!", nPrecisionParameter);
            }
        }

        /// <summary>
        /// Accepts 0 to 3. For example, 2 queues "RR2"; anything else only logs a warning.
        /// </summary>
        public void SetTheRounding(int nRoundingParameter)
        {
            if (nRoundingParameter >= 0 && nRoundingParameter <= 3)
            {
                string strCommand = HLib.SaveFormat("RR{0}", nRoundingParameter);
                CommandToSendingQueue(strCommand, true);
            }
            else
            {
                WarningMessage("SetTheRounding parameter={0} is out of range!", nRoundingParameter);
            }
        }

        public void SetDirectCommand(string strCommand, bool bAnswerExpected)
        {
            CommandToSendingQueue(strCommand, bAnswerExpected);
        }

        public void SetTheHeatID(int nHeatID)
        {
            // D4 pads to at least four digits: 7 gives "#0007", and 12345 gives "#12345". Because
            // no answer is expected, the machine returns to Init right after the send.
            string strCommand = HLib.SaveFormat("#{0:D4}", nHeatID);
            CommandToSendingQueue(strCommand, false);
        }

        public void SendStartTimeOnC0(int nHeatID, string strTime)
        {
            // Latched before queueing so that the C0 handler can skip the impulse carrying this
            // exact time.
            m_strLatchSSTStartTime = strTime;

            // Example: heat 12 with time "10:00:00.1234" gives "SST 0012 C0  10:00:00.1234 00",
            // with two spaces before the time.
            string strCommand = HLib.SaveFormat("SST {0:D4} C0  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strCommand, true);
        }

        public void SendFalseStartOnC0(int nHeatID, string strTime)
        {
            // Same layout as the start command with "SSTc", and nothing is latched, so the C0
            // handler does not filter this time.
            string strCommand = HLib.SaveFormat("SSTc{0:D4} C0  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strCommand, true);
        }

        public void SendManualStopTimeOnC1(int nHeatID, string strTime)
        {
            // Latched so that the C1 begin event with the same time is forwarded with the marker
            // "M".
            m_strLatchManualStopTime = strTime;

            string strCommand = HLib.SaveFormat("SST {0:D4} C1  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strCommand, true);

            // The command has only been queued. The 20 ms sleep blocks the caller and does not
            // wait for the send or an answer.
            Thread.Sleep(c_WaitWtn);
        }

        public void GAZBoardContinue(int nHeatID, string strTime)
        {
            // Channel C1 version of the "SSTc" layout; no latch is set.
            string strCommand = HLib.SaveFormat("SSTc{0:D4} C1  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strCommand, true);
        }

        private string PcDayTimeAsAutoSync(string strCommand, DateTime hTimeNow)
        {
            string strSyncCommand = null;

            try
            {
                // If formatting throws, null is returned, and CommandToSendingQueue ignores a null
                // command.
                strSyncCommand = strCommand + hTimeNow.ToString("HH:mm:ss.ffff");
            }
            catch (FormatException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            return strSyncCommand;
        }

        public bool ManuallyTimeSyncWithChannelImpulse(string strSyncTime)
        {
            bool bSuccess = false;
            // A null or empty time yields a null command and nothing is queued. "10:00:00.0000"
            // becomes "SYNM10:00:00.0000", which is also logged when m_bShowMessagesToTimerM is
            // set.
            string strCommand = ManuallyTimeSyncWithChannelImpulseLocal(strSyncTime);

            if (strCommand != null)
            {
                CommandToSendingQueue(strCommand, true);

                if (m_bShowMessagesToTimerM)
                {
                    InfoCutAwayTheCR(strCommand);
                }
            }

            return bSuccess;
        }

        private string ManuallyTimeSyncWithChannelImpulseLocal(string strSyncTime)
        {
            string strCommand = null;

            if (!string.IsNullOrEmpty(strSyncTime))
            {
                strCommand = "SYNM" + strSyncTime;
            }

            return strCommand;
        }

        //--------------------------------------------------------
        public void MessageEventStateMachineLocked(TmMessEvent eTmMessEvent)
        {
            // Timer threads and receive callbacks both call this. The state machine runs only when
            // HLib.SaveMonitorEnter returns true, so a false return means this event is not
            // processed. The next state is stored before EvEnterNextState is raised, so that
            // second pass sees the new state.
            if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
                TmMessState eNextState = MessageEventStateMachine(eTmMessEvent);

                if (eNextState != m_eTmMessStateNow)
                {
                    m_eTmMessStateNow = eNextState;
                    MessageEventStateMachine(TmMessEvent.EvEnterNextState);
                }

                HLib.SaveMonitorExit(m_hMonitorObject);
            }
        }

        /// <summary>
        /// Computes the next state from the stored state and the event but does not store it;
        /// MessageEventStateMachineLocked does that. Calling this public method directly bypasses
        /// both the monitor and the state update.
        /// </summary>
        public TmMessState MessageEventStateMachine(TmMessEvent eTmMessEvent)
        {
            TmMessState eNextState = m_eTmMessStateNow;

            switch (m_eTmMessStateNow)
            {
                case TmMessState.Init:
                    // The timeout count restarts with every send attempt, including a failed one.
                    if (eTmMessEvent == TmMessEvent.EvTimerTick && GetCountMessageList() > 0)
                    {
                        m_nAnswerTimeOutCounter = 0;

                        switch (SendTheHeadMessage())
                        {
                            case TmDequeue.Nothing:
                                eNextState = TmMessState.Init;
                                break;

                            case TmDequeue.AnswerExpected:
                                eNextState = TmMessState.Wait4Answer;
                                break;

                            case TmDequeue.NoAnswerCmd:
                                eNextState = TmMessState.Init;
                                break;
                        }
                    }

                    // Data that arrives while nothing is awaited, such as an unsolicited channel
                    // event, leaves the machine in Init.
                    if (eTmMessEvent == TmMessEvent.EvAnswerDone)
                    {
                        eNextState = TmMessState.Init;
                    }
                    break;

                case TmMessState.Wait4Answer:
                    // Any received data counts as the answer. Its content is not matched against
                    // m_hPendingMessage, so a photocell event arriving first also releases the
                    // next command.
                    if (eTmMessEvent == TmMessEvent.EvAnswerDone)
                    {
                        eNextState = TmMessState.Init;
                        m_nAnswerTimeOutCounter = 0;
                    }
                    else if (eTmMessEvent == TmMessEvent.EvTimerTick)
                    {
                        // Trace: after the send, ticks 1 through 19 raise the count to 19 and tick
                        // 20 makes it 20, which exceeds 19 and ends the wait. The next tick, now
                        // in Init, sends the following queued command.
                        m_nAnswerTimeOutCounter++;

                        if (m_nAnswerTimeOutCounter > c_MaxAnswerTimeOutCounter)
                        {
                            InfoMessage("TimerModule::MessageEventStateMachine timeout answer counter={0}", m_nAnswerTimeOutCounter);
                            eNextState = TmMessState.Init;

                            if (m_hITimerModuleInterface != null)
                            {
                                // Receives the message that went unanswered and the count that
                                // ended the wait, which is 20 with the current constants.
                                m_hITimerModuleInterface.ITmTcpMissingMsgAnswerTimeout(m_hPendingMessage, m_nAnswerTimeOutCounter);
                            }

                            m_nAnswerTimeOutCounter = 0;
                        }
                    }
                    break;
            }

            return eNextState;
        }

        //--------------------------------------------------------
        public void SwitchTheWtnOn(bool bOn)
        {
            // Queued like any ASCII command, with "WTN1" to switch on and "WTN0" to switch off,
            // and an answer is expected.
            if (bOn)
            {
                CommandToSendingQueue("WTN1", true);
            }
            else
            {
                CommandToSendingQueue("WTN0", true);
            }
        }

        public void SwitchToWtnRs485Mode()
        {
            // Written straight to the socket, bypassing the queue and the state machine, and not
            // logged as an outgoing command.
            byte[] byCommand = HLib.TransformTheUCStringToAsciiBytes("RS485MODE");
            RawAsySendToTimerModule(byCommand, false);

            // Set as soon as BeginSend has been started, whatever its result, so every later read
            // goes to TheRS485ModeDecoder.
            m_bWeAreInRS485Mode = true;
            InfoMessage("Switch to wtn RS485 mode.");
        }

        /// <summary>
        /// Builds the leave command, computes its checksum and SLIP-frames it. If framing throws,
        /// bySlippedCmd stays null, RawAsySendToTimerModule only warns, and the mode flag is still
        /// cleared.
        /// </summary>
        public void SwitchBackToAsciiMode()
        {
            OptiLeaveRs485ModeCommand hLeaveCmd = null;
            byte[] bySlippedCmd = null;

            try
            {
                hLeaveCmd = new OptiLeaveRs485ModeCommand(2);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hLeaveCmd != null)
            {
                try
                {
                    hLeaveCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hLeaveCmd.GetBytes());
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                // The framed command is sent twice, 1 ms apart, directly on the socket.
                for (int nRepeat = 0; nRepeat < 2; nRepeat++)
                {
                    RawAsySendToTimerModule(bySlippedCmd, false);
                    Thread.Sleep(1);
                }

                InfoMessage("Switch back to ascii mode.");
                m_bWeAreInRS485Mode = false;
            }
        }

        /// <summary>
        /// Every SetWtn* method follows this order: switch to RS485, wait 20 ms, send the framed
        /// command, wait 20 ms, switch back. Each blocks the caller for at least 40 ms and awaits
        /// no answer, and these raw sends bypass the command queue.
        /// </summary>
        public void SetWtnTeam(byte byTeamMode)
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SendTeamModeCommando(byTeamMode);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnPropagateSettingsCommand()
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            WtnSendPropagateSettingsCommand();
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnRadioPower(byte byRadioPower)
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SendRadioPowerCommando(byRadioPower);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnEdgeMode(byte byEdgeMode)
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SetEdgeMode(byEdgeMode);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnChannelDelayTimeAscii(byte byAsciiEdge, byte byWtnChannel, int nDelayTime)
        {
            // The ASCII edge byte is mapped to the EdgeType expected by the framed command.
            EdgeType eEdge = HLib.ConvertFromAsciiEdgeToWTN(byAsciiEdge);

            // Values above 100 are clamped: 250 is sent as 100. Smaller values, including
            // negatives, pass unchanged.
            if (nDelayTime > 100)
            {
                nDelayTime = 100;
            }

            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SetChannelDelayTime(eEdge, byWtnChannel, nDelayTime);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnPrintTriggersOnChannel()
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SetPrintTriggersOnChannel();
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void DoRequestBasicState()
        {
        }

        public void SwitchToRS485Button()
        {
            SwitchToWtnRs485Mode();
        }

        public void SwitchBackToAscii()
        {
            SwitchBackToAsciiMode();
        }

        /// <summary>
        /// Like the other framed commands, the checksum is computed after all fields are set and
        /// before GetBytes, so it covers the final field values. bSuccess means a framed command
        /// was produced and handed on; it does not carry the send result.
        /// </summary>
        protected bool SetPrintTriggersOnChannel()
        {
            bool bSuccess = false;
            PrintTriggersOnChannelDataCommand hCmd = null;
            byte[] bySlippedCmd = null;
            byte[] byNoPayload = null;
            // 0xFF sets all eight bits of the channel mask.
            byte byChannelMask = 0xFF;

            try
            {
                hCmd = new PrintTriggersOnChannelDataCommand(byNoPayload);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                try
                {
                    hCmd.ChannelMask = byChannelMask;
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        RawAsySendToTimerModule(bySlippedCmd, false);
                        bSuccess = true;

                        if (m_bShowMessagesToTimerM)
                        {
                            InfoMessage("WtnPrintTriggersOnChannelDataCommand: ChannelMask={0:X2}", byChannelMask);
                        }
                    }
                    else
                    {
                        WarningMessage("WtnPrintTriggersOnChannelDataCommand slippedCmd == null");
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

            return bSuccess;
        }

        /// <summary>
        /// Builds the delay command from the fixed address and terminal plus the given edge,
        /// channel and delay, then computes the checksum, frames the bytes with SLIP and sends them
        /// raw.
        /// </summary>
        protected bool SetChannelDelayTime(EdgeType edge, byte channel, int nDelayTime)
        {
            bool bSuccess = false;
            ChannelDelayTimeCommand hCmd = null;
            byte[] bySlippedCmd = null;

            try
            {
                hCmd = new ChannelDelayTimeCommand(c_Addr, c_Terminal, edge, channel, nDelayTime);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                try
                {
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        RawAsySendToTimerModule(bySlippedCmd, false);
                        bSuccess = true;

                        if (m_bShowMessagesToTimerM)
                        {
                            InfoMessage("WtnChannelDelayTime: Edge={0} Chan=C{1} DelayTime={2}", edge, channel, nDelayTime);
                        }
                    }
                    else
                    {
                        WarningMessage("Wtn ChanDelayTime slippedCmd == null");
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

            return bSuccess;
        }

        /// <summary>
        /// The returned value is the result of RawAsySendToTimerModule. The log line is written
        /// even when framing failed.
        /// </summary>
        public bool SendRadioPowerCommando(byte byRadioPower)
        {
            RFPowerCommand hCmd = null;
            byte[] bySlippedCmd = null;
            byte[] byNoPayload = null;
            bool bSuccess = false;

            try
            {
                hCmd = new RFPowerCommand(byNoPayload);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                // The byte is converted by HLib.ConvertTheEnum, with a fixed RFPower value passed
                // as its second argument.
                RFPower eRadioPower = HLib.ConvertTheEnum<RFPower>(byRadioPower, (RFPower)0x31);

                try
                {
                    hCmd.Power = eRadioPower;
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        bSuccess = RawAsySendToTimerModule(bySlippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendRadioPowerCommando slippedCmd = null");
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

                if (m_bShowMessagesToTimerM)
                {
                    InfoMessage("WtnRFRadioPower={0} byte={1}", eRadioPower, byRadioPower);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// The byte goes through HLib.ConvertTheEnum with a fixed EdgeMode value as its second
        /// argument, is stored before the checksum is computed, and is then framed and sent raw.
        /// </summary>
        protected bool SetEdgeMode(byte byEdgeMode)
        {
            bool bSuccess = false;
            EdgeModeCommand hCmd = null;
            byte[] bySlippedCmd = null;
            byte[] byNoPayload = null;

            try
            {
                hCmd = new EdgeModeCommand(byNoPayload);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                EdgeMode eEdgeMode = HLib.ConvertTheEnum<EdgeMode>(byEdgeMode, (EdgeMode)0x32);

                try
                {
                    hCmd.EdgeMode = eEdgeMode;
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        bSuccess = RawAsySendToTimerModule(bySlippedCmd, false);

                        if (m_bShowMessagesToTimerM)
                        {
                            InfoMessage("WtnSetEdgeMode: EdgeMode={0}", eEdgeMode);
                        }
                    }
                    else
                    {
                        WarningMessage("Wtn ChanDelayTime slippedCmd == null");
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

            return bSuccess;
        }

        /// <summary>
        /// Same build, checksum, frame and send sequence as the radio power command, with the byte
        /// converted to Team. The result is the send result, and the log line is written even if
        /// framing failed.
        /// </summary>
        protected bool SendTeamModeCommando(byte byTeamMode)
        {
            SetTeamCommand hCmd = null;
            byte[] bySlippedCmd = null;
            byte[] byNoPayload = null;
            bool bSuccess = false;

            try
            {
                hCmd = new SetTeamCommand(byNoPayload);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                Team eTeam = HLib.ConvertTheEnum<Team>(byTeamMode, (Team)0x31);

                try
                {
                    hCmd.Team = eTeam;
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        bSuccess = RawAsySendToTimerModule(bySlippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendTeamModeCommando slippedCmd = null");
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

                if (m_bShowMessagesToTimerM)
                {
                    InfoMessage("WtnTeamMode={0} byte={1}", eTeam, byTeamMode);
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Has no fields to set: it computes the checksum, frames with SLIP and sends raw.
        /// </summary>
        protected bool WtnSendPropagateSettingsCommand()
        {
            PropagateSettingsCommand hCmd = null;
            byte[] bySlippedCmd = null;
            byte[] byNoPayload = null;
            bool bSuccess = false;

            try
            {
                hCmd = new PropagateSettingsCommand(byNoPayload);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                try
                {
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        bSuccess = RawAsySendToTimerModule(bySlippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendPropagateSettingsCommand slippedCmd = null");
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

                if (m_bShowMessagesToTimerM)
                {
                    InfoMessage("PropagateSettingsCommand send");
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Builds a basic state request with no payload and sends it framed, returning the send
        /// result.
        /// </summary>
        protected bool SetRequestBasicState()
        {
            bool bSuccess = false;
            RequestBasicStateCommand hCmd = null;
            byte[] bySlippedCmd = null;
            byte[] byNoPayload = null;

            try
            {
                hCmd = new RequestBasicStateCommand(byNoPayload);
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            if (hCmd != null)
            {
                try
                {
                    hCmd.CalculateChecksum();
                    bySlippedCmd = DaldemexSLIPer.Slip(hCmd.GetBytes());

                    if (bySlippedCmd != null)
                    {
                        bSuccess = RawAsySendToTimerModule(bySlippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendTeamModeCommando slippedCmd = null");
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

            return bSuccess;
        }

        /// <summary>
        /// Removes SLIP framing from the first bytesReceived bytes and parses the result as one
        /// Rs485Command. A CRC failure records the stack trace instead of the message. A parsed
        /// command is only logged; nothing is forwarded to the interface.
        /// </summary>
        private void TheRS485ModeDecoder(byte[] byByteBuffer, int bytesReceived)
        {
            if (byByteBuffer != null)
            {
                Rs485Command hRs485Cmd = null;
                byte[] byUnslipped = null;

                try
                {
                    byUnslipped = DaldemexSLIPer.Unslip(byByteBuffer, bytesReceived);
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                if (byUnslipped != null)
                {
                    try
                    {
                        hRs485Cmd = Rs485Command.ParseCommand(byUnslipped, false);
                    }
                    catch (InvalidCommandPacketCRCException ex)
                    {
                        PropLastException = ex.StackTrace;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }

                    if (hRs485Cmd != null)
                    {
                        Rs485Command.CommandId eCommandId = ExtractTheRS485CommandId(hRs485Cmd, c_AckRespCRCOffset);
                        InfoMessage("WtnResp> Cmd={0} - {1}", eCommandId, hRs485Cmd.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts c_AckRespCRCOffset (0xC0) from Cmd and casts the result to byte. For example,
        /// 0xC5 gives 0x05. A Cmd below 0xC0 wraps: 0x85 − 0xC0 = −59 becomes byte 0xC5. A null
        /// command returns the fixed value passed as fallback.
        /// </summary>
        private Rs485Command.CommandId ExtractTheRS485CommandId(Rs485Command hRRs485Cmd, byte byRespCRCOffset)
        {
            Rs485Command.CommandId eCommandId = (Rs485Command.CommandId)0x10;

            if (hRRs485Cmd != null)
            {
                int nCommandId = hRRs485Cmd.Cmd - c_AckRespCRCOffset;

                try
                {
                    eCommandId = HLib.ConvertTheEnum<Rs485Command.CommandId>((byte)nCommandId, (Rs485Command.CommandId)0x10);
                }
                catch (InvalidCastException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }

            return eCommandId;
        }

        public void DoTheMessageRecord(bool bDoRecord)
        {
            m_bDoRecord = bDoRecord;
        }

        //--------------------------------------------------------
        public bool ConnectToTheTimerModule(string  strRemoteHostIPAddress, int nRemotePort, int nCamID)
        {
            // The parameters are stored first because Connect and GiveMeConnectionData read them
            // from the fields.
            m_strRemoteHostIPAddress = strRemoteHostIPAddress;
            m_nRemotePort = nRemotePort;
            m_nCamID = nCamID;

            // disconnect if we are connected
            Disconnect(c_bDoAFinalDisconnect);

            // The final disconnect just cleared this flag, so it has to be set again before
            // connecting, otherwise a later zero-byte read would not reconnect.
            m_bKeepTheConnectionAlive = true;
            return Connect();
        }

        /// <summary>
        /// Allocates the fixed receive buffer once in the constructor; on failure it stays null.
        /// </summary>
        private bool CreateTheReceiveBuffer()
        {
            bool bSuccess = false;

            try
            {
                m_bufferProcessing = new byte[c_ReceiveBufferSize];
                bSuccess = true;
            }
            catch (OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            
            return bSuccess;
        }

        /// <summary>
        /// Only stores the values; they are used at the next Connect or Reconnect.
        /// </summary>
        public void SetTheRemoteParameter(string strRemoteHostIPAddress, int nRemotePort)
        {
            m_strRemoteHostIPAddress = strRemoteHostIPAddress;
            m_nRemotePort = nRemotePort;
        }

        /// <summary>
        /// Returns true once BeginConnect has been started; the connection outcome arrives later in
        /// OnConnectCallBack. A socket is created even when no endpoint could be built, and then
        /// only a warning is logged and false is returned.
        /// </summary>
        public virtual bool Connect()
        {
            bool bSuccess = false;
            IPAddress ipRemoteAddress = null;
            m_IPRemoteEndpoint = null;

            try
            {
                if (!string.IsNullOrEmpty(m_strRemoteHostIPAddress))
                {
                    ipRemoteAddress = HLib.SaveParseTheIPAddress(m_strRemoteHostIPAddress);
                    if (ipRemoteAddress != null)
                    {
                        try
                        {
                            m_IPRemoteEndpoint = new IPEndPoint(ipRemoteAddress, m_nRemotePort);
                        }
                        catch (ArgumentNullException ex)
                        {
                            PropLastException = ex.Message;
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            PropLastException = ex.Message;
                        }
                        catch (Exception ex)
                        {
                            PropLastException = ex.Message;
                        }
                    }
                    else
                    {
                        WarningMessage("Connect address= null");
                    }
                }
                else
                {
                    WarningMessage("Connect m_strRemoteHostIPAddress={0}", m_strRemoteHostIPAddress);
                }

                try
                {
                    m_hTcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                catch (OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                if (m_hTcpSocket != null && m_IPRemoteEndpoint != null)
                {
                    try
                    {
                        // Disables Nagle's algorithm so that short command strings are sent
                        // without being held back for coalescing.
                        m_hTcpSocket.NoDelay = true;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }

                    try
                    {
                        // Lingering is disabled, so Close does not wait for unsent data.
                        m_hTcpSocket.LingerState = new LingerOption(false, 0);
                    }
                    catch (OutOfMemoryException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }

                    // Keep-alive is configured before BeginConnect, so it applies to the
                    // connection from the start.
                    HLib.SetKeepAlive(m_hTcpSocket, c_ulTime, c_ulInterval);

                    try
                    {
                        m_hTcpSocket.BeginConnect(m_IPRemoteEndpoint, new AsyncCallback(OnConnectCallBack), null);
                        // A new connection may again report one send error through
                        // ITmTcpNativeErrorOnSending.
                        m_nReportSocketErrorOnSendOnce = false;
                        bSuccess = true;
                    }
                    catch (ArgumentNullException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (InvalidOperationException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
                else
                {
                    WarningMessage("Connect m_hTcpSocket={0} m_IPRemoteEndpoint={1}", m_hTcpSocket, m_IPRemoteEndpoint);
                }
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            return bSuccess;
        }

        /// <summary>
        /// Runs on an I/O thread when the connect attempt ends. EndConnect reports failure as one
        /// of the caught exceptions, which leaves bConnectionIsEstablished false.
        /// </summary>
        private void OnConnectCallBack(IAsyncResult e)
        {
            bool bConnectionIsEstablished = false;

            try
            {
                m_hTcpSocket.EndConnect(e);

                bConnectionIsEstablished = true;
            }
            catch (ArgumentNullException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentException ex)
            {
                PropLastException = ex.Message;
            }
            catch (InvalidOperationException ex)
            {
                PropLastException = ex.Message;
            }
            catch (SocketException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            // The first read is armed before the success check, so it is also attempted after a
            // failed EndConnect.
            PrepareTheBeginReceive();

            if (m_hTcpSocket != null & bConnectionIsEstablished)
            {                
                OnTheConnectionIsEstablished();
            }
            else
            {
                WarningMessage("OnConnectCallBack m_hTcpSocket={0} bConnectionIsEstablished={1}", m_hTcpSocket, bConnectionIsEstablished);
            }
        }

        /// <summary>
        /// The startup commands are queued before the interface hears of the connection. They go
        /// out on the following timer ticks, one per answer or timeout.
        /// </summary>
        private void OnTheConnectionIsEstablished()
        {
            string strConnectionData = GiveMeConnectionData();
            InitializeTheTimerModule();

            if (m_hITimerModuleInterface != null)
            {
                m_hITimerModuleInterface.ITmTimerModuleIsConnected(strConnectionData);
            }            
        }

        
        /// <summary>
        /// Each completed read arrives here. A read with data is parsed and re-armed; a read of
        /// zero bytes, or one that ended in an exception, leaves nBytesReceived at 0 and is treated
        /// as a closed connection.
        /// </summary>
        private void OnReceiveCallBack(IAsyncResult ar)
        {
            int nBytesReceived = 0;

            if (m_hTcpSocket != null)
            {
                try
                {
                    nBytesReceived = m_hTcpSocket.EndReceive(ar);
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentException ex)
                {
                    // After a temporal disconnect and a new Connect, a read begun on the old
                    // socket can complete while m_hTcpSocket holds the new one. EndReceive then
                    // rejects the foreign IAsyncResult with ArgumentException, which is not
                    // recorded while the temporal flag is set.
                    if (!m_bTemporalUserDisconnect)
                    {
                        PropLastException = ex.Message;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // peek additional info about the exception
                    MethodBase mb = ex.TargetSite;
                    if (mb != null && (mb.Name == "EndReceive"))
                    {
                        WarningMessage("OnReceiveCallBack MethodBase is EndReceive");
                    }
                    
                    if (!m_bTemporalUserDisconnect)
                    {                        
                        PropLastException = ex.Message;                        
                    }                    
                }
                catch (SocketException ex)
                {
                    // Codes 10053 and 10060 go to the interface. Any other code, or no registered
                    // interface, is recorded with its native code.
                    if (!SocketExceptionHandlerOnReceiveCallBack(ex, ex.NativeErrorCode))
                    {
                        PropLastException = HLib.SaveFormat("OnReceive:{0} NativeErrorCode={1}",
                                                            ex.Message, ex.NativeErrorCode);
                    }                    
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }


                //** THE REMOTE CONNECTION WAS CLOSED -- CLEAN UP **
                if (nBytesReceived == 0)
                {
                    // No new read is armed in this branch, so receiving continues only if
                    // Reconnect builds a new socket.
                    if(m_bKeepTheConnectionAlive)
                    {
                        Reconnect(RECONNECT_REASON.ZERO_BYTES_RECEIVED, "In OnReceive nBytesReceived == 0");
                    }
                }
                else
                // ** DATA WAS READ INTO THE BUFFER **
                {                    
                    // Data shows the link works, so the reconnect count starts again.
                    m_nReconnectCounter = 0;
                    // Example: 7 bytes received give a new 7-byte array, so parsing never reads
                    // past the data of this read.
                    byte[]  byByteBuffer = HLib.CreateSaveByteArray(nBytesReceived);
                    HLib.ArrayCopyData(m_bufferProcessing, byByteBuffer, nBytesReceived);
                    ParseBuffer(byByteBuffer, nBytesReceived);
                    
                    // The next read is armed before EvAnswerDone, so data arriving during the
                    // state machine step is already being received.
                    PrepareTheBeginReceive();

                    // One event is raised per read, not per message: a read carrying three
                    // messages counts as a single answer.
                    MessageEventStateMachineLocked(TmMessEvent.EvAnswerDone);
                }
            }
        }

        /// <summary>
        /// Returns true only when an interface is registered and the code is 10053 or 10060. In
        /// both cases ITmTcpExceptionConnectionTimeoutOrAborted is called and the exception text is
        /// logged.
        /// </summary>
        private bool SocketExceptionHandlerOnReceiveCallBack(Exception ex, int nNativeErrorCode)
        {
            bool bHandled = false;
            if (m_hITimerModuleInterface != null)
            {
                const int c_WSAECONNABORTED = 10053; 
                const int c_WSAETIMEDOUT = 10060; 
                switch (nNativeErrorCode)
                {
                    case c_WSAECONNABORTED:
                    {        
                        m_hITimerModuleInterface.ITmTcpExceptionConnectionTimeoutOrAborted(nNativeErrorCode);
                        bHandled = true;

                        if (ex != null)
                        {
                            InfoMessage("OnReceive: ITmTcpExceptionConnectionTimeoutOrAborted NativeErrorCode={0} - ExMessage: {1}",
                                                nNativeErrorCode, ex.Message);
                        }
                    }
                    break;
                    case c_WSAETIMEDOUT:
                    {
                        m_hITimerModuleInterface.ITmTcpExceptionConnectionTimeoutOrAborted(nNativeErrorCode);
                        bHandled = true;

                        if (ex != null)
                        {
                            InfoMessage("OnReceive: ITmTcpExceptionConnectionTimeoutOrAborted NativeErrorCode={0} - ExMessage: {1}",
                                                nNativeErrorCode, ex.Message);
                        }
                    }
                    break;
                }
            }            
           
            return bHandled;
        }

        private void ParseBuffer(byte[] byByteBuffer, int bytesReceived)
        {
            if (byByteBuffer != null)
            {
                // check the RS485 mode
                if (!m_bWeAreInRS485Mode)
                {
                    // The mode is chosen by m_bWeAreInRS485Mode when the read completes, so a read
                    // that arrives right after a mode switch is decoded with the new mode.
                    TheAsciiModeSplitter(byByteBuffer, bytesReceived);
                }
                else
                {
                    TheRS485ModeDecoder(byByteBuffer, bytesReceived);
                }                
            }            
        }

        public void PlayTheRecordSomeMessages()
        {
            m_bDoRecord = false;
        }

        /// <summary>
        /// Splits one read into messages at terminators and decodes each. Trace for
        /// [A,B,13,0,C,D,13]: byte 2 is 13, but byte 3 is 0, so it waits. Byte 3 (0 after 13) ends
        /// the message, so bytes 0 to 3 are decoded with length 4. Byte 6 (13 as last byte) ends
        /// the next message, so bytes 4 to 6 are copied and decoded with length 3. Bytes after the
        /// last terminator are neither decoded nor kept for the next read.
        /// </summary>
        private void TheAsciiModeSplitter(byte[] byByteBuffer, int nBytesReceived)
        {
            long nThisMsgStart = 0;
            long nThisMsgEnd = 0;
            long nThisMsgLen = 0;

            byte byCurrentByte = 0;
            int nLastByte = nBytesReceived - 1;
            byte byLastByte = 0;
            bool bEndMsgFound = false;

            if (byByteBuffer != null)
            {
                if (nBytesReceived > 0)
                {
                    for (int nByteIndex = 0; nByteIndex < nBytesReceived; nByteIndex++)
                    {
                        try
                        {
                            // find the end of a message
                            byCurrentByte = byByteBuffer[nByteIndex];
                            // A 13 ends a message when it is the last byte or the next byte is
                            // nonzero. A 13 followed by 0 defers the end to that 0, so the pair
                            // stays in one message.
                            if (byCurrentByte == c_ChanTimeSubStringLength)
                            {
                                // check for end of message
                                if (nByteIndex == nLastByte)
                                {
                                    // we stand on the last char
                                    bEndMsgFound = true;
                                }
                                else if (nByteIndex < nLastByte)
                                {
                                    if (byByteBuffer[nByteIndex + 1] != 0)
                                    {
                                        bEndMsgFound = true;
                                    }
                                }
                            }
                            else if (byLastByte == c_ChanTimeSubStringLength && byCurrentByte == 0)
                            {
                                // we are in the Wtn mode, we have the 4 char termination
                                bEndMsgFound = true;
                            }
                            else
                            {
                                // Cleared on every other byte, so a terminator affects only the
                                // position where it is found.
                                bEndMsgFound = false;
                            }                            

                            if (bEndMsgFound)
                            {
                                // we have an end
                                nThisMsgEnd = nByteIndex + 1;
                                nThisMsgLen = nThisMsgEnd - nThisMsgStart;

                                // The first message is decoded in place, with its end index as
                                // length, because it starts at offset 0. Later messages are copied
                                // to offset 0 of the helper buffer, since the decoders read from
                                // index 0.
                                if (nThisMsgStart == 0)
                                {
                                    TheAsciiModeDecoder(byByteBuffer, (int)nThisMsgEnd);
                                }
                                else
                                {
                                    // The helper buffer is reallocated when a message exceeds the
                                    // current length; for example, a 350-byte message raises the
                                    // length from 300 to 350.
                                    if (m_nHelperByteLen < nThisMsgLen)
                                    {
                                        m_nHelperByteLen = (int)nThisMsgLen;
                                        m_byHelperByteBuffer = HLib.CreateSaveByteArray(m_nHelperByteLen);

                                        InfoMessage("m_byHelperByteBuffer increased to {0}", m_byHelperByteBuffer);
                                    }
                                    HLib.ArrayCopyInData(byByteBuffer, nThisMsgStart, m_byHelperByteBuffer, 0, nThisMsgLen);
                                    //  parse the message
                                    TheAsciiModeDecoder(m_byHelperByteBuffer, (int)nThisMsgLen);
                                }

                                // If multiple messages are send at once we need to split them -> new begin is the old end.
                                nThisMsgStart = nThisMsgEnd;
                            }

                            byLastByte = byCurrentByte;
                        }
                        catch (IndexOutOfRangeException ex)
                        {
                            PropLastException = ex.Message;
                        }
                        catch (Exception ex)
                        {
                            PropLastException = ex.Message;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The length includes the terminator bytes, which is why fixed lengths select the message
        /// type. "LOG:" text is logged and nothing else is decoded.
        /// </summary>
        private void TheAsciiModeDecoder(byte[] byByteBuffer, int bytesReceived)
        {
            if (byByteBuffer != null)
            {
                // Only the first bytesReceived bytes are converted, which matters when the helper
                // buffer holds bytes left from a longer earlier message.
                string strRawAnswer = HLib.ByteArrayToStringWithEncodingUTF8Num(byByteBuffer, false, bytesReceived);
                if (TestForLogSignature(strRawAnswer))
                {
                    InfoCutAwayTheCR(strRawAnswer);
                    return;
                }

                switch (bytesReceived)
                {
                    case 9:
                        InterpretLen09Msg(byByteBuffer, bytesReceived);
                        break;

                    case 10:
                        InterpretLen10Msg(byByteBuffer, bytesReceived);
                        break;

                    // Only 28-byte messages are treated as channel time events.
                    case 28:
                        DecodeAsPhotocell(byByteBuffer, bytesReceived);                        
                        break;

                    case 11:
                        if (!string.IsNullOrEmpty(strRawAnswer))
                        {
                            InfoCutAwayTheCR("Len11Msg: m={0}", strRawAnswer);
                        }                        
                        break;

                    case 12:
                        InterpretLen12Msg(byByteBuffer, bytesReceived);
                        break;

                    case 21:
                    {
                        if (!string.IsNullOrEmpty(strRawAnswer))
                        {
                            // After the return and line feed are removed, the text must equal
                            // "Port already in use" exactly; its 19 characters plus two terminator
                            // bytes give 21.
                            string strCleanedAnswer = HLib.CutAwayTheLF(HLib.CutAwayTheReturn(strRawAnswer));
                            if (strCleanedAnswer.Equals("Port already in use"))
                            {
                                InfoCutAwayTheCR("TcpPortAlreadyInUse found: raw={0}", strRawAnswer);

                                if (m_hITimerModuleInterface != null)
                                {
                                    m_hITimerModuleInterface.ITmTimerModuleTcpPortAlreadyInUse(m_nCamID);
                                }
                            }
                        }
                    }
                    break;

                    default:
                    {
                        // A message that starts with 0x01 and ends with 0x04 goes to the RS485
                        // decoder even in ASCII mode; any other text is only logged.
                        if (TestForAWtnSignature(byByteBuffer, bytesReceived))
                        {
                            TheRS485ModeDecoder(byByteBuffer, bytesReceived);
                        }
                        else if (!string.IsNullOrEmpty(strRawAnswer))
                        {
                            string strModifiedAnswer = HLib.ReplaceSlashZero(strRawAnswer);
                            InfoCutAwayTheCR("PBdef: m={0}", strModifiedAnswer);
                        }                        
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// True only when the text has at least four characters and starts with "LOG:",
        /// case-sensitive.
        /// </summary>
        private bool TestForLogSignature(string strMsg)
        {
            bool bLogSignature = false;

            if (!string.IsNullOrEmpty(strMsg))
            {
                if (strMsg.Length >= 4)
                {
                    string strCmpString = strMsg.Substring(0, 4);

                    if (!string.IsNullOrEmpty(strCmpString))
                    {
                        if (strCmpString.Equals("LOG:"))
                        {
                            bLogSignature = true;
                        }
                    }
                }
            }

            return bLogSignature;
        }

        /// <summary>
        /// Checks only the first and the last received byte; the length must be at least 2 and must
        /// fit in the array.
        /// </summary>
        private bool TestForAWtnSignature(byte[] byByteBuffer, int bytesReceived)
        {
            bool bSignature = false;
            
            if (byByteBuffer != null)
            {
                if (bytesReceived > 1)
                {
                    if (byByteBuffer.Length >= bytesReceived)
                    {
                        int nLastIndex = bytesReceived - 1;

                        byte byStartByte = 0;
                        byte byEndByte = 0;
                        try
                        {
                            byStartByte = byByteBuffer[0];
                            byEndByte = byByteBuffer[nLastIndex];

                            if (byStartByte == 0x01 && byEndByte == 0x04)
                            {
                                bSignature = true;
                            }
                        }
                        catch (IndexOutOfRangeException ex)
                        {
                            PropLastException = ex.Message;
                        }
                        catch (Exception ex)
                        {
                            PropLastException = ex.Message;
                        }
                    }
                }
            }

            return bSignature;
        }

        /// <summary>
        /// Converts the whole buffer, not just bytesReceived bytes. Only text starting with "KAMU"
        /// is used, and it is forwarded without the return as the module's KAMU setting.
        /// </summary>
        private void InterpretLen09Msg(byte[] byByteBuffer, int bytesReceived)
        {
            string strMsg = null;

            if (byByteBuffer != null)
            {
                strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, false);

                // example: KAMU2941\r\n
                if (!string.IsNullOrEmpty(strMsg))
                {
                    string strSubstr = HLib.GetSaveSubstring(strMsg, 0, 4);
                    if (strSubstr.Equals("KAMU"))
                    {
                        string strCleanedAnswer = HLib.CutAwayTheReturn(strMsg);
                        InfoCutAwayTheCR("{0}", strCleanedAnswer);

                        if (m_hITimerModuleInterface != null)
                        {
                            m_hITimerModuleInterface.ITmTimerModuleKAMUSetting(m_nCamID, strCleanedAnswer);
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// A reply starting with "NSF" is treated as the version answer. The version is everything
        /// after the first three characters of the cleaned text: "NSF12AB" gives "12AB".
        /// </summary>
        private void InterpretLen10Msg(byte[] byByteBuffer, int bytesReceived)
        {
            string strRawAnswer = null;
            string strSubstr = null;

            if (byByteBuffer != null)
            {
                strRawAnswer = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, false);
                
                if (!string.IsNullOrEmpty(strRawAnswer))
                {
                    strSubstr = HLib.GetSaveSubstring(strRawAnswer, 0, 3);
                    if (!string.IsNullOrEmpty(strSubstr))
                    {
                        if (strSubstr.Equals("NSF"))
                        {
                            string strCleanedAnswer = HLib.CutAwayTheReturn(strRawAnswer);
                            InfoCutAwayTheCR("{0}", strCleanedAnswer);

                            if (!string.IsNullOrEmpty(strCleanedAnswer))
                            {
                                int nHexLen = strCleanedAnswer.Length - 3;
                                string hexVersion = HLib.GetSaveSubstring(strCleanedAnswer, 3, nHexLen);

                                if (m_hITimerModuleInterface != null)
                                {
                                    m_hITimerModuleInterface.ITmTimerModuleSWVersion(m_nCamID, hexVersion);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every 12-byte message is passed to DecodeTheSyncState, which handles both the sync state
        /// answer and the OPTIc3INIT text.
        /// </summary>
        private void InterpretLen12Msg(byte[] byByteBuffer, int bytesReceived)
        {
            string strRawAnswer = null;
            if (byByteBuffer != null)
            {
                strRawAnswer = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, false);
                
                if (!string.IsNullOrEmpty(strRawAnswer))
                {
                    string strCleanedAnswer = HLib.CutAwayTheReturn(strRawAnswer);
                    DecodeTheSyncState(strCleanedAnswer);
                }
            }
        }

        /// <summary>
        /// Uses the text after "SYNCSTATE:", converted by HLib.SaveObjectToInt32. Only 0, 1 and 2
        /// reach ITmAskedSynchronisationState; other values are ignored without a log. Text without
        /// that marker is searched for "OPTIc3INIT".
        /// </summary>
        private void DecodeTheSyncState(string strInput)
        {
            if (!string.IsNullOrEmpty(strInput))
            {
                // "SYNCSTATE: x\n" 
                string strFound = HLib.GetRestStringIfContainingTheSubstring(strInput, "SYNCSTATE:");

                if (!string.IsNullOrEmpty(strFound))
                {
                    int nSyncState = HLib.SaveObjectToInt32(strFound);

                    if (nSyncState >= 0 && nSyncState <= 2)
                    {
                        if (m_hITimerModuleInterface != null)
                        {
                            m_hITimerModuleInterface.ITmAskedSynchronisationState(m_nCamID, nSyncState);
                        }
                        
                        if (m_bShowMessagesToTimerM)
                        {
                            InfoCutAwayTheCR("Sync: {0}", strInput);
                        }                
                    }
                }
                else
                {
                    // "ereignisse.inf->ERROR In line: 1  fields found: 1  fields expected: 3  OPTIc3INIT"
                    string strIsInitMsg = HLib.GetRestStringIfContainingTheSubstring(strInput, "OPTIc3INIT");

                    if (!string.IsNullOrEmpty(strIsInitMsg))
                    {
                        WarningMessage("{0} found. ", "OPTIc3INIT");

                        if (m_hITimerModuleInterface != null)
                        {
                            m_hITimerModuleInterface.ITmOPTIc3InitMessageFromTimerModule(m_nCamID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires byte 26 to be 13 and byte 27 to be 0. Byte 7 selects the channel: 0x30 goes to
        /// C0, 0x31 to C1 and 0x32 to C2, and other values are ignored. An index error is recorded
        /// through the catch.
        /// </summary>
        private void DecodeAsPhotocell(byte[] byByteBuffer, int bytesReceived)
        {
            if (bytesReceived >= 28)
            {
                try
                {
                    if (byByteBuffer[26] == c_ChanTimeSubStringLength && byByteBuffer[27] == 0)
                    {
                        switch (byByteBuffer[7])
                        {
                            case 0x30:
                                EvaluateTheChannelC0(byByteBuffer, bytesReceived);
                                break;
                            case 0x31:
                                EvaluateTheChannelC1(byByteBuffer, bytesReceived);
                                break;
                            case 0x32:
                                EvaluateTheChannelC2(byByteBuffer, bytesReceived);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
        }

        /// <summary>
        /// Maps byte 0 of a channel message to its marker text for the interface; any byte other
        /// than the five listed gives an empty string.
        /// </summary>
        private string GiveMeTheZeroChar(byte byZeroByte)
        {
            string strZeroChar = "";

            switch (byZeroByte)
            {
                case 0x74:    // "t"
                    strZeroChar = "t";
                    break;

                case 0x20:    //  " "
                    strZeroChar = " ";
                    break;

                case 0x3F:    //  "?"
                    strZeroChar = "?";
                    break;

                case 0x62:    //  "b"
                    strZeroChar = "b";
                    break;

                case 0x63:    //  "c"
                    strZeroChar = "c";
                    break;
            }

            return strZeroChar;
        }

        /// <summary>
        /// Forwards C0 events. Byte 8 selects the edge (0x20 or 0x2F) and byte 0 supplies the
        /// marker. When byte 0 is 0x63, nothing is forwarded, only logged.
        /// </summary>
        private void EvaluateTheChannelC0(byte[] byByteBuffer, int nReceivedBytes)
        {
            if (byByteBuffer != null)
            {
                string strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, true);
                string strTime = ExtractTheTimeFromChannel(strMsg);

                if (nReceivedBytes > 8)
                {
                    byte byZeroByte = byByteBuffer[0];
                    string strZeroChar = GiveMeTheZeroChar(byZeroByte);

                    if ( (byByteBuffer[8] == 0x20) && (byZeroByte != 0x63) )
                    {
                        // A begin event whose byte 0 is 0x62 goes to the blocked-channel callback,
                        // bypassing the pending-start and latch checks.
                        if (byZeroByte == 0x62)
                        {
                            ForwardBlockedChannelInfo(0x30, 0x20, strTime, strZeroChar);
                        }
                        else
                        {
                            // The pending flag is cleared by the first qualifying begin event,
                            // even if that event is then held back by the latch comparison below.
                            if (m_bManualAStartImpulsePending)
                            {
                                strZeroChar = "M";
                                m_bManualAStartImpulsePending = false;
                            }

                            if (!string.IsNullOrEmpty(strTime))
                            {
                                // An event whose time equals the latched start is not forwarded.
                                // The latch is not cleared, so every later event with that same
                                // time is also held back.
                                if (!strTime.Equals(m_strLatchSSTStartTime))
                                {
                                    ForwardNormalChannelInfo(0x30, 0x20, strTime, strZeroChar);
                                }
                            }
                        }
                    }

                    // 0x2F events are forwarded even when byte 0 is 0x62, in which case they carry
                    // the marker "b".
                    if ((byByteBuffer[8] == 0x2F) && (byZeroByte != 0x63))
                    {
                        ForwardNormalChannelInfo(0x30, 0x2F, strTime, strZeroChar);
                    }

                    if (m_bShowMessagesToTimerM)
                    {
                        string strCutTheCr = HLib.CutAwayTheReturn(strMsg);
                        InfoCutAwayTheCR(strCutTheCr);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards C1 events. Begin events (0x20) may go to the blocked callback or carry the
        /// manual stop marker. 0x2F events are forwarded only when byte 0 is neither 0x62 nor 0x63.
        /// Messages of 8 bytes or fewer only log a warning.
        /// </summary>
        private void EvaluateTheChannelC1(byte[] byByteBuffer, int nReceivedBytes)
        {
            if (byByteBuffer != null)
            {
                string strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, true);

                if (nReceivedBytes > 8)
                {
                    byte byZeroByte = byByteBuffer[0];
                    string strZeroChar = GiveMeTheZeroChar(byZeroByte);

                    string strTime = ExtractTheTimeFromChannel(strMsg);
                    byte byEdgeMode = byByteBuffer[8];

                    switch (byEdgeMode)
                    {
                        // begin           
                        case 0x20:
                            if (m_bShowMessagesToTimerM)
                            {
                                InfoCutAwayTheCR("C1 on  {0}", strMsg);
                            }

                            if (byZeroByte == 0x62)
                            {
                                // it is a blocked channel
                                ForwardBlockedChannelInfo(0x31, 0x20, strTime, strZeroChar);
                            }
                            else
                            {
                                bool bManualStop = false;

                                if (byZeroByte != 0x63)
                                {
                                    
                                    // The latch is cleared on its first match, so only one C1
                                    // event is marked "M" per manual stop.
                                    if (!string.IsNullOrEmpty(m_strLatchManualStopTime))
                                    {
                                        if (m_strLatchManualStopTime.Equals(strTime))
                                        {
                                            bManualStop = true;
                                            m_strLatchManualStopTime = null;
                                        }
                                    }

                                    if (bManualStop)
                                    {
                                        strZeroChar = "M";
                                    }                                    
                                    
                                    ForwardNormalChannelInfo(0x31, 0x20, strTime, strZeroChar);
                                }
                            }
                            break;

                        case 0x2F:
                            // Unlike the begin case, both 0x62 and 0x63 suppress forwarding here,
                            // so a blocked C1 end event is only logged.
                            if (byZeroByte != 0x63 && byZeroByte != 0x62)
                            {
                                ForwardNormalChannelInfo(0x31, 0x2F, strTime, strZeroChar);
                            }

                            if (m_bShowMessagesToTimerM)
                            {
                                InfoCutAwayTheCR("C1 off {0}", strMsg);
                            }                            
                            break;
                    }
                }
                else
                {
                    WarningCutAwayTheCR("EvaluateChannelC1 too few nReceivedBytes={0}", nReceivedBytes);
                }
            }
        }

        /// <summary>
        /// C2 events are only logged, never forwarded.
        /// </summary>
        private void EvaluateTheChannelC2(byte[] byByteBuffer, int nReceivedBytes)
        {
            if (byByteBuffer != null)
            {
                string strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, true);

                if (!string.IsNullOrEmpty(strMsg))
                {
                    InfoCutAwayTheCR("C2 on  {0}", strMsg);
                }
            }
        }

        /// <summary>
        /// For a 28-byte message it returns characters 10 through 22. A shorter string returns null
        /// and records the exception, and a null input ends in the general catch, also returning
        /// null.
        /// </summary>
        private string ExtractTheTimeFromChannel(string strRaw)
        {
            string strTime = null;

            try
            {
                strTime = strRaw.Substring(c_ChanTimeStartIndex, c_ChanTimeSubStringLength);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            return strTime;
        }

        private void ForwardNormalChannelInfo(byte byChanID,
                                        byte bySlope,
                                        string strTime,
                                        string strZeroChar)
        {
            // The channel event is reported only when an interface is registered; otherwise it is
            // discarded.
            if (m_hITimerModuleInterface != null)
            {
                m_hITimerModuleInterface.ITmNewChannelTransitionEvent(byChanID, bySlope, strTime, strZeroChar);
            }
        }

        private void ForwardBlockedChannelInfo(byte byChanID,
                                        byte bySlope,
                                        string strTime,
                                        string strZeroChar)
        {
            // Blocked events likewise reach only a registered interface.
            if (m_hITimerModuleInterface != null)
            {
                m_hITimerModuleInterface.ITmBlockedChannelTransitionEvent(byChanID, bySlope, strTime, strZeroChar);
            }
        }

        //-------------------------------------------------------------
        public virtual void Disconnect(bool bFinalDisconnect)
        {
            // A temporal disconnect keeps m_bKeepTheConnectionAlive, so reconnecting stays
            // possible. The teardown runs Shutdown, Disconnect(true), Close and Dispose, each in
            // its own try so that a failed step does not skip the later ones.
            if (!bFinalDisconnect)
            {
                m_bTemporalUserDisconnect = true;
            }
            else
            {                
                m_bTemporalUserDisconnect = false;                
            }

            if (bFinalDisconnect)
            {
                m_bKeepTheConnectionAlive = false;
            }
            
            if (m_hTcpSocket != null)
			{
                try
                {
                    m_hTcpSocket.Shutdown(SocketShutdown.Both);
                }
                catch (ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                // Clearing the field at the end makes the timer callback and later sends skip this
                // socket until Connect creates a new one.
                if (m_hTcpSocket != null)
                {
                    try
                    {
                        m_hTcpSocket.Disconnect(true);
                    }
                    catch (PlatformNotSupportedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }

                    try
                    {
                        m_hTcpSocket.Close();
                        m_hTcpSocket.Dispose();
                        m_hTcpSocket = null;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
		}

        /// <summary>
        /// The count grows while the same reason repeats; a different reason starts a new count.
        /// Every call makes an attempt until the count reaches c_SameReconnectMax.
        /// </summary>
        private void Reconnect( RECONNECT_REASON  eReason, string strReconnectText)
        {
            // Trace with the same reason every time: calls 1 to 49 each reconnect, and call 50
            // only logs the maximum. A call with a different reason restarts at 1. Data arriving
            // after, say, attempt 10 sets the count to 0, so the next call counts 1 again.
            if (m_eLastReconnectReason != eReason)
            {
                m_nReconnectCounter = 0;
            }

            m_nReconnectCounter++;

            // Reconnect attempts stop once the count reaches c_SameReconnectMax (50). Received data
            // sets the count back to 0.
            if (m_nReconnectCounter < c_SameReconnectMax)
            {
                // The temporal disconnect leaves m_bKeepTheConnectionAlive set, so a zero-byte
                // read on the new connection can reconnect again.
                Disconnect(c_bDoATemporalDisconnect);
                // Connect only starts the attempt; the log line follows immediately, and success
                // is reported later through ITmTimerModuleIsConnected.
                Connect();
                InfoCutAwayTheCR("Try to reconnect: reason={0} remote={1} ReconnectCounter={2}",
                                 strReconnectText,
                                 GiveMeConnectionData(),
                                 m_nReconnectCounter);
            }
            else
            {
                InfoCutAwayTheCR("Maximum reached reconnect: reason={0} remote={1} ReconnectCounter={2}",
                                 strReconnectText,
                                 GiveMeConnectionData(),
                                 m_nReconnectCounter);
            }

            // Stored last, so the next call compares its reason with this one.
            m_eLastReconnectReason = eReason;
        }

        private string GiveMeConnectionData()
        {
            // Gives "host:port" from the stored fields; with nothing set it returns ":0", because
            // concatenating a null string adds nothing.
            string strConnectionData = m_strRemoteHostIPAddress + ":" + m_nRemotePort.ToString();
            return strConnectionData;
        }

        /// <summary>
        /// Arms one asynchronous read into the whole receive buffer. Each read that completes with
        /// data arms exactly one more, so reads stay sequential.
        /// </summary>
        private void PrepareTheBeginReceive()
        {
            if (m_hTcpSocket != null)
            {
                bool bSuccess = false;
                try
                {
                    m_hTcpSocket.BeginReceive(m_bufferProcessing, 0,
                                            m_bufferProcessing.Length, SocketFlags.None, new AsyncCallback(OnReceiveCallBack), null);
                    bSuccess = true;
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (InvalidOperationException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                if (!bSuccess)
                {                    
                    WarningMessage("TimerModuleController::PrepareTheReceiveBuffer m_hTcpSocket.BeginReceive bSuccess = false");
                }
            }
            else
            {
                WarningMessage("TimerModuleController::PrepareTheReceiveBuffer m_hTcpSocket == null");
            }
        }


        /// <summary>
        /// Logs the bytes if asked, then starts BeginSend without a callback. True means BeginSend
        /// accepted the buffer; with no EndSend, the outcome of the transfer itself is not reported
        /// here.
        /// </summary>
        public bool RawAsySendToTimerModule(byte[] hBytes, bool bShowInLogView)
        {
            bool bSendSuccess = false;

            if (m_hTcpSocket != null && hBytes != null)
            {
                if (bShowInLogView)
                {
                    ShowMessagesToTimerModuleInLogView(hBytes);
                }

                try
                {
                    m_hTcpSocket.BeginSend(hBytes, 0, hBytes.Length, SocketFlags.None, null, null);
                    bSendSuccess = true;
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    // Every SocketException ends with bSEHandled set, either from the known-code
                    // handler or after recording the message. The interface then hears of it once
                    // per connection, through m_nReportSocketErrorOnSendOnce.
                    int nNativeErrorCode = HLib.GiveMeTheNativeErrorCode(ex);
                    bool bSEHandled = BeginSendExceptionHandled(ex, nNativeErrorCode);
                    if (!bSEHandled)
                    {
                        PropLastException = ex.Message;
                        bSEHandled = true;
                    }

                    if (m_hITimerModuleInterface != null & bSEHandled)
                    {
                        string strNativeErrorMessage = ex.Message;

                        if (!m_nReportSocketErrorOnSendOnce)
                        {
                            m_nReportSocketErrorOnSendOnce = true;
                            m_hITimerModuleInterface.ITmTcpNativeErrorOnSending(nNativeErrorCode, strNativeErrorMessage);
                        }                        
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            else
            {
                WarningMessage("TimerModuleController::PrepareTheReceiveBuffer m_hTcpSocket={0} hBytes={1}",
                                m_hTcpSocket, hBytes);
            }

            return bSendSuccess;
        }

        /// <summary>
        /// Returns true for codes 10053, 10054 and 10057 and logs each as a warning. Other codes
        /// return false, so the caller records the exception message instead.
        /// </summary>
        private bool BeginSendExceptionHandled(Exception ex, int nNativeErrorCode)
        {
            bool bHandled = false;

            if (ex != null)
            {
                const int c_WSAECONNABORTED = 10053;
                const int c_WSAECONNRESET = 10054;
                const int c_WSAENOTCONN = 10057;

                switch (nNativeErrorCode)
                {
                    case c_WSAECONNABORTED:
                    {
                        bHandled = true;
                        WarningMessage("WSAECONNABORTED={0} Exception: {1}",
                                                nNativeErrorCode, ex.Message);
                    }
                    break;

                    case c_WSAECONNRESET:
                    {
                        bHandled = true;
                        WarningMessage("WSAECONNRESET={0} Exception: {1}",
                                                nNativeErrorCode, ex.Message);
                    }
                    break;

                    case c_WSAENOTCONN:
                    {
                        bHandled = true;
                        WarningMessage("c_WSAENOTCONN={0} Exception: {1}",
                                                nNativeErrorCode, ex.Message);
                    }
                    break;
                }
            }
            
            return bHandled;
        }

        /// <summary>
        /// The bytes are converted with the same UTF-8 helper used for received channel messages
        /// and logged with the "Cmd&gt;Tm:" prefix.
        /// </summary>
        public void ShowMessagesToTimerModuleInLogView(byte[] hBytes)
        {
            string strSendingBytesString;
            if (hBytes != null)
            {
                strSendingBytesString = HLib.ByteArrayToStringWithEncodingUTF8(hBytes, true);
                InfoCutAwayTheCR("Cmd>Tm: {0}", strSendingBytesString);
            }
        }

        /// <summary>
        /// Feeds a synthetic message into the ASCII decoder without touching the socket.
        /// "OPTIc3INIT" has 10 bytes; adding 0x0D and 0x00 gives 12. The 12-byte case leads to
        /// DecodeTheSyncState, which finds no "SYNCSTATE:" and then matches "OPTIc3INIT", raising
        /// the warning and ITmOPTIc3InitMessageFromTimerModule.
        /// </summary>
        public void DoTheTestMethode()
        {
            byte[] byParaByteArray = HLib.ConvertUnicodeToAsciiByteArray("OPTIc3INIT");

            if (byParaByteArray != null)
            {
                int nLen = byParaByteArray.Length + 2;
                byte[] byRawByteArray = HLib.CreateSaveByteArray(nLen);

                if (byRawByteArray != null && nLen > 2)
                {
                    HLib.ArrayCopyData(byParaByteArray, 0, byRawByteArray, 0, byParaByteArray.Length);
                    byRawByteArray[nLen - 2] = 0x0D;    // '\r'
                    byRawByteArray[nLen - 1] = 0x00;

                    string strTestAnswer = HLib.ByteArrayToStringWithEncodingUTF8(byParaByteArray, false);
                    TheAsciiModeDecoder(byRawByteArray, nLen);
                }
            }
        }
    }
}
