/*
 * Receives pushed configuration data and restore outcomes; implementers must also support
 * disposal.
 */
#region

using System;

#endregion

namespace SockData
{
    public interface ICallbacker : IDisposable
    {
        void DataCallBack(ConfigurationBackup.Configuration config);

        void RestoreFinished(BackupResult result);
    }
}
