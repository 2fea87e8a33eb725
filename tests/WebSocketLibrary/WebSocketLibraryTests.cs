/*
 * Integration tests run the camera library against local peers from Stubs.Peers: a WebSocket
 * camera, a TCP timer module, a NetMQ JPEG publisher and a UDP discovery responder. Recorder
 * implements every owner interface the library calls back into. It turns each callback into one
 * line of text in Calls and keeps parsed replies, discovered cameras and the last JPEG. Each test
 * starts an action and then polls Recorder or the peer through WaitFor, because callbacks arrive
 * on library threads. The class runs its tests one at a time, and several of them bind ports or
 * clean up NetMQ for the whole process.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using daldemex_wtn_library;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Slip;
using NetMQ;
using Stubs.Peers;
using WebSocketLibrary;
using static IDCam.Tests.TestUtil;

namespace IDCam.Tests.WebSocket
{
    /// <summary>The owner the library reports to: each call as one line of text.</summary>
    public class Recorder : IWebSocket2Owner, ITimerModuleInterface, IJpegToProcessingStage, INetMQImageReaderInterface, IUDPBroadastClient2Owner
    {
        /// <summary>
        /// Calls is changed only under its own lock, because library threads append while the test
        /// thread reads it through Has and Count.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public readonly List<BackJSONMessage> Messages = new List<BackJSONMessage>();
        public readonly List<DiscoveryACamera> Cameras = new List<DiscoveryACamera>();
        /// <summary>
        /// Holds only the first n bytes of the block passed in, so it can be compared directly with
        /// the published frame.
        /// </summary>
        public byte[] LastJpeg;

        public void Add(string call) { lock (Calls) Calls.Add(call); }
        /// <summary>
        /// Has and Count match by prefix, so a test can check "State 0 Closed" without knowing the
        /// rest of the line.
        /// </summary>
        public bool Has(string prefix) { lock (Calls) return Calls.Any(c => c.StartsWith(prefix)); }
        public int Count(string prefix) { lock (Calls) return Calls.Count(c => c.StartsWith(prefix)); }

        public void IWsBackJSONMessageReturn(int nCamID, BackJSONMessage m) { lock (Messages) Messages.Add(m); Add("Return " + m.strParam1); }
        public void IWsOnConnectionStateChanged(int nCamID, WS_CONNECTION_STATE s, string url) { Add("State " + nCamID + " " + s + " " + url); }
        public void IWsAnExceptionHasOccurred(int nCamID, string ex, WS_CONNECTION_STATE s) { Add("Exception " + ex); }
        public void IWsMessageReturnedWithError(int nCamID, string error, string json) { Add("Error " + error); }
        public void IWsRegisteredEventOccurred(int nCamID, BackJSONEvent e) { Add("Event " + nCamID + " " + e.strName + " " + e.oParValue); }
        public void ITmTimerModuleIsConnected(string data) { Add("Connected " + data); }
        public void ITmTcpExceptionConnectionTimeoutOrAborted(int code) { Add("Aborted " + code); }
        public void ITmTcpMissingMsgAnswerTimeout(TMSendMessage m, int n) { Add("Timeout " + m.strCommandString + " " + n); }
        public void ITmTcpNativeErrorOnSending(int code, string detail) { Add("SendError " + code); }
        /// <summary>
        /// The channel and slope bytes are written as characters, followed by the time, a bar and
        /// the last argument. This is the text the impulse checks match against.
        /// </summary>
        public void ITmNewChannelTransitionEvent(byte chan, byte slope, string time, string zero) { Add("Impulse " + (char)chan + (char)slope + time + "|" + zero); }
        public void ITmBlockedChannelTransitionEvent(byte chan, byte slope, string time, string zero) { Add("Blocked " + (char)chan + (char)slope + time + "|" + zero); }
        public void ITmTimeSynchronizationCommandSent(int cam, int mode) { Add("SyncSent " + cam); }
        public void ITmTimerModuleSWVersion(int cam, string version) { Add("Version " + cam + " " + version); }
        public void ITmTimerModuleKAMUSetting(int cam, string kamu) { Add("Kamu " + cam + " " + kamu); }
        public void ITmTimerModuleTcpPortAlreadyInUse(int cam) { Add("PortInUse " + cam); }
        public void ITmOPTIc3InitMessageFromTimerModule(int cam) { Add("Init " + cam); }
        public void ITmAskedSynchronisationState(int cam, int state) { Add("SyncState " + cam + " " + state); }
        public void IAsyJpegImageBlock(byte[] jpeg, int n) { LastJpeg = jpeg.Take(n).ToArray(); Add("Jpeg " + n); }
        public void INetMQTerminationMessage(string m) { Add("Terminated " + m); }
        public void INetMQThreadConnectException(string m) { Add("ConnectException " + m); }
        /// <summary>
        /// The response address goes into the line; the parsed camera goes into Cameras for field
        /// checks.
        /// </summary>
        public void IUBc2OGotDiscoveryResponse(AdapterInfo a, IPAddress ip, DiscoveryACamera c) { lock (Cameras) Cameras.Add(c); Add("Camera " + ip); }
        public void IUBc2ODiscoverTimeOutOccurred(AdapterInfo a) { Add("DiscoveryTimeout " + a.hAdapterIPAddress); }
    }

    [TestClass]
    [DoNotParallelize]
    public class WebSocketLibraryTests
    {
        [TestMethod]
        public void WebSocketControlGetsSetsAndReceivesEvents()
        {
            int port = FreePort();
            using (var camera = new CameraWsServer(port))
            {
                // The camera answers gets from Values, answers Broken with error code 5, and never
                // answers Mute, which the last step relies on.
                camera.Values["GainValue"] = 12;
                camera.Errors["Broken"] = new KeyValuePair<int, string>(5, "Invalid value");
                camera.Silent.Add("Mute");
                var owner = new Recorder();
                var controller = new WebSocketController();
                controller.RegisterTheIWebSocket2Owner(owner);
                string url = "ws://127.0.0.1:" + port + "/gige";
                controller.CreateAndConnectTheClientWebSocket(url);
                // The state callback reports camera id 0, the state and the URL, so the whole line
                // confirms the connection to this exact URL.
                Assert.IsTrue(WaitFor(() => owner.Has("State 0 Connected " + url)));

                // The first call returns 1, and the JSON the camera receives carries id 1.
                Assert.AreEqual(1, controller.WsGvcpCall(Def.c_GetInt, "GainValue"));
                Assert.IsTrue(WaitFor(() => owner.Messages.Count == 1));
                Assert.AreEqual("{\"channel\":\"control\",\"id\":1,\"method\":\"getInt\",\"params\":[\"GainValue\"]}", camera.Received[0]);
                BackJSONMessage reply = owner.Messages[0];
                Assert.AreEqual("System.Int32", reply.strType);
                Assert.AreEqual("GainValue", reply.strParam1);
                Assert.AreEqual(12, reply.nResult);

                controller.WsGvcpCall(Def.c_SetInt, "GainValue", 20L);
                // The stub is expected to store an Int32. 20.Equals on a boxed long 20 would be
                // false, so the check holds only once the stored value is an int.
                Assert.IsTrue(WaitFor(() => 20.Equals(camera.Values["GainValue"])));

                controller.WsGvcpCall(Def.c_GetInt, "Broken");
                Assert.IsTrue(WaitFor(() => owner.Has("Error ")));
                // The error callback text must contain the camera's code and message in this form.
                StringAssert.Contains(owner.Calls.First(c => c.StartsWith("Error ")), "code=5 message=Invalid value");

                controller.WsRegisterNotifications("DeviceEP12Temperature");
                // The camera has now received four messages: the getInt, the setInt, the failing
                // getInt and the registration. The count shows the registration has arrived before
                // the event is pushed.
                Assert.IsTrue(WaitFor(() => camera.Received.Count == 4));
                camera.PushEvent("DeviceEP12Temperature", 54);
                Assert.IsTrue(WaitFor(() => owner.Has("Event 0 DeviceEP12Temperature 54")));

                // An unanswered request holds the next one back until its wait runs out.
                controller.WsGvcpCall(Def.c_GetInt, "Mute");
                // The fifth message is the Mute request, which stays unanswered.
                Assert.IsTrue(WaitFor(() => camera.Received.Count == 5));
                var watch = System.Diagnostics.Stopwatch.StartNew();
                controller.WsGvcpCall(Def.c_GetInt, "GainValue");
                Assert.IsTrue(WaitFor(() => camera.Received.Count == 6, 4000));
                // The next request reaches the camera only after at least 1200 ms, while the
                // unanswered Mute request holds it back; 4000 ms bounds the wait.
                Assert.IsTrue(watch.ElapsedMilliseconds >= 1200, watch.ElapsedMilliseconds.ToString());
                controller.DisconnectTheCamera();
            }
        }

        [TestMethod]
        public void WebSocketToAClosedPortReportsClosedAndSendsNothing()
        {
            var owner = new Recorder();
            var controller = new WebSocketController();
            controller.RegisterTheIWebSocket2Owner(owner);
            int port = FreePort();
            controller.CreateAndConnectTheClientWebSocket("ws://127.0.0.1:" + port + "/gige");
            // A connection refused on the free port is reported as state Closed for camera 0.
            Assert.IsTrue(WaitFor(() => owner.Has("State 0 Closed")));
            // A call still returns 1 while the link is closed.
            Assert.AreEqual(1, controller.WsGvcpCall(Def.c_GetInt, "GainValue"));

            // A malformed address does not take the earlier link back, even once its camera is up.
            using (new CameraWsServer(port))
            {
                controller.CreateAndConnectTheClientWebSocket("not a url");
                // The wait gives a reconnect time to show up, and the assert checks that none did.
                Thread.Sleep(500);
                Assert.IsFalse(owner.Has("State 0 Connected"));
            }
        }

        /// <summary>
        /// Connects with camera id 7 and waits up to 8 s for CLR, the last command of the start-up
        /// sequence checked below.
        /// </summary>
        private static TimerModuleController ConnectTimerModule(TimerModuleServer module, Recorder owner)
        {
            var controller = new TimerModuleController();
            controller.RegisterTheITimerModuleInterface(owner);
            Assert.IsTrue(controller.ConnectToTheTimerModule("127.0.0.1", module.Port, 7));
            Assert.IsTrue(WaitFor(() => module.Commands.Contains("CLR"), 8000));
            return controller;
        }

        [TestMethod]
        public void TimerModuleConnectsAndReportsWhatItSends()
        {
            using (var module = new TimerModuleServer())
            {
                var owner = new Recorder();
                var controller = ConnectTimerModule(module, owner);
                Assert.IsTrue(owner.Has("Connected 127.0.0.1:" + module.Port));
                // The start-up commands arrive in this exact order.
                CollectionAssert.AreEqual(new[] { "NSF?", "GETSYNCSTATE?", "EDGE:1:B", "EDGE:0:B", "DTK1B00.00", "DTK0B00.01", "KAMU1111", "CLR" }, module.Commands.ToArray());
                // The version and sync-state replies of the module are reported with camera id 7.
                Assert.IsTrue(owner.Has("Version 7 010203"));
                Assert.IsTrue(owner.Has("SyncState 7 1"));

                // Event records end in a carriage return and a zero byte; the line that says the
                // port is busy ends with a newline and a carriage return instead.
                module.Push(Encoding.ASCII.GetBytes(" 0001 C0  12:34:56.7890 00\r\0"));
                Assert.IsTrue(WaitFor(() => owner.Has("Impulse 0 12:34:56.7890| ")));
                module.Push(Encoding.ASCII.GetBytes("b0001 C1  12:34:57.0000 00\r\0"));
                Assert.IsTrue(WaitFor(() => owner.Has("Blocked 1 12:34:57.0000|b")));
                module.Push(Encoding.ASCII.GetBytes("Port already in use\n\r"));
                Assert.IsTrue(WaitFor(() => owner.Has("PortInUse 7")));
                module.Push(Encoding.ASCII.GetBytes("OPTIc3INIT\r\0"));
                Assert.IsTrue(WaitFor(() => owner.Has("Init 7")));

                controller.SetTheHeatID(7);
                // Heat id 7 goes out as a four-digit, zero-padded number after "#".
                Assert.IsTrue(WaitFor(() => module.Commands.Contains("#0007")));

                module.Silent.Add("PRE3");
                controller.SetThePrecision(3);
                // PRE3 is never answered, so the missing-answer callback fires within 4 s.
                Assert.IsTrue(WaitFor(() => owner.Has("Timeout PRE3"), 4000));
                // The second argument of that callback is expected to be 20.
                StringAssert.EndsWith(owner.Calls.First(c => c.StartsWith("Timeout PRE3")), " 20");

                // A module that closes the link is connected to again.
                module.DropClient();
                // A second CLR shows that the whole start-up sequence was sent again after the
                // module dropped the link.
                Assert.IsTrue(WaitFor(() => { lock (module.Commands) return module.Commands.Count(c => c == "CLR") == 2; }, 8000));

                controller.Disconnect(true);
                // An address with an octet above 255 is rejected and the call returns false.
                Assert.IsFalse(controller.ConnectToTheTimerModule("127.0.0.300", module.Port, 7));
            }
        }

        [TestMethod]
        public void WtnSettingsAreTunnelledInRs485Mode()
        {
            using (var module = new TimerModuleServer())
            {
                var owner = new Recorder();
                var controller = ConnectTimerModule(module, owner);
                // Only the bytes sent after the start-up sequence are compared.
                int before = module.Raw.Length;
                controller.SetWtnRadioPower(0x32);

                var power = new RFPowerCommand { Power = (RFPower)0x32 };
                power.CalculateChecksum();
                var leave = new OptiLeaveRs485ModeCommand(2);
                leave.CalculateChecksum();
                // The expected stream is ASCII "RS485MODE\r", then the SLIP-framed radio power
                // command, then the leave-RS485 command framed twice. Each command has its
                // checksum computed, as the controller's must be.
                byte[] expected = Encoding.ASCII.GetBytes("RS485MODE\r").Concat(DaldemexSLIPer.Slip(power.GetBytes()))
                    .Concat(DaldemexSLIPer.Slip(leave.GetBytes())).Concat(DaldemexSLIPer.Slip(leave.GetBytes())).ToArray();
                Assert.IsTrue(WaitFor(() => module.Raw.Length >= before + expected.Length));
                CollectionAssert.AreEqual(expected, module.Raw.Skip(before).Take(expected.Length).ToArray());
                controller.Disconnect(true);
            }
        }

        [TestMethod]
        public void TimerModuleWithoutAPeer()
        {
            var owner = new Recorder();
            var controller = new TimerModuleController();
            controller.RegisterTheITimerModuleInterface(owner);
            // With no module connected, this method still reports an init message, and for camera
            // 0, not 7.
            controller.DoTheTestMethode();
            Assert.IsTrue(owner.Has("Init 0"));

            // Connect returns true even when nothing listens. The connection is attempted later,
            // and the sleep shows it never reports Connected.
            Assert.IsTrue(controller.ConnectToTheTimerModule("127.0.0.1", FreePort(), 7));
            Thread.Sleep(500);
            Assert.IsFalse(owner.Has("Connected"));
            controller.Disconnect(true);
        }

        [TestMethod]
        public void JpegStreamFramesReachTheProcessingStage()
        {
            int port = FreePort();
            // The timestamp, frame count and line rate go into the frame header;
            // JpegHeaderAndImageDecode reads them back.
            byte[] frame = JpegFramePublisher.BuildFrame(1714557599000000, 4242, 2);
            var owner = new Recorder();
            var reader = new ImageNetMQReaderThread();
            try
            {
                using (var publisher = new JpegFramePublisher(port))
                {
                    // The frame is sent again and again, because a subscriber that connects after
                    // a publish misses it.
                    publisher.StartRepeating(frame);
                    reader.SetTheThreadParameter(new IMZMQ_THREAD_PARAMETER { strConnectUrl = "tcp://127.0.0.1:" + port, hIToRecordingStage = owner }, owner);
                    var thread = new Thread(reader.ThreadProc) { IsBackground = true };
                    thread.Start();
                    // The reported length must equal the whole frame, and the bytes must match.
                    Assert.IsTrue(WaitFor(() => owner.Has("Jpeg " + frame.Length), 3000));
                    CollectionAssert.AreEqual(frame, owner.LastJpeg);
                    publisher.Stop();
                    Thread.Sleep(300);
                    // With no frames coming, a leave request still ends the reader.
                    reader.ThreadLeaveWorkingLoop();
                    Assert.IsTrue(thread.Join(3000));
                }

                var broken = new Recorder();
                var badReader = new ImageNetMQReaderThread();
                // A URL without a port makes the reader thread report a connect exception.
                badReader.SetTheThreadParameter(new IMZMQ_THREAD_PARAMETER { strConnectUrl = "tcp://127.0.0.1", hIToRecordingStage = broken }, broken);
                new Thread(badReader.ThreadProc) { IsBackground = true }.Start();
                Assert.IsTrue(WaitFor(() => broken.Has("ConnectException")));
            }
            finally
            {
                // NetMQ cleanup runs for the whole process without waiting, even when an assert
                // above failed.
                NetMQConfig.Cleanup(false);
            }
        }

        [TestMethod]
        public void JpegHeaderAndImageDecode()
        {
            byte[] frame = JpegFramePublisher.BuildFrame(1714557599000000, 4242, 2);
            var header = new JPEG_HDR_C();
            // The header fields are filled from the frame's bytes.
            WsImageConverter.NewExtractTheTimeStamp(ref header, frame.Length, frame);
            Assert.AreEqual(1714557599000000, header.n64TimeStamp);
            Assert.AreEqual(4242, header.n32FrameCount);
            Assert.AreEqual(2, header.n16LineRate);
            var image = WsImageConverter.ByteArrayToImage(frame);
            Assert.AreEqual(16, image.Width);
            Assert.AreEqual(8, image.Height);
            Assert.IsNotNull(WsImageConverter.ConvertImage2Bitmap(image));

            var untouched = new JPEG_HDR_C();
            // A 4-byte block leaves the header at zero, and the image conversion returns null
            // instead of throwing.
            WsImageConverter.NewExtractTheTimeStamp(ref untouched, 4, new byte[] { 1, 2, 3, 4 });
            Assert.AreEqual(0, untouched.n64TimeStamp);
            Assert.IsNull(WsImageConverter.ByteArrayToImage(new byte[] { 1, 2, 3, 4 }));
        }

        [TestMethod]
        public void DiscoveryFindsACameraOrTimesOut()
        {
            // The responder listens on the port the client sends discovery packets to, and records
            // each request.
            using (var responder = new GvcpDiscoveryResponder(UDPBroadcastClient.DiscoveryTargetPort))
            {
                var owner = new Recorder();
                var adapter = new AdapterInfo { hAdapterIPAddress = IPAddress.Loopback, nAdapterID = 0 };
                using (var client = new UDPBroadcastClient(adapter))
                {
                    client.RegisterTheIUDPBroadastClient2Owner(owner);
                    client.CreateTheUdpSocket();
                    // The client binds on loopback, so both the broadcast and the response stay on
                    // this host.
                    client.BindTheNICAdapterToEndpoint(IPAddress.Loopback, Def.c_DefNICBroadcastPort);
                    client.BeginReceiveUdpPacketFrom();
                    client.SendTheBroadcastPackage(0);
                    Assert.IsTrue(WaitFor(() => owner.Cameras.Count == 1));
                    // The captured request must match these bytes exactly.
                    CollectionAssert.AreEqual(new byte[] { 0x42, 0x11, 0x00, 0x02, 0x00, 0x00, 0x00, 0x01 }, responder.Requests[0]);
                    DiscoveryACamera camera = owner.Cameras[0];
                    Assert.AreEqual("127.0.0.1", camera.hCamResponseIPAddress.ToString());
                    Assert.AreEqual("00:11:22:AA:BB:CC", camera.strCamMacAddress);
                    Assert.AreEqual("finish-cam", camera.strCamUserName);
                    Assert.AreEqual("1.2.3", camera.strQ7SwVersion);
                    Assert.AreEqual("SN0042", camera.strSerialNumber);
                    Assert.AreEqual("127.0.0.1", camera.strPCNicIPAddress);
                    Assert.AreEqual(1, camera.nTimerModulIsUsedFlag);

                    responder.Silent = true;
                    client.SendTheBroadcastPackage(1);
                    // With the responder silent, these ticks are enough to end the second
                    // discovery in one timeout callback, and no camera is added.
                    for (int i = 0; i < 12; i++)
                        client.DoTheTimerTick();
                    Assert.AreEqual(1, owner.Count("DiscoveryTimeout"));
                    Assert.AreEqual(1, owner.Cameras.Count);
                }
            }
        }

        [TestMethod]
        public void AddressRangeHoldsItsBorders()
        {
            var range = new IPAddressRange(IPAddress.Parse("192.168.0.0"), IPAddress.Parse("192.168.255.255"));
            Assert.IsTrue(range.IsThisAddressInRange(IPAddress.Parse("192.168.1.5")));
            Assert.IsFalse(range.IsThisAddressInRange(IPAddress.Parse("192.169.0.1")));
            // An IPv6 address is never in an IPv4 range, even when compared with these borders.
            Assert.IsFalse(range.IsThisAddressInRange(IPAddress.IPv6Loopback));
        }
    }
}
