// Stand-in for the engine platform's configuration tree: a device with a unique number (namespace Core).
namespace Core
{
    /// <summary>
    /// Устройство с уникальным номером.
    /// </summary>
    public interface IUniqueDevice
    {
        string GetUID();
    }
}
