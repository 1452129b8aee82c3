/*
 * Round-trip tests for the configuration file: a plan saved through one Configuration instance is
 * read by another instance opened on the same folder, and a file that cannot be read is renamed
 * aside so that loading starts empty. Open reaches the non-public constructor by reflection so
 * that each test points the configuration at a temporary folder of its own. The DatabaseTools
 * tests reuse Open for the same purpose.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ConfigurationBackup;
using ConfigurationBackup.CommonBackup;
using ConfigurationBackup.Tools;
using Xunit;

namespace Tests.ConfigurationBackup
{
    // 003: config.conf written and read by Configuration itself. The file lives in a temporary
    // folder: the public constructors point at CommonApplicationData (/usr/share under Mono), so the
    // test hands the private constructor they chain to a finder of its own.
    public class ConfigurationTests
    {
        /// <summary>
        /// Points the file lookup at config.conf inside the given folder instead of the default
        /// location.
        /// </summary>
        private sealed class TempFinder : ConfigurationFileFinder
        {
            public TempFinder(string dir)
            {
                FileName = "config.conf";
                DirName = dir;
            }
        }

        internal static Configuration Open(string dir, string hostName, string databasePath)
        {
            // The constructor is looked up by its exact parameter types (finder, host name,
            // database path); if that signature changes, ctor is null and the Invoke call fails.
            var ctor = typeof(Configuration).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(ConfigurationFileFinder), typeof(string), typeof(string) }, null);
            try
            {
                return (Configuration)ctor.Invoke(new object[] { new TempFinder(dir), hostName, databasePath });
            }
            catch (TargetInvocationException e)
            {
                // Reflection wraps anything the constructor throws, so rethrowing the inner
                // exception lets callers see the real exception type.
                throw e.InnerException;
            }
        }

        private static string NewDir()
        {
            // A GUID in "N" format (32 hex digits, no dashes) gives each test its own folder, so
            // no two tests share a config.conf.
            var dir = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SavedPlanIsReadBack()
        {
            var dir = NewDir();
            var config = Open(dir, "host-a", "/data/a.fdb");
            // Configuration enumerates its plans, and a new folder yields none.
            Assert.Empty(config);

            var plan = BackupPlan.CreateDefault("srv", "/x.fdb");
            // Each value changed here differs from its default, so reading it back proves it was
            // stored and not just defaulted.
            plan.PlanType = BackupType.Planar;
            plan.LastBackupResult = BackupResult.Error;
            plan.LastBackup = new DateTime(2024, 3, 5, 7, 8, 9);
            plan.Mo.SetValue("06:30");
            plan.SwFr.SetValue("23:15");
            plan.BackupDir = "/backups";
            config.Password = "secret";
            config.AddPlan(plan);
            Assert.True(config.SaveConfiguration());

            // A second instance, with a different host and database path, reads the same file.
            var read = Open(dir, "host-b", "/data/b.fdb");
            var back = read.GetPlan("integral");
            Assert.NotNull(back);
            Assert.Equal("secret", read.Password);
            Assert.Equal(BackupType.Planar, back.PlanType);
            Assert.Equal(BackupResult.Error, back.LastBackupResult);
            Assert.Equal(plan.LastBackup, back.LastBackup);
            Assert.Equal("06:30", back.Mo.ToString());
            // Tu was never changed, so its default 02:00 must survive the round trip.
            Assert.Equal("02:00", back.Tu.ToString());
            Assert.Equal("23:15", back.SwFr.ToString());
            Assert.False(back.SwMo.Active);
            Assert.Equal("/backups", back.BackupDir);
            // MaxEventsCount was never set, so it must keep its default through save and load.
            Assert.Equal(BackupPlan.DefaultMaxEventsCountInt, back.MaxEventsCount);
            // The loading host and database path win over the saved ones.
            Assert.Equal("host-b", back.DatabaseServer);
            Assert.Equal("/data/b.fdb", back.DatabasePath);

            // A second save keeps the previous file as *_prev.
            read.SaveConfiguration();
            Assert.True(File.Exists(Path.Combine(dir, "config.conf_prev")));
        }

        [Fact]
        public void UnreadableFileIsSetAsideAsCorrupt()
        {
            var dir = NewDir();
            var file = Path.Combine(dir, "config.conf");
            // Plain text that is not in the stored format forces the read to fail.
            File.WriteAllText(file, "not an encrypted configuration");

            var config = Open(dir, "host-a", "/data/a.fdb");

            Assert.Empty(config);
            // Loading moves the file instead of deleting it: the original name is gone, and the
            // same text sits under the _corrupt suffix.
            Assert.False(File.Exists(file));
            Assert.Equal("not an encrypted configuration", File.ReadAllText(file + "_corrupt"));
        }
    }
}
