using System;
using BackupService.Threads;
using ServerCore.Commands.Common;
using ServerCore.Threads.Socket;

namespace BackupService.Commands
{
    /// <summary>
    /// Work asked for by a client (a forced backup, a restore): taken by the socket thread, run by
    /// the backup thread, so that two never overlap.
    /// </summary>
    public class BackupThreadCommand : CustomCommand
    {
        private readonly string description;
        private readonly Action<BackupThread> work;

        public BackupThreadCommand(string description, Action<BackupThread> work)
        {
            this.description = description;
            this.work = work;
        }

        [Step(0, typeof(SocketContext))]
        public void Send(IThreadSocket socket)
        {
            NeedContext = new BackupContext();
            Step = 1;
        }

        [Step(1, typeof(BackupContext))]
        public void Run(BackupThread thread)
        {
            work(thread);
            State = CommandState.Finish;
        }

        public override long CommandTimeout()
        {
            return TimeSpan.FromMinutes(1).Ticks;
        }

        public override string CommandDescription()
        {
            return description;
        }
    }
}
