/*
 * Connects a UI to the backup maintenance service and keeps registered views in step with it.
 * InitializeController resolves the service host and port from the database, then SetupSocket
 * starts a background task. That task creates a BackupServiceClient, fetches the configuration and
 * passes the plan named "integral" to every view through NewDater. Every state change goes through
 * UpdateState, which raises StateUpdated and sets or resets a ManualResetEvent, so callers can
 * block in WaitForControllerConnected until the task reports Connected. Link faults are handled on
 * the holder control's thread, where the user may choose to reconnect. Dispose detaches the views,
 * closes the client and then closes the event under the same lock that UpdateState takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Communication.Common;
using Communication.Common.ClientSide;
using Communication.Common.CommonBackup;
using Core.Common;
using Core.SApi;
using Core.SApi.Threading;
using DatabaseManager;
using DatabaseMappings.AppRelations;
using DatabaseSettings.AdministratorEngine;
using DatabaseSettings.Components.ApplicationsEditor;
using DatabaseTools.Components;
using Localization;
using log4net;
using System.Reflection;
using System.Threading.Tasks;
using ConfigurationBackup;
using ConfigurationBackup.CommonBackup;

namespace DatabaseTools
{
    public class DatabaseToolsController : IDisposable
    {
        /// <summary>
        /// Holds the last reported state, which InitializeView replays to each view that joins
        /// later.
        /// </summary>
        private BackupServerState currentState = BackupServerState.Connecting;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// True when the database has no relation row for the maintenance application. The reported
        /// state is then SwitchedOff instead of Connecting or Connected, and LinkFaulted ignores
        /// faults.
        /// </summary>
        private bool backupServerSwitchedOff;
        private readonly Control holder;
        /// <summary>
        /// Used when the host lookup in FillServerData throws.
        /// </summary>
        private const int defaultPort = 3254;
        private Configuration config;

        public string DatabaseServer { get; private set; }
        public string DatabasePath { get; private set; }

        private readonly List<IDatabaseToolsView> currentView = new List<IDatabaseToolsView>();
        private readonly object syncObject = new object();
        private string serverName = "localhost";
        private int port = defaultPort;
        /// <summary>
        /// Token source for the current connection task. It is replaced only through
        /// MaintenanceTokenSource, which cancels and disposes the previous one.
        /// </summary>
        private CancellationTokenSource maintenanceTs;
        /// <summary>
        /// Raised by OnOperationError so the owner can close its window.
        /// </summary>
        public EventHandler OnNeedClose;
        /// <summary>
        /// Signalled while the state is Connected and reset on every other state. Dispose closes
        /// it.
        /// </summary>
        private readonly ManualResetEvent mreControllerConnected;

        /// <summary>
        /// Carries the fault into LinkFaulted and NeedClose back out, across the Invoke onto the UI
        /// thread.
        /// </summary>
        private class FaultedArgs: EventArgs
        {
            public Exception InnerException { get; }

            public FaultedArgs(Exception innerException)
            {
                InnerException = innerException;
            }

            public bool NeedClose { get; set; }
        }

        /// <summary>
        /// Only stores the arguments; nothing connects until InitializeController runs.
        /// </summary>
        public DatabaseToolsController(Control holder, string databasePath, string databaseServer)
        {
            this.mreControllerConnected = new ManualResetEvent(false);
            this.holder = holder;
            this.InitializeDatabaseData(databasePath, databaseServer);
        }

        /// <summary>
        /// Подготовка соединения к Сервису обслуживания.
        /// </summary>
        public void InitializeController()
        {
            log.Debug("Настройка подключения и мониторинга сервера резервного обслуживания");
            // FillServerData returns false only when no relation row exists, so a failed lookup
            // still counts as switched on.
            backupServerSwitchedOff =  !FillServerData();
            try
            {
                // SetupSocket returns as soon as the task is queued, and connection errors are
                // handled inside the task. This catch therefore covers only setting up the task.
                SetupSocket(this.backupServerSwitchedOff, false);
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            // The background task may report its own states before or after this call. In the
            // switched-off case it also reports SwitchedOff, except after a failure, when it
            // reports Disconnected.
            if (this.backupServerSwitchedOff)
            {
                this.UpdateState(BackupServerState.SwitchedOff, null);
            }
        }

        private void InitializeDatabaseData(string databasePath, string databaseServer)
        {
            this.DatabasePath = databasePath;
            this.DatabaseServer = databaseServer;
        }

        /// <summary>
        /// The current state is replayed with IsInitializer true, so the view can tell the replay
        /// from a live change, before the view subscribes to later updates. The view gets a plan
        /// only at the next NewDater, because the plan is not replayed here.
        /// </summary>
        public void InitializeView(IDatabaseToolsView view)
        {
            lock (syncObject)
            {
                currentView.Add(view);
                view.IsInitializer = true;
                view.StateUpdated(currentState, null);
                view.IsInitializer = false;
                StateUpdated += view.StateUpdated;
            }
        }

        /// <summary>
        /// Clears the subscribers and the list, so later state changes and new configurations reach
        /// no view.
        /// </summary>
        public void UninitializeViews()
        {
            lock (syncObject)
            {
                this.StateUpdated = null;
                this.currentView.Clear();
            }
        }

        public StateUpdatedDelegate StateUpdated { get; set; }

        /// <summary>
        /// Subscribers run on the caller's thread, which is often the background task, not the UI
        /// thread.
        /// </summary>
        private void UpdateState(BackupServerState state, object data)
        {
            this.currentState = state;
            StateUpdated?.Invoke(state, data);

            // UpdateState can run on the connection task after Dispose has closed the event. This
            // check, under the lock that Dispose also takes, keeps it from touching a closed handle.
            lock (mreControllerConnected)
            {
                if (!mreControllerConnected.IsInvalidOrClosed())
                {
                    if (state == BackupServerState.Connected)
                    {
                        mreControllerConnected.Set();
                    }
                    else
                    {
                        mreControllerConnected.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Waits till connection with the Service made.
        /// </summary>
        public bool WaitForControllerConnected(int millisecondsTimeout)
        {
            // Returns false at once after Dispose. Otherwise it returns true immediately if the
            // state is already Connected, or waits up to the timeout for Connected.
            if (mreControllerConnected.IsInvalidOrClosed())
            {
                return false;
            }

            return mreControllerConnected.WaitOne(millisecondsTimeout);
        }

        /// <summary>
        /// Views are detached first so that closing the connection triggers no callbacks into them.
        /// Assigning null cancels and disposes the current token source.
        /// </summary>
        public void Dispose()
        {
            this.UninitializeViews();
            this.CloseConnection();
            lock (this.mreControllerConnected)
            {
                this.mreControllerConnected.Dispose();
            }
            this.MaintenanceTokenSource = null;
        }

        public BackupServiceClient Manager { get; private set; }
        /// <summary>
        /// Returns the first plan whose name matches, ignoring case under the current culture, or
        /// null when none matches.
        /// </summary>
        private BackupPlan GetPlan(string planName)
        {
            return config.FirstOrDefault(plan => string.Equals(plan.Name, planName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Runs for the initial configuration and for every change pushed by the service, on
        /// whatever thread delivers it. A failure in one view is logged, and the remaining views
        /// still get the plan.
        /// </summary>
        private void NewDater(Configuration newConfig)
        {
            lock (this.syncObject)
            {
                // Only the plan named "integral" (case-insensitive) is shown. When it is absent, a
                // default plan for this controller's database is shown instead. The new config is
                // stored first, and the plan is read from it.
                this.config = newConfig;
                BackupPlan plan = GetPlan("integral")
                    ?? BackupPlan.CreateDefault(this.DatabaseServer, this.DatabasePath);
                foreach (IDatabaseToolsView view in this.currentView)
                {
                    try
                    {
                        view.SetPlan(plan);
                    }
                    catch (Exception e)
                    {
                        log.Error($"Не удалось установить новый план '{plan.Name}' в окно '{view?.GetHolder()?.Name ?? "<неизвестно>"}'.", e);
                    }
                }
            }
        }

        public void SetNewDatabase(string databaseServer, string databasePath)
        {
            // Points the stored integral plan at the new database and resets every last-run time
            // to DateTime.MinValue and every result to None, so no maintenance history from the
            // old database carries over. SaveConfiguration then sends the change to the service.
            BackupPlan plan = config?.GetPlan("integral");
            if (plan == null)
            {
                log.Debug("Получен пустой план");
                return;
            }
            plan.DatabasePath = databasePath;
            plan.DatabaseServer = databaseServer;
            log.Debug("Настройки БД в Службе обслуживания изменены на '" + plan.DatabaseServer + ":" + plan.DatabasePath + "'");
            plan.LastBackup = DateTime.MinValue;
            plan.LastBackupResult = BackupResult.None;
            plan.LastEventClean = DateTime.MinValue;
            plan.LastGraphHistoryClean = DateTime.MinValue;
            plan.LastStatesClean = DateTime.MinValue;
            plan.LastSweep = DateTime.MinValue;
            plan.LastSweepResult = BackupResult.None;
            plan.LastTrafficClean = DateTime.MinValue;
            plan.LastTrafficMmpiClean = DateTime.MinValue;
            log.Debug("Все настройки последнего обслуживания БД сброшены");
            this.SaveConfiguration(plan);
            log.Info("Сохранен путь к новой БД '" + plan.DatabaseServer + ":" + plan.DatabasePath + "'");
        }

        /// <summary>
        /// Метод записывает путь к новой БД в Службу обслуживания, для дальнейшего восстановления 
        /// после рестарта приложения. Метод выполняется асинхронно. Если соединение с Сервером установлено,
        /// то настройки записываются в него, после чего принудительно закрывается соединение.
        /// </summary>
        /// <param name="holder">Компонент на котором вызывается метод. Обязательно для кроссвыполнения
        /// методов для локального сервера.</param>
        /// <param name="databaseServer">Имя сервера БД</param>
        /// <param name="databasePath">Путь к БД на сервере.</param>
        /// <param name="token">Токен отмены выполнения метода.</param>
        public static void SetNewDatabase(Control holder, string databaseServer, string databasePath, CancellationToken token)
        {
            // Uses a short-lived controller that is disposed when the block ends. It waits up to
            // 5000 ms for Connected, and if it gets no connection it logs a warning and does
            // nothing. The plan is written with the server and path from DBManager.Instance, not
            // with the two arguments, which only set up the temporary controller. The token only
            // stops the task if it is cancelled before the task starts.
            Task.Run(() =>
                {
                    using(var manager = new DatabaseToolsController(holder, databasePath, databaseServer))
                    {
                        log.DebugFormat("Настройка новой БД: {0}:{1}", databaseServer, databasePath);
                        manager.InitializeController();

                        if (!manager.WaitForControllerConnected(5000))
                        {
                            log.Warn("Не удалось подключиться к Службе обслуживания БД '" + databaseServer + ":" + databasePath + "'");
                            return;
                        }

                        manager.SetNewDatabase(DBManager.Instance.ServerName, DBManager.Instance.DataBasePath);
                        manager.CloseConnection();
                    }
                }, token);
        }

        /// <summary>
        /// Replaces every plan in the configuration with the single given plan and sends the whole
        /// configuration to the service. This needs a connected Manager.
        /// </summary>
        public void SaveConfiguration(BackupPlan plan)
        {
            this.config?.RemoveAll();
            this.config?.AddPlan(plan);
            this.Manager.SetNewConfiguration(this.config);
        }

        /// <summary>
        /// Assigning a new source first cancels and disposes the old one, so the token of an
        /// earlier connection task is cancelled. Errors from that are logged and the new value is
        /// still stored.
        /// </summary>
        private CancellationTokenSource MaintenanceTokenSource 
        { 
            get
            {
                return this.maintenanceTs;
            }
            set
            {
                try
                {
                    this.maintenanceTs?.Cancel(false);
                    this.maintenanceTs?.Dispose();
                }
                catch(Exception e)
                {
                    log.Error(e);
                }
                
                this.maintenanceTs = value;
            }
        }

        private void SetupSocket(bool switchedOff, bool needStartBackupService)
        {
            MaintenanceTokenSource = new CancellationTokenSource();
            Task.Run(() =>
            {
                try
                {
                    if (needStartBackupService)
                    {
                        try
                        {
                            ApplicationEditorFrame.AdminServer(this.serverName, ApplicationType.BackupMaintenance, CommandType.START, null).Wait();
                        }
                        catch (Exception e)
                        {
                            log.Error(e);
                        }
                    }

                    log.Debug("Настройка соединения с сервером резервного копирования");
                    if (Manager != null)
                    {
                        this.CloseConnection();
                    }

                    var currentState = BackupServerState.Connecting;
                    if (switchedOff)
                    {
                        currentState = BackupServerState.SwitchedOff;
                    }
                    UpdateState(currentState, null);

                    log.DebugFormat("Создаем сокет, привязываем его к адресу для {0}", this.serverName);
                    string serverUrl = $"grpc://{this.serverName}:{this.port}";
                    log.Debug("Запускаем поток мониторинга сервера резервного копирования");
                    this.Manager = new BackupServiceClient(serverUrl, allowRedirection: true)
                    {
                        OnLinkFaults = this.OnLinkFault,
                        OnError = this.OnOperationError
                    };
                    this.Manager.OnDataCallBack += this.Manager_OnDataCallBack;
                    string password = string.Empty;

                    this.config = this.Manager.GetConfiguration(password);
                    if (this.config == null)
                    {
                        throw new WrongPasswordException();
                    }

                    this.NewDater(this.config);
                    
                    currentState = BackupServerState.Connected;
                    if (switchedOff)
                    {
                        currentState = BackupServerState.SwitchedOff;
                    }
                    UpdateState(currentState, null);
                }
                catch (WrongPasswordException e)
                {
                    UpdateState(BackupServerState.Disconnected, null);
                    log.ErrorFormat("Неправильный пароль для подключения к серверу резервного копирования: {0}", e.Message);
                }
                catch (Exception exc)
                {
                    UpdateState(BackupServerState.Disconnected, null);
                    log.ErrorFormat("Не удалось подключиться к серверу резервного копирования: {0}", exc.Message);
                }

            }, MaintenanceTokenSource.Token);
        }

        /// <summary>
        /// Runs on the holder's thread through OnLinkFault, and sets the NeedClose value that the
        /// client receives. When switched off it returns with NeedClose false and asks nothing. If
        /// the user answers No, NeedClose is true. If the user answers Yes and the reconnect
        /// starts, NeedClose is also true. If the user answers Yes and SetupSocket throws,
        /// NeedClose stays false and OnOperationError raises OnNeedClose.
        /// </summary>
        private void LinkFaulted(object sender, FaultedArgs args)
        {
            if (backupServerSwitchedOff)
            {
                return;
            }
            
            args.NeedClose = false;
            UpdateState(BackupServerState.Disconnected, null);
            var asked = MessageBox.Show(
                string.Format(LocString.KeyToString("@+DatabaseTools.AskReconnect"), this.serverName),
                LocString.KeyToString("@+DatabaseTools.ConnectionLost"), MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            args.NeedClose = asked != DialogResult.Yes;
            if (!args.NeedClose)
            {
                try
                {
                    SetupSocket(this.backupServerSwitchedOff, true);
                    args.NeedClose = true;
                }
                catch (Exception exc)
                {
                    UpdateState(BackupServerState.Disconnected, null);
                    log.Debug(exc);
                }
            }

            if (!args.NeedClose)
            {
                this.OnOperationError(args.InnerException);
            }
        }

        private void OnOperationError(Exception e)
        {
            log.Error("Критическая ошибка которая привела к закрытию конфигурации.", e);
            this.OnNeedClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Invoke is synchronous, so LinkFaulted has finished and ea.NeedClose is set before it is
        /// returned to the client.
        /// </summary>
        private bool OnLinkFault(Exception exc)
        {
            var ea = new FaultedArgs(exc);
            if (holder.InvokeRequired)
            {
                EventHandler<FaultedArgs> link = this.LinkFaulted;
                holder.Invoke(link, this, ea);
                return ea.NeedClose;
            }
            else
            {
                this.LinkFaulted(this, ea);
                return ea.NeedClose;
            }
        }

        private void Manager_OnDataCallBack(object sender, ConfigurationChangedEventArgs e)
        {
            NewDater(e.Configuration);
        }

        /// <summary>
        /// Looks up the relation row for the maintenance application and then its Host row. With no
        /// relation it returns false, which marks the service as switched off. Any exception,
        /// including First finding no matching host, falls back to this machine's host name and
        /// port 3254 and returns true.
        /// </summary>
        private bool FillServerData()
        {
            try
            {
                using (var sessionHolder = DBManager.Instance.GetSessionWithTransaction(DBManager.SessionType.NHibernateSession))
                {
                    AppRelation relation = sessionHolder
                        .GetAllRow<AppRelation>(string.Format("from AppRelation where AppID = {0}", (int)ApplicationType.BackupMaintenance))
                        .FirstOrDefault();
                    if (relation == null)
                    {
                        return false;
                    }

                    Host host = sessionHolder.GetAllRow<Host>(string.Format("from Host where ID = {0}", relation.HostID)).First();
                    this.serverName = host.HostName;
                    this.port = relation.Port;
                    return true;
                }
            }
            catch (Exception)
            {
                this.serverName = Dns.GetHostName();
                this.port = defaultPort;
                return true;
            }
        }

        /// <summary>
        /// Asks for a password only when the service reports protection. Cancelling the dialog
        /// throws CancelConnectException, and a null configuration throws WrongPasswordException.
        /// Both are rethrown unchanged after the state becomes Disconnected. Any other error is
        /// wrapped in CanNotConnectToServer.
        /// </summary>
        public void GetConfiguration()
        {
            try
            {
                string password = string.Empty;
                if (this.Manager.IsPasswordProtected())
                {
                    using (var fpass = new PasswordForm())
                    {
                        if (fpass.ShowDialog() != DialogResult.OK)
                        {
                            throw new CancelConnectException();
                        }
                        password = fpass.GetPassword();
                    }
                }
                
                this.config = this.Manager.GetConfiguration(password);
                if (this.config == null)
                {
                    throw new WrongPasswordException();
                }

                this.NewDater(this.config);
            }
            catch (CancelConnectException e)
            {
                log.Error(e.Message, e);
                UpdateState(BackupServerState.Disconnected, null);
                throw;
            }
            catch (WrongPasswordException e)
            {
                log.Error(e.Message, e);
                UpdateState(BackupServerState.Disconnected, null);
                throw;
            }
            catch (Exception exc)
            {
                log.Error(exc.Message, exc);
                UpdateState(BackupServerState.Disconnected, null);
                throw new CanNotConnectToServer(exc);
            }

        }

        /// <summary>
        /// Does nothing when there is no client, so repeated calls are harmless. Errors while
        /// disposing the client are swallowed so that Manager is still cleared.
        /// </summary>
        public void CloseConnection()
        {
            if (this.Manager == null) return;
            log.Debug("Завершаем поток мониторинга связи с сервером резервного копирования");
            try
            {
                this.Manager.SafeDispose();
            }
            catch
            { }
            this.Manager = null;
            log.Debug("Поток мониторинга завершил работу.");
        }

        /// <summary>
        /// Opens and shows the database restore dialog for the given plan.
        /// </summary>
        /// <param name="plan">Plan used to restore the database.</param>
        public void RestoreDatabase(BackupPlan plan)
        {
            // Failures are only logged here, not shown to the user.
            try
            {
                using (DatabaseRestoreForm wnd = new DatabaseRestoreForm(plan, this))
                {
                    wnd.ShowDialog();
                }
            }
            catch (CreationFailure e)
            {
                log.Error("Can not create database from backup file.", e);
            }
            catch (Exception e)
            {
                log.Error("Some exception while trying to restore database.", e);
            }
        }

        /// <summary>
        /// If no plan has that name, the user sees an error box and nothing runs. For a local
        /// database server the backup runs in-process behind a progress dialog; otherwise the
        /// service is asked to run it. LastBackup is set only on the plan object held here.
        /// </summary>
        public void CreateBackupFileImmediately(string backupPlanName)
        {
            BackupPlan plan = config?.GetPlan(backupPlanName);
            if (plan == null)
            {
                log.Error(Localization.LocString.KeyToString("@+ForceBackupError.Title") 
                    + ". Не найден план резервного копирования.");
                string message = string.Format(LocString.KeyToString("@+ForceBackupNoPlan.Format"), LocString.KeyToString("@+DBMaintenance.Tab"));
                string cap = LocString.KeyToString("@+ForceBackupError.Title");
                MessageBox.Show(message,
                    cap, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                if (IsLocalHost(plan))
                {
                    using(DbBackupProgressForm progressForm = new DbBackupProgressForm())
                    {
                        progressForm.DatabaseValidator = DBManager.Instance.Validator as ConfigurationBackup.CommonBackup.IDbLifter;
                        progressForm.BackupPlan = plan;
                        progressForm.ShowDialog();
                    }
                }
                else
                {
                    Manager.ForceBackup(backupPlanName);
                }

                plan.LastBackup = DateTime.Now;
            }
            catch (Exception exc)
            {
                log.Error(LocString.KeyToString("@+ForceBackupError.Title"), exc);
                string message = string.Format(LocString.KeyToString("@+ForceBackupError.Format"), exc.Message);
                string cap = LocString.KeyToString("@+ForceBackupError.Title");
                MessageBox.Show(message,
                    cap, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private bool IsLocalHost(BackupPlan plan)
        {
            if(plan.DatabaseServer.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) ||
                 plan.DatabaseServer.Equals(Dns.GetHostName(), StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false; 
        }
    }
}
