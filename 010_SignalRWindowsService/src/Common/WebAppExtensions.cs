/*
 * Runs a callback when the OWIN application shuts down, by reading the host's app-disposing
 * cancellation token from the builder properties and registering the callback on it.
 */
using Microsoft.Owin;
using Microsoft.Owin.BuilderProperties;
using Owin;
using System;
using System.Threading;

namespace SignalRWindowsService.Common
{
    public static class WebAppExtensions
    {
        /// <summary>Регистратор выполнения делегата во время закрытия приложения</summary>
        /// <param name="app"></param>
        /// <param name="callback"></param>
        public static void RegisterShutdown(this IAppBuilder app, Action callback)
        {
            if (app == null)
            {
                throw new ArgumentNullException("app");
            }



            var properties = new AppProperties(app.Properties);
            CancellationToken token = properties.OnAppDisposing;
            // If the host supplies no disposing token, the callback is never registered and never
            // runs.
            if (token != CancellationToken.None)
            {
                token.Register(callback);
            }
        }
    }
}
