using System;
using Microsoft.Owin.Hosting;
using Owin;
using SignalRWindowsService.AnalogValues;
using SignalRWindowsService.Common;
using SignalRWindowsService.GeoData;

namespace SignalRWindowsService
{
    /// <summary>
    /// Запуск OWIN: движок, рассылки и хабы SignalR; при закрытии приложения все останавливается.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Запускает службу на адресе из параметра ListenUrl (App.config). Dispose результата останавливает ее.
        /// </summary>
        public static IDisposable Start()
        {
            return WebApp.Start<Startup>(Telvanor.Configuration.Configuration.Instance.GetParameter("ListenUrl"));
        }

        public void Configuration(IAppBuilder app)
        {
            ApplicationInitializer.Instance.Initialize();
            CommonEngine.Instance.Start(CommonEngine.StandardPoolInterval);
            var geoDataEngine = new GeoDataEngine();
            var analogValuesEngine = new AnalogValuesEngine();

            app.MapSignalR();
            app.RegisterShutdown(() =>
            {
                analogValuesEngine.Dispose();
                geoDataEngine.Dispose();
                CommonEngine.FinalizeInstance();
                ApplicationInitializer.FinalizeInstance();
            });
        }
    }
}
