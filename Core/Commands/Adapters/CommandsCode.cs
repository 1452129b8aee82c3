namespace Core.Commands.Adapters
{
    /// <summary>
    /// Device command codes the adapters treat specially: they are sent once, without retries.
    /// The values are the LON message codes (BaseLonPackets MessageCode): Reset 8 and the network
    /// variable poll 0x73.
    /// </summary>
    public enum CommandsCode : byte
    {
        Reset = 8,
        Poll = 0x73
    }
}
