/*
 * Process-wide singleton that holds one server callback behind a lock. Registering a new callback
 * disposes the previous one before replacing it, and readers get whichever callback is current
 * when they ask.
 */
namespace ServerCore
{
    public sealed class BackupServerManager
    {
        private static readonly BackupServerManager instance = new BackupServerManager();
        private SockData.ICallbacker serverCallback;
        public static BackupServerManager Instance => instance;
        private readonly object lockServerCallback = new object();

        private BackupServerManager()
        {
        }

        public SockData.ICallbacker GetServerCallback()
        {
            lock (lockServerCallback)
            {
                return serverCallback;
            }
        }

        public void RegisterServerCallback(SockData.ICallbacker callback)
        {
            lock (lockServerCallback)
            {
                ((System.IDisposable)serverCallback)?.Dispose();
                // Disposal and replacement happen under the same lock, so GetServerCallback cannot
                // fetch the old callback partway through the swap.
                serverCallback = callback;
            }
        }
    }
}
