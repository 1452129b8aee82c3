/*
 * Context that tags command steps for the backup thread, which returns one from Context().
 */
using ServerCore.Threads.Common;

namespace BackupService.Threads
{
    public class BackupContext : CustomContext
    {
        public override string ContextName()
        {
            return "Поток резервного копирования";
        }
    }
}
