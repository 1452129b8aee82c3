using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BackupService;
using CommonARM.DatabaseChecker;
using Communication.Common.ClientSide;
using ConfigurationBackup;
using ConfigurationBackup.CommonBackup;
using Core.Common;
using DatabaseTools;
using DatabaseTools.Components;
using Xunit;

namespace Tests.DatabaseTools
{
    // The maintenance page on a form, against the backup service on a free loopback port (its config.conf
    // in the test's folder) that the database's AppRelation/Host rows name.
    [Collection("DatabaseTools")]
    public class DatabaseToolsFrameTests : IDisposable
    {
        private readonly SynchronizationContext previousContext = SynchronizationContext.Current;
        private readonly TestDatabase db = new TestDatabase();
        private readonly BackupServiceHost host;
        private readonly Form form = new Form();
        private readonly DatabaseToolsFrame page;

        public DatabaseToolsFrameTests()
        {
            // Background work (BackgroundWorker, Invoke) reports back through this thread's message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var config = Tests.ConfigurationBackup.ConfigurationTests.Open(db.Dir, "localhost", db.Path);
            // "localhost" makes the plan's database local to the page: "backup now" runs here.
            config.AddPlan(new BackupPlan { Name = "integral", DatabaseServer = "localhost", DatabasePath = db.Path, BackupDir = db.Dir, PlanType = BackupType.Planar, MaxTrafficMmpiHours = 12 });
            host = new BackupServiceHost(IPAddress.Loopback, 0, config, new DatabaseValidator());
            host.Start();
            db.Scalar("insert into INT_HOST (ID, HOSTNAME) values (1, @p0)", "127.0.0.1");
            db.Scalar("insert into INT_APPRELATION (ID, APPID, HOSTID, PORT) values (1, @p0, 1, @p1)", (int)ApplicationType.BackupMaintenance, host.Port);
            page = new DatabaseToolsFrame(db.Path, "localhost") { Dock = DockStyle.Fill };
            form.Controls.Add(page);
            form.Show();
        }

        private string Status => Ui.Field<Label>(page, "lblStatus").Text;

        private void Connect()
        {
            page.InfoToControls();
            Assert.True(Ui.Pump(() => Status == "Выполнено"), Status);
        }

        private Configuration ServiceConfiguration(string password)
        {
            using (var client = new BackupServiceClient($"grpc://127.0.0.1:{host.Port}"))
            {
                return client.GetConfiguration(password);
            }
        }

        [Fact]
        public void ShowsTheServicePlanAndAppliesChangedLimitsToTheService()
        {
            Connect();
            var mmpiHours = Ui.Field<ComboBox>(page, "txtMaxTrafficMmpiHours");
            Assert.Equal("12", mmpiHours.Text);

            // A limit chosen in its drop-down list alone offers Apply.
            mmpiHours.SelectedItem = "48";
            Assert.True(Ui.Field<GroupBox>(page, "groupApply").Visible);
            var mmpiCleaning = Ui.Field<CheckBox>(page, "chbIsCleanTrafficMmpiByTimeEnabled");
            mmpiCleaning.Checked = !mmpiCleaning.Checked;
            Ui.Field<ComboBox>(page, "txtMaxGraphHistoryMonths").Text = "6";
            // The service echoes the new configuration; the page shows it on this thread, which must pump
            // until then (the controller holds its lock meanwhile).
            bool echoed = false;
            Ui.Field<DatabaseToolsController>(page, "controller").Manager.OnDataCallBack += (sender, e) => echoed = true;
            Ui.Click(page, "CdmApply_Click");
            Assert.True(Ui.Pump(() => echoed));

            var plan = ServiceConfiguration(string.Empty).GetPlan("integral");
            Assert.Equal(48, plan.MaxTrafficMmpiHours);
            Assert.Equal(mmpiCleaning.Checked, plan.IsCleanTrafficMmpiByTimeEnabled);
            Assert.Equal(6, plan.MaxGraphHistoryMonths);
        }

        [Fact]
        public void ShowsTheConfigurationTheServicePushes()
        {
            var config = ServiceConfiguration(string.Empty);
            Connect();

            // Another administrator tool changes a limit; the service pushes the new configuration to the page.
            config.GetPlan("integral").MaxTrafficMmpiHours = 48;
            using (var client = new BackupServiceClient($"grpc://127.0.0.1:{host.Port}"))
            {
                client.SetNewConfiguration(config);
            }

            var mmpiHours = Ui.Field<ComboBox>(page, "txtMaxTrafficMmpiHours");
            Assert.True(Ui.Pump(() => mmpiHours.Text == "48", 10), mmpiHours.Text);
        }

        [Fact]
        public void AViewAddedAfterConnectingIsToldTheServiceIsConnected()
        {
            Connect();
            using (var other = new DatabaseToolsFrame(db.Path, "localhost"))
            {
                Ui.Field<DatabaseToolsController>(page, "controller").InitializeView(other);
                Assert.Equal("Выполнено", Ui.Field<Label>(other, "lblStatus").Text);
            }
        }

        [Fact]
        public void BackupNowOfTheLocalDatabaseLeavesABackupFile()
        {
            Connect();
            using (new Ui())
            {
                Ui.Click(page, "btnCopyDbImmediately_Click");
            }

            Assert.Single(Directory.GetFiles(db.Dir, "integral *.FBK"));
        }

        [Fact]
        public void RestoreWizardPutsTheBackupBackOverTheChangedDatabase()
        {
            db.Scalar("insert into INT_STATES (DEVICE_ID, STATE_TIME, STATE_VALUE) values (1, current_timestamp, 1.5)");
            Connect();
            using (new Ui())
            {
                Ui.Click(page, "btnCopyDbImmediately_Click");
            }
            db.Scalar("delete from INT_STATES");

            // The example's page names the server as its db.xml does, 127.0.0.1, and its store proxy copies that
            // into the plan.
            var proxy = Ui.Field<StoreDataProxy>(page, "storeProxy");
            typeof(StoreDataProxy).GetField("_databaseServer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(proxy, "127.0.0.1");
            Ui.Field<BackupPlan>(page, "plan").DatabaseServer = "127.0.0.1";
            Form restoreForm = null;
            // The wizard: the backup chosen and restored; Yes to the replacement and to the connections
            // being broken; the progress dialog closes itself; then the wizard is closed. Its modal loop ends only
            // after the restore click is done, so its state is read once the page's click has returned.
            using (new Ui(
                wizard =>
                {
                    restoreForm = wizard;
                    Ui.Field<ListView>(wizard, "lstBackups").Items[0].Selected = true;
                    wizard.BeginInvoke(new Action(() => Ui.Click(wizard, "BtnRestoreClick")));
                },
                Ui.Answer(DialogResult.Yes),
                Ui.Answer(DialogResult.Yes),
                progress => { },
                Ui.Answer(DialogResult.Cancel)))
            {
                Ui.Click(page, "CmdRestore_Click");
            }

            Assert.Equal("База данных восстановлена", Ui.Field<Label>(restoreForm, "lblState").Text);
            Assert.Equal(1, db.Count("INT_STATES"));
        }

        [Fact]
        public void WrongServicePasswordIsRefused()
        {
            var config = ServiceConfiguration(string.Empty);
            config.Password = "secret";
            using (var client = new BackupServiceClient($"grpc://127.0.0.1:{host.Port}"))
            {
                client.SetNewConfiguration(config);
            }

            page.InfoToControls();
            Assert.True(Ui.Pump(() => Status == "Ошибка соединения"), Status);

            // Reloading asks for the code; a wrong one is refused.
            using (var ui = new Ui(form => { Ui.Field<TextBox>(form, "txtPassword").Text = "wrong"; form.DialogResult = DialogResult.OK; }))
            {
                Assert.Throws<WrongPasswordException>(() => Ui.Click(page, "CdmCancel_Click"));
                Assert.Equal(0, ui.Unanswered);
            }
        }

        [Fact]
        public void PurgeButtonsEmptyTheirTables()
        {
            db.Scalar("insert into INT_TRAFFIC_PRO_ROUTERS (ROUTER_ID) values (1)");
            db.Scalar("insert into INT_TRAFFIC_PRO (ROUTER_ID, RECORD_TIME) values (1, current_timestamp)");
            db.Scalar("insert into INT_STATES (DEVICE_ID, STATE_TIME, STATE_VALUE) values (1, current_timestamp, 1.5)");
            db.Scalar("insert into INT_GRAPH_HISTORY (NODE_ID, RECORD_TIME) values (1, current_timestamp)");
            db.Scalar("insert into INT_MMPI_GRAPH_HISTORY (NODE_ID, RECORD_TIME) values (1, current_timestamp)");

            // Each button asks first; the states' script also clears tables of old layouts that a new
            // database lacks, which is logged and passed over.
            using (new Ui(Ui.Answer(DialogResult.OK), Ui.Answer(DialogResult.OK), Ui.Answer(DialogResult.OK), Ui.Answer(DialogResult.OK)))
            {
                Ui.Click(page, "btnDelTrafficPRO_Click");
                Ui.Click(page, "btnDeleteStates_Click");
                Ui.Click(page, "btnDeleteGraphHistory_Click");
                Ui.Click(page, "btnDelTrafficMmpi_Click");
            }

            foreach (var table in new[] { "INT_TRAFFIC_PRO", "INT_TRAFFIC_PRO_ROUTERS", "INT_STATES", "INT_GRAPH_HISTORY", "INT_MMPI_GRAPH_HISTORY" })
            {
                Assert.Equal(0, db.Count(table));
            }
        }

        public void Dispose()
        {
            if (Ui.Field<DatabaseToolsController>(page, "controller") != null)
            {
                bool cancel = false;
                page.BeforeFinalize(ref cancel);
            }
            form.Close();
            form.Dispose();
            host.Dispose();
            SynchronizationContext.SetSynchronizationContext(previousContext);
            db.Dispose();
        }
    }
}
