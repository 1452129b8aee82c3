namespace DatabaseSettings.Components.ConnectionEditor
{
    /// <summary>
    /// A database connection of db.xml as the editors show it; the default one is the main connection.
    /// </summary>
    public class ConnectionItem
    {
        public int Id { get; set; }

        public int OrderBy { get; set; }

        public bool IsActive { get; set; }

        public bool IsDefault { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// FirebirdClient connection string.
        /// </summary>
        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// Buttons of the connection editor.
    /// </summary>
    public enum ButtonTypes
    {
        OkCancel,

        /// <summary>
        /// Also "make main", for an extra connection.
        /// </summary>
        OkSetDefCancel
    }
}
