/*
 * Drives the timing device over a line-based link. On connection it waits, then sends an init
 * sequence of echo off, an info request and every channel's settings, and then starts the wireless
 * part. Incoming lines are sorted by prefix: voltage reports are raised as TimingStatusChanged,
 * and sync status updates SyncState and may raise SyncChanged once. Every outgoing command goes
 * through SendEncapsulated, which drops it unless the link is connected and not in fail-safe mode.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Localization;
using PelraVik.OptiC3.Localization;

namespace PelraVik.OptiC3
{
  public class Timing : evdaro.Communication.Timing.Timing
  {
    #region Private Fields

    internal OptiC3 OptiC3;

    private Wtn _wtn;

    #endregion

    public Wtn Wtn
    {
      get { return _wtn; }
      set { _wtn = value; }
    }

    private bool _syncStateRetrieved;

    private SyncStates _syncState = SyncStates.Unknown;

    private System.Globalization.CultureInfo _cultureInfo = new CultureInfo("en-US");

    public Timing(
      OptiC3 opti
      )
      : base(GetTimingSettings(opti))
    {
      OptiC3 = opti;
      Wtn = new Wtn(opti, this);
      LineReceived += Timing_LineReceived;
    }

    public override void SendEncapsulated(string message)
    {
      // Commands are dropped silently, not queued, while disconnected or while the wireless part
      // is in fail-safe mode.
      if (ConnectionState != enumConnectionState.Connected)
        return;

      if (Wtn.IsFailSafeMode)
        return;

      base.SendEncapsulated(message);
    }

    internal void RetrieveInfo()
    {
      SendEncapsulated("ui");
    }

    internal static TimingSettings GetTimingSettings(OptiC3 opti)
    {
      // An enabled alternate port is used as is; otherwise a TCP client to the configured host on
      // port 9999 is built, falling back to localhost when the host is empty.
      if (opti.Settings.AlternateTimingPort.Enabled)
      {
        return opti.Settings.AlternateTimingPort;
      }

      var timingsSettings = new TimingSettings
      {
        Device = Devices.OptiC3
      };
      timingsSettings.Layer = CommunicationSettings.enumLayer.TcpClient;
      timingsSettings.TcpClientSettings = new evdaro.Communication.Tcp.TcpClientSettings
      {
        RemoteHost = opti.Settings.Host,
        RemotePort = 9999
      };

      if (string.IsNullOrEmpty(timingsSettings.TcpClientSettings.RemoteHost))
      {
        timingsSettings.TcpClientSettings.RemoteHost = "localhost";
      }

      return timingsSettings;
    }

    protected override void OnPortConnectionStateChanged(
      object sender
      , PortConnectionStateChangedEventArgs e
      )
    {
      base.OnPortConnectionStateChanged(
        sender
        , e
        );

      // Initialization runs on its own thread so its waits do not block the connection-state
      // handler.
      if (e.ConnectionState == enumConnectionState.Connected)
        new Thread(InitializeTimingAfterAWait).Start();
    }

    private void InitializeTiming()
    {
      // Checked again because the link may have dropped during the one-second wait.
      if (ConnectionState != enumConnectionState.Connected)
        return;

      SendEncapsulated("echo#off");

      // The pauses between commands add up to half a second before the wireless part is
      // initialized.
      Thread.Sleep(100);
      this.RetrieveInfo();
      Thread.Sleep(100);
      this.SetChannelInfo();
      Thread.Sleep(100);

      Thread.Sleep(200);

      #region Wirless Timing

      Wtn.Initialize();

      #endregion
    }

    internal void SetChannelInfo()
    {
      foreach (var channelSettings in OptiC3.Settings.ChannelSettings)
      {
        SetChannelInfo(channelSettings);
      }
    }

    public void SyncNow(Time time)
    {
      SendEncapsulated("yy#" + time.ToDaldemexTime(Precision.Fractions100));
    }

    internal void SetChannelInfo(ChannelSettings channelSettings)
    {
      // Each channel gets three commands: the mode letter, then the falling and rising delays,
      // both sent whatever the type. Channel 5 set to rising gives cm005;r first.
      SendEncapsulated(string.Format("cm{0:0,00};{1}", channelSettings.Channel, channelSettings.TypeString));
      SendEncapsulated(string.Format("v{0:0,00}f{1}", channelSettings.Channel, channelSettings.DelaytimeFallingString));
      SendEncapsulated(string.Format("v{0:0,00}r{1}", channelSettings.Channel, channelSettings.DelaytimeRisingString));
    }

    internal void PowerOff()
    {
      if (ConnectionState == enumConnectionState.Connected)
      {
        SendEncapsulated("sw02;0");
      }
    }

    private void Timing_LineReceived(
      object sender
      , LineReceivedEventArgs e
      )
    {
      // Any exception while handling a line is swallowed here, so a malformed line is not passed
      // back to the line receiver.
      try
      {
        #region 接收数据

        if (e.Line.ToLower().StartsWith("auth error"))
        {
          this.Disconnect();
        }
        if (e.Line.StartsWith("Info"))
        {
          ReceivedInfo(e.Line);
        }
        else if (e.Line.StartsWith("SS"))
        {
          ReceivedStatusInfo(e.Line);
        }

        #endregion
      }
      catch
      {
      }
    }

    public SyncStates SyncState
    {
      get { return _syncState; }
      set { _syncState = value; }
    }

    private void ReceivedStatusInfo(string line)
    {
      var cSStatus = line.Substring("SS".Length);
      int iSyncStatus;
      // A number that does not parse leaves Unknown; any parsed integer is cast even if no state
      // has that value.
      bool bOK = int.TryParse(cSStatus, out iSyncStatus);
      SyncStates syncStates = SyncStates.Unknown;
      if (bOK)
        syncStates = (SyncStates)iSyncStatus;

      // Only the first status line is examined for sync. The flag is set whether or not the event
      // fires, so later lines only update SyncState.
      if (!_syncStateRetrieved)
      {
        if ((syncStates == SyncStates.SyncedToComputer || syncStates == SyncStates.SyncedToImpulse) && OptiC3.Timer != null && OptiC3.Timer.LastImpulseTime != null)
        {
          OnSyncChanged(OptiC3.Timer?.LastImpulseTime);
        }
        _syncStateRetrieved = true;
      }
      SyncState = syncStates;
    }

    private void ReceivedInfo(string line)
    {
      var rowVoltage = default(float);
      var rows = line.Split(new[] { "\r\n" }, StringSplitOptions.None);

      foreach (var row in rows)
      {
        if (row.StartsWith("Power:"))
        {
          // The text between the prefix and the last character is parsed with en-US rules, so a
          // dot is the decimal mark; a later Power row overrides an earlier one.
          float.TryParse(row.Substring("Power:".Length, row.Length - "Power:".Length - 1), NumberStyles.Number, _cultureInfo, out rowVoltage);
        }
      }

      // With no Power row, or one that fails to parse, the voltage stays 0 and the alarm is set.
      bool hasAlarm = rowVoltage < 12.0f;

      var timingInfoEventArgs = new TimingInfoEventArgs
      {
        HasAlarm = hasAlarm
        , Voltage = rowVoltage
        , Temperature = OptiC3.BoardTemperature
      };

      if (TimingStatusChanged != null)
        TimingStatusChanged(this, timingInfoEventArgs);
    }

    #region Events

    public event EventHandler<TimingInfoEventArgs> TimingStatusChanged;

    public void SyncToNextImpulse(Time time)
    {
      SendEncapsulated("sy#" + time.ToDaldemexTime(Precision.Fractions100));
    }

    public event EventHandler<SyncChangedEventArgs> SyncChanged;

    public void OnSyncChanged(Time time)
    {
      evdaro.Assorted.Events.OnEvent(
        SyncChanged
        , this
        , new SyncChangedEventArgs
        {
          Time = time
        });

      OptiC3.Log.Log(Strings.uk.Localize(time));
    }
    #endregion

    private void InitializeTimingAfterAWait()
    {
      Thread.Sleep(1000);
      InitializeTiming();
    }
  }

  public class TimingInfoEventArgs : EventArgs
  {
    #region Private Fields

    private float _voltage;
    private bool _hasAlarm;
    private int? _temperature;

    #endregion

    public float Voltage
    {
      get { return _voltage; }
      set { _voltage = value; }
    }

    public bool HasAlarm
    {
      get { return _hasAlarm; }
      set { _hasAlarm = value; }
    }

    public int? Temperature
    {
      get { return _temperature; }
      set { _temperature = value; }
    }
  }
}
