namespace BaseLonPackets.Structs
{
    /// <summary>
    /// An entry of a device's address table.
    /// </summary>
    public abstract class DataMapTable
    {
    }
}
