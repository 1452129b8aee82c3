/*
 * Runs the SignalR service end to end against a freshly created Firebird database and a loopback
 * TCP listener that plays the alarm server, then drives it through SignalR client hub connections.
 * The constructor creates the database, seeds the host, port and project rows, writes db.xml, sets
 * the configuration parameters the service reads, starts the service and waits for it to dial the
 * listener. A background thread then queues each line the service sends into fromService and adds
 * null when the link ends. Tests write lines through toService to act as the alarm server and read
 * the service's lines with NextLine. Dispose tears everything down in reverse order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Core.Configuration;
using DbComparer.ScriptExecutor;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.AspNet.SignalR.Client;
using SignalRWindowsService.Common;
using Telvanor.StreletzIntegral.Api.Types;
using Telvanor.StreletzIntegral.Api.Types.CommadResults;
using Xunit;

namespace Tests.SignalRWindowsService
{
    // 010_SignalRWindowsService: the service started on loopback over the engine stand-in, a Firebird database that
    // holds its project and the alarm server's address, and a stand-in alarm server (a TCP peer trading lines);
    // web clients are the SignalR 2.4.2 client package.
    [Collection("Engine")]
    public class SignalRWindowsServiceTests : IDisposable
    {
        /// <summary>
        /// Fixed GUIDs let the project XML and the assertions name the same objects; they differ
        /// only in their last digits.
        /// </summary>
        private const string SysGroup = "00000000-0000-4000-8000-000000000011";
        private const string Operator = "00000000-0000-4000-8000-000000000012";
        private const string Segment = "00000000-0000-4000-8000-000000000013";
        private const string Partition = "00000000-0000-4000-8000-000000000014";
        private const string RelayGroup = "00000000-0000-4000-8000-000000000015";
        private const string Area = "00000000-0000-4000-8000-000000000016";
        private const string Receiver = "00000000-0000-4000-8000-000000000017";
        private const string Sensor = "00000000-0000-4000-8000-000000000018";
        private const string NewSensor = "00000000-0000-4000-8000-000000000019";
        private const string Tracker = "00000000-0000-4000-8000-00000000001a";

        /// <summary>
        /// Project tree stored as the 'project' configuration element. The operator's login
        /// 'operator' and web password 'secret' are what Connect sends, and AllowDevices lists the
        /// partition and both sensors separated by semicolons. The sensor sits under the receiver
        /// numbered 5, and the tracker's Mask names WarningFire and Break, the flags the condition
        /// test expects.
        /// </summary>
        private const string Project = @"<Project>
  <SystemTreeNode Kind='Система' Guid='00000000-0000-4000-8000-000000000010' Number='1'>
    <CustomTreeNode Kind='Группа системных пользователей' Guid='" + SysGroup + @"' Number='1' Name='Операторы'>
      <CustomTreeNode Kind='Пользователь' Guid='" + Operator + @"' Number='1' Name='Оператор' Login='operator' WebPassword='secret'
        AllowDevices='" + Partition + ";" + Sensor + ";" + NewSensor + @"' />
    </CustomTreeNode>
    <SegmentTreeNode Kind='Сегмент' Guid='" + Segment + @"' Number='2'>
      <LonPartitionTreeNode Kind='Раздел' Guid='" + Partition + @"' Number='1' />
      <RelayGroupTreeNode Kind='Выход' Guid='" + RelayGroup + @"' Number='1' />
      <StreletcProRRITreeNode Kind='Устройство' Guid='" + Receiver + @"' Number='5'>
        <StreletcProChildTreeNode Kind='Радиоустройство' Guid='" + Sensor + @"' Number='1' TableID='1' PartitionNumber='1' AnalogTypes='Дым' />
      </StreletcProRRITreeNode>
      <CustomTreeNode Kind='Устройство' Guid='" + Tracker + @"' Number='6' Mask='WarningFire=;Break=' />
    </SegmentTreeNode>
    <CustomTreeNode Kind='Зона доступа' Guid='" + Area + @"' Number='1' />
  </SystemTreeNode>
</Project>";

        /// <summary>
        /// Upper bound for every blocking wait on pushes, lines, accepts and connection starts;
        /// negative checks use their own shorter waits of one or two seconds.
        /// </summary>
        private static readonly TimeSpan wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The folder name includes a fresh GUID, so runs do not collide. The database file is
        /// placed next to the folder, not inside it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "signalrsvc_" + Guid.NewGuid().ToString("N"));
        private readonly string url;
        private readonly string connectionString;
        /// <summary>
        /// Port 0 lets the OS choose a free port; the chosen port is read back from LocalEndpoint
        /// and stored in INT_APPRELATION for the service to dial.
        /// </summary>
        private readonly TcpListener alarmServer = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Lines received from the service, filled by the reader thread; a null item marks that the
        /// link was closed or failed.
        /// </summary>
        private readonly BlockingCollection<string> fromService = new BlockingCollection<string>();
        private readonly TcpClient alarmLink;
        private readonly StreamWriter toService;
        /// <summary>
        /// Every hub connection opened by Connect, so Dispose can close them all.
        /// </summary>
        private readonly List<HubConnection> connections = new List<HubConnection>();
        /// <summary>
        /// Handle from Startup.Start; a test that disposes it sets it to null, so Dispose does not
        /// dispose it a second time.
        /// </summary>
        private IDisposable service;

        public SignalRWindowsServiceTests()
        {
            Directory.CreateDirectory(dir);
            alarmServer.Start();
            // Beside the folder, not in it: the Firebird server writes the file as its own user.
            var database = dir + ".fdb";
            new ScriptExecutor(Scripts.db).CreateNewDatabase("127.0.0.1", database, 3050);
            connectionString = new FbConnectionStringBuilder { DataSource = "127.0.0.1", Database = database, UserID = "SYSDBA", Password = "masterkey" }.ToString();
            using (var connection = new FbConnection(connectionString))
            {
                connection.Open();
                // Host row 1 is the loopback address, and the relation row links APPID 0 to host 1
                // on the listener's port; together they give the service the alarm server's
                // address.
                Execute(connection, "insert into INT_HOST (ID, HOSTNAME) values (1, @p)", "127.0.0.1");
                Execute(connection, "insert into INT_APPRELATION (ID, APPID, HOSTID, PORT) values (1, 0, 1, @p)", ((IPEndPoint)alarmServer.LocalEndpoint).Port);
                // The project XML that the service loads on start and that SaveSystem writes back.
                Execute(connection, "insert into INT_CONFIGURATION_ELEMENT (NAME, DATA) values ('project', @p)", Project);
            }

            var dbXml = Path.Combine(dir, "db.xml");
            // Connection file named by the DbConfigurationFile parameter, with a single connection
            // called 'main'.
            new DbConfiguration { Connections = { new DbConnectionSettings { Name = "main", ConnectionString = connectionString } } }.Save(dbXml);
            // ListenUrl for the service, on a port found free just before.
            url = "http://127.0.0.1:" + FreePort() + "/";
            // Both parameters go into the shared configuration instance and are set before
            // Startup.Start, so the service sees them when it starts.
            Telvanor.Configuration.Configuration.Instance.SetParameter("DbConfigurationFile", dbXml);
            Telvanor.Configuration.Configuration.Instance.SetParameter("ListenUrl", url);

            service = global::SignalRWindowsService.Startup.Start();

            // The service dials the alarm server while starting. Waiting for that accept here
            // means each test begins with the link already up.
            var accept = alarmServer.AcceptTcpClientAsync();
            Assert.True(accept.Wait(wait));
            alarmLink = accept.Result;
            var stream = alarmLink.GetStream();
            // AutoFlush sends each WriteLine at once, so a test's line reaches the service without
            // an explicit flush.
            toService = new StreamWriter(stream) { AutoFlush = true };
            var reader = new StreamReader(stream);
            // The reader thread copies every received line into fromService and treats an
            // IOException as end of stream. It then adds null, so a test waiting on the queue sees
            // the close instead of timing out. IsBackground keeps the thread from holding the test
            // process open.
            new System.Threading.Thread(() =>
            {
                try
                {
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                        fromService.Add(line);
                }
                catch (IOException)
                {
                }
                fromService.Add(null);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Hub clients disconnect before the service stops. The engine singleton is reset so the
        /// next test's Startup.Start builds a new one. Pools are cleared before DropDatabase,
        /// because pooled connections would otherwise still hold the database open.
        /// </summary>
        public void Dispose()
        {
            connections.ForEach(c => c.Dispose());
            service?.Dispose();
            CommonEngine.ResetInstance();
            alarmServer.Stop();
            FbConnection.ClearAllPools();
            FbConnection.DropDatabase(connectionString);
            // Recursive delete of the temporary folder; the database file beside it is removed by
            // DropDatabase.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// After a configurator call succeeds, disposing the service clears the engine singleton
        /// and closes the alarm link, so the reader queues null. It also stops the listening URL,
        /// so a new client cannot connect.
        /// </summary>
        [Fact]
        public void ServiceStartsOnTheDatabaseAndStopsCleanly()
        {
            // No push events are subscribed, since this test only calls a hub method.
            var (_, hub) = Connect("ConfiguratorHub", "secret", "");
            Assert.Contains(hub.Invoke<List<Info>>("GetSegments", "").Result, s => s.ObjectGuid == Guid.Parse(Segment));

            service.Dispose();
            // Nulled so Dispose does not dispose the service again.
            service = null;

            Assert.Null(CommonEngine.Instance);
            Assert.True(fromService.TryTake(out var line, wait));
            Assert.Null(line);
            Assert.ThrowsAny<Exception>(() => new HubConnection(url).Start().Wait());
        }

        /// <summary>
        /// An allowed connection subscribes to system and segment events. Connect attaches the
        /// handlers before Start, so no push is missed.
        /// </summary>
        [Fact]
        public void CommonHubServesAnAllowedConnection()
        {
            var segmentPushes = new BlockingCollection<List<SegmentConnectionStateInfo>>();
            var commandResults = new BlockingCollection<bool>();
            var macroResults = new BlockingCollection<bool>();
            var (_, hub) = Connect("CommonHub", "secret", "system,segment", proxy =>
            {
                proxy.On<List<SegmentConnectionStateInfo>>("broadcastSegmentConnectionState", segmentPushes.Add);
                proxy.On<bool>("getExecuteCommandsResult", commandResults.Add);
                proxy.On<bool>("getExecuteMacroResult", macroResults.Add);
            });

            // An alarm-server line announcing the segment as started with no errors, which the
            // service turns into a segment push.
            toService.WriteLine($"segment Guid={Segment} IsStarted=true ConnectionError=false ConnectionWarning=false HardwareServerError=false");
            Assert.True(segmentPushes.TryTake(out var pushed, wait));
            Assert.Equal(Guid.Parse(Segment), pushed.Single().ObjectGuid);

            // With no license key present, the key state begins with the missing-key text, yet the
            // server link and all connections still report normal.
            var system = hub.Invoke<SystemConnectionStateInfo>("GetInitialSystemConState", "").Result;
            Assert.StartsWith("Электронный ключ или Лицензия отсутствует", system.GuardantKeyState);
            Assert.True(system.ServerConnectionState);
            Assert.True(system.AreAllConnectionsNormal);
            var segments = hub.Invoke<List<SegmentConnectionStateInfo>>("GetInitialSegmentConState", "").Result;
            Assert.True(segments.Single(s => s.ObjectGuid == Guid.Parse(Segment)).IsStarted);

            // A command on the allowed partition: the caller gets a true result, and the service
            // forwards a 'command' line with both GUIDs, the object and an empty argument
            // template.
            var command = new ExCommandContainer { CommandGuid = Guid.NewGuid(), ObjectsFor = new[] { Guid.Parse(Partition) }, CommandToken = Guid.NewGuid() };
            hub.Invoke("ExecuteCommands", "", new[] { command }).Wait();
            Assert.True(commandResults.TryTake(out var executed, wait));
            Assert.True(executed);
            Assert.Equal($"command CommandGuid={command.CommandGuid} CommandToken={command.CommandToken} ObjectsFor={Partition} CommandArgsTemplate=\"\"", NextLine());

            // A macro start: the caller gets a true result, and the service forwards a 'macro'
            // line carrying the macro GUID.
            var macro = Guid.NewGuid();
            hub.Invoke("ExecuteMacro", "", macro).Wait();
            Assert.True(macroResults.TryTake(out var started, wait));
            Assert.True(started);
            Assert.Equal("macro Guid=" + macro, NextLine());
        }

        /// <summary>
        /// With the wrong password the connection still starts. State queries return null, command
        /// and macro results are false, and nothing reaches the alarm link within a second.
        /// </summary>
        [Fact]
        public void CommonHubRefusesAConnectionWithAWrongPassword()
        {
            var commandResults = new BlockingCollection<bool>();
            var macroResults = new BlockingCollection<bool>();
            var (_, hub) = Connect("CommonHub", "wrong", "system,segment", proxy =>
            {
                proxy.On<bool>("getExecuteCommandsResult", commandResults.Add);
                proxy.On<bool>("getExecuteMacroResult", macroResults.Add);
            });

            Assert.Null(hub.Invoke<SystemConnectionStateInfo>("GetInitialSystemConState", "").Result);
            Assert.Null(hub.Invoke<List<SegmentConnectionStateInfo>>("GetInitialSegmentConState", "").Result);
            hub.Invoke("ExecuteCommands", "", new[] { new ExCommandContainer { CommandGuid = Guid.NewGuid(), CommandToken = Guid.NewGuid() } }).Wait();
            Assert.True(commandResults.TryTake(out var executed, wait));
            Assert.False(executed);
            hub.Invoke("ExecuteMacro", "", Guid.NewGuid()).Wait();
            Assert.True(macroResults.TryTake(out var started, wait));
            Assert.False(started);
            Assert.False(fromService.TryTake(out _, TimeSpan.FromSeconds(1)));
        }

        /// <summary>
        /// Takes one group and one user through add, read, update, move and delete, passing the
        /// same token to every call; the add result echoes it.
        /// </summary>
        [Fact]
        public void ConfiguratorHubEditsUsersAndGroups()
        {
            var (_, hub) = Connect("ConfiguratorHub", "secret", "");
            var token = Guid.NewGuid();

            var sysGroup = hub.Invoke<ApiAddCommandResult>("AddSysUserGroup", "", token, new UserGroupInfo { Description = "Охрана", Number = 2, AllowPartitions = new List<Guid> { Guid.Parse(Partition) }, AllowRelayGroups = new List<Guid>() }).Result;
            Assert.Equal(CommandResultEnum.Success, sysGroup.Result);
            Assert.Equal(token, sysGroup.CommandToken);
            var readGroup = hub.Invoke<List<UserGroupInfo>>("GetSysUserGroups", "").Result.Single(g => g.ObjectGuid == sysGroup.ObjectGuid);
            Assert.Equal("Охрана", readGroup.Description);
            Assert.Equal(new[] { Guid.Parse(Partition) }, readGroup.AllowPartitions);

            var user = hub.Invoke<ApiAddCommandResult>("AddUser", "", token, sysGroup.ObjectGuid, new UserInfo { Description = "Иванов", Number = 7, Login = "ivanov", Password = "1234", WebPassword = "pw" }).Result;
            Assert.Equal(CommandResultEnum.Success, user.Result);
            var readUser = hub.Invoke<List<UserInfo>>("GetSysUsers", "", sysGroup.ObjectGuid).Result.Single();
            Assert.Equal(user.ObjectGuid, readUser.ObjectGuid);
            Assert.Equal("ivanov", readUser.Login);
            // Both passwords come back masked as seven asterisks instead of the values sent.
            Assert.Equal("*******", readUser.WebPassword);
            Assert.Equal("*******", readUser.Password);

            // The update sends no passwords; only the login change is checked afterwards.
            Assert.Equal(CommandResultEnum.Success, hub.Invoke<ApiBaseCommandResult>("UpdateUser", "", token, user.ObjectGuid, new UserInfo { ObjectGuid = user.ObjectGuid, Description = "Петров", Number = 7, Login = "petrov" }).Result.Result);
            Assert.Equal("petrov", hub.Invoke<List<UserInfo>>("GetSysUsers", "", sysGroup.ObjectGuid).Result.Single().Login);
            // The group update swaps the allowed partition for the relay group, and the read-back
            // shows only the relay group.
            Assert.Equal(CommandResultEnum.Success, hub.Invoke<ApiBaseCommandResult>("UpdateUserGroup", "", token, sysGroup.ObjectGuid, new UserGroupInfo { ObjectGuid = sysGroup.ObjectGuid, Description = "Смена", AllowPartitions = new List<Guid>(), AllowRelayGroups = new List<Guid> { Guid.Parse(RelayGroup) } }).Result.Result);
            readGroup = hub.Invoke<List<UserGroupInfo>>("GetSysUserGroups", "").Result.Single(g => g.ObjectGuid == sysGroup.ObjectGuid);
            Assert.Equal("Смена", readGroup.Description);
            Assert.Equal(new[] { Guid.Parse(RelayGroup) }, readGroup.AllowRelayGroups);

            // A group created under the segment, which MoveUser then uses as the user's new
            // parent, emptying the system group.
            var segmentGroup = hub.Invoke<ApiAddCommandResult>("AddSegmentGroup", "", token, Guid.Parse(Segment), new UserGroupInfo { Description = "Сегмент", AllowPartitions = new List<Guid>(), AllowRelayGroups = new List<Guid>() }).Result;
            Assert.Equal(segmentGroup.ObjectGuid, hub.Invoke<List<UserGroupInfo>>("GetSegmentUserGroups", "", Guid.Parse(Segment)).Result.Single().ObjectGuid);
            Assert.Equal(CommandResultEnum.Success, hub.Invoke<ApiBaseCommandResult>("MoveUser", "", token, user.ObjectGuid, segmentGroup.ObjectGuid).Result.Result);
            Assert.Empty(hub.Invoke<List<UserInfo>>("GetSysUsers", "", sysGroup.ObjectGuid).Result);
            Assert.Equal(user.ObjectGuid, hub.Invoke<List<UserInfo>>("GetSegmentUsers", "", segmentGroup.ObjectGuid).Result.Single().ObjectGuid);

            // The user is deleted before its original group; the group delete is checked only by
            // its absence from the list.
            Assert.Equal(CommandResultEnum.Success, hub.Invoke<ApiBaseCommandResult>("DeleteUser", "", token, user.ObjectGuid).Result.Result);
            Assert.Empty(hub.Invoke<List<UserInfo>>("GetSegmentUsers", "", segmentGroup.ObjectGuid).Result);
            Assert.Equal(CommandResultEnum.Success, hub.Invoke<ApiBaseCommandResult>("DeleteGroup", "", token, sysGroup.ObjectGuid).Result.Result);
            Assert.DoesNotContain(hub.Invoke<List<UserGroupInfo>>("GetSysUserGroups", "").Result, g => g.ObjectGuid == sysGroup.ObjectGuid);
        }

        /// <summary>
        /// Two connections side by side. The stranger's reads return null, and its add fails with a
        /// message and leaves no group behind. Its ApplySystem returns false and sends no line,
        /// while the valid connection still sees the single seeded user.
        /// </summary>
        [Fact]
        public void ConfiguratorHubRefusesAConnectionWithAWrongPassword()
        {
            var (_, stranger) = Connect("ConfiguratorHub", "wrong", "");
            var (_, hub) = Connect("ConfiguratorHub", "secret", "");

            Assert.Null(stranger.Invoke<List<UserInfo>>("GetSysUsers", "", Guid.Parse(SysGroup)).Result);
            var group = stranger.Invoke<ApiAddCommandResult>("AddSysUserGroup", "", Guid.NewGuid(), new UserGroupInfo { Description = "Чужая", AllowPartitions = new List<Guid>(), AllowRelayGroups = new List<Guid>() }).Result;
            Assert.Equal(CommandResultEnum.Error, group.Result);
            Assert.NotEmpty(group.ErrorMessage);
            Assert.DoesNotContain(hub.Invoke<List<UserGroupInfo>>("GetSysUserGroups", "").Result, g => g.Description == "Чужая");
            Assert.False(stranger.Invoke<bool>("ApplySystem", "", Guid.NewGuid()).Result);
            Assert.False(fromService.TryTake(out _, TimeSpan.FromSeconds(1)));
            Assert.Single(hub.Invoke<List<UserInfo>>("GetSysUsers", "", Guid.Parse(SysGroup)).Result);
        }

        /// <summary>
        /// DeleteUser is given a group GUID instead of a user GUID; it reports an error with a
        /// message and leaves the seeded user in place.
        /// </summary>
        [Fact]
        public void ConfiguratorHubReportsACommandOnAMissingObjectAsAnError()
        {
            var (_, hub) = Connect("ConfiguratorHub", "secret", "");

            var deleted = hub.Invoke<ApiBaseCommandResult>("DeleteUser", "", Guid.NewGuid(), Guid.Parse(SysGroup)).Result;
            Assert.Equal(CommandResultEnum.Error, deleted.Result);
            Assert.NotEmpty(deleted.ErrorMessage);
            Assert.Single(hub.Invoke<List<UserInfo>>("GetSysUsers", "", Guid.Parse(SysGroup)).Result);
        }

        /// <summary>
        /// Reads each list back from the seeded project: one segment, partition, relay group and
        /// access area, the operator by description, the user kind among configuration types, and
        /// the operator's GUID inside the XML.
        /// </summary>
        [Fact]
        public void ConfiguratorHubListsTheConfiguration()
        {
            var (_, hub) = Connect("ConfiguratorHub", "secret", "");

            Assert.Equal(Guid.Parse(Segment), hub.Invoke<List<Info>>("GetSegments", "").Result.Single().ObjectGuid);
            Assert.Equal(Guid.Parse(Partition), hub.Invoke<List<Info>>("GetPartitions", "", Guid.Parse(Segment)).Result.Single().ObjectGuid);
            Assert.Equal(Guid.Parse(RelayGroup), hub.Invoke<List<Info>>("GetRelayGroups", "", Guid.Parse(Segment)).Result.Single().ObjectGuid);
            Assert.Equal(Guid.Parse(Area), hub.Invoke<List<Info>>("GetAccessAreas", "").Result.Single().ObjectGuid);
            Assert.Equal("Оператор", hub.Invoke<List<UserInfo>>("GetSysUsers", "", Guid.Parse(SysGroup)).Result.Single().Description);
            Assert.Contains(hub.Invoke<List<ExportedKeyInfo>>("GetConfigurationTypes", "").Result, k => k.Key == "Пользователь");
            Assert.Contains(Operator, hub.Invoke<string>("GetXmlConfiguration", "").Result);
        }

        /// <summary>
        /// ApplySystem returns true at once and sends an 'apply' line. OnApplySystem is pushed only
        /// after the alarm server answers with a 'result' line for that token, so nothing arrives
        /// in the first second.
        /// </summary>
        [Fact]
        public void ConfiguratorHubAppliesAndSavesTheSystem()
        {
            var applied = new BlockingCollection<ApiCommandTokenResult>();
            var (_, hub) = Connect("ConfiguratorHub", "secret", "", proxy => proxy.On<ApiCommandTokenResult>("OnApplySystem", applied.Add));
            var token = Guid.NewGuid();

            Assert.True(hub.Invoke<bool>("ApplySystem", "", token).Result);
            Assert.Equal("apply CommandToken=" + token, NextLine());
            Assert.False(applied.TryTake(out _, TimeSpan.FromSeconds(1)));
            var commandGuid = Guid.NewGuid();
            // Result=1 is expected back as CommandResultEnum.Error, and the quoted ErrorMessage
            // arrives without its quotes.
            toService.WriteLine($"result CommandToken={token} CommandGuid={commandGuid} Result=1 ErrorMessage=\"нет связи\"");
            Assert.True(applied.TryTake(out var result, wait));
            Assert.Equal(token, result.CommandToken);
            Assert.Equal(commandGuid, result.CommandGuid);
            Assert.Equal(CommandResultEnum.Error, result.Result);
            Assert.Equal("нет связи", result.ErrorMessage);

            // SaveSystem writes the edited project back to the database, so the new group's GUID
            // appears in the stored XML.
            var group = hub.Invoke<ApiAddCommandResult>("AddSysUserGroup", "", token, new UserGroupInfo { Description = "Новая", AllowPartitions = new List<Guid>(), AllowRelayGroups = new List<Guid>() }).Result;
            Assert.True(hub.Invoke<bool>("SaveSystem", "", token).Result);
            using (var connection = new FbConnection(connectionString))
            using (var command = new FbCommand("select DATA from INT_CONFIGURATION_ELEMENT where NAME = 'project'", connection))
            {
                connection.Open();
                Assert.Contains(group.ObjectGuid.ToString(), (string)command.ExecuteScalar());
            }
        }

        /// <summary>
        /// A segment line with ConnectionError=true and a quoted message yields two pushes: the
        /// segment with the error, and a system state whose status text ends with the message after
        /// ' - '.
        /// </summary>
        [Fact]
        public void SegmentChangePushesSegmentAndSystemState()
        {
            var segmentPushes = new BlockingCollection<List<SegmentConnectionStateInfo>>();
            var systemPushes = new BlockingCollection<SystemConnectionStateInfo>();
            Connect("CommonHub", "secret", "system,segment", proxy =>
            {
                proxy.On<List<SegmentConnectionStateInfo>>("broadcastSegmentConnectionState", segmentPushes.Add);
                proxy.On<SystemConnectionStateInfo>("broadcastSystemConnectionState", systemPushes.Add);
            });

            toService.WriteLine($"segment Guid={Segment} IsStarted=true ConnectionError=true ConnectionWarning=false HardwareServerError=false ErrorMessage=\"нет линии\"");
            Assert.True(segmentPushes.TryTake(out var segments, wait));
            var segment = segments.Single();
            Assert.Equal(Guid.Parse(Segment), segment.ObjectGuid);
            Assert.True(segment.DeviceConnectionError);
            Assert.Equal("нет линии", segment.ErrorMessage);
            Assert.True(systemPushes.TryTake(out var system, wait));
            Assert.StartsWith("Электронный ключ или Лицензия отсутствует", system.GuardantKeyState);
            Assert.True(system.ServerConnectionState);
            Assert.False(system.AreAllConnectionsNormal);
            Assert.EndsWith(" - нет линии", system.StatusText);
        }

        /// <summary>
        /// A normal segment line first sets a healthy baseline. Shutting down the socket from the
        /// listener's side then makes the service push a system state with the server link down.
        /// </summary>
        [Fact]
        public void LostServerConnectionPushesSystemState()
        {
            var systemPushes = new BlockingCollection<SystemConnectionStateInfo>();
            Connect("CommonHub", "secret", "system", proxy => proxy.On<SystemConnectionStateInfo>("broadcastSystemConnectionState", systemPushes.Add));
            toService.WriteLine($"segment Guid={Segment} IsStarted=true ConnectionError=false ConnectionWarning=false HardwareServerError=false");
            Assert.True(systemPushes.TryTake(out var connected, wait));
            Assert.True(connected.AreAllConnectionsNormal);

            alarmLink.Client.Shutdown(SocketShutdown.Both);
            Assert.True(systemPushes.TryTake(out var lost, wait));
            Assert.False(lost.ServerConnectionState);
            Assert.False(lost.AreAllConnectionsNormal);
            Assert.EndsWith("SystemServerConnectionError", lost.StatusText);
        }

        /// <summary>
        /// Only the servertime subscription; the pushed string must parse in invariant culture and
        /// fall within the last minute of local time.
        /// </summary>
        [Fact]
        public void ServerTimeArrivesWhileTheEngineRuns()
        {
            var times = new BlockingCollection<string>();
            Connect("CommonHub", "secret", "servertime", proxy => proxy.On<string>("broadcastServerTime", times.Add));

            Assert.True(times.TryTake(out var time, wait));
            Assert.InRange(DateTime.Parse(time, CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        /// <summary>
        /// Two connections on the same hub: only the one subscribed to eventinfo gets the event,
        /// and the statemodifymanage one must see nothing for two seconds.
        /// </summary>
        [Fact]
        public void HardwareEventReachesOnlyASubscribedConnection()
        {
            var subscribed = new BlockingCollection<EventInfo[]>();
            var other = new BlockingCollection<EventInfo[]>();
            Connect("GeoDataHub", "secret", "eventinfo", proxy => proxy.On<EventInfo[]>("broadcastEventInfoItems", subscribed.Add));
            Connect("GeoDataHub", "secret", "statemodifymanage", proxy => proxy.On<EventInfo[]>("broadcastEventInfoItems", other.Add));

            // PartitionNumber=1 within the segment resolves to the seeded partition, and the
            // pushed description is the key without its '@+' prefix.
            toService.WriteLine($"event SegmentGuid={Segment} EventType=12 Restored=false PartitionNumber=1 EventDescriptionKey=@+Пожар");
            Assert.True(subscribed.TryTake(out var events, wait));
            var fire = events.Single();
            Assert.Equal("Пожар", fire.EventDescription);
            Assert.Equal("red", fire.Color);
            Assert.Equal(Guid.Parse(Partition), fire.PartitionGuid);
            Assert.False(other.TryTake(out _, TimeSpan.FromSeconds(2)));
        }

        /// <summary>
        /// A condition line for the tracker: the comma-separated item events set the matching flags
        /// and leave others, such as WarningGuard, unset. The condition number becomes the state
        /// code.
        /// </summary>
        [Fact]
        public void ManagementConditionChangePushesObjectState()
        {
            var states = new BlockingCollection<List<State>>();
            Connect("GeoDataHub", "secret", "statemodifymanage", proxy => proxy.On<List<State>>("broadcastObjectStateItems", states.Add));

            toService.WriteLine($"condition Sweeper=TrackerMode Guid={Tracker} NewCondition=2 NewManagmentItemEvent=\"WarningFire, Break\"");
            Assert.True(states.TryTake(out var pushed, wait));
            var state = pushed.Single();
            Assert.Equal(Guid.Parse(Tracker), state.ObjectGuid);
            Assert.Equal(2, state.ObjectStateCode);
            Assert.True(state.Flags.WarningFire && state.Flags.Break && !state.Flags.WarningGuard);
        }

        /// <summary>
        /// A state vector for the sensor under its receiver yields one analog row. The expected
        /// strings are how the service renders this payload, with Analog2 left empty.
        /// </summary>
        [Fact]
        public void StateVectorUpdatesAnalogValues()
        {
            var states = new BlockingCollection<AnalogValuesState[]>();
            Connect("AnalogValuesHub", "secret", "broadcastanalogvaluesstates", proxy => proxy.On<AnalogValuesState[]>("broadcastAnalogValuesStates", states.Add));

            toService.WriteLine($"vector NodeGuid={Sensor} HEXData=0316C8000000 ParentPP={Receiver}");
            Assert.True(states.TryTake(out var pushed, wait));
            var sensor = pushed.Single();
            Assert.Equal(Guid.Parse(Sensor), sensor.ObjectGuid);
            Assert.Equal("Неисправен", sensor.Fault);
            Assert.Equal("orangeredColor", sensor.FaultColor);
            Assert.Equal("Разряд", sensor.OP);
            Assert.Equal("+22", sensor.Temp);
            Assert.Equal("200", sensor.Analog1);
            Assert.Equal(string.Empty, sensor.Analog2);
        }

        /// <summary>
        /// A node line adds a second sensor under the receiver. It is listed in the operator's
        /// AllowDevices, and the push carries only the new row.
        /// </summary>
        [Fact]
        public void NewSensorNodeAppearsInTheAnalogTable()
        {
            var states = new BlockingCollection<AnalogValuesState[]>();
            Connect("AnalogValuesHub", "secret", "broadcastanalogvaluesstates", proxy => proxy.On<AnalogValuesState[]>("broadcastAnalogValuesStates", states.Add));

            toService.WriteLine($"node ParentGuid={Receiver} Xml=\"<StreletcProChildTreeNode Kind='Радиоустройство' Guid='{NewSensor}' Number='2' TableID='2' PartitionNumber='1' />\"");
            Assert.True(states.TryTake(out var pushed, wait));
            Assert.Equal(Guid.Parse(NewSensor), pushed.Single().ObjectGuid);
        }

        /// <summary>
        /// Restarts the service on a project without its only sensor, so the analog table starts
        /// empty, then adds the first sensor by a node line.
        /// </summary>
        [Fact]
        public void FirstSensorNodeAppearsInAnEmptyAnalogTable()
        {
            // The service again, on the project without its sensor.
            service.Dispose();
            // Reset before Start, as in Dispose, so a new engine is built from the updated
            // project.
            CommonEngine.ResetInstance();
            using (var connection = new FbConnection(connectionString))
            {
                connection.Open();
                // The regex removes every self-closing sensor element, here the single one.
                Execute(connection, "update INT_CONFIGURATION_ELEMENT set DATA = @p where NAME = 'project'", Regex.Replace(Project, "<StreletcProChildTreeNode [^>]*/>", ""));
            }
            service = global::SignalRWindowsService.Startup.Start();
            // The restarted service opens a new link. This test uses it through a local client,
            // while toService and the reader thread stay on the old one.
            var accept = alarmServer.AcceptTcpClientAsync();
            Assert.True(accept.Wait(wait));
            using (var link = accept.Result)
            {
                var states = new BlockingCollection<AnalogValuesState[]>();
                Connect("AnalogValuesHub", "secret", "broadcastanalogvaluesstates", proxy => proxy.On<AnalogValuesState[]>("broadcastAnalogValuesStates", states.Add));

                // Written straight to the new link, since toService still belongs to the old
                // connection.
                new StreamWriter(link.GetStream()) { AutoFlush = true }.WriteLine($"node ParentGuid={Receiver} Xml=\"<StreletcProChildTreeNode Kind='Радиоустройство' Guid='{NewSensor}' Number='2' TableID='2' PartitionNumber='1' />\"");
                Assert.True(states.TryTake(out var pushed, wait));
                Assert.Equal(Guid.Parse(NewSensor), pushed.Single().ObjectGuid);
            }
        }

        /// <summary>
        /// Opens a hub connection as 'operator', passing the password and the comma-separated event
        /// names in the query string. The connection is recorded for Dispose before Start, handlers
        /// are attached before Start, and Start must finish within the wait.
        /// </summary>
        private (HubConnection, IHubProxy) Connect(string hubName, string password, string events, Action<IHubProxy> subscribe = null)
        {
            var connection = new HubConnection(url, new Dictionary<string, string> { { "login", "operator" }, { "password", password }, { "events", events } });
            connections.Add(connection);
            var proxy = connection.CreateHubProxy(hubName);
            subscribe?.Invoke(proxy);
            Assert.True(connection.Start().Wait(wait));
            return (connection, proxy);
        }

        /// <summary>
        /// The next line sent by the service; fails if none arrives within the wait, and returns
        /// null once the link has closed.
        /// </summary>
        private string NextLine()
        {
            Assert.True(fromService.TryTake(out var line, wait));
            return line;
        }

        private static void Execute(FbConnection connection, string sql, object value)
        {
            using (var command = new FbCommand(sql, connection))
            {
                command.Parameters.AddWithValue("@p", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds to port 0 so the OS picks a free loopback port, reads it, then releases it for the
        /// service to bind.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
