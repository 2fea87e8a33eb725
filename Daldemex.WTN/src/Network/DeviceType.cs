/*
 * Maps device-type ids, as carried in a 16-bit field, to display labels and back again. ToString
 * and FromString share the same string constants, so a label produced by one is resolved by the
 * other, and editing a constant changes both directions at once.
 */
namespace Daldemex.WTN.Network
{
    [System.Serializable]
    public class DeviceType
    {
        #region Properties

        /// <summary>
        /// Backed by ushort to match the two-byte type field that DeviceInfo reads; UNKOWN takes
        /// the top value 0xffff, outside the listed ids.
        /// </summary>
        public enum DeviceTypeId : ushort
        {
            DEVICETYPE_WTN_V110601 = 0,
            DEVICETYPE_PR1AW_V111006 = 1,
            DEVICETYPE_CKN_V130516 = 2,
            DEVICETYPE_GAZ_WTN_V111201 = 3,
            DEVICETYPE_WTN_REV1212 = 4,
            DEVICETYPE_TIMY3WTN_V121001 = 5,
            DEVICETYPE_PB_V131212 = 6,
            DEVICETYPE_OPTICWTN_V121001 = 7,
            UNKOWN = 0xffff
        };

        /// <summary>
        /// FromString compares against these texts verbatim, so any change here alters which inputs
        /// it accepts.
        /// </summary>
        public const string WTN_110601 = "WTN (ref 110601)";
        public const string PR1AW_111006 = "PR1AW (rev 111006)";
        public const string CKN_130516 = "CKN (rev 130516)";
        public const string GAZ_111201 = "GAZ_WTN (rev 111201)";
        public const string WTN_1212 = "WTN (rev 1212)";
        public const string Timy3WTN_121001 = "Timy3WTN (rev 121001)";
        public const string PB_131212 = "PB (rev 131212)";
        public const string OPTICWTN_121001 = "OPTICWTN (rev 121001)";

        #endregion

        /// <summary>
        /// Any value outside the eight listed ids, UNKOWN included, falls to the default case and
        /// yields "&lt;unknown&gt;".
        /// </summary>
        public static string ToString(DeviceTypeId deviceType)
        {
            switch (deviceType)
            {
                case DeviceTypeId.DEVICETYPE_WTN_V110601:
                    return WTN_110601;
                case DeviceTypeId.DEVICETYPE_PR1AW_V111006:
                    return PR1AW_111006;
                case DeviceTypeId.DEVICETYPE_CKN_V130516:
                    return CKN_130516;
                case DeviceTypeId.DEVICETYPE_GAZ_WTN_V111201:
                    return GAZ_111201;
                case DeviceTypeId.DEVICETYPE_WTN_REV1212:
                    return WTN_1212;
                case DeviceTypeId.DEVICETYPE_TIMY3WTN_V121001:
                    return Timy3WTN_121001;
                case DeviceTypeId.DEVICETYPE_PB_V131212:
                    return PB_131212;
                case DeviceTypeId.DEVICETYPE_OPTICWTN_V121001:
                    return OPTICWTN_121001;
                default:
                    return "<unknown>";
            }
        }

        /// <summary>
        /// Uses string.Equals, which is ordinal and case-sensitive, so "wtn (rev 1212)" gives
        /// UNKOWN. A null argument throws NullReferenceException, and the "&lt;unknown&gt;" that
        /// ToString produces maps back to UNKOWN.
        /// </summary>
        public static DeviceTypeId FromString(string deviceType)
        {
            if (deviceType.Equals(WTN_110601)) return DeviceTypeId.DEVICETYPE_WTN_V110601;
            else if (deviceType.Equals(WTN_1212)) return DeviceTypeId.DEVICETYPE_WTN_REV1212;
            else if (deviceType.Equals(Timy3WTN_121001)) return DeviceTypeId.DEVICETYPE_TIMY3WTN_V121001;
            else if (deviceType.Equals(OPTICWTN_121001)) return DeviceTypeId.DEVICETYPE_OPTICWTN_V121001;
            else if (deviceType.Equals(PB_131212)) return DeviceTypeId.DEVICETYPE_PB_V131212;
            else if (deviceType.Equals(PR1AW_111006)) return DeviceTypeId.DEVICETYPE_PR1AW_V111006;
            else if (deviceType.Equals(CKN_130516)) return DeviceTypeId.DEVICETYPE_CKN_V130516;
            else if (deviceType.Equals(GAZ_111201)) return DeviceTypeId.DEVICETYPE_GAZ_WTN_V111201;
            else return DeviceTypeId.UNKOWN;
        }
    }
}
