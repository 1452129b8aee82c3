using System;
using System.Net;
using System.Threading;
using BackupService.Commands;
using BackupService.Threads;
using CommonARM.DatabaseChecker;
using ConfigurationBackup;
using log4net;
using ServerCore.BackupCore;
using ServerCore.Commands.Common;
using ServerCore.Threads.Admin;
using ServerCore.Threads.Common;

namespace BackupService
{
    /// <summary>
    /// The service: the configuration from config.conf, the thread administrator, the socket thread
    /// and the backup thread.
    /// </summary>
    public sealed class BackupServiceHost : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BackupServiceHost));

        private readonly IPAddress address;
        private readonly int port;
        private readonly Configuration stored;
        private readonly object syncObject = new object();
        private Configuration configuration;
        private ThreadAdministrator administrator;
        private SocketThread socketThread;
        private BackupThread backupThread;

        /// <summary>
        /// configuration is the one read from config.conf; the service writes the file through it.
        /// </summary>
        public BackupServiceHost(IPAddress address, int port, Configuration configuration, DatabaseValidator validator)
        {
            this.address = address;
            this.port = port;
            stored = configuration;
            this.configuration = configuration;
            Validator = validator;
            HelperFactory = new BackupProcessHelperFactory(validator);
        }

        public DatabaseValidator Validator { get; }

        public IBackupProcessHelperFactory HelperFactory { get; }

        /// <summary>
        /// The tests set the clock; the service runs on the machine's.
        /// </summary>
        public Func<DateTime> Clock { get; set; } = () => DateTime.Now;

        public int? Port => socketThread?.GetSocketPort();

        public Configuration Configuration
        {
            get
            {
                lock (syncObject)
                {
                    return configuration;
                }
            }
        }

        public void Start()
        {
            administrator = new ThreadAdministrator();
            backupThread = new BackupThread(this);
            socketThread = new SocketThread(this, address, port);
            Register(backupThread);
            Register(socketThread);
        }

        /// <summary>
        /// Threads join the administrator on its own thread, through a command.
        /// </summary>
        private void Register(CustomThread thread)
        {
            var command = new RegisterThreadCommand(thread);
            command.Initialize();
            administrator.CommandsIn.AddCommand(command);
        }

        public void SetConfiguration(Configuration config)
        {
            lock (syncObject)
            {
                Save(config);
                configuration = config;
            }
            log.Info("Новая конфигурация сохранена");
        }

        /// <summary>
        /// Keeps the stamps of a finished backup or sweep and tells the client.
        /// </summary>
        public void ConfigurationStamped()
        {
            lock (syncObject)
            {
                Save(configuration);
            }
            socketThread.SendBroadcastData();
        }

        /// <summary>
        /// A configuration that came over the link is written through the one read from the file,
        /// which knows where that file is.
        /// </summary>
        private void Save(Configuration config)
        {
            if (config != stored)
            {
                stored.Password = config.Password;
                stored.RemoveAll();
                foreach (var plan in config)
                {
                    stored.AddPlan(plan);
                }
            }
            stored.SaveConfiguration();
        }

        public void Dispose()
        {
            administrator?.Dispose();
        }
    }
}
