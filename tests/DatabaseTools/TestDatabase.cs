using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonARM.DatabaseChecker;
using DatabaseManager;
using DbComparer.ScriptExecutor;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace Tests.DatabaseTools
{
    // DBManager and the backup service's manager are one per process, and the SignalR and backup service
    // tests use them too: these tests run alone. The other tests that show WinForms controls join them, as
    // Mono's WinForms can hang when two test threads drive it at once.
    [CollectionDefinition("DatabaseTools", DisableParallelization = true)]
    public class DatabaseToolsCollection
    {
    }

    // A new product database (the empty-database script) on 127.0.0.1:3050 in the temp folder, made the
    // program's main connection through its own db.xml, as the administrator tool starts.
    internal sealed class TestDatabase : IDisposable
    {
        public TestDatabase()
        {
            Directory.CreateDirectory(Dir);
            new ScriptExecutor(Scripts.db).CreateNewDatabase("127.0.0.1", Path, 3050);
            File.WriteAllText(DbXml, "<db><connection name=\"main\">" + ConnectionString(Path) + "</connection></db>");
            Telvanor.Configuration.Configuration.Instance.SetParameter("DbConfigurationFile", DbXml);
            Assert.True(DBManager.Instance.LoadDbConfiguration());
            var mappings = typeof(DatabaseMappings.AppRelations.Host).Assembly;
            DBManager.Instance.RegisterMappingFiles(new[]
            {
                new FileMappingPair { AsseblyInfo = mappings, FileName = "DatabaseMappings.AppRelations.Host.hbm.xml" },
                new FileMappingPair { AsseblyInfo = mappings, FileName = "DatabaseMappings.AppRelations.AppRelation.hbm.xml" }
            });
            DBManager.Instance.ReConnect(true);
            DBManager.Instance.Validator = new DatabaseValidator();
        }

        public string Dir { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dbtools_" + Guid.NewGuid().ToString("N"));

        // Firebird writes the database files itself: they go to the world-writable temp folder.
        public string Path => Dir + ".fdb";

        public string DbXml => System.IO.Path.Combine(Dir, "db.xml");

        public static string ConnectionString(string path)
        {
            return new FbConnectionStringBuilder { DataSource = "127.0.0.1", Database = path, UserID = "SYSDBA", Password = "masterkey" }.ToString();
        }

        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new FbConnection(ConnectionString(Path)))
            using (var command = new FbCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return command.ExecuteScalar();
            }
        }

        public long Count(string table)
        {
            return Convert.ToInt64(Scalar("select count(*) from " + table));
        }

        public void Dispose()
        {
            FbConnection.ClearAllPools();
            Directory.Delete(Dir, true);
            File.Delete(Path);
        }
    }

    // Drives the pages as a user would on the test's thread: pumps the message loop, answers the modal
    // dialogs that come up (message boxes, editors) in turn, reaches private controls and handlers.
    internal sealed class Ui : IDisposable
    {
        private readonly Queue<Action<Form>> answers;
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        private readonly Stopwatch openFor = new Stopwatch();
        private Form last;

        public Ui(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            timer.Tick += Tick;
            timer.Start();
        }

        public static Action<Form> Answer(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        public int Unanswered => answers.Count;

        // Each new modal form gets the next answer; one left open for a minute is cancelled, so a failing
        // job ends the test instead of hanging it.
        private void Tick(object sender, EventArgs e)
        {
            var modal = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
            if (modal == null)
            {
                return;
            }
            if (modal != last && answers.Count > 0)
            {
                last = modal;
                openFor.Restart();
                answers.Dequeue()(modal);
            }
            else if (openFor.Elapsed > TimeSpan.FromMinutes(1))
            {
                modal.DialogResult = DialogResult.Cancel;
            }
            else if (modal != last)
            {
                last = modal;
                openFor.Restart();
            }
        }

        public static bool Pump(Func<bool> done, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        public static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void Click(object owner, string handler)
        {
            try
            {
                owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
