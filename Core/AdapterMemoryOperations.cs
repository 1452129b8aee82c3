namespace Core
{
    /// <summary>
    /// The memory an adapter operation reads or writes: the device's main or RF processor memory,
    /// the adapter's own RAM, or the main MCU.
    /// </summary>
    public enum AdapterMemoryOperations
    {
        MainIntRAM,
        MainIntROM,
        MainExtRAM,
        MainExtROM,
        RfIntRAM,
        RfIntROM,
        RfExtRAM,
        RfExtROM,
        AdapterRAM,
        MainMCU
    }
}
