// Stand-in for the hub API of the ASP.NET SignalR 2 server (Microsoft.AspNet.SignalR): the hub base
// class, its caller context and the contexts through which clients are called.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub : IDisposable
    {
        public HubCallerContext Context { get; set; }

        public IHubConnectionContext<dynamic> Clients { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(0);
        }

        /// <param name="stopCalled">true when the client stopped the connection, false on a timeout</param>
        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.FromResult(0);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class HubCallerContext
    {
        public HubCallerContext(IRequest request, string connectionId)
        {
            Request = request;
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }

        public IRequest Request { get; private set; }
    }

    public interface IRequest
    {
        /// <summary>The request's query string: a client's own values arrive here with every request.</summary>
        INameValueCollection QueryString { get; }
    }

    public interface INameValueCollection
    {
        string this[string key] { get; }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IHubConnectionContext<T>
    {
        /// <summary>A proxy whose method calls are sent to the client of this connection.</summary>
        T Client(string connectionId);

        T Clients(IList<string> connectionIds);
    }

    internal class Request : IRequest, INameValueCollection
    {
        private readonly NameValueCollection query;

        public Request(NameValueCollection query)
        {
            this.query = query;
        }

        public INameValueCollection QueryString => this;

        public string this[string key] => query[key];
    }
}
