using System;

namespace BaseAdapter.Exceptions
{
    /// <summary>
    /// The adapter at Port did not report its domain.
    /// </summary>
    public class QueryDomainException : Exception
    {
        public QueryDomainException(string port, string reason)
            : base(reason)
        {
            Port = port;
        }

        public string Port { get; }
    }
}
