/*
 * Message keys for log entries; LogCleanCache carries one {0} placeholder, so formatting it needs
 * a single argument.
 */
namespace IDCam.Library
{
    internal static class Texts
    {
        internal const string LogCleanImageCacheFailed = "LogCleanImageCacheFailed";
        internal const string LogLoadingImagesSequentialFailed = "LogLoadingImagesSequentialFailed";
        internal const string LogCleanCache = "LogCleanCache {0}";
        internal const string LogRecordingFrameFailed = "LogRecordingFrameFailed";
        internal const string LogPlaybackFailed = "LogPlaybackFailed";
    }
}
