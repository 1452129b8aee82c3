/*
 * Runs a cyclic backup and then a restore through IDbLifter against a real Firebird database
 * created beside a temporary folder. With a cycle count of one, the new backup must be the only
 * file left, having replaced an old backup planted with an earlier date. The restore then writes
 * into whatever database path the plan names, which is checked by reading the value 42 from it.
 * Dispose removes the folder and both database files.
 */
using System;
using System.IO;
using CommonARM.DatabaseChecker;
using ConfigurationBackup.CommonBackup;
using Tests.BackupService;
using Xunit;

namespace Tests.DatabaseChecker
{
    // IDbLifter as 005's local "backup now" and restore call it, on a real Firebird database.
    public class DatabaseValidatorTests : IDisposable
    {
        /// <summary>
        /// Unique to each test instance; the path also serves as the stem of the database file
        /// names beside the folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dbvalidator_" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void CyclicBackupKeepsTheNewestAndRestoresIntoThePlansDatabase()
        {
            Directory.CreateDirectory(dir);
            BackupServiceTests.CreateDatabase(dir + ".fdb");
            // A stale, empty backup named like a real one and dated 2020 in both its name and its
            // write time, which a cycle of one must drop.
            var old = Path.Combine(dir, BackupFileHelper.GenerateBackupFileName("integral", new DateTime(2020, 1, 1)));
            File.WriteAllText(old, string.Empty);
            File.SetLastWriteTime(old, new DateTime(2020, 1, 1));
            IDbLifter lifter = new DatabaseValidator();
            var plan = new BackupPlan { Name = "integral", DatabaseServer = "127.0.0.1", DatabasePath = dir + ".fdb", BackupDir = dir, PlanType = BackupType.Cycle, PlanCount = 1 };

            // A plan without a folder is a failed backup, not an exception that would stop the service's thread.
            Assert.False(lifter.BackupDB(new BackupPlan { Name = "integral", DatabaseServer = "127.0.0.1", DatabasePath = plan.DatabasePath }, null, null));
            Assert.True(lifter.BackupDB(plan, null, null));
            // Assert.Single shows that the old file was removed and exactly one new backup was
            // written.
            var backup = Assert.Single(Directory.GetFiles(dir));
            Assert.NotEqual(old, backup);

            // Changing DatabasePath sends the restore to a new file and leaves the source database
            // as it was.
            plan.DatabasePath = dir + "_restored.fdb";
            Assert.True(lifter.RestoreDB(plan, backup, null, null));
            Assert.Equal(42, BackupServiceTests.ReadValue(plan.DatabasePath));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
            File.Delete(dir + ".fdb");
            File.Delete(dir + "_restored.fdb");
        }
    }
}
