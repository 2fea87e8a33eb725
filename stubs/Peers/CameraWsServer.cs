// Stand-in for an OptiC3 camera's websocket control server in WebSocketLibrary's dialect
// (ws://<host>:9980/gige), on 127.0.0.1. It answers get/set/executeCommand requests from Values,
// acknowledges event (un)registration, answers the names in Errors with an error frame, leaves
// the names in Silent unanswered, and pushes parameter events (their params a list of one
// name/value object).
using System;
using System.Collections.Generic;
using System.Net;
using System.Web.Script.Serialization;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Stubs.Peers
{
    public class CameraWsServer : IDisposable
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private readonly WebSocketServer _server;

        public List<string> Received { get; } = new List<string>();
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public Dictionary<string, KeyValuePair<int, string>> Errors { get; } = new Dictionary<string, KeyValuePair<int, string>>();
        public HashSet<string> Silent { get; } = new HashSet<string>();

        public CameraWsServer(int port = 9980)
        {
            _server = new WebSocketServer(IPAddress.Loopback, port);
            _server.AddWebSocketService("/gige", () => new Gige(this));
            _server.Start();
        }

        /// <summary>Sends a parameter event to every connected client.</summary>
        public void PushEvent(string name, object value)
        {
            _server.WebSocketServices["/gige"].Sessions.Broadcast(
                "{\"channel\":\"control\",\"method\":\"paramEvent\",\"params\":[{\"name\":" + Json.Serialize(name) + ",\"value\":" + Json.Serialize(value) + "}]}");
        }

        /// <summary>The answer to one request, or null for none.</summary>
        private string Answer(string request)
        {
            lock (Received) Received.Add(request);
            var message = Json.Deserialize<Dictionary<string, object>>(request);
            string method = (string)message["method"];
            object[] parameters = ((System.Collections.ArrayList)message["params"]).ToArray();
            if (method.EndsWith("ParamEventSink"))
                return "{\"result\":true,\"id\":0}";
            object id = message["id"];
            string name = (string)parameters[0];
            if (Silent.Contains(name))
                return null;
            if (Errors.TryGetValue(name, out KeyValuePair<int, string> error))
                return "{\"channel\":\"control\",\"id\":" + id + ",\"error\":{\"code\":" + error.Key + ",\"message\":" + Json.Serialize(error.Value) + "}}";
            if (method.StartsWith("get"))
                return "{\"result\":" + Json.Serialize(Values[name]) + ",\"id\":" + id + "}";
            if (method.StartsWith("set"))
                Values[name] = parameters[1];
            return "{\"result\":true,\"id\":" + id + "}";
        }

        private class Gige : WebSocketBehavior
        {
            private readonly CameraWsServer _owner;

            public Gige(CameraWsServer owner) { _owner = owner; }

            protected override void OnMessage(MessageEventArgs e)
            {
                string answer = _owner.Answer(e.Data);
                if (answer != null)
                    Send(answer);
            }
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }
}
