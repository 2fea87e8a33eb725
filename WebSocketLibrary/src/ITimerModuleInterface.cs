/*
 * Callbacks from a timer module link to its owner. They report a successful connection, TCP
 * timeouts, aborts and send errors with native error codes, and a missing answer together with the
 * sent message and a timeout counter. They also pass on channel transition events and replies
 * about software version, KAMU setting, port use, init messages and synchronisation. Six of the
 * eleven callbacks carry a camera ID to tell modules apart.
 */
namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // timer module messges to owner
  //------------------------------------------------------------------------

  public interface ITimerModuleInterface
  {
    void ITmTimerModuleIsConnected( string       strConnectionData
                                  );

    void ITmTcpExceptionConnectionTimeoutOrAborted( int       nNativeErrorCode);

    /// <summary>
    /// Hands back the TMSendMessage that went unanswered, together with nTimeOutCounter.
    /// </summary>
    void ITmTcpMissingMsgAnswerTimeout( TMSendMessage hTMTimeOutSendMessage,
                                        int           nTimeOutCounter
                                      );

    void ITmTcpNativeErrorOnSending( int       nNativeErrorCode,
                                     string    strDetail
                                   );

    /// <summary>
    /// Has the same parameter list as ITmBlockedChannelTransitionEvent, so the two can share
    /// handling. The time and zero character arrive as strings.
    /// </summary>
    void ITmNewChannelTransitionEvent( byte       byChanID
                                     , byte       bySlope
                                     , string     strTime
                                     , string     strZeroChar
                                     );

    void ITmBlockedChannelTransitionEvent( byte      byChanID
                                         , byte      bySlope
                                         , string    strTime
                                         , string    strZeroChar
                                         );

    void ITmTimeSynchronizationCommandSent( int       nCamID     
                                          , int       nSyncMode );

    void ITmTimerModuleSWVersion       ( int       nCamID, 
                                         string    strTMVersion   );

    void ITmTimerModuleKAMUSetting     ( int       nCamID, 
                                         string    strKAMUSetting );

    void ITmTimerModuleTcpPortAlreadyInUse( int     nCamID  );
    
    void ITmOPTIc3InitMessageFromTimerModule( int     nCamID  );

    void ITmAskedSynchronisationState( int         nCamID,
                                       int         nSyncState );
  }
}
