// Stand-in for GlobalHost and the connection manager of the ASP.NET SignalR 2 server: hub contexts
// whose client proxies queue method calls on the connections that HubDispatcher serves.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly ConnectionManager connectionManager = new ConnectionManager();

        public static IConnectionManager ConnectionManager => connectionManager;

        internal static ConnectionManager Connections => connectionManager;
    }

    public interface IConnectionManager
    {
        /// <summary>
        /// Unlike the real interface, this one has no GetConnectionContext for persistent
        /// connections.
        /// </summary>
        IHubContext GetHubContext<T>() where T : Hub;

        IHubContext GetHubContext(string hubName);
    }

    internal class ConnectionManager : IConnectionManager
    {
        internal static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

        private readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();

        public IHubContext GetHubContext<T>() where T : Hub
        {
            return GetHubContext(HubTypes.NameOf(typeof(T)));
        }

        public IHubContext GetHubContext(string hubName)
        {
            return new HubContext(new HubConnectionContext(this, hubName));
        }

        public void Add(Connection connection)
        {
            connections[connection.Id] = connection;
        }

        public Connection Find(string connectionId)
        {
            Connection connection;
            return connectionId != null && connections.TryGetValue(connectionId, out connection) ? connection : null;
        }

        /// <summary>Takes the connection out; false if it was already gone.</summary>
        public bool Remove(string connectionId)
        {
            Connection connection;
            return connections.TryRemove(connectionId, out connection);
        }

        /// <summary>Queues a call of the client method on each connection that still exists.</summary>
        public void Invoke(IEnumerable<string> connectionIds, string hubName, string method, object[] args)
        {
            var invocation = new JObject
            {
                ["H"] = hubName,
                ["M"] = method,
                ["A"] = JArray.FromObject(args ?? new object[0], Serializer)
            };
            foreach (var connectionId in connectionIds)
                Find(connectionId)?.Enqueue(invocation);
        }
    }

    /// <summary>One client connection: its hubs and the client calls not yet sent.</summary>
    internal class Connection
    {
        private readonly List<JObject> pending = new List<JObject>();
        private long messageId;

        public Connection(string id, string[] hubs)
        {
            Id = id;
            Hubs = hubs;
        }

        public string Id { get; private set; }

        public string[] Hubs { get; private set; }

        /// <summary>Released on every queued call and on the end of the connection.</summary>
        public SemaphoreSlim Signal { get; } = new SemaphoreSlim(0);

        public bool Ended { get; private set; }

        public void Enqueue(JObject invocation)
        {
            lock (pending)
                pending.Add(invocation);
            Signal.Release();
        }

        public void End()
        {
            Ended = true;
            Signal.Release();
        }

        /// <summary>The queued calls as one message {"C": id, "M": [...]}, null if none.</summary>
        public JObject TakeMessage()
        {
            lock (pending)
            {
                if (pending.Count == 0)
                    return null;
                var message = new JObject { ["C"] = (++messageId).ToString(), ["M"] = new JArray(pending) };
                pending.Clear();
                return message;
            }
        }
    }

    internal class HubContext : IHubContext
    {
        public HubContext(IHubConnectionContext<dynamic> clients)
        {
            Clients = clients;
        }

        public IHubConnectionContext<dynamic> Clients { get; private set; }
    }

    /// <summary>
    /// Only single connections and lists of connection ids can be reached through this context; the
    /// real one also has All, AllExcept, Group, Groups, User and Users.
    /// </summary>
    internal class HubConnectionContext : IHubConnectionContext<object>
    {
        private readonly ConnectionManager manager;
        private readonly string hubName;

        public HubConnectionContext(ConnectionManager manager, string hubName)
        {
            this.manager = manager;
            this.hubName = hubName;
        }

        public object Client(string connectionId)
        {
            return new ClientProxy(manager, hubName, new[] { connectionId });
        }

        public object Clients(IList<string> connectionIds)
        {
            return new ClientProxy(manager, hubName, connectionIds.ToArray());
        }
    }

    /// <summary>Any method called on it is queued as a client call; the call returns a Task.</summary>
    internal class ClientProxy : DynamicObject
    {
        private readonly ConnectionManager manager;
        private readonly string hubName;
        private readonly string[] connectionIds;

        public ClientProxy(ConnectionManager manager, string hubName, string[] connectionIds)
        {
            this.manager = manager;
            this.hubName = hubName;
            this.connectionIds = connectionIds;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            manager.Invoke(connectionIds, hubName, binder.Name, args);
            result = Task.FromResult(0);
            return true;
        }
    }

    /// <summary>The hub classes of the loaded assemblies, by hub name (case ignored).</summary>
    internal static class HubTypes
    {
        private static Dictionary<string, Type> hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static string NameOf(Type hubType)
        {
            var attribute = (HubNameAttribute)Attribute.GetCustomAttribute(hubType, typeof(HubNameAttribute));
            return attribute != null ? attribute.HubName : hubType.Name;
        }

        public static Type Find(string hubName)
        {
            lock (hubs)
            {
                Type type;
                if (!hubs.TryGetValue(hubName, out type))
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (System.Reflection.ReflectionTypeLoadException e)
                        {
                            types = e.Types.Where(t => t != null).ToArray();
                        }
                        foreach (var t in types.Where(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract))
                            hubs[NameOf(t)] = t;
                    }
                    hubs.TryGetValue(hubName, out type);
                }
                return type;
            }
        }
    }
}
