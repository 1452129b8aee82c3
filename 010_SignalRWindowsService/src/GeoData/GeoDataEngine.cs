/*
 * Pushes tracking data changes to SignalR clients of GeoDataHub. The constructor subscribes one
 * handler to six tracker management sweepers and another to node edits in the data model, seeds
 * the base geodata dictionary, and then starts a background loop that polls an EventsPanel for new
 * events. Every push first asks CommonStorage for the connection IDs subscribed to a broadcast
 * event, named by the lower-cased enum name, and sends on a separate task. Dispose removes the
 * subscriptions, cancels the loop, waits up to twice the poll interval, and then disposes the
 * panel, token source and task.
 */
namespace SignalRWindowsService.GeoData
{
    #region

    using Telvanor.StreletzIntegral.Api.Types;
    using DataManager;
    using DataManager.Events;
    using Engine;
    using Engine.Sweepers;
    using EventPanel;
    using log4net;
    using Microsoft.AspNet.SignalR;
    using Microsoft.AspNet.SignalR.Hubs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Common;
    using Core.Managment;
    using Hubs;
    using Core.SApi;
    using Geodata = Telvanor.StreletzIntegral.Api.Types.Geodata;

    #endregion

    public class GeoDataEngine : IDisposable
    {
        #region Static Fields

        /// <summary>
        /// Logger named after the declaring type; only the polling loop writes to it, for
        /// exceptions.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Оъект для блокировки
        /// </summary>
        private static readonly object lockObj = new object();

        #endregion

        #region Fields

        /// <summary>
        /// Hub context taken once in the constructor and used by every broadcast in this class.
        /// </summary>
        private readonly IHubContext hubs;

        /// <summary>
        /// Source of new events read by the polling loop; it is owned here and disposed in Dispose.
        /// </summary>
        private readonly EventsPanel eventsPanel;

        /// <summary>
        /// Стандартный интервал опроса - 1000 мсек
        /// </summary>
        private const int standardPoolInterval = 1000;

        /// <summary>
        /// Минимальный интервал опроса - 1000 мсек
        /// </summary>
        private const int minPollInterval = 1000;

        /// <summary>
        /// Static, so one value is shared by all instances; it is zero until set, and the getter
        /// then reports the standard 1000 ms.
        /// </summary>
        private static int pollInterval;

        /// <summary>
        /// Created by StartMonitoring; the loop checks it on each pass, and StopMonitoring cancels
        /// it.
        /// </summary>
        private CancellationTokenSource cancelTokenSource;

        private Task geoDataMonitorTask;

        /// <summary>
        /// Makes the cleanup in Dispose run only once.
        /// </summary>
        private volatile bool disposed;

        #endregion

        #region Properties

        /// <summary>
        /// Интервал опроса
        /// </summary>
        public int PollInterval
        {
            get
            {
                // An unset static field reads 0, so the first get stores and returns 1000.
                if (pollInterval == 0)
                {
                    pollInterval = standardPoolInterval;
                }

                return pollInterval;
            }

            set
            {
                // Values below the minimum are clamped: setting 250 stores 1000, while setting
                // 5000 stores 5000.
                if (value < minPollInterval)
                {
                    pollInterval = minPollInterval;
                    return;
                }

                pollInterval = value;
            }
        }

        /// <summary>
        /// Fetched from the application manager on each access, not cached.
        /// </summary>
        private IDataModel Dm => ApplicationManager.Instance.GetDataModel();

        #endregion

        #region Constructors

        /// <summary>
        /// Subscriptions and seeding run before StartMonitoring, so the loop starts only after
        /// setup is complete.
        /// </summary>
        public GeoDataEngine(int pollIntervalMs = standardPoolInterval)
        {
            eventsPanel = new EventsPanel();

            hubs = GlobalHost.ConnectionManager.GetHubContext<GeoDataHub>();

            PollInterval = pollIntervalMs;

            //Подписка на события менеджмэнта объектов трекинга
            var mgrpsw = ApplicationManager.Instance.GetManagmentSweeper(SweeperType.TrackerMode);

            var vstsw = ApplicationManager.Instance.GetManagmentSweeper(SweeperType.TrackerVisibilityCondition);

            var glsw = ApplicationManager.Instance.GetManagmentSweeper(SweeperType.TrackerGNSS);

            var warsw = ApplicationManager.Instance.GetManagmentSweeper(SweeperType.TrackerBroadcastMode);

            var mnsw = ApplicationManager.Instance.GetManagmentSweeper(SweeperType.TrackerSignaling);

            var srvsw = ApplicationManager.Instance.GetManagmentSweeper(SweeperType.TrackerServiceModes);

            // All six sweepers share one handler; Dispose unsubscribes it from the same six
            // sweeper types.
            mgrpsw.ChangeManagmentItemCondition
                += objectClientSweeper_ChangeManagmentItemCondition;

            vstsw.ChangeManagmentItemCondition
                += objectClientSweeper_ChangeManagmentItemCondition;

            glsw.ChangeManagmentItemCondition
                += objectClientSweeper_ChangeManagmentItemCondition;

            warsw.ChangeManagmentItemCondition
                += objectClientSweeper_ChangeManagmentItemCondition;

            mnsw.ChangeManagmentItemCondition
                += objectClientSweeper_ChangeManagmentItemCondition;

            srvsw.ChangeManagmentItemCondition
                += objectClientSweeper_ChangeManagmentItemCondition;


            //Создание словаря базовых значений геоданных линии трекинга
            var beginNodes = Engine.ApplicationManager.Instance.GetDataController().GetGeoFor(null, null);

            // The result of GetFor with both arguments null is materialized, and each entry is
            // stored under its NodeGuid.
            foreach (BaseGeodata bd in beginNodes.ToList())
            {
                CommonStorage.AddBaseGeodataInitialDictionary(bd.NodeGuid, bd);
            }

            //Подпись на модификацию линии трекинга
            ((IArmDataModel)Dm).NodesEdit += dm_NodesEdit;

            StartMonitoring();
        }



        #endregion

        #region Class Methods



        private void StartMonitoring()
        {
            cancelTokenSource = new CancellationTokenSource();

            // StartNew with an async lambda yields a Task<Task>; Unwrap gives a task that finishes
            // when the loop itself ends, which is what StopMonitoring waits on.
            geoDataMonitorTask = Task.Factory.StartNew(
                async () => { await OnGeoDataMonitor(); },
                cancelTokenSource.Token).Unwrap();
        }

        private void StopMonitoring()
        {
            // Cancelling during Task.Delay makes the delay throw inside the loop's finally block.
            // The outer try has no catch, so the loop task ends as cancelled.
            cancelTokenSource?.Cancel();

            if (geoDataMonitorTask != null)
            {
                // Bounded wait, 2000 ms at the default interval. If the loop has not finished in
                // time, this returns without error.
                Task.WaitAny(new[] { geoDataMonitorTask }, PollInterval * 2);
            }
        }

        private void StopClients()
        {
        }

        private void dm_NodesEdit(object sender, MultiDataEventArgs e)
        {
            // Only the GUID keys of the edited items are sent, not the items.
            var geoDataGuids = e.Items.Keys;

            //Фильтруем соединения желающие получить данные модификаций линий трекинга
            var connIds = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.NodesChanged
                .ToString()
                .ToLower());

            // Fire-and-forget send, so the data model's event handler returns without waiting on
            // SignalR.
            Task.Factory.StartNew(() => hubs.Clients.Clients(connIds).broadcastNodesChanged(geoDataGuids));
        }

        private void objectClientSweeper_ChangeManagmentItemCondition(ChangeManagmentConditionEventArgs obj)
        {
            // The lock is static, so calls from all six sweepers and all instances run one at a
            // time.
            lock (lockObj)
            {
                var ctNodeGuid = obj.Guid;

                // The single node is wrapped in a one-element list to fit the list-based helper.
                var cnode = ApplicationManager.Instance.GetDataController().GetNode(this, ctNodeGuid);

                var levmy = new List<Core.tree.CustomTreeNode> { cnode };

                var objectStateItems = Utilities.CreateOjectStateItems(levmy);

                // Sent only if at least one state item was produced. Every subscribed connection
                // gets the whole list, with no per-object filter.
                if (objectStateItems.Count > 0)
                {
                    var connIds = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.StateModifyManage
                        .ToString()
                        .ToLower());

                    Task.Factory.StartNew(() => { hubs.Clients.Clients(connIds).broadcastObjectStateItems(objectStateItems); });
                }
            }
        }

        private void TransmitGeoDataChanges(List<Geodata> geoDataInfoItems)
        {
            //Фильтруем
            List<string> connIds = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.GeoData.ToString().ToLower());

            // Only connections with an allowed-object entry are served. Each gets its own list
            // filtered through IsObjectAloowed, and connections whose list comes out empty are
            // skipped.
            foreach (var connectionId in connIds)
            {
                if (CommonStorage.GetConIdAllowedObjectGuidsListKeys().ToList().Contains(connectionId))
                {
                    var geoDataInfoItemsFiltered = geoDataInfoItems.FindAll
                        (gdi => CommonStorage.IsObjectAloowed(connectionId, gdi));

                    if (geoDataInfoItemsFiltered.Count > 0)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            hubs.Clients.Client(connectionId).broadcastGeoData(geoDataInfoItemsFiltered);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Polls for new events every PollInterval. Each connection subscribed to event info gets
        /// only the events whose partition or sensor GUID is in its allowed list. Any exception is
        /// logged, and the loop goes on with the next poll.
        /// </summary>
        private async Task OnGeoDataMonitor()
        {
            while (!cancelTokenSource.IsCancellationRequested)
            {
                try
                {
                    try
                    {
                        // Loads new events into EventInfoItems, which are read below and cleared
                        // at the end of the pass.
                        eventsPanel.CheckNewEvents();

                        if (eventsPanel.EventInfoItems.Any())
                        {
                            List<string> connIds = CommonStorage.GetFilteredConnectionIds
                                (BroadcastEventEnum.EventInfo.ToString().ToLower());

                            foreach (var conId in connIds)
                            {
                                List<Guid> allowedGuids = CommonStorage.GetAllowedObjectGuidsList(conId);

                                // Example: with an allowed list of {A}, an event with partition A
                                // and sensor B passes, while one matching neither GUID is dropped.
                                var eventInfoItemsFiltered = eventsPanel.EventInfoItems.Where(
                                    ei => allowedGuids.Contains(ei.PartitionGuid) || allowedGuids.Contains(ei.SensorGuid))
                                    .ToArray();

                                if (eventInfoItemsFiltered.Any())
                                {
                                    // Each send is awaited, so connections are served one after
                                    // another within a poll.
                                    await Task.Factory.StartNew(() =>
                                    {
                                        var h = hubs;

                                        var cl = h?.Clients.Client(conId);

                                        cl?.broadcastEventInfoItems(eventInfoItemsFiltered);
                                    });
                                }
                            }
                        }

                        // Reached only on success; if an exception occurs, the catch skips the
                        // clearing.
                        eventsPanel.ClearEventInfoItems();
                    }
                    catch (Exception exc)
                    {
                        log.Error(exc);
                    }
                }
                finally
                {
                    // The delay runs after every pass, including one that threw, so errors do not
                    // cause a tight loop.
                    if (!cancelTokenSource.IsCancellationRequested)
                    {
                        await Task.Delay(PollInterval, cancelTokenSource.Token);
                    }
                }

                // Ends the loop when cancellation is seen without the delay having thrown.
                if (cancelTokenSource.IsCancellationRequested)
                {
                    break;
                }
            }
        }

        #endregion



        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // A finalizer call (disposing false) returns at once, so cleanup happens only through
            // Dispose().
            if (disposed || !disposing) return;

            disposed = true;

            var dm = Dm;
            if (dm != null)
            {
                ((IArmDataModel)dm).NodesEdit -= dm_NodesEdit;
            }

            // Same six sweeper types that the constructor subscribed to.
            foreach (var sweeperType in new[] { SweeperType.TrackerMode, SweeperType.TrackerVisibilityCondition, SweeperType.TrackerGNSS,
                SweeperType.TrackerBroadcastMode, SweeperType.TrackerSignaling, SweeperType.TrackerServiceModes })
            {
                ApplicationManager.Instance.GetManagmentSweeper(sweeperType).ChangeManagmentItemCondition
                    -= objectClientSweeper_ChangeManagmentItemCondition;
            }

            StopClients();

            // Cancelling and waiting come before disposing the token source and task, so both are
            // still live while the loop stops.
            StopMonitoring();

            eventsPanel.Dispose();

            cancelTokenSource.SafeDispose();

            geoDataMonitorTask.SafeDispose();
        }

        ~GeoDataEngine()
        {
            // Dispose(false) does no cleanup, so the finalizer only completes the pattern.
            Dispose(false);
        }

        #endregion
    }
}
