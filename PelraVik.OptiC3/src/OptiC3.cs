using System;
using evdaro.Assorted;
using evdaro.Competition;

namespace PelraVik.OptiC3
{
  /// <summary>
  /// One OptiC3 camera: its settings, the timing link (with its Wtn) and the control link, which
  /// Start opens and Stop closes.
  /// </summary>
  public class OptiC3
  {
    public OptiC3(OptiC3Settings settings, evdaro.Logging.Logging log)
    {
      Settings = settings;
      Log = log;
      // The timing link reads the settings and makes the Wtn; the control link comes last.
      Timing = new Timing(this);
      WebSocket = new WebSocket(this);
    }

    public OptiC3Settings Settings { get; }

    public evdaro.Logging.Logging Log { get; }

    public Timing Timing { get; }

    public WebSocket WebSocket { get; }

    /// <summary>The timing link, which keeps the last impulse time.</summary>
    public Timing Timer => Timing;

    public int? BoardTemperature { get; set; }

    public TimeSpan MaximumDelegateTime { get; set; }

    public event EventHandler<MotionDetectionChangedEventArgs> MotionDetectionChanged;

    public void OnMotionDetectionChanged(bool isMotionDetected, Time time)
    {
      Events.OnEvent(MotionDetectionChanged, this, new MotionDetectionChangedEventArgs { IsMotionDetected = isMotionDetected, Time = time });
    }

    /// <summary>
    /// Runs the action on the calling thread; nothing stops the stream around it.
    /// </summary>
    public void ApplyWhileStreamingIsStopped(Action action, bool restart)
    {
      action();
    }

    public long RequestFrames(Time timestamp, DateTime date, Time rewindTime)
    {
      return WebSocket.RequestFrames(timestamp, date, rewindTime);
    }

    public void SetPreviewInterval(int interval)
    {
      WebSocket.SetPreviewImageInterval(interval);
    }

    public void Start()
    {
      Timing.Connect();
      WebSocket.Connect();
    }

    public void Stop()
    {
      WebSocket.Disconnect();
      Timing.Disconnect();
    }
  }
}
