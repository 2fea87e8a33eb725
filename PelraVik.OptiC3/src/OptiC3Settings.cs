/*
 * Holds one OptiC3 camera's configuration as settable properties with defaults: 1920x1080 area
 * output, normal rotation, WebSocket use allowed, an empty Host (the capture class then reads from
 * localhost) and a disabled alternate timing port. IsLinescan and IsHighSpeed2D are computed from
 * OutputFormat on each read.
 */
using System.Collections.Generic;
using evdaro.Communication.Timing;

namespace PelraVik.OptiC3
{
  /// <summary>
  /// The settings of one OptiC3 camera, saved with the program's settings.
  /// </summary>
  public class OptiC3Settings
  {
    public string Host { get; set; } = "";

    /// <summary>When enabled, the timing link uses this port instead of TCP 9999 on Host.</summary>
    public TimingSettings AlternateTimingPort { get; set; } = new TimingSettings { Device = Devices.OptiC3, Enabled = false };

    public List<ChannelSettings> ChannelSettings { get; set; } = new List<ChannelSettings>();

    public bool AllowWebSocketCommunication { get; set; } = true;

    public OutputFormats OutputFormat { get; set; } = OutputFormats.Area_1920x1080;

    public Rotations Rotation { get; set; } = Rotations.Normal;

    /// <summary>
    /// True for exactly two of the five formats, Linescan_2016 and Linescan_1920; the default
    /// Area_1920x1080 gives false.
    /// </summary>
    public bool IsLinescan => OutputFormat == OutputFormats.Linescan_2016 || OutputFormat == OutputFormats.Linescan_1920;

    /// <summary>
    /// The two Highspeed area formats; no format is both line-scan and high-speed.
    /// </summary>
    public bool IsHighSpeed2D => OutputFormat == OutputFormats.Area_1024x768_Highspeed || OutputFormat == OutputFormats.Area_2016x360_Highspeed;

    public int LinescanRate { get; set; }
    public int Gain { get; set; }
    public int ImageQuality { get; set; }
    public int ImageSharpening { get; set; }
    public int Brightness { get; set; }
    public int LineOffset { get; set; }
    public int AutomaticPreviewImageInterval { get; set; }
    public int MotionDetectionPixelTop { get; set; }
    public int MotionDetectionPixelBottom { get; set; }

    public bool AutoGain { get; set; }
    public bool AutoExposure { get; set; }
    public bool AutoShutter { get; set; }
    public bool AutoIris { get; set; }
    public bool Binning { get; set; }
    public bool FlickerReduction { get; set; }
    public bool LinerateDoubling { get; set; }
    public bool NoiseReduction { get; set; }

    /// <summary>
    /// Nullable, so an unset manual interval can be told from 0.
    /// </summary>
    public int? ManualPreviewImageInterval { get; set; }
  }
}
