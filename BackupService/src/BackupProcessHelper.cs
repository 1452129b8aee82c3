/*
 * Turns a client's RestoreOrder into gbak restore flags, runs the restore through
 * DatabaseValidator and reports the outcome to the client's callbacker. The factory holds one
 * validator and hands it to every helper it creates.
 */
using CommonARM.DatabaseChecker;
using FirebirdSql.Data.Services;
using ServerCore.BackupCore;
using SockData;

namespace BackupService
{
    public class BackupProcessHelperFactory : IBackupProcessHelperFactory
    {
        private readonly DatabaseValidator validator;

        public BackupProcessHelperFactory(DatabaseValidator validator)
        {
            this.validator = validator;
        }

        /// <summary>
        /// Each order gets its own helper carrying the callbacker of the client that asked, so the
        /// result goes back to that client.
        /// </summary>
        public IBackupProcessHelper CreateBackupProcessHelper(RestoreOrder order, ICallbacker cb)
        {
            return new BackupProcessHelper(order, cb, validator);
        }
    }

    /// <summary>
    /// Restores the order's backup into its plan's database with the order's gbak options, then
    /// tells the client through RestoreFinished.
    /// </summary>
    public class BackupProcessHelper : IBackupProcessHelper
    {
        private readonly RestoreOrder order;
        private readonly ICallbacker callbacker;
        private readonly DatabaseValidator validator;

        public BackupProcessHelper(RestoreOrder order, ICallbacker callbacker, DatabaseValidator validator)
        {
            this.order = order;
            this.callbacker = callbacker;
            this.validator = validator;
        }

        public void Run()
        {
            // Replace or Create is the base mode; each switch set on the order is OR-ed in. For
            // example, Replace with DeactivateIndexes and NoShadow gives Replace |
            // DeactivateIndexes | NoShadow.
            var options = order.Replace ? FbRestoreFlags.Replace : FbRestoreFlags.Create;
            if (order.DeactivateIndexes) { options |= FbRestoreFlags.DeactivateIndexes; }
            if (order.IndividualCommit) { options |= FbRestoreFlags.IndividualCommit; }
            if (order.NoShadow) { options |= FbRestoreFlags.NoShadow; }
            if (order.NoValidity) { options |= FbRestoreFlags.NoValidity; }
            if (order.UseAllSpace) { options |= FbRestoreFlags.UseAllSpace; }
            // When a log is wanted, it goes next to the backup: a BackupPath of base.FBK gives
            // base.FBK.log; otherwise the validator gets null.
            var logFile = order.NeedLog ? order.BackupPath + ".log" : null;

            var ok = validator.Restore(order.Plan, order.BackupPath, options, order.PageSize, order.Verbose, logFile, null);
            // The result is built from the negated success flag; a null callbacker skips the
            // report.
            callbacker?.RestoreFinished(new BackupResult(!ok));
        }
    }
}
