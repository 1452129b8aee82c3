/*
 * Socket thread contract: broadcasting, a forced backup by name, applying a configuration and
 * reporting an optional port.
 */
using ConfigurationBackup;
using ServerCore.Threads.Common;

namespace ServerCore.Threads.Socket
{
    public interface IThreadSocket : ICustomThread
    {
        void SendBroadcastData();
        void CreateForceBackupCommand(string backupName);
        void ApplyNewConfig(Configuration config);
        int? GetSocketPort();
    }
}
