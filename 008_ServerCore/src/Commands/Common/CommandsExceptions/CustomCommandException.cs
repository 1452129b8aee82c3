/*
 * Exception raised when a user-defined command fails, built from a message alone or from a message
 * wrapping the underlying cause.
 */
using System;

namespace ServerCore.Commands.Common.CommandsExceptions
{
    /// <summary>
    ///     Ошибка при исполнении пользовательского действия
    /// </summary>
    public class CustomCommandException : Exception
    {
        public CustomCommandException(string message, Exception inner) : base(message, inner)
        {
        }

        public CustomCommandException(string message) : base(message)
        {
        }
    }
}
