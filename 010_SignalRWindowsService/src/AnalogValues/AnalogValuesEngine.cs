/*
 * Keeps a table of analog sensor readings built from the application data model and pushes changed
 * rows to SignalR clients of AnalogValuesHub. The constructor subscribes to five data-model
 * events: the state, link, add and edit handlers only queue work (state vectors in a dictionary
 * keyed by node guid, node guids in a list, plus an edit flag), while DataNew rebuilds the whole
 * table at once. A background loop started by Start wakes every PollInterval milliseconds,
 * snapshots and clears each queue under its own lock, then refreshes sensor info, readings and
 * actuality and sends the changed rows to each subscribed connection, limited to the objects that
 * connection is allowed to see. The table, the old-value caches, the interval and the start time
 * are static, so every instance shares them. Dispose sets the disposed flag, cancels and waits for
 * the loop, and unsubscribes from the data model.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Telvanor.StreletzIntegral.Api.Types;
using Aga.Controls.Tree;
using Core;
using Core.Managment;
using Core.SApi;
using Core.SApi.Extensions;
using Core.tree;
using DataManager;
using DataManager.Events;
using Engine;
using Engine.AnalogValues;
using Engine.Managment;
using Engine.Utils.TextGenerators;
using log4net;
using Microsoft.AspNet.SignalR;
using SignalRWindowsService.Common;
using SignalRWindowsService.Hubs;
using Utils = Engine.AnalogValues.Utils;

namespace SignalRWindowsService.AnalogValues {
    /// <summary>
    /// Owns a background loop and five data-model subscriptions, so it has to be disposed to stop
    /// the loop and release the handlers.
    /// </summary>
    public class AnalogValuesEngine : IDisposable {
        private readonly static log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of the subscribed events and of the Loaded check in the handlers; Dispose sets it
        /// to null after unsubscribing.
        /// </summary>
        private IDataModel dm;
        /// <summary>
        /// Set by dm_NodesEdit, and taken and reset by GetNeedUpdateGuids under
        /// statesGuidsListLock, so the loop sends info rows only in a cycle that follows an edit.
        /// </summary>
        private bool isNodeEditing;

        /// <summary>
        /// Guards needUpdateStates, which event threads write and the monitor loop snapshots and
        /// prunes.
        /// </summary>
        private readonly object statesListLock = new object();
        /// <summary>
        /// Latest pending state vector per node guid; a newer vector for the same guid overwrites
        /// the older one before the loop reads it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Guid, BaseStateVector> needUpdateStates = new System.Collections.Generic.Dictionary<Guid, BaseStateVector>();

        /// <summary>
        /// Guards needUpdateGuids and isNodeEditing together, so a snapshot takes the guids and the
        /// edit flag as one step.
        /// </summary>
        private readonly object statesGuidsListLock = new object();
        /// <summary>
        /// Guids whose sensor info must be refreshed, kept in arrival order and possibly with
        /// repeats; the loop removes its snapshot from the head.
        /// </summary>
        private readonly System.Collections.Generic.List<Guid> needUpdateGuids = new System.Collections.Generic.List<Guid>();

        /// <summary>
        /// Marker for an analog channel with no type; GetAnalogTypeAndColor passes it as the
        /// default and compares against it.
        /// </summary>
        private static string notUsed = " ";
        /// <summary>
        /// The shared table with one row per sensor; LoadStates replaces it wholesale, and
        /// UpdateSensorInfo and UpdateStates edit rows in place or append new ones.
        /// </summary>
        private static List<AnalogValuesData>  analogValuesList = new List<AnalogValuesData>();
        /// <summary>
        /// Previous-value caches for analog channels 1 to 3, handed to the matching
        /// Utils.GetAnalogValueData call together with the node guid string as key; channel 4 has
        /// no cache.
        /// </summary>
        private static ConcurrentDictionary<string, byte> oldAnalog1Dict = new ConcurrentDictionary<string, byte>();
        private static ConcurrentDictionary<string, byte> oldAnalog2Dict = new ConcurrentDictionary<string, byte>();
        private static ConcurrentDictionary<string, object> oldAnalog3Dict = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Three fixed sample rows exposed only through AnalogValuesDataArr; the engine's own table
        /// never contains them, and their TimePoint is the moment the class was initialized.
        /// </summary>
        private static readonly AnalogValuesData avd1 = new AnalogValuesData {
            Segment = "Сегмент 1",
            Device = "КСГ 1",
            Sensor = "Датчик 1",
            SensorIcon = "avrora-dr",
            SensorType = "Браслет 1",
            Partition = "Раздел 1",
            Parent = "ИПП 1",
            Actuality = "1234567",

            OP = "3v",
            RP = "3v",
            Fault = "Исрправен",

            DV = "Закрыт",
            Temp = "+22",

            TypeAnalog1 = "Дым",
            Analog1 = "0",

            TypeAnalog2 = "Пыль",
            Analog2 = "1",

            TypeAnalog3 = "Влага",
            Analog3 = "40",

            TypeAnalog4 = "Газ",
            Analog4 = "0",

            TimePoint = DateTime.Now
        };
        private static readonly AnalogValuesData avd2 = new AnalogValuesData {
            Segment = "Сегмент 2",
            Device = "КСГ 2",
            Sensor = "Датчик 2",
            SensorIcon = "braslet",
            SensorType = "Браслет 2",
            Partition = "Раздел 2",
            Parent = "ИПП 2",
            Actuality = "1234567",

            OP = "3v",
            RP = "3v",
            Fault = "Исрправен",

            DV = "Закрыт",
            Temp = "+22",

            TypeAnalog1 = "Дым",
            Analog1 = "0",

            TypeAnalog2 = "Пыль",
            Analog2 = "1",

            TypeAnalog3 = "Влага",
            Analog3 = "40",

            TypeAnalog4 = "Газ",
            Analog4 = "0",

            TimePoint = DateTime.Now
        };
        private static readonly AnalogValuesData avd3 = new AnalogValuesData {
            Segment = "Сегмент 3",
            Device = "КСГ 3",
            Sensor = "Датчик 3",
            SensorIcon = "braslet",
            SensorType = "Браслет 3",
            Partition = "Раздел 3",
            Parent = "ИПП 3",
            Actuality = "1234567",

            OP = "3v",
            RP = "3v",
            Fault = "Исрправен",

            DV = "Закрыт",
            Temp = "+22",

            TypeAnalog1 = "Дым",
            Analog1 = "0",

            TypeAnalog2 = "Пыль",
            Analog2 = "1",

            TypeAnalog3 = "Влага",
            Analog3 = "40",

            TypeAnalog4 = "Газ",
            Analog4 = "0",

            TimePoint = DateTime.Now
        };
        /// <summary>
        /// Public fixed set of the three sample rows above.
        /// </summary>
        public static readonly IEnumerable<AnalogValuesData> AnalogValuesDataArr = new AnalogValuesData[] { avd1, avd2, avd3 };

        /// <summary>
        /// Hub context taken from GlobalHost in the constructor and used for every per-connection
        /// send.
        /// </summary>
        private IHubContext hubs;

        /// <summary>
        /// Set by Start and used by LoadStates as the TimePoint of rows that have no current state
        /// vector; before Start it is null, and UpdateActualityRow skips rows whose TimePoint is
        /// null.
        /// </summary>
        private static DateTime? serverStartTimePoint = null;

        /// <summary>
        /// Set once by Start and never cleared, so a second Start call returns at once; Stop checks
        /// it before cancelling.
        /// </summary>
        private volatile bool started;
        private Task analogValuesMonitorTask;
        /// <summary>
        /// Created in Start; the loop checks it, Stop cancels it and Dispose disposes it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private const int standardPoolInterval = 1000;
        private const int minPollInterval = 1000;
        /// <summary>
        /// Zero means the interval has not been set; the PollInterval getter turns it into the
        /// standard value. It is static, so every instance shares it.
        /// </summary>
        private static int pollInterval = 0;

        /// <summary>
        /// Subscribes to the data model before starting, so events raised after construction are
        /// queued even when startImmediately is false; the loop only picks them up once Start is
        /// called.
        /// </summary>
        public AnalogValuesEngine(int pollIntervalMs = standardPoolInterval, bool startImmediately = true) {
            PollInterval = pollIntervalMs;
            this.hubs = GlobalHost.ConnectionManager.GetHubContext<AnalogValuesHub>();
            dm = ApplicationManager.Instance.GetDataModel();
            dm.NodesStatesChanged += dm_NodesStatesChanged;
            dm.DataNew += dm_DataNew;
            dm.NodeLinksChanged += dm_NodeLinksChanged;
            dm.NodeAdd += dm_NodeAdd;
            dm.NodesEdit += dm_NodesEdit;
            if (startImmediately) {
                Start(PollInterval);
            }
        }

        /// <summary>
        /// Clamps to at least minPollInterval: setting 250 stores 1000, setting 5000 stores 5000,
        /// and reading while still 0 stores and returns 1000.
        /// </summary>
        public int PollInterval {
            get { //минимальный 1000, стандартный 1000
                if (pollInterval == 0) {
                    pollInterval = standardPoolInterval;
                }
                return pollInterval;
            }
            set {
                if (value < minPollInterval) {
                    pollInterval = minPollInterval;
                }
                else {
                    pollInterval = value;
                }
            }
        }

        /// <summary>
        /// The guid queue and the state queue are each snapshotted and then cleared of the
        /// snapshotted entries before the rows change; entries queued meanwhile stay for the next
        /// cycle. Sensor info is applied before state vectors, and Actuality is recomputed after
        /// both, so it uses the fresh TimePoint. The union sends each changed object at most once
        /// per cycle.
        /// </summary>
        private async Task OnAnalogValuesMonitor() {
            // The disposed flag is checked as well as the token, so setting it in Dispose ends the
            // loop at the next check even before Stop cancels.
            while (!disposed && !cancellationTokenSource.IsCancellationRequested) {
                try {
                    var needUpdateGuids = GetNeedUpdateGuids(out var nodeEditing);
                    NeedUpdateStatesGuidsClear(needUpdateGuids.Count);
                    UpdateSensorInfo(needUpdateGuids);

                    var needUpdateStates = GetNeedUpdateStates();
                    NeedUpdateStatesClear(needUpdateStates);
                    UpdateStates(needUpdateStates.Values);

                    UpdateActuality();

                    // Union removes duplicates, so a guid that is both queued for info and has a
                    // new state vector is sent once; for example guids {A, B} and state keys {B,
                    // C} give {A, B, C}.
                    var needUpdateGuidsFiltered = needUpdateGuids.Union(needUpdateStates.Keys).ToList();
                    if (needUpdateGuidsFiltered.Count > 0) {
                        // Connections are looked up by the lowercased name of the broadcast event,
                        // so the state and info sends each use their own list of connections.
                        var connectionIdsAV = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.broadcastAnalogValuesStates.ToString().ToLower());
                        var filteredDataAV = analogValuesList.
                            Where(data =>
                                needUpdateGuidsFiltered.Contains(data.ObjectGuid)
                             );
                        // Both sends are built from the same filtered rows; the state rows are
                        // converted here and the info rows below.
                        var analogValuesStatesFiltered = filteredDataAV.ConvertAnalogValuesDataToAnalogValsState();
                        if (connectionIdsAV.Any() && analogValuesStatesFiltered.Any()) {
                            foreach (var conId in connectionIdsAV) {
                                // A connection gets rows only if it has an entry in the
                                // allowed-objects map and that entry is not empty; each row is
                                // then checked on its own with IsObjectAloowed.
                                if (CommonStorage.GetConIdAllowedObjectGuidsListKeys().Contains(conId)
                                 && CommonStorage.GetAllowedObjectGuidsList(conId).Count > 0) {
                                    var allowedAnalogValuesStates = analogValuesStatesFiltered
                                    .Where(avState => CommonStorage.IsObjectAloowed(conId, avState))
                                    .ToArray();
                                    if (allowedAnalogValuesStates.Any()) {
                                        // Sends go one connection at a time; a connection is sent
                                        // to only when at least one row is allowed for it.
                                        await Task.Factory.StartNew(() => hubs.Clients.Client(conId).broadcastAnalogValuesStates(allowedAnalogValuesStates));
                                    }
                                }
                            }
                        }

                        var connectionIdsAVI = CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.broadcastAnalogValuesInfo.ToString().ToLower());
                        var filteredDataAVI = analogValuesList.
                            Where(m =>
                                needUpdateGuidsFiltered.Contains(m.ObjectGuid)
                                );
                        var analogValuesInfosFiltered = filteredDataAVI.ConvertAnalogValuesDataToAnalogValsInfo();
                        // Infos are sent only after a node edit. The flag is taken with the guid
                        // snapshot and given back unless there were info subscribers and infos to
                        // send, so otherwise it carries over to a later cycle.
                        if (nodeEditing
                            && connectionIdsAVI.Any() && analogValuesInfosFiltered.Any()) {
                            foreach (var conId in connectionIdsAVI) {
                                if (CommonStorage.GetConIdAllowedObjectGuidsListKeys().Contains(conId)
                                 && CommonStorage.GetAllowedObjectGuidsList(conId).Count > 0) {
                                    var allowedAnalogValuesInfos = analogValuesInfosFiltered
                                    .Where(avif => CommonStorage.IsObjectAloowed(conId, avif))
                                    .ToArray();
                                    if (allowedAnalogValuesInfos.Any()) {
                                        await Task.Factory.StartNew(() => hubs.Clients.Client(conId).broadcastAnalogValuesInfos(allowedAnalogValuesInfos));
                                    }
                                }
                            }

                            nodeEditing = false;
                        }

                    }
                    if (nodeEditing) {
                        isNodeEditing = true;
                    }

                }
                catch (Exception ex) {
                    log.Error(ex);
                }
                finally {
                    // The delay uses the token, so cancelling during the wait throws from
                    // Task.Delay; that exception leaves the finally block and ends the method,
                    // which is how Stop ends the loop while it is waiting.
                    if (!cancellationTokenSource.IsCancellationRequested) {
                        await Task.Delay(PollInterval, cancellationTokenSource.Token);
                    }
                }
                // Covers the case where cancellation came after the delay finished, so no further
                // cycle starts.
                if (cancellationTokenSource.IsCancellationRequested) break;
            }
        }

        /// <summary>
        /// Receives the dictionary returned by GetNeedUpdateStates in the same cycle and removes
        /// only those entries that still hold the vector that was taken.
        /// </summary>
        private void NeedUpdateStatesClear(System.Collections.Generic.IDictionary<Guid, BaseStateVector> taken) {
            lock (statesListLock) {
                // A vector queued after the snapshot replaces the taken one and stays.
                foreach (var item in taken) {
                    if (needUpdateStates.TryGetValue(item.Key, out var state) && state == item.Value) {
                        needUpdateStates.Remove(item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the snapshot's count: with 3 guids taken and 2 queued meanwhile the list holds 5,
        /// and removing the first 3 leaves the 2 new ones.
        /// </summary>
        private void NeedUpdateStatesGuidsClear(int taken) {
            lock (statesGuidsListLock) {
                // Guids are only appended, so the snapshot is the head of the queue.
                needUpdateGuids.RemoveRange(0, taken);
            }
        }

        /// <summary>
        /// Resets the start time and loads the whole table synchronously before the loop starts, so
        /// the first cycle already works on a full table.
        /// </summary>
        public void Start(int pollIntervalMs) {
            if (started || disposed) {
                return;
            }

            started = true;
            // Goes through the clamping setter, so an interval below the minimum becomes 1000 here
            // as well.
            PollInterval = pollIntervalMs;
            serverStartTimePoint = DateTime.Now;
            analogValuesList = LoadStates(null);

            cancellationTokenSource = new CancellationTokenSource();
            // StartNew with an async lambda yields a Task<Task>. The stored task is the unwrapped
            // one, which completes when the loop ends.
            analogValuesMonitorTask = Task.Factory.StartNew(
                async () => await OnAnalogValuesMonitor(),
                cancellationTokenSource.Token
            ).Unwrap();
        }

        /// <summary>
        /// Called only from Dispose. It waits at most twice the interval (2000 ms with the default)
        /// and then returns whether or not the loop has ended; WaitAny does not rethrow the loop's
        /// cancellation or failure.
        /// </summary>
        private void Stop() {
            if (!started) {
                return;
            }

            cancellationTokenSource.Cancel();
            Task.WaitAny(new[] { analogValuesMonitorTask }, PollInterval * 2);
        }

        /// <summary>
        /// Builds a new table from the analog devices found by Utils.GetAllAnalogDevices and the
        /// data controller's current states; the calls shown pass null for rrGuids. It returns a
        /// new list and leaves the static table to the caller.
        /// </summary>
        public static List<AnalogValuesData> LoadStates(System.Collections.Generic.ICollection<Guid> rrGuids) {

            var result = new List<AnalogValuesData>();

            IDictionary<CustomTreeNode, System.Collections.Generic.List<CustomTreeNode>>  rrDict = Utils.GetAllAnalogDevices(rrGuids);
            var dataController = ApplicationManager.Instance.GetDataController();
            // Indexes current states by node guid for the lookups below; ToDictionary throws
            // ArgumentException if two states share a NodeGuid.
            IDictionary<Guid, BaseStateVector> dictNodesStates = dataController.GetCurrentStates().ToDictionary(state => state.NodeGuid);

            // Each entry pairs a device node with its sensor nodes, and one row is produced per
            // sensor.
            foreach (var (rrdh, sensors) in rrDict) {
                var rr = rrdh;

                foreach (var sensorNode in sensors) {
                    if (sensorNode == null) continue;
                    // The row's guid, segment and sensor text come from the node GetSensorNode
                    // returns, while Number, Name, Description, type and icon come from the listed
                    // node; a null result skips the sensor with a warning.
                    var sensorNode2 = Engine.AnalogValues.Utils.GetSensorNode(sensorNode, out var partitionNumber);
                    if (sensorNode2 == null) {
                        log.WarnFormat("LoadStates(): sensorNode == null для {0}", sensorNode.RunDecorator());
                        continue;
                    }

                    var objectId = sensorNode2.Guid;
                    var segment = TextDecorator.Run(sensorNode2.Segment);
                    var device = StateTextDecorator.Run(rr);

                    AnalogValuesData row = new AnalogValuesData {
                        ObjectGuid = objectId,

                        Segment = segment,
                        Device = device,
                        Sensor = StateTextDecorator.Run(sensorNode2),
                        Number = sensorNode.Info.Number,
                        Name = sensorNode.Info.Name,
                        Description = sensorNode.Info.Description,
                        Type = sensorNode.Info.Type,
                        Subtype = sensorNode.Info.SubType,
                        SensorIcon = sensorNode.NodeImageKey,
                        Parent = device,

                        TimePoint = serverStartTimePoint
                    };

                    // CustomKey is the fallback sensor type, replaced by the device type
                    // description when Info is a BaseStreletcProInfo.
                    var sensorType = sensorNode.CustomKey;
                    if (sensorNode.Info is BaseStreletcProInfo vi) {
                        sensorType = vi.GetDevTypeDescription();
                    }

                    row.SensorType = sensorType;

                    // Partition stays unset when no LonPartitionTreeNode is found for the device
                    // and partition number.
                    if (Utils.GetPartition(rr, partitionNumber) is LonPartitionTreeNode partitionNode) {
                        row.Partition = TextDecorator.Run(partitionNode);
                    }
                    // Only sensors with a current state get readings and a state timestamp; the
                    // others keep the server start time as TimePoint.
                    if (dictNodesStates.ContainsKey(objectId)) {
                        var state = dictNodesStates[objectId];
                        LoadVectorInRowNew(row, sensorNode, state);
                    }
                    UpdateActualityRow(row);

                    result.Add(row);
                }
            }
            CustomUtils.ShowMessage("load states ok");
            return result;
        }

        /// <summary>
        /// Fills a row's reading columns from a state vector. Every exception is caught and logged,
        /// so columns set before a failure keep their new values and the rest keep their old ones.
        /// </summary>
        private static void LoadVectorInRowNew(AnalogValuesData row, CustomTreeNode node, BaseStateVector vector) {
            //объекта вектора делаем солёное копьё, т.к. вектор каждый раз приходит новый, а в обёрточных функциях для анализа старого и нового вектора проверяется равенство двух векторов
            var rowKey = string.Empty;
            try {
                rowKey = Convert.ToString(node.Guid);

                // The vector is rebuilt from the incoming vector's hex data. A null result is
                // logged and then thrown, so the catch below logs it again and the row's readings
                // stay unchanged.
                var state = BaseListenerManager.CreateStateVector(row.ObjectGuid, new BaseMessage() { Data = BaseStateVector.GetHexData(vector.HEXData) });
                if (state == null) {
                    log.WarnFormat("Ошибка создания вектора состояний для {0}", row.ObjectGuid);
                    throw new NullReferenceException(nameof(state));
                }

                // The rebuilt vector is made from data only, so the incoming vector's timestamp is
                // copied onto it before it is used and stored as TimePoint.
                state.StateDateTime = vector.StateDateTime;
                // Returns the basic columns keyed by AnalogValueColumnEnum; Parent, Fault, OP, RP,
                // DV and Temp are read from it below.
                var values = Utils.GetBasicAnalogValues(node, state, vector.ParentPP);

                row.Parent = values[AnalogValueColumnEnum.Parent].Value;
                row.TimePoint = state.StateDateTime;

                var faultValue = values[AnalogValueColumnEnum.Fault];
                row.Fault = faultValue.Value;
                // A column shows orangeredColor when its background brush equals the NotReady
                // condition brush, and transparentColor otherwise; OP, RP and DV below follow the
                // same rule.
                if (faultValue.BackColor == ManagmentUtils.GetBrushByConditions(ManagmentItemCondition.NotReady)) {
                    row.FaultColor = "orangeredColor";
                }
                else {
                    row.FaultColor = "transparentColor";
                }


                var opColumn = values[AnalogValueColumnEnum.OP];
                row.OP = opColumn.Value;
                if (opColumn.BackColor == ManagmentUtils.GetBrushByConditions(ManagmentItemCondition.NotReady)) {
                    row.OPcolor = "orangeredColor";
                }
                else {
                    row.OPcolor = "transparentColor";
                }

                var rpColumn = values[AnalogValueColumnEnum.RP];
                row.RP = rpColumn.Value;
                if (rpColumn.BackColor == ManagmentUtils.GetBrushByConditions(ManagmentItemCondition.NotReady)) {
                    row.RPcolor = "orangeredColor";
                }
                else {
                    row.RPcolor = "transparentColor";
                }

                var dvColumn = values[AnalogValueColumnEnum.DV];
                row.DV = dvColumn.Value;
                if (dvColumn.BackColor == ManagmentUtils.GetBrushByConditions(ManagmentItemCondition.NotReady)) {
                    row.DVcolor = "orangeredColor";
                }
                else {
                    row.DVcolor = "transparentColor";
                }

                var tempColumn = values[AnalogValueColumnEnum.Temp];
                row.Temp = tempColumn.Value;


                // For each channel 1 to 4 with a type, the type and the value formatted with its
                // FormatValue are stored. For a channel without a type the value becomes empty and
                // the type column keeps what it held. The fore colour is set in both cases.
                if (GetAnalogTypeAndColor(node, 1, out var analogType, out var foreColor)) {
                    row.TypeAnalog1 = analogType;
                    var analogValue = Utils.GetAnalogValueData1(node.Info, state, rowKey, oldAnalog1Dict);
                    row.Analog1 = string.Format(analogValue.FormatValue, analogValue.Value);
                }
                else {
                    row.Analog1 = string.Empty;
                }
                row.Analog1ForeColor = foreColor;


                if (GetAnalogTypeAndColor(node, 2, out analogType, out foreColor)) {
                    row.TypeAnalog2 = analogType;
                    var analogValue = Utils.GetAnalogValueData2(node.Info, state, rowKey, oldAnalog2Dict);
                    row.Analog2 = string.Format(analogValue.FormatValue, analogValue.Value);
                }
                else {
                    row.Analog2 = string.Empty;
                }
                row.Analog2ForeColor = foreColor;

                if (GetAnalogTypeAndColor(node, 3, out analogType, out foreColor)) {
                    row.TypeAnalog3 = analogType;
                    var analogValue = Utils.GetAnalogValueData3(node.Info, state, rowKey, oldAnalog3Dict);
                    row.Analog3 = string.Format(analogValue.FormatValue, analogValue.Value);
                }
                else {
                    row.Analog3 = string.Empty;
                }
                row.Analog3ForeColor = foreColor;

                if (GetAnalogTypeAndColor(node, 4, out analogType, out foreColor)) {
                    row.TypeAnalog4 = analogType;
                    var analogValue = Utils.GetAnalogValueData4(node.Info, state);
                    row.Analog4 = string.Format(analogValue.FormatValue, analogValue.Value);
                }
                else {
                    row.Analog4 = string.Empty;
                }
                row.Analog4ForeColor = foreColor;

                // For this group the four analog bytes are read as two 16-bit counters and
                // overwrite the columns filled above: Analog1 and Analog2 get the counters,
                // Analog3 their ratio and Analog4 a time span.
                if (node.Info.IsBrasletGroup()) {
                    // Combines high and low bytes: Analog4 = 1 and Analog3 = 44 give 256 + 44 =
                    // 300.
                    double A4A3 = (state.Analog4 << 8) + state.Analog3;
                    double A2A1 = (state.Analog2 << 8) + state.Analog1;

                    // When the first counter exceeds the second, 65535 is added to the second: 300
                    // and 100 become 300 and 65635.
                    if (A4A3 > A2A1)
                        A2A1 = A2A1 + 65535;

                    row.Analog1 = A4A3.ToString(CultureInfo.CurrentCulture);
                    row.Analog2 = A2A1.ToString(CultureInfo.CurrentCulture);
                    double speed = 0;
                    double timeHour = 0;
                    // Analog1 was written before the clamp below, so it can show 0 while the ratio
                    // uses 1. Worked case: 100 and 400 give a speed of 0.25 and 5.95 / 0.25 = 23.8
                    // hours, shown as 23:48:00.
                    if (A2A1 > 0) {
                        if (A4A3 < 1)
                            A4A3 = 1; //устанавливаем минимальное значение счётчика по вращению

                        speed = A4A3 / A2A1;
                        row.Analog3 = speed.ToString(CultureInfo.CurrentCulture);
                        timeHour = 5.95 / speed;//5,95 это длина окружности браслета
                        row.Analog4 = TimeSpan.FromHours(timeHour).ToString();
                    }

                    log.InfoFormat("{0}: {1} {2} {3:F3} {4:F3}",
                        node.Text,
                        A4A3,
                        A2A1,
                        speed,
                        timeHour);
                }
            }
            catch (Exception ex) {
                log.Error("Ошибка LoadVectorInRow, rowKey = " + rowKey, ex);
            }
        }

        /// <summary>
        /// Returns false with foreColorGray and the marker as type when Utils reports no type or
        /// the marker for this channel; otherwise true with foreColorBlack and the reported type.
        /// </summary>
        private static bool GetAnalogTypeAndColor(CustomTreeNode node, int number, out string analogType, out string foreColor) {
            var type = Utils.GetAnalogValueType(node.Info, number, notUsed);
            if (type == null || type == notUsed) {
                foreColor = "foreColorGray";
                analogType = notUsed;
                return false;
            }

            foreColor = "foreColorBlack";
            analogType = type;
            return true;
        }

        /// <summary>
        /// Runs on the data model's thread and only queues the vectors; the monitor loop applies
        /// them.
        /// </summary>
        private void dm_NodesStatesChanged(object sender, StatesNodesChangeEventArgs statesNodesChangeEventArgs) {
            AddUpdateStates(statesNodesChangeEventArgs.Items);
        }

        /// <summary>
        /// The last vector for a guid wins: two vectors for one node before a cycle leave only the
        /// later one queued.
        /// </summary>
        private void AddUpdateStates(System.Collections.Generic.ICollection<BaseStateVector> newStates) {
            lock (statesListLock) {
                foreach (var item in newStates) {
                    needUpdateStates[item.NodeGuid] = item;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole table on the event's thread instead of queueing, and ignores the
        /// event until the model reports Loaded.
        /// </summary>
        private void dm_DataNew(object sender, DataEvent dataEvent) {
            if (dm.GetState() != DataModelStatus.Loaded) { return; }
            analogValuesList = LoadStates(null);
        }

        /// <summary>
        /// Queues e.Reason only for a chain of lookups: the parent guid is a segment, e.Guid is a
        /// partition, and the segment maps that partition's device number to an RRI node. Any
        /// failed step returns without queueing. The edit flag is not set, so only state rows go
        /// out for these guids.
        /// </summary>
        private void dm_NodeLinksChanged(object sender, DataEvent e) {
            System.Guid addedGuid = (System.Guid)e.ParentGuid;

            var dataController = ApplicationManager.Instance.GetDataController();
            if (!(dataController.GetNode(this, addedGuid) is SegmentTreeNode segmentNode)) { return; }

            var isRrNode = dataController.GetNode(this, e.Guid);
            if (!(isRrNode is LonPartitionTreeNode rrNode)) { return; }
            var partitionNumber = rrNode.PartitionInfo.DeviceNumber;

            var clientNodeGuid = segmentNode.GetGuidFromID(partitionNumber);
            if (clientNodeGuid == Guid.Empty) { return; }
            if (!(dataController.GetNode(this, clientNodeGuid) is StreletcProRRITreeNode)) {
                return;
            }

            lock (statesGuidsListLock) {
                needUpdateGuids.AddRange(e.Reason);
            }
        }

        /// <summary>
        /// Queues guids of added child or RRI nodes whose TableID is not -1; adds are ignored until
        /// the model is Loaded, and the edit flag is not set.
        /// </summary>
        private void dm_NodeAdd(object sender, DataNodesAddEvent dataNodesAddEvent) {
            if (dm.GetState() != DataModelStatus.Loaded) { return; }
            var dc = ApplicationManager.Instance.GetDataController();

            var changeGuids = new List<Guid>();
            dataNodesAddEvent.Guids.ForEach(guid => {
                CustomTreeNode nd1 = dc.GetNode(this, guid.NodeGuid);
                if (nd1 is StreletcProChildTreeNode node) {
                    if (node.Info.TableID != -1) {
                        changeGuids.Add(guid.NodeGuid);
                    }
                }
                CustomTreeNode nd2 = dc.GetNode(this, guid.NodeGuid);
                if (nd2 is StreletcProRRITreeNode node2) {
                    if (node2.Info.TableID != -1) {
                        changeGuids.Add(guid.NodeGuid);
                    }
                }
            });

            if (!changeGuids.Any()) {
                return;
            }

            lock (statesGuidsListLock) {
                needUpdateGuids.AddRange(changeGuids);
            }
        }

        /// <summary>
        /// Keeps only edited nodes of the child or RRI types; the type test also drops guids that
        /// resolve to null. With at least one match it queues the guids and sets the flag under the
        /// same lock, so the next snapshot takes both together.
        /// </summary>
        private void dm_NodesEdit(object sender, MultiDataEventArgs e) {
            if (dm.GetState() != DataModelStatus.Loaded) { return; }
            var dc = ApplicationManager.Instance.GetDataController();

            var guids = e.Items.Select(
                    guid => dc.GetNode(this, guid.Key)
                ).Where(
                    node => node is StreletcProChildTreeNode || node is StreletcProRRITreeNode
                ).Select(
                    node => node.Guid
                ).ToArray();

            if (guids.Length == 0) {
                return;
            }

            lock (statesGuidsListLock) {
                needUpdateGuids.AddRange(guids);
                isNodeEditing = true; //если редактируется устройство, надо послать рассылку с новыми порциями данных
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the loop can work on it while events keep adding
        /// to the live dictionary.
        /// </summary>
        private System.Collections.Generic.IDictionary<Guid, BaseStateVector> GetNeedUpdateStates() {
            lock (statesListLock) {
                return needUpdateStates.ToDictionary(
                    state => state.Key,
                    state => state.Value
                );
            }
        }

        /// <summary>
        /// Takes the edit flag and resets it in the same lock as the guid copy, so an edit queued
        /// afterwards is seen by the next cycle.
        /// </summary>
        private System.Collections.Generic.List<Guid> GetNeedUpdateGuids(out bool nodeEditing) {
            lock (statesGuidsListLock) {
                nodeEditing = isNodeEditing;
                isNodeEditing = false;
                return new System.Collections.Generic.List<Guid>(needUpdateGuids);
            }
        }

        private void UpdateActuality() {
            foreach (var row in analogValuesList) {
                try {
                    UpdateActualityRow(row);
                }
                catch (Exception e) {
                    log.Debug("DevicesStatesControl: Ошибка UpdateActuality", e);
                    // The rethrow reaches the loop's catch, which logs it; the next cycle runs.
                    throw new Exception("Ошибка UpdateActuality", e);
                }
            }
        }

        /// <summary>
        /// Skips a null row and a row whose TimePoint is null or DateTime.MinValue. Otherwise
        /// Actuality becomes the whole seconds since TimePoint and the colour is transparent under
        /// 60 minutes: 90.6 s gives "91" and transparent, 2 hours gives "7200" and orangered.
        /// </summary>
        private static void UpdateActualityRow(AnalogValuesData row) {
            if (row?.TimePoint == null || DateTime.MinValue.Equals(row.TimePoint)) {
                return;
            }

            row.Actuality = string.Empty;
            row.ActualityColor = "orangeredColor";

            var span = DateTime.Now - row.TimePoint.Value;
            if (span.TotalMinutes < 60) {
                row.ActualityColor = "transparentColor";
            }
            row.Actuality = string.Format("{0:0}", span.TotalSeconds);
        }

        /// <summary>
        /// For each guid it finds the row or makes a new one and fills segment, device, partition,
        /// sensor, icon and type from the tree. A guid whose node or segment cannot be found is
        /// skipped, and a new row for it is never added.
        /// </summary>
        private void UpdateSensorInfo(System.Collections.Generic.ICollection<Guid> guids) {
            // An empty table takes new rows too, like a filled one.
            if (guids == null || !guids.Any()) { return; }
            foreach (var guid in guids) {
                var row = analogValuesList.FirstOrDefault(r => r.ObjectGuid == guid);
                if (row == null) {
                    row = new AnalogValuesData {
                        ObjectGuid = guid
                    };
                }
                var dataController = ApplicationManager.Instance.GetDataController();
                CustomTreeNode node = dataController.GetNode(this, guid);
                if (node == null) { continue; }
                var parentNode = node.ParentNode;
                var segmentNode = dataController.GetNode(this, node.SegmentGuid) as SegmentTreeNode;
                if (segmentNode == null) { continue; }
                int partitionNumber;
                // Device nodes give their own partition number and keep the node. Other nodes take
                // the number from output info or 0, and the node is swapped for its parent, so
                // Sensor, icon and type then describe the parent.
                if (node.Info is DeviceCustomInfo) {
                    partitionNumber = ((DeviceCustomInfo)node.Info).PartitionNumber;
                }
                else {
                    if (node.Info is BaseOutputInfo outputInfo) {
                        partitionNumber = outputInfo.PartitionNumber;
                    }
                    else {
                        partitionNumber = 0;
                    }
                    node = dataController.GetNode(this, node.ParentGuid);
                }

                row.Segment = TextDecorator.Run(segmentNode);
                // Device uses the parent read before the swap above, so for a non-device node
                // Device and Sensor both come from that parent.
                row.Device = new FirstAddressDecorator(parentNode).Text();
                // Partition is written only when a LonPartitionTreeNode is found; otherwise the
                // row keeps its earlier value.
                if (dataController.GetPartitionByPartitionNumber(segmentNode.Guid, partitionNumber) is LonPartitionTreeNode partitionNode) {
                    row.Partition = TextDecorator.Run(partitionNode);
                }
                row.Sensor = new FirstAddressDecorator(node).Text();
                row.SensorIcon = node.NodeImageKey;

                if (node.Info is BaseStreletcProInfo streletcProInfo) {
                    row.SensorType = streletcProInfo.GetDevTypeDescription();
                }
                else {
                    row.SensorType = node.CustomKey;
                }
                // Contains compares with the list's default equality, so a row found by
                // FirstOrDefault is not appended a second time.
                if (!analogValuesList.Contains(row)) { analogValuesList.Add(row); }
            }
        }

        /// <summary>
        /// Applies each vector to the row for its node guid, creating the row if needed. Unlike
        /// UpdateSensorInfo, Device is the node's direct parent and Sensor is the node itself.
        /// Nodes that cannot be found are logged and skipped.
        /// </summary>
        private void UpdateStates(System.Collections.Generic.ICollection<BaseStateVector> states) {
            if (states == null || !states.Any()) { return; }
            foreach (var state in states) {
                if (state != null) {
                    var value = analogValuesList.FirstOrDefault(r => r.ObjectGuid == state.NodeGuid);
                    if (value == null) {
                        value = new AnalogValuesData {
                            ObjectGuid = state.NodeGuid
                        };
                    }
                    var dataController = ApplicationManager.Instance.GetDataController();

                    CustomTreeNode node = dataController.GetNode(this, state.NodeGuid);

                    if (node == null) {
                        log.WarnFormat("UpdateStates(): sensorNode == null для {0}", state.NodeGuid);
                        continue;
                    }

                    CustomTreeNode parentNode = node.ParentNode;
                    string segmentStr = TextDecorator.Run(dataController.GetNode(this, node.SegmentGuid));

                    value.Segment = segmentStr;
                    value.Device = new FirstAddressDecorator(parentNode).Text();
                    value.Sensor = new FirstAddressDecorator(node).Text();
                    value.SensorIcon = node.NodeImageKey;
                    if (node.Info is BaseStreletcProInfo streletcProInfo) {
                        value.SensorType = streletcProInfo.GetDevTypeDescription();
                    }
                    else {
                        value.SensorType = node.CustomKey;
                    }
                    // Readings and then actuality are refreshed, so Actuality is measured from the
                    // vector's timestamp just stored.
                    LoadVectorInRowNew(value, node, state);
                    UpdateActualityRow(value);
                    if (!analogValuesList.Contains(value)) { analogValuesList.Add(value); }
                }
            }
        }


        /// <summary>
        /// Volatile because the monitor loop reads it on a pool thread while Dispose sets it on
        /// another.
        /// </summary>
        private volatile bool disposed;
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup only: the finalizer path with disposing false returns at once, and a
        /// second call does nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposed || !disposing) {
                return;
            }

            // Set before Stop, so the loop condition fails even if the wait in Stop times out.
            disposed = true;
            // отключаемся от событий
            Stop();

            // The handlers are removed after Stop; an event already running a handler can still
            // queue work, but the loop will not pick it up.
            if (dm != null) {
                dm.NodesStatesChanged -= dm_NodesStatesChanged;
                dm.DataNew -= dm_DataNew;
                dm.NodeLinksChanged -= dm_NodeLinksChanged;
                dm.NodeAdd -= dm_NodeAdd;
                dm.NodesEdit -= dm_NodesEdit;
                dm = null;
            }

            // Task.Dispose throws InvalidOperationException if the task has not completed;
            // SafeDispose logs it.
            analogValuesMonitorTask.SafeDispose();
            analogValuesMonitorTask = null;
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
        }

        /// <summary>
        /// Calls Dispose(false), which returns without doing anything.
        /// </summary>
        ~AnalogValuesEngine() {
            Dispose(false);
        }

    }
}
