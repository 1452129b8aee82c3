using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BackupService.Commands;
using ConfigurationBackup;
using ServerCore;
using ServerCore.Threads.Common;
using ServerCore.Threads.Socket;

namespace BackupService.Threads
{
    /// <summary>
    /// Accepts clients on the service port; each client is served by its own ClientConnection.
    /// </summary>
    public class SocketThread : CustomThread, IThreadSocket
    {
        private const int sleepInterval = 50;

        private readonly CustomContext localContext = new SocketContext();
        private readonly ManualResetEvent ready = new ManualResetEvent(false);
        private readonly List<ClientConnection> connections = new List<ClientConnection>();
        private readonly BackupServiceHost host;
        private readonly TcpListener listener;

        public SocketThread(BackupServiceHost host, IPAddress address, int port)
        {
            this.host = host;
            listener = new TcpListener(address, port);
            listener.Start();
            ready.Set();
        }

        public override string ThreadName()
        {
            return "Поток сокета";
        }

        public override CustomContext Context()
        {
            return localContext;
        }

        protected override void Exec()
        {
            base.Exec();
            // The thread starts in the base constructor, before the listener exists.
            ready.WaitOne();
            while (!Terminated)
            {
                ExecuteCommands();
                while (listener.Pending())
                {
                    var client = listener.AcceptTcpClient();
                    Log.Info("Подключение клиента " + client.Client.RemoteEndPoint);
                    connections.RemoveAll(connection => connection.Closed);
                    connections.Add(new ClientConnection(this, host, client));
                }
                Thread.Sleep(sleepInterval);
            }
            listener.Stop();
            foreach (var connection in connections)
            {
                connection.Dispose();
            }
        }

        public void SendBroadcastData()
        {
            BackupServerManager.Instance.GetServerCallback()?.DataCallBack(host.Configuration);
        }

        public void CreateForceBackupCommand(string backupName)
        {
            var command = new ForceBackupCommand(backupName);
            command.Initialize();
            CommandsIn.AddCommand(command);
        }

        /// <summary>
        /// Restores travel to the backup thread like forced backups, so the two never overlap.
        /// </summary>
        public void CreateRestoreCommand(ServerCore.BackupCore.IBackupProcessHelper helper)
        {
            var command = new RestoreCommand(helper);
            command.Initialize();
            CommandsIn.AddCommand(command);
        }

        public void ApplyNewConfig(Configuration config)
        {
            host.SetConfiguration(config);
            SendBroadcastData();
        }

        public int? GetSocketPort()
        {
            return (listener.LocalEndpoint as IPEndPoint)?.Port;
        }
    }
}
