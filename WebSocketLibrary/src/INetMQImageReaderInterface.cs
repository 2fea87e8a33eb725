/*
 * Callback contract through which an image reader reports termination and connection-thread
 * exceptions to its owner, each as text.
 */
namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // image reader 
  //------------------------------------------------------------------------

  public interface INetMQImageReaderInterface
  {
    void INetMQTerminationMessage( string strMessage );
    void INetMQThreadConnectException( string strMessage );
  }
}
