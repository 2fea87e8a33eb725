/*
 * Keeps a cache of per-camera image entries and runs one background thread for it. That thread
 * loops forever: about once a second it drops entries whose images have not been requested within
 * the configured timeout, and, when the setting is on, it loads images for the competition's
 * selected frame markers. Each marker it loads raises ImageLoaded. GetCachedEntry finds or creates
 * an entry and stamps its request time. Both it and the cleanup work on the same entries list
 * while holding a Monitor lock on that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace IDCam.Library
{
    public class ImageCache
    {
        /// <summary>
        /// Supplies the settings, the current competition and the logging and debugging outputs
        /// used below.
        /// </summary>
        CameraManager cameraManager;

        /// <summary>
        /// Shared by the loader thread and by callers of GetCachedEntry, so every access takes a
        /// Monitor lock on this list.
        /// </summary>
        List<ImageCacheEntry> entries = new List<ImageCacheEntry>();

        /// <summary>
        /// Written by the loader thread: true while LoadAllImages runs, and reset to false after it
        /// finishes or throws.
        /// </summary>
        public bool IsLoading;

        public ImageCache(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;

            var imageLoaderThread = new System.Threading.Thread(ImageLoaderEntryPoint);
            // As a background thread, this endless loop does not keep the process alive at
            // shutdown.
            imageLoaderThread.IsBackground = true;
            imageLoaderThread.Start();
        }

        void ImageLoaderEntryPoint()
        {
            // MinValue makes the first pass clean straight away, because its gap from now is far
            // over one second.
            DateTime lastClean = DateTime.MinValue;

            while (true)
            {
                try
                {
                    // Throttles cleanup to at most once per second, while the loading step below
                    // runs on every pass.
                    if ((DateTime.Now - lastClean).TotalSeconds >= 1)
                    {
                        CleanCache();

                        lastClean = DateTime.Now;
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // An abort ends the thread. Any other exception is logged and the loop goes
                    // on.
                    return;
                }
                catch (Exception ex)
                {
                    cameraManager.Logging.Log(Texts.LogCleanImageCacheFailed, ex);
                }

                try
                {
                    if (cameraManager.Settings.UseSeperareThreadForLoadingImages)
                    {
                        LoadAllImages();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    // Without this reset, a failure in LoadAllImages would leave IsLoading stuck
                    // at true.
                    IsLoading = false;
                    cameraManager.Logging.Log(Texts.LogLoadingImagesSequentialFailed, ex);
                }

                // The 10 ms pause keeps the loop from spinning a CPU core.
                System.Threading.Thread.Sleep(10);
            }
        }

        void LoadAllImages()
        {
            IsLoading = true;

            var competition = cameraManager.Competition;

            if (competition != null)
            {
                // Only markers that exist and have no image yet are loaded. For example, with
                // markers [m0, null, m2] where m2 already has an image, only m0 loads and raises
                // the event with CameraIndex 0.
                for (int cameraIndex = 0; cameraIndex < competition.SelectedCameraFrameMarkers.Length; cameraIndex++)
                {
                    var frameMarker = competition.SelectedCameraFrameMarkers[cameraIndex];

                    if (frameMarker != null && frameMarker.Image == null)
                    {
                        frameMarker.LoadImage();

                        // Raised on the loader thread, not the WPF UI thread.
                        OnImageLoaded(new ImageLoadedEventArgs()
                        {
                            CameraIndex = cameraIndex,
                            Image = frameMarker.Image,
                            FrameMarker = frameMarker
                        });
                    }
                }
            }

            IsLoading = false;
        }

        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;

        /// <summary>
        /// Calls the handlers synchronously on whatever thread calls this method.
        /// </summary>
        public void OnImageLoaded(ImageLoadedEventArgs e)
        {
            if (ImageLoaded != null)
            {
                ImageLoaded(this, e);
            }
        }
        

        void CleanCache()
        {
            var lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(entries, ref lockTaken);
                // Filtering a copy means the removals below do not change a collection that is
                // still being enumerated.
                var deleteCacheEntries = entries.ToList().Where(c => EntryTimeoutReached(c)).ToList();

                if (deleteCacheEntries.Any())
                {
                    foreach (var entry in deleteCacheEntries)
                    {
                        entries.Remove(entry);

                        // Drops the bitmap reference. A caller still holding this entry will see
                        // Image as null.
                        entry.Image = null;
                    }

                    int count = deleteCacheEntries.Count;

                    cameraManager.Debugging.Log(string.Format(Texts.LogCleanCache, count));
                }

            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(entries);
                }
            }
        }

        /// <summary>
        /// Returns the entry for a camera index and filename, adding an empty one if none matches.
        /// Each call refreshes LastRequestDate, which keeps the entry's image out of cleanup for
        /// another timeout period.
        /// </summary>
        public ImageCacheEntry GetCachedEntry(int cameraIndex, string filename)
        {
            ImageCacheEntry entry = null;

            var lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(entries, ref lockTaken);

                // Linear search. Filenames are compared with ordinal, case-sensitive string
                // equality.
                entry = entries.FirstOrDefault(c => c.CameraIndex == cameraIndex && c.Filename == filename);

                if (entry == null)
                {
                    entry = new ImageCacheEntry()
                    {
                        CameraIndex = cameraIndex,
                        Filename = filename,
                        Image = null
                    };

                    entries.Add(entry);
                }

                entry.LastRequestDate = DateTime.Now;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(entries);
                }
            }

            return entry;
        }
        
        /// <summary>
        /// Example: with a 30-second timeout and a last request 45 s ago, this returns true only if
        /// an image is held. Entries with no image are never evicted by CleanCache.
        /// </summary>
        bool EntryTimeoutReached(ImageCacheEntry entry)
        {
            if ((DateTime.Now - entry.LastRequestDate).TotalSeconds >= cameraManager.Settings.CacheTimeoutSeconds)
            {
                return entry.Image != null;
            }

            return false;
        }
    }

    /// <summary>
    /// Plain holder whose accessors are internal, so only this assembly can read or set its values.
    /// </summary>
    public class ImageCacheEntry
    {
        int cameraIndex;
        string filename;
        DateTime lastRequestDate;
        BitmapImage image;

        internal int CameraIndex { get => cameraIndex; set => cameraIndex = value; }
        internal string Filename { get => filename; set => filename = value; }
        internal DateTime LastRequestDate { get => lastRequestDate; set => lastRequestDate = value; }
        internal BitmapImage Image { get => image; set => image = value; }
    }
}
