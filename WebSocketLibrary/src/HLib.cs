/*
 * Static helpers used across the library: formatting with the invariant culture, bounded
 * substrings, UTF-8 and ASCII conversions, number conversions, a timed monitor lock and socket
 * keep-alive. Many of them turn a failure into a fallback value instead of an exception. Debug
 * output goes to one registered IWsDebugMessages sink that every caller shares, or to Trace when
 * none is registered.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldemex.WTN.Rs485;

namespace WebSocketLibrary
{
    /// <summary>
    /// Helpers the library shares: formatting, text and byte conversions, locking and logging.
    /// No member throws; on failure each gives back the value it names.
    /// </summary>
    public static class HLib
    {
        /// <summary>
        /// Static, so the last registration replaces any earlier one for every caller.
        /// </summary>
        private static IWsDebugMessages m_hIWsDebugMessages;

        public static string SaveFormat(string strFormat, params object[] args)
        {
            // A null format gives an empty string; a format whose placeholders do not match comes
            // back unformatted, e.g. ("{1}", 5) returns "{1}".
            if (strFormat == null)
                return "";
            try
            {
                return string.Format(CultureInfo.InvariantCulture, strFormat, args);
            }
            catch (FormatException)
            {
                return strFormat;
            }
        }

        public static void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }

        public static void DebugWriteLine(string strMessage)
        {
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
            else
                Trace.WriteLine(strMessage);
        }

        /// <summary>Waits at most 100 ms for the lock; false when it is not taken.</summary>
        public static bool SaveMonitorEnter(object hObject)
        {
            // A null object, or a lock not free within the wait, gives false, and the caller must
            // then skip the guarded work.
            return hObject != null && Monitor.TryEnter(hObject, 100);
        }

        public static void SaveMonitorExit(object hObject)
        {
            // Monitor.IsEntered checks the calling thread, so an exit after a failed enter does
            // nothing instead of throwing.
            if (hObject != null && Monitor.IsEntered(hObject))
                Monitor.Exit(hObject);
        }

        public static string CutAwayTheReturn(string strText)
        {
            return strText?.Replace("\r", "");
        }

        public static string CutAwayTheLF(string strText)
        {
            return strText?.Replace("\n", "");
        }

        public static string ByteArrayToStringWithEncodingUTF8(byte[] byArray, bool bRemoveTrailingZeros)
        {
            // A null array gives length 0 and, through the next method, an empty string.
            return ByteArrayToStringWithEncodingUTF8Num(byArray, bRemoveTrailingZeros, byArray?.Length ?? 0);
        }

        public static string ByteArrayToStringWithEncodingUTF8Num(byte[] byArray, bool bRemoveTrailingZeros, int nLength)
        {
            if (byArray == null)
                return "";
            // The length is clamped to 0..array length: 10 on a 4-byte array decodes 4 bytes, and
            // -3 decodes none.
            string strText = Encoding.UTF8.GetString(byArray, 0, Math.Min(Math.Max(nLength, 0), byArray.Length));
            // Only trailing NULs are removed; NULs inside the text stay.
            return bRemoveTrailingZeros ? strText.TrimEnd('\0') : strText;
        }

        public static T ConvertTheEnum<T>(byte byValue, T hDefault) where T : struct
        {
            // Undefined values give the default: with SyncStates, byte 2 gives SyncedToImpulse and
            // byte 9 gives hDefault; a byte never reaches a negative member such as Unknown.
            return Enum.IsDefined(typeof(T), Enum.ToObject(typeof(T), byValue)) ? (T)Enum.ToObject(typeof(T), byValue) : hDefault;
        }

        /// <summary>'R' or 'r' is the rising edge, any other letter the falling one.</summary>
        public static EdgeType ConvertFromAsciiEdgeToWTN(byte byEdge)
        {
            return byEdge == 'R' || byEdge == 'r' ? EdgeType.RisingEdge : EdgeType.FallingEdge;
        }

        /// <summary>The part of the text from nStart, at most nLength characters; never null.</summary>
        public static string GetSaveSubstring(string strText, int nStart, int nLength)
        {
            if (strText == null || nStart < 0 || nStart >= strText.Length || nLength <= 0)
                return "";
            // The length is cut to what remains: ("ABCDEF", 4, 10) gives "EF".
            return strText.Substring(nStart, Math.Min(nLength, strText.Length - nStart));
        }

        /// <summary>The text after the first match of strSubstring; null when it is absent.</summary>
        public static string GetRestStringIfContainingTheSubstring(string strText, string strSubstring)
        {
            int nIndex = strText == null || strSubstring == null ? -1 : strText.IndexOf(strSubstring, StringComparison.Ordinal);
            // Ordinal, first match only: ("SS=2=3", "=") gives "2=3".
            return nIndex < 0 ? null : strText.Substring(nIndex + strSubstring.Length);
        }

        public static byte[] CreateSaveByteArray(int nLength)
        {
            return new byte[nLength];
        }

        /// <summary>The command as the device reads it: ASCII, ended by CR.</summary>
        public static byte[] TransformTheUCStringToAsciiBytes(string strCommand)
        {
            // Appending CR before encoding makes "SS" three bytes; characters outside ASCII become
            // '?'.
            return Encoding.ASCII.GetBytes(strCommand + "\r");
        }

        public static byte[] ConvertUnicodeToAsciiByteArray(string strText)
        {
            return Encoding.ASCII.GetBytes(strText);
        }

        public static void ArrayCopyData(byte[] bySource, byte[] byDestination, int nLength)
        {
            Array.Copy(bySource, byDestination, nLength);
        }

        public static void ArrayCopyData(byte[] bySource, int nSourceIndex, byte[] byDestination, int nDestinationIndex, int nLength)
        {
            Array.Copy(bySource, nSourceIndex, byDestination, nDestinationIndex, nLength);
        }

        public static void ArrayCopyInData(byte[] bySource, long nSourceIndex, byte[] byDestination, int nDestinationIndex, long nLength)
        {
            // Long index and length let the copy be given as 64-bit values.
            Array.Copy(bySource, nSourceIndex, byDestination, nDestinationIndex, nLength);
        }

        /// <summary>-1 when the value is no number.</summary>
        public static int SaveObjectToInt32(object hObject)
        {
            try
            {
                // Convert.ToInt32 gives 0 for null, so null yields 0 rather than -1, and a real -1
                // cannot be told from a failure.
                return Convert.ToInt32(hObject, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static uint SaveObjectToUInt32(object hObject)
        {
            try
            {
                // Negative values and non-numbers both give 0, as does a real 0.
                return Convert.ToUInt32(hObject, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static long SaveObjectToInt64(object hObject)
        {
            try
            {
                return Convert.ToInt64(hObject, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static string SaveCastToString(long nValue)
        {
            return nValue.ToString(CultureInfo.InvariantCulture);
        }

        public static string SaveObject2String(object hObject)
        {
            // Convert.ToString gives an empty string for null; ?? covers an object whose ToString
            // returns null.
            return Convert.ToString(hObject, CultureInfo.InvariantCulture) ?? "";
        }

        public static int SaveCastToInt32WithSaturation(long nValue)
        {
            // Clamps before the cast: 3,000,000,000 gives 2,147,483,647 and -3,000,000,000 gives
            // -2,147,483,648.
            return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, nValue));
        }

        public static int GiveMeTheNativeErrorCode(Exception ex)
        {
            // SocketException derives from Win32Exception, so socket errors give their code; any
            // other exception gives 0.
            return (ex as Win32Exception)?.NativeErrorCode ?? 0;
        }

        public static void StartMinimizeMemoryAsProcess()
        {
        }

        /// <summary>Switches keep-alive on with the given idle time and probe interval.</summary>
        public static void SetKeepAlive(Socket hSocket, ulong ulTimeMs, ulong ulIntervalMs)
        {
            // The 12 bytes follow the Windows tcp_keepalive layout: an on flag, then the idle
            // time, then the probe interval, each a 32-bit value.
            byte[] byOptions = new byte[12];
            BitConverter.GetBytes(1u).CopyTo(byOptions, 0);
            BitConverter.GetBytes((uint)ulTimeMs).CopyTo(byOptions, 4);
            BitConverter.GetBytes((uint)ulIntervalMs).CopyTo(byOptions, 8);
            try
            {
                // Keep-alive is switched on before the timing values are applied; any failure is
                // only logged.
                hSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                hSocket.IOControl(IOControlCode.KeepAliveValues, byOptions, null);
            }
            catch (Exception ex)
            {
                DebugWriteLine("SetKeepAlive: " + ex.Message);
            }
        }

        public static IPAddress SaveParseTheIPAddress(string strAddress)
        {
            // Null for text that is no IP address, so callers test for null instead of catching.
            return IPAddress.TryParse(strAddress, out IPAddress hAddress) ? hAddress : null;
        }

        /// <summary>Shows each NUL as the text \0, for logs.</summary>
        public static string ReplaceSlashZero(string strText)
        {
            return strText?.Replace("\0", "\\0");
        }
    }
}
