/*
 * Lifecycle states of a command; the administrator forwards only InProgress ones.
 */
namespace ServerCore.Commands.Common
{
    public enum CommandState
    {
        InProgress,
        Error,
        NotStarted,
        Finish,
        TimeOut
    }
}
