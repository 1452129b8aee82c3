namespace Agent.Core.Data
{
    /// <summary>
    /// The agent's record of a segment event.
    /// </summary>
    public class EntityEvent
    {
        public int EventType { get; set; }

        /// <summary>
        /// 1 for a restore event, 0 otherwise.
        /// </summary>
        public int EventFlag { get; set; }

        /// <summary>
        /// Unix time of the event, in seconds.
        /// </summary>
        public int EventTime { get; set; }

        public string ControllerUid { get; set; }

        public int PartitionNumber { get; set; }

        public int DeviceID { get; set; }

        public int User { get; set; }

        public int DevType { get; set; }

        public int DevSubType { get; set; }
    }
}
