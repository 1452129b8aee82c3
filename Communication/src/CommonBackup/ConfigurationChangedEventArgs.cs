/*
 * Carries the Configuration that a DataCallBack push delivered, as the argument of
 * BackupServiceClient's OnDataCallBack event.
 */
using System;
using ConfigurationBackup;

namespace Communication.Common.CommonBackup
{
    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationChangedEventArgs(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; }
    }
}
