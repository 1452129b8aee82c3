/*
 * Declares administration calls for the backup service: read or replace its Configuration, list
 * backups under a path, force a named backup, and restore from a RestoreOrder.
 */
#region

using System.Collections.Generic;
using ConfigurationBackup;

#endregion

namespace SockData
{
    public interface IBackupServiceAdministrator		
    {
        Configuration GetConfiguration(string password);

        void ForceBackup(string backupName);

        bool IsPasswordProtected();

        List<Backupdata> GetBackupList(string path);

        void SetNewConfiguration(Configuration config);

        void RestoreBackup(RestoreOrder restoreOrder);

        void Touch();
    }
}
