namespace Core.Adapters
{
    /// <summary>
    /// An adapter to a device bus. The files call no member through it.
    /// </summary>
    public interface IAdapter
    {
    }
}
