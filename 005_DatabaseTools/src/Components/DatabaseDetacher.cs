/*
 * Runs Firebird service operations on the database named by a BackupPlan: counting its
 * connections, forcing it offline and bringing it back online. Each operation builds a service
 * connection string from the plan's credentials, server and path, and turns failures into the
 * nested exception types declared here. ShutDowner wraps one offline period as a disposable scope:
 * its constructor forces the shutdown and Dispose brings the database back online, but only when
 * needShutdown was true. Callers get it through ShutDown, which hides any constructor failure
 * behind CannotShutdownDatabase.
 */
using System;
using System.Reflection;
using ConfigurationBackup.CommonBackup;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;

namespace DatabaseTools.Components
{
    internal sealed class DatabaseDetacher
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Supplies the username, password, server and path for every connection string built here.
        /// </summary>
        private readonly BackupPlan _plan;

        internal sealed class CannotReturnConnectionsCount : Exception
        {
            public CannotReturnConnectionsCount() { }
        }

        internal sealed class CannotShutdownDatabase : Exception
        {
            public CannotShutdownDatabase() { }
        }

        /// <summary>
        /// AlreadyOnline is set only by the two-argument constructor; the one-argument form leaves
        /// it false.
        /// </summary>
        internal sealed class CannonOnlineDatabase : Exception
        {
            public bool AlreadyOnline { get; set; }

            public CannonOnlineDatabase(Exception Inner, bool alreadyOnline)
                : base("CannonOnlineDatabase", Inner)
            {
                this.AlreadyOnline = alreadyOnline;
            }

            public CannonOnlineDatabase(Exception Inner): base("CannonOnlineDatabase", Inner) { }
        }

        /// <summary>
        /// AlreadyShutdown lets a caller tell a database that was already offline apart from a
        /// shutdown that failed.
        /// </summary>
        internal sealed class CannonShutDownDatabase : Exception
        {
            public bool AlreadyShutdown { get; set; }

            public CannonShutDownDatabase(Exception Inner, bool alreadyShutdown)
                : base("CannonShutDownDatabase", Inner)
            {
                this.AlreadyShutdown = alreadyShutdown;
            }

            public CannonShutDownDatabase(Exception Inner) : base("CannonShutDownDatabase", Inner) { }
        }

        /// <summary>
        /// Builds the service connection string from the plan. With includeDatabase true, Database
        /// is "server:path": server "db1" with path "C:\data\main.fdb" gives
        /// "db1:C:\data\main.fdb". Each call in this class passes true.
        /// </summary>
        private string BuildServicesConnectionString(bool includeDatabase)
        {
            var builder = new FbConnectionStringBuilder();
            builder.UserID = this._plan.Username;
            builder.Password = this._plan.Password;

            if (includeDatabase)
            {
                builder.Database = string.Format("{0}:{1}", this._plan.DatabaseServer, this._plan.DatabasePath);
            }

            builder.ServerType = FbServerType.Default;

            return builder.ToString();
        }



        public DatabaseDetacher(BackupPlan Plan)
        {
            this._plan = Plan;
        }

        /// <summary>
        /// Reads ConnectionCount from the services API. Any failure is logged with its detail and
        /// replaced by CannotReturnConnectionsCount, which carries no inner exception.
        /// </summary>
        public int GetConnectionsCount()
        {
            try
            {
                var backupCon = new FbServerProperties {ConnectionString = this.BuildServicesConnectionString(true)};
                var info = backupCon.GetDatabasesInfo();
                return info.ConnectionCount;
            }
            catch(Exception e)
            {
                log.Error("", e);
                throw new CannotReturnConnectionsCount();
            }
        }

        /// <summary>
        /// Forced mode with a zero timeout asks for an immediate shutdown. A Firebird error whose
        /// code equals DatabaseAlreadyShutdown is reported with AlreadyShutdown set to true. Every
        /// other failure is wrapped without that flag.
        /// </summary>
        public void ForceShutdownDatabase()
        {
            var backupCon = new FbConfiguration { ConnectionString = this.BuildServicesConnectionString(true) };
            var config = backupCon;
            try
            {
                config.DatabaseShutdown(FbShutdownMode.Forced, 0);
            }
            catch (FbException e)
            {
                if (e.ErrorCode == (int)DatabaseErrorCode.DatabaseAlreadyShutdown)
                {
                    throw new CannonShutDownDatabase(e, true);
                }
                else
                {
                    throw new CannonShutDownDatabase(e);
                }
            }
            catch(Exception e)
            {
                throw new CannonShutDownDatabase(e);
            }
        }

        /// <summary>
        /// A Firebird error whose code equals DatabaseAlreadyShutdown produces CannonOnlineDatabase
        /// with AlreadyOnline set to true. Every other failure is wrapped with the flag left false.
        /// </summary>
        public void BringOnlineDatabase()
        {
            var backupCon = new FbConfiguration { ConnectionString = this.BuildServicesConnectionString(true) };
            var config = backupCon;
            try
            {
                config.DatabaseOnline();
            }
            catch (FbException e)
            {
                if (e.ErrorCode == (int)DatabaseErrorCode.DatabaseAlreadyShutdown)
                {
                    throw new CannonOnlineDatabase(e, true);
                }
                else
                {
                    throw new CannonOnlineDatabase(e);
                }
            }
            catch (Exception e)
            {
                throw new CannonOnlineDatabase(e);
            }
        }

        /// <summary>
        /// Any exception from the ShutDowner constructor is logged and replaced by
        /// CannotShutdownDatabase. A caller therefore never sees the inner CannonShutDownDatabase
        /// or its AlreadyShutdown flag.
        /// </summary>
        public ShutDowner ShutDown(bool needShutdown)
        {
            ShutDowner dw;
            try
            {
                dw = new ShutDowner(this, needShutdown);
            }
            catch (Exception e)
            {
                log.Error("", e);
                throw new CannotShutdownDatabase();
            }

            return dw;
        }

        internal class ShutDowner : IDisposable
        {
            /// <summary>
            /// Gets its connection string only when a shutdown is requested; Dispose uses it under
            /// the same condition.
            /// </summary>
            private readonly FbConfiguration con = new FbConfiguration();

            public bool NeedShutdown { get; set; }

            /// <summary>
            /// An error with the DatabaseAlreadyShutdown code is swallowed here, so the scope is
            /// still built and Dispose will still try to bring the database online.
            /// </summary>
            public ShutDowner(DatabaseDetacher Deatcher, bool needShutdown)
            {
                this.NeedShutdown = needShutdown;

                try
                {
                    if (this.NeedShutdown)
                    {
                        this.con.ConnectionString = Deatcher.BuildServicesConnectionString(true);
                        this.con.DatabaseShutdown(FbShutdownMode.Forced, 0);
                    }
                }
                catch (FbException e)
                {
                    if (e.ErrorCode != (int)DatabaseErrorCode.DatabaseAlreadyShutdown)
                    {
                        throw new CannonShutDownDatabase(e);
                    }
                }
                catch (Exception e)
                {
                    throw new CannonShutDownDatabase(e);
                }
            }

            /// <summary>
            /// Brings the database online only if this scope was created with NeedShutdown true. An
            /// error with the DatabaseAlreadyShutdown code is ignored, and anything else is thrown
            /// as CannonOnlineDatabase out of Dispose.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (this.NeedShutdown)
                    {
                        this.con.DatabaseOnline();
                    }
                }
                catch (FbException e)
                {
                    if (e.ErrorCode != (int)DatabaseErrorCode.DatabaseAlreadyShutdown)
                    {
                        throw new CannonOnlineDatabase(e);
                    }
                }
                catch (Exception e)
                {
                    throw new CannonOnlineDatabase(e);
                }

            }
        }
    }
}
