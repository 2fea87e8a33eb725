/*
 * Runs a network camera scan. StartDiscovery replaces any earlier adapter manager, broadcasts on
 * every up adapter, and starts a timer thread that closes the broadcast clients after five
 * seconds. Replies arrive through UdpDiscoveryClient, which records each new address in Addresses
 * and calls OnCameraDiscovered to count the reply and raise CameraDiscovered.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PelraVik.OptiC3.Localization;
using evdaro.Assorted;
using evdaro.Localization;
using evdaro.Logging;
using WebSocketLibrary;

namespace PelraVik.OptiC3
{
  public class UdpDiscovery
  {
    private int _cameraCount;
    public Logging Logging;
    /// <summary>
    /// Filled by UdpDiscoveryClient and never cleared here, so addresses from earlier scans stay
    /// listed.
    /// </summary>
    private List<string> _addresses = new List<string>();
    private ManageNetworkAdapters _manageNetworkAdapters;
    private UdpDiscoveryClient _udpDiscoveryClient;
    
    public List<string> Addresses
    {
      get { return _addresses; }
      set { _addresses = value; }
    }

    public UdpDiscovery()
    {
      _udpDiscoveryClient = new UdpDiscoveryClient(this);
    }

    public void StartDiscovery()
    {
      Log(Strings.ui);
      _cameraCount = 0;
      // The previous scan's clients are closed and given a second before new ones are opened.
      if (_manageNetworkAdapters != null)
      {
        _manageNetworkAdapters.CloseTheDiscoveryUDPBroadcastClients();
        System.Threading.Thread.Sleep(1000);
      }
      _manageNetworkAdapters = new ManageNetworkAdapters();
      _manageNetworkAdapters.RegisterTheOutSideUDPBroadastClient2Owner(_udpDiscoveryClient);
      _manageNetworkAdapters.ParseTheRealPrivateNetworkAdapter();

      _manageNetworkAdapters.DiscoverOverAllUpNICAdapters();

      // A scan restarted within five seconds replaces the timer thread, so the older timer
      // leaves the newer scan open.
      _closedownThread = new System.Threading.Thread(Closedown);
      _closedownThread.Start();
    }

    private void CloseTheDiscoveryUDPBroadcastClients()
    {
      Log(Strings.uj.Localize(_cameraCount));
      _closedownThread = null;
      _manageNetworkAdapters?.CloseTheDiscoveryUDPBroadcastClients();
      _manageNetworkAdapters = null;
    }

    public event EventHandler<CameraDiscoveredEventArgs> CameraDiscovered;

    public void OnCameraDiscovered(
      IPAddress ipAddress
      , DiscoveryACamera cameraInfo
      )
    {
      // The count is reset by each scan.
      _cameraCount = _cameraCount + 1;
      Log(Strings.ue.Localize(ipAddress.ToString(), cameraInfo.strQ7SwVersion));
      // Every reply raises the event, repeats from the same camera included, since
      // UdpDiscoveryClient forwards each response.
      Events.OnEvent(
        CameraDiscovered
        , this
        , new CameraDiscoveredEventArgs
        {
          Address = ipAddress.ToString()
          , MacAddress = cameraInfo.strCamMacAddress
          , UserName = cameraInfo.strCamUserName
          , Version = cameraInfo.strQ7SwVersion
        });
    }

    private System.Threading.Thread _closedownThread;

    private void Closedown()
    {
      System.Threading.Thread.Sleep(5000);
      if (_closedownThread == System.Threading.Thread.CurrentThread)
        CloseTheDiscoveryUDPBroadcastClients();
    }

    private void Log(string text)
    {
      // Messages are written at Debug level and dropped while no Logging is assigned.
      if (Logging != null)
      {
        Logging.Log(evdaro.Logging.LogTypes.Debug, text, null);
      }
    }
  }
}
