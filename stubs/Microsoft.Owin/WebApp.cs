// Stand-in for Katana's self-host (Microsoft.Owin.Hosting.WebApp over Microsoft.Owin.Host.HttpListener):
// runs the startup class's Configuration(IAppBuilder) and serves the built application with
// HttpListener. Each request's environment holds the HttpListenerContext under
// "System.Net.HttpListenerContext"; disposing the result cancels "host.OnAppDisposing" and stops listening.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <param name="url">Listening address, e.g. http://127.0.0.1:8080/</param>
        public static IDisposable Start<TStartup>(string url)
        {
            var disposing = new CancellationTokenSource();
            var builder = new AppBuilder();
            builder.Properties["host.OnAppDisposing"] = disposing.Token;
            object startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });
            var app = builder.Build();

            var listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            new Thread(() => Listen(listener, app)) { IsBackground = true, Name = "WebApp " + url }.Start();
            return new Host(listener, disposing);
        }

        private static void Listen(HttpListener listener, Func<IDictionary<string, object>, Task> app)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Task.Run(() => Serve(context, app));
            }
        }

        private static async Task Serve(HttpListenerContext context, Func<IDictionary<string, object>, Task> app)
        {
            // Only these two keys are set. The real Katana host fills the full OWIN environment,
            // such as owin.RequestMethod, owin.RequestHeaders and owin.ResponseBody.
            var env = new Dictionary<string, object>
            {
                ["System.Net.HttpListenerContext"] = context,
                ["owin.RequestPath"] = context.Request.Url.AbsolutePath
            };
            try
            {
                await app(env);
                object status;
                if (env.TryGetValue("owin.ResponseStatusCode", out status))
                    context.Response.StatusCode = (int)status;
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }
            try
            {
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client has gone
            }
        }

        private class Host : IDisposable
        {
            private readonly HttpListener listener;
            private readonly CancellationTokenSource disposing;

            public Host(HttpListener listener, CancellationTokenSource disposing)
            {
                this.listener = listener;
                this.disposing = disposing;
            }

            public void Dispose()
            {
                disposing.Cancel();
                listener.Close();
            }
        }
    }
}
