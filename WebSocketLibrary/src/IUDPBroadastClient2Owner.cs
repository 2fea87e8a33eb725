/*
 * Callbacks from a UDP broadcast discovery client to its owner, each tagged with the adapter used;
 * a response also carries the responder's IP and camera info.
 */
using System.Net;

namespace WebSocketLibrary
{
  //------------------------------------------------------------------------
  // iface for udp bc client
  //------------------------------------------------------------------------

  public interface IUDPBroadastClient2Owner 
  {
    void IUBc2OGotDiscoveryResponse( AdapterInfo         hAdapterInfo, 
                                     IPAddress           hResponseCamIPAddress,
                                     DiscoveryACamera    hCameraInfo
                                   );
    void IUBc2ODiscoverTimeOutOccurred( AdapterInfo      hAdapterInfo );
    }
}
