/*
 * Coordinates video capture for a competition. It builds camera objects from settings, sends each
 * captured frame either into a rolling buffer or into the active recording, and starts and stops
 * recordings in response to timing impulses, motion, network packets and keys. Construction wires
 * the parts in a fixed order: cameras and frame managers, then the competition (whose loading
 * empties the frame buffer), then timing, the command and output ports, and X-Keys. Start and Stop
 * then attach and detach the camera handlers and connect or disconnect the ports. Recording state
 * lives in IsRecording, CurrentRecordingStartTime and CurrentRecordingEndTime, which StartRecord
 * sets, OnFrameCaptured reads for every frame and StopRecord clears, while every clock change goes
 * through SyncTo.
 */
using evdaro.CameraCapture;
using evdaro.Communication;
using evdaro.Communication.Timing;
using evdaro.Competition;
using evdaro.Assorted;
using evdaro.Logging;
using evdaro.Settings;
using evdaro.Timing;
using IDCam.Library;
using IDCam.Library.Localization;
using IDCam.Packets;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using PelraVik.OptiC3;

namespace IDCam
{
    /// <summary>
    /// Implements INotifyPropertyChanged, but only SyncToNextImpulse and Competition raise
    /// PropertyChanged here; all other properties are plain auto-properties without notification.
    /// </summary>
    public class CameraManager : INotifyPropertyChanged
    {
        #region Constructors ############################################################################################################

        /// <summary>
        /// Marshalling object handed to Timing and to both Communication ports; it is the same
        /// instance the constructor passes to the cameras and to ExchangePort, while the Dispatcher
        /// property comes from the window.
        /// </summary>
        internal ISynchronizeInvoke synchronizer;

        /// <summary>
        /// The dispatcher of the window the manager belongs to.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Construct the camera manager with all lists of cameras and the ability to sync them together
        /// </summary>
        public CameraManager(ISynchronizeInvoke dispatcher, Settings settings, System.Windows.Window window, Logging logging)
        {
            Dispatcher = window.Dispatcher;
            synchronizer = dispatcher;
            Settings = settings;
            Logging = logging;

            // At this point Cameras, Competition, Timing and the ports are still null; only
            // Dispatcher, the synchronizer, Settings and Logging have been assigned when Player
            // and ImageCache receive this manager.
            Player = new Player(this);
            this.ImageCache = new ImageCache(this);

            // Starts from the startup setting; SyncTo clears it when
            // OnlySyncToFirstImpulseAfterStartup is set, and the first OptiC3 frame seen in the
            // Idle state can set it to true again.
            SyncToNextImpulse = settings.SyncToNextImpulseAfterStartup;
            // Recording is enabled from the start; while this is false StartRecord logs a warning
            // and returns before changing any state.
            this.AllowRecording = true;

            // Order matters: Initialize creates FrameBuffer, which LoadCompetition (reached
            // through InitializeCompetition) empties, and the competition is loaded before the
            // timing and communication objects that later call into it are created. The raw window
            // handle is passed on only to DirectShow cameras.
            Initialize(dispatcher, settings, new System.Windows.Interop.WindowInteropHelper(window).Handle);
            InitializeCompetition();
            InitializeTiming();
            InitializeCommunication();
            InitializeDaldemexOutput();

            ApplicationVersion = new ApplicationVersionManager(this);

            // ExchangePort is only constructed here; it is connected in Start and disconnected in
            // Stop.
            ExchangePort = new ExchangePort(dispatcher, this);

            SetupXKeys();
        }

        public XKeysImplementation XKeys { get; set; }
        /// <summary>
        /// Creates the X-Keys handler only when the settings list at least one device; otherwise
        /// XKeys stays null and users of the property have to check for that.
        /// </summary>
        void SetupXKeys()
        {
            if (this.Settings.XKeysKeyboard.XKeys.Devices.Any())
            {
                XKeys = new XKeysImplementation(this, Settings.XKeysKeyboard);
            }
        }

        /// <summary>
        /// Builds one capture object per entry in settings.Cameras, in the same order, so a
        /// camera's position in Cameras equals its settings index; OnFrameCaptured stores that
        /// position as CameraIndex and uses it for the destination filename.
        /// </summary>
        void Initialize(ISynchronizeInvoke dispatcher, Settings settings, IntPtr windowHandle)
        {
            Cameras = new List<CameraCapture>();

            foreach (CameraCaptureSettings cs in settings.Cameras)
            {
                // The type tests run in sequence and the first match wins, which matters because
                // is also matches derived settings types. A settings type matching none of them
                // throws NotSupportedException, which aborts construction of the whole manager.
                if (cs is DirectShowCameraCaptureSettings)
                    Cameras.Add(new DirectShowCameraCapture(dispatcher, cs as DirectShowCameraCaptureSettings, windowHandle));
                else if (cs is MjpegCameraCaptureSettings)
                    Cameras.Add(new MjpegCameraCapture(dispatcher, cs as MjpegCameraCaptureSettings));
                else if (cs is StaticJpegCameraCaptureSettings)
                    Cameras.Add(new StaticJpegCameraCapture(dispatcher, cs as StaticJpegCameraCaptureSettings));
                else if (cs is AxisMjpegCameraCaptureSettings)
                    Cameras.Add(new AxisMjpegCameraCapture(dispatcher, cs as AxisMjpegCameraCaptureSettings));
                else
                    if (cs is DaldemexOptiC3CameraSettings)
                        Cameras.Add(new DaldemexOptiC3Camera(dispatcher, cs as DaldemexOptiC3CameraSettings, Logging.DefaultLogging));
                    else
                        throw new NotSupportedException();
            }

            // The frame managers are created once the camera list is complete; both receive this
            // manager and are started in Start before any camera.
            FrameBuffer = new FrameBufferManager(this);
            FrameRecord = new FrameRecordManager(this);
        }

        /// <summary>
        /// The first call creates Timing and subscribes its two events; later calls only run
        /// Initialize on the existing object, so the handlers are attached exactly once.
        /// </summary>
        internal void InitializeTiming()
        {
            if (Timing == null)
            {
                Timing = new Timing(synchronizer, Settings.Timing, this);
                Timing.RecordImpulseReceived += new EventHandler<ChannelEventArgs>(TO_RecordImpulseReceived);
                Timing.EvaluationMarkerImpulseReceived += new EventHandler<EvaluationMarkerEventArgs>(TO_EvaluationMarkerImpulseReceived);
            }
            else
                Timing.Initialize();
        }

        /// <summary>
        /// Unwraps the event arguments and handles the marker the same way as one passed to
        /// AddRecordDevice.
        /// </summary>
        private void TO_EvaluationMarkerImpulseReceived(object sender, EvaluationMarkerEventArgs e)
        {
            Timing_EvaluationMarkerImpulseReceived(e.EvaluationMarker);
        }

        /// <summary>
        /// With UseTimyFlanke set, the edge flag decides: a false Flanke starts a Manual recording
        /// and a true Flanke stops it. Manual is not a timing start, so StartRecord leaves the end
        /// time open (unless an endurance recording keeps its earlier end) and the recording runs
        /// until the opposite edge. Without the setting every impulse starts an Impulse recording
        /// whose end is set from PostImpulseRecordTime.
        /// </summary>
        private void TO_RecordImpulseReceived(object sender, ChannelEventArgs e)
        {
            if (Settings.Timing.UseTimyFlanke)
            {
                if (!e.Flanke)
                    StartRecord(RecordMarker.RecordReasons.Manual, e);
                else
                    StopRecord(null);
            }
            else
            {
                StartRecord(RecordMarker.RecordReasons.Impulse, e);
            }
        }

        /// <summary>
        /// Starts the frame managers, the cameras and all communication ports
        /// </summary>
        public void Start()
        {
            // The frame managers are started before any camera begins delivering frames.
            FrameBuffer.Start();
            FrameRecord.Start();

            // Handlers are attached here rather than in the constructor and detached again in
            // Stop; calling Start twice without Stop in between would attach each handler twice.
            foreach (CameraCapture camera in Cameras)
            {
                camera.FrameCaptured += new EventHandler<FrameCapturedEventArgs>(OnFrameCaptured);
                camera.TimeReceived += new EventHandler<TimeReceivedEventArgs>(Camera_TimeReceived);
                camera.SyncChanged += new EventHandler<CameraSyncChangedEventArgs>(Camera_SyncChanged);
                camera.Start();
            }

            // The ports are connected only after all cameras have been started; Stop disconnects
            // them after the cameras have stopped.
            Timing.Connect();
            CommunicationPort.Connect();
            ExchangePort.Connect();
            DaldemexOutputPort.Connect();
        }

        private void Camera_SyncChanged(object sender, CameraSyncChangedEventArgs e)
        {
            // The sender is cast to DaldemexOptiC3Camera to take its host for the log text, and
            // the event time becomes the new application clock through SyncTo.
            SyncTo(e.Time, "camera " + (sender as DaldemexOptiC3Camera).Settings.Settings.Host);
        }

        /// <summary>
        /// Stops the cameras, the frame managers and all communication ports
        /// </summary>
        public void Stop()
        {
            // Each camera is stopped before its handlers are removed. Removing with a newly
            // created delegate works because delegates compare equal when they wrap the same
            // method on the same instance.
            foreach (CameraCapture camera in Cameras)
            {
                camera.Stop();
                camera.TimeReceived -= new EventHandler<TimeReceivedEventArgs>(Camera_TimeReceived);
                camera.FrameCaptured -= new EventHandler<FrameCapturedEventArgs>(OnFrameCaptured);
                camera.SyncChanged -= new EventHandler<CameraSyncChangedEventArgs>(Camera_SyncChanged);
            }

            // The frame managers are stopped after all cameras, in the reverse order of Start.
            FrameRecord.Stop();
            FrameBuffer.Stop();
            Timing.Disconnect();
            CommunicationPort.Disconnect();
            DaldemexOutputPort.Disconnect();
            ExchangePort.Disconnect();
        }

        private void Camera_TimeReceived(object sender, TimeReceivedEventArgs e)
        {
            // Re-injects a time reported by a camera into Timing as a channel event with a null
            // sender, so camera-reported times take the same channel handling as times from the
            // timing port.
            Timing.TimingEvents_Channel(null, new ChannelEventArgs() { Channel = e.Channel, Time = e.Timestamp, Flanke = e.Flanke });
        }

        #endregion Constructors ############################################################################################################

        #region Camera Properties ############################################################################################################

        /// <summary>
        /// The settings that the camera manager uses currently
        /// </summary>
        public Settings Settings { get; set; }

        public void Save()
        {
            // Writes the current settings object; values changed at runtime, such as
            // LastLoadedCompetition and the flags flipped in ProcessKeyboard, are held in this
            // same object.
            Settings.Save();
        }
        /// <summary>
        /// Determines, whether the application is currently recording
        /// </summary>
        public bool IsRecording { get; set; }
        /// <summary>
        /// Marker of the recording in progress. StartRecord sets it to the marker it created, or to
        /// null when the call created none, and StopRecord clears it.
        /// </summary>
        public RecordMarker CurrentRecordMarker { get; set; }
        /// <summary>
        /// When was the record started?
        /// </summary>
        public Time CurrentRecordingStartTime { get; set; }
        /// <summary>
        /// Time when the last record will be stopped at the latest
        /// </summary>
        public Time CurrentRecordingEndTime { get; set; }
        /// <summary>
        /// Order matches Settings.Cameras; a camera's index in this list is the CameraIndex stored
        /// on its frames.
        /// </summary>
        public List<CameraCapture> Cameras { get; set; }
        public FrameBufferManager FrameBuffer { get; set; }
        public FrameRecordManager FrameRecord { get; set; }
        /// <summary>
        /// The competition that this IDCam is using
        /// </summary>
        public Competition Competition { get; private set; }
        /// <summary>
        /// The timing that is running for this IDCam
        /// </summary>
        public Timing Timing { get; set; }

        public evdaro.Communication.Communication CommunicationPort { get; set; }

        public evdaro.Communication.Communication DaldemexOutputPort { get; set; }

        public ApplicationVersionManager ApplicationVersion { get; set; }

        /// <summary>
        /// Gate checked at the top of StartRecord. The Pause key maps to ToggleAllowRecording,
        /// which ProcessKeyboard does not handle.
        /// </summary>
        public bool AllowRecording { get; set; }

        public ImageCache ImageCache { get; set; }

        public ExchangePort ExchangePort { get; set; }

        public Player Player { get; set; }

        #endregion Camera Properties ############################################################################################################

        #region Synchronization ############################################################################################################

        private bool _SyncToNextImpulse;

        /// <summary>
        /// Optical synchronization is being performed
        /// </summary>
        public bool SyncToNextImpulse
        {
            get
            {
                return _SyncToNextImpulse;
            }

            set
            {
                // Every assignment raises PropertyChanged, even when the value does not change.
                _SyncToNextImpulse = value;
                this.RaisePropertyChanged(nameof(SyncToNextImpulse));
            }
        }

        /// <summary>
        /// Wall-clock time of the last clock sync taken from a camera in the ReadTime state;
        /// starting at MinValue makes the first such frame sync immediately.
        /// </summary>
        public DateTime lastTimeSynced = DateTime.MinValue;
        /// <summary>
        /// Device timestamp of the most recent OptiC3 frame, written in OnFrameCaptured and passed
        /// to RequestFrames in StartRecord.
        /// </summary>
        public DateTime lastOptiC3UnixTimestamp = DateTime.MinValue;

        private Logging _Logging;

        /// <summary>
        /// Logging mechanisms
        /// </summary>
        public Logging Logging
        {
            get
            {
                return _Logging;
            }

            set
            {
                _Logging = value;
            }
        }

        /// <summary>
        /// Alias of Logging; both return the same object.
        /// </summary>
        public Logging Debugging
        {
            get
            {
                return Logging;
            }
        }

        #endregion Synchronization ############################################################################################################

        #region Record ############################################################################################################
        /// <summary>
        /// Was the recording started using the 'Endurance record' (user had to explicitly stop the recording before the StartRecord of the external system)
        /// </summary>
        public bool IsManualEnduranceRecording { get; set; }
        /// <summary>
        /// This function is mostly called by external systems to signal that a new recording has to be started
        /// </summary>
        public void StartRecord(RecordMarker.RecordReasons reason, ChannelEventArgs e = null, bool takeMemoryFrames = false, string description = null)
        {
            // When recording is disabled nothing else happens: no marker, no state change and no
            // RecordStateChanged event.
            if (!AllowRecording)
            {
                Logging.Log(LogTypes.Warning, Strings.NoRecordBecauseDisabled);
                return;
            }

            // One clock reading is used for every time derived in this call, so Begin, the start
            // time and the end time are consistent with each other.
            Time currentTime = Clock.CurrentTime;

            RecordMarker currentRecordMarker = null;

            // While live preview is off during recording, bitmap generation is switched off in
            // every camera's settings; StopRecord switches it back on.
            if (!Settings.ShowLivePreviewDuringRecording)
            {
                foreach (CameraCaptureSettings camera in Settings.Cameras)
                {
                    camera.GenerateBitmapSource = false;
                }
            }
            // Four reasons count as timing starts. They create a new record marker on every call,
            // even while a recording runs, and pull the buffered frames into the recording. Manual
            // and any other reason create a marker only when no recording is running.
            bool isTimingRecordStart = reason == RecordMarker.RecordReasons.OptiManual || reason == RecordMarker.RecordReasons.OptiImpulse || reason == RecordMarker.RecordReasons.MotionDetected || reason == RecordMarker.RecordReasons.Impulse;
            if (isTimingRecordStart || !IsRecording)
            {
                // The marker timestamp is the impulse time when an event is given, else the
                // current clock; Channel falls back to an empty string, and Runtime stays null
                // without an event or without a runtime on it.
                currentRecordMarker = new RecordMarker()
                {
                    Timestamp = e == null ? currentTime : e.Time,  // set start of record ##
                    Reason = reason,
                    Channel = e == null ? "" : e.Channel,
                    Runtime = e?.Runtime?.ToString(Settings.RuntimePrecision, false, RoundingMode.NoRounding),
                };

                // Example: with PreImpulseRecordTime of two seconds and the clock at 12:00:05.000,
                // Begin becomes 12:00:03.000; it may still be moved to the first buffered frame
                // further down.
                currentRecordMarker.Begin = currentTime - Settings.PreImpulseRecordTime;

                // The recording start is set only by the first call of a recording and kept until
                // StopRecord resets it to null. Manual and TimyChannelState start at the current
                // time, so earlier frames without a valid camera timestamp fail the start check in
                // OnFrameCaptured; every other reason starts at Begin.
                if (CurrentRecordingStartTime == null)
                {
                    if (reason == RecordMarker.RecordReasons.Manual || reason == RecordMarker.RecordReasons.TimyChannelState)
                        CurrentRecordingStartTime = currentTime;
                    else
                        CurrentRecordingStartTime = currentRecordMarker.Begin;
                }
            }

            // if the user wants the recording to end after an impulse sequence
            if (!IsManualEnduranceRecording)
            {
                // Unless an endurance recording is running, each call recomputes the end: timing
                // starts other than OptiManual end PostImpulseRecordTime after now, and all other
                // reasons leave the end open. Example: an impulse at 12:00:05 with three seconds
                // post time gives an end of 12:00:08, and a second impulse at 12:00:07 pushes it
                // to 12:00:10.
                if (isTimingRecordStart && reason != RecordMarker.RecordReasons.OptiManual)
                    CurrentRecordingEndTime = currentTime.Add(Settings.PostImpulseRecordTime);
                else
                    CurrentRecordingEndTime = null;
            }

            // Buffered frames are moved into the recording only when this call created a marker.
            // RemoveAll empties the buffer, and Begin becomes the timestamp of the first returned
            // frame, replacing the value computed from PreImpulseRecordTime; an empty buffer keeps
            // that value.
            if (isTimingRecordStart || takeMemoryFrames)
            {
                if (currentRecordMarker != null)
                {
                    List<RecordableFrame> capturedFrames = FrameBuffer.RemoveAll();
                    if (capturedFrames.Count > 0)
                    {
                        currentRecordMarker.Begin = capturedFrames.First().Timestamp;
                    }
                    FrameRecord.AddRecords(capturedFrames);
                }
            }

            if (currentRecordMarker != null)
            {
                // The new marker is added and the competition saved immediately, before the view
                // selection is updated.
                Competition.AddRecordMarker(currentRecordMarker);
                Competition.Save();

                if (Settings.ShowLastRecordingAutomatically || Settings.ShowNextRecordingOnly)
                {

                    // With a positive JumpToTimestampOffset the view is scheduled to show the
                    // frame at that offset after the marker timestamp instead of selecting the
                    // marker; an offset of zero or less selects the marker directly.
                    if (Settings.JumpToTimestampOffset.Value > 0)
                    {
                        Time jumpToTime = currentRecordMarker.Timestamp + Settings.JumpToTimestampOffset;
                        Competition.ScheduleShowSelectedFrameForTimestamp = jumpToTime;
                    }
                    else
                    {
                        Competition.SelectedRecordMarker = currentRecordMarker;
                    }
                }

                currentRecordMarker.Description = description;
            }

            // Only on the first start of a recording, each OptiC3 camera with a manual preview
            // interval above 1 receives RequestFrames with the impulse time (or the last received
            // frame timestamp when no event was passed), the last OptiC3 device timestamp and
            // PreImpulseRecordTime. StopRecord sets the configured preview interval again
            // afterwards.
            if (!IsRecording)
            {
                foreach (CameraCapture camera in Cameras)
                {
                    if (camera is DaldemexOptiC3Camera)
                    {
                        DaldemexOptiC3Camera opti = camera as DaldemexOptiC3Camera;
                        if (opti.Settings.Settings.ManualPreviewImageInterval.HasValue)
                        {
                            if (opti.Settings.Settings.ManualPreviewImageInterval.Value > 1)
                            {
                                Time suggestedTimeForSync = e?.Time ?? ImageAndDataReceivedEventArgs.lastTimestamp;
                                long requestedFrames = opti.opti.RequestFrames(suggestedTimeForSync, lastOptiC3UnixTimestamp, Settings.PreImpulseRecordTime);

                                Logging.Log($"Requested {requestedFrames} frames.");
                                DebugLog.Write($"StartRecording: suggestedTimeForSync: {suggestedTimeForSync.ToString(Precision.GiveBack, true, RoundingMode.NoRounding)}, requestedFrames: {requestedFrames}");
                            }
                        }
                    }
                }
            }

            // IsRecording is set only after the marker work is done, and RecordStateChanged fires
            // last so listeners see the final state.
            IsRecording = true;

            CurrentRecordMarker = currentRecordMarker;
            OnRecordStateChanged();
        }

        /// <summary>
        /// Does not stop right away: it moves the end time to PostImpulseRecordTime from now, and
        /// OnFrameCaptured calls StopRecord for the first frame stamped later than that, so the
        /// stop depends on frames still arriving. Any earlier end is overwritten, including an open
        /// one.
        /// </summary>
        public void StopRecordAfterPostImpulseTimeout()
        {
            CurrentRecordingEndTime = Clock.CurrentTime.Add(Settings.PostImpulseRecordTime);
        }

        /// <summary>
        /// Clears all recording state regardless of which reason started it, so either stop path,
        /// the Flanke edge in TO_RecordImpulseReceived or a frame past the end time, ends the whole
        /// recording.
        /// </summary>
        public void StopRecord(string description = null)
        {
            if (!Settings.ShowLivePreviewDuringRecording)
            {
                foreach (CameraCaptureSettings camera in Settings.Cameras)
                {
                    camera.GenerateBitmapSource = true;
                }
            }

            IsRecording = false;

            CurrentRecordingStartTime = null;

            CurrentRecordingEndTime = null;      // clear the time when the record has to stop

            CurrentRecordMarker = null;

            // The end is written to the last record marker in the competition list, using the
            // clock at the moment of the stop; with an empty list only the save happens.
            RecordMarker lastRecordMarker = Competition.RecordMarker.LastOrDefault();
            if (lastRecordMarker != null)
            {
                lastRecordMarker.End = Clock.CurrentTime;
            }
            Competition.Save();

            // Every OptiC3 camera with a configured manual preview interval gets that interval set
            // again after the recording.
            foreach (CameraCapture camera in Cameras)
            {
                if (camera is DaldemexOptiC3Camera)
                {
                    DaldemexOptiC3Camera opti = camera as DaldemexOptiC3Camera;
                    if (opti.Settings.Settings.ManualPreviewImageInterval.HasValue)
                    {
                        Logging.Log($"Setting preview interval back to custom value: {opti.Settings.Settings.ManualPreviewImageInterval.Value}ms");
                        opti.opti.SetPreviewInterval(opti.Settings.Settings.ManualPreviewImageInterval.Value);
                    }
                }
            }

            OnRecordStateChanged();
        }

        #endregion Record ############################################################################################################

        #region Video Frame Processing ############################################################################################################

        /// <summary>
        /// Set by the first OptiC3 frame that arrives in the Idle sync state and never cleared, so
        /// SyncNow is issued once per manager instance.
        /// </summary>
        private bool IsApplicationSynchronized;
        private int lastSequenceNr = 0;
        /// <summary>
        /// A new frame is being captured by a camera
        /// </summary>
        /// <param name="sender">the camera that captured the new image</param>
        /// <param name="e">information on the new image</param>
        private void OnFrameCaptured(object sender, FrameCapturedEventArgs e)
        {
            // A sender that is not in Cameras gets index -1 from IndexOf, and that value goes into
            // CameraIndex and the filename lookup.
            CameraCapture s = sender as CameraCapture;
            int sourceIndex = Cameras.IndexOf(s);
            // Marks frames whose camera timestamp is used as is; only OptiC3 frames in the
            // SyncAndReadTime or ReadTime state with a timestamp qualify, and every other frame is
            // timed from its receive time.
            bool ts_valid = false;
            if (s is DaldemexOptiC3Camera)
            {
                DaldemexOptiC3Camera os = s as DaldemexOptiC3Camera;
                lastOptiC3UnixTimestamp = e.OptiC3UnixTimestamp;
                lastSequenceNr = e.SequenceNr;

                // The camera's sync state decides which side leads the clock: Idle pushes the
                // application time to the camera, ReadTime pulls the camera time into the
                // application, and SyncAndReadTime uses the frame timestamp without touching the
                // clock.
                switch (os.opti.Timing.SyncState)
                {
                    case SyncStates.Idle:
                        // the camera is not yet synced, sync it to the application time once
                        if (!IsApplicationSynchronized)
                        {
                            IsApplicationSynchronized = true;

                            // sync cameras to current time
                            os.opti.Timing.SyncNow(Clock.CurrentTime);

                            // After SyncNow this sets SyncToNextImpulse to true; the next SyncTo
                            // call from any source clears it again, because SyncTo checks the same
                            // setting.
                            if (Settings.OnlySyncToFirstImpulseAfterStartup)
                            {
                                SyncToNextImpulse = true; // sync issued automatically
                            }
                        }

                        break;

                    // OPTIC3 already syncing (Camera synced itself already)
                    case SyncStates.SyncAndReadTime:
                        if (e.Timestamp != null)
                        {
                            ts_valid = true;
                        }
                        break;

                    // OPTIC3 was already synced, but not in this session
                    case SyncStates.ReadTime:
                        // sync from Cam
                        if (e.Timestamp != null)
                        {
                            ts_valid = true;

                            System.DateTime now = DateTime.Now;

                            // Wall-clock throttle: the application clock is reset from camera
                            // timestamps at most once every five seconds, no matter how many
                            // frames arrive; at 25 frames per second about one frame in 125 causes
                            // a SyncTo.
                            if (now.Subtract(lastTimeSynced).TotalSeconds > 5)
                            {
                                lastTimeSynced = now;
                                SyncTo(e.Timestamp, "from camera timestamp " + e.Timestamp.ToString());
                            }
                        }
                        break;
                }
            }

            // The motion check runs before the frame is classified, so a frame that triggers a
            // recording can already go into it. Every frame above the camera's trigger level calls
            // StartRecord again and creates another MotionDetected marker.
            CheckMotionDetection(s, e);

            RecordableFrame newFrame = new RecordableFrame();
            newFrame.SequenceNr = e.SequenceNr;
            newFrame.CameraIndex = sourceIndex;
            newFrame.Bytes = e.Bytes;
            newFrame.Bitmap = e.Bitmap;
            // Without a receive time the current clock is used. FrameTimeOffset shifts only frames
            // without a valid camera timestamp, and OriginalTimestamp keeps the unshifted value;
            // for example, received at 12:00:05.000 with a 40 ms offset gives a Timestamp of
            // 12:00:05.040.
            newFrame.OriginalTimestamp = e.TimeReceived ?? Clock.CurrentTime;
            newFrame.Timestamp = ts_valid ? e.Timestamp : newFrame.OriginalTimestamp + Settings.FrameTimeOffset;
            // The filename is computed from the whole frame after its timestamps, camera index and
            // data have been filled in.
            newFrame.DestinationFilename = Competition.GetCameraFilename(sourceIndex, newFrame);

            bool recordingNow = false;
            // Frames with a valid camera timestamp are checked only against the end time, so they
            // go into the recording even when stamped before the recording start. Receive-timed
            // frames must lie between start and end, and a null bound leaves that side open.
            if (ts_valid)
            {
                recordingNow = IsRecording && (CurrentRecordingEndTime == null || newFrame.Timestamp <= CurrentRecordingEndTime);
            }
            else
            {
                recordingNow =
                    IsRecording &&
                       (CurrentRecordingStartTime == null || newFrame.Timestamp >= CurrentRecordingStartTime) &&
                       (CurrentRecordingEndTime == null || newFrame.Timestamp <= CurrentRecordingEndTime);
            }

            // Frames outside a recording go to the buffer, which StartRecord empties into the
            // recording on a timing start and LoadCompetition discards.
            if (recordingNow)
            {
                FrameRecord.AddRecord(newFrame);
            }
            else
            {
                FrameBuffer.Add(newFrame);
            }

            // The stop test uses the frame's own timestamp, so the frame that crosses the end has
            // already gone to the buffer rather than the recording. Example: with an end of
            // 12:00:08.000, a frame at 12:00:08.040 is buffered and then StopRecord runs.
            if (CurrentRecordingEndTime != null && newFrame.Timestamp > CurrentRecordingEndTime)
            {
                StopRecord(null);
            }
        }

        private void CheckMotionDetection(CameraCapture camera, FrameCapturedEventArgs newFrame)
        {
            // Strictly greater: a motion level equal to the trigger level does not start a
            // recording.
            if (newFrame.MotionLevel > camera.BaseSettings.MotionDetectionTriggerLevel)
            {
                StartRecord(RecordMarker.RecordReasons.MotionDetected);
            }
        }

        public event EventHandler<RecordStateChangedEventArgs> RecordStateChanged;

        private void OnRecordStateChanged()
        {
            // Copying the delegate to a local keeps the null test and the call on the same
            // invocation list even if a handler unsubscribes in between; listeners receive
            // IsRecording as it stands at the moment of the call.
            EventHandler<RecordStateChangedEventArgs> handler = this.RecordStateChanged;
            if (handler != null)
            {
                handler(this, new RecordStateChangedEventArgs(this.IsRecording));
            }
        }

        #endregion Video Frame Processing ############################################################################################################

        #region Config/Runtime Signaling ############################################################################################################

        /// <summary>
        /// Occurs when the value of a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the System.ComponentModel.INotifyPropertyChanged.PropertyChanged event.
        /// </summary>
        /// <param name="info">The name of the property that changed.</param>
        private void RaisePropertyChanged(string info)
        {
            // Raised synchronously on the calling thread; nothing here marshals it to the
            // dispatcher.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #endregion Config/Runtime Signaling ############################################################################################################

        #region Competition ############################################################################################################

        private void InitializeCompetition()
        {
            // build a string from the current datetime
            string competitionName = null;
            // The last competition is reopened when its file still exists; otherwise a new
            // competition named after the current local time is created under CompetitionLocation.
            if (!String.IsNullOrEmpty(Settings.LastLoadedCompetition))
            {
                if (File.Exists(Settings.LastLoadedCompetition))
                {
                    LoadCompetition(Settings.LastLoadedCompetition);
                    return;
                }
            }

            competitionName = String.Format("{0:yyyy-MM-dd-HHmmss}", DateTime.Now);

            // If the first name pattern yields any character that is invalid in file names, the
            // second pattern with underscores and hyphens is used instead; the loop stops at the
            // first invalid character found.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                if (competitionName.Contains(c))
                {
                    competitionName = String.Format("{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);
                    break;
                }
            }

            CreateNewCompetition(competitionName);
        }

        public void CreateNewCompetition(string competitionName)
        {
            // The directory is named after the competition and holds a file of the same name with
            // the .idc extension; an existing directory is reused.
            string competitionDirectory = Path.Combine(Settings.CompetitionLocation, competitionName);

            if (!Directory.Exists(competitionDirectory))
            {
                Directory.CreateDirectory(competitionDirectory);
            }

            string competitionFilename = Path.Combine(competitionDirectory, competitionName + ".idc");

            // The competition at that path goes through LoadCompetition, and Save then writes it
            // out.
            LoadCompetition(competitionFilename);

            Competition.Save();
        }

        public void LoadCompetition(string filename)
        {
            // Taken before anything changes so that a failed load can fall back to it.
            string previousCompetition = Settings.LastLoadedCompetition;

            // The current competition is saved and closed before the new one is loaded, even if
            // that load later fails.
            if (Competition != null)
            {
                Competition.Save();
                Competition.Close();
            }

            // Buffered frames are discarded when the competition changes; this needs FrameBuffer
            // to exist, which the constructor ensures by running Initialize first.
            FrameBuffer.RemoveAll();

            try
            {
                // load from file
                Competition newCompetition = XMLSettings.LoadFromFile<Competition>(filename);

                // A load error recorded by XMLSettings only shows a message; loading continues
                // with whatever object LoadFromFile returned.
                if (XMLSettings.ExceptionOnLoadFromFile != null)
                {
                    System.Windows.MessageBox.Show(Strings.ErrorLoadingCompetition, Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // open the directory that stores the information on the competition
                // we don't need to check as it is created anyhow if not yet existing
                newCompetition.OpenOrCreate(this);

                // store original file name, so that we can load on startup
                Settings.LastLoadedCompetition = filename;

                // Competition is replaced only after OpenOrCreate has returned and the path has
                // been stored as LastLoadedCompetition.
                Competition = newCompetition;

                RaisePropertyChanged("Competition");
            }
            catch (Exception e)
            {
                // something was wrong, create new file instead
                MessageBox.Show($"Failed to load competition: {e.Message}", Strings.Error, MessageBoxButton.OK, MessageBoxImage.Error);

                // Example: previous a.idc and a failed b.idc lead to reloading a.idc. If a.idc
                // then fails too, LastLoadedCompetition still names a.idc, so the nested call sees
                // previous equal to filename and creates a new timestamped competition instead of
                // looping.
                if (!String.IsNullOrEmpty(previousCompetition) && previousCompetition != filename)
                {
                    LoadCompetition(previousCompetition);
                }
                else
                {
                    CreateNewCompetition(String.Format("Competition-{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now));
                }
            }
        }

        #endregion Competition ############################################################################################################

        #region Communication ############################################################################################################

        private void InitializeCommunication()
        {
            // Packets from the command port arrive as objects and are dispatched by runtime type
            // in the ObjectReceived handler.
            CommunicationPort = new evdaro.Communication.Communication(synchronizer, Settings.CommunicationPort);
            CommunicationPort.ObjectReceived += new EventHandler<ObjectReceivedEventArgs>(CommunicationPort_ObjectReceived);
        }

        private void CommunicationPort_ObjectReceived(object sender, ObjectReceivedEventArgs e)
        {
            // Each packet type goes to exactly one handler; objects of any other type are ignored
            // without a log entry.
            if (e.Object is Sync)
            {
                Sync_Received(e.Object as Sync);
            }
            else if (e.Object is RequestFrame)
            {
                RequestFrame_Received(e.Object as RequestFrame);
            }
            else if (e.Object is SeekTimestamp)
            {
                SeekTimestamp_Received(e.Object as SeekTimestamp);
            }
            else if (e.Object is SeekBib)
            {
                SeekBib_Received(e.Object as SeekBib);
            }
            else if (e.Object is SeekFrame)
            {
                SeekFrame_Received(e.Object as SeekFrame);
            }
            else if (e.Object is SetMarker)
            {
                SetMarker_Received(e.Object as SetMarker);
            }
            else if (e.Object is StartRecording)
            {
                StartRecording_Received(e.Object as StartRecording);
            }
            else if (e.Object is StopRecording)
            {
                StopRecording_Received(e.Object as StopRecording);
            }
            else if (e.Object is StartAutomaticRecording)
            {
                StartAutomaticRecording_Received(e.Object as StartAutomaticRecording);
            }
            else if (e.Object is ResetZoom)
            {
                ResetZoom_Received(e.Object as ResetZoom);
            }
            else if (e.Object is SetZoom)
            {
                SetZoom_Received(e.Object as SetZoom);
            }
            else if (e.Object is MoveVisibleCameraDisplay)
            {
                MoveVisibleCameraDisplay_Received(e.Object as MoveVisibleCameraDisplay);
            }
        }

        #endregion Communication ############################################################################################################

        #region DaldemexOutputPort ############################################################################################################

        private void InitializeDaldemexOutput()
        {
            // && binds tighter than ||, so the block runs for a UdpSender layer with
            // TcpClientSettings.RemotePort 1111 or for a TcpServer layer with
            // TcpServerSettings.LocalPort 4445. Both cases rewrite the settings to a TCP server on
            // local port 4448 and switch on forwarding of timing lines and evaluation output,
            // before the port is constructed from those settings.
            if (Settings.TimingOutputPort.Layer == evdaro.Communication.CommunicationSettings.enumLayer.UdpSender &&
                Settings.TimingOutputPort.TcpClientSettings.RemotePort == 1111 ||
                Settings.TimingOutputPort.Layer == evdaro.Communication.CommunicationSettings.enumLayer.TcpServer &&
                Settings.TimingOutputPort.TcpServerSettings.LocalPort == 4445
                )
            {
                Settings.TimingOutputPort.TcpServerSettings.LocalPort = 4448;
                Settings.TimingOutputPort.Layer = CommunicationSettings.enumLayer.TcpServer;

                Settings.ForwardTimingLinesToTimingOutputPort = true;
                Settings.SendOutEvaluationToTimingOutputPort = true;

            }
            // Lines received on the output port are parsed as text commands by
            // TimingPort_LineReceived.
            DaldemexOutputPort = new evdaro.Communication.Communication(synchronizer, Settings.TimingOutputPort);
            DaldemexOutputPort.LineReceived += new EventHandler<LineReceivedEventArgs>(DaldemexOutputPort_LineReceived);
        }

        private void DaldemexOutputPort_LineReceived(object sender, LineReceivedEventArgs e)
        {
            TimingPort_LineReceived(e.Line);
        }

        /// <summary>
        /// Processes the command that is received as a line over the network socket
        /// 
        /// Seek bib output:
        /// 
        /// SEARCHBIB^340^OCT
        /// SEARCHBIB^340
        /// </summary>
        /// <param name="line">Line that is sent to the port</param>
        internal void TimingPort_LineReceived(string line)
        {
            // Fields are split on '^' with empty fields kept. SEARCHBIB^340^OCT gives Bib 340 and
            // Channel OCT, while SEARCHBIB^340 gives an empty channel, which matches any channel
            // in SeekBib_Received. Unknown commands and lines with a single field do nothing.
            string[] parameter = line.Split(new string[] { "^" }, StringSplitOptions.None);
            switch (parameter[0])
            {
                case "SEARCHBIB":
                    {
                        if (parameter.Length < 2)
                            break;

                        SeekBib seekBib = new SeekBib()
                        {
                            Bib = parameter[1],
                            Channel = parameter.Length >= 3 ? parameter[2] : "",
                        };
                        SeekBib_Received(seekBib);
                    }
                    break;

                case "SEARCHTIME":
                    {
                        if (parameter.Length < 2)
                            break;

                        // The second field is parsed by the Time constructor with true as its
                        // second argument; the optional third field becomes the channel that
                        // SeekTimestamp_Received checks against the record channel setting.
                        SeekTimestamp seekTimestamp = new SeekTimestamp()
                        {
                            Timestamp = new Time(parameter[1], true),
                            Channel = parameter.Length >= 3 ? parameter[2] : "",
                        };
                        SeekTimestamp_Received(seekTimestamp);
                    }
                    break;
            }
        }

        private void StartAutomaticRecording_Received(StartAutomaticRecording sync)
        {
            // OptiImpulse is a timing start other than OptiManual, so the recording gets an end
            // PostImpulseRecordTime after now and the buffered frames are pulled in.
            StartRecord(RecordMarker.RecordReasons.OptiImpulse);
        }

        private void StopRecording_Received(StopRecording sr)
        {
            // The stop packet only schedules the end; frames are still recorded for
            // PostImpulseRecordTime.
            StopRecordAfterPostImpulseTimeout();
        }

        private void StartRecording_Received(StartRecording sr)
        {
            // A positive timestamp first resets the clock, so the times StartRecord computes next
            // use the synced clock. OptiManual leaves the end open until a StopRecording packet
            // arrives.
            if (sr.Timestamp != null && sr.Timestamp.Value > 0)
                SyncTo(sr.Timestamp, "StartRecording");

            StartRecord(RecordMarker.RecordReasons.OptiManual);
        }

        #endregion DaldemexOutputPort ############################################################################################################

        #region Sync ############################################################################################################
        private void SetMarker_Received(SetMarker sync)
        {
            // Handled the same way as an evaluation marker from timing: add, save, then refresh
            // the displayed frames.
            Competition.AddEvaluationMarker(sync.Marker);
            Competition.Save();

            UpdateCurrentFrame();
        }

        private void SeekTimestamp_Received(SeekTimestamp sync)
        {
            // An empty channel matches everything; otherwise the channel must be contained in the
            // timing record channel setting.
            if (String.IsNullOrEmpty(sync.Channel) || Settings.Timing.RecordChannel.Contains(sync.Channel))
                Competition.GoToNextFrame(sync.Timestamp);
        }

        private void SeekFrame_Received(SeekFrame sync)
        {
            if (sync.GoToNextFrame)
            {
                // Passes false here, while keyboard navigation in ProcessKeyboard passes true;
                // what that flag changes is decided inside Competition.
                Competition.GoToNextFrame(false);
            }
            else
            {
                Competition.GoToPreviousFrame(false);
            }
        }

        private void SeekBib_Received(SeekBib sync)
        {
            if (String.IsNullOrEmpty(sync.Channel) || Settings.Timing.EvaluationMarkerChannel.Contains(sync.Channel))
                Competition.GoToNextEvaluationMarker(sync.Bib);
        }

        private void RequestFrame_Received(RequestFrame sync)
        {
            Frame frame = new Frame();
            // Without a selected frame marker an empty Frame is sent.
            if (Competition.SelectedFrameMarker != null)
            {
                // take current one
                frame.Timestamp = Competition.SelectedFrameMarker.Timestamp;
                // The image comes from the database bytes or from the marker's file, depending on
                // UsesDatabaseForImages.
                frame.Bitmap = Competition.UsesDatabaseForImages
                    ? new Bitmap(new MemoryStream(Competition.GetDatabaseFrame(Competition.SelectedFrameMarker).Bytes))
                    : new Bitmap(Competition.SelectedFrameMarker.Filename);
            }
            CommunicationPort.Send(frame);
            // The bitmap is disposed right after Send returns; the null-conditional covers the
            // empty frame.
            frame.Bitmap?.Dispose();
        }

        private void Sync_Received(Sync sync)
        {
            // A Sync packet from the server sets the application clock directly.
            SyncTo(sync.CurrentTime, "Server");
        }

        #endregion Sync ############################################################################################################

        #region TimeMarker ############################################################################################################

        internal void Timing_EvaluationMarkerImpulseReceived(EvaluationMarker marker)
        {
            // The marker is added and saved first, then UpdateCurrentFrame makes the selected
            // frames raise their Filename notifications.
            Competition.AddEvaluationMarker(marker);
            Competition.Save();

            UpdateCurrentFrame();
        }

        public void AddRecordDevice(EvaluationMarker marker)
        {
            Timing_EvaluationMarkerImpulseReceived(marker);
        }

        public void UpdateCurrentFrame()
        {
            FrameMarker[] frameMarker = this.Competition.SelectedCameraFrameMarkers;
            foreach (FrameMarker eachSelectedCameraFrameMarker in frameMarker)
            {
                if (eachSelectedCameraFrameMarker != null)
                {
                    // Raising Filename change notifications makes bound views read the image path
                    // again; the markers themselves are not modified.
                    eachSelectedCameraFrameMarker.OnPropertyChanged("Filename");
                }
            }
        }


        /// <summary>
        /// Raised every time this CameraManager synchronizes its clock
        /// </summary>
        public event EventHandler Synchronized;

        public void UpdateCurrentTime(Time time, string reason)
        {
            SyncTo(time, reason);
        }

        internal void SyncTo(Time dt, string reason = null)
        {
            // Every clock change goes through here: with OnlySyncToFirstImpulseAfterStartup the
            // SyncToNextImpulse flag is cleared first, whatever the source. After Clock.Set the
            // change is logged with its reason and Synchronized is raised.
            if (Settings.OnlySyncToFirstImpulseAfterStartup)
            {
                // we don't sync anymore
                SyncToNextImpulse = false;
            }

            Clock.Set(dt);

            this.Logging.Log(LogTypes.Acquisition, "SyncTo " + dt.ToString() + (reason != null ? " [based on " + reason + "]" : ""));

            Events.OnEvent(Synchronized, this, null);
        }

        #endregion TimeMarker ############################################################################################################

        #region Communication ############################################################################################################

        public event Events.GenericEventHandler PacketReceived;

        private void MoveVisibleCameraDisplay_Received(MoveVisibleCameraDisplay moveVisibleCameraDisplay)
        {
            // Display and zoom packets are not acted on here; they are forwarded unchanged through
            // PacketReceived to its subscribers.
            Events.OnEvent(PacketReceived, this, moveVisibleCameraDisplay);
        }

        private void SetZoom_Received(SetZoom setZoom)
        {
            Events.OnEvent(PacketReceived, this, setZoom);
        }

        private void ResetZoom_Received(ResetZoom resetZoom)
        {
            Events.OnEvent(PacketReceived, this, resetZoom);
        }

        #endregion Communication ############################################################################################################

        #region Key Handler ############################################################################################################

        public KeyboardMeanings GetKeyboardMeaning(KeyEventArgs e)
        {
            // Passes SystemKey along so F10, which WPF reports as Key.System, can still be
            // recognised.
            return GetKeyboardMeaning(e.Key, e.SystemKey);
        }

        /// <summary>
        /// Is used to get easy access to the key handling used by the application. Also, from outside
        /// modules that add/use keys could access these functions
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public KeyboardMeanings GetKeyboardMeaning(Key key, Key systemKey)
        {
            // Checks run top to bottom and the first match wins, so order settles overlaps:
            // Ctrl+NumPad0 returns ResetZoom while NumPad0 alone returns
            // ToggleAutomaticShowLastRecording, and Ctrl+Add returns ZoomIn while Add alone
            // returns AddEvaluationMarker. Only the left Ctrl key is checked.
            if (key == Key.F1)
                return KeyboardMeanings.Help;

            // record
            if (key == Key.F8 || key == Key.Divide || (Settings.UseSpaceKeyForRecord && key == Key.Space))
                return KeyboardMeanings.Record;

            if (key == Key.F10 || (key == Key.System && systemKey == Key.F10))
                return KeyboardMeanings.StartRecord;

            if (key == Key.F11)
                return KeyboardMeanings.StopRecord;

            if (key == Key.F7)  // Zielschranken Erfassung, start capture impulse record
                return KeyboardMeanings.ImpulseRecord;

            // zoom
            if ((key == Key.Add || key == Key.OemPlus) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.ZoomIn;

            if ((key == Key.Subtract || key == Key.OemMinus) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.ZoomOut;

            if ((key == Key.D0 || key == Key.NumPad0 || key == Key.D1 || key == Key.NumPad1) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.ResetZoom;

            if ((key == Key.D2 || key == Key.NumPad2) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.Zoom2;

            if ((key == Key.D3 || key == Key.NumPad3) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.Zoom3;

            if ((key == Key.D4 || key == Key.NumPad4) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.Zoom4;

            if ((key == Key.D5 || key == Key.NumPad5) && Keyboard.IsKeyDown(Key.LeftCtrl))
                return KeyboardMeanings.Zoom5;

            // Space reaches this check only when UseSpaceKeyForRecord is off; with it on, the
            // earlier check already returned Record.
            if ((!Settings.UseSpaceKeyForRecord && key == Key.Space) || key == Key.NumPad0)
                return KeyboardMeanings.ToggleAutomaticShowLastRecording;

            if (key == Key.Decimal)
                return KeyboardMeanings.ToggleJumpToNextRecordingOnly;

            if (key == Key.F12 || key == Key.Multiply || key == Key.Oem2)
                return KeyboardMeanings.GainFocus;

            // Direction keys are mirrored by arrival direction: arriving from the left, left-side
            // keys go back and right-side keys go forward, and the reverse applies arriving from
            // the right. If ArrivalDirection is neither value, these letter and numpad keys map to
            // nothing.
            bool arrivalFromLeft = Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromLeft;
            bool arrivalFromRight = Settings.ArrivalDirection == Settings.ArrivalDirections.ArrivalFromRight;

            // frames also identified as cursor left/right or vim style
            bool leftFrameKey = key == Key.Left || key == Key.G || key == Key.NumPad4;
            bool rightFrameKey = key == Key.Right || key == Key.J || key == Key.NumPad6;

            if ((leftFrameKey && arrivalFromLeft) || (rightFrameKey && arrivalFromRight))
                return KeyboardMeanings.PreviousFrame;

            if ((leftFrameKey && arrivalFromRight) || (rightFrameKey && arrivalFromLeft))
                return KeyboardMeanings.NextFrame;

            if (key == Key.H || key == Key.NumPad5)
                return KeyboardMeanings.LastFrame;

            // markers also identified as page up/down or vim style
            bool leftRecordMarkerKey = key == Key.T || key == Key.NumPad7;
            bool rightRecordMarkerKey = key == Key.U || key == Key.NumPad9;

            // Page Down (Key.Next) always means previous and Page Up (Key.Prior) next record
            // marker, independent of arrival direction.
            if (key == Key.Next || (leftRecordMarkerKey && arrivalFromLeft) || (rightRecordMarkerKey && arrivalFromRight))
                return KeyboardMeanings.PreviousRecordMarker;

            if (key == Key.Prior || (leftRecordMarkerKey && arrivalFromRight) || (rightRecordMarkerKey && arrivalFromLeft))
                return KeyboardMeanings.NextRecordMarker;

            if (key == Key.Z || key == Key.NumPad8)
                return KeyboardMeanings.LastRecordMarker;

            bool leftEvaluationMarkerKey = key == Key.B || key == Key.NumPad1;
            bool rightEvaluationMarkerKey = key == Key.M || key == Key.NumPad3;

            // Down and Up are unconditional; only B/M and NumPad1/NumPad3 follow the arrival
            // direction, and NumPad1 and NumPad3 reach this check only without Ctrl.
            if (key == Key.Down || (leftEvaluationMarkerKey && arrivalFromLeft) || (rightEvaluationMarkerKey && arrivalFromRight))
                return KeyboardMeanings.PreviousEvaluationMarker;

            if (key == Key.Up || (leftEvaluationMarkerKey && arrivalFromRight) || (rightEvaluationMarkerKey && arrivalFromLeft))
                return KeyboardMeanings.NextEvaluationMarker;

            if (key == Key.N || key == Key.NumPad2)
                return KeyboardMeanings.LastEvaluationMarker;

            // Reached only without Ctrl, because the zoom check above already returned for
            // Ctrl+Add and Ctrl+OemPlus.
            if (key == Key.Add || key == Key.OemPlus)
                return KeyboardMeanings.AddEvaluationMarker;

            if (key == Key.Delete)
                return KeyboardMeanings.FadeOutPassings;

            if (key == Key.Pause)
                return KeyboardMeanings.ToggleAllowRecording;

            if (key == Key.P)
                return KeyboardMeanings.PlayPause;

            return KeyboardMeanings.None;
        }

        /// <summary>
        /// Processes a client side keyboard meaning for this competition. This is normally user input (frame scroll, set bib time, etc.), but also
        /// should contain all other possible settings
        /// </summary>
        /// <param name="keyboardMeaning"></param>
        /// <returns></returns>
        public bool ProcessKeyboard(KeyboardMeanings keyboardMeaning)
        {
            // Returns true when the meaning was handled here and false otherwise. Help,
            // StartRecord, StopRecord, GainFocus, the zoom values, AddEvaluationMarker,
            // ToggleAllowRecording, PlayPause and None all return false and are left to the
            // caller. FirstFrame, FirstRecordMarker and FirstEvaluationMarker are handled even
            // though GetKeyboardMeaning never returns them.
            switch (keyboardMeaning)
            {
                case KeyboardMeanings.FirstFrame:
                    Competition.GoToFirstFrame();
                    break;

                case KeyboardMeanings.PreviousFrame:
                    Competition.GoToPreviousFrame(true);
                    break;

                case KeyboardMeanings.NextFrame:
                    Competition.GoToNextFrame(true);
                    break;

                case KeyboardMeanings.LastFrame:
                    Competition.GoToLastFrame();
                    break;

                case KeyboardMeanings.FirstRecordMarker:
                    Competition.GoToFirstRecordMarker();
                    break;

                case KeyboardMeanings.PreviousRecordMarker:
                    Competition.GoToPreviousRecordMarker();
                    break;

                case KeyboardMeanings.NextRecordMarker:
                    Competition.GoToNextRecordMarker();
                    break;

                case KeyboardMeanings.LastRecordMarker:
                    Competition.GoToLastRecordMarker();
                    break;

                case KeyboardMeanings.FirstEvaluationMarker:
                    Competition.GoToFirstEvaluationMarker();
                    break;

                case KeyboardMeanings.PreviousEvaluationMarker:
                    Competition.GoToPreviousEvaluationMarker();
                    break;

                case KeyboardMeanings.NextEvaluationMarker:
                    Competition.GoToNextEvaluationMarker();
                    break;

                case KeyboardMeanings.LastEvaluationMarker:
                    Competition.GoToLastEvaluationMarker();
                    break;

                case KeyboardMeanings.ToggleAutomaticShowLastRecording:
                    // The toggles only flip settings flags; StartRecord reads them when it decides
                    // whether to jump to a new marker.
                    Settings.ShowLastRecordingAutomatically = !Settings.ShowLastRecordingAutomatically;
                    break;

                case KeyboardMeanings.ToggleJumpToNextRecordingOnly:
                    Settings.ShowNextRecordingOnly = !Settings.ShowNextRecordingOnly;
                    break;

                case KeyboardMeanings.Record:
                    // A Manual start while already recording creates no marker, and then
                    // takeMemoryFrames moves no buffered frames either, because that step needs a
                    // marker.
                    this.StartRecord(RecordMarker.RecordReasons.Manual, null, takeMemoryFrames: Settings.TakeMemoryFramesWhenManuallyRecording);
                    break;

                case KeyboardMeanings.ImpulseRecord: // Zielschranken Erfassung, start capture impulse record
                    // Builds channel arguments with the current clock and channel Record, so this
                    // key acts like a timing impulse: a new marker, an end PostImpulseRecordTime
                    // after now and the buffered frames pulled in.
                    this.StartRecord(RecordMarker.RecordReasons.Impulse, new ChannelEventArgs() { Bib = "", Time = Clock.CurrentTime, Channel = "Record" });
                    break;

                // Sends a text command through the timing port, cast to MultipleCommunication,
                // carrying the configured evaluation marker channel.
                case KeyboardMeanings.FadeOutPassings:
                    (Timing.TimingPort as MultipleCommunication).SendEncapsulated("ELAPS;" + Timing.Settings.EvaluationMarkerChannel);
                    break;
                default:
                    // user pressed an unknown key, or the command was not handled
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Some values, such as ZoomIn or GainFocus, are produced by GetKeyboardMeaning but not
        /// handled by ProcessKeyboard, and three of the First values are handled there but never
        /// produced.
        /// </summary>
        public enum KeyboardMeanings
        {
            None,
            Help,
            FirstFrame,
            PreviousFrame,
            NextFrame,
            LastFrame,
            FirstRecordMarker,
            PreviousRecordMarker,
            NextRecordMarker,
            LastRecordMarker,
            FirstEvaluationMarker,
            PreviousEvaluationMarker,
            NextEvaluationMarker,
            LastEvaluationMarker,
            ToggleAutomaticShowLastRecording,
            ToggleJumpToNextRecordingOnly,
            Record,
            StartRecord,
            StopRecord,
            GainFocus,
            ZoomIn,
            ZoomOut,
            ResetZoom,
            Zoom2,
            Zoom3,
            Zoom4,
            Zoom5,
            AddEvaluationMarker,
            FadeOutPassings,
            ToggleAllowRecording,
            PlayPause,
            ImpulseRecord
        }

        #endregion Key Handler ############################################################################################################
    }
}
