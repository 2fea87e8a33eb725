/*
 * Holds the application's XML-serialized settings: camera capture setups, recording windows around
 * an impulse, communication ports, timing and display options. The parameterless constructor fills
 * in defaults and registers the new instance in the static LastSettings. Because XmlSerializer
 * runs that constructor before reading elements, any value missing from a loaded file keeps its
 * default. Two display flags call OnPropertyChanged with their own name when set; the other
 * properties are plain auto-properties that do not.
 */
using evdaro.Competition;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using evdaro.CameraCapture;
using evdaro.Settings;

using evdaro.Communication;
using System.ComponentModel;
using System.Drawing.Design;
using evdaro.UserInterface;
using System.Windows.Media;
using System.Windows.Input;
using System.Data;
using IDCam.Library;


namespace IDCam
{
    [Serializable]
    public class Settings : XMLSettings
    {


        /// <summary>
        /// Only a settable slot here. Unlike LastSettings, nothing in this class assigns it.
        /// </summary>
        public static Settings Current { get; set; }
        /// <summary>
        /// Overwritten by every constructor call, including those made during deserialization, so
        /// it points at the most recently created or loaded instance.
        /// </summary>
        public static Settings LastSettings { get; set; }

        public enum ArrivalDirections
        {
            /// <summary>
            /// ArrivalDirectionIndex relies on these implicit values: ArrivalFromLeft is 0 and
            /// ArrivalFromRight is 1.
            /// </summary>
            ArrivalFromLeft,
            ArrivalFromRight
        }




        #region FileProperties
        /// <summary>
        /// Each XmlElement attribute lets XmlSerializer write and read one derived camera type
        /// inside the base-typed array, so only these five types can appear in it.
        /// </summary>
        [XmlElement(Type = typeof(DirectShowCameraCaptureSettings))]
        [XmlElement(Type = typeof(MjpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(StaticJpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(AxisMjpegCameraCaptureSettings))]
        [XmlElement(Type = typeof(DaldemexOptiC3CameraSettings))]
        public CameraCaptureSettings[] Cameras { get; set; }

        /// <summary>
        /// FrameBufferManager keeps frames no older than now minus this value plus FrameTimeOffset.
        /// With the 1 s default, a frame timestamped 1 s before now, minus FrameTimeOffset, is
        /// removed.
        /// </summary>
        public Time PreImpulseRecordTime { get; set; }

        public Time PostImpulseRecordTime { get; set; }

        public Time EvaluationMarkerToFrameMarkerMatchingInterval { get; set; }

        public string CompetitionLocation { get; set; }

        [Browsable(false)]
        public string LastLoadedCompetition { get; set; }


        public CommunicationSettings CommunicationPort { get; set; }

        public CommunicationSettings TimingOutputPort { get; set; }


        public IDCamTimingSettings Timing { get; set; }

        private bool showLastRecordingAutomatically = false;
        /// <summary>
        /// The setter calls OnPropertyChanged, so changes are reported to listeners, unlike most
        /// properties here.
        /// </summary>
        public bool ShowLastRecordingAutomatically
        {
            get { return showLastRecordingAutomatically; }
            set
            {
                showLastRecordingAutomatically = value;
                OnPropertyChanged("ShowLastRecordingAutomatically");
            }
        }

        private bool showNextRecordingOnly;
        public bool ShowNextRecordingOnly
        {
            get { return showNextRecordingOnly; }
            set
            {
                showNextRecordingOnly = value;
                OnPropertyChanged("ShowNextRecordingOnly");
            }
        }


        public bool ShowLivePreviewDuringRecording { get; set; }

        [Editor(typeof(ImageFileNameEditor), typeof(UITypeEditor))]
        public string ExportLogoFilename { get; set; }

        public double ExportLogoHeight { get; set; }

        public Color ExportLogoBackgroundBarColor { get; set; }

        public bool AskBeforeExit { get; set; }

        public OperatingModes OperatingMode { get; set; }

        public ArrivalDirections ArrivalDirection { get; set; }

        /// <summary>
        /// Integer view of ArrivalDirection for index-based bindings: setting 1 selects
        /// ArrivalFromRight, and reading gives 0 while the default ArrivalFromLeft is set.
        /// </summary>
        public int ArrivalDirectionIndex
        {
            get { return (int)ArrivalDirection; }
            set { ArrivalDirection = (ArrivalDirections)value; }
        }


        /// <summary>
        /// Created by the constructor with two string columns, Code and Bib, and no rows.
        /// </summary>
        public DataTable TransponderMapping { get; set; }




        public bool PreventSystemFromSleeping { get; set; } = true;


        public bool ShowMatchingRecordMarker { get; set; }




        public bool SyncToNextImpulseAfterStartup { get; set; }

        public string Language { get; set; }




        /// <summary>
        /// Time offset from frame timestamp to impulse time
        /// </summary>
        public Time FrameTimeOffset { get; set; } = new Time(4000, Precision.TenThousandth);

        /// <summary>
        /// Time offset when jumping to a specific recording time
        /// </summary>
        public Time JumpToTimestampOffset { get; set; } = new Time();

        public WindowPositionSettings AddEvaluationMakerWindow { get; set; }
        public bool SendOutEvaluationToTimingOutputPort { get; set; }
        public bool ForwardTimingLinesToTimingOutputPort { get; set; }
        public bool UseSpaceKeyForRecord { get; set; }
        public bool ExportMultipleEvaluationMarkers { get; set; } = true;

        public bool TakeMemoryFramesWhenManuallyRecording { get; set; }

        /// <summary>
        /// Set the display scale for Y for the photofinish canvas
        /// </summary>
        public float PhotofinishScaleY { get; set; } = 1;

        /// <summary>
        /// Set the precision for the runtime value (count of decimal places)
        /// </summary>
        public Precision RuntimePrecision { get; set; } = Precision.Hundredth;

        /// <summary>
        /// TimeOfDayPrecision defaults to Tenth in the constructor, while RuntimePrecision, which
        /// EvaluationMarkerEventArgs uses to format the runtime string, defaults to Hundredth.
        /// </summary>
        public bool ShowFrameTimeOfDay { get; set; }
        public Precision TimeOfDayPrecision { get; set; }

        public bool UseSingleMatchingRecordMarkerForAddNewEvaluationMarker { get; set; } = true;

        public MouseButton SendClickedPointButton { get; set; }

        /// <summary>
        /// Count of mouse wheel steps to scroll over all recording markers
        /// </summary>
        public int MouseWheelIncrement { get; set; }

        /// <summary>
        /// Only sync to next impulse after start of recording kit.
        /// If set to false, application will always synchronize to the impulse.
        /// </summary>
        public bool OnlySyncToFirstImpulseAfterStartup { get; set; }


        public bool PrintEvaluationMarkerOnTimingDevices { get; set; }

        /// <summary>
        /// Cameras starts as an empty array in the constructor, so this is false until an OptiC3
        /// camera setting is added or loaded.
        /// </summary>
        public bool IsOptiC3Configured
        {
            get
            {
                return this.Cameras.Any(c => c is DaldemexOptiC3CameraSettings);
            }
        }

        public Time CheckDiskspaceInterval { get; set; }

        public int CheckDiskspaceWarningBelowMegabytes { get; set; }

        public XKeysSettings XKeysKeyboard { get; set; } = new XKeysSettings();

        /// <summary>
        /// Photofinish cursor color in ARGB hex code (#AARRGGBB)
        /// </summary>
        public String PhotofinishCursorColor { get; set; } = "#FF90EE90";
        /// <summary>
        /// Photofinish lines color in ARGB hex code (#AARRGGBB)
        /// </summary>
        public String PhotofinishLineColor { get; set; } = "#FFF5F5F5";

        /// <summary>
        /// Property initializers such as FrameTimeOffset, XKeysKeyboard and the photofinish colors
        /// run before this body. The body then sets the remaining defaults: 1 s before and 0.5 s
        /// after the impulse, a 1 s matching interval, and a disk-space check every minute that
        /// warns below 500 MB.
        /// </summary>
        public Settings()
        {
            // Registered first, so the static reference is set even though the rest of the body
            // still fills in defaults.
            LastSettings = this;
            Cameras = new CameraCaptureSettings[] { };
            this.PreImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromSeconds(1));
            this.PostImpulseRecordTime = Time.FromTimeSpan(TimeSpan.FromSeconds(0.5));
            this.EvaluationMarkerToFrameMarkerMatchingInterval = Time.FromTimeSpan(TimeSpan.FromSeconds(1));
            this.Timing = new IDCamTimingSettings();

            // Defaults are TCP servers on ports 8758 for commands and 4448 for timing output. The
            // boolean second argument differs between the two.
            this.CommunicationPort = CommunicationSettings.CreateTcpServer(8758, true);
            this.TimingOutputPort = CommunicationSettings.CreateTcpServer(4448, false);


            this.ShowLivePreviewDuringRecording = true;
            this.ArrivalDirection = ArrivalDirections.ArrivalFromLeft;
            this.ExportLogoFilename = "";
            this.ExportLogoHeight = 20;
            this.ExportLogoBackgroundBarColor = Colors.Black;
            this.AskBeforeExit = true;

            this.TransponderMapping = new DataTable("TransponderMapping");
            TransponderMapping.Columns.Add("Code", typeof(String));
            TransponderMapping.Columns.Add("Bib", typeof(String));

            this.ShowMatchingRecordMarker = true;
            this.SyncToNextImpulseAfterStartup = true;
            this.OnlySyncToFirstImpulseAfterStartup = true;
            this.Language = "";

            this.UseSpaceKeyForRecord = true;








            this.ForwardTimingLinesToTimingOutputPort = true;
            this.SendOutEvaluationToTimingOutputPort = true;

            AddEvaluationMakerWindow = new WindowPositionSettings();

            this.TakeMemoryFramesWhenManuallyRecording = false;
            this.ShowFrameTimeOfDay = true;
            this.TimeOfDayPrecision = Precision.Tenth;

            this.CheckDiskspaceInterval = Time.FromTimeSpan(TimeSpan.FromMinutes(1));
            this.CheckDiskspaceWarningBelowMegabytes = 500;

        }

        /// <summary>
        /// These properties get no default in the constructor or an initializer, so a new instance
        /// has 0 or false until a loaded file sets them.
        /// </summary>
        public int PhotofinishOffsetXFromCenter { get; set; }
        public bool PhotofinishBinning { get; set; }

        public bool EnableOptiC3Photofinish { get; set; }

        public bool AutomaticallySetTargetTimeToSingleMatchingRecordMarker { get; set; }
        public int CacheTimeoutSeconds { get; set; }

        public bool CacheFillOnRecording { get; set; }
        public bool UseGlobalKeyboardHook { get; set; }
        public bool UseSeperareThreadForLoadingImages { get; set; }
        #endregion

    }
}
