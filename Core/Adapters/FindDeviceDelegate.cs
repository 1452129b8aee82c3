namespace Core.Adapters
{
    /// <summary>
    /// Called for each device found by its service pin.
    /// </summary>
    public delegate void FindDeviceDelegate(string name, byte[] domain, byte[] neuronId);
}
