/*
 * Loads the database connection settings, makes sure that database answers (creating and seeding
 * it when it does not), then registers two mapping files and calls ReConnect. After that it shows
 * AdminForm, which holds two pages. AdminForm fills a page with data only the first time that page
 * is shown. When the form closes, only the pages that were filled are asked to finalize. With
 * "-close", the program selects the second page, polls a status label until its text changes,
 * prints it and exits.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using CommonARM.DatabaseChecker;
using Core.Common;
using DatabaseManager;
using DatabaseSettings.Components;
using DatabaseSettings.Components.ConnectionEditor;
using DatabaseTools.Components;
using DatabaseTools.Components.DatabasesEditor;
using DbComparer.ScriptExecutor;
using FirebirdSql.Data.FirebirdClient;
using Telvanor.Configuration;

namespace DatabaseToolsExample
{
    /// <summary>
    /// The administrator tool's part for databases: connects to the database of db.xml (creating it, with the
    /// backup service's address, when it does not answer), then shows the connections page and the
    /// maintenance page on one form. The maintenance page talks to the backup service named in the database.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// With "-close" the pages are shown until the maintenance page has its service's state, which is
        /// printed, and the program ends (for a scripted run); otherwise the form stays open.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            // Raising the threshold to Warn keeps info and debug output from the libraries out of
            // the console.
            log4net.LogManager.GetRepository().Threshold = log4net.Core.Level.Warn;
            var db = DBManager.Instance;
            // If no configuration loads, the program exits with code 1 before any database access.
            if (!db.LoadDbConfiguration())
            {
                Console.Error.WriteLine("No connection in " + DBManager.DbConfigurationFile);
                return 1;
            }

            // This runs before ReConnect so that the database and its seed rows already exist by
            // then.
            CreateDatabaseIfMissing(db);
            var mappings = typeof(DatabaseMappings.AppRelations.Host).Assembly;
            db.RegisterMappingFiles(new[]
            {
                new FileMappingPair { AsseblyInfo = mappings, FileName = "DatabaseMappings.AppRelations.Host.hbm.xml" },
                new FileMappingPair { AsseblyInfo = mappings, FileName = "DatabaseMappings.AppRelations.AppRelation.hbm.xml" }
            });
            db.ReConnect(true);
            db.Validator = new DatabaseValidator();

            Application.EnableVisualStyles();
            using (var form = new AdminForm())
            {
                form.Show();
                // Selecting index 0 on a fresh TabControl raises no SelectedIndexChanged, so only
                // this direct call fills the first page.
                form.ShowPage(0);
                if (args.Length > 0 && args[0] == "-close")
                {
                    Console.WriteLine("Main connection: " + db.ServerName + ":" + db.DataBasePath);
                    form.ShowPage(1);
                    // Waits up to 20 seconds; if the label never changes, the text printed is the
                    // label's initial text.
                    Console.WriteLine("Backup service: " + form.WaitForServiceState(TimeSpan.FromSeconds(20)));
                    // Closing goes through OnFormClosing, so each filled page gets BeforeFinalize;
                    // the exit code is 0 even if a page cancels.
                    form.Close();
                    return 0;
                }

                Application.Run(form);
            }
            return 0;
        }

        /// <summary>
        /// A database counts as missing whenever opening a connection throws FbException; any other
        /// exception propagates to Main.
        /// </summary>
        private static void CreateDatabaseIfMissing(DBManager db)
        {
            try
            {
                using (var connection = new FbConnection(db.ConnectionString))
                {
                    connection.Open();
                    return;
                }
            }
            catch (FbException)
            {
            }

            Console.WriteLine("Creating " + db.ServerName + ":" + db.DataBasePath);
            // After creation, host row 1 and relation row 1 are seeded, linking BackupMaintenance
            // to that host. Both values come from configuration, and a non-numeric
            // BackupServicePort makes int.Parse throw.
            new ScriptExecutor(Scripts.db).CreateNewDatabase(db.ServerName, db.DataBasePath, db.FirebirdPort);
            using (var connection = new FbConnection(db.ConnectionString))
            {
                connection.Open();
                var host = new FbCommand("insert into INT_HOST (ID, HOSTNAME) values (1, @host)", connection);
                host.Parameters.AddWithValue("@host", Configuration.Instance.GetParameter("BackupServiceHost"));
                host.ExecuteNonQuery();
                var relation = new FbCommand("insert into INT_APPRELATION (ID, APPID, HOSTID, PORT) values (1, @app, 1, @port)", connection);
                relation.Parameters.AddWithValue("@app", (int)ApplicationType.BackupMaintenance);
                relation.Parameters.AddWithValue("@port", int.Parse(Configuration.Instance.GetParameter("BackupServicePort")));
                relation.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The administrator tool's form: a menu (its management control) and one tab per page. A page is
    /// filled (InfoToControls) when its tab is first shown, and only filled pages are finalized.
    /// </summary>
    internal class AdminForm : Form, IGuiElementHolder
    {
        private readonly MenuStrip menu = new MenuStrip();
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly IAdminGUIElement[] pages;
        /// <summary>
        /// The two flags pair with the two pages by index; adding a page without enlarging this
        /// array makes ShowPage throw IndexOutOfRangeException.
        /// </summary>
        private readonly bool[] filled = new bool[2];

        public AdminForm()
        {
            Text = "Администратор: базы данных";
            ClientSize = new System.Drawing.Size(900, 560);
            // The exit item goes through Close, and therefore through OnFormClosing's finalize
            // step.
            menu.Items.Add("Выход", null, (sender, e) => Close());
            pages = new IAdminGUIElement[]
            {
                new DatabasesEditorFrame(this, new DataModel(), ButtonTypes.OkCancel),
                new DatabaseToolsFrame(DBManager.Instance.DataBasePath, DBManager.Instance.ServerName)
            };
            foreach (var page in pages)
            {
                // Pages whose ShowType is File get the first caption; every other page gets the
                // second.
                var tab = new TabPage(page.GetShowType() == ShowType.File ? "Подключения" : "Обслуживание");
                var control = page.GetCurrentControl();
                control.Dock = DockStyle.Fill;
                tab.Controls.Add(control);
                tabs.TabPages.Add(tab);
            }
            Controls.Add(tabs);
            Controls.Add(menu);
            MainMenuStrip = menu;
            tabs.SelectedIndexChanged += (sender, e) => ShowPage(tabs.SelectedIndex);
        }

        public void ShowPage(int index)
        {
            // Changing the selection raises SelectedIndexChanged, which re-enters ShowPage and
            // fills the page there; the outer call then finds the flag already set and skips the
            // fill.
            tabs.SelectedIndex = index;
            if (!filled[index])
            {
                filled[index] = true;
                pages[index].InfoToControls();
            }
        }

        /// <summary>
        /// The maintenance page's service status once it is no longer the initial request.
        /// </summary>
        public string WaitForServiceState(TimeSpan timeout)
        {
            // Single throws unless exactly one control named lblStatus exists anywhere in the
            // page's control tree.
            var status = pages[1].GetCurrentControl().Controls.Find("lblStatus", true).Single();
            string initial = status.Text;
            var watch = Stopwatch.StartNew();
            // DoEvents lets the page's handlers update the label on this UI thread; with a 50 ms
            // sleep, a 20 s timeout allows roughly 400 polls.
            while (status.Text == initial && watch.Elapsed < timeout)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return status.Text;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The same flag is passed by ref to each filled page in order, so each page sees the
            // value left by the previous one; the final value decides e.Cancel.
            bool cancel = false;
            for (int i = 0; i < pages.Length; i++)
            {
                if (filled[i])
                {
                    pages[i].BeforeFinalize(ref cancel);
                }
            }
            e.Cancel = cancel;
            base.OnFormClosing(e);
        }

        public Control GetManagementControl()
        {
            return menu;
        }

        /// <summary>
        /// The editor page receives this form as its holder, and both its buttons simply close the
        /// form.
        /// </summary>
        public void OK()
        {
            Close();
        }

        public void Cancel()
        {
            Close();
        }
    }
}
