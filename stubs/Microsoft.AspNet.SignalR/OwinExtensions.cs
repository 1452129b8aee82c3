// Stand-in for the OWIN extension of the ASP.NET SignalR 2 server that maps the hubs into the pipeline.
using Microsoft.AspNet.SignalR;

namespace Owin
{
    public static class OwinExtensions
    {
        /// <summary>Serves the hubs of the loaded assemblies under /signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder)
        {
            var dispatcher = new HubDispatcher("/signalr");
            return builder.Use(new System.Func<System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>,
                System.Func<System.Collections.Generic.IDictionary<string, object>, System.Threading.Tasks.Task>>(dispatcher.Wrap));
        }
    }
}
