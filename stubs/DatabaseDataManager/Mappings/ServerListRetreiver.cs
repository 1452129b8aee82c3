// Stand-in for the engine platform's database data manager (DatabaseDataManager.Mappings): the alarm server's
// address as the database records it (the host and port of the program Integral in INT_APPRELATION/INT_HOST).
using System;
using System.Linq;
using Core.Common;
using DatabaseManager;
using DatabaseMappings.AppRelations;

namespace DatabaseDataManager.Mappings
{
    /// <summary>
    /// Адрес сервера системы.
    /// </summary>
    public class IntegralServerData
    {
        public string ServerAddress { get; set; }

        public int ServerPort { get; set; }
    }

    public static class ServerListRetreiver
    {
        /// <summary>
        /// В базе данных не записан сервер системы.
        /// </summary>
        public class IntegralServerNotFoundException : Exception
        {
            public IntegralServerNotFoundException()
                : base("В базе данных не записан сервер системы")
            {
            }
        }

        /// <exception cref="IntegralServerNotFoundException">Сервер не записан.</exception>
        public static IntegralServerData GetIntegralServerLocation()
        {
            using (var session = DBManager.Instance.GetSessionWithTransaction(DBManager.SessionType.NHibernateSession))
            {
                var relation = session.GetAllRow<AppRelation>("from AppRelation").FirstOrDefault(r => r.AppID == (int)ApplicationType.Integral);
                var host = relation == null ? null : session.GetAllRow<Host>("from Host").FirstOrDefault(h => h.ID == relation.HostID);
                if (host == null)
                {
                    throw new IntegralServerNotFoundException();
                }

                return new IntegralServerData { ServerAddress = host.HostName, ServerPort = relation.Port };
            }
        }
    }
}
