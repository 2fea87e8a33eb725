using System.Drawing;
using System.IO;
using System;

using evdaro.Competition;
using evdaro.Settings;
using System.Drawing.Design;
using System.Windows.Media.Effects;


namespace IDCam
{
    [Serializable]
    public class RecordableFrame : XMLSettings
    {
        public int SequenceNr { get; set; }
        public string DestinationFilename { get; set; }

        public Time OriginalTimestamp { get; set; }

        public Time Timestamp { get; set; }
        
        public byte[] Bytes { get; set; }

        /// <summary>
        /// XmlIgnore is placed on the backing field and on the property, so only Bytes is
        /// serialized and the bitmap is rebuilt on demand.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private Bitmap bitmap;
        [System.Xml.Serialization.XmlIgnore]
        public Bitmap Bitmap
        {
            get
            {
                //if we have the image only as byte array, convert it to a bitmap first
                if (bitmap == null)
                {
                    // The stream stays open as long as the bitmap, which GDI+ reads from it when the
                    // image is drawn or saved.
                    bitmap = new Bitmap(new MemoryStream(Bytes));
                }

                return bitmap;
            }
            set
            {
                bitmap = value;
            }
        }

        /// <summary>
        /// Lets callers check for a decoded image without triggering the decode that the Bitmap
        /// getter performs.
        /// </summary>
        public bool HasBitmapCreated
        {
            get { return bitmap != null; }
        }

        public int CameraIndex { get; set; }

        public override string ToString()
        {
            return "Cam " + CameraIndex + ", " + Timestamp;
        }


    }
}
