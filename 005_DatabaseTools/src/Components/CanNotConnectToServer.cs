/*
 * Exception for a failed server connection; both constructors keep the underlying cause as the
 * inner exception.
 */
using System;

namespace DatabaseTools.Components
{
    class CanNotConnectToServer : ApplicationException
    {
        /// <summary>
        /// Supplies a fixed Russian message saying the server cannot be reached.
        /// </summary>
        public CanNotConnectToServer(Exception inner)
            :base("Невозможно подключиться к серверу", inner)
        {
        }
        public CanNotConnectToServer(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
