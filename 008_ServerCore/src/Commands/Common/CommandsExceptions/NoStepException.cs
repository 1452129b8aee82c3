/*
 * Command error raised when a command has no step method registered for its current step number.
 */
using System;

namespace ServerCore.Commands.Common.CommandsExceptions
{
    public sealed class NoStepException : CustomCommandException
    {
        public NoStepException(string command, int step)
            : base(String.Format(@"У команды ""{0}"" отсутствует шаг {1}", command, step))
        { }
    }
}
