namespace Core.Adapters
{
    /// <summary>
    /// An adapter's statistics. The files read no member through it.
    /// </summary>
    public interface IRetrieveStatus
    {
    }
}
