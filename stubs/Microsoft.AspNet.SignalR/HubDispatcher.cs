// Stand-in for the hub endpoint of the ASP.NET SignalR 2 server: serves /signalr/negotiate, connect,
// start, send and abort with the server-sent events transport (no WebSockets, so clients take it),
// runs each hub call on a new hub instance and pushes the queued client calls down the event stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    internal class HubDispatcher
    {
        private const int KeepAliveSeconds = 10;

        private readonly string path;
        private readonly ConnectionManager manager = GlobalHost.Connections;

        public HubDispatcher(string path)
        {
            this.path = path.TrimEnd('/');
        }

        /// <summary>OWIN middleware: requests under the path are served here, others go on.</summary>
        public Func<IDictionary<string, object>, Task> Wrap(Func<IDictionary<string, object>, Task> next)
        {
            return env =>
            {
                var requestPath = (string)env["owin.RequestPath"];
                if (!requestPath.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
                    return next(env);
                return Process((HttpListenerContext)env["System.Net.HttpListenerContext"], requestPath.Substring(path.Length + 1));
            };
        }

        private async Task Process(HttpListenerContext context, string action)
        {
            var query = context.Request.QueryString;
            var connectionId = query["connectionToken"];
            switch (action.ToLowerInvariant())
            {
                case "negotiate":
                    // The token is the connection id itself.
                    var newId = Guid.NewGuid().ToString();
                    WriteJson(context, new JObject
                    {
                        ["Url"] = path,
                        ["ConnectionToken"] = newId,
                        ["ConnectionId"] = newId,
                        ["KeepAliveTimeout"] = KeepAliveSeconds * 2.0,
                        ["DisconnectTimeout"] = 30.0,
                        ["ConnectionTimeout"] = 110.0,
                        ["TryWebSockets"] = false,
                        ["ProtocolVersion"] = query["clientProtocol"],
                        ["TransportConnectTimeout"] = 5.0,
                        ["LongPollDelay"] = 0.0
                    });
                    break;
                case "connect":
                    // Any token is accepted here, including one that negotiate never issued; the
                    // real server reads the token as protected data and answers 400 to one it
                    // cannot unprotect.
                    if (query["transport"] != "serverSentEvents" || connectionId == null)
                    {
                        context.Response.StatusCode = 400;
                        break;
                    }
                    await Connect(context, connectionId);
                    break;
                case "start":
                    WriteJson(context, new JObject { ["Response"] = "started" });
                    break;
                case "send":
                    var connection = manager.Find(connectionId);
                    if (connection == null)
                    {
                        context.Response.StatusCode = 404;
                        break;
                    }
                    WriteJson(context, await Invoke(context, connection));
                    break;
                case "abort":
                    var aborted = manager.Find(connectionId);
                    if (aborted != null && manager.Remove(connectionId))
                    {
                        aborted.End();
                        await Disconnected(aborted, new Request(query), true);
                    }
                    break;
                // Other actions, among them reconnect, ping and poll, which the real server
                // serves, get 404 here.
                default:
                    context.Response.StatusCode = 404;
                    break;
            }
        }

        /// <summary>Runs OnConnected of each hub, then keeps the event stream open until the connection ends.</summary>
        private async Task Connect(HttpListenerContext context, string connectionId)
        {
            var request = new Request(context.Request.QueryString);
            var hubs = JArray.Parse(context.Request.QueryString["connectionData"] ?? "[]")
                .Select(h => (string)h["Name"] ?? (string)h["name"]).ToArray();
            var connection = new Connection(connectionId, hubs);
            manager.Add(connection);
            foreach (var hubName in hubs)
                using (var hub = CreateHub(hubName, request, connectionId))
                    await hub.OnConnected();

            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            response.Headers["Cache-Control"] = "no-cache";
            // "initialized" opens the stream; the client counts the transport as connected on the
            // first message flagged "S": 1.
            bool lost = !await WriteEvent(response, "initialized")
                || !await WriteEvent(response, "{\"C\":\"0\",\"S\":1,\"M\":[]}");
            while (!lost)
            {
                bool signalled = await connection.Signal.WaitAsync(KeepAliveSeconds * 1000);
                if (connection.Ended)
                    return;
                var message = signalled ? connection.TakeMessage() : new JObject();
                if (message != null)
                    lost = !await WriteEvent(response, message.ToString(Newtonsoft.Json.Formatting.None));
            }
            // OnDisconnected(false) runs as soon as a write fails or the stream is lost; the real
            // server first waits out the DisconnectTimeout that negotiate advertises, so that the
            // client can reconnect.
            if (manager.Remove(connectionId))
                await Disconnected(connection, request, false);
        }

        private static async Task<bool> WriteEvent(HttpListenerResponse response, string data)
        {
            var bytes = Encoding.UTF8.GetBytes("data: " + data + "\n\n");
            try
            {
                await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                await response.OutputStream.FlushAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task Disconnected(Connection connection, IRequest request, bool stopCalled)
        {
            foreach (var hubName in connection.Hubs)
                using (var hub = CreateHub(hubName, request, connection.Id))
                    await hub.OnDisconnected(stopCalled);
        }

        private Hub CreateHub(string hubName, IRequest request, string connectionId)
        {
            var type = HubTypes.Find(hubName);
            if (type == null)
                throw new InvalidOperationException("'" + hubName + "' Hub could not be resolved.");
            var hub = (Hub)Activator.CreateInstance(type);
            hub.Context = new HubCallerContext(request, connectionId);
            // Hubs get this plain context, so their Clients lacks Caller, Others and All, which
            // the real hub's caller context has.
            hub.Clients = new HubConnectionContext(manager, HubTypes.NameOf(type));
            return hub;
        }

        /// <summary>Calls the hub method named in the form's "data": {"H": hub, "M": method, "A": args, "I": id}.</summary>
        private async Task<JObject> Invoke(HttpListenerContext context, Connection connection)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            var data = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p[0] == "data").Select(p => WebUtility.UrlDecode(p[1])).First();
            var invocation = JObject.Parse(data);
            var result = new JObject { ["I"] = invocation["I"] };
            try
            {
                var hubName = (string)invocation["H"];
                var args = (JArray)invocation["A"] ?? new JArray();
                using (var hub = CreateHub(hubName, new Request(context.Request.QueryString), connection.Id))
                {
                    var method = hub.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                        string.Equals(m.Name, (string)invocation["M"], StringComparison.OrdinalIgnoreCase)
                        && m.GetBaseDefinition().DeclaringType != typeof(Hub) && m.GetBaseDefinition().DeclaringType != typeof(object)
                        && m.GetParameters().Length == args.Count);
                    if (method == null)
                        throw new InvalidOperationException("'" + invocation["M"] + "' method could not be resolved.");
                    var values = method.GetParameters()
                        .Select((p, i) => args[i].ToObject(p.ParameterType, ConnectionManager.Serializer)).ToArray();
                    object value = method.Invoke(hub, values);
                    var task = value as Task;
                    if (task != null)
                    {
                        await task;
                        value = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                    }
                    if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                        result["R"] = value == null ? JValue.CreateNull() : JToken.FromObject(value, ConnectionManager.Serializer);
                }
            }
            catch (Exception e)
            {
                // The exception's own message always goes back in "E". Unless detailed errors are
                // enabled, the real server sends a generic error text instead, except for a
                // HubException.
                result["E"] = (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message;
            }
            return result;
        }

        private static void WriteJson(HttpListenerContext context, JObject json)
        {
            var bytes = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
