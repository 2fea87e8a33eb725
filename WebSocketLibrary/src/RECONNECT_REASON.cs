/*
 * Reconnect causes; INIT, value 0, is the default reason.
 */
namespace WebSocketLibrary
{
  public enum RECONNECT_REASON
  {
    INIT                       = 0
  , ZERO_BYTES_RECEIVED        = 1
  , REMOTE_HOST_CONNECTION_RESET = 2
  , NO_RECONNECT               = 3
  }
}
