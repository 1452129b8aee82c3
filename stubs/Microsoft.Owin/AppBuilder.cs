// Stand-in for Katana's application builder (Microsoft.Owin.Builder.AppBuilder): keeps the
// properties and chains the middleware into one OWIN application function.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public class AppBuilder : IAppBuilder
    {
        private readonly List<Func<AppFunc, AppFunc>> middleware = new List<Func<AppFunc, AppFunc>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var wrap = middleware as Func<AppFunc, AppFunc>;
            if (wrap == null)
                throw new NotSupportedException("Only Func<AppFunc, AppFunc> middleware is supported");
            this.middleware.Add(wrap);
            return this;
        }

        /// <summary>The application: each middleware in the order added, then 404.</summary>
        public AppFunc Build()
        {
            AppFunc app = env =>
            {
                env["owin.ResponseStatusCode"] = 404;
                return Task.FromResult(0);
            };
            for (int i = middleware.Count - 1; i >= 0; i--)
                app = middleware[i](app);
            return app;
        }
    }
}
