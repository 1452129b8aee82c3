/*
 * Sends each request to the backup maintenance service as a numbered ServiceMessage over a
 * MessageStream, then blocks the calling thread until the reading thread returns the answer with
 * the same Id. The pending table links the two threads. Call registers a TaskCompletionSource
 * under a new Id, ReadMessages completes it, and Call removes it whether the call succeeded, timed
 * out or failed. Messages with Id 0 are pushes: they are queued one after another on a task chain
 * and raised as events. When the read loop fails, OnLinkFault records the fault, fails every
 * waiting call and disposes the client unless OnLinkFaults returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Communication.Common.CommonBackup;
using Communication.Common.Helpers;
using ConfigurationBackup;
using log4net;
using Newtonsoft.Json.Linq;
using SockData;

namespace Communication.Common.ClientSide
{
    /// <summary>
    /// Client of the backup maintenance service. Calls wait for their answer; the service's pushes
    /// (ICallbacker) arrive as OnDataCallBack and OnRestoreFinished, in order, off the reading thread.
    /// </summary>
    public class BackupServiceClient : IBackupServiceAdministrator, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BackupServiceClient));
        /// <summary>
        /// How long Call waits for its answer before throwing TimeoutException; an answer that
        /// arrives later finds no entry in pending and is dropped.
        /// </summary>
        private static readonly TimeSpan callTimeout = TimeSpan.FromSeconds(30);

        private readonly MessageStream stream;
        /// <summary>
        /// Waiting calls keyed by message Id; its lock also guards linkFault and lastId.
        /// </summary>
        private readonly Dictionary<int, TaskCompletionSource<ServiceMessage>> pending = new Dictionary<int, TaskCompletionSource<ServiceMessage>>();
        private readonly Thread readThread;
        /// <summary>
        /// Tail of the push chain. Each push is appended with ContinueWith, so handlers run one at
        /// a time in arrival order; it starts as a finished task so the first push runs at once.
        /// </summary>
        private Task callbacks = Task.FromResult(0);
        /// <summary>
        /// Once the read loop has failed, every new Call throws IOException with this as its inner
        /// exception.
        /// </summary>
        private Exception linkFault;
        /// <summary>
        /// Pre-increment makes the first call's Id 1, which keeps 0 free for pushes.
        /// </summary>
        private int lastId;
        /// <summary>
        /// Volatile because Dispose sets it on one thread while the reading thread polls it.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// url is "grpc://host:port" as 005 builds it. The link is a plain TCP connection to that
        /// port and never redirects, so allowRedirection changes nothing.
        /// </summary>
        public BackupServiceClient(string url, bool allowRedirection = false)
        {
            var uri = new Uri(url);
            log.DebugFormat("Подключение к службе обслуживания {0}:{1}", uri.Host, uri.Port);
            stream = new MessageStream(new TcpClient(uri.Host, uri.Port));
            // A background thread, so it does not keep the process alive; it blocks in stream.Read
            // and ends when the stream closes.
            readThread = new Thread(ReadMessages) { IsBackground = true, Name = "BackupServiceClient" };
            readThread.Start();
        }

        /// <summary>
        /// Asked when the link breaks; true lets the client close itself.
        /// </summary>
        public Func<Exception, bool> OnLinkFaults { get; set; }

        /// <summary>
        /// Told of failures outside a call, such as a push that could not be handled.
        /// </summary>
        public Action<Exception> OnError { get; set; }

        public event EventHandler<ConfigurationChangedEventArgs> OnDataCallBack;

        public event EventHandler<BackupResult> OnRestoreFinished;

        public Configuration GetConfiguration(string password)
        {
            return Call<Configuration>(nameof(GetConfiguration), password);
        }

        public void ForceBackup(string backupName)
        {
            Call<object>(nameof(ForceBackup), backupName);
        }

        public bool IsPasswordProtected()
        {
            return Call<bool>(nameof(IsPasswordProtected));
        }

        public List<Backupdata> GetBackupList(string path)
        {
            return Call<List<Backupdata>>(nameof(GetBackupList), path);
        }

        public void SetNewConfiguration(Configuration config)
        {
            Call<object>(nameof(SetNewConfiguration), config);
        }

        public void RestoreBackup(RestoreOrder restoreOrder)
        {
            Call<object>(nameof(RestoreBackup), restoreOrder);
        }

        public void Touch()
        {
            Call<object>(nameof(Touch));
        }

        private T Call<T>(string method, params object[] args)
        {
            var answer = new TaskCompletionSource<ServiceMessage>();
            // Arguments become JTokens through the shared serializer, so Configuration and
            // BackupPlan values pass through their converters.
            var message = new ServiceMessage { Method = method, Args = args.Select(MessageStream.ToToken).ToArray() };
            lock (pending)
            {
                // A disposed or broken link fails at once instead of waiting out the timeout.
                if (linkFault != null || disposed)
                {
                    throw new IOException("Нет связи со службой обслуживания", linkFault);
                }
                // Example: two threads calling at the same moment get Ids 1 and 2, and each waits
                // only for the answer carrying its own Id.
                message.Id = ++lastId;
                pending.Add(message.Id, answer);
            }

            try
            {
                // The entry is registered before writing, so even a fast answer finds it.
                stream.Write(message);
                // Wait throws AggregateException when OnLinkFault has set an exception on the
                // answer; the catch below turns it into IOException.
                if (!answer.Task.Wait(callTimeout))
                {
                    throw new TimeoutException("Служба обслуживания не ответила на " + method);
                }
            }
            catch (AggregateException ex)
            {
                throw new IOException("Нет связи со службой обслуживания", ex.InnerException);
            }
            finally
            {
                // Runs on every path, so a timed-out or failed call leaves no entry behind.
                lock (pending)
                {
                    pending.Remove(message.Id);
                }
            }

            // The task has completed successfully by this point, so Result does not block.
            var result = answer.Task.Result;
            if (result.Error != null)
            {
                throw new InvalidOperationException(result.Error);
            }
            // Calls that return nothing pass object and discard the converted result.
            return (T)MessageStream.FromToken(result.Result, typeof(T));
        }

        private void ReadMessages()
        {
            try
            {
                while (!disposed)
                {
                    var message = stream.Read();
                    // Id 0 marks a push from the service rather than an answer.
                    if (message.Id == 0)
                    {
                        // Appending to the chain keeps the read loop from waiting on event
                        // handlers.
                        callbacks = callbacks.ContinueWith(task => OnCallback(message));
                        continue;
                    }
                    lock (pending)
                    {
                        // No entry means the call has already timed out or failed, so the answer
                        // is dropped.
                        if (pending.TryGetValue(message.Id, out var answer))
                        {
                            answer.TrySetResult(message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After Dispose the closed stream makes Read throw; this is expected and is not
                // reported as a link fault.
                if (!disposed)
                {
                    OnLinkFault(ex);
                }
            }
        }

        private void OnLinkFault(Exception ex)
        {
            log.Error("Разрыв связи со службой обслуживания", ex);
            lock (pending)
            {
                // Recorded under the lock before the waiting calls are failed, so no new call can
                // register in between and wait for an answer that will never come.
                linkFault = ex;
                foreach (var answer in pending.Values)
                {
                    answer.TrySetException(ex);
                }
            }
            // If no handler is set, the client disposes itself.
            if (OnLinkFaults?.Invoke(ex) ?? true)
            {
                Dispose();
            }
        }

        private void OnCallback(ServiceMessage message)
        {
            try
            {
                // Only DataCallBack and RestoreFinished are known. Any other method, or an
                // argument that fails to convert, lands in the catch and goes to OnError without
                // breaking the push chain.
                switch (message.Method)
                {
                    case nameof(ICallbacker.DataCallBack):
                        var config = (Configuration)MessageStream.FromToken(message.Args[0], typeof(Configuration));
                        OnDataCallBack?.Invoke(this, new ConfigurationChangedEventArgs(config));
                        break;
                    case nameof(ICallbacker.RestoreFinished):
                        OnRestoreFinished?.Invoke(this, (BackupResult)MessageStream.FromToken(message.Args[0], typeof(BackupResult)));
                        break;
                    default:
                        throw new InvalidDataException("Неизвестное сообщение службы: " + message.Method);
                }
            }
            catch (Exception ex)
            {
                log.Error("Ошибка обработки сообщения службы " + message.Method, ex);
                OnError?.Invoke(ex);
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            // Set before the stream closes, so the reading thread treats the resulting read
            // failure as shutdown.
            disposed = true;
            stream.Dispose();
        }
    }
}
