namespace evdaro.CameraCapture
{
    public abstract class CameraCaptureSettings
    {
        /// <summary>Whether each frame is also decoded into a bitmap for the live view.</summary>
        public bool GenerateBitmapSource { get; set; } = true;

        /// <summary>A frame whose motion level is above this starts a record.</summary>
        public double MotionDetectionTriggerLevel { get; set; }
    }
}
