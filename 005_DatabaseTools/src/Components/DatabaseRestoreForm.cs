/*
 * Lists the backups that the service reports for the plan's backup folder and restores the
 * selected one. The constructor fetches the list, builds the controls and subscribes to the
 * manager's restore event last. The Restore button takes one of two paths, chosen by IsLocalHost.
 * Both paths end in ShowResult, which colours the state label and re-enables the button. Dispose
 * removes the event handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using ConfigurationBackup.CommonBackup;
using DatabaseManager;
using Localization;
using log4net;
using SockData;

namespace DatabaseTools.Components
{
    /// <summary>
    /// Restore wizard: lists the backups in the plan's folder (as the service sees it) and restores the
    /// chosen one into the plan's database. A database on this machine is restored here, through
    /// DbRestoreProgressForm while the database is shut down; another one by the service, whose answer
    /// comes back as RestoreFinished.
    /// </summary>
    internal class DatabaseRestoreForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly BackupPlan plan;
        private readonly DatabaseToolsController controller;
        private readonly ListView lstBackups = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        private readonly Label lblState = new Label { Dock = DockStyle.Bottom, Height = 36 };
        /// <summary>
        /// Starts disabled and is enabled only while exactly one row is selected, so
        /// BtnRestoreClick can always read SelectedItems[0].
        /// </summary>
        private readonly Button btnRestore = new Button { AutoSize = true, Enabled = false };

        /// <exception cref="CreationFailure">The service gives no list of backups.</exception>
        public DatabaseRestoreForm(BackupPlan plan, DatabaseToolsController controller)
        {
            this.plan = plan;
            this.controller = controller;
            List<Backupdata> backups;
            try
            {
                // Any failure here is logged and becomes CreationFailure, so the caller never gets
                // a form without a list.
                backups = controller.Manager.GetBackupList(plan.BackupDir);
            }
            catch (Exception e)
            {
                log.Error("Не удалось получить список резервных копий " + plan.BackupDir, e);
                throw new CreationFailure();
            }

            lstBackups.Columns.Add("Копия", 200);
            lstBackups.Columns.Add("Дата", 130);
            lstBackups.Columns.Add("Размер", 80);
            foreach (Backupdata backup in backups)
            {
                // Tag keeps the backup's full path, which BtnRestoreClick reads back and passes to
                // the restore.
                lstBackups.Items.Add(new ListViewItem(new[] { backup.BackupName, backup.Data, backup.Size }) { Tag = backup.FullPath });
            }
            lstBackups.SelectedIndexChanged += (sender, e) => btnRestore.Enabled = lstBackups.SelectedItems.Count == 1;

            var btnClose = new Button { Text = LocString.KeyToString("@+Закрыть"), AutoSize = true, DialogResult = DialogResult.Cancel };
            btnRestore.Text = LocString.KeyToString("@+DB.Restore");
            btnRestore.Click += BtnRestoreClick;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnClose, btnRestore });
            // The fill-docked list is added first so that WinForms docks it last, into the space
            // that the two bottom-docked bars leave.
            Controls.AddRange(new Control[] { lstBackups, lblState, buttons });
            CancelButton = btnClose;
            Text = LocString.KeyToString("@+DatabaseToolsFrame.RestoreMaster");
            ClientSize = new Size(460, 300);
            StartPosition = FormStartPosition.CenterParent;

            // Subscribed only after everything that can throw, so a failed constructor leaves no
            // handler on the manager.
            controller.Manager.OnRestoreFinished += ManagerOnRestoreFinished;
        }

        private bool IsLocalHost => plan.DatabaseServer.Equals("localhost", StringComparison.InvariantCultureIgnoreCase)
            || plan.DatabaseServer.Equals(Dns.GetHostName(), StringComparison.InvariantCultureIgnoreCase)
            || IPAddress.TryParse(plan.DatabaseServer, out var address) && IPAddress.IsLoopback(address);

        private void BtnRestoreClick(object sender, EventArgs e)
        {
            string backupFile = (string)lstBackups.SelectedItems[0].Tag;
            if (MessageBox.Show(this, string.Format("База данных {0}:{1} будет заменена копией {2}. Продолжить?", plan.DatabaseServer, plan.DatabasePath, backupFile),
                    Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            if (!IsLocalHost)
            {
                // Stays disabled until the service's answer reaches ShowResult.
                btnRestore.Enabled = false;
                lblState.Text = "Восстановление выполняет Служба обслуживания…";
                controller.Manager.RestoreBackup(new RestoreOrder(plan, backupFile) { Replace = true });
                return;
            }

            try
            {
                var detacher = new DatabaseDetacher(plan);
                // With no connections the second question is skipped. With, say, 3 connections the
                // user is told they will be dropped and can still back out.
                int connections = detacher.GetConnectionsCount();
                if (connections > 0 && MessageBox.Show(this, string.Format("Подключений к базе данных: {0}. Они будут разорваны. Продолжить?", connections),
                        Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return;
                }

                DialogResult result;
                // The object ShutDown returns is disposed only after the progress dialog closes,
                // so the whole restore runs inside that scope. The dialog itself is disposed
                // first.
                using (detacher.ShutDown(true))
                using (var progress = new DbRestoreProgressForm { BackupPlan = plan, BackupFile = backupFile, DatabaseValidator = DBManager.Instance.Validator as IDbLifter })
                {
                    result = progress.ShowDialog(this);
                }

                // Reconnect failures are shown rather than thrown, so ShowResult still runs.
                DbOdsLiftingProgressForm.SafeReConnect(this);
                ShowResult(result == DialogResult.OK);
            }
            catch (Exception exc)
            {
                log.Error("Ошибка восстановления базы данных из " + backupFile, exc);
                lblState.ForeColor = Color.Red;
                lblState.Text = exc.Message;
            }
        }

        private void ShowResult(bool restored)
        {
            lblState.ForeColor = restored ? Color.Green : Color.Red;
            lblState.Text = restored ? "База данных восстановлена" : "Ошибка восстановления базы данных";
            btnRestore.Enabled = lstBackups.SelectedItems.Count == 1;
        }

        private void ManagerOnRestoreFinished(object sender, SockData.BackupResult result)
        {
            // The label update is posted to the form's thread, whatever thread raised the event.
            BeginInvoke(new Action(() => ShowResult(!result.Error)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the handler stops the manager from calling into a disposed form.
                if (controller.Manager != null)
                {
                    controller.Manager.OnRestoreFinished -= ManagerOnRestoreFinished;
                }
            }
            base.Dispose(disposing);
        }
    }
}
