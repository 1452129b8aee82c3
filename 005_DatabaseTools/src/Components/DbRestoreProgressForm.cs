/*
 * Runs a database restore from a given backup file on the inherited background worker and sets the
 * localized window title and second button label. BackupPlan and BackupFile are read only when the
 * worker runs.
 */
using Argus.Presentation.Monitoring;
using ConfigurationBackup.CommonBackup;
using DatabaseManager;
using DatabaseSettings;
using Localization;
using log4net;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace DatabaseTools.Components
{
    public class DbRestoreProgressForm : DbOdsLiftingProgressForm
    {
        public BackupPlan BackupPlan { get; set; }
        public string BackupFile { get; set; }

        [Obfuscation(Exclude = true)]
        protected override void InitializeComponentStringsLoc()
        {
            Text = LocString.KeyToString("@+DB.Restore");

            BtnLabels[1] = LocString.KeyToString("@+MoreDetailed");
        }

        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // As in the backup form, a null validator or a false result throws, so the worker
            // finishes with an error.
            if (!(DatabaseValidator?.RestoreDB(BackupPlan, BackupFile, null, backgroundWorker) ?? false))
                throw new Exception();
        }
    }
}
