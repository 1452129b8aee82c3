using System.Threading;
using ServerCore.Threads.Common;

namespace BackupService.Threads
{
    /// <summary>
    /// A thread of the service: runs its commands, then its own work, until terminated.
    /// </summary>
    public abstract class ServiceThread : CustomThread
    {
        private readonly ManualResetEvent ready = new ManualResetEvent(false);
        private readonly int sleepInterval;

        protected ServiceThread(int sleepInterval)
        {
            this.sleepInterval = sleepInterval;
        }

        /// <summary>
        /// The thread starts in the base constructor: the derived one calls this when it is done.
        /// </summary>
        protected void Ready()
        {
            ready.Set();
        }

        protected abstract void Work();

        protected virtual void Stopped()
        {
        }

        protected override void Exec()
        {
            base.Exec();
            ready.WaitOne();
            while (!Terminated)
            {
                ExecuteCommands();
                Work();
                Thread.Sleep(sleepInterval);
            }
            Stopped();
        }
    }
}
