/*
 * Integration tests for Communication ports over TCP, UDP, broadcast discovery, serial and
 * main/backup switching, plus the port dialogs. Tests take fresh ports from FreePort and talk over
 * loopback, often through raw sockets, so they control exactly which bytes arrive and when. Ports
 * made by Open are kept in a list and disconnected in Cleanup, so no listener outlives its test.
 * Collect adds events to a list under a lock because ports raise them on their own threads; checks
 * that enumerate a list that may still grow take the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Communication;
using evdaro.Communication.MainBackup;
using evdaro.Communication.Packets;
using evdaro.UserInterfaces;
using Stubs.Peers;
using static IDCam.Tests.TestUtil;

namespace IDCam.Tests.Communication
{
    [TestClass]
    public class CommunicationTests
    {
        /// <summary>
        /// Holds every port made by Open, and ones added by hand, so Cleanup can disconnect them.
        /// </summary>
        private readonly List<evdaro.Communication.Communication> ports = new List<evdaro.Communication.Communication>();

        /// <summary>
        /// Registers the port before connecting, so it is cleaned up even if Connect throws.
        /// </summary>
        private evdaro.Communication.Communication Open(CommunicationSettings settings)
        {
            var port = new evdaro.Communication.Communication(settings);
            ports.Add(port);
            port.Connect();
            return port;
        }

        /// <summary>
        /// The action receives the recording handler, which lets one helper attach to events of any
        /// args type, as in Collect&lt;LineReceivedEventArgs&gt;(h =&gt; port.LineReceived += h).
        /// </summary>
        private static List<T> Collect<T>(Action<EventHandler<T>> subscribe)
        {
            var list = new List<T>();
            subscribe((s, e) => { lock (list) list.Add(e); });
            return list;
        }

        [TestCleanup]
        public void Cleanup()
        {
            foreach (var port in ports)
                port.Disconnect();
        }

        [TestMethod]
        public void TcpTextLinesTravelBothWays()
        {
            int p = FreePort();
            // With false this server is used for text lines; the object tests pass true.
            var server = Open(CommunicationSettings.CreateTcpServer(p, false));
            // A server is Connected as soon as it listens, before any client arrives.
            Assert.AreEqual(enumConnectionState.Connected, server.ConnectionState);
            var serverLines = Collect<LineReceivedEventArgs>(h => server.LineReceived += h);
            var client = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p, false));
            var clientLines = Collect<LineReceivedEventArgs>(h => client.LineReceived += h);
            Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected && server.ConnectedClients.Count == 1));

            // Lines end at carriage returns, so one write yields two lines.
            client.SendPlain("a\rb\r");
            Assert.IsTrue(WaitFor(() => serverLines.Count == 2));
            CollectionAssert.AreEqual(new[] { "a", "b" }, serverLines.Select(l => l.Line).ToArray());

            // The client receives x as a whole line.
            server.SendEncapsulated("x");
            Assert.IsTrue(WaitFor(() => clientLines.Count == 1));
            Assert.AreEqual("x", clientLines[0].Line);

            client.Disconnect();
            // Disconnect is synchronous on the client; the server notices the closed socket later
            // and drops it from ConnectedClients.
            Assert.AreEqual(enumConnectionState.Disconnected, client.ConnectionState);
            Assert.IsTrue(WaitFor(() => server.ConnectedClients.Count == 0));

            // Lines sent at once on connecting arrive, and an empty line is a line of its own.
            serverLines.Clear();
            byte[] bibs = Encoding.ASCII.GetBytes("bib 5\r\rbib 6\rbib 7\r");
            var raws = new List<TcpClient>();
            // Twenty raw clients each write four lines right after connecting, 80 in all. Lines
            // from different connections may interleave, so only the contents are compared, not
            // their order.
            for (int i = 0; i < 20; i++)
            {
                raws.Add(new TcpClient("127.0.0.1", p));
                raws[i].GetStream().Write(bibs, 0, bibs.Length);
            }
            Assert.IsTrue(WaitFor(() => serverLines.Count == 80), serverLines.Count.ToString());
            CollectionAssert.AreEquivalent(Enumerable.Repeat(new[] { "bib 5", "", "bib 6", "bib 7" }, 20).SelectMany(l => l).ToArray(), serverLines.Select(l => l.Line).ToArray());
            raws.ForEach(r => r.Close());
        }

        [TestMethod]
        public void TcpObjectsArriveWholeAndInOrder()
        {
            int p = FreePort();
            // With true on both ends, the ports exchange serialized objects instead of lines.
            var server = Open(CommunicationSettings.CreateTcpServer(p, true));
            var serverObjects = Collect<ObjectReceivedEventArgs>(h => server.ObjectReceived += h);
            var client = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p, true));
            var clientObjects = Collect<ObjectReceivedEventArgs>(h => client.ObjectReceived += h);
            Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected && server.ConnectedClients.Count == 1));

            // The socket object does not arrive, only the Ping does, so the server's count is 1
            // and its first entry is the Ping.
            client.Send(new TcpClient());
            client.Send(new Ping());
            server.Send(new Ping());
            Assert.IsTrue(WaitFor(() => serverObjects.Count == 1 && clientObjects.Count == 1));
            Assert.IsInstanceOfType(serverObjects[0].Object, typeof(Ping));
            Assert.IsInstanceOfType(clientObjects[0].Object, typeof(Ping));

            // Two objects in one write, then one split over two writes; the last one holds the delimiter.
            var buffer = new BufferProcessing();
            // GetSerializedObject gives the bytes that one object takes on the wire, so writing
            // two back to back checks that one read is split into two objects.
            byte[] two = buffer.GetSerializedObject("one").Concat(buffer.GetSerializedObject("two")).ToArray();
            byte[] third = buffer.GetSerializedObject(evdaro.Communication.Communication.Delimiter);
            using (var raw = new System.Net.Sockets.TcpClient("127.0.0.1", p))
            {
                var stream = raw.GetStream();
                stream.Write(two, 0, two.Length);
                // Only the first 10 bytes go out; the sleep lets the server read them alone before
                // the rest follows.
                stream.Write(third, 0, 10);
                stream.Flush();
                System.Threading.Thread.Sleep(200);
                stream.Write(third, 10, third.Length - 10);
                Assert.IsTrue(WaitFor(() => serverObjects.Count == 4));
            }
            Assert.AreEqual("one", serverObjects[1].Object);
            Assert.AreEqual("two", serverObjects[2].Object);
            // The delimiter sent as a byte array payload is rebuilt intact instead of cutting its
            // object short.
            CollectionAssert.AreEqual(evdaro.Communication.Communication.Delimiter, (byte[])serverObjects[3].Object);

            // A frame arrives; an object of a type that no port exchanges is not made.
            using (var raw = new System.Net.Sockets.TcpClient("127.0.0.1", p))
            {
                byte[] uri = buffer.GetSerializedObject(new Uri("http://127.0.0.1/"));
                raw.GetStream().Write(uri, 0, uri.Length);
                // The Uri comes through a raw socket and the Frame through the client, so they
                // travel on different connections. The Frame, the fifth object, keeps its 2-pixel
                // bitmap.
                client.Send(new IDCam.Packets.Frame { Timestamp = new evdaro.Competition.Time(), Bitmap = new System.Drawing.Bitmap(2, 2) });
                Assert.IsTrue(WaitFor(() => serverObjects.Count == 5));
                // The socket stays open a little longer, so a late Uri would show up as a sixth
                // object.
                System.Threading.Thread.Sleep(300);
            }
            Assert.AreEqual(2, ((IDCam.Packets.Frame)serverObjects[4].Object).Bitmap.Width);
            Assert.AreEqual(5, serverObjects.Count);
        }

        [TestMethod]
        public void TcpClientRetriesUntilTheServerIsBack()
        {
            int p = FreePort();
            var client = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p, false));
            var states = Collect<PortConnectionStateChangedEventArgs>(h => client.PortConnectionStateChanged += h);
            // A client with no server reports Connecting while it retries. The list is locked
            // because it is enumerated while events may still arrive.
            Assert.IsTrue(WaitFor(() => { lock (states) return states.Count(s => s.ConnectionState == enumConnectionState.Connecting) >= 1; }, 4000));
            Assert.AreNotEqual(enumConnectionState.Connected, client.ConnectionState);

            var server = Open(CommunicationSettings.CreateTcpServer(p, false));
            Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected));
            // The same server object listens again after Disconnect and Connect, and the client
            // finds it without being told.
            server.Disconnect();
            Assert.IsTrue(WaitFor(() => client.ConnectionState != enumConnectionState.Connected));
            server.Connect();
            Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected));

            // With an empty host the client never tries: after 2.5 s it is still Disconnected and
            // has raised no state change.
            var noHost = Open(CommunicationSettings.CreateTcpClient("", p, false));
            var noHostStates = Collect<PortConnectionStateChangedEventArgs>(h => noHost.PortConnectionStateChanged += h);
            System.Threading.Thread.Sleep(2500);
            Assert.AreEqual(enumConnectionState.Disconnected, noHost.ConnectionState);
            Assert.AreEqual(0, noHostStates.Count);
        }

        [TestMethod]
        public void UdpSenderReachesReceiver()
        {
            int p = FreePort();
            var receiver = Open(CommunicationSettings.CreateUdpReceiver(p, false, false));
            // A UDP receiver reports Established rather than Connected.
            Assert.AreEqual(enumConnectionState.Established, receiver.ConnectionState);
            var lines = Collect<LineReceivedEventArgs>(h => receiver.LineReceived += h);
            var sender = Open(CommunicationSettings.CreateUdpSender("127.0.0.1", p, false, false));
            // An empty datagram does not end the listening.
            using (var udp = new UdpClient())
                udp.Send(new byte[0], 0, "127.0.0.1", p);
            sender.SendEncapsulated("hello");
            Assert.IsTrue(WaitFor(() => lines.Count == 1));
            Assert.AreEqual("hello", lines[0].Line);

            // An object of a type that no port exchanges is not made; the next object arrives.
            int q = FreePort();
            // The last flag selects object mode for UDP, as true does for TCP.
            var objectReceiver = Open(CommunicationSettings.CreateUdpReceiver(q, false, true));
            var objects = Collect<ObjectReceivedEventArgs>(h => objectReceiver.ObjectReceived += h);
            var objectSender = Open(CommunicationSettings.CreateUdpSender("127.0.0.1", q, false, true));
            objectSender.Send(new Uri("http://127.0.0.1/"));
            objectSender.Send(new Ping());
            Assert.IsTrue(WaitFor(() => objects.Count == 1));
            Assert.IsInstanceOfType(objects[0].Object, typeof(Ping));

            // Objects from a host other than the only one reported are dropped too.
            objectReceiver.Settings.UdpReceiveSettings.RemoteHostOnly = "127.0.0.2";
            // The RemoteHostOnly change above applies to the running receiver without a reconnect.
            objectSender.Send(new Ping());
            System.Threading.Thread.Sleep(500);
            Assert.AreEqual(1, objects.Count);

            // The sender and the receiver work again after a Disconnect.
            int r = FreePort();
            // The receiver and sender share one settings object whose send target is the receive
            // port, so bytes go from one to the other over loopback.
            var udpSettings = CommunicationSettings.CreateUdpReceiver(r, false, false);
            udpSettings.UdpSendSettings.RemoteHost = "127.0.0.1";
            udpSettings.UdpSendSettings.RemotePort = r;
            var changed = new List<string>();
            // PropertyChanged reports the changed property's name, and the single assignment below
            // raises exactly one event.
            udpSettings.UdpSendSettings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            udpSettings.UdpSendSettings.BroadcastOnAllPortsSeperately = false;
            CollectionAssert.AreEqual(new[] { "BroadcastOnAllPortsSeperately" }, changed);
            var udpReceive = new evdaro.Communication.Udp.UdpReceive(null, udpSettings);
            var udpSend = new evdaro.Communication.Udp.UdpSend(null, udpSettings);
            var received = Collect<BytesReceivedEventArgs>(h => udpReceive.BytesReceived += h);
            // The Connect, Disconnect, Connect order checks that both sockets can be reopened; the
            // single byte must then arrive exactly once.
            udpReceive.Connect();
            udpSend.Connect();
            udpReceive.Disconnect();
            udpSend.Disconnect();
            udpReceive.Connect();
            udpSend.Connect();
            udpSend.Send(new byte[] { 42 });
            Assert.IsTrue(WaitFor(() => received.Count == 1));
            udpReceive.Disconnect();
            udpSend.Disconnect();
        }

        [TestMethod]
        public void BroadcastClientFindsTheServerAndConnects()
        {
            int udp = FreePort(), tcp = FreePort();
            // The server takes connections on the TCP port and announces it over UDP; the
            // one-second interval keeps the test short.
            var settings = CommunicationSettings.CreateBroadcastServer("127.0.0.1", udp, tcp);
            settings.BroadcastServerSettings.BroadcastOnAllPortsSeperately = false;
            settings.BroadcastServerSettings.BroadcastUdpIntervalSeconds = 1;
            settings.BroadcastServerSettings.Description = "finish";
            var server = Open(settings);
            var serverObjects = Collect<ObjectReceivedEventArgs>(h => server.ObjectReceived += h);
            // Built without Open so that BroadcastAdvertisementReceived is subscribed before
            // Connect; it is added to ports by hand for cleanup.
            var client = new evdaro.Communication.Communication(CommunicationSettings.CreateBroadcastClient(udp));
            ports.Add(client);
            var adverts = Collect<BroadcastAdvertisementReceivedEventArgs>(h => client.BroadcastAdvertisementReceived += h);
            client.Connect();

            // The client knows only the UDP port, so it must learn the TCP port from an
            // advertisement before connecting; this can take several intervals.
            Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected, 10000));
            Assert.AreEqual("finish", adverts[0].BroadcastInformation.Description);
            Assert.AreEqual(tcp, adverts[0].RemotePort);
            client.Send(new Ping());
            Assert.IsTrue(WaitFor(() => { lock (serverObjects) return serverObjects.Any(o => o.Object is Ping); }));
        }

        [TestMethod]
        public void ContinuousPingsReachTheServer()
        {
            int p = FreePort();
            var server = Open(CommunicationSettings.CreateTcpServer(p, true));
            var objects = Collect<ObjectReceivedEventArgs>(h => server.ObjectReceived += h);
            var client = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p, true));
            Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected));
            // Pings start only after the connection is up, and at least two must reach the server.
            client.ContinouosPings = true;
            Assert.IsTrue(WaitFor(() => { lock (objects) return objects.Count(o => o.Object is Ping) >= 2; }, 3500));

            // Objects sent from two threads while the pings go on all arrive whole.
            var start = new System.Threading.Barrier(2);
            // The barrier releases both threads together, so their 1000 sends each overlap each
            // other and the pings. Every string, such as 0:17 or 1:999, must arrive whole, 2000 in
            // all.
            var senders = Enumerable.Range(0, 2).Select(t => new System.Threading.Thread(() =>
            {
                start.SignalAndWait();
                for (int i = 0; i < 1000; i++)
                    client.Send(t + ":" + i);
            })).ToList();
            senders.ForEach(t => t.Start());
            senders.ForEach(t => t.Join());
            Func<int> strings = () => { lock (objects) return objects.Count(o => o.Object is string); };
            Assert.IsTrue(WaitFor(() => strings() == 2000), strings().ToString());
            client.ContinouosPings = false;
        }

        [TestMethod]
        public void MultipleCommunicationFansOutAndMergesEvents()
        {
            int p1 = FreePort(), p2 = FreePort();
            // Two servers in one group; Ports exposes them so they can be added to ports for
            // cleanup.
            var group = new MultipleCommunication(new[] { CommunicationSettings.CreateTcpServer(p1, false), CommunicationSettings.CreateTcpServer(p2, false) });
            ports.AddRange(group.Ports);
            var lines = Collect<LineReceivedEventArgs>(h => group.LineReceived += h);
            // Before Connect the group is Disconnected; after it, with both servers listening, the
            // group is Connected.
            Assert.AreEqual(enumConnectionState.Disconnected, group.ConnectionState);
            group.Connect();
            Assert.AreEqual(enumConnectionState.Connected, group.ConnectionState);

            var c1 = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p1, false));
            var c2 = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p2, false));
            var got1 = Collect<LineReceivedEventArgs>(h => c1.LineReceived += h);
            var got2 = Collect<LineReceivedEventArgs>(h => c2.LineReceived += h);
            Assert.IsTrue(WaitFor(() => group.Ports.All(port => port.ConnectedClients.Count == 1)));
            // A send on the group goes out on every port, so each client gets one line.
            group.SendEncapsulated("all");
            Assert.IsTrue(WaitFor(() => got1.Count == 1 && got2.Count == 1));
            c1.SendPlain("one\r");
            c2.SendPlain("two\r");
            Assert.IsTrue(WaitFor(() => lines.Count == 2));
            // LineReceived from both ports is merged into the group's event, and the order between
            // ports is not fixed.
            CollectionAssert.AreEquivalent(new[] { "one", "two" }, lines.Select(l => l.Line).ToArray());

            group.Ports[0].Disconnect();
            // With one port down and the other up, the group reports Connecting.
            Assert.AreEqual(enumConnectionState.Connecting, group.ConnectionState);
        }

        [TestMethod]
        public void MainSwitchesToBackupOnAPing()
        {
            int p = FreePort();
            // In the Main role, listening for UDP messages on port p.
            var settings = new MainBackupCommunicationSettings { Type = MainBackupTypes.Main, Host = "127.0.0.1", Port = p };
            var mainBackup = new MainBackupCommunication(null, settings);
            var changes = Collect<TypeChangedEventArgs>(h => mainBackup.TypeChanged += h);
            var data = Collect<evdaro.Communication.MainBackup.DataReceivedEventArgs>(h => mainBackup.DataReceived += h);
            // An empty datagram, one without text, one of an unknown type and one whose text holds
            // the separator come before the ping.
            string head = "Other|i|Main|" + DateTime.Now;
            using (var udp = new UdpClient())
                foreach (string message in new[] { "", head, "Other|i|Boss|" + DateTime.Now + "|PING", head + "||SET|1", head + "|PING" })
                    udp.Send(Encoding.UTF8.GetBytes(message), Encoding.UTF8.GetByteCount(message), "127.0.0.1", p);
            // A ping from another Main turns this one into Backup: TypeChanged fires once with
            // Backup, and CurrentType agrees.
            Assert.IsTrue(WaitFor(() => changes.Count == 1));
            // Only three texts reach DataReceived, in the order they were sent; the SET|1 line
            // carries no MessageHeader.
            CollectionAssert.AreEqual(new[] { "", "SET|1", "PING" }, data.Select(d => d.Line).ToArray());
            Assert.IsNull(data[1].MessageHeader);
            Assert.AreEqual(MainBackupTypes.Backup, changes[0].Type);
            Assert.AreEqual(MainBackupTypes.Backup, mainBackup.CurrentType);
        }

        [TestMethod]
        public void FeedFramesLinesAcrossCalls()
        {
            // A port that is never connected; Feed drives its line framing directly, without a
            // socket.
            var port = new evdaro.Communication.Communication(CommunicationSettings.CreateTcpClient("", 0, false));
            var lines = Collect<LineReceivedEventArgs>(h => port.LineReceived += h);
            // b has no carriage return yet, so only a is raised; the next Feed completes b.
            port.Feed("a\rb");
            Assert.AreEqual(1, lines.Count);
            port.Feed("\r");
            CollectionAssert.AreEqual(new[] { "a", "b" }, lines.Select(l => l.Line).ToArray());
        }

        [TestMethod]
        public void MissingSerialPortFailsToOpen()
        {
            var port = new evdaro.Communication.Communication(CommunicationSettings.CreateSerial("/dev/nonexistent", 9600, false));
            var debug = Collect<DebugOccuredEventArgs>(h => port.Debug += h);
            // Connecting to a missing device does not throw; it leaves the port Disconnected and
            // reports the exception through Debug.
            port.Connect();
            Assert.AreEqual(enumConnectionState.Disconnected, port.ConnectionState);
            Assert.IsTrue(debug.Any(d => d.Message.StartsWith("Exception when connecting")));
            port.Disconnect();
        }

        [TestMethod]
        public void TcpServerOnAUsedPortStaysDisconnected()
        {
            int p = FreePort();
            Open(CommunicationSettings.CreateTcpServer(p, false));
            var second = new evdaro.Communication.Communication(CommunicationSettings.CreateTcpServer(p, false));
            var debug = Collect<DebugOccuredEventArgs>(h => second.Debug += h);
            // The second server cannot use the taken port, so it stays Disconnected and raises
            // exactly one Debug message.
            second.Connect();
            Assert.AreEqual(enumConnectionState.Disconnected, second.ConnectionState);
            Assert.AreEqual(1, debug.Count);
        }

        /// <summary>
        /// Reads a private instance field of a form by name. If no such field exists, GetField
        /// returns null and the call throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [TestMethod]
        public void PortCheckListsPortsAndAsksForSystemInformation()
        {
            int p = FreePort();
            // The peer on p answers requests for system information.
            using (var peer = new SystemInformationPeer(p))
            {
                var client = Open(CommunicationSettings.CreateTcpClient("127.0.0.1", p, true));
                // Never connected, so it is shown as the red row.
                var idle = new evdaro.Communication.Communication(CommunicationSettings.CreateTcpClient("", 0, false));
                Assert.IsTrue(WaitFor(() => client.ConnectionState == enumConnectionState.Connected));
                var infos = Collect<ObjectReceivedEventArgs>(h => client.ObjectReceived += h);
                using (var check = new PortCheck(new[] { client, idle }))
                {
                    check.Show();
                    var list = Field<ListView>(check, "lstPorts");
                    // Rows follow the list order: the connected client first, with its state in
                    // the second column, then the idle port.
                    Assert.AreEqual(2, list.Items.Count);
                    Assert.AreEqual("Connected", list.Items[0].SubItems[1].Text);
                    Assert.AreEqual(System.Drawing.Color.Red, list.Items[1].BackColor);

                    list.Items[0].Selected = true;
                    // With the first row selected, the menu item sends a request; the answer comes
                    // back through the client as a SystemInformation object.
                    Field<ToolStripMenuItem>(check, "tsmiRequestSystemInformation").PerformClick();
                    Assert.IsTrue(WaitFor(() => infos.Count == 1));
                    Assert.IsInstanceOfType(infos[0].Object, typeof(evdaro.Communication.Packets.SystemInformation));
                    // PortCheck shows the answer in a modal dialog on the port's thread; close it from here.
                    Form shown = null;
                    Assert.IsTrue(WaitFor(() => (shown = Application.OpenForms.OfType<evdaro.UserInterfaces.SystemInformation>().FirstOrDefault()) != null));
                    shown.Invoke(new Action(shown.Close));
                }
            }

            // A broadcast server's UDP port is listed beside it, and the caller's list stays as it was.
            var settings = CommunicationSettings.CreateBroadcastServer("127.0.0.1", FreePort(), FreePort());
            settings.BroadcastServerSettings.BroadcastOnAllPortsSeperately = false;
            var group = new List<evdaro.Communication.Communication> { Open(settings) };
            // Two PortChecks built from the same list each show two rows, which shows the first
            // check did not add the UDP entry to the list.
            for (int i = 0; i < 2; i++)
                using (var check = new PortCheck(group))
                {
                    check.Show();
                    Assert.AreEqual(2, Field<ListView>(check, "lstPorts").Items.Count);
                }
            Assert.AreEqual(1, group.Count);
        }

        [TestMethod]
        public void DialogsShowThePortsActivity()
        {
            var port = new evdaro.Communication.Communication(CommunicationSettings.CreateTcpClient("", 0, false));
            using (var monitor = new PortCommunication(port))
            {
                monitor.Show();
                port.Feed("OK\r");
                // The byte count leaves out the carriage return, so OK is 2 bytes.
                Assert.AreEqual("2 Bytes: OK", Field<ListView>(monitor, "lstLinesReceived").Items[0].SubItems[1].Text);
            }

            int p = FreePort();
            var editor = new CommunicationSettingsCollectionEditor(typeof(CommunicationSettings[]));
            // EditValue shows the collection dialog modally, so a WinForms timer on the same
            // message loop closes it after 300 ms.
            var closer = new Timer { Interval = 300 };
            closer.Tick += (s, e) => { closer.Stop(); Application.OpenForms.OfType<CommunicationSettingsCollection>().Single().Close(); };
            closer.Start();
            // Closing without edits returns the settings as given, so LocalPort is still p.
            var edited = (CommunicationSettings[])editor.EditValue(null, null, new[] { CommunicationSettings.CreateTcpServer(p, false) });
            Assert.AreEqual(p, edited.Single().TcpServerSettings.LocalPort);
        }
    }
}
