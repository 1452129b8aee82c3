/*
 * Runs a database backup on the inherited background worker by handing the assigned backup plan to
 * the validator, and sets the localized window title and second button label.
 */
using Argus.Presentation.Monitoring;
using ConfigurationBackup.CommonBackup;
using Localization;
using System;
using System.ComponentModel;
using System.Reflection;

namespace DatabaseTools.Components
{
    public class DbBackupProgressForm : DbOdsLiftingProgressForm
    {
        public BackupPlan BackupPlan { get; set; }

        [Obfuscation(Exclude = true)]
        protected override void InitializeComponentStringsLoc()
        {
            Text = LocString.KeyToString("@+DbBackup.Title");

            BtnLabels[1] = LocString.KeyToString("@+MoreDetailed");
        }

        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // A null validator and a false result both throw a bare exception, so the worker
            // finishes with an error.
            if (!(DatabaseValidator?.BackupDB(BackupPlan, null, backgroundWorker) ?? false))
                throw new Exception();
        }
    }
}
