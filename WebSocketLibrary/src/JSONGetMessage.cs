/*
 * Value holder for one JSON message's fields; copied on assignment, object fields default null.
 */
namespace WebSocketLibrary
{
  public struct JSONGetMessage
  {
    public string             strChannel;
    public int                nID;
    public string             strResult;
    public string             strType;
    public object             oResult;
    public object             oParName;
    public object             oParValue;
  }
}
