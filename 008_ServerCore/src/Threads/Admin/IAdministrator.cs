/*
 * Thread contract for registering a new thread and for removing a thread by its context.
 */
using ServerCore.Threads.Common;

namespace ServerCore.Threads.Admin
{
    public interface IAdministrator : ICustomThread
    {
        void CreateNewThread(CustomThread newThread);
        void RemoveThread(CustomContext removedThread);
    }
}
