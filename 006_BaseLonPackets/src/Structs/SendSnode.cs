/*
 * Builds the 5-byte subnet/node record with Pack, and Type and Subnet go out as their low byte.
 * For example, Domain 1 with Node 10 gives 0x8A, and Rsvd0 0 with Tx_timer 5 gives 0x05.
 */
namespace BaseLonPackets.Structs
{
    /// <summary>
    /// Subnet/node entry (type 0 = unassigned): type; domain(1) node(7); rpt_timer(4) retry(4);
    /// rsvd(4) tx_timer(4); subnet.
    /// </summary>
    public class SendSnode : DataMap
    {
        public int Type { get; set; }
        public int Domain { get; set; }
        public int Node { get; set; }
        public int Rpt_timer { get; set; }
        public int Retry { get; set; }
        public int Rsvd0 { get; set; }
        public int Tx_timer { get; set; }
        public int Subnet { get; set; }

        public override byte[] GetMap()
        {
            return new[]
            {
                (byte)Type,
                Pack(Domain, 1, Node),
                Pack(Rpt_timer, 4, Retry),
                Pack(Rsvd0, 4, Tx_timer),
                (byte)Subnet
            };
        }
    }
}
