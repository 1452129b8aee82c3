/*
 * Command error raised when a step runs in a context whose type differs from the one its step
 * attribute requires.
 */
namespace ServerCore.Commands.Common.CommandsExceptions
{
    public sealed class WrongContextException : CustomCommandException
    {
        public WrongContextException(string command, string context, string needed) : base("Команда " + command + " исполнена в контексте " + context + " вместо " + needed)
        {
        }
    }
}
