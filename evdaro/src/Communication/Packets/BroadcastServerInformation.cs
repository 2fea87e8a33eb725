using System;

namespace evdaro.Communication.Packets
{
    /// <summary>What a broadcast server announces: its description and TCP port.</summary>
    [Serializable]
    public class BroadcastServerInformation
    {
        public string Description { get; set; }
        public int RemotePort { get; set; }

        public BroadcastServerInformation(string description, int port)
        {
            Description = description;
            RemotePort = port;
        }
    }
}
