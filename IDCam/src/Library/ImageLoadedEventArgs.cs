/*
 * Carries a camera index, its frame marker and the marker's just-loaded image to ImageLoaded
 * handlers.
 */
using System;
using System.Windows.Media.Imaging;

namespace IDCam.Library
{
    public class ImageLoadedEventArgs : EventArgs
    {
        int cameraIndex;
        FrameMarker frameMarker;
        BitmapImage image;
        
        public int CameraIndex { get => cameraIndex; set => cameraIndex = value; }
        public FrameMarker FrameMarker { get => frameMarker; set => frameMarker = value; }
        public BitmapImage Image { get => image; set => image = value; }
    }
}
