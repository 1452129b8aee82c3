/*
 * Runs the web host either as a Windows service or, when --console is among the arguments, in the
 * foreground until Ctrl+C. Both paths start it through Startup.Start and stop it by disposing what
 * that call returns.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace SignalRWindowsService
{
    static class Program
    {
        /// <summary>
        /// Служба (под mono-service или диспетчером служб); с ключом --console работает в консоли до Ctrl+C.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Contains("--console"))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the key press keeps the process alive, so the using block below
                    // gets to dispose the host before Main returns.
                    e.Cancel = true;
                    stop.Set();
                };
                using (Startup.Start())
                {
                    Console.WriteLine("IntegralWebAPIService started, Ctrl+C stops it");
                    stop.Wait();
                }
                return;
            }

            // ServiceBase.Run blocks while the service runs; OnStart and OnStop then start and
            // stop the host.
            ServiceBase.Run(new IntegralWebApiService());
        }
    }

    /// <summary>
    /// Служба "IntegralWebAPIService" (см. ProjectInstaller)
    /// </summary>
    public class IntegralWebApiService : ServiceBase
    {
        private IDisposable webApp;

        public IntegralWebApiService()
        {
            ServiceName = "SignalRWindowsService";
        }

        protected override void OnStart(string[] args)
        {
            webApp = Startup.Start();
        }

        protected override void OnStop()
        {
            // The null check lets a stop that follows a failed start pass quietly; clearing the
            // field lets a later start set it anew.
            webApp?.Dispose();
            webApp = null;
        }
    }
}
