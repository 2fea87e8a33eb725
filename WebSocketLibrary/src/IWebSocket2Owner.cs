/*
 * Callbacks a WebSocket connection raises to its owner, every one keyed by camera ID. They report
 * parsed JSON replies and connection state changes with the URL used. They also report exceptions
 * with the state at that moment, replies returned with an error alongside the raw JSON, and
 * registered events.
 */
using daldemex_wtn_library;
using WebSocketLibrary;

namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // iface for websocket
  //------------------------------------------------------------------------

  public interface IWebSocket2Owner
  {
    void IWsBackJSONMessageReturn( int             nCamID,
                                   BackJSONMessage hJSONMessage );

    void IWsOnConnectionStateChanged( int                   nCamID,
                                      WS_CONNECTION_STATE   eConnectionState,
                                      string                strGivenUrl      );

    void IWsAnExceptionHasOccurred( int                    nCamID,
                                    string                 strException,
                                    WS_CONNECTION_STATE    eConnectionState );

    /// <summary>
    /// Passes the raw JSON text together with the error message.
    /// </summary>
    void IWsMessageReturnedWithError( int                 nCamID,
                                      string              strErrorMessage,
                                      string              strJSON          );
    void IWsRegisteredEventOccurred( int                  nCamID,
                                     BackJSONEvent        hBackJSONEvent   );
  }
}
