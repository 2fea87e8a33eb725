/*
 * Settings of the static JPEG camera: which file it shows and how often a frame is raised.
 */
namespace evdaro.CameraCapture
{
    public class StaticJpegCameraCaptureSettings : CameraCaptureSettings
    {
        public string Filename { get; set; } = "";

        /// <summary>Milliseconds between frames.</summary>
        public int FrameInterval { get; set; } = 40;
    }
}
