/*
 * Receives the discovery library's callbacks for UdpDiscovery, ignoring timeouts and passing each
 * camera reply on to it.
 */
using System.Net;
using WebSocketLibrary;

namespace PelraVik.OptiC3
{
  public class UdpDiscoveryClient : IUDPBroadastClient2Owner
  {
    #region Private Fields

    private UdpDiscovery _parent;

    #endregion

    /// <summary>
    /// 创建者
    /// </summary>
    public UdpDiscoveryClient(UdpDiscovery parent)
    {
      _parent = parent;
    }

    /// <summary>
    /// 超时
    /// </summary>
    public void IUBc2ODiscoverTimeOutOccurred(AdapterInfo hAdapterInfo)
    {
    }

    /// <summary>
    /// 接收到广播的回复
    /// </summary>
    public void IUBc2OGotDiscoveryResponse(
      AdapterInfo hAdapterInfo
      , IPAddress hResponseCamIPAddress
      , DiscoveryACamera hCameraInfo
      )
    {
      string camIP = hResponseCamIPAddress.ToString();

      // The address list keeps each IP once, but the parent is notified of every reply, including
      // repeats.
      if (_parent.Addresses.Contains(camIP) == false)
      {
        _parent.Addresses.Add(camIP);
      }

      _parent.OnCameraDiscovered(hResponseCamIPAddress, hCameraInfo);
    }
  }
}
