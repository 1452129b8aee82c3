/*
 * Contracts for a runnable backup helper and for a factory that builds one from a restore order
 * and a callback.
 */
using SockData;

namespace ServerCore.BackupCore
{
    public interface IBackupProcessHelper
    {
        void Run();
    }
    public interface IBackupProcessHelperFactory
    {
        IBackupProcessHelper CreateBackupProcessHelper(RestoreOrder order, ICallbacker cb);
    }
}
