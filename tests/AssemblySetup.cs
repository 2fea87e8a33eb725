using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace IDCam.Tests
{
    [TestClass]
    public static class AssemblySetup
    {
        /// <summary>Camera discovery asks this machine only.</summary>
        [AssemblyInitialize]
        public static void KeepDiscoveryOnThisMachine(TestContext context)
        {
            WebSocketLibrary.UDPBroadcastClient.DiscoveryTargetAddress = "127.0.0.1";
        }
    }
}
