/*
 * Holds the shared constants as public compile-time values in one class. It covers default port
 * numbers, the method names and feature strings with their allowed values, and the byte offsets
 * for the JPEG marker segments read by WsImageConverter.NewExtractTheTimeStamp. It also holds
 * bounds for numeric settings, URI templates with a host placeholder, and pairs of address-range
 * bounds. Because these are const fields, their values are compiled into every assembly that uses
 * them, so a change here takes effect elsewhere only after those assemblies are rebuilt.
 */
using System;


namespace WebSocketLibrary
{
    public class Def
    {
        /// <summary>
        /// Default port numbers, kept as plain ints.
        /// </summary>
        public const int c_DefTcpTimerPort = 9999;
        public const int c_DefImagePort = 8080;
        public const int c_DefZMQReadPort = 5001;
        public const int c_DefBroadcastPort = 3956;
        public const int c_DefNICBroadcastPort = 61621;

        /// <summary>
        /// Method names come in set/get pairs, one pair per value type (bool, int, float, enum and
        /// string), plus a single executeCommand entry.
        /// </summary>
        public const string c_SetBool = "setBool";
        public const string c_GetBool = "getBool";
        public const string c_SetInt = "setInt";
        public const string c_GetInt = "getInt";
        public const string c_SetFloat = "setFloat";
        public const string c_GetFloat = "getFloat";
        public const string c_SetEnum = "setEnum";
        public const string c_GetEnum = "getEnum";
        public const string c_SetString = "setString";
        public const string c_GetString = "getString";
        public const string c_Cmd_ExecuteCommand = "executeCommand";

        // Custom Values
        public const string c_Val_RecordStreamStart = "RecordStreamStart";
        public const string c_Val_RecordStreamStop = "RecordStreamStop";
        public const string c_Val_OnePushWhiteBalance = "OnePushWhiteBalance";
        public const string c_Cmd_GainValue = "GainValue";
        public const string c_Cmd_JPGCompQuality = "JPGCompressionQuality";
        public const string c_Cmd_ShutterTimeValue = "ShutterTimeValue";
        public const string c_Cmd_AutoExposure = "AutoExposure";
        /// <summary>
        /// These are upper-case "ON" and "OFF", which are different strings from the mixed-case
        /// c_Val_Off used with Gamma further down.
        /// </summary>
        public const string c_Val_AutoExposureON = "ON";                       // Auto Exposure
        public const string c_Val_AutoExposureOFF = "OFF";
        public const string c_Cmd_EP12Temperature = "DeviceEP12Temperature";

        // Custom Commands
        public const string c_Cmd_AutoGain = "AutoGain";
        public const string c_Cmd_AutoIris = "AutoIris";
        public const string c_Cmd_AutoShutterTime = "AutoShutterTime";

        // Boolean values as strings
        public const string c_Val_TrueAsString = "True";
        public const string c_Val_FalseAsString = "False";

        // Command SourceSelector and related values
        public const string c_Cmd_SourceSelector = "SourceSelector";
        /// <summary>
        /// Only one source value is defined for SourceSelector.
        /// </summary>
        public const string c_Val_Source0 = "Source0";

        // Command TriggerMode and related values
        public const string c_Cmd_TriggerMode = "TriggerMode";
        public const string c_Val_Software = "Software";         // Software Start and stop
        public const string c_Val_Untriggered = "Untriggered";       // Continous

        // Command AcquisitionMode and related values
        public const string c_Cmd_AcquisitionMode = "AcquisitionMode";
        public const string c_Val_Continuous = "Continuous";       // Continous Untriggered

        // Command OutputFormat (SelectMode) and related values: c_Imaging
        public const string c_Cmd_OutputFormat = "OutputFormat";
        /// <summary>
        /// The trailing remarks describe each format; only the string value itself is part of the
        /// constant.
        /// </summary>
        public const string c_Val_P1080 = "P1080";   // 1920x1080
        public const string c_Val_LINESCAN_1920 = "LINESCAN_1920";   // 1920x    8, mono
        public const string c_Val_LINESCAN_2016 = "LINESCAN_2016";   // 2016.    *8, color
        public const string c_Val_XGA_rotated = "XGA_rotated";       // 1018x 1016  x8, mono
        public const string c_Val_P2016_360 = "P2016_360";      // 2016.     x8, color

        // Command c_LineScanRate and related values
        public const string c_Cmd_LineScanRate = "DALDEMEXLineScanRate";

        // Command c_Cmd_FilterDetailLevel
        public const string c_Cmd_FilterDetailLevel = "FilterDetailLevel";

        // Command c_Cmd_ColorSaturationValue and related values
        public const string c_Cmd_ColorSaturationValue = "ColorSaturationValue";

        // Command c_Cmd_GevScpd and related values
        public const string c_Cmd_GevScpd = "GevSCPD";

        // Command c_Cmd_Brightness and related values
        public const string c_Cmd_Brightness = "Brightness";

        // Command c_Cmd_AutoWhiteBalance and related values
        public const string c_Cmd_AutoWhiteBalance = "AutoWhiteBalance";
        /// <summary>
        /// Numeric true and false, listed under AutoWhiteBalance, as a counterpart to the string
        /// forms c_Val_TrueAsString and c_Val_FalseAsString.
        /// </summary>
        public const int c_Val_TrueAsNumber = 1;
        public const int c_Val_FalseAsNumber = 0;

        // Command c_Cmd_TriggerBlackBalance and related values
        public const string c_Cmd_DALDEMEXTriggerBlackBalance = "DALDEMEXTriggerBlackBalance";

        // Command RotateMirror (Mirror Camera) and related values
        public const string c_Cmd_RotateMirror = "DALDEMEXRotateMirror";
        /// <summary>
        /// The four values cover each combination of rotation and mirroring: neither, rotate only,
        /// mirror only, and both.
        /// </summary>
        public const string c_Val_Normal = "Normal";
        public const string c_Val_Rotate = "Rotate";
        public const string c_Val_Mirror = "Mirror";
        public const string c_Val_RotateMirror = "RotateMirror";

        // Command: Gamma
        public const string c_Cmd_Gamma = "Gamma";
        /// <summary>
        /// Gamma values use an underscore in place of the decimal point, so Gamma2_2 stands for
        /// 2.2.
        /// </summary>
        public const string c_Val_Gamma2_2 = "Gamma2_2";
        public const string c_Val_Gamma2_0 = "Gamma2_0";
        public const string c_Val_Gamma1_8 = "Gamma1_8";
        public const string c_Val_Gamma1_55 = "Gamma1_55";
        public const string c_Val_HighContrast = "HighContrast";
        public const string c_Val_Off = "Off";

        // Command c_Cmd_ZoomSpeed, etc.
        public const string c_Cmd_ZoomSpeed = "DALDEMEXZoomSpeed";
        public const string c_Cmd_FocusSpeed = "DALDEMEXFocusSpeed";
        public const string c_Cmd_IrisSpeed = "DALDEMEXIrisSpeed";
        public const string c_Cmd_RollSpeed = "DALDEMEXRollSpeed";
        public const string c_Cmd_TiltSpeed = "DALDEMEXTiltSpeed";
        public const string c_Cmd_PanSpeed = "DALDEMEXPanSpeed";

        //Special Functions
        public const string c_Cmd_Binning = "DALDEMEXSpecialBinning";
        public const string c_Cmd_FlickerReduction = "DALDEMEXSpecialFlickerReduction";
        public const string c_Cmd_LineRateDoubling = "DALDEMEXSpecialLineRateDoubling";
        public const string c_Cmd_NoiseReduction = "DALDEMEXSpecialNoiseReduction";

        // Old additional features
        public const string c_Cmd_ImageInterval = "DALDEMEXImageInterval";
        public const string c_Cmd_StreamTimeOffset = "DALDEMEXStreamTimeOffset";

        // New autofocus commands
        public const string c_Cmd_AutoFocusStartFast = "DALDEMEXAutoFocusStartFast";
        public const string c_Cmd_AutoFocusStartFull = "DALDEMEXAutoFocusStartFull";

        public const string c_Cmd_DeviceUserDefinedName = "DeviceUserDefinedName";
        public const string c_Cmd_DeviceFPGAVersion = "DeviceFPGAVersion";

        // new motion detection commands
        public const string c_Cmd_MotionDetection = "DALDEMEXMotionDetection";
        public const string c_Cmd_MotionDetectionStartTime = "DALDEMEXMotionDetectionStartTime";
        public const string c_Cmd_MotionDetectionStopTime = "DALDEMEXMotionDetectionStopTime";

        // GVCP ports on camera for stream requests
        public const string c_Cmd_DeviceCurrentGVCPConnections = "DeviceCurrentGVCPConnections";

        // password for wireless lan access
        public const string c_Cmd_WifiPassword = "WifiPassword";

        // new finish line
        public const string c_Cmd_FinishLineOffset = "DALDEMEXLineOffset";
        /// <summary>
        /// The offset runs from -540 to 540 in steps of 2, which gives (540 - -540) / 2 + 1 = 541
        /// reachable values, with 0 among them.
        /// </summary>
        public const int c_Val_LineOffset_Max = 540;
        public const int c_Val_LineOffset_Min = -540;
        public const int c_Val_LineOffset_Inc = 2;

        /// <summary>
        /// A symmetric range from -100 to 100 with an explicit zero constant in the middle.
        /// </summary>
        public const int c_Val_MaxMzGhValue = 100;
        public const int c_Val_ZeroMzGhValue = 0;
        public const int c_Val_MinMzGhValue = -100;

        /// <summary>
        /// An upper bound of 15.
        /// </summary>
        public const int c_Val_UserCamName_Max = 15;

        public const string c_Cmd_GevCurrentIPConfigurationDHCP = "GevCurrentIPConfigurationDHCP";

        public const string c_Cmd_GevCurrentIPConfigurationPersistentIP = "GevCurrentIPConfigurationPersistentIP";

        public const string c_Cmd_GevCurrentIPAddress = "GevCurrentIPAddress";

        public const string c_Cmd_GevPersistentIPAddress = "GevPersistentIPAddress";

        public const string c_Cmd_GevPersistentSubnetMask = "GevPersistentSubnetMask";

        public const string c_Cmd_GevPersistentDefaultGateway = "GevPersistentDefaultGateway";

        public const string c_Cmd_GevPersistentDNS = "GevPersistentDNS";

        public const string c_Cmd_DALDEMEXTimermoduleConnectionStatus = "DALDEMEXTimermoduleConnectionStatus";

        /// <summary>
        /// Unlike most command names here, reset is all lower case.
        /// </summary>
        public const string c_Cmd_Reset = "reset";
        public const string c_Cmd_NotSupported = "NotSupported";

        //These constants define some details about the image conversion
        public const string c_ExtJpeg = ".jpg";

        public const string c_strUriWIPGige = "ws://{0}:9980/gige";
        public const string c_strUriWIPSystem = "ws://{0}:9980/system";

        /// <summary>
        /// Byte indices of the two SOI bytes within the image; the SOI takes two bytes, so the next
        /// segment starts at offset 2 (c_SOI_OFFSET).
        /// </summary>
        public const int c_SOI_HB = 0;
        public const int c_SOI_LB = 1;
        public const int c_SOI_OFFSET = 2;
        public const int c_APP_OFFSET = 2;

        // SOI
        public const int c_SOI_HB_ID = 0xFF;
        public const int c_SOI_LB_ID = 0xD8;

        // APPO
        public const int d3_APP0_HB = 0;
        public const int d3_APP0_LB = 1;
        public const int d3_A0LEN_HB = 2;
        public const int d3_A0LEN_LB = 3;

        /// <summary>
        /// A 4-byte field at offsets 4-7 after the APP0 marker, with B3 as the most significant
        /// byte, read through GetInt32BE.
        /// </summary>
        public const int d3_JPEG_LEN_B3 = 4;
        public const int d3_JPEG_LEN_B2 = 5;
        public const int d3_JPEG_LEN_B1 = 6;
        public const int d3_JPEG_LEN_B0 = 7;

        public const byte c_0xFF = 0xFF;

        // APP1 Marker Segment
        public const byte c_0xE1 = 0xE1;
        public const int d3_APP1_HB = 0;
        public const int d3_APP1_LB = 1;
        public const int d3_A1LEN_HB = 2;
        public const int d3_A1LEN_LB = 3;

        /// <summary>
        /// This is the payload layout counted from the APP1 marker: an 8-byte timestamp at 4-11,
        /// version at 12, a 4-byte exposure time at 13-16, gain at 17, a 2-byte line rate at 18-19,
        /// rotation at 20, mirroring at 21 and a 4-byte frame count at 22-25. The fields are packed
        /// with no gaps, so the segment needs at least 26 bytes, and moving one field shifts every
        /// field after it.
        /// </summary>
        public const int d3_TimeStamp = 4;
        public const int d3_VersionID = 12;
        public const int d3_ExposureTime = 13;
        public const int d3_Gain = 17;
        public const int d3_LineRate = 18;
        public const int d3_Rotation = 20;
        public const int d3_Mirroring = 21;
        public const int d3_FrameCount = 22;

        /// <summary>
        /// The bounds come as lower/upper pairs of dotted strings, and each pair spans a whole /16
        /// block, with the last two octets running from 0 to 255.
        /// </summary>
        public const string c_ZeroAddress = "0.0.0.0";
        public const string c_PrivateNetworkLower = "192.168.0.0";
        public const string c_PrivateNetworkUpper = "192.168.255.255";
        public const string c_LinkLocalAddressLower = "169.254.0.0";
        public const string c_LinkLocalAddressUpper = "169.254.255.255";
        public const string c_ClassAPrivateAddressLower = "10.12.0.0";
        public const string c_ClassAPrivateAddressUpper = "10.12.255.255";
        public const string c_BroadcastAddress = "255.255.255.255";

        public const string c_WirelessCamAddress = "192.168.100.1";
    }
}
