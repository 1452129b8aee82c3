// Stand-in for the engine platform's database data model (DatabaseDataManager.Model.DatabaseDataModel): the
// data model whose project "database" is kept in the program's database (DatabaseManager.DBManager), as the
// text of a project file in the row NAME = 'project' of INT_CONFIGURATION_ELEMENT.
using CommonARM.SWExchange;
using Core.Common;
using DataManager;
using DatabaseManager;
using FirebirdSql.Data.FirebirdClient;

namespace DatabaseDataManager.Model
{
    /// <summary>
    /// Модель данных, хранящая проект в базе данных.
    /// </summary>
    public class DatabaseDataModel : DataModel, IArmDataModel
    {
        private const string databaseProject = "database";
        private const string projectElement = "project";

        /// <summary>
        /// Версия модели базы данных, с которой работает программа.
        /// </summary>
        private const int modelVersion = 35;

        private ConfigChangeSynchronizer configChangeSynchronizer;

        /// <summary>
        /// Программа работает с базой данных не ниже своей версии модели.
        /// </summary>
        public bool CanStart(ApplicationType applicationType)
        {
            return DataBaseUtils.GetValidBD(modelVersion);
        }

        public void SetConfigChangeSynchronizer(ConfigChangeSynchronizer synchronizer)
        {
            configChangeSynchronizer = synchronizer;
        }

        protected override string ReadProject(string project)
        {
            if (project != databaseProject)
            {
                return base.ReadProject(project);
            }

            using (var connection = new FbConnection(DBManager.Instance.ConnectionString))
            using (var command = new FbCommand("select DATA from INT_CONFIGURATION_ELEMENT where NAME = @name", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", projectElement);
                return (string)command.ExecuteScalar() ?? throw new DatabaseException("В базе данных нет проекта", null);
            }
        }

        protected override void WriteProject(string project, string text)
        {
            if (project != databaseProject)
            {
                base.WriteProject(project, text);
                return;
            }

            using (var connection = new FbConnection(DBManager.Instance.ConnectionString))
            using (var command = new FbCommand("update or insert into INT_CONFIGURATION_ELEMENT (NAME, DATA) values (@name, @data) matching (NAME)", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", projectElement);
                command.Parameters.AddWithValue("@data", text);
                command.ExecuteNonQuery();
            }
        }
    }
}
