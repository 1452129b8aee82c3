/*
 * Builds the 5-byte group record with Pack, putting the first field of each pair in the top bits.
 * Type 1 with GrSize 5 gives 0x85. A GrSize of 200 keeps only its low 7 bits, 0x48, and Group goes
 * out last as its low byte.
 */
namespace BaseLonPackets.Structs
{
    /// <summary>
    /// Group entry: type(1) size(7); domain(1) member(7); rpt_timer(4) retry(4); rcv_timer(4)
    /// tx_timer(4); group.
    /// </summary>
    public class SendGroup : DataMap
    {
        public int Type { get; set; }
        public int GrSize { get; set; }
        public int Domain { get; set; }
        public int Member { get; set; }
        public int Group { get; set; }
        public int Retry { get; set; }
        public int Rpt_timer { get; set; }
        public int Rcv_timer { get; set; }
        public int Tx_timer { get; set; }

        public override byte[] GetMap()
        {
            return new[]
            {
                Pack(Type, 1, GrSize),
                Pack(Domain, 1, Member),
                Pack(Rpt_timer, 4, Retry),
                Pack(Rcv_timer, 4, Tx_timer),
                (byte)Group
            };
        }
    }
}
