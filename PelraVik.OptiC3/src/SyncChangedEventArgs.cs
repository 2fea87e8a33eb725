/*
 * Carries the time that Timing reports with a SyncChanged event when it detects that the device is
 * synced.
 */
using System;
using evdaro.Competition;

namespace PelraVik.OptiC3
{
  public class SyncChangedEventArgs : EventArgs
  {
    #region Private Fields

    private Time _time;

    #endregion

    public Time Time
    {
      get
      {
        return _time;
      }
      set
      {
        _time = value;
      }
    }
  }
}
