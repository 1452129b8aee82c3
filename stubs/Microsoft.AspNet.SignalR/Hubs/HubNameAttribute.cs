// Stand-in for Microsoft.AspNet.SignalR.Hubs.HubNameAttribute of the ASP.NET SignalR 2 server:
// the name under which clients reach a hub (the class name without it).
using System;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; private set; }
    }
}
