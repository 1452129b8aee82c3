using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Core.Common;
using DatabaseSettings.AdministratorEngine;
using log4net;
using Telvanor.Configuration;

namespace DatabaseSettings.Components.ApplicationsEditor
{
    /// <summary>
    /// Commands for the programs of the complex.
    /// </summary>
    public static class ApplicationEditorFrame
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts the backup maintenance service. There is no agent on other hosts here, so the service
        /// program starts on this machine: the setting BackupServiceProgram (a path relative to this
        /// program's folder), otherwise BackupService.exe beside this program.
        /// </summary>
        public static Task AdminServer(string hostName, ApplicationType applicationType, CommandType command, string arguments)
        {
            return Task.Run(() =>
            {
                if (applicationType != ApplicationType.BackupMaintenance || command != CommandType.START)
                {
                    throw new NotSupportedException(applicationType + " " + command);
                }

                string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    Configuration.Instance.GetParameter("BackupServiceProgram") ?? "BackupService.exe");
                log.InfoFormat("Запуск службы обслуживания для {0}: {1}", hostName, program);
                Process.Start(new ProcessStartInfo(program, arguments ?? string.Empty)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(program)
                });
            });
        }
    }
}
