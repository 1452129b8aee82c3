/*
 * Installer found by the installation tool through RunInstaller(true); it registers the service to
 * run under the LocalSystem account and start automatically.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace SignalRWindowsService
{
    using System.ComponentModel;

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        public ServiceProcessInstaller serviceProcessInstaller1;
        public ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName is the key under which the service is registered; DisplayName is what the
        /// services console shows.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller1.Password = null;
            serviceProcessInstaller1.Username = null;

            serviceInstaller1.Description = "Стрелец-Интеграл: модуль интеграции";
            serviceInstaller1.DisplayName = "IntegralWebAPIService";
            serviceInstaller1.ServiceName = "SignalRWindowsService";
            serviceInstaller1.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
