// Stand-in for Owin.IAppBuilder of the OWIN startup interface library: the application's
// properties (host values such as "host.OnAppDisposing") and the middleware it is built from.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: a Func&lt;AppFunc, AppFunc&gt; that wraps the next step.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }
}
