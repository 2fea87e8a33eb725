using daldemex_wtn_library;

namespace WebSocketLibrary
{
    public class Tm
    {
        // TimerModul definitions

        public const byte c_C0 = (byte)'0';
        public const byte c_C1 = (byte)'1';
        public const byte c_C2 = (byte)'2';
        public const byte c_VC1 = (byte)'A';
        public const string c_V = "V"; // RS485 Old         TM -> Host  : Total Elapsed Time
        public const string c_M = "M"; // RS485 New         TM -> Host  : Total Elapsed Time

        public const int c_ChanEnabled = 1; // Channel is ON  But has no granted I*d
        public const int c_ChanOFF = 2; // Channel is OFF  also has no granted ID
        public const int c_ChanBlocked = 3; // Channel is blocked

        public const byte c_Zero = 0;
        public const byte c_CR = (byte)'\r';
        public const byte c_Space = (byte)' ';
        public const byte c_Slash = (byte)'/';
        /// <summary>
        /// Same byte as c_Space and c_Activate.
        /// </summary>
        public const byte c_ws = (byte)' ';
        public const byte c_qm = (byte)'?';
        public const byte c_b = (byte)'b';
        public const byte c_c = (byte)'c';
        public const byte c_t = (byte)'t';
        public const byte c_Activate = (byte)' ';  // channel is activated for timing purpose
        /// <summary>
        /// Same byte as c_Slash.
        /// </summary>
        public const byte c_Deactivate = (byte)'/'; // channel is deactived for timing purpose

        // Messages lenghts
        public const int c_LenPhotocellMsg = 28;
        public const int c_Len09Msg = 9;
        public const int c_Len10Msg = 10;
        public const int c_Len11Msg = 11;
        public const int c_Len12Msg = 12;
        public const int c_Len20Msg = 20;
        public const int c_Len21Msg = 21;

        // Marker logics
        public const int c_IndexCR = 26; // Idx of of Carriage Return
        public const int c_IndexZero = 27; // Idx of of 0 after Carriage Return
        public const int c_IdxZero = 0; // Idx of Zero for old prototokol
        public const int c_IdxChanID = 7;
        public const int c_IdxChanSlope = 8;
        public const string c_SignatureNSF = "NSF";
        public const int c_LengthSigNSF = 3;
        public const string c_SignatureKAMU = "KAMU";
        public const int c_LengthSigKAMU = 4;
        public const bool c_bAllowingTrailingZeros = false;
        public const bool c_bRemoveTrailingZeros = true;

        // Possible rounding rode
        public const int c_RR0_Cut = 0;
        public const int c_RR1_Up = 1;
        public const int c_RR2_Round = 2;
        public const int c_RR3_IAAF = 3;

        public const int c_P0_1_Over_1 = 0;
        public const int c_P1_1_Over_10 = 1;
        public const int c_P2_1_Over_100 = 2;
        public const int c_P3_1_Over_1000 = 3;
        public const int c_P4_1_Over_10000 = 4;

        //defines
        public const long c_MaxTimeInMicroSec = 86400000000L;
        public const double c_OneSecondInMicroSec = 1e+06;

        // SYNC
        public const string c_SYNCSTATE = "SYNCSTATE:";
        public const int c_NotSYNC = 0;
        public const int c_SYNA = 1;
        public const int c_SYNM = 2;

        // define new TM handling AS
        public const string c_RS485MODE = "RS485MODE";
        public const string c_WTN_ON = "WTN1";
        public const string c_WTN_OFF = "WTN0";
        public const string c_PortAlreadyInUse = "Port already in use";

        // Define XDCROPS Wavetrain Board
        public const string c_M_OPTIc3INIT = "OPTIc3INIT";
        public const string c_M_LogPrefix = "LOG:";
        /// <summary>
        /// Length of c_M_LogPrefix "LOG:", used to strip the prefix from a log line.
        /// </summary>
        public const int c_LogPrefixLen = 4;

        public const int c_InvalidID = -1;



        //defines for the WTN-C2 Interface
        public const byte c_WTN_C0 = 0;
        public const byte c_WTN_C1 = 1;
        public const byte c_WTN_C2 = 2;
        /// <summary>
        /// Messages on the serial line must be at least 100 ms apart.
        /// </summary>
        public const int c_WTN_MIN_DELAY = 100; //minimum delay in ms to protect the serial interface
        /// <summary>
        /// Each message is framed between SOH (0x01) and EOH (0x04).
        /// </summary>
        public const byte c_WTN_SOH = 0x01; //start of message
        public const byte c_WTN_EOH = 0x04; //end of message
    }
}
