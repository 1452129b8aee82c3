namespace DatabaseSettings.AdministratorEngine
{
    /// <summary>
    /// Commands for a program of the complex on a host.
    /// </summary>
    public enum CommandType
    {
        START
    }
}
