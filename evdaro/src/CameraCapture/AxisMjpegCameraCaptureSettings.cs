namespace evdaro.CameraCapture
{
    public class AxisMjpegCameraCaptureSettings : CameraCaptureSettings
    {
        /// <summary>The camera's address on the network.</summary>
        public string Host { get; set; } = "";

        /// <summary>The HTTP address of its multipart JPEG stream.</summary>
        public string Url { get; set; } = "";
    }
}
