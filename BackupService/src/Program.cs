/*
 * Reads the port, listen address and config.conf location from the app settings, builds the host
 * with a new DatabaseValidator and runs it until Ctrl+C, then disposes the host on the way out.
 */
using System;
using System.Configuration;
using System.Net;
using System.Threading;
using CommonARM.DatabaseChecker;
using log4net;
using log4net.Config;

namespace BackupService
{
    public static class Program
    {
        private const int defaultPort = 3254;

        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Runs until Ctrl+C. Settings (Port, Address, DatabasePath) come from BackupService.exe.config;
        /// the plans from config.conf.
        /// </summary>
        public static void Main()
        {
            BasicConfigurator.Configure();
            var settings = ConfigurationManager.AppSettings;
            // A missing or non-numeric Port falls back to 3254.
            var port = int.TryParse(settings["Port"], out var value) ? value : defaultPort;
            // With no Address setting the service listens on loopback only; a malformed value
            // makes Parse throw before anything starts.
            var address = IPAddress.Parse(settings["Address"] ?? IPAddress.Loopback.ToString());

            using (var stop = new ManualResetEvent(false))
            using (var host = new BackupServiceHost(address, port, new ConfigurationBackup.Configuration(settings["DatabasePath"]), new DatabaseValidator()))
            {
                host.Start();
                // The port is read back from the listener, so the log shows the port actually
                // bound.
                log.InfoFormat("Служба обслуживания запущена на {0}:{1}", address, host.Port);
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Keeps Ctrl+C from ending the process, so the using blocks dispose the host
                    // and the event.
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
                log.Info("Остановка службы обслуживания");
            }
        }
    }
}
