/*
 * Turns packets from an Rs485CommunicationService into Rs485Command objects and routes them. A
 * reply that matches the outstanding request goes back to a blocked SendSync call through a
 * semaphore. Other commands go to PacketReceivedEvent, and unparsable data goes to
 * InvalidCmdReceivedEvent. The receive handler and SendSync share _reqPacket and _rspPacket. Start
 * must be called first so that replies reach the handler.
 */
using Daldemex.WTN.Command;
using System.Text;
using System.Threading;
using Daldemex.WTN.Rs485;
using System.Diagnostics;
using static Daldemex.WTN.Utility.Log;
using System;
using Daldemex.WTN.Slip;

namespace Daldemex.WTN.Serial {
  public class Rs485CommandController {
    public Stopwatch Stopwatch { 
      get 
      {
        if (_rs485Comm != null)
        {
          return _rs485Comm.Stopwatch;
        }
        return null;
      }
    }
    public event PacketReceivedEventHandler PacketReceivedEvent;
    public event InvalidCmdReceivedEventHandler InvalidCmdReceivedEvent;

    private Rs485CommunicationService _rs485Comm;
    private Semaphore _syncCommandsSem;
    Rs485Command _reqPacket, _rspPacket;

    public Rs485CommandController(Rs485CommunicationService rs485Comm) {
      _rs485Comm = rs485Comm;
      // The count starts at 0, so WaitOne in SendSync blocks until the handler releases it for a
      // matching reply.
      _syncCommandsSem = new Semaphore(0, 1);
    }

    void HandlePacketReceived(object sender, PacketReceivedEventArgs args) {
      try
      {
        Rs485Command rs485Cmd = Rs485Command.ParseCommand(args.Packet.Data, false);

        if (rs485Cmd.IsResponseFor(_reqPacket))
        {
          // One reply per request: a second reply, e.g. to a resend, goes to PacketReceivedEvent.
          _reqPacket = null;
          _rspPacket = rs485Cmd;
          _syncCommandsSem.Release(1);
        }
        else if (PacketReceivedEvent != null)
        {
          // Adds the parsed command to the same args, so subscribers get the raw packet, the port
          // and the command.
          args.commandData = rs485Cmd;
          PacketReceivedEvent(this, args);
        }
      }
      catch (InvalidCommandPacketException e)
      {
        if (InvalidCmdReceivedEvent != null)
        {
          // Passes on the raw bytes that failed to parse.
          InvalidCmdReceivedEvent(this, new InvalidCmdArgs(args.Packet.Data));
        }

        DefaultLog.Error("Rs485Controller: Illegal/Incorrect packet is thrown away");
      }
    }

    public void Start() {
      _rs485Comm.PacketReceivedEvent += HandlePacketReceived;
      _rs485Comm.Start();
    }

    /// <summary>
    /// Stops the service before unsubscribing, so packets that arrive in between are still handled.
    /// </summary>
    public void Stop() {
      _rs485Comm.Stop();
      _rs485Comm.PacketReceivedEvent -= HandlePacketReceived;
    }

    /// <summary>
    /// Sends, then waits up to timeout ms for a reply, and sends again after each timeout. With
    /// numOfResends 3, three timeouts in a row raise TimeoutException. If the service is not
    /// running, or numOfResends is 0 or less, nothing is sent and null is returned.
    /// </summary>
    public Rs485Command SendSync(Rs485Command command, int timeout = 5000, int numOfResends = 100) {
      _rspPacket = null;
      int sendCount = 0;
      bool resend = true;

      while(_rs485Comm.IsRunning && resend && (sendCount < numOfResends)) {
        Send(command);
        _reqPacket = command;

        resend = false;
        if (!_syncCommandsSem.WaitOne(timeout)) {
          DefaultLog.DebugFormat("Rs485CommandController: TimeoutExcpection --> resend, cmd:" + command.Cmd);
          sendCount++;

          if (sendCount == numOfResends) {
            throw new TimeoutException();
          }
          resend = true;
        }
      }

      _reqPacket = null;
      return _rspPacket;
    }

    public void Send(Rs485Command command) {
      // The checksum is set before serializing so the sent bytes carry it. The service then frames
      // them, and no reply is awaited.
      command.CalculateChecksum();
      _rs485Comm.SendData(command.GetBytes());
    }

  }
}
