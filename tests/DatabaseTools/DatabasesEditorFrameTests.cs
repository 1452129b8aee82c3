/*
 * Tests for the database connections page and the database detacher, run against real Firebird
 * databases. The page sits on HostForm, which satisfies IGuiElementHolder with empty members. A
 * Windows Forms synchronization context lets background work report back to the test thread. Each
 * using block of Ui supplies the actions for the editor or question box that a click opens, the
 * tests invoke the page's private handlers, and they then reload DBManager's configuration to
 * check what was saved. Dispose closes the form, drops the databases, clears pooled connections
 * and restores the previous synchronization context.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ConfigurationBackup.CommonBackup;
using DatabaseManager;
using DatabaseSettings.Components;
using DatabaseSettings.Components.ConnectionEditor;
using DatabaseTools.Components;
using DatabaseTools.Components.DatabasesEditor;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace Tests.DatabaseTools
{
    // The connections page hosted as the administrator tool hosts it, and the detacher, on real Firebird
    // databases.
    [Collection("DatabaseTools")]
    public class DatabasesEditorFrameTests : IDisposable
    {
        /// <summary>
        /// A minimal holder for the page: it returns no management control, and OK and Cancel do
        /// nothing.
        /// </summary>
        private sealed class HostForm : Form, IGuiElementHolder
        {
            public Control GetManagementControl()
            {
                return null;
            }

            public void OK()
            {
            }

            public void Cancel()
            {
            }
        }

        private readonly SynchronizationContext previousContext = SynchronizationContext.Current;
        private readonly TestDatabase db = new TestDatabase();
        private readonly HostForm form = new HostForm();
        private readonly DatabasesEditorFrame page;

        public DatabasesEditorFrameTests()
        {
            // Background work (BackgroundWorker, Invoke) reports back through this thread's message loop.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            page = new DatabasesEditorFrame(form, new DataModel(), ButtonTypes.OkCancel) { Dock = DockStyle.Fill };
            form.Controls.Add(page);
            form.Show();
            page.InfoToControls();
        }

        /// <summary>
        /// Sits beside the test database's folder and is deleted in Dispose.
        /// </summary>
        private string NewDatabase => db.Dir + "_new.fdb";

        [Fact]
        public void CreatesANewDatabaseAndSwitchesTheRenamedMainConnectionToIt()
        {
            // Row 0 is the main connection; the editor renames it to "office" and keeps the same
            // path.
            SelectRow(0);
            using (new Ui(editor => EditConnection(editor, "office", db.Path)))
            {
                Ui.Click(page, "BtnEditConnectionClick");
            }

            // The path typed here names the database that the create button makes.
            Ui.Field<TextBox>(page, "txtNewDatabasePath").Text = NewDatabase;
            var result = Ui.Field<Label>(page, "newDatabaseResultLabel");
            // Asked whether to switch to the new database: yes.
            using (var ui = new Ui(Ui.Answer(DialogResult.Yes)))
            {
                Ui.Click(page, "createButton_Click");
                // Creation finishes in the background, so messages are pumped until the one
                // question has been answered and DBManager points at the new file. On a timeout,
                // the result label's text is reported.
                Assert.True(Ui.Pump(() => ui.Unanswered == 0 && DBManager.Instance.DataBasePath == NewDatabase), result.Text);
            }

            using (var connection = new FbConnection(TestDatabase.ConnectionString(NewDatabase)))
            {
                connection.Open();
                // The new database must hold its model parameters, with ConvertAnalogValues stored
                // as "2".
                Assert.Equal("2", new FbCommand("select PARAM_VALUE from INT_MODEL_PARAMS where NAME = 'ConvertAnalogValues'", connection).ExecuteScalar());
            }
            // Reloading from the saved configuration shows that the rename and the new path were
            // persisted, not only held in memory.
            DBManager.Instance.LoadDbConfiguration();
            var main = DBManager.Instance.Settings.Connections.First();
            Assert.Equal("office", main.Name);
            Assert.Equal(NewDatabase, new FbConnectionStringBuilder(main.ConnectionString).Database);
        }

        // The grid stand-in's row under a user's click.
        private void SelectRow(int index)
        {
            // The grid is reached through its private "view" field, and setting CurrentCell
            // selects the row as a click would.
            var view = Ui.Field<DataGridView>(Ui.Field<object>(page, "connectionsGrid"), "view");
            view.CurrentCell = view.Rows[index].Cells[1];
        }

        private static void EditConnection(Form editor, string name, string path)
        {
            // Fills in the editor's name and path, then presses its OK handler.
            var frame = Ui.Field<ConnectionEditorFrame>(editor, "connectionEditorFrame1");
            Ui.Field<TextBox>(frame, "txtName").Text = name;
            Ui.Field<TextBox>(frame, "txtPath").Text = path;
            Ui.Click(frame, "BtnOkClick");
        }

        [Fact]
        public void AddsEditsAndDeletesAnExtraConnection()
        {
            // The new connection is added after the main one, so it is last in the list and row 1
            // in the grid.
            using (new Ui(editor => EditConnection(editor, "archive", "/data/archive.fdb")))
            {
                Ui.Click(page, "BtnAddConnectionClick");
            }
            DBManager.Instance.LoadDbConfiguration();
            var extra = DBManager.Instance.Settings.Connections.Last();
            Assert.Equal("archive", extra.Name);
            Assert.Equal("/data/archive.fdb", new FbConnectionStringBuilder(extra.ConnectionString).Database);

            SelectRow(1);
            using (new Ui(editor => EditConnection(editor, "archive 2", "/data/archive2.fdb")))
            {
                Ui.Click(page, "BtnEditConnectionClick");
            }
            DBManager.Instance.LoadDbConfiguration();
            extra = DBManager.Instance.Settings.Connections.Last();
            Assert.Equal("archive 2", extra.Name);
            Assert.Equal("/data/archive2.fdb", new FbConnectionStringBuilder(extra.ConnectionString).Database);

            SelectRow(1);
            // Yes to the delete confirmation, after which only the main connection remains.
            using (new Ui(Ui.Answer(DialogResult.Yes)))
            {
                Ui.Click(page, "BtnDeleteConnectionClick");
            }
            DBManager.Instance.LoadDbConfiguration();
            Assert.Equal("main", DBManager.Instance.Settings.Connections.Single().Name);
        }

        [Fact]
        public void DetacherShutsTheDatabaseDownAndBringsItOnline()
        {
            // Clearing the pools first leaves no pooled connection open on the database before it
            // is shut down.
            FbConnection.ClearAllPools();
            var detacher = new DatabaseDetacher(new BackupPlan { DatabaseServer = "127.0.0.1", DatabasePath = db.Path });
            detacher.ForceShutdownDatabase();
            // A second shutdown is refused with AlreadyShutdown set, which shows the first one
            // took effect; bringing the database online twice works the same way.
            Assert.True(Assert.Throws<DatabaseDetacher.CannonShutDownDatabase>(() => detacher.ForceShutdownDatabase()).AlreadyShutdown);
            detacher.BringOnlineDatabase();
            Assert.True(Assert.Throws<DatabaseDetacher.CannonOnlineDatabase>(() => detacher.BringOnlineDatabase()).AlreadyOnline);

            // The guard takes the database down for its scope and brings it back online.
            using (detacher.ShutDown(true))
            {
                Assert.True(Assert.Throws<DatabaseDetacher.CannonShutDownDatabase>(() => detacher.ForceShutdownDatabase()).AlreadyShutdown);
            }
            // Once the guard's scope ends, the database is online again.
            Assert.True(Assert.Throws<DatabaseDetacher.CannonOnlineDatabase>(() => detacher.BringOnlineDatabase()).AlreadyOnline);
        }

        public void Dispose()
        {
            form.Close();
            form.Dispose();
            db.Dispose();
            // Cleared after the database is removed, so pooled connections to it are not reused by
            // the next test.
            FbConnection.ClearAllPools();
            SynchronizationContext.SetSynchronizationContext(previousContext);
            File.Delete(NewDatabase);
        }
    }
}
