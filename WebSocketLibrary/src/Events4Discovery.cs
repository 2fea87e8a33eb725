/*
 * Discovery events numbered 0 to 2: request sent, tick, response received.
 */
namespace WebSocketLibrary
{
  public enum Events4Discovery 
  {
    EV_DiscoveryIsSend        = 0 ,
    EV_Tick                   = 1 ,
    EV_GotResponse            = 2 ,
  }
}
