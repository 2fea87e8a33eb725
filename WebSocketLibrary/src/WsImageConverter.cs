/*
 * Builds Image and Bitmap objects from received JPEG bytes, and reads the frame count, timestamp
 * and line rate from a custom APP1 segment. No method lets an exception escape; on failure each
 * returns null, zero or the header unchanged, and records the message in PropLastException. That
 * property's setter sends the message to the static debug interface if one is registered, and to
 * HLib.DebugWriteLine otherwise. The big-endian segment lengths go through GetInt16BE and
 * GetInt32BE, which rely on GetSubArray to copy and reverse the bytes before BitConverter reads
 * them.
 */
using System;
using System.IO;
using System.Drawing;
using daldemex_wtn_library;

namespace WebSocketLibrary
{
    public class WsImageConverter
    {
        /// <summary>
        /// A single static slot shared by all callers; it keeps only the latest failure message and
        /// is not cleared when a later call succeeds.
        /// </summary>
        static string m_strLastException;
        public static string PropLastException   // property
        {
            get
            {
                return m_strLastException;
            }
            // Assigning null clears the stored message without logging; any other value is logged
            // at once, so each caught failure produces one debug line.
            set { 
                m_strLastException = value;
                if (m_strLastException != null) {
                    string strDebugMessage = HLib.SaveFormat(
                        "WsImageConverter Exception = {0}", m_strLastException);
                    if (m_hIWsDebugMessages != null) {
                        m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
                    } else {
                        HLib.DebugWriteLine(strDebugMessage);
                    }
                }
          
            }
        }
        /// <summary>
        /// Present a message showing warnings to users
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void WarningMessage(string format, params object[] args)
        {
            // Same routing as PropLastException, using the registered interface first and
            // HLib.DebugWriteLine otherwise; NewExtractTheTimeStamp calls this when the line rate
            // is negative.
            string s = HLib.SaveFormat(format, args);
            string strDebugMessage = HLib.SaveFormat(
                "WsImageConverter WarningMessage: {0}", s);
            if (m_hIWsDebugMessages != null) {
                m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
            } else {
                HLib.DebugWriteLine(strDebugMessage);
            }
        }
        /// <summary>
        /// Present a message showing info statements to users
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void InfoMessage(string format, params object[] args)
        {
            // Differs from WarningMessage only in the prefix text.
            string s = HLib.SaveFormat(format, args);
            string strDebugMessage = HLib.SaveFormat(
                "WsImageConverter info: {0}", s);
            if (m_hIWsDebugMessages != null) {
                m_hIWsDebugMessages.IWsNewDebugMessages(strDebugMessage);
            } else {
                HLib.DebugWriteLine(strDebugMessage);
            }
        }


        /// <summary>
        /// Null until a caller registers an interface, and while it is null every message falls
        /// back to HLib.DebugWriteLine.
        /// </summary>
        static IWsDebugMessages m_hIWsDebugMessages = null;

        public WsImageConverter()
        {
        }

        /// <summary>
        /// Register the interface to display debug message output to user
        /// </summary>
        /// <param name="hIWsDebugMessages"></param>
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            // The field is static, so registering through any instance also changes output for the
            // static methods; passing null restores the fallback.
            m_hIWsDebugMessages = hIWsDebugMessages;
        }

        /// <summary>
        /// Create an image from the first nLength bytes of the buffer.
        /// </summary>
        /// <param name="nLength"></param>
        /// <param name="byImage"></param>
        /// <returns></returns>
        public Image FillInToMemoryStream(int nLength, Byte[] byImage)
        {

            MemoryStream stream = null;
            Image rtrImage = null;

            // Initialize the memory stream with the byte array
            try
            {
                // MemoryStream throws ArgumentNullException for a null buffer,
                // ArgumentOutOfRangeException for a negative nLength and ArgumentException when
                // nLength exceeds the buffer. The two derived catches must stay ahead of the
                // ArgumentException one, or the code does not compile.
                stream = new MemoryStream(byImage, 0, nLength);
            }
            catch (OutOfMemoryException oomex)
            {
                PropLastException = oomex.Message;
            }
            catch (System.ArgumentNullException anex)
            {
                PropLastException = anex.Message;
            }
            catch (System.ArgumentOutOfRangeException aorex)
            {
                PropLastException = aorex.Message;
            }
            catch (System.ArgumentException argex)
            {
                PropLastException = argex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            // The stream is null only when its construction failed, and in that case the method
            // returns null.
            if (stream != null) {
                try {
                    // FromStream throws ArgumentException for bytes that do not form a valid
                    // image. The stream is left open because a GDI+ image made from a stream needs
                    // that stream for as long as the image is in use.
                    rtrImage = Image.FromStream(stream);
                }
                catch (System.ArgumentException argex) {
                    PropLastException = argex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }

            // Null on any failure, with the reason in PropLastException.
            return rtrImage;
        }
        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            MemoryStream   ms    = null;
            Image          ret   = null;

            // A null array returns null without recording any message.
            if (byteArrayIn != null)
            {
                try {
                    // Wraps the whole array, whereas FillInToMemoryStream uses only its first
                    // nLength bytes.
                    ms = new MemoryStream(byteArrayIn);
                }
                catch (OutOfMemoryException oomex)
                {
                    PropLastException = oomex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (ms != null) {
                    try {
                        ret = Image.FromStream(ms);
                    }
                    catch (System.ArgumentException argex)
                    {
                        PropLastException = argex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }

            return ret;
        }
        public static Bitmap ConvertImage2Bitmap(Image imageIn)
        {
            Bitmap Ret = null;

            // A null input returns null without recording any message.
            if (imageIn != null) {
                try {
                    Ret = new Bitmap(imageIn);

                }
                catch (OutOfMemoryException oomex)
                {
                    PropLastException = oomex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return Ret;
        }

        public static JPEG_HDR_C NewExtractTheTimeStamp(
            ref JPEG_HDR_C hJpegHdr, int nBytesReceived, Byte[] byJpegArray)
        {
            // If any guard fails, the header comes back unchanged; a null hJpegHdr is returned as
            // null.
            if ((hJpegHdr != null) && (byJpegArray != null) && (nBytesReceived > 0))
            {
                // The image must start with the SOI marker 0xFFD8
                try
                {
                    // Reads are bounded by the length of byJpegArray, and nBytesReceived is only
                    // checked for being positive. Without the FF D8 start, the method returns the
                    // header unchanged and records no message.
                    byte by_SOI_HB = byJpegArray[Def.c_SOI_HB];
                    byte by_SOI_LB = byJpegArray[Def.c_SOI_LB];
                    if (by_SOI_HB == Def.c_SOI_HB_ID && by_SOI_LB == Def.c_SOI_LB_ID) // verify found SOI
                    {
                        // APP0 follows the SOI marker
                        short wAPP0_MarkLen = GetInt16BE(byJpegArray, Def.c_SOI_OFFSET + Def.d3_A0LEN_HB);
                        int n32JpegLen = GetInt32BE(byJpegArray, Def.c_SOI_OFFSET + Def.d3_JPEG_LEN_B3);
                        // A segment length counts its own two bytes, so the following marker
                        // begins at 2 + 2 + length; for example, an APP0 length of 16 puts the
                        // next marker at offset 20. Lengths are signed 16-bit, so a value of
                        // 0x8000 or more gives a negative index, and the read that follows ends in
                        // the general catch.
                        int nNextMarkHdIdx = Def.c_SOI_OFFSET + Def.d3_A0LEN_HB + wAPP0_MarkLen;

                        // Skip the segment following APP0
                        byte byNextMarker_HB = byJpegArray[nNextMarkHdIdx + Def.d3_APP0_HB];
                        byte byNextMarker_LB = byJpegArray[nNextMarkHdIdx + Def.d3_APP0_LB];
                        byte byNextLEN_HB = byJpegArray[nNextMarkHdIdx + Def.d3_A0LEN_HB];
                        byte byNextLEN_LB = byJpegArray[nNextMarkHdIdx + Def.d3_A0LEN_LB];
                        short wNextMarkLen = GetInt16BE(byJpegArray, nNextMarkHdIdx + Def.d3_A0LEN_HB);
                        // The segment after APP0 is skipped by its length alone; if it starts at
                        // 20 and holds a length of 64, APP1 is expected at 20 + 2 + 64 = 86.
                        int byApp1MarkHdIdx = nNextMarkHdIdx + Def.d3_A0LEN_HB + wNextMarkLen;

                        // Find APP1 Header
                        byte byA1Marker_HB = byJpegArray[byApp1MarkHdIdx + Def.d3_APP1_HB];
                        byte byA1Marker_LB = byJpegArray[byApp1MarkHdIdx + Def.d3_APP1_LB];

                        // Verify APP1
                        byte byA1LEN_HB = byJpegArray[byApp1MarkHdIdx + Def.d3_A1LEN_HB];
                        byte byA1LEN_LB = byJpegArray[byApp1MarkHdIdx + Def.d3_A1LEN_LB];

                        // If the bytes found there are not FF E1, the header stays unchanged and
                        // no message is recorded.
                        if (byA1Marker_HB == Def.c_0xFF && byA1Marker_LB == Def.c_0xE1) // verify found APP1
                        {
                            // The APP1 fields are read with BitConverter in the machine's byte
                            // order, unlike the segment lengths, which go through the reversing
                            // helpers.
                            long n64TimeStamp = BitConverter.ToInt64(byJpegArray, byApp1MarkHdIdx + Def.d3_TimeStamp);
                            byte strVersionID = byJpegArray[byApp1MarkHdIdx + Def.d3_VersionID];
                            int n32ExposureTime = BitConverter.ToInt32(byJpegArray, byApp1MarkHdIdx + Def.d3_ExposureTime);
                            byte utGain = byJpegArray[byApp1MarkHdIdx + Def.d3_Gain];
                            Int16 n16LineRate = System.BitConverter.ToInt16(byJpegArray, byApp1MarkHdIdx + Def.d3_LineRate);
                            byte byRotation = byJpegArray[byApp1MarkHdIdx + Def.d3_Rotation];
                            byte byMirroring = byJpegArray[byApp1MarkHdIdx + Def.d3_Mirroring];
                            Int32 n32FrameCount = System.BitConverter.ToInt32(byJpegArray, byApp1MarkHdIdx + Def.d3_FrameCount);
                            // Every read comes before the first write, so an out-of-range read
                            // leaves the header untouched. Only the frame count, the timestamp
                            // (also stored as a double) and the line rate are written.
                            hJpegHdr.n32FrameCount = n32FrameCount;
                            hJpegHdr.n64TimeStamp = n64TimeStamp;
                            hJpegHdr.db64TimeStamp = (double)n64TimeStamp;
                            // A negative line rate such as -5 is logged as a warning and stored as
                            // 0.
                            if (n16LineRate < 0) {
                                WarningMessage(
                                    "WsImageConverter::NewExtractTheTimeStamp n16LineRate={0} forced to zero",
                                    n16LineRate);
                                n16LineRate = 0;
                            }
                            hJpegHdr.n16LineRate = n16LineRate;
                        }
                    }
                }
                catch (System.ArgumentException argex)
                {
                    // An image too short for these offsets raises IndexOutOfRangeException, which
                    // the general catch below handles.
                    PropLastException = argex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }

            // The returned header is the same object passed in by ref.
            return hJpegHdr;
        }

        public static Int16 GetInt16BE(Byte[] byJpegArray, int nOffset)
        {
            Int16 nVal = 0x0000;
            // The bytes arrive already reversed; for example, 00 10 at the offset becomes 10 00,
            // which BitConverter reads as 16 on a little-endian host.
            byte[] byTsVal = GetSubArray(byJpegArray, nOffset, 2);

            // A null sub-array makes the method return 0.
            if (byTsVal != null)
            {
                // Convert from BE to LE
                try
                {
                    nVal = BitConverter.ToInt16(byTsVal, 0);
                }
                catch (System.ArgumentNullException argnilefex)
                {
                    PropLastException = argnilefex.Message;
                }
                catch (System.ArgumentOutOfRangeException rangeex)
                {
                    PropLastException = rangeex.Message;
                }
                catch (System.ArgumentException argex)
                {
                    PropLastException = argex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return nVal;
        }

        public static Int32 GetInt32BE(Byte[] byJpegArray, int nOffset)
        {
            int nVal = 0x0000;
            // Same method as GetInt16BE but over four bytes; for example, 00 00 01 00 reads as
            // 256.
            byte[] byTsVal = GetSubArray(byJpegArray, nOffset, 4);
            if (byTsVal != null)
            {
                // Convert from BE to LE
                try
                {
                    nVal = BitConverter.ToInt32(byTsVal, 0);
                }
                catch (System.ArgumentNullException argnilefex)
                {
                    PropLastException = argnilefex.Message;
                }
                catch (System.ArgumentOutOfRangeException rangeex)
                {
                    PropLastException = rangeex.Message;
                }
                catch (System.ArgumentException argex)
                {
                    PropLastException = argex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return nVal;
        }

        public static byte[] GetSubArray(Byte[] byJpegArray, int nOffset, int nSize)
        {
            byte[] byTsVal = null;
            // A null array or a size of zero or less returns null, which the Get*BE callers turn
            // into 0.
            if ((byJpegArray != null) && (nSize > 0 ))
            {
                try
                {
                    byTsVal = new byte[nSize];

                }
                catch (OutOfMemoryException oomex)
                {
                    PropLastException = oomex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (byTsVal != null)
                {
                    try
                    {
                        // Array.Copy checks the range before it copies anything, so an offset past
                        // the end leaves the buffer all zero; the catch records the message, and
                        // the callers then read 0.
                        Array.Copy(byJpegArray, nOffset, byTsVal, 0, nSize);
                        // Reversing puts big-endian bytes into little-endian order, so
                        // BitConverter, which follows the machine's byte order, returns the right
                        // value on a little-endian host.
                        Array.Reverse(byTsVal);

                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
            return byTsVal;
        }
    }
}
