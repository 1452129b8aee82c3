using System;

namespace BaseAdapter.Exceptions
{
    /// <summary>
    /// The adapter at Port is not the one expected (another NID).
    /// </summary>
    public class ReplaceAdapterException : Exception
    {
        public ReplaceAdapterException(string port, string message)
            : base(message)
        {
            Port = port;
        }

        public string Port { get; }
    }
}
