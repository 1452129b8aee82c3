namespace DatabaseTools.Components
{
    /// <summary>
    /// Firebird error codes (FbException.ErrorCode) that the detacher tells apart.
    /// </summary>
    internal enum DatabaseErrorCode
    {
        /// <summary>
        /// "Target shutdown mode is invalid": Firebird answers it both for shutting down a database that is
        /// already shut down and for bringing an online database online.
        /// </summary>
        DatabaseAlreadyShutdown = 335544835
    }
}
