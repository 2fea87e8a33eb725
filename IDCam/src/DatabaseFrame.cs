/*
 * Turns a captured RecordableFrame into a storable record: DatabaseFrame holds the encoded image
 * bytes, while its base ReducedDatabaseFrame keeps only Id and Timestamp for metadata-only
 * storage.
 */
using System.IO;
using System.Drawing.Imaging;

using evdaro.CameraCapture;

namespace IDCam
{
    public class DatabaseFrame : ReducedDatabaseFrame
    {
        public byte[] Bytes { get; set; }

        public DatabaseFrame() { }

        public DatabaseFrame(RecordableFrame frame)
        {
            this.Id = frame.DestinationFilename;
            this.Timestamp = frame.Timestamp.Value;

            // Existing bytes are taken as they are; otherwise the bitmap is JPEG-encoded, and a
            // frame with neither gets an empty array, never null.
            if (frame.Bytes != null)
            {
                Bytes = frame.Bytes;
            }
            else if (frame.Bitmap != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    frame.Bitmap.Save(stream, ImageFormat.Jpeg);
                    Bytes = stream.ToArray();
                }
            }
            else
            {
                Bytes = new byte[] { };
            }
        }
    }

    public class ReducedDatabaseFrame
    {
        public string Id { get; set; }

        public int Timestamp { get; set; }

        public ReducedDatabaseFrame() { }
    }

}
