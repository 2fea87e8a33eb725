/*
 * A serializable packet with no fields, so it carries nothing beyond its type.
 */
using System;

namespace evdaro.Communication.Packets
{
    [Serializable]
    public class SystemInformation
    {
    }
}
