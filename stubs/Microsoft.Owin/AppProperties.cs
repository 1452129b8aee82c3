// Stand-in for Microsoft.Owin.BuilderProperties.AppProperties of Katana: typed access to the
// application's properties that the host fills.
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Owin.BuilderProperties
{
    public struct AppProperties
    {
        private readonly IDictionary<string, object> dictionary;

        public AppProperties(IDictionary<string, object> dictionary)
        {
            this.dictionary = dictionary;
        }

        /// <summary>Cancelled when the host shuts down; CancellationToken.None if the host gives none.</summary>
        public CancellationToken OnAppDisposing
        {
            get
            {
                object value;
                return dictionary.TryGetValue("host.OnAppDisposing", out value) && value is CancellationToken
                    ? (CancellationToken)value : CancellationToken.None;
            }
        }
    }
}
