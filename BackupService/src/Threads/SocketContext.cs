/*
 * Context that tags command steps for the socket thread, which returns one from Context().
 */
using ServerCore.Threads.Common;

namespace BackupService.Threads
{
    public class SocketContext : CustomContext
    {
        public override string ContextName()
        {
            return "Поток сокета";
        }
    }
}
