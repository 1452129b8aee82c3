namespace ConfigurationBackup.CommonBackup
{
    /// <summary>
    /// A backup plan of the backup maintenance service.
    /// </summary>
    public interface IBackup
    {
    }
}
