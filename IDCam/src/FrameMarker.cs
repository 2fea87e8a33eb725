/*
 * Represents a captured camera frame as a marker that a WPF view can bind to, raising
 * PropertyChanged when its image or derived runtimes change. LoadImage fills Image either from the
 * current competition's per-camera image cache and byte collection or from a file on disk,
 * depending on UsesDatabaseForImages, and UnloadImage clears it. The matching properties pair the
 * frame with evaluation and record markers near its timestamp, and UpdateTargetAndStartTime
 * recomputes the runtimes from the competition's current target and start times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using System.Linq;

using evdaro.Assorted;
using evdaro.Competition;

namespace IDCam
{
    #region FrameMarker

    public class FrameMarker : Marker, INotifyPropertyChanged
    {
        public int SequenceNr { get; set; }

        public string Filename { get; set; }

        public int CameraIndex { get; set; }

        public override string ToString()
        {
            return Library.Localization.Strings.FrameMarkerString.Format(CameraIndex.ToString(), Summary);
        }

        public string Summary
        {
            get
            {
                // The sequence number is appended in parentheses only when positive, e.g. 3 gives
                // " (3)" and 0 adds nothing.
                return Library.Localization.Strings.FrameMarkerSummary.Format(Timestamp.ToString(Precision.Centiseconds)) + (SequenceNr > 0 ? $" ({SequenceNr})" : "");
            }
        }
        BitmapImage image;

        public BitmapImage Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        public void UnloadImage()
        {
            Image = null;
        }

        public void LoadImage()
        {
            // Does nothing when there is no current competition or its RecordMarker list is null,
            // leaving Image as it was.
            if (Competition.CurrentCompetition == null ||
                Competition.CurrentCompetition.RecordMarker == null)
            {
                return;
            }

            if (Competition.CurrentCompetition.UsesDatabaseForImages)
            {
                // A cache hit for this camera and filename is used directly and skips the database
                // read.
                var cacheEntry = Competition.CurrentCompetition.cameraManager.ImageCache.GetCachedEntry(CameraIndex, Filename);

                if (cacheEntry.Image != null)
                {
                    Image = cacheEntry.Image;
                    return;
                }

                // Byte collections are indexed by camera; FindById uses Filename as the key, so it
                // only finds frames whose stored Id, taken from the frame's DestinationFilename
                // when recorded, equals it.
                var db = Competition.CurrentCompetition.bytesCollections[CameraIndex];
                var frame = db.FindById(Filename);

                if (frame != null)
                {
                    try
                    {
                        MemoryStream stream = new MemoryStream(frame.Bytes);
                        stream.Seek(0, System.IO.SeekOrigin.Begin);
                        var bi = new System.Windows.Media.Imaging.BitmapImage();
                        bi.BeginInit();
                        bi.StreamSource = stream;
                        // OnLoad decodes the whole stream during EndInit, and Freeze makes the
                        // bitmap immutable so it can be shared with other threads.
                        bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bi.EndInit();
                        bi.Freeze();
                        Image = bi;
                    }
                    catch (Exception ex)
                    {
                        Competition.CurrentCompetition.cameraManager.Logging.Log(string.Format("Unable to turn {0} bytes into ImageSource", frame.Bytes), ex);
                        Image = null;
                    }
                }

                // With caching enabled the entry receives whatever Image now holds, which is null
                // after a failed decode and the previous value if no frame was found.
                if (Competition.CurrentCompetition.cameraManager.Settings.CacheTimeoutSeconds > 0)
                {
                    cacheEntry.Image = Image;
                }
            }
            else
            {
                try
                {
                    // In file mode Filename is opened as a path; OnLoad lets the stream close
                    // after EndInit, and any failure, such as a missing file, leaves Image null.
                    using (var fileStream = new FileStream(Filename, FileMode.Open))
                    {
                        var bi = new System.Windows.Media.Imaging.BitmapImage();
                        bi.BeginInit();
                        bi.StreamSource = fileStream;
                        bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bi.EndInit();
                        bi.Freeze();
                        Image = bi;
                    }
                }
                catch (Exception)
                {
                    Image = null;
                }
            }
        }

        /// <summary>
        /// Lazily filters the competition's evaluation markers to those strictly closer than the
        /// matching interval; with an interval of 50 and this frame at 1000, a marker at 1040
        /// matches and one at 1050 does not. Returns null, not an empty sequence, when no list
        /// exists.
        /// </summary>
        public IEnumerable<EvaluationMarker> MatchingEvaluationMarker
        {
            get
            {
                if (Competition.CurrentCompetition == null ||
                    Competition.CurrentCompetition.EvaluationMarker == null)
                {
                    return null;
                }

                return Competition.CurrentCompetition.EvaluationMarker.Where(
                       (e) => Math.Abs(e.Timestamp.Value - Timestamp.Value) < Competition.CurrentCompetition.cameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval.Value);
            }
        }

        /// <summary>
        /// Uses the same evaluation matching interval setting for record markers.
        /// </summary>
        public IEnumerable<RecordMarker> MatchingRecordMarker
        {
            get
            {
                if (Competition.CurrentCompetition == null ||
                    Competition.CurrentCompetition.RecordMarker == null)
                {
                    return null;
                }

                return Competition.CurrentCompetition.RecordMarker.Where(
                       (e) => Math.Abs(e.Timestamp.Value - Timestamp.Value) < Competition.CurrentCompetition.cameraManager.Settings.EvaluationMarkerToFrameMarkerMatchingInterval.Value);
            }
        }

        /// <summary>
        /// Each runtime is this frame's timestamp minus the reference time at RuntimePrecision, or
        /// null when the competition has no such reference; the setters then notify bindings.
        /// </summary>
        public void UpdateTargetAndStartTime()
        {
            var targetTime = Competition.CurrentCompetition.TargetTime;
            RuntimeToTargetTime = (targetTime != null) ? Timestamp.Subtract(targetTime, Settings.LastSettings.RuntimePrecision) : null;

            var startTime = Competition.CurrentCompetition.Starttime;
            RuntimeToStartTime = (startTime != null) ? Timestamp.Subtract(startTime, Settings.LastSettings.RuntimePrecision) : null;
        }

        Time _runtimeToTargetTime = null;
        public Time RuntimeToTargetTime
        {
            get { return _runtimeToTargetTime; }
            set
            {
                _runtimeToTargetTime = value;
                OnPropertyChanged("RuntimeToTargetTime");
                // The string form is derived from this value, so its change is announced too.
                OnPropertyChanged("RuntimeToTargetTimeString");
            }
        }

        public string RuntimeToTargetTimeString
        {
            get
            {
                return RuntimeToTargetTime?.ToDifferenceString(Settings.LastSettings.RuntimePrecision);
            }
        }

        Time _runtimeToStartTime = null;
        public Time RuntimeToStartTime
        {
            get { return _runtimeToStartTime; }
            set
            {
                _runtimeToStartTime = value;
                OnPropertyChanged("RuntimeToStartTime");
                OnPropertyChanged("RuntimeToStartTimeString");
            }
        }

        public string RuntimeToStartTimeString
        {
            get
            {
                return RuntimeToStartTime?.ToString(Settings.LastSettings.RuntimePrecision, false);
            }
        }


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber removed between the check and the
            // call cannot cause a null invocation.
            var e = PropertyChanged;
            if (e != null)
            {
                e(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged
    }
    #endregion FrameMarker
}
