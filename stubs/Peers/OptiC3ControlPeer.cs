// Stand-in for an OptiC3 camera's websocket control port (ws://<host>:9880/), on 127.0.0.1. It
// records the text messages it receives (without their ending ';'), answers each message that
// carries an id with the result true, and pushes motion events.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Stubs.Peers
{
    public class OptiC3ControlPeer : IDisposable
    {
        private static readonly Regex Id = new Regex("\"id\"\\s*:\\s*(\\d+)");
        private readonly WebSocketServer _server;

        public List<string> Received { get; } = new List<string>();

        public OptiC3ControlPeer(int port = 9880)
        {
            _server = new WebSocketServer(IPAddress.Loopback, port);
            _server.AddWebSocketService("/", () => new Control(this));
            _server.Start();
        }

        public void PushMotion(bool on, string time)
        {
            _server.WebSocketServices["/"].Sessions.Broadcast("{\"result\":{\"method\":\"" + (on ? "MOTIONON" : "MOTIONOFF") + "\",\"time\":\"" + time + "\"}}");
        }

        private class Control : WebSocketBehavior
        {
            private readonly OptiC3ControlPeer _owner;

            public Control(OptiC3ControlPeer owner) { _owner = owner; }

            protected override void OnMessage(MessageEventArgs e)
            {
                string message = e.Data.TrimEnd(';');
                lock (_owner.Received) _owner.Received.Add(message);
                Match id = Id.Match(message);
                if (id.Success)
                    Send("{\"id\":" + id.Groups[1].Value + ",\"result\":true}");
            }
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }
}
