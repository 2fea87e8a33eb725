/*
 * Settings for a DirectShow camera; it adds nothing to the shared camera settings.
 */
namespace evdaro.CameraCapture
{
    public class DirectShowCameraCaptureSettings : CameraCaptureSettings
    {
    }
}
