// Stand-in for the package Microsoft.AspNet.SignalR, which NuGet does not serve here. Its transport is plain long polling over HTTP
// under the mapped path: GET connect?hub=NAME (with the caller's headers and query, e.g. access_token) answers {"connectionId"};
// GET poll?connectionId=ID waits up to KeepAlive for the messages sent to the connection and answers them as [{"method","args"}];
// GET reconnect?connectionId=ID and disconnect?connectionId=ID. A connection not polled for DisconnectTimeout is disconnected.
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        public static IConfigurationManager Configuration { get; } = new HubConnections();

        public static IConnectionManager ConnectionManager => (IConnectionManager)Configuration;
    }

    public interface IConfigurationManager
    {
        TimeSpan DisconnectTimeout { get; set; }

        TimeSpan? KeepAlive { get; set; }
    }

    public interface IHub
    {
    }

    /// <summary>
    /// This Hub has only Context, with no Clients or Groups, which SignalR's Hub has.
    /// </summary>
    public abstract class Hub : IHub
    {
        public HubCallerContext Context { get; internal set; }

        public virtual Task OnConnected() => Task.FromResult(0);

        public virtual Task OnReconnected() => Task.FromResult(0);

        public virtual Task OnDisconnected(bool stopCalled) => Task.FromResult(0);
    }

    public class HubCallerContext
    {
        internal HubCallerContext(string connectionId, NameValueCollection headers, NameValueCollection queryString)
        {
            ConnectionId = connectionId;
            Headers = new NameValues(headers);
            QueryString = new NameValues(queryString);
        }

        public string ConnectionId { get; }

        public INameValueCollection Headers { get; }

        public INameValueCollection QueryString { get; }

        private class NameValues : INameValueCollection
        {
            private readonly NameValueCollection values;

            public NameValues(NameValueCollection values)
            {
                this.values = new NameValueCollection(values);
            }

            public string this[string key] => values[key];
        }
    }

    public interface INameValueCollection
    {
        string this[string key] { get; }
    }

    public class HubConfiguration
    {
        /// <summary>Whether a refused connection is answered with the hub's error message</summary>
        public bool EnableDetailedErrors { get; set; }

        /// <summary>Whether GET hubs answers the names of the hubs as a script</summary>
        public bool EnableJavaScriptProxies { get; set; } = true;
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    /// <summary>
    /// The connections of the hubs and the messages waiting for them
    /// </summary>
    internal class HubConnections : IConfigurationManager, IConnectionManager, IHubContext, IHubConnectionContext<object>
    {
        private readonly ConcurrentDictionary<string, (Type Hub, HubCallerContext Context, BlockingCollection<JObject> Messages, DateTime LastSeen)> connections =
            new ConcurrentDictionary<string, (Type, HubCallerContext, BlockingCollection<JObject>, DateTime)>();

        public TimeSpan DisconnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public TimeSpan? KeepAlive { get; set; } = TimeSpan.FromSeconds(10);

        public IHubConnectionContext<dynamic> Clients => this;

        public IHubContext GetHubContext<T>() where T : IHub => this;

        public object Client(string connectionId) => new ClientProxy(this, connectionId);

        /// <summary>
        /// Answers the transport's requests; the hub is the one named by the query's hub (its HubName, else its class name)
        /// </summary>
        public bool Handle(HttpContext http, string path, HubConfiguration configuration)
        {
            foreach (var stale in connections.Where(c => DateTime.UtcNow - c.Value.LastSeen > DisconnectTimeout).ToList())
            {
                disconnect(stale.Key, false);
            }
            var request = http.Request;
            var id = request.QueryString["connectionId"];
            // Only these connection requests exist here, so a client cannot call a hub method on
            // the server, which SignalR allows.
            switch (path.TrimEnd('/').ToLowerInvariant())
            {
                case "/connect":
                case "/reconnect":
                    var hub = hubTypes().FirstOrDefault(t => string.Equals(t.GetCustomAttribute<HubNameAttribute>()?.HubName ?? t.Name, request.QueryString["hub"], StringComparison.OrdinalIgnoreCase));
                    if (hub == null)
                    {
                        return reply(http, 404, "No such hub.");
                    }
                    var connectionId = path.EndsWith("reconnect") && id != null ? id : Guid.NewGuid().ToString("N");
                    var context = new HubCallerContext(connectionId, request.Headers, request.QueryString);
                    try
                    {
                        var instance = create(hub, context);
                        (path.EndsWith("reconnect") ? instance.OnReconnected() : instance.OnConnected()).Wait();
                    }
                    catch (Exception e)
                    {
                        return reply(http, 403, configuration.EnableDetailedErrors ? e.GetBaseException().Message : "The connection was refused.");
                    }
                    connections[connectionId] = (hub, context, new BlockingCollection<JObject>(), DateTime.UtcNow);
                    return reply(http, 200, new JObject(new JProperty("connectionId", connectionId)));
                case "/poll":
                    if (id == null || !connections.TryGetValue(id, out var connection))
                    {
                        return reply(http, 404, "No such connection.");
                    }
                    connections[id] = (connection.Hub, connection.Context, connection.Messages, DateTime.UtcNow);
                    var messages = new JArray();
                    if (connection.Messages.TryTake(out var first, KeepAlive ?? TimeSpan.Zero))
                    {
                        messages.Add(first);
                        while (connection.Messages.TryTake(out var next))
                        {
                            messages.Add(next);
                        }
                    }
                    return reply(http, 200, messages);
                case "/disconnect":
                    disconnect(id, true);
                    return reply(http, 200, new JObject());
                case "/hubs" when configuration.EnableJavaScriptProxies:
                    // The hubs script here is only a list of hub names, whereas SignalR's hubs
                    // endpoint serves a JavaScript proxy with each hub's methods.
                    return reply(http, 200, "var hubs = " + JsonConvert.SerializeObject(hubTypes().Select(t => t.GetCustomAttribute<HubNameAttribute>()?.HubName ?? t.Name)) + ";");
                default:
                    return false;
            }
        }

        private void disconnect(string id, bool stopCalled)
        {
            if (id != null && connections.TryRemove(id, out var connection))
            {
                create(connection.Hub, connection.Context).OnDisconnected(stopCalled).Wait();
            }
        }

        private static Hub create(Type hub, HubCallerContext context)
        {
            var instance = (Hub)Activator.CreateInstance(hub);
            instance.Context = context;
            return instance;
        }

        private static Type[] hubTypes() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
            .Where(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract).ToArray();

        private static bool reply(HttpContext http, int status, object body)
        {
            http.Response.StatusCode = status;
            http.Response.ContentType = body is JToken ? "application/json" : "text/plain";
            http.Response.Write(body.ToString());
            return true;
        }

        /// <summary>
        /// A client's methods: a call queues a message for the connection
        /// </summary>
        private class ClientProxy : DynamicObject
        {
            private readonly HubConnections hubs;
            private readonly string connectionId;

            public ClientProxy(HubConnections hubs, string connectionId)
            {
                this.hubs = hubs;
                this.connectionId = connectionId;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                if (hubs.connections.TryGetValue(connectionId, out var connection))
                {
                    connection.Messages.Add(new JObject(new JProperty("method", binder.Name), new JProperty("args", JArray.FromObject(args))));
                }
                // A client call here gives null, whereas SignalR's client proxy gives a Task for
                // the sent message.
                result = null;
                return true;
            }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; }
    }

    public interface IHubConnectionContext<T>
    {
        T Client(string connectionId);
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;
    }
}

namespace Owin
{
    using Microsoft.AspNet.SignalR;

    public static class OwinExtensions
    {
        /// <summary>
        /// The hubs at /signalr
        /// </summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder) => builder.Map("/signalr", map => map.RunSignalR(new HubConfiguration()));

        public static void RunSignalR(this IAppBuilder builder, HubConfiguration configuration) =>
            builder.Use((context, path) => ((HubConnections)GlobalHost.Configuration).Handle(context, path, configuration));
    }
}
