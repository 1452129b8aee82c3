using System;
using System.Collections.Generic;
using System.Linq;
using Core.Configuration;
using Core.Exceptions;
using DatabaseManager;
using FirebirdSql.Data.FirebirdClient;

namespace DatabaseSettings.Components.ConnectionEditor
{
    /// <summary>
    /// The connections of db.xml (DBManager's settings) for the editors: the main one and the extra ones.
    /// </summary>
    public class DataModel
    {
        public DataModel()
        {
            Connections = DBManager.Instance.Settings.Connections.Select((connection, index) => new ConnectionItem
            {
                Id = index,
                OrderBy = index,
                IsDefault = index == 0,
                IsActive = connection.IsActive,
                Name = connection.Name,
                ConnectionString = connection.ConnectionString
            }).ToList();
        }

        public string DataBasePath => DBManager.Instance.DataBasePath;

        /// <summary>
        /// The main connection changed.
        /// </summary>
        public event Action OnConfigurationConnectionStateChanged;

        public List<ConnectionItem> Connections { get; }

        /// <summary>
        /// Writes all connections to db.xml, the main one first.
        /// </summary>
        public void CommitAdditionalConnectionsList()
        {
            DBManager.Instance.Settings.Connections = Connections
                .OrderBy(item => !item.IsDefault)
                .ThenBy(item => item.OrderBy)
                .Select(item => new DbConnectionSettings { Name = item.Name, IsActive = item.IsActive, ConnectionString = item.ConnectionString })
                .ToList();
            DBManager.Instance.SaveDbConfiguration();
        }

        /// <summary>
        /// Makes connectionString the main connection, saves db.xml and reconnects.
        /// </summary>
        /// <exception cref="DatabaseConnectionException">The database does not answer; nothing is changed.</exception>
        public void ChangeConnection(string connectionString, string name, Action reConnect)
        {
            try
            {
                using (var connection = new FbConnection(connectionString))
                {
                    connection.Open();
                }
            }
            catch (Exception e)
            {
                throw new DatabaseConnectionException("Нет подключения к базе данных " + name, e);
            }

            ConnectionItem main = Connections.First(item => item.IsDefault);
            main.ConnectionString = connectionString;
            main.Name = name;
            CommitAdditionalConnectionsList();
            reConnect();
            OnConfigurationConnectionStateChanged?.Invoke();
        }
    }
}
