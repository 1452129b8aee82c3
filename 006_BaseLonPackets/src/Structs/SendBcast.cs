/*
 * Builds the 5-byte broadcast record. Each field is masked to its bit width, and Type and Subnet
 * keep their low byte. For example, Domain 1 and Backlog 15 give byte 1 = 0x8F; Rpt_timer 2 and
 * Retry 3 give 0x23.
 */
namespace BaseLonPackets.Structs
{
    /// <summary>
    /// Broadcast entry: type; domain(1) rsvd(1) backlog(6); rpt_timer(4) retry(4); rsvd(4)
    /// tx_timer(4); subnet.
    /// </summary>
    public class SendBcast : DataMap
    {
        public int Type { get; set; }
        public int Domain { get; set; }
        public int Rsvd0 { get; set; }
        public int Backlog { get; set; }
        public int Rpt_timer { get; set; }
        public int Retry { get; set; }
        public int Rsvd1 { get; set; }
        public int Tx_timer { get; set; }
        public int Subnet { get; set; }

        public override byte[] GetMap()
        {
            return new[]
            {
                (byte)Type,
                (byte)(((Domain & 1) << 7) | ((Rsvd0 & 1) << 6) | (Backlog & 0x3F)),
                Pack(Rpt_timer, 4, Retry),
                Pack(Rsvd1, 4, Tx_timer),
                (byte)Subnet
            };
        }
    }
}
