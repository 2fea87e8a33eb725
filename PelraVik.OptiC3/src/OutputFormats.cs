/*
 * Camera image formats: one full area, two line-scan, two high-speed area.
 */
namespace PelraVik.OptiC3
{
  public enum OutputFormats
  {
    Area_1920x1080,
    Linescan_2016,
    Linescan_1920,
    Area_1024x768_Highspeed,
    Area_2016x360_Highspeed
  }
}
