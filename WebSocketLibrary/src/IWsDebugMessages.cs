namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // InterfaceMembers for connecting to debug message owner
  //------------------------------------------------------------------------

  public interface IWsDebugMessages
  {
    /// <summary>
    /// Only one string per call; any formatting or timestamping is left to the owner.
    /// </summary>
    void IWsNewDebugMessages(string strNewMessage);
  }
}
