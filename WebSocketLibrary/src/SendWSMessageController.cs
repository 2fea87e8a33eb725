/*
 * Sends queued JSON messages over a WebSocketSharp connection one at a time, and holds back the
 * next one until a response with the same ID arrives or the wait runs out. Callers enqueue through
 * SendFormattedMessageAsy into a concurrent queue and set a flag. A System.Threading.Timer calls
 * MessageControllerMessagePumpAsy every c_TimerTick milliseconds; under m_hMonitorObject it feeds
 * events into a state machine that dequeues the head message, sends it asynchronously and keeps it
 * as the pending message. Responses, error callbacks and disconnects enter the same machine under
 * the same lock, and every outcome state falls back to Init so the pump can send the next message.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Formatters;
using WebSocketSharp;
using daldemex_wtn_library;



namespace WebSocketLibrary
{
public class SendWSMessageController
{
/// <summary>
/// Init and Wait4Response are the resting states; WellDone, TimeOut4Response, SendError and
/// ErrorInResponse are entered and left in the same call through EvEnterNextState, always back to
/// Init.
/// </summary>
public enum WsMessState { Init, Wait4Response, AsyncSendResult, CheckResponse, ResponseOK, WellDone, SendError, TimeOut4Response, ErrorInResponse};
/// <summary>
/// The machine ignores any event that the current state does not test for, and only the machine
/// itself raises EvEnterNextState.
/// </summary>
public enum WsMessEvent { EvMessage2Send, EvAsyncSendFalse, EvSendDone, EvResponseIsOK, EvErrorInResponse, EvOnErrorHandler, EvTimerTick, EvDisconnect, EvEnterNextState};

/// <summary>
/// Callers fill the queue without taking the lock, and only SendTheHeadMessage drains it, under the
/// lock.
/// </summary>
private ConcurrentQueue<JSONSendMessage> m_hMessageListTS;
private string m_strLastException;
private WsMessState m_eWsMessStateNow;
private WebSocket m_hWebSocketSharp;
/// <summary>
/// Set after each enqueue and cleared only by CheckTheMessageQueue once the queue is found empty;
/// the pump starts a send only while it is true.
/// </summary>
private bool m_bItemsInMessageQueue;
/// <summary>
/// The message last dequeued; it stays after its round ends until the next dequeue attempt replaces
/// it, with null if the queue was empty.
/// </summary>
private JSONSendMessage m_hJSONPendingMessage;
private Action<bool> m_hAction4Websocket;
/// <summary>
/// Counts timer ticks spent in Wait4Response; it is reset on each send, after a response and after
/// a timeout.
/// </summary>
private int m_nNoResponseTimeOutCounter;
/// <summary>
/// With ticks of c_TimerTick = 50 ms, the 31st tick makes the counter 31 &gt; 30, so a missing
/// response times out after about 1550 ms.
/// </summary>
private const int c_nMaxResponseCounter = 30;
public const int c_TimerTick = 50;
private int m_nOwnerThreadID;
private bool m_bDebugMode;
private Timer m_spTimer;
private TimerCallback m_TimerDelegate;
private WS_CONNECTION_STATE m_eConnectionState;
private IWsDebugMessages m_hIWsDebugMessages;
public string PropLastException
    {
    get { return m_strLastException; }
    // A null value clears the stored text without output; any other value is also written to the
    // registered debug sink, or to HLib.DebugWriteLine if none is registered.
    set
        {
        m_strLastException = value;
        if(m_strLastException != null)
            {
            string strDebugMessage = HLib.SaveFormat("SendWSMessageController Exception: {0}", m_strLastException);
            if(m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
            else
                HLib.DebugWriteLine(strDebugMessage);
            }
        }
    }

public WS_CONNECTION_STATE PropConnectionState
    {
    set { m_eConnectionState = value; }
    }

public JSONSendMessage PropJSONPendingMessage
    {
    get { return m_hJSONPendingMessage; }
    }
/// <summary>
/// Every public entry that drives the state machine takes this monitor, so timer ticks and caller
/// threads never step it at the same time.
/// </summary>
private object m_hMonitorObject = new object();

public SendWSMessageController(WebSocket hWebSocketSharp, int nOwnerThreadID)
    {
    m_hWebSocketSharp = hWebSocketSharp;
    m_nOwnerThreadID = nOwnerThreadID;
    DoWeHaveDebugMode();
    // The timer starts before the queue and the send callback exist and may fire at once, but
    // those first ticks do nothing because m_bItemsInMessageQueue stays false until a message is
    // enqueued.
    CreateTheTimer(c_TimerTick);
    try
        {
        m_hMessageListTS = new ConcurrentQueue<JSONSendMessage>();
        }
    catch(OutOfMemoryException hOutOfMemoryException)
        {
        PropLastException = hOutOfMemoryException.Message;
        }
    catch(Exception hException)
        {
        PropLastException = hException.Message;
        }
    try
        {
        m_hAction4Websocket = SendActionDelegateAsy;
        }
    catch(OutOfMemoryException hOutOfMemoryException)
        {
        PropLastException = hOutOfMemoryException.Message;
        }
    catch(Exception hException)
        {
        PropLastException = hException.Message;
        }
    }

/// <summary>
/// Due time 0 runs the first tick immediately, and after that one tick runs every nTimerTick ms on
/// thread-pool threads, which is why the pump locks.
/// </summary>
public void CreateTheTimer(int nTimerTick)
    {
    try
        {
        m_TimerDelegate = new TimerCallback(TimerCallbackMethode);
        }
    catch(OutOfMemoryException hOutOfMemoryException)
        {
        PropLastException = hOutOfMemoryException.Message;
        }
    catch(ArgumentOutOfRangeException hArgumentOutOfRangeException)
        {
        PropLastException = hArgumentOutOfRangeException.Message;
        }
    catch(Exception hException)
        {
        PropLastException = hException.Message;
        }
    try
        {
        m_spTimer = new Timer(m_TimerDelegate, null, 0, nTimerTick);
        }
    catch(OutOfMemoryException hOutOfMemoryException)
        {
        PropLastException = hOutOfMemoryException.Message;
        }
    catch(ArgumentOutOfRangeException hArgumentOutOfRangeException)
        {
        PropLastException = hArgumentOutOfRangeException.Message;
        }
    catch(Exception hException)
        {
        PropLastException = hException.Message;
        }
    }

// Is called every 50ms e.g.
private void TimerCallbackMethode(Object stateInfo)
    {
    MessageControllerMessagePumpAsy();
    }

public void WarningMessage(string format, params Object[] args)
    {
    string strWarningMessage = HLib.SaveFormat(format, args);
    string strDebugMessage = HLib.SaveFormat("SendWSMessageController WarningMessage: {0}", strWarningMessage);
    if(m_hIWsDebugMessages != null)
        m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
    else
        HLib.DebugWriteLine(strDebugMessage);
    }

public void InfoMessage(string format, params Object[] args)
    {
    string strInfoMessage = HLib.SaveFormat(format, args);
    string strDebugMessage = HLib.SaveFormat("SendWSMessageController Info: {0}", strInfoMessage);
    if(m_hIWsDebugMessages != null)
        m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
    else
        HLib.DebugWriteLine(strDebugMessage);
    }

public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
    {
    m_hIWsDebugMessages = hIWsDebugMessages;
    }

public JSONSendMessage GetPendingMessage()
    {
    return m_hJSONPendingMessage;
    }

private bool DoWeHaveDebugMode()
    {
    return m_bDebugMode;
    }

/// <summary>
/// Only has an effect in Wait4Response, where it ends the round through SendError back to Init; the
/// pending message is not sent again.
/// </summary>
public void OnErrorHandlerAsync()
    {
    if(HLib.SaveMonitorEnter(m_hMonitorObject))
        {
        MessageEventStateMachineOutsideLocked(WsMessEvent.EvOnErrorHandler);
        HLib.SaveMonitorExit(m_hMonitorObject);
        }
    }

// The next methode is called when the websocket call is done
private void SendActionDelegateAsy(bool bCompleted)
    {
    // A failed completion is only logged; the state stays Wait4Response, so the round still ends
    // by a response, the error handler or a timeout.
    if(bCompleted == false)
        {
        // we only give a warning message
        string strCommand = GiveMeLastJSONPendingMessage();
        WarningMessage("SendActionDelegateAsy bCompleted=false -> cmd: {0}", strCommand);
        }
    }

// The next function is called cyclically by the timer
public void MessageControllerMessagePumpAsy()
    {
    // The tick is handled before the send check, so a timeout in this call returns the machine to
    // Init and the next queued message can go out in the same tick.
    if(HLib.SaveMonitorEnter(m_hMonitorObject))
        {
        if(m_eWsMessStateNow == WsMessState.Wait4Response)
            MessageEventStateMachineOutsideLocked(WsMessEvent.EvTimerTick);
        if(m_bItemsInMessageQueue == true)
            {
            if(m_eWsMessStateNow == WsMessState.Init)
                MessageEventStateMachineOutsideLocked(WsMessEvent.EvMessage2Send);
            }
        HLib.SaveMonitorExit(m_hMonitorObject);
        }
    }

/// <summary>
/// Runs without the monitor; the ConcurrentQueue accepts concurrent enqueues, and the actual send
/// waits for a later timer tick.
/// </summary>
public void SendFormattedMessageAsy(int nID, string strSendString, string strMethod, string strParam1, string strParam2, long nPar2)
    {
    if(m_hMessageListTS != null)
        {
        try
            {
            JSONSendMessage hJSONSendMessage = new JSONSendMessage();
            hJSONSendMessage.nID = nID;
            hJSONSendMessage.strSendString = strSendString;
            hJSONSendMessage.strMethod = strMethod;
            hJSONSendMessage.strParam1 = strParam1;
            hJSONSendMessage.strParam2 = strParam2;
            hJSONSendMessage.nPar2 = nPar2;
            m_hMessageListTS.Enqueue(hJSONSendMessage);
            if(m_hMessageListTS.Count > 0)
                m_bItemsInMessageQueue = true;
            }
        catch(OutOfMemoryException hOutOfMemoryException)
            {
            PropLastException = hOutOfMemoryException.Message;
            }
        catch(Exception hException)
            {
            PropLastException = hException.Message;
            }
        }
    }

/// <summary>
/// Returns the pending message's strParam1 when the IDs match, otherwise an empty string. A match
/// moves Wait4Response through WellDone to Init; in any other state the event is ignored, but
/// strParam1 is still returned. A mismatch abandons the pending round through ErrorInResponse.
/// </summary>
public string ResponseMessageEventAsy(JSONGetMessage hJSONGetMessage)
    {
    string strReturnValue = "";
    if(HLib.SaveMonitorEnter(m_hMonitorObject))
        {
        if(m_hJSONPendingMessage != null)
            {
            //// Okay, we are waiting for an response and the response has the right ID ?
            if(m_hJSONPendingMessage.nID == hJSONGetMessage.nID)
                {
                MessageEventStateMachineOutsideLocked(WsMessEvent.EvResponseIsOK);
                strReturnValue = m_hJSONPendingMessage.strParam1;
                }
            //// we are waiting for an response, but we have an error and the response has not the right id
            else
                MessageEventStateMachineOutsideLocked(WsMessEvent.EvErrorInResponse);
            }
        HLib.SaveMonitorExit(m_hMonitorObject);
        }
    return strReturnValue;
    }

    /// <summary>
    /// Only reads the pending message and changes no state. It is true only when the response ID
    /// matches and the pending method is exactly "setBool".
    /// </summary>
    public bool WasThePendingASetBoolMessageEventAsy(JSONGetMessage hJSONGetMessage)
        {
        bool bReturnValue = false;
        if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
            if (m_hJSONPendingMessage != null)
                {
                if (m_hJSONPendingMessage.nID == hJSONGetMessage.nID)
                    {
                    if (m_hJSONPendingMessage.strMethod == "setBool")
                        bReturnValue = true;
                    }
                }
            HLib.SaveMonitorExit(m_hMonitorObject);
            }
        return bReturnValue;
        }

/// <summary>
/// Callers must hold m_hMonitorObject. After any state change the method calls itself with
/// EvEnterNextState. For example, Wait4Response plus EvResponseIsOK gives WellDone; the inner call
/// moves to Init and rechecks the queue; Init ignores the next EvEnterNextState, so the recursion
/// stops at that depth.
/// </summary>
public void MessageEventStateMachineOutsideLocked(WsMessEvent eWsMessEvent)
    {
    WsMessState eNewWsMessState = m_eWsMessStateNow;
    switch(m_eWsMessStateNow)
        {
        case WsMessState.Init:
                if(eWsMessEvent == WsMessEvent.EvMessage2Send)
                    {
                    m_nNoResponseTimeOutCounter = 0;
                    // If nothing was sent, the state stays Init, and the next tick tries again
                    // while the queue flag is still true.
                    if(SendTheHeadMessage() == true)
                        eNewWsMessState = WsMessState.Wait4Response;
                    }
            break;
        case WsMessState.Wait4Response:
                if(eWsMessEvent == WsMessEvent.EvOnErrorHandler)
                    eNewWsMessState = WsMessState.SendError;
                if(eWsMessEvent == WsMessEvent.EvResponseIsOK)
                    eNewWsMessState = WsMessState.WellDone;
                //// If we miss the corresponding response, or something went wrong ?
                if(eWsMessEvent == WsMessEvent.EvErrorInResponse)
                    eNewWsMessState = WsMessState.ErrorInResponse;

                if(eWsMessEvent == WsMessEvent.EvTimerTick)
                    {
                    // Pre-increment: the comparison sees the new count, so the first tick already
                    // counts as 1.
                    if(++m_nNoResponseTimeOutCounter > c_nMaxResponseCounter) /// 30
                        {
                        eNewWsMessState = WsMessState.TimeOut4Response;
                        }
                    }
                if(eWsMessEvent == WsMessEvent.EvDisconnect)
                    eNewWsMessState = WsMessState.Init;
                break;
        case WsMessState.WellDone:
                if(eWsMessEvent == WsMessEvent.EvEnterNextState)
                    {
                    eNewWsMessState = WsMessState.Init;
                    // Clears the flag if the queue has drained, which stops the pump from trying
                    // further sends.
                    CheckTheMessageQueue();
                    m_nNoResponseTimeOutCounter = 0;
                    }
            break;
        case WsMessState.TimeOut4Response:
                if(eWsMessEvent == WsMessEvent.EvEnterNextState)
                    {
                    // The timeout is logged only when PropConnectionState was last set to
                    // Connected; the return to Init happens either way.
                    if(m_eConnectionState == WS_CONNECTION_STATE.Connected)
                        {
                        string strCommand = GiveMeLastJSONPendingMessage();
                        InfoMessage("TimeOut4Response timeout occurred counter={0} -> goto Init - cmd: {1}", m_nNoResponseTimeOutCounter, strCommand);
                        }
                    eNewWsMessState = WsMessState.Init;
                    m_nNoResponseTimeOutCounter = 0;
                    }
            break;
        case WsMessState.SendError:
            if(eWsMessEvent == WsMessEvent.EvEnterNextState)
                {
                InfoMessage("SendError occurred -> go to Init");
                eNewWsMessState = WsMessState.Init;
                }
            break;
        case WsMessState.ErrorInResponse:
            if(eWsMessEvent == WsMessEvent.EvEnterNextState)
                {
                InfoMessage("ErrorInResponse occurred -> go to Init");
                eNewWsMessState = WsMessState.Init;
                }
            break;
        }
    // The comparison is what ends the recursion, because the entry states above do not change
    // state on EvEnterNextState.
    if(m_eWsMessStateNow != eNewWsMessState)
        {
        m_eWsMessStateNow = eNewWsMessState;
        MessageEventStateMachineOutsideLocked(WsMessEvent.EvEnterNextState);
        }
    }

/// <summary>
/// Formats the pending message for log lines as "P1=&lt;strParam1&gt; P2=&lt;...&gt;". P2 is
/// strParam2 when it is set, otherwise nPar2 converted by HLib.SaveCastToString, and the result is
/// empty when nothing is pending.
/// </summary>
private string GiveMeLastJSONPendingMessage()
    {
    string strReturnValue = "";
    if(m_hJSONPendingMessage != null)
        {
        string strParam2 = HLib.SaveCastToString(m_hJSONPendingMessage.nPar2);
        if(m_hJSONPendingMessage.strParam2 != null)
            strParam2 = HLib.SaveObject2String(m_hJSONPendingMessage.strParam2);
        strReturnValue = HLib.SaveFormat("P1={0} P2={1}", m_hJSONPendingMessage.strParam1, strParam2);
        }
    return strReturnValue;
    }

/// <summary>
/// Returns the flag after the recheck, and clears it only when the flag was set and the queue count
/// reads zero.
/// </summary>
private bool CheckTheMessageQueue()
    {
    if(m_bItemsInMessageQueue == true)
        {
        if(m_hMessageListTS != null && m_hMessageListTS.Count == 0)
            {
            m_bItemsInMessageQueue = false;
            // A message enqueued since the count was read sets the flag again.
            if(m_hMessageListTS.Count > 0)
                m_bItemsInMessageQueue = true;
            }
        }
    return m_bItemsInMessageQueue;
    }

/// <summary>
/// The dequeued message becomes pending before the send is tried. The method returns true only when
/// SendAsync was called without throwing, and that is what moves the machine into Wait4Response.
/// </summary>
private bool SendTheHeadMessage()
    {
    bool bReturnValue = false;
    //// first we check if there are items in the queue - if so:
    if(m_hMessageListTS != null)
        {
        /// Get next message item that is pending
        bool bReturnValueTryDequeue = m_hMessageListTS.TryDequeue(out m_hJSONPendingMessage);
        // An empty queue leaves the pending message null, and updating the flag here keeps the
        // pump from retrying on every tick.
        if(m_hJSONPendingMessage == null)
            CheckTheMessageQueue();

        //// second the websocket connection is not closed - then we can send
        if(m_hWebSocketSharp != null && m_hJSONPendingMessage != null)
            {
            string strJSONSendString = m_hJSONPendingMessage.strSendString;
            try
                {
                m_hWebSocketSharp.SendAsync(strJSONSendString, m_hAction4Websocket);
                bReturnValue = true;
                }
            catch(Exception hException)
                {
                PropLastException = hException.Message;
                }
            }
        }
    return bReturnValue;
    }


/// <summary>
/// Only leaves Wait4Response directly for Init, without logging; in every other state the event is
/// ignored.
/// </summary>
public void DisconnectTheCamera()
    {
    if(HLib.SaveMonitorEnter(m_hMonitorObject))
        {
        MessageEventStateMachineOutsideLocked(WsMessEvent.EvDisconnect);
        HLib.SaveMonitorExit(m_hMonitorObject);
        }
    }
}
}
