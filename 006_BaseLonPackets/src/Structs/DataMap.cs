namespace BaseLonPackets.Structs
{
    /// <summary>
    /// An address table entry as the 5 bytes of the LonTalk address table record, bit fields
    /// packed from the most significant bit down.
    /// </summary>
    public abstract class DataMap : DataMapTable
    {
        public abstract byte[] GetMap();

        protected static byte Pack(int high, int highBits, int low)
        {
            var lowBits = 8 - highBits;
            return (byte)(((high & ((1 << highBits) - 1)) << lowBits) | (low & ((1 << lowBits) - 1)));
        }
    }
}
