namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// Result of the last backup or sweep of a plan; stored in config.conf by member name.
    /// </summary>
    public enum BackupResult
    {
        None,
        Success,
        Error
    }
}
