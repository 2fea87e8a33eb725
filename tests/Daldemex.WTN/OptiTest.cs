/*
 * Drives an end-to-end exchange over TCP port 9999: an identifier line, then eleven rounds paced
 * by sleeps. Each round sends an RS485MODE line, one SLIP-framed command and a framed leave
 * command. When the host is loopback, a local CameraTimingPort is created first. After the client
 * closes, its recorded lines, bytes and parsed frames are checked. Any other host only receives
 * the traffic.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using Daldemex.WTN.Slip;
using System;
using System.Linq;
using Stubs.Peers;

namespace Daldemex.WTN.Rs485
{
    /// <summary>
    /// Sends the settings to a receiver over TCP. Its address is the test run parameter
    /// OptiPeerAddress, else OPTI_PEER_ADDRESS, else 127.0.0.1, where a stand-in records them.
    /// </summary>
    [TestClass]
    public class OptiTest
    {
		/// <summary>
		/// Pause in milliseconds between a mode line and its command, and between that command and
		/// the leave command.
		/// </summary>
		private int rs485_wait_time = 20;
        /// <summary>
        /// Pause after each leave command, except the first round, which waits 1000 ms.
        /// </summary>
        private int cmd_wait_time = 100;

        public TestContext TestContext { get; set; }

		private void SendCmd(Rs485Command command, Stream stream)
		{
			// The checksum comes first so GetBytes returns the frame with it in place; the shared
			// exitCmd is recalculated on every send.
			command.CalculateChecksum();
			byte[] toSend = DaldemexSLIPer.Slip(command.GetBytes());
			stream.Write(toSend, 0, toSend.Length);
			stream.Flush();
		}

		[TestMethod]
		public void runOptiTest()
		{
			// The test-run parameter wins, then the environment variable, then loopback.
			string host = TestContext.Properties["OptiPeerAddress"] as string
				?? Environment.GetEnvironmentVariable("OPTI_PEER_ADDRESS") ?? "127.0.0.1";
			CameraTimingPort peer = host == "127.0.0.1" ? new CameraTimingPort() : null;
			TcpClient client = new TcpClient();
			client.Connect(host, 9999);

			Stream mystream = client.GetStream();

			// Plain ASCII lines ended by a carriage return and written unframed, unlike the
			// commands.
			byte[] rs485ModeLine = Encoding.ASCII.GetBytes ("RS485MODE" + "\r");
			byte[] identifierLine = Encoding.ASCII.GetBytes ("WTN1" + "\r");

			// Built with the default address; one instance serves every round.
			OptiLeaveRs485ModeCommand exitCmd = new OptiLeaveRs485ModeCommand();

			// The identifier goes once, before any mode line, followed by a 1000 ms pause.
			mystream.Write(identifierLine, 0, identifierLine.Length);
			mystream.Flush();
			Thread.Sleep(1000);

			// SetTeam Team.Team9

			SetTeamCommand teamCmd = new SetTeamCommand();
			// Built with the parameterless constructor, so only Team is set on top of what the
			// base prepares.
			teamCmd.Team = Team.Team9;

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			mystream.Flush();
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(teamCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(1000);

			// RFPower Power50mW

			RFPowerCommand rfPowerCmd = new RFPowerCommand();
			rfPowerCmd.Power = RFPower.Power50mW;

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(rfPowerCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			// TwoEdgesMode

			EdgeModeCommand edgeModeCmd = new EdgeModeCommand();
			edgeModeCmd.EdgeMode = EdgeMode.TwoEdgesMode;

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(edgeModeCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			// SetDelay

			/*
			 *  Channel A / Falling Edge 100ns
			 *  Channel A / Rising Edge 100ns
			 *  Channel B / Falling Edge 200ns
			 *  Channel B / Rising Edge 200ns
			 *  Channel C / Falling Edge 300ns
			 *  Channel C / Rising Edge 300ns
			 */

			ChannelDelayTimeCommand cdtCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.FallingEdge, 0, 100);

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(cdtCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			// The assertions below show the fourth argument ending up as TimingChannel and the
			// fifth as Delay.
			cdtCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.RisingEdge, 0, 100);

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(cdtCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			cdtCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.FallingEdge, 1, 200);

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(cdtCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			cdtCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.RisingEdge, 1, 200);

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(cdtCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			cdtCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.FallingEdge, 2, 300);

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(cdtCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			cdtCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.RisingEdge, 2, 300);

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(cdtCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			// PrintTriggersOnChannelData 31

			PrintTriggersOnChannelDataCommand ptocCmd = new PrintTriggersOnChannelDataCommand();
			// 31 sets all five bits the setter keeps.
			ptocCmd.ChannelMask = 31;

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			this.SendCmd(ptocCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			// PropagateSettings

			PropagateSettingsCommand setingsCmd = new PropagateSettingsCommand ();

			mystream.Write(rs485ModeLine, 0, rs485ModeLine.Length);
			Thread.Sleep(this.rs485_wait_time);

			// PropagateSettingsCommand goes out with no fields set.
			this.SendCmd(setingsCmd, mystream);

			Thread.Sleep(this.rs485_wait_time);
			this.SendCmd(exitCmd, mystream);
			Thread.Sleep(this.cmd_wait_time);

			// END

			client.Close();
			// A remote host gets no assertions; for loopback, the peer must report closure within
			// 5000 ms before its records are read.
			if (peer == null) return;
			Assert.IsTrue(peer.WaitForClose(5000));
			peer.Dispose();
			// One identifier line, then one mode line for each of the eleven rounds.
			CollectionAssert.AreEqual(new[] { "WTN1" }.Concat(Enumerable.Repeat("RS485MODE", 11)).ToList(), peer.Lines);
			Assert.AreEqual(292, peer.Received.Length);
			// Twenty-two entries, one per frame in sending order: each round's command followed by
			// the leave command.
			CollectionAssert.AreEqual(new byte[] { 0x15, 0x11, 0x19, 0x11, 0x1C, 0x11, 0x12, 0x11, 0x12, 0x11, 0x12, 0x11,
				0x12, 0x11, 0x12, 0x11, 0x12, 0x11, 0x2B, 0x11, 0x22, 0x11 }, peer.Frames.Select(f => f.Cmd).ToArray());
			// The six channel-delay frames in send order; delays[1] is the second one, which was
			// built with RisingEdge.
			var delays = peer.Frames.OfType<ChannelDelayTimeCommand>().ToList();
			CollectionAssert.AreEqual(new[] { 100, 100, 200, 200, 300, 300 }, delays.Select(d => d.Delay).ToArray());
			CollectionAssert.AreEqual(new byte[] { 0, 0, 1, 1, 2, 2 }, delays.Select(d => d.TimingChannel).ToArray());
			Assert.IsFalse(delays[1].IsFallingEdge);
			// Commands sit at even frame indices. The print-triggers command is the tenth (0-based
			// 9), so it is at index 18. Its payload is the single masked byte 31.
			CollectionAssert.AreEqual(new byte[] { 31 }, peer.Frames[18].Payload);
			byte[] leave = { 0x01, 0x02, 0x11, 0x7D, 0x79, 0x04 };
			// The stream must end with the fixed six-byte framed leave command, the last thing
			// sent.
			CollectionAssert.AreEqual(leave, peer.Received.Skip(peer.Received.Length - 6).ToArray());
		}
    }
}
