/*
 * Buffers captured frames in a queue and persists them on a background thread, either into
 * per-camera database collections or as files on disk, then tells the competition each frame was
 * recorded. Producers call AddRecord or AddRecords, which lock the queue; the recording thread
 * drains it in batches under the same lock and does the slow writes outside it. Start must run
 * before Stop, which aborts the thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using evdaro.Assorted;
using evdaro.CameraCapture;
using evdaro.Competition;

namespace IDCam
{
    public class FrameRecordManager
    {
        CameraManager cameraManager;

        /// <summary>
        /// Shared between producer calls and the recording thread; every access in this class
        /// except the quick count check in RecordLoop locks on the queue itself.
        /// </summary>
        Queue<RecordableFrame> records;

        public Queue<RecordableFrame> Records
        {
            get { return records; }
            set { records = value; }
        }

        Thread recordThread;

        public FrameRecordManager(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
            Records = new Queue<RecordableFrame>();
        }

        public void Start()
        {
            // A background thread does not keep the process alive on exit.
            recordThread = new Thread(RecordLoop) { IsBackground = true, Name = "Recording" };
            recordThread.Start();
        }

        public void Stop()
        {
            recordThread.Abort();
        }        

        void RecordLoop()
        {
            while (true)
            {
                try
                {
                    // Peeks at the count before locking, then drains everything at once so the
                    // lock is not held while frames are written.
                    if (Records.Count > 0)
                    {
                        var records = new List<RecordableFrame>();
                        lock (Records)
                        {
                            while (Records.Count > 0)
                            {
                                records.Add(Records.Dequeue());
                            }
                        }

                        foreach (var record in records)
                        {
                            try
                            {
                                var dbFrame = new DatabaseFrame(record);

                                if (cameraManager.Competition.UsesDatabaseForImages)
                                {
                                    cameraManager.Competition.bytesCollections[record.CameraIndex].Insert(dbFrame);
                                    // The full bytes go into the camera's bytes collection and a
                                    // copy with only Id and Timestamp into its metadata
                                    // collection.
                                    cameraManager.Competition.metadataCollections[record.CameraIndex].Insert(new ReducedDatabaseFrame
                                    {
                                        Id = dbFrame.Id,
                                        Timestamp = dbFrame.Timestamp
                                    });

                                    // fill cache
                                    if (cameraManager.Settings.CacheTimeoutSeconds > 0 && cameraManager.Settings.CacheFillOnRecording)
                                    {
                                        // Wait blocks until the cache entry is filled, so records
                                        // are still processed one at a time; a record without a
                                        // created bitmap is decoded from its stored bytes,
                                        // otherwise its bitmap is converted directly.
                                        Task.Run(() =>
                                        {
                                            var cacheEntry = cameraManager.ImageCache.GetCachedEntry(record.CameraIndex, dbFrame.Id);
                                        
                                        if (!record.HasBitmapCreated)
                                        {
                                                MemoryStream stream = new MemoryStream(dbFrame.Bytes);
                                                stream.Seek(0, System.IO.SeekOrigin.Begin);
                                                var bi = new System.Windows.Media.Imaging.BitmapImage();
                                                bi.BeginInit();
                                                bi.StreamSource = stream;
                                                bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                                bi.EndInit();
                                                bi.Freeze();
                                                cacheEntry.Image = bi;
                                            }
                                            else
                                            {
                                                var bi = record.Bitmap.ToImageSource();
                                                bi.Freeze();
                                                cacheEntry.Image = bi;
                                            }
                                        }).Wait();

                                    }
                                }
                                else
                                {
                                    // In file mode the Id is used as the destination path.
                                    File.WriteAllBytes(dbFrame.Id, dbFrame.Bytes);
                                }

                                // Reached in both modes once the frame is stored; an exception
                                // earlier skips it.
                                cameraManager.Competition.OnFrameRecorded(record.CameraIndex, dbFrame);
                            }
                            catch (ThreadAbortException)
                            {
                                // An abort during a write ends the thread, and records left in
                                // this drained batch are not written.
                                return;
                            }
                            catch (Exception ex)
                            {
                                // Other failures are logged per frame, so one bad record does not
                                // stop the rest of the batch.
                                cameraManager.Logging.Log(Library.Texts.LogRecordingFrameFailed, ex);
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception)
                {
                }

                // Polls every 10 ms when the queue is empty or after each batch.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Counts only frames still queued, not those already drained into a batch being written.
        /// </summary>
        public int FrameCount
        {
            get
            {
                int count = 0;
                lock (Records)
                {
                    count = Records.Count;
                }

                return count;
            }
        }

        internal void AddRecord(RecordableFrame record)
        {
            lock (Records)
            {
                Records.Enqueue(record);
            }
        }

        /// <summary>
        /// Enqueues the whole list under one lock, keeping its order with no other producer's
        /// records in between.
        /// </summary>
        internal void AddRecords(List<RecordableFrame> records)
        {
            lock (Records)
            {
                foreach (var record in records)
                {
                    Records.Enqueue(record);
                }
            }
        }
    }

}
