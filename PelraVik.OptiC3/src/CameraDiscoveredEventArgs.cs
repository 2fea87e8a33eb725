/*
 * Carries one camera's discovery reply (its address, MAC address, software version and user name)
 * as UdpDiscovery raises it for each response.
 */
using System;

namespace PelraVik.OptiC3
{
  public class CameraDiscoveredEventArgs : EventArgs
  {
    #region Private Fields

    private string _address;
    private string _macAddress;
    private string _version;
    private string _userName;
    #endregion

    public string Address
    {
      get { return _address; }
      set { _address = value; }
    }

    public string MacAddress
    {
      get { return _macAddress; }
      set { _macAddress = value; }
    }

    public string Version
    {
      get { return _version; }
      set { _version = value; }
    }

    public string UserName
    {
      get { return _userName; }
      set { _userName = value; }
    }

    public override string ToString()
    {
      // Shows the address with the user name in parentheses; a null user name leaves the
      // parentheses empty.
      return Address + " (" + UserName + ")";
    }
  }
}
