/*
 * Runs each worker on its own background thread, which starts in the base constructor, so an
 * overridden Exec can begin before a derived constructor's body has run. Commands queued in
 * CommandsIn are drained on this thread by ExecuteCommands, and every command taken is passed to
 * CommandsOut, with its state set on timeout or error. Subclasses supply the loop in Exec and poll
 * Terminated, which Dispose sets before waiting for the thread to finish.
 */
using System;
using System.Threading;
using log4net;
using ServerCore.Commands.Common;

namespace ServerCore.Threads.Common
{
    public abstract class CustomThread : ICustomThread, IDisposable
    {
        private readonly Thread thread;
        public readonly CommandsCollector CommandsIn = new CommandsCollector();
        public readonly CommandsCollector CommandsOut = new CommandsCollector();
        protected volatile bool disposed;
        private volatile bool terminated;

        protected CustomThread() : this(false)
        { }

        protected CustomThread(bool switchOffApplication)
        {
            Log.DebugFormat("Инициализация нового контекста...");
            SwitchOffApplication = switchOffApplication;
            // Background, so this thread alone does not keep the process running.
            thread = new Thread(Exec) {IsBackground = true};
            thread.Start();
        }

        protected virtual void Exec()
        {
            Log.DebugFormat("Запуск контекста \"{0}\"", ThreadName());
        }

        protected virtual void ExecuteCommands()
        {
            // When a subclass reports suspension, queued commands stay in CommandsIn untouched
            // until a later call.
            if (NeedSuspend())
            {
                return;
            }

            CustomCommand command;
            while ((command = CommandsIn.GetCommand()) != null)
            {
                try
                {
                    // Both sides are DateTime ticks of 100 ns, so a timeout of 10,000,000 lets a
                    // command run only within one second of its StartTicks.
                    if (command.StartTicks + command.CommandTimeout() > DateTime.Now.Ticks)
                    {
                        command.Execute(this);
                    }
                    else
                    {
                        Log.ErrorFormat("Время исполнения команды \"{0}\" истекло на шаге {1} в контексте \"{2}\"",
                            command.CommandDescription(), command.Step, Context().ToString());
                        command.State = CommandState.TimeOut;
                    }
                }
                catch (Exception e)
                {
                    // Caught per command, so one failure marks only that command Error and the
                    // loop carries on with the rest.
                    Log.Error(
                        $"Команда \"{command.CommandDescription()}\" завершилась со ошибкой на шаге {command.Step} в контексте \"{Context()}\"",
                        e);
                    command.State = CommandState.Error;
                }

                // Every command taken from CommandsIn reaches CommandsOut, whether it ran, timed
                // out or failed.
                CommandsOut.AddCommand(command);
            }
        }

        public abstract string ThreadName();
        /// <summary>
        /// Looked up by runtime type, so messages are logged under the concrete subclass.
        /// </summary>
        protected ILog Log => LogManager.GetLogger(GetType());
        public abstract CustomContext Context();

        public override string ToString()
        {
            return "Контекст:" + ThreadName();
        }

        public bool Terminated
        {
            get
            {
                return terminated;
            }

            set
            {
                terminated = value;
            }
        }

        public bool SwitchOffApplication { get; protected set; }

        protected virtual bool NeedSuspend()
        {
            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only explicit disposal does the shutdown; the finalizer path returns here without
            // touching the thread.
            if (!disposing)
            {
                return;
            }

            disposed = true;
            Terminated = true;
            var log = LogManager.GetLogger(ToString());
            try
            {
                // Gives Exec up to 10 seconds to notice Terminated and return, else aborts it.
                if (!thread.Join(TimeSpan.FromSeconds(10))) { throw new TimeoutException(); }
                log.Debug("Поток завершен.");
            }
            catch (Exception)
            {
                log.DebugFormat($"Не дождались завершения потока");
                thread.Abort();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~CustomThread()
        {
            Dispose(false);
        }
    }
}
