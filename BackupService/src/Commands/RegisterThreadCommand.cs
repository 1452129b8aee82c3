/*
 * A one-step command run by the thread administrator: the wrapped thread is handed to
 * CreateNewThread, and the command is marked finished. BackupServiceHost sends one of these for
 * each of its threads.
 */
using System;
using ServerCore.Commands.Common;
using ServerCore.Threads.Admin;
using ServerCore.Threads.Common;

namespace BackupService.Commands
{
    /// <summary>
    /// Adds a thread to the administrator's registry on the administrator's own thread.
    /// </summary>
    public class RegisterThreadCommand : CustomCommand
    {
        private readonly CustomThread thread;

        public RegisterThreadCommand(CustomThread thread)
        {
            this.thread = thread;
        }

        [Step(0, typeof(ContextAdministrator))]
        public void Register(IAdministrator administrator)
        {
            administrator.CreateNewThread(thread);
            // Finish is set right after registering; there is no further step.
            State = CommandState.Finish;
        }

        public override long CommandTimeout()
        {
            return TimeSpan.FromMinutes(1).Ticks;
        }

        public override string CommandDescription()
        {
            return "Регистрация потока " + thread.ThreadName();
        }
    }
}
