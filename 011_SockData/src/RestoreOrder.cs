/*
 * Describes one restore request: the BackupPlan and backup path to restore from, plus serializable
 * option flags and a page size. The constructor sets only the plan and path, so the rest are
 * assigned afterwards.
 */
#region

using System.Runtime.Serialization;
using ConfigurationBackup.CommonBackup;

#endregion

namespace SockData
{
    [DataContract]
    public sealed class RestoreOrder
    {
        public RestoreOrder(BackupPlan plan, string backupPath)
        {
            Plan = plan;
            BackupPath = backupPath;
        }


        [DataMember]
        public BackupPlan Plan { get; set; }

        [DataMember]
        public string BackupPath { get; set; }

        [DataMember]
        public bool Verbose { get; set; }

        /// <summary>
        /// Stays at zero unless assigned, because the constructor does not set it.
        /// </summary>
        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public bool DeactivateIndexes { get; set; }

        [DataMember]
        public bool IndividualCommit { get; set; }

        [DataMember]
        public bool NoShadow { get; set; }

        [DataMember]
        public bool NoValidity { get; set; }

        [DataMember]
        public bool UseAllSpace { get; set; }

        [DataMember]
        public bool Replace { get; set; }

        [DataMember]
        public bool NeedLog { get; set; }
    }
}
