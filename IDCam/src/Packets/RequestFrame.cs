/*
 * Serializable packet with no fields; its type alone carries the meaning.
 */
using System;

namespace IDCam.Packets
{
    [Serializable]
    public class RequestFrame
    {
    }
}
