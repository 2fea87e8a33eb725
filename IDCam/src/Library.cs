#pragma warning disable 1591

using System.Threading;
using System.Net.NetworkInformation;
using System.Drawing.Design;
using Microsoft.Win32;
using evdaro.Settings;
using evdaro.Communication.Timing;
using evdaro.CameraCapture;
using evdaro.Communication;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using evdaro.Competition;
using System.Windows.Threading;


namespace IDCam
{
    /// <summary>
    /// Event argument for evaluation markers
    /// </summary>
    public class EvaluationMarkerEventArgs : EventArgs
    {
        private EvaluationMarker _evaluationMarker;
        /// <summary>
        /// A game evaluation marker
        /// </summary>
        public EvaluationMarker EvaluationMarker
        {
            get { return _evaluationMarker; }
            set { _evaluationMarker = value; }
        }

        /// <summary>
        /// Creates a new empty instance of EvaluationMarkerEventArgs
        /// </summary>
        public EvaluationMarkerEventArgs()
        { }

        /// <summary>
        /// Creates a new instance of EvaluationMarkerEventArgs from a timing channel event
        /// </summary>
        /// <param name="e"></param>
        /// <param name="cameraManager"></param>
        public EvaluationMarkerEventArgs(ChannelEventArgs e, CameraManager cameraManager)
        {
            EvaluationMarker = new EvaluationMarker();
            EvaluationMarker.Bib = e.Bib;
            EvaluationMarker.Source = EvaluationMarker.EvaluationSources.Impulse;
            EvaluationMarker.Timestamp = e.Time;
            EvaluationMarker.Channel = e.Channel;
            // Runtime is set only when a start time exists and the impulse comes after it;
            // otherwise it stays null instead of holding a negative time.
            EvaluationMarker.Runtime = (cameraManager.Competition.Starttime != null && cameraManager.Competition.Starttime < e.Time) ? e.Time.Subtract(cameraManager.Competition.Starttime).ToString(cameraManager.Settings.RuntimePrecision) : null;

        }

        /// <summary>
        /// Creates a new instance of EvaluationMarkerEventArgs from a transponder passing event
        /// </summary>
        /// <param name="e"></param>
        public EvaluationMarkerEventArgs(PassingEventArgs e)
        {
            EvaluationMarker = new EvaluationMarker();
            EvaluationMarker.Bib = e.Bib;
            EvaluationMarker.Transponder = e.Code;
            EvaluationMarker.Source = EvaluationMarker.EvaluationSources.Impulse;
            EvaluationMarker.Timestamp = e.Time;
            EvaluationMarker.Channel = e.Channel;

        }

        /// <summary>
        /// Creates a new instance of EvaluationMarkerEventArgs from a timing speed event
        /// </summary>
        /// <param name="e"></param>
        public EvaluationMarkerEventArgs(SpeedEventArgs e)
        {
            EvaluationMarker = new EvaluationMarker();
            EvaluationMarker.Bib = e.Bib;
            // Speed events carry no usable time here, so the marker is stamped with the current
            // clock time instead.
            EvaluationMarker.Speed = e.Speed.ToString();
            EvaluationMarker.Source = EvaluationMarker.EvaluationSources.Impulse;
            EvaluationMarker.Timestamp = Clock.CurrentTime;
        }
    }

    /// <summary>
    /// Manages the frame buffer in memory 
    /// </summary>
    public class FrameBufferManager
    {
        /// <summary>
        /// Creates a new instance of FrameBufferManager with the given CameraManager as parent
        /// </summary>
        /// <param name="cameraManager"></param>
        public FrameBufferManager(CameraManager cameraManager)
        {
            _cameraManager = cameraManager;
            Records = new List<RecordableFrame>();
        }

        private CameraManager _cameraManager;
        private List<RecordableFrame> _records;
        /// <summary>
        /// A list of all recordable frames that are in memory
        /// </summary>
        public List<RecordableFrame> Records
        {
            get { return _records; }
            set { _records = value; }
        }

        private Thread _thread;
        /// <summary>
        /// Starts the FrameBufferManager 
        /// </summary>
        public void Start()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "FrameBufferManager" };
            _thread.Start();
        }

        /// <summary>
        /// Stops the FrameBufferManager
        /// </summary>
        public void Stop()
        {
            _thread.Abort();
        }

        /// <summary>
        /// Runs until aborted, waking every 100 ms to trim the buffer so memory holds only frames
        /// still reachable by a pre-impulse recording.
        /// </summary>
        private void Loop()
        {
            while (true)
            {
                try
                {
                    Time now = Clock.CurrentTime;
                    List<RecordableFrame> removeFrames;
                    //Remove frames that are older than the max preimpulse record time
                    Time removeHistoryBefore = now - _cameraManager.Settings.PreImpulseRecordTime + _cameraManager.Settings.FrameTimeOffset;
                    // The same list instance is locked by Add, RemoveAll, RemoveRange and
                    // FrameCount, so replacing Records through its setter while the thread runs
                    // would split the lock.
                    lock (Records)
                    {
                        // The stale frames are copied out first so their bitmaps can be disposed
                        // after the lock is released, keeping camera threads from waiting on
                        // Dispose.
                        removeFrames = Records.Where(c => c.Timestamp < removeHistoryBefore).ToList();
                        Records.RemoveAll(c => removeFrames.Contains(c));
                    }

                    if (removeFrames != null)
                    {
                        foreach (RecordableFrame frame in removeFrames)
                        {
                            // Only bitmaps already decoded are disposed; reading Bitmap here would
                            // decode the bytes just to throw them away.
                            if (frame.HasBitmapCreated) frame.Bitmap.Dispose();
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

                Thread.Sleep(100);
            }

        }


        /// <summary>
        /// Count of recordable frames in memory
        /// </summary>
        public int FrameCount
        {
            get
            {
                var count = 0;
                lock (Records)
                {
                    count = Records.Count;
                }
                return count;
            }
        }

        internal void Add(RecordableFrame recordableFrame)
        {
            lock (Records)
            {
                Records.Add(recordableFrame);
            }
        }

        /// <summary>
        /// Takes every buffered frame at once, leaving the buffer empty; the caller then owns the
        /// returned frames.
        /// </summary>
        internal List<RecordableFrame> RemoveAll()
        {
            List<RecordableFrame> list;
            lock (Records)
            {
                list = new List<RecordableFrame>(Records);
                Records.Clear();
            }
            return list;
        }


        /// <summary>
        /// A null bound leaves that side open, so passing null for both takes every frame. Both
        /// bounds are inclusive.
        /// </summary>
        internal List<RecordableFrame> RemoveRange(Time start, Time end)
        {
            List<RecordableFrame> list;
            lock (Records)
            {
                list = new List<RecordableFrame>(Records.Where(c => (start == null || c.Timestamp >= start) && (end == null || c.Timestamp <= end)));
                // Contains makes this quadratic in the buffer size, which is acceptable only while
                // the buffer stays a short window.
                Records.RemoveAll(c => list.Contains(c));
            }
            return list;
        }

    
    
    }


    /// <summary>
    /// Event argument for record state changes
    /// </summary>
    public class RecordStateChangedEventArgs : EventArgs
    {
        private bool _isRecording;
        /// <summary>
        /// If true, the application is currently in recording state
        /// </summary>
        public bool IsRecording
        {
            get { return _isRecording; }
            set { _isRecording = value; }
        }

        /// <summary>
        /// Creates a new instance of RecordStateChangedEventArgs
        /// </summary>
        public RecordStateChangedEventArgs()
        { }


        /// <summary>
        /// Creates a new instance of RecordStateChangedEventArgs with the state to be set
        /// </summary>
        /// <param name="isRecording"></param>
        public RecordStateChangedEventArgs(bool isRecording)
        {
            IsRecording = isRecording;
        }
    }




}
