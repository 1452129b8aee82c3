/*
 * Wraps a client's MessageStream so that service callbacks reach it as unsolicited ServiceMessages
 * carrying the method name and one serialized argument. Write errors are logged, not thrown, so
 * the thread raising a callback is not broken by a client that has gone.
 */
using System;
using Communication.Common;
using Communication.Common.Helpers;
using ConfigurationBackup;
using log4net;
using SockData;

namespace BackupService
{
    /// <summary>
    /// Pushes the service's callbacks to one client. Once disposed (another client registered),
    /// it pushes nothing more.
    /// </summary>
    public sealed class ClientCallbacker : ICallbacker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ClientCallbacker));

        private readonly MessageStream stream;
        /// <summary>
        /// This is volatile because Dispose and Push can run on different threads.
        /// </summary>
        private volatile bool disposed;

        public ClientCallbacker(MessageStream stream)
        {
            this.stream = stream;
        }

        public void DataCallBack(Configuration config)
        {
            Push(nameof(DataCallBack), config);
        }

        public void RestoreFinished(BackupResult result)
        {
            Push(nameof(RestoreFinished), result);
        }

        private void Push(string method, object value)
        {
            // After Dispose, pushes are dropped without touching the stream.
            if (disposed)
            {
                return;
            }
            try
            {
                stream.Write(new ServiceMessage { Method = method, Args = new[] { MessageStream.ToToken(value) } });
            }
            catch (Exception ex)
            {
                log.Error("Не удалось передать клиенту " + method, ex);
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
