namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// An object whose backup folder BackupDirConverter edits; the folder browser is offered only
    /// when HostName is this machine.
    /// </summary>
    public interface IBackupDirEditor
    {
        string BackupDir { get; set; }

        string HostName { get; set; }
    }
}
