namespace ServerCore.Threads.Common
{
    /// <summary>
    /// A thread of the service as a step method of a command may take it: the interfaces derived
    /// from it (IAdministrator, IThreadSocket) say what the step may ask of the thread.
    /// </summary>
    public interface ICustomThread
    {
    }
}
