/*
 * Connects to a camera over a WebSocket and exchanges JSON messages on the "control" channel.
 * Public calls build JSON requests and hand them to a SendWSMessageController, which sends them
 * only while the connection state is Connected. Replies from the socket's message event are parsed
 * into a JSONGetMessage, routed by their id, and passed to the owner interface as typed results,
 * parameter events or errors. Connection state changes from open, close and error events are
 * mirrored to both the message controller and the owner. Register the owner and debug sink before
 * calling CreateAndConnectTheClientWebSocket, because the message controller and event handlers
 * are set up there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using daldemex_wtn_library;
using NetMQ;
using WebSocketSharp;

using CvRect = System.Drawing.Rectangle;
using CvSize2D32f = System.Drawing.SizeF;
using CvSize32S = System.Drawing.Size;

using DObject = System.Object;
using DBool = System.Boolean;
using DDouble = System.Double;
using DInt32 = System.Int32;
using DFloat = System.Single;
using DString = System.String;
using DArray = System.Array;
using DByteArray = System.Byte[];
using DInt32Arr = System.Int32[];
using DInt32Arr3 = System.Int32[,];
using DUInt32 = System.UInt32;
using DDoubleArr = System.Double[];
using DDoubleArr3 = System.Double[,];
using DFloatArr3 = System.Single[,];
using DInt64 = System.Int64;

namespace WebSocketLibrary
{
    /// <summary>
    /// Owns one websocket-sharp client. Every diagnostic goes to the registered IWsDebugMessages
    /// sink, or to HLib.DebugWriteLine when no sink is set.
    /// </summary>
    public class WebSocketController : IDisposable
    {
        /// <summary>
        /// Next request id. It starts at 1 and is post-incremented, so replies to requests stay
        /// apart from the reserved ids 0, -1 and -2 used for routing.
        /// </summary>
        private int m_nTransactionID = 1;

        /// <summary>
        /// Static, so every instance reads and overwrites the same last-exception text.
        /// </summary>
        private static string m_strLastException = null;

        /// <summary>
        /// JSON keys read from incoming messages; "params" holds a notification's name/value
        /// object, and "error" marks a failed request.
        /// </summary>
        private const string c_KeyResult = "result";
        private const string c_KeyID = "id";
        private const string c_KeyChannel = "channel";
        private const string c_KeyError = "error";
        private const string c_KeyParams = "params";
        private const string c_KeyName = "name";
        private const string c_KeyValue = "value";

        /// <summary>
        /// Type tags stored in JSONGetMessage.strType and BackJSONMessage.strType. They match
        /// Type.FullName of the CLR type that ExtractResult detected.
        /// </summary>
        public const string c_SysBoolean = "System.Boolean";
        public const string c_SysInt32 = "System.Int32";
        public const string c_SysUInt32 = "System.UInt32";
        public const string c_SysInt64 = "System.Int64";
        public const string c_SysString = "System.String";
        public const string c_SysSingle = "System.Single";

        public const DInt32 c_EventRegisterID = 0;  // MessageID that is used for the event registration
        /// <summary>
        /// Default id of a parsed message that has no usable id and is not recognised as an event
        /// or registration reply.
        /// </summary>
        public const DInt32 c_InvalidID = -1;
        public const DInt32 c_EventID = -2;         // MessageID that is invented and used for all feedbacks from the camera

        /// <summary>
        /// Null before CreateAndConnectTheClientWebSocket, if construction failed, or after
        /// DisconnectTheCamera.
        /// </summary>
        private WebSocket m_hWebSocketSharp;
        private int m_nCamID;

        /// <summary>
        /// Thread that called CreateAndConnectTheClientWebSocket, passed on to the message
        /// controller.
        /// </summary>
        private int m_nCreationManagedThreadID;

        private SendWSMessageController m_hWSMessageController;

        private static UTF8Encoding m_Encoder = new UTF8Encoding();

        private string m_strStoredUrl;
        /// <summary>
        /// Written only by OnConnectionStateChanged. The send paths check it for Connected.
        /// </summary>
        private WS_CONNECTION_STATE m_eConnectionState;

        private bool m_bDebugMode;


        IWebSocket2Owner m_hIWebSocketInterface;
        IWsDebugMessages m_hIWsDebugMessages;

        /// <summary>
        /// Returns the id placed in the request, so the caller can match it against the nID of the
        /// BackJSONMessage that comes back.
        /// </summary>
        public int WsGvcpCall(string strMethod, string strParam1)
        {
            return GvcpCall(m_nTransactionID++, strMethod, strParam1);
        }
        public int WsGvcpCall(string strMethod, string strParam1, string strParam2)
        {
            return GvcpCall(m_nTransactionID++, strMethod, strParam1, strParam2);
        }
        public int WsGvcpCall(string strMethod, string strParam1, DInt64 nPar2)
        {
            return GvcpCall(m_nTransactionID++, strMethod, strParam1, nPar2);
        }

        /// <summary>
        /// Serializes the string as a JSON string literal and removes the surrounding quotes, so it
        /// can be inserted between quotes in a hand-built request. Example: a"b becomes "a\"b" and
        /// then a\"b. Null and empty values come back unchanged.
        /// </summary>
        private static DString EscapeJsonString(DString strValue)
        {
            if (String.IsNullOrEmpty(strValue))
            {
                return strValue;
            }

            DString strQuoted = new JavaScriptSerializer().Serialize(strValue);
            return strQuoted.Substring(1, strQuoted.Length - 2);
        }

        /// <summary>
        /// One-parameter request. It is built and sent only while Connected; otherwise nothing is
        /// sent, but the id is still consumed and returned.
        /// </summary>
        private int GvcpCall(int nID, string strMethod, string strParam1)
        {
            if (m_eConnectionState == WS_CONNECTION_STATE.Connected)
            {
                //      {"channel":"control","id":20443,"method":"setAGCGain","params":["p400Cooling"]}
                string strSendString = HLib.SaveFormat("{{\"channel\":\"control\",\"id\":{0},\"method\":\"{1}\",\"params\":[\"{2}\"]}}", nID, EscapeJsonString(strMethod), EscapeJsonString(strParam1));

                SendAsyncFormattedMessage(nID, strSendString, strMethod, strParam1, null, c_InvalidID);

            }

            // While not connected, requests for these two parameter names produce a warning, so
            // lost polls of connection status show up in the log.
            if (!String.IsNullOrEmpty(strParam1))
            {
                if (m_eConnectionState != WS_CONNECTION_STATE.Connected)
                {
                    if (strParam1.EndsWith("DeviceCurrentGVCPConnections"))
                    {
                        WarningMessage("DeviceCurrentGVCPConnections fired m_eConnectionState={0} ", m_eConnectionState);
                    }

                    if (strParam1.EndsWith("DALDEMEXTimermoduleConnectionStatus"))
                    {
                        WarningMessage("DALDEMEXTimermoduleConnectionStatus fired m_eConnectionState={0} ", m_eConnectionState);
                    }
                }
            }


            if (m_eConnectionState == WS_CONNECTION_STATE.Connected)
            {
                // Temperature requests are left out of the per-request info log.
                if (strParam1 != "DeviceEP12Temperature")
                {
                    if (m_bDebugMode == false)
                    {
                        InfoMessagePrefixLess("WS: P1={0}", strParam1);
                    }
                }
            }

            return nID;
        }
        /// <summary>
        /// Two-string request. Unlike the one-parameter form it always builds the string;
        /// SendAsyncFormattedMessage then drops it unless the state is Connected.
        /// </summary>
        private int GvcpCall(int nID, string strMethod, string strParam1, string strParam2)
        {
            //      {"channel":"control","id":20445,"method":"setAGCGain","params":["p400Cooling","ddd"]}

            string strSendString = HLib.SaveFormat("{{\"channel\":\"control\",\"id\":{0},\"method\":\"{1}\",\"params\":[\"{2}\",\"{3}\"]}}", nID, EscapeJsonString(strMethod), EscapeJsonString(strParam1), EscapeJsonString(strParam2));

            SendAsyncFormattedMessage(nID, strSendString, strMethod, strParam1, strParam2, c_InvalidID);

            if (m_eConnectionState == WS_CONNECTION_STATE.Connected)
            {
                if (m_bDebugMode == false)
                {
                    InfoMessagePrefixLess("WS: P1={0} P2={1}", strParam1, strParam2);
                }
            }

            return nID;
        }
        /// <summary>
        /// The numeric second parameter is written without quotes, so it arrives as a JSON number.
        /// Only the strings are escaped.
        /// </summary>
        private int GvcpCall(int nID, string strMethod, string strParam1, DInt64 nPar2)
        {
            // {"channel":"control","id":15151,"method":"setAGCGain","params":["p400Cooling",1,15]}
            string strSendString = HLib.SaveFormat("{{\"channel\":\"control\",\"id\":{0},\"method\":\"{1}\",\"params\":[\"{2}\",{3}]}}", nID, EscapeJsonString(strMethod), EscapeJsonString(strParam1), nPar2);

            // nPar2 is also stored with the pending message, so ErrorMessageHandler can show it as
            // Pn when the camera rejects the request.
            SendAsyncFormattedMessage(nID, strSendString, strMethod, strParam1, null, nPar2);

            if (m_eConnectionState == WS_CONNECTION_STATE.Connected)
            {
                if (m_bDebugMode == false)
                {
                    if (!String.IsNullOrEmpty(strParam1))
                    {
                        // Log lines for these two frequently set parameters are left out.
                        if ((strParam1 != "DALDEMEXStreamTimeOffset") && (strParam1 != "DALDEMEXImageInterval"))
                        {
                            InfoMessagePrefixLess("WS: P1={0} P2={1}", strParam1, nPar2);
                        }
                    }
                }
            }

            return nID;
        }

        /// <summary>
        /// Asks the camera to push value changes for one parameter. The JSON carries no id field,
        /// and the pending message is tagged with c_EventRegisterID (0) so the reply routes to
        /// ProcessTheEventRegister. Null or empty names send nothing.
        /// </summary>
        public void WsRegisterNotifications(DString strNotificationParam)
        {
            if (!String.IsNullOrEmpty(strNotificationParam))
            {
                int nID = c_EventRegisterID;

                //      {"channel":"control","method":"registerParamEventSink","params":["DALDEMEXRegressionBoardThreshold"]}
                string strSendString = HLib.SaveFormat("{{\"channel\":\"control\",\"method\":\"registerParamEventSink\",\"params\":[\"{0}\"]}}", EscapeJsonString(strNotificationParam));

                SendAsyncFormattedMessage(nID, strSendString, "registerParamEventSink", null, null, c_EventRegisterID);
            }
        }

        /// <summary>
        /// Mirror of WsRegisterNotifications using unregisterParamEventSink. It uses the same id 0
        /// and the same reply path.
        /// </summary>
        public void WsUnregisterNotifications(DString strNotificationParam)
        {
            if (!String.IsNullOrEmpty(strNotificationParam))
            {
                int nID = c_EventRegisterID;

                //      {"channel":"control","method":"unregisterParamEventSink","params":["DALDEMEXRegressionBoardThreshold"]}
                string strSendString = HLib.SaveFormat("{{\"channel\":\"control\",\"method\":\"unregisterParamEventSink\",\"params\":[\"{0}\"]}}", EscapeJsonString(strNotificationParam));

                SendAsyncFormattedMessage(nID, strSendString, "unregisterParamEventSink", null, null, c_EventRegisterID);
            }
        }


        /// <summary>
        /// Only the explicit Dispose path closes the socket. A failure while closing is recorded in
        /// PropLastException instead of being thrown.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if (m_hWebSocketSharp != null)
                {
                    try
                    {
                        m_hWebSocketSharp.Close();
                    }
                    catch (ArgumentOutOfRangeException e)
                    {
                        PropLastException = e.Message;
                    }
                    catch (Exception e)
                    {
                        PropLastException = e.Message;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            try
            {
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                PropLastException = e.Message;
            }
        }

        /// <summary>
        /// The finalizer passes false, so it touches no managed objects and does not close the
        /// socket.
        /// </summary>
        ~WebSocketController()
        {
            Dispose(false);
        }

        private bool ReadTheDebugMode()
        {
            return m_bDebugMode;
        }

        /// <summary>
        /// Setting a non-null value reports it with a "WebSocketController Exception:" prefix.
        /// Setting null clears the shared text without reporting.
        /// </summary>
        public string PropLastException
        {
            get
            {
                return m_strLastException;
            }
            set
            {
                m_strLastException = value;

                if (m_strLastException != null)
                {
                    DString strMessage = HLib.SaveFormat("WebSocketController Exception: {0}", m_strLastException);

                    if (m_hIWsDebugMessages != null)
                    {
                        m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
                    }
                    else
                    {
                        HLib.DebugWriteLine(strMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the caller's message first, then wraps it in the warning prefix.
        /// </summary>
        public void WarningMessage(DString format, params Object[] args)
        {
            DString strMessage = HLib.SaveFormat("WebSocketController WarningMessage: {0}", HLib.SaveFormat(format, args));

            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
            }
            else
            {
                HLib.DebugWriteLine(strMessage);
            }
        }
        /// <summary>
        /// Passes the text through unchanged. Null or empty text is ignored.
        /// </summary>
        public void WarningMessageNoPar(DString strWarning)
        {
            if (!String.IsNullOrEmpty(strWarning))
            {
                if (m_hIWsDebugMessages != null)
                {
                    m_hIWsDebugMessages.IWsNewDebugMessages(strWarning);
                }
                else
                {
                    HLib.DebugWriteLine(strWarning);
                }
            }
        }

        public void InfoMessage(DString format, params Object[] args)
        {
            DString strMessage = HLib.SaveFormat("WebSocketController Info: {0}", HLib.SaveFormat(format, args));

            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
            }
            else
            {
                HLib.DebugWriteLine(strMessage);
            }
        }
        /// <summary>
        /// Same routing as InfoMessage but without the class prefix. Used for the short "WS:
        /// P1=..." request log lines.
        /// </summary>
        public void InfoMessagePrefixLess(DString format, params Object[] args)
        {
            DString strMessage = HLib.SaveFormat(format, args);

            if (m_hIWsDebugMessages != null)
            {
                m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
            }
            else
            {
                HLib.DebugWriteLine(strMessage);
            }
        }

        /// <summary>
        /// Also registers the sink with HLib, so HLib output reaches the same place. Call this
        /// before CreateAndConnectTheClientWebSocket so the message controller receives the sink
        /// when it is created there.
        /// </summary>
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
            HLib.RegisterTheIWsDebugMessages(hIWsDebugMessages);
        }

        /// <summary>
        /// Receives connection states, typed results, events and errors. When it is null, those
        /// results are dropped without notice.
        /// </summary>
        public void RegisterTheIWebSocket2Owner(IWebSocket2Owner hIWebSocketInterface)
        {
            m_hIWebSocketInterface = hIWebSocketInterface;
        }

        /// <summary>
        /// Order matters: create the socket, create the message controller around it, give the
        /// controller the debug sink, attach the handlers, then connect.
        /// </summary>
        public void CreateAndConnectTheClientWebSocket(DString strUrl)
        {
            m_nCreationManagedThreadID = Thread.CurrentThread.ManagedThreadId;

            m_strStoredUrl = strUrl;

            ReadTheDebugMode();

            // Cleared first so a failed construction leaves null and skips the handler setup and
            // connect below.
            m_hWebSocketSharp = null;
            try
            {
                m_hWebSocketSharp = new WebSocket(strUrl);
            }
            catch (OutOfMemoryException e)
            {
                PropLastException = e.Message;
            }
            catch (Exception e)
            {
                PropLastException = e.Message;
            }

            try
            {
                // Constructed even when the socket could not be created, in which case it receives
                // null.
                m_hWSMessageController = new SendWSMessageController(m_hWebSocketSharp, m_nCreationManagedThreadID);
            }
            catch (OutOfMemoryException e)
            {
                PropLastException = e.Message;
            }
            catch (Exception e)
            {
                PropLastException = e.Message;
            }

            if (m_hWSMessageController != null)
            {
                m_hWSMessageController.RegisterTheIWsDebugMessages(m_hIWsDebugMessages);
            }

            if (m_hWebSocketSharp != null)
            {
                // Handlers are attached before Connect so the open event raised during connecting
                // reaches EV_OnOpenHandler and sets the state to Connected.
                CreateEventHandler();

                m_hWebSocketSharp.Connect();
            }
        }

        /// <summary>
        /// Notifies the message controller, reports Closed to the owner, then closes and releases
        /// the socket. A later reconnect needs CreateAndConnectTheClientWebSocket again.
        /// </summary>
        public void DisconnectTheCamera()
        {
            if (m_hWSMessageController != null)
            {
                m_hWSMessageController.DisconnectTheCamera();
            }

            OnConnectionStateChanged(WS_CONNECTION_STATE.Closed);

            if (m_hWebSocketSharp != null)
            {
                m_hWebSocketSharp.Close();
                m_hWebSocketSharp = null;
            }


        }

        private void CreateEventHandler()
        {
            if (m_hWebSocketSharp != null)
            {
                // Debug mode switches the library log to Trace; otherwise only Info and above are
                // logged.
                if (m_bDebugMode)
                {
                    m_hWebSocketSharp.Log.Level = LogLevel.Trace;
                }
                else
                {
                    m_hWebSocketSharp.Log.Level = LogLevel.Info;
                }
                m_hWebSocketSharp.OnOpen += new EventHandler(EV_OnOpenHandler);
                m_hWebSocketSharp.OnMessage += new EventHandler<MessageEventArgs>(EV_OnMessageHandler);
                m_hWebSocketSharp.OnClose += new EventHandler<CloseEventArgs>(EV_OnCloseHandler);
                m_hWebSocketSharp.OnError += new EventHandler<ErrorEventArgs>(EV_OnErrorHandler);
            }
        }

        /// <summary>
        /// Removing newly created delegates works because delegate equality compares target and
        /// method. CloseWebSocketSharp relies on this so its close produces no further callbacks.
        /// </summary>
        private void DisableEventHandler()
        {
            if (m_hWebSocketSharp != null)
            {
                m_hWebSocketSharp.OnOpen         -= new EventHandler(EV_OnOpenHandler);
                m_hWebSocketSharp.OnMessage      -= new EventHandler<MessageEventArgs>(EV_OnMessageHandler);
                m_hWebSocketSharp.OnClose        -= new EventHandler<CloseEventArgs>(EV_OnCloseHandler);
                m_hWebSocketSharp.OnError        -= new EventHandler<ErrorEventArgs>(EV_OnErrorHandler);
            }
        }

        private void EV_OnOpenHandler(object sender, EventArgs e)
        {
            OnConnectionStateChanged(WS_CONNECTION_STATE.Connected);
        }

        /// <summary>
        /// The single place where the state changes: it stores the state, mirrors it to the message
        /// controller so sends are gated on it, and tells the owner with the camera id and URL.
        /// Returns the state it was given.
        /// </summary>
        WS_CONNECTION_STATE OnConnectionStateChanged(WS_CONNECTION_STATE eConnectionState)
        {
            m_eConnectionState = eConnectionState;

            if (m_hWSMessageController != null) 
            {
                m_hWSMessageController.PropConnectionState = m_eConnectionState;
            }

            if (m_hIWebSocketInterface != null)
            {
                m_hIWebSocketInterface.IWsOnConnectionStateChanged(m_nCamID, eConnectionState, m_strStoredUrl);
            }

            return eConnectionState;
        }

        /// <summary>
        /// Runs for each frame the socket receives. Only text frames are parsed; other frames are
        /// ignored.
        /// </summary>
        private void EV_OnMessageHandler(object sender, MessageEventArgs e)
        {
            if (e != null)
            {
                if (e.IsText)
                {
                    if ((e.Data != null) && (m_hWSMessageController != null))
                    {
                        JSONGetMessage hJSONGetMessage = ExtractTheMessage(e.Data);

                        // Routing by id: -2 is a pushed parameter event, 0 is a registration
                        // reply, -1 could not be classified, and any other value answers a
                        // request.
                        switch (hJSONGetMessage.nID)
                        {
                            case c_EventID:
                                {
                                    ProcessTheRegisteredEvent(hJSONGetMessage);
                                }
                                break;

                            case c_EventRegisterID:
                                {
                                    ProcessTheEventRegister(hJSONGetMessage);
                                }
                                break;

                            case c_InvalidID:
                                {
                                    InfoMessage("EV_OnMessageHandler c_InvalidID found -- Opcode={0} data={1}", "Text", e.Data);
                                }
                                break;

                            default:
                                {
                                    ProcessTheMessage(hJSONGetMessage);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Reached when a text frame has null data or there is no message
                        // controller yet.
                        InfoMessage("OnMessage Opcode={0} not implemented", "Text");
                    }
                }
            }
        }

        /// <summary>
        /// The controller call resolves the pending request for this reply and returns a string
        /// that is passed on as strParam1. The reply is then converted to a BackJSONMessage by its
        /// type tag. Tags other than these five, such as System.Single or the empty default, are
        /// not forwarded.
        /// </summary>
        private void ProcessTheMessage(JSONGetMessage hJSONGetMessage)
        {
            if (m_hWSMessageController != null)
            {
                DString strCustomerSetStreamAddr = m_hWSMessageController.ResponseMessageEventAsy(hJSONGetMessage);

                if (hJSONGetMessage.strType != null)
                {
                    switch(hJSONGetMessage.strType)
                    {
                        case c_SysInt32:
                            {
                                if (m_hIWebSocketInterface != null)
                                {
                                    BackJSONMessage hBackJSONMessage;
                                    hBackJSONMessage.strType = c_SysInt32;
                                    hBackJSONMessage.nID = hJSONGetMessage.nID;
                                    hBackJSONMessage.strParam1 = strCustomerSetStreamAddr;
                                    // Int32 results carry no strResult text from ExtractResult, so
                                    // the number comes only from oResult.
                                    hBackJSONMessage.nResult = HLib.SaveObjectToInt32(hJSONGetMessage.oResult);
                                    hBackJSONMessage.n64Result = 0;
                                    hBackJSONMessage.u32Result = 0;
                                    hBackJSONMessage.strResult = hJSONGetMessage.strResult;

                                    if (m_hIWebSocketInterface != null)
                                    {
                                        m_hIWebSocketInterface.IWsBackJSONMessageReturn(m_nCamID, hBackJSONMessage); 
                                    }
                                }
                            }
                            break;

                        case c_SysUInt32:
                            {
                                if (m_hIWebSocketInterface != null)
                                {
                                    BackJSONMessage hBackJSONMessage;
                                    hBackJSONMessage.strType = c_SysUInt32;
                                    hBackJSONMessage.nID = hJSONGetMessage.nID;
                                    hBackJSONMessage.strParam1 = strCustomerSetStreamAddr;
                                    hBackJSONMessage.nResult = 0;
                                    hBackJSONMessage.n64Result = 0;
                                    // The UInt32 tag is set by ExtractResult for Int64 values
                                    // between 0 and 0xFFFFFFFF, so the conversion here stays in
                                    // range.
                                    hBackJSONMessage.u32Result = HLib.SaveObjectToUInt32(hJSONGetMessage.oResult);
                                    hBackJSONMessage.strResult = hJSONGetMessage.strResult;

                                    if (m_hIWebSocketInterface != null)
                                    {
                                        m_hIWebSocketInterface.IWsBackJSONMessageReturn(m_nCamID, hBackJSONMessage);
                                    }
                                }
                            }
                            break;

                        case c_SysInt64:
                            {
                                if (m_hIWebSocketInterface != null)
                                {
                                    BackJSONMessage hBackJSONMessage;
                                    hBackJSONMessage.strType = c_SysInt64;
                                    hBackJSONMessage.nID = hJSONGetMessage.nID;
                                    hBackJSONMessage.strParam1 = strCustomerSetStreamAddr;
                                    hBackJSONMessage.nResult = 0;
                                    hBackJSONMessage.u32Result = 0;
                                    hBackJSONMessage.n64Result = HLib.SaveObjectToInt64(hJSONGetMessage.oResult);
                                    hBackJSONMessage.strResult = hJSONGetMessage.strResult;

                                    if (m_hIWebSocketInterface != null)
                                    {
                                        m_hIWebSocketInterface.IWsBackJSONMessageReturn(m_nCamID, hBackJSONMessage);
                                    }
                                }
                            }
                            break;

                        case c_SysString:
                            {
                                if (m_hIWebSocketInterface != null)
                                {
                                    BackJSONMessage hBackJSONMessage;
                                    hBackJSONMessage.strType = c_SysString;
                                    hBackJSONMessage.nID = hJSONGetMessage.nID;
                                    hBackJSONMessage.strParam1 = strCustomerSetStreamAddr;
                                    hBackJSONMessage.nResult = 0;
                                    hBackJSONMessage.n64Result = 0;
                                    hBackJSONMessage.u32Result = 0;
                                    hBackJSONMessage.strResult = hJSONGetMessage.strResult;

                                    if (m_hIWebSocketInterface != null)
                                    {
                                        m_hIWebSocketInterface.IWsBackJSONMessageReturn(m_nCamID, hBackJSONMessage);
                                    }
                                }
                            }
                            break;

                        case c_SysBoolean:
                            {
                                if (m_hIWebSocketInterface != null)
                                {
                                    BackJSONMessage hBackJSONMessage;
                                    hBackJSONMessage.strType = c_SysBoolean;
                                    hBackJSONMessage.nID = hJSONGetMessage.nID;
                                    hBackJSONMessage.strParam1 = strCustomerSetStreamAddr;
                                    hBackJSONMessage.nResult = 0;
                                    hBackJSONMessage.n64Result = 0;
                                    hBackJSONMessage.u32Result = 0;
                                    hBackJSONMessage.strResult = hJSONGetMessage.strResult;

                                    // A Boolean reply that answers a pending set-bool request is
                                    // handled by the controller and not sent to the owner. Other
                                    // Boolean replies, such as get results, are forwarded.
                                    if (!m_hWSMessageController.WasThePendingASetBoolMessageEventAsy(hJSONGetMessage))
                                    {
                                        if (m_hIWebSocketInterface != null)
                                        {
                                            m_hIWebSocketInterface.IWsBackJSONMessageReturn(m_nCamID, hBackJSONMessage);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles replies to register or unregister requests. Only a result whose text is "True"
        /// (Boolean.ToString of true) clears the pending message in the controller; any other
        /// result is ignored.
        /// </summary>
        private void ProcessTheEventRegister(JSONGetMessage hJSONGetMessage)
        {
            if (hJSONGetMessage.oResult != null)
            {
                DString strResult = hJSONGetMessage.oResult.ToString();
                if (!DString.IsNullOrEmpty(strResult))
                {
                    if (strResult.Equals("True"))
                    {
                        if (m_hWSMessageController.PropJSONPendingMessage == null)
                        {
                            WarningMessage("ProcessTheEventRegister hJSONPendingMessage == null");
                        }

                        if (m_hWSMessageController != null)
                        {
                            m_hWSMessageController.ResponseMessageEventAsy(hJSONGetMessage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a pushed parameter change to the owner as its name text plus the raw
        /// deserialized value. An event without a name is dropped.
        /// </summary>
        private void ProcessTheRegisteredEvent(JSONGetMessage hJSONGetMessage)
        {
            if (hJSONGetMessage.oParName != null)
            {
                BackJSONEvent hBackJSONEvent;

                hBackJSONEvent.strName = hJSONGetMessage.oParName.ToString();
                hBackJSONEvent.oParValue = hJSONGetMessage.oParValue;

                if (m_hIWebSocketInterface != null)
                {
                    m_hIWebSocketInterface.IWsRegisteredEventOccurred(m_nCamID, hBackJSONEvent);
                }
            }
        }

        /// <summary>
        /// Parses one text frame into a JSONGetMessage. All fields get defaults first, so a frame
        /// that fails to parse still returns nID -1 and is only logged. Each key is read in its own
        /// try block, so one bad field does not stop the others.
        /// </summary>
        private JSONGetMessage ExtractTheMessage(DString strJSON)
        {
            JSONGetMessage hJSONMessage;

            hJSONMessage.strChannel = "";
            hJSONMessage.nID = c_InvalidID;
            hJSONMessage.strResult = "";
            hJSONMessage.strType = "";
            hJSONMessage.oResult = null;
            hJSONMessage.oParName = null;
            hJSONMessage.oParValue = null;

            bool bErrorFound = false;

            if (!String.IsNullOrEmpty(strJSON))
            {
                try
                {
                    // JavaScriptSerializer turns a JSON object into Dictionary<string, object>,
                    // which is what the ContainsKey, Count and indexer calls below rely on.
                    dynamic address = new JavaScriptSerializer().Deserialize<dynamic>(strJSON);

                    if (address != null)
                    {
                        try
                        {
                            if (address.ContainsKey(c_KeyID))
                            {
                                // Assigned through dynamic conversion to int. A value that does
                                // not convert throws, is recorded, and leaves the id at -1.
                                hJSONMessage.nID = address[c_KeyID];
                            }
                        }
                        catch (Exception e)
                        {
                            PropLastException = e.Message;
                        }

                        try
                        {
                            if (address.ContainsKey(c_KeyChannel))
                            {
                                hJSONMessage.strChannel = address[c_KeyChannel];
                            }
                        }
                        catch (Exception e)
                        {
                            PropLastException = e.Message;
                        }

                        // Two-key frames are treated as short replies, for example
                        // {"result":true,"id":0}. A Boolean result with no usable id is taken as a
                        // registration reply and routed with id 0.
                        if (address.Count == 2)
                        {
                            //        {"result":true,"id":0}    
                            bool bResultFound = ExtractResult(address, ref hJSONMessage);
                            if (bResultFound)
                            {
                                if ((hJSONMessage.strType == c_SysBoolean) && (hJSONMessage.nID == c_InvalidID))
                                {
                                    hJSONMessage.nID = c_EventRegisterID;
                                }
                            }
                        }

                        try
                        {
                            // Frames with more than two keys are checked for a notification
                            // parameter, then for an error, then for a result.
                            if (address.Count > 2)
                            {
                                try
                                {
                                    if (address.ContainsKey(c_KeyParams))
                                    {
                                        // A notification carries its parameter as the first object of a list.
                                        object oParams = address[c_KeyParams];
                                        System.Collections.IList listParams = oParams as System.Collections.IList;
                                        // The first element is used when params is a list;
                                        // otherwise params itself is tried. Only a dictionary
                                        // yields a name and value.
                                        Dictionary<string, object> dictionary = (listParams != null && listParams.Count > 0 ? listParams[0] : oParams) as Dictionary<string, object>;
                                        if (dictionary != null)
                                        {
                                            try
                                            {
                                                if (dictionary.ContainsKey(c_KeyName))
                                                {
                                                    hJSONMessage.oParName = dictionary[c_KeyName];

                                                    // A named parameter without a request id marks the
                                                    // frame as a pushed event (-2). An existing request
                                                    // id is kept.
                                                    if (hJSONMessage.nID == c_InvalidID)
                                                    {
                                                        hJSONMessage.nID = c_EventID;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                PropLastException = e.Message;
                                            }

                                            try
                                            {
                                                if (dictionary.ContainsKey(c_KeyValue))
                                                {
                                                    hJSONMessage.oParValue = dictionary[c_KeyValue];
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                PropLastException = e.Message;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    PropLastException = e.Message;
                                }

                                // {"params":[{"name":"DeviceEP12Temperature","value":54.977081298828125}],"channel":"control"}
                                Type typeAddress = address.GetType();
                                // The exact type check guards the implicit dynamic-to-Dictionary
                                // conversion below.
                                if (typeAddress == typeof(Dictionary<string, object>))
                                {
                                    Dictionary<string, object> dictAddress = address;
                                    if (dictAddress != null)
                                    {
                                        Object otmp = "";
                                        // An "error" key takes priority: its value goes to
                                        // ErrorMessageHandler, and any result in the same frame is
                                        // not extracted.
                                        bErrorFound = dictAddress.TryGetValue(c_KeyError, out otmp);

                                        if (bErrorFound)
                                        {
                                            ErrorMessageHandler(otmp, strJSON);
                                        }
                                    }
                                }

                                //              {"result":{"type":"string","value":"0.0.0.0"},"id":23}
                                if (!bErrorFound)
                                {
                                    if (address.ContainsKey(c_KeyResult))
                                    {
                                        ExtractResult(address, ref hJSONMessage);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            PropLastException = e.Message;
                            // The raw frame is logged as a warning so the message that failed can
                            // be seen.
                            WarningMessageNoPar(strJSON);
                        }
                    }
                }
                catch (Exception e)
                {
                    PropLastException = e.Message;
                    WarningMessageNoPar(strJSON);
                    
                }
            }
            else
            {
                InfoMessage("WebSocketMainController::Extract() string strJSON is invalid");
            }

            return hJSONMessage;
        }

        private bool ExtractResult(Dictionary<string, object> address, ref JSONGetMessage hJSONMessage)
        {
            bool bReturn = false;
            if (address != null)
            {
                if (address.ContainsKey(c_KeyResult))
                {
                    try
                    {
                        Object resultObj = address[c_KeyResult];
                        if (resultObj != null) 
                        {
                            Type type =  resultObj.GetType();
                            if (type == typeof(System.String))
                            {
                                hJSONMessage.strResult = address[c_KeyResult] as DString;
                                hJSONMessage.strType = c_SysString;
                                bReturn = true;
                            }

                            if (type == typeof(System.Boolean))
                            {
                                hJSONMessage.strType = c_SysBoolean;

                                Object oRes = address[c_KeyResult];
                                if (oRes != null)
                                {
                                    // Boolean text is "True" or "False", which
                                    // ProcessTheEventRegister compares against.
                                    hJSONMessage.strResult = oRes.ToString();
                                }
                                bReturn = true;
                            }

                            if (type == typeof(System.Int32))
                            {
                                hJSONMessage.strType = c_SysInt32;
                                bReturn = true;
                            }

                            // JavaScriptSerializer uses Int64 only for numbers outside Int32.
                            // Example: 3000000000 is at most 4294967295 and is tagged UInt32;
                            // -3000000000 is tagged Int64.
                            if (type == typeof(System.Int64))
                            {
                                if ((long)address[c_KeyResult] >= 0 && (long)address[c_KeyResult] <= 0xFFFFFFFF)
                                {
                                    hJSONMessage.strType = c_SysUInt32;
                                }
                                else
                                {
                                    hJSONMessage.strType = c_SysInt64;
                                }

                                Object oRes = address[c_KeyResult];
                                if (oRes != null)
                                {
                                    hJSONMessage.strResult = oRes.ToString();
                                }
                                bReturn = true;
                            }

                            if (type == typeof(System.Single))
                            {
                                hJSONMessage.strType = c_SysSingle;
                                bReturn = true;
                            }

                            hJSONMessage.oResult = address[c_KeyResult];
                        }
                    }
                    catch (Exception e)
                    {
                        PropLastException = e.Message;
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Turns an error object such as {"code":5,"message":"Invalid value "} into "code=5
        /// message=Invalid value " and reports it to the owner together with the request that is
        /// still pending. Without a pending message, or when the error is not a dictionary, nothing
        /// is reported.
        /// </summary>
        private void ErrorMessageHandler(Object oError, DString strJSON)
        {
            if (oError != null)
            {
                try
                {
                    Type type = oError.GetType();
                    if (type == typeof(Dictionary<string, object>))
                    {
                        DString strMessage = oError.ToString();

                        Dictionary<string, object> dict = oError as Dictionary<string, object>;
                        if (dict != null)
                        {
                            if (dict.Count > 0)
                            {
                                Object ocode;
                                if (dict.TryGetValue("code", out ocode))
                                {
                                    // A code replaces the initial text; a message is appended
                                    // after it.
                                    strMessage = HLib.SaveFormat("code={0} ", ocode);
                                }

                                Object omessage;
                                if (dict.TryGetValue("message", out omessage))
                                {
                                    strMessage += HLib.SaveFormat("message={0} ", omessage);
                                }

                                //      {"channel":"control","id":21182,"method":"setAGCGain","params":["p400Cooling",100]}
                                //      {"error":{"message":"Invalid value "}}

                                JSONSendMessage hJSONSendMessage = null;

                                if (m_hWSMessageController != null)
                                {
                                    hJSONSendMessage = m_hWSMessageController.GetPendingMessage();

                                    if (hJSONSendMessage != null)
                                    {
                                        DString strSendMessage = HLib.SaveFormat("Method={0} P1={1} P2={2} Pn={3}",
                                                                                hJSONSendMessage.strMethod, 
                                                                                hJSONSendMessage.strParam1, 
                                                                                hJSONSendMessage.strParam2,
                                                                                hJSONSendMessage.nPar2);

                                        DString strError = HLib.SaveFormat("Send: {0} Error: {1} ", strSendMessage, strMessage);

                                        if (m_hIWebSocketInterface != null)
                                        {
                                            m_hIWebSocketInterface.IWsMessageReturnedWithError(m_nCamID, strError, strJSON);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    PropLastException = e.Message;
                    
                }
            }
        }

        /// <summary>
        /// Logs the close code, reason and clean flag, then reports Closed.
        /// </summary>
        private void EV_OnCloseHandler(object sender, CloseEventArgs e)
        {
            if (e != null)
            {
                UInt16 ushCode = e.Code;
                DString strReason = e.Reason;
                Boolean bWasClean = e.WasClean;

                WarningMessage("EV_OnCloseHandler -> Reason={0} ushCode={1} bWasClean={2}", strReason, ushCode, bWasClean);

                OnConnectionStateChanged(WS_CONNECTION_STATE.Closed);
            }
        }

        /// <summary>
        /// Logs the error and lets the message controller react. If the socket is no longer alive,
        /// the state becomes Closed before the exception is passed on, so the owner receives the
        /// updated state with it.
        /// </summary>
        private void EV_OnErrorHandler(object sender, ErrorEventArgs e)
        {
            if (e != null)
            {
                Exception hException = e.Exception;

                DString strMessage = e.Message;
    
                DString strException = "";

                if (hException != null)
                {
                    strException = hException.ToString();
                }

                WarningMessage("EV_OnErrorHandler Message={0} Exception={1}", strMessage, strException);

                if (m_hWSMessageController != null)
                {
                    m_hWSMessageController.OnErrorHandlerAsync();
                }

                if (m_hWebSocketSharp != null)
                {
                    if (m_hIWebSocketInterface != null)
                    {
                        if (!m_hWebSocketSharp.IsAlive)
                        {
                            OnConnectionStateChanged(WS_CONNECTION_STATE.Closed);
                        }
                    }

                    if (m_hIWebSocketInterface != null)
                    {
                        m_hIWebSocketInterface.IWsAnExceptionHasOccurred(m_nCamID, strException, m_eConnectionState);
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are removed before the asynchronous close, so this close triggers no OnClose
        /// callback and no state change. The socket field stays set.
        /// </summary>
        public void CloseWebSocketSharp()
        {
            if (m_hWebSocketSharp != null)
            {
                DisableEventHandler();
                try
                {
                    m_hWebSocketSharp.CloseAsync();
                }
                catch (StackOverflowException e)
                {
                    PropLastException = e.Message;
                }
                catch (Exception e)
                {
                    PropLastException = e.Message;
                }
                InfoMessage("CloseWebSocketSharp done");
            }
        }

        /// <summary>
        /// Returns false when no socket exists; otherwise returns the library's ping result.
        /// </summary>
        public Boolean SendPing()
        {
            Boolean bSuccess = false;

            if (m_hWebSocketSharp != null)
            {
                bSuccess = m_hWebSocketSharp.Ping();
            }
            return bSuccess;
        }

        /// <summary>
        /// Single send gate for all request builders. It forwards only while Connected, warns when
        /// Closed, and drops the message without a log entry in any other state.
        /// </summary>
        private void SendAsyncFormattedMessage(int nID, DString strSendString, DString strMethod, DString strParam1, DString strParam2, DInt64 nPar2)
        {
            if (m_hWSMessageController != null)
            {
                if (m_eConnectionState == WS_CONNECTION_STATE.Connected)
                {
                    m_hWSMessageController.SendFormattedMessageAsy(nID, strSendString, strMethod, strParam1, strParam2, nPar2);
                }
                else if (m_eConnectionState == WS_CONNECTION_STATE.Closed)
                {
                    WarningMessage("SendAsyncFormattedMessage invalid connection state={0}", m_eConnectionState);
                }
            }

        }
    }
}
