/*
 * Event data carrying an adapter's connection port as a string.
 */
using System;

namespace Core.Adapters
{
    public class AdapterStateEventArgs : EventArgs
    {
        public string ConnectionPort { get; set; }
    }
}
