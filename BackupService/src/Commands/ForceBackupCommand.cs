using System;
using BackupService.Threads;
using ServerCore.Commands.Common;
using ServerCore.Threads.Socket;

namespace BackupService.Commands
{
    /// <summary>
    /// A backup asked for by a client: taken by the socket thread, run by the backup thread.
    /// </summary>
    public class ForceBackupCommand : CustomCommand
    {
        private readonly string planName;

        public ForceBackupCommand(string planName)
        {
            this.planName = planName;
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
            thread.Backup(planName);
            State = CommandState.Finish;
        }

        public override long CommandTimeout()
        {
            return TimeSpan.FromMinutes(1).Ticks;
        }

        public override string CommandDescription()
        {
            return "Резервное копирование " + planName;
        }
    }
}
