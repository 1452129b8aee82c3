/*
 * Each accepted client gets a background thread. It reads a ServiceMessage, finds the
 * IBackupServiceAdministrator method of that name by reflection, converts the arguments to the
 * parameter types, invokes the method on this object and writes back an answer with the same Id.
 * Calls are served one after another, so a slow call holds up that client's next one. Queries are
 * answered directly. Forced backups and restores are queued on the socket thread, and new
 * configurations are saved and broadcast through it. A read or write failure ends the loop and
 * disposes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using BackupService.Threads;
using Communication.Common;
using Communication.Common.Helpers;
using ConfigurationBackup;
using ConfigurationBackup.CommonBackup;
using log4net;
using ServerCore;
using SockData;

namespace BackupService
{
    /// <summary>
    /// Serves IBackupServiceAdministrator to one client: each call message is answered in turn.
    /// </summary>
    public sealed class ClientConnection : IBackupServiceAdministrator, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ClientConnection));

        private readonly SocketThread socket;
        private readonly BackupServiceHost host;
        private readonly MessageStream stream;
        private readonly ClientCallbacker callbacker;
        /// <summary>
        /// This is volatile because it is set by Dispose, possibly from the socket thread on stop,
        /// and read by the serving loop.
        /// </summary>
        private volatile bool disposed;

        public ClientConnection(SocketThread socket, BackupServiceHost host, TcpClient client)
        {
            this.socket = socket;
            this.host = host;
            stream = new MessageStream(client);
            callbacker = new ClientCallbacker(stream);
            // The thread is started last, after the stream and callbacker it uses exist.
            new Thread(Serve) { IsBackground = true, Name = "ClientConnection" }.Start();
        }

        /// <summary>
        /// The socket thread reads this to drop finished connections from its list.
        /// </summary>
        public bool Closed => disposed;

        private void Serve()
        {
            try
            {
                while (!disposed)
                {
                    var message = stream.Read();
                    stream.Write(Answer(message));
                }
            }
            catch (Exception ex)
            {
                // An exception after Dispose is the result of closing the stream, so it is not
                // logged.
                if (!disposed)
                {
                    log.Info("Клиент отключился: " + ex.Message);
                }
            }
            // This is reached on both a clean and a failed exit, so the stream is closed and
            // Closed becomes true either way.
            Dispose();
        }

        private ServiceMessage Answer(ServiceMessage message)
        {
            var answer = new ServiceMessage { Id = message.Id };
            try
            {
                // A null Method is replaced by an empty string before the lookup; a name that
                // matches no method takes the error path below.
                var method = typeof(IBackupServiceAdministrator).GetMethod(message.Method ?? string.Empty);
                if (method == null)
                {
                    throw new InvalidDataException("Неизвестный вызов: " + message.Method);
                }
                // Arguments are matched by position, and a missing one becomes a null token
                // converted for that parameter's type. For ForceBackup, Args[0] becomes the string
                // backupName.
                var args = method.GetParameters()
                    .Select((parameter, i) => MessageStream.FromToken(message.Args?.ElementAtOrDefault(i), parameter.ParameterType))
                    .ToArray();
                answer.Result = MessageStream.ToToken(method.Invoke(this, args));
            }
            catch (Exception ex)
            {
                // Invoke wraps a method's own exception in TargetInvocationException; unwrapping
                // it sends the client the real message.
                var error = (ex as TargetInvocationException)?.InnerException ?? ex;
                log.Error("Ошибка вызова " + message.Method, error);
                // The error travels in the answer instead of ending the connection, so the client
                // can keep calling.
                answer.Error = error.Message;
            }
            return answer;
        }

        /// <summary>
        /// Null for a wrong password. A client that gets the configuration receives the pushes from
        /// then on, in place of the previous one.
        /// </summary>
        public Configuration GetConfiguration(string password)
        {
            var config = host.Configuration;
            // An empty stored password admits any caller; otherwise the given password must match
            // exactly.
            if (!string.IsNullOrEmpty(config.Password) && password != config.Password)
            {
                log.Warn("Неверный пароль службы обслуживания");
                return null;
            }
            // Registering only when the current callback differs avoids re-registering the same
            // callbacker on repeated calls.
            if (BackupServerManager.Instance.GetServerCallback() != callbacker)
            {
                BackupServerManager.Instance.RegisterServerCallback(callbacker);
            }
            return config;
        }

        public void ForceBackup(string backupName)
        {
            socket.CreateForceBackupCommand(backupName);
        }

        public bool IsPasswordProtected()
        {
            return !string.IsNullOrEmpty(host.Configuration.Password);
        }

        public List<Backupdata> GetBackupList(string path)
        {
            // One helper is reused for every file; its Backupname and BackupDate are read right
            // after each successful Analyze.
            var helper = new BackupFileHelper();
            var list = new List<Backupdata>();
            // Only *.FBK files are listed, sorted by full path, and those whose names Analyze
            // rejects are skipped; Size is the byte length as text.
            foreach (var file in Directory.GetFiles(path, "*.FBK").OrderBy(name => name))
            {
                if (helper.Analyze(Path.GetFileName(file)))
                {
                    list.Add(new Backupdata
                    {
                        BackupName = helper.Backupname,
                        Data = helper.BackupDate,
                        Size = new FileInfo(file).Length.ToString(),
                        FullPath = file
                    });
                }
            }
            return list;
        }

        public void SetNewConfiguration(Configuration config)
        {
            socket.ApplyNewConfig(config);
        }

        public void RestoreBackup(RestoreOrder restoreOrder)
        {
            socket.CreateRestoreCommand(host.HelperFactory.CreateBackupProcessHelper(restoreOrder, callbacker));
        }

        /// <summary>
        /// Does nothing, so a call only produces an answer with no result.
        /// </summary>
        public void Touch()
        {
        }

        public void Dispose()
        {
            disposed = true;
            stream.Dispose();
        }
    }
}
