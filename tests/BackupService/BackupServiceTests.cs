/*
 * Gives each test its own temp folder and a Firebird database file beside it that holds table T
 * with one row, 42. It then starts BackupServiceHost on a loopback port picked by the OS and
 * connects a client. The client's OnDataCallBack puts every configuration the service pushes into
 * the pushed queue. After each configuration change, forced backup or clock move, a test waits on
 * that queue and then checks plan fields, backup files, or the value read back from a restored
 * database. Dispose releases the client before the host and then deletes the folder and both
 * database files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using BackupService;
using CommonARM.DatabaseChecker;
using Communication.Common.ClientSide;
using ConfigurationBackup;
using ConfigurationBackup.CommonBackup;
using FirebirdSql.Data.FirebirdClient;
using SockData;
using Xunit;

namespace Tests.BackupService
{
    // The backup maintenance service on a free loopback port, its client, and a real Firebird
    // database on 127.0.0.1:3050 (test.sh starts the server). The service's config.conf lies in the
    // test's folder; BackupServerManager is one per process, hence the collection.
    [Collection("BackupServerManager")]
    public class BackupServiceTests : IDisposable
    {
        /// <summary>
        /// Bounds each TryTake, so a push that never comes fails the test after 30 s rather than
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A fresh Guid makes the folder unique to each test instance; the backups land in it
        /// through the plan's BackupDir.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "backupsvc_" + Guid.NewGuid().ToString("N"));
        private BackupServiceHost host;
        private BackupServiceClient client;
        /// <summary>
        /// Lets the test thread block until the client's callback delivers the next pushed
        /// configuration.
        /// </summary>
        private readonly BlockingCollection<Configuration> pushed = new BlockingCollection<Configuration>();

        public BackupServiceTests()
        {
            Directory.CreateDirectory(dir);
            CreateDatabase(DatabasePath);

            StartService();
        }

        // As the service program starts: the configuration is read from config.conf with this machine's name.
        private void StartService()
        {
            var config = Tests.ConfigurationBackup.ConfigurationTests.Open(dir, Dns.GetHostName(), DatabasePath);
            // Port 0 lets the OS choose a free port; the client reads the actual one from
            // host.Port after Start.
            host = new BackupServiceHost(IPAddress.Loopback, 0, config, new DatabaseValidator());
            host.Start();
            client = new BackupServiceClient($"grpc://127.0.0.1:{host.Port}", allowRedirection: true);
            client.OnDataCallBack += (sender, e) => pushed.Add(e.Configuration);
        }

        // Firebird writes the database files itself: they go to the world-writable temp folder.
        private string DatabasePath => dir + ".fdb";

        /// <summary>
        /// Kept apart from DatabasePath, so a restore never writes over the source database it is
        /// compared with.
        /// </summary>
        private string RestoredPath => dir + "_restored.fdb";

        private BackupPlan NewPlan(string databasePath)
        {
            return new BackupPlan { Name = "integral", DatabaseServer = "127.0.0.1", DatabasePath = databasePath, BackupDir = dir, PlanType = BackupType.Planar };
        }

        [Fact]
        public void ClientGetsAndSetsConfigurationBacksUpListsAndRestores()
        {
            var config = client.GetConfiguration(string.Empty);
            config.AddPlan(NewPlan(DatabasePath));
            config.Password = "secret";
            client.SetNewConfiguration(config);
            // SetNewConfiguration is answered by a push, which shows that the new plan reached the
            // service.
            Assert.True(pushed.TryTake(out var received, wait));
            Assert.Equal(DatabasePath, received.GetPlan("integral").DatabasePath);
            // Reading config.conf with a different host and database path still gives the
            // password, so the password is stored in the file itself.
            Assert.Equal("secret", Tests.ConfigurationBackup.ConfigurationTests.Open(dir, "host", "/x.fdb").Password);

            Assert.True(client.IsPasswordProtected());
            // Once a password is set, a wrong password gets null and the right one gets the
            // configuration; the empty string worked only before.
            Assert.Null(client.GetConfiguration("wrong"));
            Assert.NotNull(client.GetConfiguration("secret"));

            client.ForceBackup("integral");
            Assert.True(pushed.TryTake(out received, wait));
            Assert.Equal(global::ConfigurationBackup.CommonBackup.BackupResult.Success, received.GetPlan("integral").LastBackupResult);
            var backup = Assert.Single(client.GetBackupList(dir));
            Assert.Equal("integral", backup.BackupName);
            Assert.True(File.Exists(backup.FullPath));

            var restored = new BlockingCollection<SockData.BackupResult>();
            client.OnRestoreFinished += (sender, result) => restored.Add(result);
            // The first order names a file that does not exist and finishes with Error set; the
            // second restores the real backup, and reading 42 proves the data came across.
            client.RestoreBackup(new RestoreOrder(NewPlan(RestoredPath), backup.FullPath + ".missing"));
            Assert.True(restored.TryTake(out var restoreResult, wait));
            Assert.True(restoreResult.Error);
            client.RestoreBackup(new RestoreOrder(NewPlan(RestoredPath), backup.FullPath));
            Assert.True(restored.TryTake(out restoreResult, wait));
            Assert.False(restoreResult.Error);
            Assert.Equal(42, ReadValue(RestoredPath));
        }

        [Fact]
        public void AfterARestartAPlanReadFromConfigConfIsBackedUp()
        {
            var config = client.GetConfiguration(string.Empty);
            config.AddPlan(NewPlan(DatabasePath));
            client.SetNewConfiguration(config);
            // The push is taken so that the plan is known to be stored before the service is
            // stopped.
            Assert.True(pushed.TryTake(out _, wait));
            client.Dispose();
            host.Dispose();

            // The plan read back from config.conf names the database server by this machine's name.
            StartService();
            Assert.Equal(Dns.GetHostName(), client.GetConfiguration(string.Empty).GetPlan("integral").DatabaseServer);
            client.ForceBackup("integral");
            Assert.True(pushed.TryTake(out var received, wait));
            Assert.Equal(global::ConfigurationBackup.CommonBackup.BackupResult.Success, received.GetPlan("integral").LastBackupResult);
            Assert.Single(Directory.GetFiles(dir, "integral *.FBK"));
        }

        [Fact]
        public void ScheduledBackupRunsWhenItsDayAndTimeCome()
        {
            var monday = new DateTime(2026, 12, 14);
            // Clock replaces the service's time source, so the test moves time by swapping the
            // lambda: it starts at 01:00 on a Monday, before the Mo schedule's 02:00.
            host.Clock = () => monday.AddHours(1);
            var plan = NewPlan(DatabasePath);
            plan.Mo = new SchedulePlan { Active = true, ActionTime = TimeSpan.FromHours(2) };
            var config = client.GetConfiguration(string.Empty);
            config.AddPlan(plan);
            client.SetNewConfiguration(config);
            // Takes the push for the configuration change, so later takes see only scheduled runs.
            Assert.True(pushed.TryTake(out _, wait));

            // Before 02:00 nothing runs; at 02:00 the backup runs once and is stamped.
            Assert.False(pushed.TryTake(out _, TimeSpan.FromSeconds(2)));
            host.Clock = () => monday.AddHours(2);
            Assert.True(pushed.TryTake(out var received, wait));
            Assert.Equal(monday.AddHours(2), received.GetPlan("integral").LastBackup);
            Assert.Equal(global::ConfigurationBackup.CommonBackup.BackupResult.Success, received.GetPlan("integral").LastBackupResult);
            // The clock keeps returning exactly 02:00, so a repeated trigger would show up here as
            // a second push or a second file.
            Assert.False(pushed.TryTake(out _, TimeSpan.FromSeconds(2)));
            Assert.Single(Directory.GetFiles(dir, "integral *.FBK"));
        }

        internal static string ConnectionString(string path)
        {
            return new FbConnectionStringBuilder { DataSource = "127.0.0.1", Database = path, UserID = "SYSDBA", Password = "masterkey" }.ToString();
        }

        internal static void CreateDatabase(string path)
        {
            FbConnection.CreateDatabase(ConnectionString(path));
            using (var connection = new FbConnection(ConnectionString(path)))
            {
                connection.Open();
                new FbCommand("create table T (A integer)", connection).ExecuteNonQuery();
                var insert = new FbCommand("insert into T values (@A)", connection);
                insert.Parameters.AddWithValue("@A", 42);
                insert.ExecuteNonQuery();
            }
            // Closes pooled connections so that no attachment stays open on the file while the
            // service backs it up or Dispose deletes it.
            FbConnection.ClearAllPools();
        }

        internal static int ReadValue(string path)
        {
            using (var connection = new FbConnection(ConnectionString(path)))
            {
                connection.Open();
                var value = (int)new FbCommand("select A from T", connection).ExecuteScalar();
                connection.Close();
                // Releases the pooled attachment to the restored file, so Dispose can delete it.
                FbConnection.ClearPool(connection);
                return value;
            }
        }

        public void Dispose()
        {
            client.Dispose();
            host.Dispose();
            Directory.Delete(dir, true);
            File.Delete(DatabasePath);
            File.Delete(RestoredPath);
        }
    }
}
