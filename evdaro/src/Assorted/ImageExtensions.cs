/*
 * Converts a GDI+ bitmap into a WPF BitmapImage by encoding it as PNG into memory and decoding
 * that stream.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace evdaro.Assorted
{
    public static class ImageExtensions
    {
        /// <summary>The bitmap as a WPF image, through PNG; the caller freezes it.</summary>
        public static BitmapImage ToImageSource(this System.Drawing.Bitmap bitmap)
        {
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            // OnLoad decodes the whole image during EndInit, so the image no longer reads from the
            // stream after this method returns.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            return image;
        }
    }
}
