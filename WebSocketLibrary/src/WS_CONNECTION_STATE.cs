/*
 * WebSocket connection states; Initialized, value 0, is the default.
 */
namespace WebSocketLibrary
{
  public enum WS_CONNECTION_STATE
  {
    Initialized
  , TryConnecting
  , Connected
  , Closed
  }
}
