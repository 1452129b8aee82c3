/*
 * Keeps a lock-guarded table of pending callback expectations keyed by command token, and runs a
 * background task that removes entries reporting themselves old about every 200 ms. Callers
 * register an expectation for a command and later capture it by token, which removes it so each
 * entry is handed out once. Dispose stops the sweeper before releasing its wait handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.SApi;
using Core.SApi.Threading;

namespace SignalRWindowsService.Common
{
    public class CommandCallbackAcceptor : IDisposable
    {
        /// <summary>
        /// Milliseconds the sweeper waits between passes, and the longest Dispose waits for the
        /// sweeper to finish.
        /// </summary>
        private const int checkTime = 200;
        private readonly object syncObject;
        private readonly Task oldItemChecker;
        private readonly Dictionary<Guid, CallbackExpectator> callbackExpectators;

        private CancellationTokenSource cancelTokenSource;
        private ManualResetEvent mre;
        private volatile bool disposed;

        public CommandCallbackAcceptor()
        {
            syncObject = new object();
            mre = new ManualResetEvent(false);
            callbackExpectators = new Dictionary<Guid, CallbackExpectator>();
            cancelTokenSource = new CancellationTokenSource();

            // The sweeper calls ClearOld, then waits up to checkTime on mre. It stops once
            // disposed is set, cancellation is requested or the wait handle is no longer usable.
            oldItemChecker = Task.Factory.StartNew(() =>
            {
                while (!disposed && !cancelTokenSource.Return(c => c.IsCancellationRequested, true))
                {
                    ClearOld();

                    if (mre.IsInvalidOrClosed())
                    {
                        break;
                    }
                    mre.WaitOne(checkTime);

                }
                return;
            }, cancelTokenSource.Token);
        }
        
        
        /// <summary>
        /// An empty token is ignored, and registering an existing token replaces its entry.
        /// lifeTime defaults to 30 * 60 * 1000 = 1,800,000 and is passed on to CallbackExpectator.
        /// </summary>
        public void RegisterCallbackExpectator(Guid commandToken, string connectionId, string clientCallbackMethodName, int lifeTime = 30 * 60 * 1000)
        {
            if (commandToken == Guid.Empty)
            {
                return;
            }

            lock (syncObject)
            {
                callbackExpectators[commandToken] = new CallbackExpectator(commandToken, connectionId, clientCallbackMethodName, lifeTime);
            }
        }

        public void Clear()
        {
            lock (syncObject)
            {
                callbackExpectators.Clear();
            }
        }

        public void ClearOld()
        {
            lock (syncObject)
            {
                // ToArray copies the matching tokens first, because removing from the dictionary
                // while enumerating its values would throw.
                foreach (var token in callbackExpectators.Values.Where(c => c.IsOld).Select(c => c.CommandToken).ToArray())
                {
                    callbackExpectators.Remove(token);
                }
            }
        }

        /// <summary>
        /// Returns the entry and removes it, so a second capture of the same token returns null.
        /// </summary>
        internal CallbackExpectator CaptureCallbackExpectator(Guid commandToken)
        {
            lock (syncObject)
            {
                CallbackExpectator expectator;
                if (callbackExpectators.TryGetValue(commandToken, out expectator) && expectator != null)
                {
                    callbackExpectators.Remove(expectator.CommandToken);
                }
                return expectator;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // disposed is set before cancelling so the sweeper loop exits at its next check, and
            // mre is disposed only after waiting for the task.
            if (disposing && !disposed)
            {
                disposed = true;
                cancelTokenSource.Cancel();
                oldItemChecker.Wait(checkTime);
                mre.Dispose();
                cancelTokenSource.SafeDispose();
                cancelTokenSource = null;
            }
        }

        /// <summary>
        /// Passes false, so Dispose(bool) skips all cleanup when called from here.
        /// </summary>
        ~CommandCallbackAcceptor()
        {
            Dispose(false);
        }
    }
}
