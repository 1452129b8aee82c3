/*
 * Creates a database on a background thread and reports its progress through the ChangeState
 * event. Either Start overload stores the server, path and port in fields, can subscribe a
 * handler, and starts the thread. It can also wait up to joinTimeout milliseconds. Process raises
 * Runing, then Success or Error, each wrapped in a DatabaseEventArgs that carries the stored path.
 * Handlers are invoked on the worker thread, not the caller's.
 */
using DatabaseManager;
using DbComparer.ScriptExecutor;
using System;
using System.Threading;

namespace DatabaseTools.Components.DatabasesEditor
{
    class DatabaseCreatorThread
    {
        private Thread thread;
        public event Action<DatabaseEventArgs> ChangeState;

        private string serverName;
        private string dbPath;
        private int port;

        /// <summary>
        /// Any exception is caught and reported as an Error event carrying ex.Message, so failures
        /// reach callers only through ChangeState.
        /// </summary>
        private void Process()
        {
            OnChangeState(DatabaseCreatorState.Runing, "");
            try
            {
                ScriptExecutor scriptExecutor = new ScriptExecutor(Scripts.db);
                scriptExecutor.CreateNewDatabase(serverName, dbPath, port);
                OnChangeState(DatabaseCreatorState.Success, "");
            }
            catch (Exception ex)
            {
                OnChangeState(DatabaseCreatorState.Error, ex.Message);
            }
        }

        private void StartThread(string server, string databasePath, int serverPort, int joinTimeout, Action<DatabaseEventArgs> changeStateDelegate)
        {
            // Fields are set before the thread starts so Process reads them; a second Start
            // overwrites them.
            serverName = server;
            dbPath = databasePath;
            port = serverPort;
            thread = new Thread(Process);
            // Subscribing before thread.Start lets the handler receive the Runing event.
            if (changeStateDelegate != null)
                ChangeState += changeStateDelegate;
            thread.Start();
            // Zero or negative means no wait; otherwise the caller blocks up to that many
            // milliseconds, and the thread keeps running if time expires.
            if (joinTimeout > 0)
                thread.Join(joinTimeout);
        }
        public void Start(string server, string databasePath, int serverPort)
        {
            StartThread(server, databasePath, serverPort, 0, null);
        }

        internal void Start(string server, string databasePath, int serverPort, int joinTimeout, Action<DatabaseEventArgs> changeStateDelegate)
        {
            StartThread(server, databasePath, serverPort, joinTimeout, changeStateDelegate);
        }

        private void OnChangeState(DatabaseCreatorState state, string message)
        {
            ChangeState?.Invoke(new DatabaseEventArgs(state, message, dbPath));
        }

        /// <summary>
        /// Handlers added by the internal Start stay subscribed across later runs until removed
        /// here.
        /// </summary>
        internal void RemoveDelegate(Action<DatabaseEventArgs> changeStateDelegate)
        {
            if (changeStateDelegate != null)
                ChangeState -= changeStateDelegate;
        }
    }

    class DatabaseEventArgs
    {
        public DatabaseEventArgs(DatabaseCreatorState state, string message, string databasePath)
        {
            State = state;
            Message = message;
            DatabasePath = databasePath;
        }

        public DatabaseCreatorState State { get; private set; }
        public string Message { get; private set; }
        public string DatabasePath { get; private set; }
    }
}
