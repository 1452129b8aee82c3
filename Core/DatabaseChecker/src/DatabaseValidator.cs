/*
 * Backs up, restores and sweeps the Firebird database that a BackupPlan describes, using the
 * FirebirdClient streaming backup, streaming restore and validation services. Each public method
 * builds its connection string from the plan's server, path and credentials, and catches any
 * exception, logs it and returns false. Progress goes to an optional BackgroundWorker, and status
 * lines go to an optional log file. A successful backup of a cyclic plan then prunes that plan's
 * older backup files.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ConfigurationBackup.CommonBackup;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;
using log4net;

namespace CommonARM.DatabaseChecker
{
    /// <summary>
    /// Backs up and restores the database of a plan through the Firebird backup and restore
    /// services. The backup streams to this machine, so BackupDir is a local folder here, as the
    /// plan describes it, whichever server holds the database.
    /// </summary>
    public class DatabaseValidator : IDbLifter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DatabaseValidator));

        public bool BackupDB(BackupPlan plan, string logFile, BackgroundWorker worker)
        {
            // Declared before the try so the catch can delete a partial file. If Path.Combine
            // throws, it stays null, File.Exists(null) is false, and nothing is deleted.
            string fileName = null;
            try
            {
                // A plan without a folder fails here like any other backup, so the service's
                // backup thread goes on and stamps the result.
                fileName = Path.Combine(plan.BackupDir, BackupFileHelper.GenerateBackupFileName(plan.Name, DateTime.Now));
                log.InfoFormat("Резервное копирование {0}:{1} в {2}", plan.DatabaseServer, plan.DatabasePath, fileName);
                // Progress is reported as 0 here and 100 only after success, so a failed backup
                // never reports completion.
                Report(worker, 0, fileName);
                // File.Create needs the folder to exist, so it is created first; this does nothing
                // when the folder is already there.
                Directory.CreateDirectory(plan.BackupDir);
                // The using closes the stream before the catch runs, which lets the catch delete
                // the half-written file.
                using (var stream = File.Create(fileName))
                {
                    new FbStreamingBackup { ConnectionString = GetConnectionString(plan, plan.DatabasePath), OutputStream = stream }.Execute();
                }
            }
            catch (Exception ex)
            {
                log.Error("Ошибка резервного копирования " + plan.DatabasePath, ex);
                WriteLog(logFile, ex.Message);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                return false;
            }

            WriteLog(logFile, "Резервная копия создана: " + fileName);
            // Pruning runs only after the new backup succeeded, so a failed backup never shrinks
            // the set of kept copies.
            if (plan.PlanType == BackupType.Cycle)
            {
                RemoveOldBackups(plan);
            }
            Report(worker, 100, fileName);
            return true;
        }

        public bool RestoreDB(BackupPlan plan, string backupFile, string logFile, BackgroundWorker worker)
        {
            // Create | Replace overwrites an existing database, and a page size of 0 keeps the
            // backup's own. Verbose is passed as false, but Restore still enables it when a log
            // file or worker is given.
            return Restore(plan, backupFile, FbRestoreFlags.Create | FbRestoreFlags.Replace, 0, false, logFile, worker);
        }

        /// <summary>
        /// Restores backupFile into the plan's database with the given gbak options; a page size of 0
        /// keeps the one in the backup.
        /// </summary>
        public bool Restore(BackupPlan plan, string backupFile, FbRestoreFlags options, int pageSize, bool verbose, string logFile, BackgroundWorker worker)
        {
            log.InfoFormat("Восстановление {0} в {1}:{2}", backupFile, plan.DatabaseServer, plan.DatabasePath);
            Report(worker, 0, backupFile);
            try
            {
                using (var stream = File.OpenRead(backupFile))
                {
                    // Verbose is forced on whenever a log file or worker is present, because the
                    // ServiceOutput lines are what feed them.
                    var restore = new FbStreamingRestore
                    {
                        ConnectionString = GetConnectionString(plan, plan.DatabasePath),
                        InputStream = stream,
                        Options = options,
                        Verbose = verbose || logFile != null || worker != null
                    };
                    if (pageSize > 0)
                    {
                        restore.PageSize = pageSize;
                    }
                    // Each service line is reported at a fixed 50 percent, because the service
                    // supplies text, not a progress figure.
                    restore.ServiceOutput += (sender, e) =>
                    {
                        WriteLog(logFile, e.Message);
                        Report(worker, 50, e.Message);
                    };
                    restore.Execute();
                }
            }
            catch (Exception ex)
            {
                log.Error("Ошибка восстановления " + backupFile, ex);
                WriteLog(logFile, ex.Message);
                return false;
            }

            Report(worker, 100, backupFile);
            return true;
        }

        /// <summary>
        /// Sweeps the plan's database (garbage collection).
        /// </summary>
        public bool SweepDB(BackupPlan plan)
        {
            try
            {
                new FbValidation { ConnectionString = GetConnectionString(plan, plan.DatabasePath), Options = FbValidationFlags.SweepDatabase }.Execute();
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Ошибка сборки мусора " + plan.DatabasePath, ex);
                return false;
            }
        }

        private static string GetConnectionString(BackupPlan plan, string databasePath)
        {
            return new FbConnectionStringBuilder
            {
                DataSource = plan.DatabaseServer,
                Database = databasePath,
                UserID = plan.Username,
                Password = plan.Password
            }.ToString();
        }

        /// <summary>
        /// A cyclic store keeps only the newest PlanCount backups of the plan.
        /// </summary>
        private static void RemoveOldBackups(BackupPlan plan)
        {
            var helper = new BackupFileHelper();
            // Only .FBK files whose names BackupFileHelper parses back to this plan's name are
            // candidates. They are sorted newest first and the newest max(PlanCount, 1) are
            // skipped. For example, PlanCount 3 with five matching files deletes the two oldest,
            // while PlanCount 0 still keeps one, the backup just made.
            var oldFiles = Directory.GetFiles(plan.BackupDir, "*.FBK")
                .Where(file => helper.Analyze(Path.GetFileName(file)) && helper.Backupname == plan.Name)
                .OrderByDescending(File.GetLastWriteTime)
                .Skip(Math.Max(plan.PlanCount, 1));
            foreach (var file in oldFiles)
            {
                log.Info("Удаление старой резервной копии " + file);
                File.Delete(file);
            }
        }

        private static void WriteLog(string logFile, string line)
        {
            if (logFile != null)
            {
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }

        private static void Report(BackgroundWorker worker, int percent, string state)
        {
            // ReportProgress throws when WorkerReportsProgress is false, so both a missing worker
            // and one without progress reporting are skipped.
            if (worker != null && worker.WorkerReportsProgress)
            {
                worker.ReportProgress(percent, state);
            }
        }
    }
}
