/*
 * Supervisor thread that keeps a registry of worker threads keyed by their contexts and relays
 * commands between them. Each pass calls ExecuteCommands, then, under LockThreadsList, drains
 * every registered thread's outgoing queue and hands each InProgress command to the incoming queue
 * of the thread whose context equals the command's NeedContext. A switch-off request from a
 * SuspendOnSwitchOffThread pauses routing while the administrator's own switch-off flag stays set.
 * When the loop ends, or on Dispose, every registered thread is flagged to terminate.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ServerCore.Commands.Common;
using ServerCore.Threads.Common;
using log4net;

namespace ServerCore.Threads.Admin
{
    public class ThreadAdministrator : CustomThread, IAdministrator
    {
        /// <summary>
        /// Pause in milliseconds after each routing pass.
        /// </summary>
        private const int sleepInterval = 200;
        /// <summary>
        /// Longer pause in milliseconds used during switch-off, when no routing happens.
        /// </summary>
        private const int sleepLongInterval = 1000;

        protected readonly object LockThreadsList = new object();
        /// <summary>
        /// Keys compare by ContextName, so two distinct context objects with the same name share
        /// one entry.
        /// </summary>
        protected readonly Dictionary<CustomContext, CustomThread> Threads = new Dictionary<CustomContext, CustomThread>();
        private readonly CustomContext localContext = new ContextAdministrator();

        public override string ThreadName()
        {
            return "Поток администратор";
        }

        protected override void Exec()
        {
            base.Exec();

            lock (LockThreadsList)
            {
                // Registering the administrator itself means its own outgoing commands are routed
                // and it is flagged at shutdown like any other thread.
                AddSelf();
            }

            Log.Info("Запуск " + ThreadName() + ".");
            while (!Terminated)
            {
                ExecuteCommands();
                if (SwitchOffApplication) // выключаясь, ничего не удаляем. Возможно, сейчас стартанет обратно
                {
                    Thread.Sleep(sleepLongInterval);
                    continue; 
                }
                lock (LockThreadsList)
                {
                    foreach (KeyValuePair<CustomContext, CustomThread> thread in Threads)
                    {
                        // The first worker found requesting switch-off sets the administrator's
                        // flag and cuts this pass short; the next pass takes the long-sleep
                        // branch.
                        if (thread.Value is SuspendOnSwitchOffThread && thread.Value.SwitchOffApplication)
                        {
                            Log.Info("Остановка приложения/службы по требованию потока: " + thread.Value.GetType().FullName);
                            SwitchOffApplication = true;
                            break;
                        }
                        for (CustomCommand commandInOut = thread.Value.CommandsOut.GetCommand(); commandInOut != null; commandInOut = thread.Value.CommandsOut.GetCommand())
                        {
                            switch (commandInOut.State)
                            {
                                case CommandState.InProgress:
                                    // A null NeedContext makes ContainsKey throw
                                    // ArgumentNullException, and a context with no registered
                                    // thread throws NotImplementedException; either exception
                                    // leaves the loop and Exec.
                                    if (Threads.ContainsKey(commandInOut.NeedContext))
                                    {
                                        Threads[commandInOut.NeedContext].CommandsIn.AddCommand(commandInOut);
                                    }
                                    else
                                    {
                                        throw new NotImplementedException("Нет реализации");
                                    }
                                    break;
                                // Commands in any other state are dequeued and dropped.
                                case CommandState.Error:
                                    break;
                                case CommandState.NotStarted:
                                    break;
                                case CommandState.Finish:
                                    break;
                                case CommandState.TimeOut:
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                Thread.Sleep(sleepInterval);
            }

            Log.Debug("Завершение работы главного потока…");
            // Only termination flags are set here; threads are neither disposed nor removed.
            foreach (KeyValuePair<CustomContext, CustomThread> pair in Threads)
            {
                Log.DebugFormat(@"Установлен флаг завершения контексту ""{0}""", pair.Key);
                pair.Value.Terminated = true;
            }
        }

        public void CreateNewThread(CustomThread newThread)
        {
            // A context already registered keeps its first thread, and the new one is ignored.
            if (Threads.ContainsKey(newThread.Context()))
            {
                return;
            }
            Threads.Add(newThread.Context(), newThread);
        }

        public void RemoveThread(CustomContext removedThread)
        {
            // A known context is flagged, disposed and then dropped; an unknown one throws
            // NotImplementedException.
            if (Threads.ContainsKey(removedThread))
            {
                CustomThread thread = Threads[removedThread];
                thread.Terminated = true;
                thread.Dispose();
                Threads.Remove(removedThread);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public override CustomContext Context()
        {
            return localContext;
        }

        public virtual void ReInitialize()
        {

        }

        /// <summary>
        /// With dispose true, every thread except the administrator is disposed; in both cases the
        /// registry is emptied, the administrator's own entry included.
        /// </summary>
        private void StopAllThreads(bool dispose)
        {
            Log.DebugFormat("Остановка всех порожденных потоков, dispose: {0}", dispose);

            lock (LockThreadsList)
            {
                foreach (KeyValuePair<CustomContext, CustomThread> runningThread in Threads)
                {
                    Log.DebugFormat(@"Установлен флаг завершения контексту ""{0}""", runningThread.Key);
                    runningThread.Value.Terminated = true;
                    if (!dispose || runningThread.Value == this)
                    {
                        continue;
                    }
                    runningThread.Value.Dispose(); // остальное удаляем
                }
                Threads.Clear();
            }
            Log.DebugFormat("Все потоки остановлены.");
        }

        /// <summary>
        /// Unlike StopAllThreads, this disposes the other threads without setting Terminated and
        /// re-registers the administrator afterwards.
        /// </summary>
        protected void StopAllExceptSelf()
        {
            foreach (KeyValuePair<CustomContext, CustomThread> runningThread in Threads)
            {
                if (runningThread.Value != this)
                {
                    runningThread.Value.Dispose();
                }
            }
            Threads.Clear();
            AddSelf();
        }

        private void AddSelf()
        {
            if (!Threads.ContainsKey(Context()))
            {
                Threads.Add(Context(), this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Children are stopped only on an explicit Dispose that has not already run; the
                // base cleanup in finally runs even if stopping throws.
                if (disposing && !disposed)
                {
                    StopAllThreads(true); // если это был вызванный Dispose
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
