namespace evdaro.CameraCapture
{
    public class MjpegCameraCaptureSettings : CameraCaptureSettings
    {
        /// <summary>The HTTP address of the multipart JPEG stream.</summary>
        public string Url { get; set; } = "";
    }
}
