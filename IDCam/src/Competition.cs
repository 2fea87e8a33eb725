/*
 * Loads one competition's recorded camera frames and timing markers and keeps one selection in
 * step across several time-sorted marker lists. OpenOrCreate must run first. It releases any
 * per-camera databases that are still open and picks the storage mode: LiteDB files per camera
 * when the Camera0 folder is missing, JPEG folders otherwise. It then opens the stores and
 * rebuilds Frames and the merged Timeline through InitLists. Every list is kept in ascending
 * timestamp order by scanning from its end before inserting, and each marker also enters Timeline
 * through AddMarker. Setting any selected-marker property picks the latest earlier marker of the
 * other kinds, recomputes the per-camera frames and raises change notifications.
 */
using evdaro.Competition;
using evdaro.Settings;
using evdaro.Timing.Usb;
using IDCam.Library;
using LiteDB;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using evdaro.CameraCapture;
using evdaro.Timing;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace IDCam
{
    /// <summary>
    /// Members marked XmlIgnore are rebuilt at runtime by OpenOrCreate. Public read-write members
    /// without the attribute, such as the record and evaluation marker lists, the storage flag and
    /// the timing values, are left to XML serialization.
    /// </summary>
    [Serializable]
    public class Competition : XMLSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned at the end of OpenOrCreate, so it refers to the competition opened most
        /// recently.
        /// </summary>
        public static Competition CurrentCompetition;

        /// <summary>
        /// Set by OpenOrCreate. It supplies the camera list, the recording settings, the dispatcher
        /// and logging that frame handling relies on.
        /// </summary>
        [XmlIgnore]
        internal CameraManager cameraManager;
        /// <summary>
        /// The three arrays run in parallel and are indexed by camera index. They stay empty in
        /// folder mode and until OpenOrCreate fills them in database mode.
        /// </summary>
        internal LiteDatabase[] cameraDatabases = new LiteDatabase[] { };
        internal ILiteCollection<DatabaseFrame>[] bytesCollections = new ILiteCollection<DatabaseFrame>[] { };
        internal ILiteCollection<ReducedDatabaseFrame>[] metadataCollections = new ILiteCollection<ReducedDatabaseFrame>[] { };

        [XmlIgnore]
        public string CompetitionPath { get; set; }

        [XmlIgnore]
        public ObservableCollection<Marker> Timeline { get; set; }

        /// <summary>
        /// Decided in OpenOrCreate, not by callers: it is true exactly when the Camera0 folder does
        /// not exist at open time.
        /// </summary>
        public bool UsesDatabaseForImages { get; set; }

        /// <summary>
        /// Holds a wrapper for each frame from the first photo-finish camera. Each new wrapper goes
        /// to the front of the list, wherever its frame landed in Frames, so the order follows
        /// arrival, not timestamps.
        /// </summary>
        [XmlIgnore]
        public List<PhotofinishFrame> PhotofinishFrames { get; set; } = new List<PhotofinishFrame>();

        /// <summary>
        /// Creates the lists empty so bindings and deserialization have collections to work with
        /// before OpenOrCreate runs.
        /// </summary>
        public Competition()
        {
            Timeline = new ObservableCollection<Marker>();
            Frames = new ObservableCollection<FrameMarker>();
            EvaluationMarker = new ObservableCollection<EvaluationMarker>();
            RecordMarker = new ObservableCollection<RecordMarker>();
        }

        public void OpenOrCreate(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;

            // CLEAR EXISTING DATABASES
            if (cameraDatabases.Length > 0)
            {
                // Releases the files held by a previous open before they are opened again under
                // the same names below.
                foreach (var db in cameraDatabases)
                {
                    db.Dispose();
                }

                cameraDatabases = new LiteDatabase[] { };
                bytesCollections = new ILiteCollection<DatabaseFrame>[] { };
                metadataCollections = new ILiteCollection<ReducedDatabaseFrame>[] { };
            }

            // SET COMPETITION PATH
            CompetitionPath = Path.GetDirectoryName(SettingsFilename);

            // CHECK CURRENT STORAGE TYPE
            UsesDatabaseForImages = !Directory.Exists(MainCameraPath);

            // COUNT CAMERAS
            var expectedCameraAmount = cameraManager.Settings.Cameras.Length;
            var existingCameraAmount = 0;

            if (UsesDatabaseForImages)
            {
                // Journal and log files match the same pattern but are not camera databases, so
                // they are excluded from the count.
                existingCameraAmount = Directory.GetFiles(CompetitionPath, "*.litedb")
                    .Where(d => !d.ToLower().Contains("-journal") && !d.ToLower().EndsWith("-log.litedb"))
                    .Count();
            }
            else
            {
                // CREATE IF NEW
                if (!Directory.Exists(MainCameraPath))
                    Directory.CreateDirectory(MainCameraPath);

                // In folder mode Camera0 has just been created above, so this count is at least 1.
                existingCameraAmount = Directory.GetDirectories(CompetitionPath, "Camera*").Length;
            }

            // Opens enough stores for both the configured cameras and the ones found on disk. For
            // example, 2 configured cameras and 3 existing databases give 3 stores, so old
            // recordings stay reachable, and the warning below is shown.
            var allCameras = Math.Max(expectedCameraAmount, existingCameraAmount);

            // CREATE ALL DATABASES
            if (UsesDatabaseForImages)
            {
                cameraDatabases = new LiteDatabase[allCameras];
                bytesCollections = new ILiteCollection<DatabaseFrame>[allCameras];
                metadataCollections = new ILiteCollection<ReducedDatabaseFrame>[allCameras];

                // Each camera gets its own file, Camera{index}.litedb, opened in Direct connection
                // mode rather than the shared mode.
                for (var cameraIndex = 0; cameraIndex < cameraDatabases.Length; cameraIndex++)
                {
                    // DATABASE
                    var database = new LiteDatabase(new ConnectionString
                    {
                        Filename = Path.Combine(CompetitionPath, $"Camera{cameraIndex}.litedb"),
                        Connection = ConnectionType.Direct
                    });

                    cameraDatabases[cameraIndex] = database;

                    // FULL DATA COLLECTION
                    var bytesCollection = database.GetCollection<DatabaseFrame>();
                    // This is a non-unique index, because several frames can share a timestamp.
                    bytesCollection.EnsureIndex(x => x.Timestamp, false);
                    bytesCollections[cameraIndex] = bytesCollection;

                    // METADATA COLLECTION
                    var metadataCollection = database.GetCollection<ReducedDatabaseFrame>();
                    metadataCollection.EnsureIndex(x => x.Timestamp, false);
                    metadataCollections[cameraIndex] = metadataCollection;

                    // UPGRADE OLD DATA
                    if (metadataCollection.Count() == 0 && bytesCollection.Count() > metadataCollection.Count())
                    {
                        // Runs only when the reduced collection is empty but full frames exist. It
                        // copies each frame's Id and Timestamp, so InitLists can list frames from
                        // the reduced records instead.
                        foreach (var oldFrame in bytesCollection.FindAll())
                        {
                            var newFrame = new ReducedDatabaseFrame
                            {
                                Id = oldFrame.Id,
                                Timestamp = oldFrame.Timestamp
                            };

                            metadataCollection.Insert(newFrame);
                        }
                    }
                }
            }

            // Must be sized before InitLists, which loops over this array's length to visit every
            // camera.
            selectedCameraFrameMarkers = new FrameMarker[allCameras];

            if (expectedCameraAmount < existingCameraAmount)
                System.Windows.MessageBox.Show(
                    LocalizationHelper.GetText("WarningTooLessCameras", existingCameraAmount, expectedCameraAmount), LocalizationHelper.GetText("Warning"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);

            // The marker lists have to be rebuilt before a selection is made, because the
            // selection setters search Frames and the other lists.
            InitLists();

            CurrentCompetition = this;

            // Routes through the SelectedMarker setter, so the per-camera frames and all index
            // notifications are set too. With no frames this clears the selection.
            SelectedMarker = Frames.FirstOrDefault();
        }

        /// <summary>
        /// Only valid in database mode. The frame's Filename serves as the document id.
        /// </summary>
        public DatabaseFrame GetDatabaseFrame(FrameMarker marker)
        {
            return GetDatabaseFrame(marker.CameraIndex, marker.Filename);
        }

        public DatabaseFrame GetDatabaseFrame(int cameraIndex, string filename)
        {
            return bytesCollections[cameraIndex].FindById(filename);
        }

        /// <summary>
        /// The lock makes concurrent saves run one after another. Because this method hides the
        /// base Save with new, only calls made through a Competition-typed reference take the lock.
        /// </summary>
        public new void Save()
        {
            lock (this)
                base.Save();
        }

        /// <summary>
        /// Clears the frame lists and the timeline, then reloads frames for every camera slot.
        /// RecordMarker and EvaluationMarker are not cleared, since their contents come from loaded
        /// settings; they are only merged back into Timeline at the end.
        /// </summary>
        private void InitLists()
        {
            PhotofinishFrames.Clear();
            Frames.Clear();
            Timeline.Clear();

            for (var i = 0; i < selectedCameraFrameMarkers.Length; i++)
            {
                if (UsesDatabaseForImages)
                {
                    var bytesCollection = bytesCollections[i];
                    var metadataCollection = metadataCollections[i];

                    var bytesAmnt = bytesCollection.Count();
                    var metaDataAmnt = metadataCollections[i].Count();

                    var progress = 0;

                    // FIX FAULTY REPLACEMENT OF FULL DATABASE BY REDUCED ONE
                    if (bytesAmnt != metaDataAmnt)
                    {
                        // Any count mismatch causes a full rebuild. For example, 500 full frames
                        // against 480 reduced ones means the reduced collection is dropped and all
                        // 500 are inserted again. The upgrade in OpenOrCreate covers only an empty
                        // reduced collection.
                        cameraDatabases[i].DropCollection(metadataCollection.Name);

                        metadataCollection = cameraDatabases[i].GetCollection<ReducedDatabaseFrame>();
                        metadataCollection.EnsureIndex(x => x.Timestamp, false);

                        metadataCollections[i] = metadataCollection;

                        foreach (var oldFrame in bytesCollection.FindAll())
                        {
                            var newFrame = new ReducedDatabaseFrame
                            {
                                Id = oldFrame.Id,
                                Timestamp = oldFrame.Timestamp
                            };

                            metadataCollection.Insert(newFrame);

                            // progress is tested before it is incremented, so a line is printed on
                            // the 1st, 11th, 21st and later frames, showing 1, 11, 21.
                            if (progress++ % 10 == 0) Console.WriteLine($"{progress}/{bytesAmnt}");
                        }
                    }

                    progress = 0;

                    // Frames are listed from the reduced records. AddFrame keeps Frames sorted,
                    // whatever order the collection returns.
                    foreach (var databaseFrame in metadataCollection.FindAll())
                    {
                        AddFrame(i, databaseFrame);

                        if (progress++ % 10 == 0) Console.WriteLine($"{progress}/{metaDataAmnt}");
                    }
                }
                else
                {
                    var cameraPath = GetCameraPath(i);

                    if (Directory.Exists(cameraPath))
                    {
                        // Only .jpg files count. The order returned does not matter, because
                        // AddFrame sorts on insertion.
                        foreach (var file in Directory.GetFiles(cameraPath, "*.jpg"))
                        {
                            AddFrame(i, file);
                        }
                    }
                }
            }

            // These markers are already in their own lists and only need to be merged into the
            // freshly cleared Timeline.
            foreach (var marker in RecordMarker)
            {
                AddMarker(marker);
            }

            foreach (var marker in EvaluationMarker)
            {
                AddMarker(marker);
            }
        }

        /// <summary>
        /// Only database mode holds open resources. The arrays are not reset here.
        /// </summary>
        public void Close()
        {
            if (UsesDatabaseForImages)
            {
                for (int cameraIndex = 0; cameraIndex < cameraDatabases.Length; cameraIndex++)
                {
                    cameraDatabases[cameraIndex].Dispose();
                }
            }
        }

        /// <summary>
        /// The public index properties are 1-based, and 0 means nothing is selected, since IndexOf
        /// gives -1 for null or missing. The indices are recomputed from the backing fields, which
        /// the setters have already updated.
        /// </summary>
        private void OnAllMarkerChanged()
        {
            OnPropertyChanged("SelectedFrameMarker");
            OnPropertyChanged("SelectedCameraFrameMarkers");
            OnPropertyChanged("SelectedRecordMarker");
            OnPropertyChanged("SelectedEvaluationMarker");
            OnPropertyChanged("SelectedMarker");
            SelectedMarkerIndex = Timeline.IndexOf(selectedMarker) + 1;
            SelectedFrameMarkerIndex = Frames.IndexOf(selectedFrameMarker) + 1;
            SelectedEvaluationMarkerIndex = EvaluationMarker.IndexOf(selectedEvaluationMarker) + 1;
            SelectedRecordMarkerIndex = RecordMarker.IndexOf(selectedRecordMarker) + 1;
            OnPropertyChanged("SelectedFrameMarkerIndex");
            OnPropertyChanged("SelectedRecordMarkerIndex");
            OnPropertyChanged("SelectedEvaluationMarkerIndex");
            OnPropertyChanged("SelectedMarkerIndex");
        }

        private EvaluationMarker selectedEvaluationMarker;

        [XmlIgnore]
        public EvaluationMarker SelectedEvaluationMarker
        {
            get { return selectedEvaluationMarker; }
            // Writes the other selections' backing fields directly so their setters, with their
            // own syncing, are not re-entered. For example, an evaluation at 10:00:05 with record
            // markers at 10:00:00 and 10:00:10 selects the 10:00:00 one: the latest marker not
            // after the evaluation in the sorted list.
            set
            {
                selectedEvaluationMarker = value;
                selectedMarker = value;

                if (value != null)
                {
                    selectedRecordMarker = RecordMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedFrameMarker = Frames.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                }
                else
                {
                    selectedRecordMarker = null;
                    selectedFrameMarker = null;
                }

                // Also runs for null, which clears every per-camera frame.
                SyncCameraFrameMarkers(value);

                OnAllMarkerChanged();
            }
        }

        /// <summary>
        /// The 1-based position set by OnAllMarkerChanged. GoToNextEvaluationMarker(bib) uses it as
        /// a skip count.
        /// </summary>
        public int SelectedEvaluationMarkerIndex { get; set; }

        public ObservableCollection<EvaluationMarker> EvaluationMarker { get; set; }

        /// <summary>
        /// Scans from the end for the last marker with an earlier timestamp. A marker with the same
        /// timestamp value and bib is ignored and also not added to Timeline. Because the test is
        /// strict, a new marker with an equal timestamp goes before the existing equal ones. For
        /// example, [X@3, A@5] plus B@5 gives [X, B, A].
        /// </summary>
        public void AddEvaluationMarker(EvaluationMarker evaluationMarker)
        {
            var insert = false;
            for (var i = EvaluationMarker.Count - 1; i >= 0; i--)
            {
                if (EvaluationMarker[i].Timestamp.Value == evaluationMarker.Timestamp.Value && EvaluationMarker[i].Bib == evaluationMarker.Bib)
                    return;

                if (EvaluationMarker[i].Timestamp < evaluationMarker.Timestamp)
                {
                    EvaluationMarker.Insert(i + 1, evaluationMarker);
                    insert = true;
                    break;
                }
            }
            if (!insert)
            {
                EvaluationMarker.Insert(0, evaluationMarker);
            }

            AddMarker(evaluationMarker);
        }

        public void GoToFirstEvaluationMarker()
        {
            SelectedEvaluationMarker = EvaluationMarker.FirstOrDefault();
        }

        public void GoToLastEvaluationMarker()
        {
            SelectedEvaluationMarker = EvaluationMarker.LastOrDefault();
        }

        /// <summary>
        /// In folder mode the array is empty, so this does nothing.
        /// </summary>
        public void ShrinkDatabase()
        {
            for (var i = 0; i < cameraDatabases.Length; i++)
            {
                ShrinkDatabase(i);
            }
        }

        public void ShrinkDatabase(int cameraIndex)
        {
            try
            {
                // Rebuild compacts the camera's database file. A failure is reported with the
                // camera number shown 1-based.
                cameraDatabases[cameraIndex].Rebuild();
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Unable to shrink database for images on camera " + (cameraIndex + 1),
                    "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// With nothing selected, or a marker that is not in the list, this jumps to the first
        /// marker. At the last marker it stays put.
        /// </summary>
        public void GoToNextEvaluationMarker()
        {
            int index = EvaluationMarker.IndexOf(SelectedEvaluationMarker);

            if (index < 0)
            {
                GoToFirstEvaluationMarker();
            }
            else if (index < EvaluationMarker.Count - 1)
            {
                SelectedEvaluationMarker = EvaluationMarker[index + 1];
            }
        }

        public void GoToPreviousEvaluationMarker()
        {
            int index = EvaluationMarker.IndexOf(SelectedEvaluationMarker);

            if (index < 0)
            {
                GoToLastEvaluationMarker();
            }
            else if (index > 0)
            {
                SelectedEvaluationMarker = EvaluationMarker[index - 1];
            }
        }

        /// <summary>
        /// Skipping SelectedEvaluationMarkerIndex entries starts the search just after the current
        /// selection, because the index is 1-based. For example, with the 3rd marker selected the
        /// search starts at the 4th; with nothing selected it covers the whole list. With no match
        /// the selection becomes null.
        /// </summary>
        public void GoToNextEvaluationMarker(string bib)
        {
            var marker = EvaluationMarker
                .Skip(SelectedEvaluationMarkerIndex)
                .FirstOrDefault(m => m.Bib == bib);

            SelectedEvaluationMarker = marker;
        }

        private RecordMarker selectedRecordMarker;

        [XmlIgnore]
        public RecordMarker SelectedRecordMarker
        {
            get
            {
                return selectedRecordMarker;
            }
            // Unlike the other setters, a null value leaves the evaluation, frame and per-camera
            // selections unchanged and only clears this one.
            set
            {
                selectedRecordMarker = value;
                selectedMarker = value;

                if (value != null)
                {
                    var time = value.Timestamp;
                    selectedEvaluationMarker = EvaluationMarker.LastOrDefault(e => e.Timestamp <= time);
                    selectedFrameMarker = Frames.LastOrDefault(e => e.Timestamp <= time);
                    SyncCameraFrameMarkers(value);
                }

                OnAllMarkerChanged();
            }
        }

        public int SelectedRecordMarkerIndex { get; set; }

        public ObservableCollection<RecordMarker> RecordMarker { get; set; }

        /// <summary>
        /// Uses &lt;=, so a new record marker goes after existing markers with an equal timestamp.
        /// There is no duplicate check.
        /// </summary>
        internal void AddRecordMarker(RecordMarker recordMarker)
        {
            var insert = false;
            for (var i = RecordMarker.Count - 1; i >= 0; i--)
            {
                if (RecordMarker[i].Timestamp <= recordMarker.Timestamp)
                {
                    RecordMarker.Insert(i + 1, recordMarker);
                    insert = true;
                    break;
                }
            }
            if (!insert)
            {
                RecordMarker.Insert(0, recordMarker);
            }

            AddMarker(recordMarker);
        }

        /// <summary>
        /// In database mode the frame's Filename is the id, so it is deleted from both the reduced
        /// and the full collection. In folder mode it is the file path.
        /// </summary>
        public void DeleteFrame(FrameMarker frame)
        {
            Frames.Remove(frame);

            if(UsesDatabaseForImages)
            {
                metadataCollections[frame.CameraIndex].Delete(frame.Filename);
                bytesCollections[frame.CameraIndex].Delete(frame.Filename);
            }
            else
            {
                System.IO.File.Delete(frame.Filename);
            }
        }

        public void GoToFirstRecordMarker()
        {
            SelectedRecordMarker = RecordMarker.FirstOrDefault();
        }

        public void GoToLastRecordMarker()
        {
            SelectedRecordMarker = RecordMarker.LastOrDefault();
        }

        /// <summary>
        /// Same stepping rules as the evaluation markers: a missing selection jumps to the first
        /// marker, and the last marker stays put.
        /// </summary>
        public void GoToNextRecordMarker()
        {
            int index = RecordMarker.IndexOf(SelectedRecordMarker);

            if (index < 0)
            {
                GoToFirstRecordMarker();
            }
            else if (index < RecordMarker.Count - 1)
            {
                SelectedRecordMarker = RecordMarker[index + 1];
            }
        }

        public void GoToPreviousRecordMarker()
        {
            int index = RecordMarker.IndexOf(SelectedRecordMarker);

            if (index < 0)
            {
                GoToLastRecordMarker();
            }
            else if (index > 0)
            {
                SelectedRecordMarker = RecordMarker[index - 1];
            }
        }

        private FrameMarker selectedFrameMarker;
        /// <summary>
        /// The record marker that last caused an automatic jump to a new frame. It keeps automatic
        /// showing from firing again for the same marker.
        /// </summary>
        private RecordMarker lastAutoShownRecordMarker;
        /// <summary>
        /// For each camera slot, the first frame at or after the current selection's timestamp, or
        /// null.
        /// </summary>
        private FrameMarker[] selectedCameraFrameMarkers;
        /// <summary>
        /// Whichever marker of any kind was set most recently.
        /// </summary>
        private Marker selectedMarker;

        [XmlIgnore]
        public FrameMarker SelectedFrameMarker
        {
            get { return selectedFrameMarker; }
            // The per-camera frames are synced before the other selections. A null value clears
            // the frame and per-camera selections but keeps the evaluation and record selections.
            set
            {
                selectedFrameMarker = value;
                selectedMarker = value;

                SyncCameraFrameMarkers(value);

                if (value != null)
                {
                    selectedEvaluationMarker = EvaluationMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                    selectedRecordMarker = RecordMarker.LastOrDefault(e => e.Timestamp <= value.Timestamp);
                }

                OnAllMarkerChanged();
            }
        }

        /// <summary>
        /// Unlike the other lookups, which take the latest marker not after the time, this takes
        /// each camera's first frame at or after it. For example, a selection at 10:00:02 with
        /// camera frames at 10:00:01 and 10:00:03 picks 10:00:03. It scans Frames once per camera.
        /// </summary>
        private void SyncCameraFrameMarkers(Marker value)
        {
            if (value != null)
            {
                for (int cameraIndex = 0; cameraIndex < selectedCameraFrameMarkers.Length; cameraIndex++)
                {
                    selectedCameraFrameMarkers[cameraIndex] = Frames
                        .FirstOrDefault(e => e.CameraIndex == cameraIndex && e.Timestamp >= value.Timestamp);
                }
            }
            else
            {
                for (int cameraIndex = 0; cameraIndex < selectedCameraFrameMarkers.Length; cameraIndex++)
                {
                    selectedCameraFrameMarkers[cameraIndex] = null;
                }
            }
        }

        public int SelectedFrameMarkerIndex { get; set; }

        [XmlIgnore]
        public ObservableCollection<FrameMarker> Frames { get; set; }

        public void SetTargetTimeMarker(Marker marker)
        {
            SetTargetTime(marker.Timestamp);
        }

        /// <summary>
        /// Only the frames currently shown per camera are refreshed here. TargetTime itself raises
        /// no change notification.
        /// </summary>
        public void SetTargetTime(Time time)
        {
            TargetTime = time;
            foreach (var m in selectedCameraFrameMarkers)
            {
                if (m != null)
                {
                    m.UpdateTargetAndStartTime();
                }
            }
        }

        /// <summary>
        /// The id's file name is split on ';' after its dashes become colons. For a name of the
        /// form "T;3.jpg", T goes to the Time parser and 3 becomes SequenceNr. A missing or
        /// unparsable second part leaves 0.
        /// </summary>
        private void AddFrame(int cameraIndex, ReducedDatabaseFrame databaseFrame)
        {
            var nameValues = Path.GetFileNameWithoutExtension(databaseFrame.Id).Replace("-", ":").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var time = new Time(nameValues[0], true);
            var sequenceNr = 0;
            if (nameValues.Length > 1)
                int.TryParse(nameValues[1], out sequenceNr);

            var f = new FrameMarker { Filename = databaseFrame.Id, Timestamp = time, CameraIndex = cameraIndex, SequenceNr = sequenceNr };
            // Only frames from the first camera of the photo-finish camera type also get a
            // PhotofinishFrame wrapper.
            var firstPhotofinishCamera = cameraManager.Cameras.FirstOrDefault(c => c is evdaro.CameraCapture.DaldemexOptiC3Camera);
            CameraCapture cam = null;
            // A stored camera slot can lie beyond the connected cameras, for example old data. cam
            // then stays null, and the frame is never treated as photo-finish.
            if (cameraIndex < cameraManager.Cameras.Count)
            {
                cam = cameraManager.Cameras[cameraIndex];
            }

            var inserted = false;
            // The scan starts at the end because new frames are usually the latest, so it normally
            // stops after one comparison. Equal timestamps go after the existing frames.
            for (var i = Frames.Count - 1; i >= 0; i--)
            {
                if (Frames[i].Timestamp <= f.Timestamp)
                {
                    Frames.Insert(i + 1, f);
                    if (cam != null && cam == firstPhotofinishCamera)
                    {
                        PhotofinishFrames.Insert(0, new PhotofinishFrame(this, f));
                    }
                    inserted = true;
                    break;
                }
            }
            if (!inserted)
            {
                Frames.Insert(0, f);
                if (cam != null && cam == firstPhotofinishCamera)
                {
                    PhotofinishFrames.Insert(0, new PhotofinishFrame(this, f));
                }
            }
            AddMarker(f);

            // When no frame is scheduled, it jumps automatically to the first frame recorded after
            // the selected record marker. Any earlier selected frame must lie before that marker,
            // and the marker must not have been auto-shown already. ShowNextRecordingOnly is
            // one-shot and turns off both flags. With only ShowLastRecordingAutomatically set,
            // that flag stays on, and lastAutoShownRecordMarker limits the jump to once per
            // marker.
            if (ScheduleShowSelectedFrameForTimestamp == null)
            {
                if ((cameraManager.Settings.ShowLastRecordingAutomatically || cameraManager.Settings.ShowNextRecordingOnly)
                    && lastAutoShownRecordMarker != SelectedRecordMarker && SelectedRecordMarker != null && (SelectedFrameMarker == null || SelectedFrameMarker.Timestamp < SelectedRecordMarker.Timestamp) && f.Timestamp > SelectedRecordMarker.Timestamp)
                {
                    lastAutoShownRecordMarker = SelectedRecordMarker;
                    SelectedFrameMarker = f;
                    if (cameraManager.Settings.ShowNextRecordingOnly)
                    {
                        cameraManager.Settings.ShowLastRecordingAutomatically = false;
                    }
                    cameraManager.Settings.ShowNextRecordingOnly = false;
                }
            }
            else if (f.Timestamp >= ScheduleShowSelectedFrameForTimestamp)
            {
                cameraManager.Logging.Log($"Showing offset frame at {f.Timestamp}.");
                SelectedFrameMarker = f;
                ScheduleShowSelectedFrameForTimestamp = null;
                if (cameraManager.Settings.ShowNextRecordingOnly)
                {
                    cameraManager.Settings.ShowLastRecordingAutomatically = false;
                }
                cameraManager.Settings.ShowNextRecordingOnly = false;
            }
        }

        /// <summary>
        /// Same parsing, sorting and photo-finish handling as the database overload, but
        /// ScheduleShowSelectedFrameForTimestamp is not checked.
        /// </summary>
        private void AddFrame(int cameraIndex, string filename)
        {
            var nameValues = Path.GetFileNameWithoutExtension(filename).Replace("-", ":").Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var time = new Time(nameValues[0], true);
            var sequenceNr = 0;
            if (nameValues.Length > 1)
                int.TryParse(nameValues[1], out sequenceNr);

            var f = new FrameMarker { Filename = filename, Timestamp = time, CameraIndex = cameraIndex, SequenceNr = sequenceNr };
            var firstPhotofinishCamera = cameraManager.Cameras.FirstOrDefault(c => c is evdaro.CameraCapture.DaldemexOptiC3Camera);
            CameraCapture cam = null;
            if (cameraIndex < cameraManager.Cameras.Count)
            {
                cam = cameraManager.Cameras[cameraIndex];
            }

            var inserted = false;
            for (var i = Frames.Count - 1; i >= 0; i--)
            {
                if (Frames[i].Timestamp <= f.Timestamp)
                {
                    Frames.Insert(i + 1, f);
                    if (cam != null && cam == firstPhotofinishCamera)
                    {
                        PhotofinishFrames.Insert(0, new PhotofinishFrame(this, f));
                    }
                    inserted = true;
                    break;
                }
            }
            if (!inserted)
            {
                Frames.Insert(0, f);
                if (cam != null && cam == firstPhotofinishCamera)
                {
                    PhotofinishFrames.Insert(0, new PhotofinishFrame(this, f));
                }
            }
            AddMarker(f);

            if (cameraManager.Settings.ShowLastRecordingAutomatically || cameraManager.Settings.ShowNextRecordingOnly)
            {
                if (lastAutoShownRecordMarker != SelectedRecordMarker && SelectedRecordMarker != null && (SelectedFrameMarker == null || SelectedFrameMarker.Timestamp < SelectedRecordMarker.Timestamp) && f.Timestamp > SelectedRecordMarker.Timestamp)
                {
                    lastAutoShownRecordMarker = SelectedRecordMarker;
                    SelectedFrameMarker = f;
                    if (cameraManager.Settings.ShowNextRecordingOnly)
                    {
                        cameraManager.Settings.ShowLastRecordingAutomatically = false;
                    }
                    cameraManager.Settings.ShowNextRecordingOnly = false;
                }
            }
        }

        public void GoToFirstFrame()
        {
            SelectedFrameMarker = Frames.FirstOrDefault();
        }

        public void GoToLastFrame()
        {
            SelectedFrameMarker = Frames.LastOrDefault();
        }

        /// <summary>
        /// Holding left Shift steps 10 frames, and it moves only if the whole step fits. For
        /// example, with 25 frames at index 20 a step of 10 fails (20 &lt; 15 is false), so the
        /// selection stays rather than clamping to the last frame.
        /// </summary>
        public void GoToNextFrame(bool useKeyboardModifiers = true)
        {
            var step = (useKeyboardModifiers && Keyboard.IsKeyDown(Key.LeftShift)) ? 10 : 1;

            var index = Frames.IndexOf(SelectedFrameMarker);

            if (index < 0)
            {
                GoToFirstFrame();
            }
            else if (index < Frames.Count - step)
            {
                SelectedFrameMarker = Frames[index + step];
            }
        }

        /// <summary>
        /// It moves only when index is at least step. For example, index 5 with Shift held stays
        /// put.
        /// </summary>
        public void GoToPreviousFrame(bool useKeyboardModifiers = true)
        {
            var step = (useKeyboardModifiers && Keyboard.IsKeyDown(Key.LeftShift)) ? 10 : 1;

            var index = Frames.IndexOf(SelectedFrameMarker);

            if (index < 0)
            {
                GoToLastFrame();
            }
            else if (index > (step - 1))
            {
                SelectedFrameMarker = Frames[index - step];
            }
        }

        /// <summary>
        /// Selects the first frame at or after time. With none, the selection becomes null and is
        /// cleared.
        /// </summary>
        public void GoToNextFrame(Time time)
        {
            var frame = Frames.FirstOrDefault(f => f.Timestamp >= time);
            SelectedFrameMarker = frame;
        }

        /// <summary>
        /// Frames without a runtime are skipped. With no match the selection is cleared.
        /// </summary>
        public void GoToNextFrameWithRuntime(Time runtime)
        {
            var frame = Frames.FirstOrDefault(f => f.RuntimeToStartTime != null && f.RuntimeToStartTime >= runtime);
            SelectedFrameMarker = frame;
        }

        [XmlIgnore]
        public FrameMarker[] SelectedCameraFrameMarkers
        {
            get { return selectedCameraFrameMarkers; }
            // Replaces the array without resizing it or raising a notification.
            set
            {
                selectedCameraFrameMarkers = value;
            }
        }

        [XmlIgnore]
        public Marker SelectedMarker
        {
            get { return selectedMarker; }
            // Dispatches on the runtime type to the matching setter, which stores selectedMarker
            // again and does the syncing. null takes the frame branch, so it clears the frame and
            // per-camera selections only.
            set
            {
                selectedMarker = value;

                if (selectedMarker is FrameMarker || selectedMarker == null)
                {
                    SelectedFrameMarker = selectedMarker as FrameMarker;
                }
                else if (selectedMarker is RecordMarker || selectedMarker == null)
                {
                    SelectedRecordMarker = selectedMarker as RecordMarker;
                }
                else if (selectedMarker is EvaluationMarker || selectedMarker == null)
                {
                    SelectedEvaluationMarker = selectedMarker as EvaluationMarker;
                }

                OnPropertyChanged("SelectedMarker");
            }
        }

        public int SelectedMarkerIndex { get; set; }

        /// <summary>
        /// Keeps Timeline in ascending timestamp order, placing equal timestamps after the existing
        /// ones. It does not check for duplicates.
        /// </summary>
        private void AddMarker(Marker marker)
        {
            for (var i = Timeline.Count - 1; i >= 0; i--)
            {
                if (Timeline[i].Timestamp <= marker.Timestamp)
                {
                    Timeline.Insert(i + 1, marker);

                    return;
                }
            }
            Timeline.Insert(0, marker);
        }

        public void GoToFirstMarker()
        {
            SelectedMarker = Timeline.FirstOrDefault();
        }

        public void GoToLastMarker()
        {
            SelectedMarker = Timeline.LastOrDefault();
        }

        /// <summary>
        /// With nothing selected, or a marker that is not in Timeline, this jumps to the first
        /// marker. At the end it stays put.
        /// </summary>
        public void GoToNextMarker()
        {
            int index = Timeline.IndexOf(SelectedMarker);

            if (index < 0)
            {
                GoToFirstMarker();
            }
            else if (index < Timeline.Count - 1)
            {
                SelectedMarker = Timeline[index + 1];
            }
        }

        public void GoToPreviousMarker()
        {
            int index = Timeline.IndexOf(SelectedMarker);

            if (index < 0)
            {
                GoToLastMarker();
            }
            else if (index > 0)
            {
                SelectedMarker = Timeline[index - 1];
            }
        }

        /// <summary>
        /// Builds the name in the format AddFrame parses back: the timestamp's file string, ';',
        /// the sequence number, then .jpg. The folder is created only in folder mode; in database
        /// mode no folder is made, and only the name is built.
        /// </summary>
        internal string GetCameraFilename(int cameraIndex, RecordableFrame recordableFrame)
        {
            var cameraPath = Path.Combine(CompetitionPath, "Camera" + cameraIndex);

            if(!UsesDatabaseForImages)
            {
                if (!Directory.Exists(cameraPath))
                    Directory.CreateDirectory(cameraPath);
            }

            return Path.Combine(cameraPath, recordableFrame.Timestamp.ToFileString() + ";" + recordableFrame.SequenceNr + ".jpg");
        }

        /// <summary>
        /// Returns each subfolder, as Directory.GetDirectories gives it, that holds at least one
        /// .idc file.
        /// </summary>
        internal static List<string> GetCompetitions(string competitionPath)
        {
            var subDirs = Directory.GetDirectories(competitionPath);
            var competitions = new List<string>();

            foreach (var subDir in subDirs)
            {
                var databases = Directory.GetFiles(Path.Combine(competitionPath, subDir), "*.idc");

                if (databases.Length > 0)
                {
                    competitions.Add(subDir);
                }
            }

            return competitions;
        }

        /// <summary>
        /// Whether this folder exists at open time decides UsesDatabaseForImages.
        /// </summary>
        public string MainCameraPath
        {
            get { return GetCameraPath(0); }
        }

        /// <summary>
        /// When set, the next frame added through the database overload of AddFrame with a
        /// timestamp at or after this value is selected, and the value is reset to null.
        /// </summary>
        public Time ScheduleShowSelectedFrameForTimestamp { get; set; } = null;

        public Time Starttime
        {
            get { return _starttime; }
            set
            {
                _starttime = value;
                OnPropertyChanged("Starttime");
            }
        }
        public Time TargetTime { get; set; }

        public string GetCameraPath(int cameraIndex)
        {
            return Path.Combine(CompetitionPath, "Camera" + cameraIndex);
        }

        private Time _starttime;

        /// <summary>
        /// Like SetTargetTime, this refreshes only the frames currently shown per camera, while
        /// Starttime raises its own notification.
        /// </summary>
        public void SetStarttime(Time time)
        {
            Starttime = time;

            foreach (var m in selectedCameraFrameMarkers)
            {
                if (m != null)
                {
                    m.UpdateTargetAndStartTime();
                }
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs AddFrame on the dispatcher thread and blocks the caller until it
        /// finishes, so the lists bound to the UI only change on that thread. The frame is passed
        /// in its reduced form, so it takes the same path as frames loaded at open, including the
        /// scheduled-frame check.
        /// </summary>
        internal void OnFrameRecorded(int cameraIndex, DatabaseFrame databaseFrame)
        {
            cameraManager.Dispatcher.Invoke(new Action(() =>
            {
                AddFrame(cameraIndex, (ReducedDatabaseFrame)databaseFrame);
            }));
        }
    }
}
