using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace IDCam.Library.Localization
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    public class Strings
    {
        private static ResourceManager resourceManager;
        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                    resourceManager = new ResourceManager(ai.nh(24672), typeof(Strings).Assembly);
                return resourceManager;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string DaldemexOptiC3
        {
            get { return ResourceManager.GetString(ai.nh(24643), resourceCulture); }
        }

        public static string AllCamerasDaldemexStatus
        {
            get { return ResourceManager.GetString(ai.nh(28341), resourceCulture); }
        }

        public static string AllCamerasProfessionalStatus
        {
            get { return ResourceManager.GetString(ai.nh(28400), resourceCulture); }
        }

        public static string ArrivalDirection
        {
            get { return ResourceManager.GetString(ai.nh(24630), resourceCulture); }
        }

        public static string ArrivalFromLeft
        {
            get { return ResourceManager.GetString(ai.nh(24615), resourceCulture); }
        }

        public static string ArrivalFromRight
        {
            get { return ResourceManager.GetString(ai.nh(24599), resourceCulture); }
        }

        public static string Attention
        {
            get { return ResourceManager.GetString(ai.nh(24995), resourceCulture); }
        }

        public static string AutomaticCompetitionDefaultName
        {
            get { return ResourceManager.GetString(ai.nh(26803), resourceCulture); }
        }

        public static string AxisH264Camera
        {
            get { return ResourceManager.GetString(ai.nh(24576), resourceCulture); }
        }

        public static string AxisMotionJpegCamera
        {
            get { return ResourceManager.GetString(ai.nh(24823), resourceCulture); }
        }

        public static string CamerasAxisNoSerialNumber
        {
            get { return ResourceManager.GetString(ai.nh(28646), resourceCulture); }
        }

        public static string CamerasAxisStatus
        {
            get { return ResourceManager.GetString(ai.nh(28459), resourceCulture); }
        }

        public static string CamerasOptiC3Status
        {
            get { return ResourceManager.GetString(ai.nh(28632), resourceCulture); }
        }

        public static string CamerasStatus
        {
            get { return ResourceManager.GetString(ai.nh(28453), resourceCulture); }
        }

        public static string Channels
        {
            get { return ResourceManager.GetString(ai.nh(24812), resourceCulture); }
        }

        public static string DataWillBeLoadedAfterRestart
        {
            get { return ResourceManager.GetString("DataWillBeLoadedAfterRestart", resourceCulture); }
        }

        public static string DirectShowCamera
        {
            get { return ResourceManager.GetString(ai.nh(24789), resourceCulture); }
        }

        public static string DongleAttachedStatus
        {
            get { return ResourceManager.GetString(ai.nh(28204), resourceCulture); }
        }

        public static string Error
        {
            get { return ResourceManager.GetString(ai.nh(24774), resourceCulture); }
        }

        public static string ErrorLoadingCompetition
        {
            get { return ResourceManager.GetString(ai.nh(24780), resourceCulture); }
        }

        public static string ErrorLoadingCompetitionDatabase
        {
            get { return ResourceManager.GetString(ai.nh(27470), resourceCulture); }
        }

        public static string EvaluationMarkerChannel
        {
            get { return ResourceManager.GetString(ai.nh(24740), resourceCulture); }
        }

        public static string EvaluationMarkerString
        {
            get { return ResourceManager.GetString(ai.nh(24732), resourceCulture); }
        }

        public static string EvaluationMarkerSummary
        {
            get { return ResourceManager.GetString(ai.nh(24715), resourceCulture); }
        }

        public static string FrameMarkerString
        {
            get { return ResourceManager.GetString(ai.nh(25443), resourceCulture); }
        }

        public static string FrameMarkerSummary
        {
            get { return ResourceManager.GetString(ai.nh(25437), resourceCulture); }
        }

        public static string FrameTimeOffset
        {
            get { return ResourceManager.GetString(ai.nh(25416), resourceCulture); }
        }

        public static string Information
        {
            get { return ResourceManager.GetString(ai.nh(28015), resourceCulture); }
        }

        public static string JumpToTimestampOffset
        {
            get { return ResourceManager.GetString(ai.nh(25400), resourceCulture); }
        }

        public static string Macsha_All4One
        {
            get { return ResourceManager.GetString(ai.nh(25366), resourceCulture); }
        }

        public static string MatchingEvaluationMarkerInterval
        {
            get { return ResourceManager.GetString(ai.nh(25349), resourceCulture); }
        }

        public static string MoreSettings
        {
            get { return ResourceManager.GetString(ai.nh(25574), resourceCulture); }
        }

        public static string MotionJpegCamera
        {
            get { return ResourceManager.GetString(ai.nh(25579), resourceCulture); }
        }

        public static string NoDongleAttachedStatus
        {
            get { return ResourceManager.GetString(ai.nh(28185), resourceCulture); }
        }

        public static string NoRecordBecauseDisabled
        {
            get { return ResourceManager.GetString(ai.nh(25540), resourceCulture); }
        }

        public static string NotAllCamerasDaldemexStatus
        {
            get { return ResourceManager.GetString(ai.nh(24947), resourceCulture); }
        }

        public static string NotAllCamerasProfessionalStatus
        {
            get { return ResourceManager.GetString(ai.nh(28373), resourceCulture); }
        }

        public static string Note
        {
            get { return ResourceManager.GetString("Note", resourceCulture); }
        }

        public static string OK
        {
            get { return ResourceManager.GetString(ai.nh(25532), resourceCulture); }
        }

        public static string OnlyDaldemexDevicesAllowed
        {
            get { return ResourceManager.GetString(ai.nh(25012), resourceCulture); }
        }

        public static string OnlyAxisCamerasAllowed
        {
            get { return ResourceManager.GetString(ai.nh(27987), resourceCulture); }
        }

        public static string OnlyOneCameraAllowed
        {
            get { return ResourceManager.GetString(ai.nh(27978), resourceCulture); }
        }

        public static string PostRecordTime
        {
            get { return ResourceManager.GetString(ai.nh(25535), resourceCulture); }
        }

        public static string PreRecordTime
        {
            get { return ResourceManager.GetString(ai.nh(25518), resourceCulture); }
        }

        public static string RecordChannel
        {
            get { return ResourceManager.GetString(ai.nh(25500), resourceCulture); }
        }

        public static string RecordingMarkerString
        {
            get { return ResourceManager.GetString(ai.nh(25474), resourceCulture); }
        }

        public static string RecordingMarkerSummary
        {
            get { return ResourceManager.GetString(ai.nh(25208), resourceCulture); }
        }

        public static string RestartRequired
        {
            get { return ResourceManager.GetString(ai.nh(28031), resourceCulture); }
        }

        public static string Settings
        {
            get { return ResourceManager.GetString(ai.nh(25175), resourceCulture); }
        }

        public static string ShowLastRecordingImmediately
        {
            get { return ResourceManager.GetString(ai.nh(25176), resourceCulture); }
        }

        public static string ShowLivePreviewDuringRecording
        {
            get { return ResourceManager.GetString(ai.nh(25149), resourceCulture); }
        }

        public static string StaticJpegCamera
        {
            get { return ResourceManager.GetString(ai.nh(25116), resourceCulture); }
        }

        public static string TimingDevice
        {
            get { return ResourceManager.GetString(ai.nh(25101), resourceCulture); }
        }

        public static string TimingDeviceDaldemexStatus
        {
            get { return ResourceManager.GetString(ai.nh(28322), resourceCulture); }
        }

        public static string TimingDeviceNotDaldemexStatus
        {
            get { return ResourceManager.GetString(ai.nh(28313), resourceCulture); }
        }

        public static string TimingOutput
        {
            get { return ResourceManager.GetString(ai.nh(25330), resourceCulture); }
        }

        public static string TimingWindowInvalidSelection
        {
            get { return ResourceManager.GetString("TimingWindowInvalidSelection", resourceCulture); }
        }

        public static string TimingWindowTitle
        {
            get { return ResourceManager.GetString("TimingWindowTitle", resourceCulture); }
        }

        public static string TimyUsb
        {
            get { return ResourceManager.GetString(ai.nh(25319), resourceCulture); }
        }

        public static string UseTimyPcTimerChecksum
        {
            get { return ResourceManager.GetString(ai.nh(25327), resourceCulture); }
        }

        public static string Warning
        {
            get { return ResourceManager.GetString(ai.nh(25286), resourceCulture); }
        }

        public static string WarningTooLessCameras
        {
            get { return ResourceManager.GetString(ai.nh(25294), resourceCulture); }
        }

        public static string Webcams
        {
            get { return ResourceManager.GetString(ai.nh(25252), resourceCulture); }
        }
    }
}
