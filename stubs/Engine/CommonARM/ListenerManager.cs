// Stand-in for the workstation's connection manager (CommonARM.ListenerManager) and, through it, for the alarm
// server it talks to. It connects over TCP to the server address that the program set
// (ApplicationManager.SetServerName/SetServerPort; the program reads it from the database), retries every
// second, and takes each line the server sends (Receive; a test may call it directly):
//   segment Guid=G IsStarted=true ConnectionError=false ConnectionWarning=false HardwareServerError=false ErrorMessage="..."
//   event SegmentGuid=G EventType=12 Restored=false PartitionNumber=1 SensorGuid=G UserNumber=3 DeviceType=2
//         DeviceSubType=1 Time=2024-05-01T10:00:00 EventDescriptionKey=@+Fire Hex=0A0B ...   (a segment event)
//   internal Segment=G EventType=0 Visible=true Done=true EventDescriptionKey=@+... ...   (an internal event)
//   condition Sweeper=DeviceClient Guid=G NewCondition=NotReady NewManagmentItemEvent="FIRE, ATTENTION"
//   vector NodeGuid=G HEXData=0016C8000000 StateDateTime=... ParentPP=G   (BaseListenerManager.CreateStateVector)
//   geo NodeGuid=G Latitude=55.75 Lonitude=37.61 ...
//   node ParentGuid=G Xml="<StreletcProChildTreeNode Kind='Радиоустройство' Guid='G' ... />"   (new objects, as in the project)
//   result CommandToken=G CommandGuid=G Result=0 ErrorMessage="..."
// Field names are the properties of the objects they fill. Commands go the other way
// (CommonARM.SWExchange.CommandExecutorChannel). The hardware key is never found.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Core.Commands.Params.CallbackParams;
using Core.Events;
using Core.Managment;
using DataManager;
using Engine;
using Engine.Events;
using Engine.Nature;
using Engine.Sweepers;
using log4net;

namespace CommonARM
{
    /// <summary>
    /// Соединение рабочего места с сервером системы.
    /// </summary>
    public class ListenerManager : BaseListenerManager, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly ConcurrentDictionary<Guid, SegmentState> segments = new ConcurrentDictionary<Guid, SegmentState>();
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly object writerLock = new object();
        private volatile StreamWriter writer;
        private volatile TcpClient client;

        /// <param name="connectToServer">Подключаться ли к серверу системы.</param>
        public ListenerManager(bool connectToServer)
        {
            if (connectToServer)
            {
                new Thread(Listen) { IsBackground = true, Name = "ListenerManager" }.Start();
            }
        }

        /// <summary>
        /// Электронного ключа нет.
        /// </summary>
        public override PandaStates GetBeastState()
        {
            return PandaStates.NotFind;
        }

        public override ICollection<Guid> GetSystemConnectionState(bool onlyStarted)
        {
            return segments.Where(pair => !onlyStarted || pair.Value.IsStarted).Select(pair => pair.Key).ToList();
        }

        public override bool GetSystemServerConnection()
        {
            return writer != null;
        }

        public override SegmentState GetSegmentState(Guid segmentGuid)
        {
            return segments.TryGetValue(segmentGuid, out var state) ? state : null;
        }

        /// <summary>
        /// Принимает строку от сервера системы. Ошибка в строке пишется в лог, строка пропускается.
        /// </summary>
        public void Receive(string line)
        {
            try
            {
                var kind = Fields.Parse(line, out var fields);
                switch (kind)
                {
                    case "segment":
                        var guid = Guid.Parse(Take(fields, "Guid"));
                        var state = Fields.Fill(new SegmentState(), fields);
                        segments[guid] = state;
                        OnChangeSegmentState(guid, state);
                        break;
                    case "event":
                        Deliver(Fields.Fill(new SegmentEvent(), fields));
                        break;
                    case "internal":
                        Deliver(Fields.Fill(new InternalEvent(), fields));
                        break;
                    case "condition":
                        var type = (SweeperType)Enum.Parse(typeof(SweeperType), Take(fields, "Sweeper"));
                        var sweeper = ApplicationManager.Instance.GetManagmentSweeper(type)
                                      ?? throw new InvalidOperationException("Нет сборщика " + type);
                        sweeper.Change(Fields.Fill(new ChangeManagmentConditionEventArgs(), fields));
                        break;
                    case "vector":
                        Model().ChangeState(Fields.Fill(new BaseStateVector(), fields));
                        break;
                    case "node":
                        Model().AddProjectNodes(Guid.Parse(Take(fields, "ParentGuid")), Take(fields, "Xml"));
                        break;
                    case "geo":
                        var geodata = Fields.Fill(new BaseGeodata(), fields);
                        Model().Geodata[geodata.NodeGuid] = geodata;
                        break;
                    case "result":
                        ApplicationManager.Instance.CommandResultsCallbackManager?.Receive(new[] { Fields.Fill(new BaseWcfCommandResult(), fields) });
                        break;
                    default:
                        throw new FormatException("Неизвестная строка");
                }
            }
            catch (Exception e)
            {
                log.Error("Строка сервера не принята: " + line, e);
            }
        }

        internal override bool Send(string line)
        {
            lock (writerLock)
            {
                try
                {
                    if (writer == null)
                    {
                        return false;
                    }

                    writer.WriteLine(line);
                    return true;
                }
                catch (IOException e)
                {
                    log.Warn("Строка не отправлена серверу", e);
                    return false;
                }
            }
        }

        public void Dispose()
        {
            cancel.Cancel();
            client?.Close();
        }

        private static string Take(IDictionary<string, string> fields, string name)
        {
            if (!fields.TryGetValue(name, out var value))
            {
                throw new FormatException("Нет поля " + name);
            }

            fields.Remove(name);
            return value;
        }

        private static DataModel Model()
        {
            return ApplicationManager.Instance.GetDataController()?.Model ?? throw new InvalidOperationException("Нет модели данных");
        }

        private static void Deliver(CustomEventDescriptor ev)
        {
            var manager = ApplicationManager.Instance.GetHardwareEventManager() as HWEventManager4
                          ?? throw new InvalidOperationException("Нет менеджера событий оборудования");
            manager.Deliver(ev);
        }

        /// <summary>
        /// Подключается к серверу и читает его строки; после разрыва (о нем сообщается, пока сегменты еще известны)
        /// сегменты забываются, через секунду - снова.
        /// </summary>
        private void Listen()
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    using (client = new TcpClient())
                    {
                        client.Connect(ApplicationManager.Instance.ServerName, ApplicationManager.Instance.ServerPort);
                        var stream = client.GetStream();
                        var reader = new StreamReader(stream, Encoding.UTF8);
                        writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                        log.Info($"Соединение с сервером {ApplicationManager.Instance.ServerName}:{ApplicationManager.Instance.ServerPort}");
                        OnChangeSystemState();

                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            Receive(line);
                        }
                    }
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException || e is ArgumentException)
                {
                    log.Debug("Нет соединения с сервером", e);
                }

                if (writer != null)
                {
                    lock (writerLock)
                    {
                        writer = null;
                    }

                    OnChangeSystemState();
                    segments.Clear();
                }

                cancel.Token.WaitHandle.WaitOne(1000);
            }
        }
    }
}
