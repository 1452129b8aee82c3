/*
 * Unit tests that pin down the defaults of a new backup plan, how a schedule entry parses and
 * prints a time, how backup file names are built and parsed back, and which host names count as
 * the local machine. Each test builds its own objects, so the tests share no state and can run in
 * any order.
 */
using System;
using System.Net;
using ConfigurationBackup.CommonBackup;
using ConfigurationBackup.Tools;
using Xunit;

namespace Tests.ConfigurationBackup
{
    public class BackupPlanTests
    {
        [Fact]
        public void DefaultPlanBacksUpDailyAtTwoIntoCycleOfFive()
        {
            // The server and path passed in come back unchanged; every other asserted value is a
            // default that the factory is expected to fill in.
            var plan = BackupPlan.CreateDefault("srv", "/data/a.fdb");

            Assert.Equal("integral", plan.Name);
            Assert.Equal("srv", plan.DatabaseServer);
            Assert.Equal("/data/a.fdb", plan.DatabasePath);
            Assert.Equal(BackupType.Cycle, plan.PlanType);
            Assert.Equal(5, plan.PlanCount);
            Assert.True(plan.NeedBackup);
            // The main schedule is active at 02:00 on all seven days.
            foreach (var day in new[] { plan.Mo, plan.Tu, plan.We, plan.Th, plan.Fr, plan.St, plan.Su })
            {
                Assert.Equal("02:00", day.ToString());
            }
            // The seven "Sw" entries start inactive and print "нет".
            foreach (var day in new[] { plan.SwMo, plan.SwTu, plan.SwWe, plan.SwTh, plan.SwFr, plan.SwSt, plan.SwSu })
            {
                Assert.Equal("нет", day.ToString());
            }
            Assert.False(plan.IsCleanByCountEnabled);
            Assert.True(plan.IsCleanByDateEnabled);
            Assert.Equal(BackupPlan.DefaultMaxTrafficHoursInt, plan.MaxTrafficHours);
        }

        [Fact]
        public void SetValueActivatesTheDayAndShowsHoursAndMinutes()
        {
            var day = new SchedulePlan();
            Assert.Equal("нет", day.ToString());

            // Seconds are accepted but dropped from the display: "7:05:40" prints as "07:05", with
            // the hour padded to two digits.
            day.SetValue("7:05:40");

            Assert.True(day.Active);
            Assert.Equal("07:05", day.ToString());
        }

        [Fact]
        public void SetValueRejectsText()
        {
            // The inactive text is not parsed as a time: it raises FormatException instead of
            // clearing the day.
            Assert.Throws<FormatException>(() => new SchedulePlan().SetValue("нет"));
        }

        [Fact]
        public void BackupFileNameIsGeneratedAndAnalysed()
        {
            var date = new DateTime(2024, 3, 5, 7, 8, 9);
            // The name is the plan name, a space, the date as yyyy-MM-dd_HH.mm.ss, and the .FBK
            // extension, as the expected string shows.
            var name = BackupFileHelper.GenerateBackupFileName("my plan", date);
            Assert.Equal("my plan 2024-03-05_07.08.09.FBK", name);

            var helper = new BackupFileHelper();
            Assert.True(helper.Analyze(name));
            Assert.Equal("my plan", helper.Backupname);
            // BackupDate is compared with the plain DateTime.ToString() of the date, so both sides
            // follow the current culture.
            Assert.Equal(date.ToString(), helper.BackupDate);

            // A name too short to hold the date part fails analysis, and so does one whose month
            // 13 and day 45 make an impossible date.
            Assert.False(new BackupFileHelper().Analyze("short.FBK"));
            Assert.False(new BackupFileHelper().Analyze("plan 2024-13-45_07.08.09.FBK"));
        }

        [Theory]
        [InlineData("LocalHost", true)]
        [InlineData(null, false)]
        [InlineData("backup-host.invalid", false)]
        public void LocalhostIsDetected(string name, bool local)
        {
            // The comparison ignores case ("LocalHost"), null gives false instead of throwing, and
            // a name in the .invalid domain is not local.
            Assert.Equal(local, LocalhostHelper.IsLocalhost(name));
        }

        [Fact]
        public void ThisMachineNameIsLocalhost()
        {
            // Upper-casing the name that Dns reports checks that the machine's own host name is
            // matched regardless of case.
            Assert.True(LocalhostHelper.IsLocalhost(Dns.GetHostName().ToUpper()));
        }
    }
}
