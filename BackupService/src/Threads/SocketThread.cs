/*
 * The listener opens in the constructor and is polled every 50 ms pass. Each pending client gets a
 * ClientConnection with its own thread, and closed connections are pruned when new ones arrive.
 * Client requests come back here: forced backups and restores become BackupThreadCommands on this
 * thread's queue, bound for the backup thread, while new configurations are saved through the host
 * and broadcast. On stop, the listener closes and every listed connection is disposed.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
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
    public class SocketThread : ServiceThread, IThreadSocket
    {
        private const int sleepInterval = 50;

        private readonly CustomContext localContext = new SocketContext();
        private readonly List<ClientConnection> connections = new List<ClientConnection>();
        private readonly BackupServiceHost host;
        private readonly TcpListener listener;

        public SocketThread(BackupServiceHost host, IPAddress address, int port) : base(sleepInterval)
        {
            this.host = host;
            listener = new TcpListener(address, port);
            // Starting here makes a port conflict throw out of host.Start; Ready follows, so the
            // loop never polls an unstarted listener.
            listener.Start();
            Ready();
        }

        public override string ThreadName()
        {
            return "Поток сокета";
        }

        public override CustomContext Context()
        {
            return localContext;
        }

        protected override void Work()
        {
            // Pending means only clients already waiting are accepted, so AcceptTcpClient does not
            // block the loop and its commands.
            while (listener.Pending())
            {
                var client = listener.AcceptTcpClient();
                Log.Info("Подключение клиента " + client.Client.RemoteEndPoint);
                // Pruning happens only when a client arrives; connections that close in between
                // stay listed until then.
                connections.RemoveAll(connection => connection.Closed);
                connections.Add(new ClientConnection(this, host, client));
            }
        }

        protected override void Stopped()
        {
            listener.Stop();
            foreach (var connection in connections)
            {
                connection.Dispose();
            }
        }

        public void SendBroadcastData()
        {
            // Only the client last registered through GetConfiguration receives the configuration;
            // if none is registered, nothing is sent.
            BackupServerManager.Instance.GetServerCallback()?.DataCallBack(host.Configuration);
        }

        public void CreateForceBackupCommand(string backupName)
        {
            Send(new BackupThreadCommand("Резервное копирование " + backupName, thread => thread.Backup(backupName)));
        }

        /// <summary>
        /// Restores travel to the backup thread like forced backups, so the two never overlap.
        /// </summary>
        public void CreateRestoreCommand(ServerCore.BackupCore.IBackupProcessHelper helper)
        {
            // The helper runs when the backup thread executes the command; the lambda ignores its
            // thread argument.
            Send(new BackupThreadCommand("Восстановление из резервной копии", thread => helper.Run()));
        }

        private void Send(BackupThreadCommand command)
        {
            command.Initialize();
            CommandsIn.AddCommand(command);
        }

        public void ApplyNewConfig(Configuration config)
        {
            // The configuration is saved first and broadcast after, so the client receives what
            // has already been written.
            host.SetConfiguration(config);
            SendBroadcastData();
        }

        public int? GetSocketPort()
        {
            // Returns the port actually bound, or null if the endpoint is not an IPEndPoint.
            return (listener.LocalEndpoint as IPEndPoint)?.Port;
        }
    }
}
