/*
 * A service thread that, on each pass after its queued commands, checks every plan's slots for
 * today's weekday and runs the backups and sweeps that are due. Each run, scheduled or forced,
 * stamps the plan's last time and result, then asks the host to save and broadcast the
 * configuration. Commands and scheduled work share this one thread, so none of them overlap.
 */
using System;
using System.Linq;
using ConfigurationBackup.CommonBackup;
using ServerCore.Threads.Common;

namespace BackupService.Threads
{
    /// <summary>
    /// Runs the forced backups and restores sent to it, and each plan's weekly backup and sweep
    /// when its day and time come.
    /// </summary>
    public class BackupThread : ServiceThread
    {
        private const int sleepInterval = 500;

        private readonly CustomContext localContext = new BackupContext();
        private readonly BackupServiceHost host;

        public BackupThread(BackupServiceHost host) : base(sleepInterval)
        {
            this.host = host;
            // Ready is called last, so the base loop starts only after host is set.
            Ready();
        }

        public override string ThreadName()
        {
            return "Поток резервного копирования";
        }

        public override CustomContext Context()
        {
            return localContext;
        }

        public void Backup(string planName)
        {
            // The plan is looked up by name in the current configuration; an unknown name is
            // logged and nothing runs.
            var plan = host.Configuration.GetPlan(planName);
            if (plan == null)
            {
                Log.Error("Не найден план резервного копирования " + planName);
                return;
            }
            Backup(plan);
        }

        private void Backup(BackupPlan plan)
        {
            var ok = host.Validator.BackupDB(plan, null, null);
            // The stamp is the host clock after the run, and it is set even when the run failed,
            // so a failed slot still counts as done for the day.
            plan.LastBackup = host.Clock();
            plan.LastBackupResult = ok ? BackupResult.Success : BackupResult.Error;
            host.ConfigurationStamped();
        }

        private void Sweep(BackupPlan plan)
        {
            var ok = host.Validator.SweepDB(plan);
            plan.LastSweep = host.Clock();
            plan.LastSweepResult = ok ? BackupResult.Success : BackupResult.Error;
            host.ConfigurationStamped();
        }

        /// <summary>
        /// Runs the plans' scheduled backups and sweeps.
        /// </summary>
        protected override void Work()
        {
            var now = host.Clock();
            // ToList walks a copy of the plan list, so the loop is not enumerating the
            // configuration itself while runs save it.
            foreach (var plan in host.Configuration.ToList())
            {
                if (IsDue(GetBackupDay(plan, now.DayOfWeek), plan.LastBackup, now))
                {
                    Log.Info("Резервное копирование по расписанию: " + plan.Name);
                    Backup(plan);
                }
                if (IsDue(GetSweepDay(plan, now.DayOfWeek), plan.LastSweep, now))
                {
                    Log.Info("Сборка мусора по расписанию: " + plan.Name);
                    Sweep(plan);
                }
            }
        }

        /// <summary>
        /// Due once today's time has come and the last run was before it.
        /// </summary>
        private static bool IsDue(SchedulePlan day, DateTime last, DateTime now)
        {
            // Example: at Wednesday 14:05 with a 14:00 slot, moment is Wednesday 14:00; a last run
            // on Tuesday is before it, so the plan is due. After the run, last is past 14:00, so
            // it is not due again that day. Before 14:00 nothing runs.
            var moment = now.Date + day.ActionTime;
            return day.Active && now >= moment && last < moment;
        }

        private static SchedulePlan GetBackupDay(BackupPlan plan, DayOfWeek day)
        {
            // DayOfWeek counts from Sunday as 0, so both arrays start with the Sunday slot.
            return new[] { plan.Su, plan.Mo, plan.Tu, plan.We, plan.Th, plan.Fr, plan.St }[(int)day];
        }

        private static SchedulePlan GetSweepDay(BackupPlan plan, DayOfWeek day)
        {
            return new[] { plan.SwSu, plan.SwMo, plan.SwTu, plan.SwWe, plan.SwTh, plan.SwFr, plan.SwSt }[(int)day];
        }
    }
}
