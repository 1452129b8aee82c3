/*
 * Keeps SignalR clients informed about connection state and pushes the server time to them,
 * working as a lazily created singleton. The constructor subscribes to two data-model events
 * (project reload and node edit) and to the listener manager's segment-state and system-state
 * events. Each state event first rebuilds ConnectionStatusText and AreAllConnectionsNormal through
 * UpdateStatusLabel, ProcessDescription and GetStatusPrefix. It then copies them into a state
 * object and broadcasts it only to the connection ids that CommonStorage returns for the event's
 * lowercase name. Start runs a background loop that sends the time every PollInterval
 * milliseconds, and Dispose cancels that loop and removes the subscriptions.
 */
using Aga.Controls.Tree;
using Telvanor.Configuration;
using Telvanor.StreletzIntegral.Api.Types;
using DataManager;
using DataManager.Events;
using Engine;
using log4net;
using Localization;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SignalRWindowsService.Hubs;
using Core.SApi;
using Core.Managment;
using Engine.Nature;
using DeviceState = Core.Managment.DeviceState;
using Core.tree;

namespace SignalRWindowsService.Common
{
	/// <summary>
	/// Движок, следящий за состоянием сегментов КРСА.
	/// В случае изменения состояния одного из предопределённых параметров вызывает определённое событие.
	/// </summary>
	public class CommonEngine : IDisposable
	{
		/// <summary>
		/// запущен ли движок слежения за состоянием
		/// </summary>
		private volatile bool started;

		/// <summary>
		/// задача, следящего за состоянием сегментов
		/// </summary>
		private Task commonMonitorTask;

		/// <summary>
		/// токен отмены задачи слежения за состоянием сегментов
		/// </summary>
		private CancellationTokenSource cancelTokenSource;

		/// <summary>
		/// Полная модель данных.
		/// </summary>
		private IDataModel dm;

        private object syncObj = new object();

        /// <summary>
        /// Строка состояния соединений
        /// </summary>
        public string ConnectionStatusText = string.Empty;

        /// <summary>
        /// Флаг состояния соединения. True - если все соединения в норме.
        /// </summary>
        public bool AreAllConnectionsNormal = true;
        /// <summary>
        /// GetBeastNotFoundMessage appends a clock time to this prefix.
        /// </summary>
        private const string beastNotFoundMessage = "Электронный ключ или Лицензия отсутствует, ARM выключится в ";

        #region Соединение с сигнал ар сервером

        /// <summary>
        /// Узнаем контекст хабов, чтобы можно было рассылать клиентам
        /// </summary>
        private readonly IHubContext hubs;

        #endregion
        /// <summary>
        /// Исправляет описание состояния для случаев, когда GD сыпет несколько состояний
        /// </summary>
        /// <param name="state">Текущее описание состояния</param>
        /// <returns>Исправленное описание наложения состояний</returns>
        private string GetStatusPrefix(SegmentState state)
        {
            // The FullConnectionStatus setting (default true) switches the prefix off. When it is
            // off, the method returns an empty string and leaves AreAllConnectionsNormal
            // unchanged.
            if (!Configuration.Instance.GetBoolParameter("FullConnectionStatus", true))
                return "";
            // A lost system-server connection takes priority over all segment flags and gives the
            // same text as a segment that has not started.
            if (!ListenerManager.GetSystemServerConnection())
            {
                AreAllConnectionsNormal = false;
                return LocString.KeyToString("@+ToolStripSegmentConnectionLabelID124");
            }
            else
            {
                // The checks run in this order: a connection error gives the ID91 text, a segment
                // that has not started gives the ID124 text, and a started segment gives the
                // warning text or the ID80 text. Only the first two of these clear
                // AreAllConnectionsNormal; a warning still counts as normal.
                if (!state.ConnectionError)
                {
                    if (state.IsStarted)
                    {
                        if (state.ConnectionWarning)
                            return LocString.KeyToString("@+ConnectionWarningStateText");
                        else
                            return LocString.KeyToString("@+ToolStripSegmentStatusLabelID80");
                    }
                    else
                    {
                        AreAllConnectionsNormal = false;
                        return LocString.KeyToString("@+ToolStripSegmentConnectionLabelID124");
                    }
                }
                else
                {
                    AreAllConnectionsNormal = false;
                    return LocString.KeyToString("@+ToolStripSegmentStatusLabelID91");
                }
            }
        }

        /// <summary>
        /// Обновляет информацию о состоянии системы.
        /// </summary>
        /// <param name="items">Состояние системы</param>
        private void ProcessDescription(System.Collections.Generic.ICollection<Guid> items, SegmentState state)
        {
            // A missing state replaces the whole text with the error message and stops here.
            if (state == null)
            {
                ConnectionStatusText = LocString.KeyToString("@+StateError");
                AreAllConnectionsNormal = false;
                return;
            }

            // The prefix is built before the server check below. When the server is down, the
            // error text is therefore appended to the ID124 text, or stands alone if
            // FullConnectionStatus is off.
            string prefix = GetStatusPrefix(state);

            // Проверка соединения с серверным сервером.
            if (!ListenerManager.GetSystemServerConnection())
            {
                prefix += LocString.KeyToString("@+SystemServerConnectionError");
                ConnectionStatusText = prefix;
                AreAllConnectionsNormal = false;
                return;
            }

            DataController dc = ApplicationManager.Instance.GetDataController();
            ICollection<SystemTreeNode> systemNodes = dc.GetSystemTreeNodes();

            if (systemNodes != null && systemNodes.Any())
            {
                string systemNodesNumber;

                // The system-node numbers fill the placeholder in the Normal template, which is
                // appended after a space. For example, nodes numbered 3 and 7 give "3, 7", and a
                // single node gives just its number.
                if (systemNodes.Count > 1)
                {
                    var systemNodesNumberList = systemNodes.Select(item => item.Info.Number).ToList();
                    systemNodesNumber = string.Join(", ", systemNodesNumberList);
                }
                else
                    systemNodesNumber = systemNodes.First().Info.Number.ToString();

                prefix = prefix + " " + string.Format(LocString.KeyToString("@+ToolStripSegmentStatusLabelNormal"), systemNodesNumber);

            }
            // Only the first segment's state is checked here. If it has started and there are two
            // or more segments, only the summary is shown. In every other case each segment is
            // listed with its details.
            if (state.IsStarted && items.Count() > 1)
            {
                ConnectionStatusText = prefix;
            }
            else
            {
                foreach (Guid guid in items)
                {
                    // Guids that resolve to no controller node are skipped and add nothing to the
                    // text.
                    ISegmentControlTreeNode ksg = dc.GetSegmentControllerNode(new object(), guid);

                    if (ksg != null)
                    {
                        // Example: with prefix "P", device text "S1" and firmware "2.0", this
                        // gives "P, " followed by the SegmentState template filled with S1 and
                        // 2.0. If that segment has a non-empty error message, " - " and the
                        // message are added after it.
                        prefix = $"{prefix}, {string.Format(LocString.KeyToString("@+SegmentState"), ksg.GetDeviceNode().Text, ksg.GetDeviceInfo().FirmwareVersion)}";

                        // The state is looked up for each guid, because the state passed in
                        // belongs only to the first item.
                        SegmentState segmentState = ListenerManager.GetSegmentState(guid);

                        if (segmentState != null && !string.IsNullOrEmpty(segmentState.ErrorMessage))
                        {
                            prefix = prefix + $" - {segmentState.ErrorMessage}";
                        }
                    }

                }

                ConnectionStatusText = prefix;
            }
        }
        #region Публичные свойства

        /// <summary>
        /// Интервал опроса соединения для отображения на карте
        /// </summary>
        public int PollInterval
        {
            // The getter replaces the unset value 0 with StandardPoolInterval. The setter raises
            // anything below minPollInterval to it, so setting 250 stores 1000. As a result,
            // Task.Delay and the wait in Stop always get at least 1000 ms.
            get
            {
                if (pollInterval == 0)
                    pollInterval = StandardPoolInterval;
                return pollInterval;
            }
            set
            {
                if (value < minPollInterval)
                    pollInterval = minPollInterval;
                else
                    pollInterval = value;
            }
        }

        #endregion
        /// <summary>
        /// Обновляем статус лэйбл
        /// </summary>
        public void UpdateStatusLabel()
        {
          // Only the first guid decides which branch runs below, but ProcessDescription receives
          // the whole collection.
          System.Collections.Generic.ICollection<Guid> items = ListenerManager.GetSystemConnectionState(false);

          // With no segments at all, the text says everything is disconnected and nothing else is
          // evaluated.
          if (!items.Any())
          {
            ConnectionStatusText = LocString.KeyToString("@+AllDisconnect");
            AreAllConnectionsNormal = false;
            return;
          }

          SegmentState state = ListenerManager.GetSegmentState(items.First());
          // A missing state returns without touching ConnectionStatusText, so the previous text
          // stays in place.
          if (state == null)
          {
            AreAllConnectionsNormal = false;
            return;
          }

          // All three branches make the same ProcessDescription call. A segment that has not
          // started, or one with an error, then forces the flag to false even if
          // FullConnectionStatus stopped GetStatusPrefix from clearing it.
          if (!state.ConnectionError)
          {
            if (state.IsStarted)
            {
              ProcessDescription(items, state);
            }
            else
            {
              ProcessDescription(items, state);
              AreAllConnectionsNormal = false;
            }
          }
          else
          {
            ProcessDescription(items, state);
            AreAllConnectionsNormal = false;
          }
        }

        /// <summary>
        /// Отправляем состояние сервера
        /// </summary>
        private void GeoDataEngine_ChangeSystemState()
        {
            // Reset so that the checks below, which can only clear the flag, decide it afresh.
            AreAllConnectionsNormal = true;
            UpdateStatusLabel();
            // The key-state text is filled in only when GetBeastState returns NotFind or
            // NeedUpdate, and is an empty string otherwise.
            var beastState = ListenerManager.GetBeastState();
            // This handler builds a new object on each call, while the segment handler reuses the
            // sysConStateInfo field.
            var sysConStateInfo = new SystemConnectionStateInfo();
            sysConStateInfo.GuardantKeyState = beastState == PandaStates.NotFind
                    || beastState == PandaStates.NeedUpdate
                    ? GetBeastNotFoundMessage()
                    : string.Empty;
            // Устанавливаем статус системы
            // Получить сегмент по его ид
            ICollection<Guid> items = ListenerManager.GetSystemConnectionState(false);

            // The segment list is read again after UpdateStatusLabel. If it is empty, nothing is
            // broadcast.
            if (!items.Any())
            {
                ConnectionStatusText = LocString.KeyToString("@+AllDisconnect");
                AreAllConnectionsNormal = false;
                return;
            }

            // Only the first segment's state, together with the flag accumulated so far, decides
            // the broadcast AreAllConnectionsNormal.
            SetSystemConnectionStateInfo(ListenerManager, sysConStateInfo, items.First());
            // Recipient ids are read here, on the event thread, and captured by the lambda. The
            // send runs on a thread-pool task that is not awaited, so the handler returns before
            // clients get the message.
            var filteredKeys = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.System.ToString().ToLower());

            // Запускаем в отдельной задаче рассылку всем клиентам
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                hubs.Clients.Clients(filteredKeys).broadcastSystemConnectionState(sysConStateInfo);
            });
        }

        /// <summary>
        /// Отправляем состояние сегмента
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="state"></param>
        private void GeoDataEngine_ChangeSegmentState(Guid guid, SegmentState state)
        {
            // Same steps as the system handler, except that the broadcast state is based on the
            // guid from the event rather than on the first segment.
            AreAllConnectionsNormal = true;
            UpdateStatusLabel();
            var beastState = ListenerManager.GetBeastState();
            sysConStateInfo.GuardantKeyState = beastState == PandaStates.NotFind || beastState == PandaStates.NeedUpdate ? GetBeastNotFoundMessage() : string.Empty;
            SetSystemConnectionStateInfo(ListenerManager, sysConStateInfo, guid);

            var filteredKeys = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.System.ToString().ToLower());
            // Запускаем в отдельной задаче рассылку всем клиентам
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                hubs.Clients.Clients(filteredKeys).broadcastSystemConnectionState(sysConStateInfo);
            });


            // The listener manager's current state is preferred; the state passed with the event
            // is used only when the manager returns null.
            var segmentState = ListenerManager.GetSegmentState(guid) ?? state;
            var segmentConStateInfo = new SegmentConnectionStateInfo()
            {
                ObjectGuid = guid,
                IsStarted = segmentState.IsStarted,
                HardwareServerError = segmentState.HardwareServerError,
                DeviceConnectionError = segmentState.ConnectionError,
                ErrorMessage = segmentState.ErrorMessage
            };

            // The client method takes a list, so the single segment is wrapped in one.
            var segmentConStateInfos = new List<SegmentConnectionStateInfo>() { segmentConStateInfo };

            // Запускаем в отдельной задаче рассылку всем клиентам
            if (segmentConStateInfos.Count > 0)
            {
                // Segment messages get their own recipient list, filtered by "segment" rather than
                // "system".
                var filteredKeys1 = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.Segment.ToString().ToLower());
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    hubs.Clients.Clients(filteredKeys1).broadcastSegmentConnectionState(segmentConStateInfos);
                });
            }
        }

        internal const int StandardPoolInterval = 1000;
        private const int minPollInterval = 1000;

        /// <summary>
        /// Zero means unset; the PollInterval getter turns it into the default.
        /// </summary>
        private int pollInterval;

        public static string GetBeastNotFoundMessage()
        {
            // The time is computed at each call in the current culture's short format. For
            // example, a call at 14:05 ends the message with 14:15, so every broadcast moves the
            // deadline forward.
            return beastNotFoundMessage + DateTime.Now.AddMinutes(10).ToShortTimeString();
        }

        /// <summary>
        /// The listener manager is taken as a parameter. Overall normality is false when the
        /// segment has no state, has a connection or hardware-server error, has not started, or
        /// when the instance flag was already cleared.
        /// </summary>
        public void SetSystemConnectionStateInfo(BaseListenerManager listenerManager, SystemConnectionStateInfo sysConStateInfo, Guid guid)
        {
            var state = listenerManager.GetSegmentState(guid);

            sysConStateInfo.ServerConnectionState = listenerManager.GetSystemServerConnection();
            if (!sysConStateInfo.ServerConnectionState)
                AreAllConnectionsNormal = false;

            if (state == null || state.ConnectionError || state.HardwareServerError || !state.IsStarted || !AreAllConnectionsNormal)
            {
                sysConStateInfo.AreAllConnectionsNormal = false;
            }
            else
            {
                sysConStateInfo.AreAllConnectionsNormal = true;
            }

            sysConStateInfo.StatusText = ConnectionStatusText;
        }

        /// <summary>
        /// Returns null when there are no segments. It returns an empty list when none of the guids
        /// resolve to a node, and it leaves out segments that have no state.
        /// </summary>
        public List<SegmentConnectionStateInfo> GetSegmentConnectionStateInfos()
        {
            var listenerManager = ApplicationManager.Instance.GetListenerManager();
            var items = listenerManager.GetSystemConnectionState(false);

            if (!items.Any())
            {
                ConnectionStatusText = LocString.KeyToString("@+AllDisconnect");
                AreAllConnectionsNormal = false;
                return null;
            }

            DataController dc = ApplicationManager.Instance.GetDataController();
            // The node lookups are lazy and only happen as the foreach below walks the sequence.
            IEnumerable<ISegmentControlTreeNode> ksgList = items.Select(guid => dc.GetSegmentControllerNode(null, guid))
                .Where(ksgNode => ksgNode != null);

            List<SegmentConnectionStateInfo> segmentConnectionStateInfos = new List<SegmentConnectionStateInfo>();
            foreach (var ksg in ksgList)
            {
                var state = listenerManager.GetSegmentState(ksg.Guid);
                if (state != null)
                {
                    // This lowers the shared flag as a side effect, so calling this query can
                    // change what later broadcasts report.
                    if (state.ConnectionError || state.HardwareServerError || !state.IsStarted)
                    {
                        AreAllConnectionsNormal = false;
                    }

                    var segmentState = new SegmentConnectionStateInfo
                    {
                        ObjectGuid = ksg.Guid,
                        IsStarted = state.IsStarted,
                        HardwareServerError = state.HardwareServerError,
                        DeviceConnectionError = state.ConnectionError,
                        ErrorMessage = state.ErrorMessage
                    };

                    segmentConnectionStateInfos.Add(segmentState);
                }
            }

            return segmentConnectionStateInfos;
        }

        #region IgGeoServer

        /// <summary>
        /// Событие редактирования системы
        /// </summary>
        private void dm_NodesEdit(object sender, MultiDataEventArgs e)
        {
            CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.AskSegmentsState.ToString().ToLower());
        }

        /// <summary>
        /// Событие полной перезагрузки проекта системы в БД
        /// </summary>
        private void dm_AfterLoadProject()
        {
            log.Info("Система в БД изменилась, произваодится рассылка по клиентам.");
            // On a full project reload, clients subscribed under "db" are told to reload the whole
            // project.
            var filteredKeys = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.db.ToString().ToLower());
            // Запускаем в отдельной задаче рассылку всем клиентам
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                hubs.Clients.Clients(filteredKeys).broadcastReloadFullProject();
            });
        }
        #endregion

        #region Управление состоянием

        /// <summary>
        /// Фоновая задача, периодически рассылающая клиентам время сервера,
        /// пока не запрошена отмена.
        /// </summary>
        private async Task OnCommonMonitor()
        {
            // Returns at once if Start has not created the token source.
            if (cancelTokenSource == null)
                return;

            while (!cancelTokenSource.IsCancellationRequested)
            {
                // If Cancel is called during the wait, Task.Delay ends with a cancellation
                // exception, so the task finishes as canceled without reaching the check below.
                await Task.Delay(PollInterval, cancelTokenSource.Token);

                // After each wait, disposal or cancellation stops the loop before another message
                // is sent.
                if (disposed || cancelTokenSource.IsCancellationRequested)
                    break;

                // Recipients are read again on every tick, so newly subscribed clients start
                // getting the time at the next tick.
                var filteredKeys = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.serverTime.ToString().ToLower());
                // The send is awaited, so ticks never overlap. The time is formatted with the
                // invariant culture so that clients get one fixed format.
                await Task.Factory.StartNew(() =>
                {
                  hubs.Clients.Clients(filteredKeys).broadcastServerTime(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                }, cancelTokenSource.Token);
            }
        }

        #endregion

        #region Запуск / остановка
        /// <summary>
        /// Запуск движка.
        /// </summary>

        public void Start(int pollIntervalMs)
        {
            // Проверка на повторный запуск движка.
            if (started || disposed)
                return;
            // Nothing shown ever clears started, so each instance runs its loop at most once; a
            // second call to Start returns early.
            started = true;

            // Goes through the setter, so a value below 1000 is raised to 1000.
            PollInterval = pollIntervalMs;

            cancelTokenSource = new CancellationTokenSource();
            // StartNew with an async lambda returns a task whose result is another task. Unwrap
            // gives a task that completes only when the loop itself ends, and that is the task
            // Stop waits for.
            commonMonitorTask = Task.Factory.StartNew(async () => { await OnCommonMonitor(); }, cancelTokenSource.Token).Unwrap();
        }

        /// <summary>
        /// Остановка движка.
        /// </summary>
        private void Stop()
        {
            if (!started)
                return;

            cancelTokenSource.Cancel();
            // Waits at most twice the poll interval, for example 2000 ms at the default. On
            // timeout WaitAny returns without throwing, so Stop cannot hang.
            Task.WaitAny(new[] { commonMonitorTask }, PollInterval * 2);
        }

        #endregion

        #region IDisposable

        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Static: once set, Instance returns null rather than building a new engine, until
        /// ResetInstance clears it.
        /// </summary>
        private static bool isFinalized = false;

        private volatile bool disposed;

        /// <summary>
        /// Read from ApplicationManager on every access, so subscribing and unsubscribing use
        /// whichever manager is current at that moment.
        /// </summary>
        private BaseListenerManager ListenerManager
        {
            get { return ApplicationManager.Instance.GetListenerManager(); }
        }

        private void Dispose(bool disposing)
        {
            // Only an explicit Dispose does any work; the finalizer path does nothing. disposed is
            // set first so that the monitor loop sees it after its current wait.
            if (!disposed && disposing)
            {
                disposed = true;

                // The loop is stopped before the events are unsubscribed and the token source is
                // released, so it never uses a released token.
                Stop();

                if (dm != null)
                {
                    dm.AfterLoadProject -= dm_AfterLoadProject;
                    dm.NodesEdit -= dm_NodesEdit;
                    dm = null;
                }

                var listenerManager = ListenerManager;
                if (listenerManager != null)
                {
                    listenerManager.ChangeSegmentState -= GeoDataEngine_ChangeSegmentState;
                    listenerManager.ChangeSystemState -= GeoDataEngine_ChangeSystemState;
                }

                cancelTokenSource.SafeDispose(); 
                cancelTokenSource = null;
                commonMonitorTask.SafeDispose(); 
                commonMonitorTask = null;
            }
        }


        /// <summary>
        /// Финализация синглтона.
        /// </summary>
        public static void FinalizeInstance()
        {
            // After this call, Instance returns null instead of building a new engine.
            instance?.Dispose();
            instance = null;
            isFinalized = true;
        }

        public static void ResetInstance()
        {
            // Clears the flag again, so the next access to Instance builds a new engine with new
            // subscriptions.
            FinalizeInstance();
            isFinalized = false;
        }

        /// <summary>
        /// Деструктор.
        /// </summary>
        ~CommonEngine()
        {
            // Passing false skips all cleanup, because Dispose(bool) acts only when disposing is
            // true.
            Dispose(false);
        }

        #endregion

        #region ISingleton

        /// <summary>
        /// Конструктор.
        /// </summary>
        private CommonEngine()
        {
            // Взаимодействие по SignalRе
            hubs = GlobalHost.ConnectionManager.GetHubContext<CommonHub>();

            // Handlers are attached here, not in Start, so state and project events reach clients
            // even before the time loop starts.
            dm = ApplicationManager.Instance.GetDataModel();

            dm.AfterLoadProject += dm_AfterLoadProject;
            dm.NodesEdit += dm_NodesEdit;
            ListenerManager.ChangeSegmentState += GeoDataEngine_ChangeSegmentState;
            ListenerManager.ChangeSystemState += GeoDataEngine_ChangeSystemState;
        }

        /// <summary>
        /// Builds the engine on first access. It returns null between FinalizeInstance and
        /// ResetInstance.
        /// </summary>
        public static CommonEngine Instance =>
            isFinalized
                ? null
                : (instance ?? (instance = new CommonEngine()));

        /// <summary>
        /// Состояние системы.
        /// </summary>
        private SystemConnectionStateInfo sysConStateInfo = new SystemConnectionStateInfo();

        /// <summary>
        /// Экземпляр синглтона.
        /// </summary>
        private static CommonEngine instance;

        #endregion

    }
}
