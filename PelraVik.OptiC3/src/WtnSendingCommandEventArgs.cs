/*
 * Event data carrying one settable IsSending flag for handlers to read or change.
 */
using System;

namespace PelraVik.OptiC3
{
  public class WtnSendingCommandEventArgs : EventArgs
  {
    private bool isSending;

    public bool IsSending
    {
      get { return this.isSending; }
      set { this.isSending = value; }
    }
  }
}
