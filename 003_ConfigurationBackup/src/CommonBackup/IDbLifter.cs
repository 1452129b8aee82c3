using System.ComponentModel;

namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// Backs up and restores the database of a plan; progress goes to the worker. False means
    /// the operation failed.
    /// </summary>
    public interface IDbLifter
    {
        bool BackupDB(BackupPlan plan, string logFile, BackgroundWorker worker);

        bool RestoreDB(BackupPlan plan, string backupFile, string logFile, BackgroundWorker worker);
    }
}
