using System;
using BackupService.Threads;
using ServerCore.BackupCore;
using ServerCore.Commands.Common;
using ServerCore.Threads.Socket;

namespace BackupService.Commands
{
    /// <summary>
    /// A restore asked for by a client: taken by the socket thread, run by the backup thread.
    /// </summary>
    public class RestoreCommand : CustomCommand
    {
        private readonly IBackupProcessHelper helper;

        public RestoreCommand(IBackupProcessHelper helper)
        {
            this.helper = helper;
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
            helper.Run();
            State = CommandState.Finish;
        }

        public override long CommandTimeout()
        {
            return TimeSpan.FromMinutes(1).Ticks;
        }

        public override string CommandDescription()
        {
            return "Восстановление из резервной копии";
        }
    }
}
