/*
 * Holds one error flag that is set at construction and exposed read-only through Error.
 */
#region

using System.Diagnostics;
using System.Runtime.Serialization;

#endregion

namespace SockData
{
    [DataContract]
    public sealed class BackupResult
    {
        /// <summary>
        /// Serialization uses this field, not the getter-only property.
        /// </summary>
        [DataMember]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool error;

        public BackupResult(bool error)
        {
            this.error = error;
        }

        public bool Error
        {
            get { return error; }
        }
    }
}
