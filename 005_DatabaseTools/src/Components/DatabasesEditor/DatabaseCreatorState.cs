namespace DatabaseTools.Components.DatabasesEditor
{
    /// <summary>
    /// Tracks progress of database creation; Runing precedes Success or Error.
    /// </summary>
    internal enum DatabaseCreatorState
    {
        Runing,

        //завершено успешно
        Success,

        //ошибка в процессе 
        Error
    }
}
