namespace Core.Commands.Adapters
{
    /// <summary>
    /// A command that expects a reply and tells its own reply from others.
    /// </summary>
    public interface IRequest
    {
        bool IsReply(byte[] reply);
    }
}
