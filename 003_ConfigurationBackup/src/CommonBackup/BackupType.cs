namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// Storage type of a plan; stored in config.conf by member name.
    /// </summary>
    public enum BackupType
    {
        Planar,
        Cycle
    }
}
