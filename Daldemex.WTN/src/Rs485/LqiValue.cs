/*
 * Maps link-quality enum values to display names.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class LQIValue
    {
        public enum LqiValue : byte
        {
            None = 0,
            Poor = 1,
            Medium = 2,
            Excellent = 3,
            Undefined = 255
        }

        public static string ToString(LqiValue value)
        {
            switch (value)
            {
                case LqiValue.None:
                    return "None";
                case LqiValue.Poor:
                    return "Poor";
                case LqiValue.Medium:
                    return "Medium";
                case LqiValue.Excellent:
                    return "Excellent";
                // Any value outside the four named ones falls through here, including 255 and
                // unnamed bytes such as 4.
                default:
                    return "Undefined";
            }
        }
    }
}
