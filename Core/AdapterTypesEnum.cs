namespace Core
{
    /// <summary>
    /// Adapter kinds. The files name no values; Webi is the Ethernet/USB adapter that
    /// BaseComWebiAdapter drives, and its value is the type byte at adapter RAM offset 0.
    /// </summary>
    public enum AdapterTypesEnum
    {
        Unknown = 0,
        Webi = 0x57
    }
}
