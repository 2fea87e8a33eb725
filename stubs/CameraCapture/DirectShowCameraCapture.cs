// Stand-in for a DirectShow capture device (a Windows camera driver): it starts and stops and
// captures no frames.
using System;
using System.ComponentModel;

namespace evdaro.CameraCapture
{
    public class DirectShowCameraCapture : CameraCapture
    {
        public DirectShowCameraCapture(ISynchronizeInvoke sync, DirectShowCameraCaptureSettings settings, IntPtr windowHandle)
            : base(sync, settings)
        {
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
        }
    }
}
