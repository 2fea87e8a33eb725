namespace IDCam.Library
{
    using System;
    using System.Drawing;
    using evdaro;
    using evdaro.Competition;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    using System.IO;


    /// <summary>
    /// Class for one Frame of Photofinish
    /// </summary>
    public class PhotofinishFrame
    {
        /// <summary>
        /// The frame marker
        /// </summary>
        private FrameMarker frameMarker;
        /// <summary>
        /// The image of the sight
        /// </summary>
        private BitmapSource image;
        /// <summary>
        /// The image of the line
        /// </summary>
        private ImageSource line;
        /// <summary>
        /// The timestamp
        /// </summary>
        private Time timestamp;
        /// <summary>
        /// The line bytes
        /// </summary>
        private byte[] lineBytes;
        /// <summary>
        /// The competition
        /// </summary>
        private Competition competition;
        /// <summary>
        /// Gets or sets the frame marker.
        /// </summary>
        /// <value>
        /// The frame marker.
        /// </value>
        public FrameMarker FrameMarker
        {
            get { return frameMarker; }
            set { frameMarker = value; }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public BitmapSource Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// Gets or sets the line.
        /// </summary>
        /// <value>
        /// The line.
        /// </value>
        public ImageSource Line
        {
            get { return line; }
            set { line = value; }
        }

        /// <summary>
        /// Gets the lines.
        /// </summary>
        /// <value>
        /// The lines.
        /// </value>
        public int Lines
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public int Height
        {
            get { return 1080; }
        }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public Time Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        /// <summary>
        /// Gets or sets the line bytes.
        /// </summary>
        /// <value>
        /// The line bytes.
        /// </value>
        public byte[] LineBytes
        {
            get { return lineBytes; }
            set { lineBytes = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotofinishFrame"/> class.
        /// </summary>
        /// <param name="competition">The competition.</param>
        /// <param name="frameMarker">The frame marker.</param>
        public PhotofinishFrame(Competition competition, FrameMarker frameMarker)
        {
            this.competition = competition;
            this.FrameMarker = frameMarker;
            // The timestamp is copied once here, so later changes to the marker's timestamp are
            // not reflected in this frame.
            this.Timestamp = frameMarker.Timestamp;
        }

        /// <summary>
        /// Unloads the image.
        /// </summary>
        public void UnloadImage()
        {
            // Drops all image data so it can be reloaded later with one of the Load methods.
            LineBytes = null;
            Image = null;
            Line = null;
        }

        /// <summary>
        /// Loads the image from filesystem.
        /// </summary>
        /// <param name="offsetXFromCenter">The offset x from center.</param>
        public void LoadImageFromFilesystem(int offsetXFromCenter)
        {
            BitmapImage bitmap = new BitmapImage();
            // Throws if the file is missing; unlike the database path this method does not catch.
            FileStream fileStream = System.IO.File.OpenRead(FrameMarker.Filename);

            bitmap.BeginInit();
            // OnLoad decodes the whole image during EndInit, which is what allows the stream to be
            // closed right after.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = fileStream;
            bitmap.EndInit();
            // Takes a one-pixel-wide column at the horizontal centre plus the offset, skipping the
            // top and bottom row; e.g. a 200x1082 image with offset 3 gives x=103, y=1, height
            // 1080.
            Image = new CroppedBitmap(bitmap, new Int32Rect((int)(bitmap.Width / 2) + offsetXFromCenter, 1, 1, (int)bitmap.Height - 2));
            fileStream.Close();
            fileStream.Dispose();
            // Freezing lets the image be used from threads other than the one that loaded it.
            Image.Freeze();
        }

        /// <summary>
        /// Loads the image from database.
        /// </summary>
        /// <param name="offsetXFromCenter">The offset x from center.</param>
        public void LoadImageFromDatabase(int offsetXFromCenter)
        {
            try
            {
                MemoryStream stream = new MemoryStream(competition.GetDatabaseFrame(FrameMarker.CameraIndex, FrameMarker.Filename).Bytes);
                stream.Seek(0, SeekOrigin.Begin);
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                // The bitmap is frozen before cropping so the crop can also be frozen and shared
                // across threads.
                bitmap.Freeze();

                Image = new CroppedBitmap(bitmap, new Int32Rect((int)(bitmap.Width / 2) + offsetXFromCenter, 1, 1, (int)bitmap.Height - 2));
            }
            catch (Exception)
            {
                // Any failure, such as a missing frame or a crop outside the bitmap, leaves the
                // frame without an image instead of throwing.
                Image = null;
            }
            Image?.Freeze();
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Timestamp.ToString();
        }
    }
}
