/*
 * Tests the server's threading and command framework. Worker is a thread whose loop runs queued
 * commands until it is terminated, and Administrator opens registration under the routing lock.
 * The test commands mark their steps with Step attributes that name a step number and a context
 * type. The tests move a two-step command from a worker to the administrator, call Execute
 * directly to raise the step and context errors, let a command time out before it runs, dispose a
 * thread that will not stop, and replace the backup manager's callback. The collection attribute
 * puts the class with the other tests of that name, which xunit runs one at a time, because the
 * last test changes a process-wide singleton.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ServerCore;
using ServerCore.Commands.Common;
using ServerCore.Commands.Common.CommandsExceptions;
using ServerCore.Threads.Admin;
using ServerCore.Threads.Common;
using Xunit;

namespace Tests.ServerCore
{
    // 008: threads, the administrator's routing and multi-step commands.
    [Collection("BackupServerManager")]
    public class ServerCoreTests
    {
        /// <summary>
        /// The context type that step 0 of TwoStepCommand requires, so only a Worker can run it.
        /// </summary>
        private sealed class WorkerContext : CustomContext
        {
            public override string ContextName() => "Рабочий поток";
        }

        private sealed class Worker : CustomThread
        {
            private readonly CustomContext context = new WorkerContext();
            /// <summary>
            /// Volatile, because the test thread sets it while the worker's own thread reads it.
            /// </summary>
            public volatile bool IgnoreTerminated;
            public volatile bool Stopped;

            public override string ThreadName() => "Рабочий поток";

            public override CustomContext Context() => context;

            protected override void Exec()
            {
                // The base setup runs before the command loop.
                base.Exec();
                try
                {
                    // With IgnoreTerminated set the loop runs on after termination is requested,
                    // so only an abort can end it.
                    while (!Terminated || IgnoreTerminated)
                    {
                        ExecuteCommands();
                        Thread.Sleep(20);
                    }
                }
                finally
                {
                    // Set in finally, so it turns true however the loop ends, including by an
                    // abort, which is what the dispose test waits for.
                    Stopped = true;
                }
            }
        }

        // Registers a thread the way a command step on the administrator thread would: under the
        // lock that the routing loop holds.
        private sealed class Administrator : ThreadAdministrator
        {
            public void Register(CustomThread thread)
            {
                lock (LockThreadsList)
                {
                    CreateNewThread(thread);
                }
            }
        }

        // Step 0 on the worker, step 1 on the administrator.
        private sealed class TwoStepCommand : CustomCommand
        {
            private readonly long timeout;
            public Worker RanOn0;
            public IAdministrator RanOn1;

            /// <summary>
            /// The default timeout is in ticks, one minute, long enough that the routing test does
            /// not time out.
            /// </summary>
            public TwoStepCommand(int step = 0, long timeout = TimeSpan.TicksPerMinute)
            {
                Step = step;
                this.timeout = timeout;
            }

            [Step(0, typeof(WorkerContext))]
            public void OnWorker(Worker thread)
            {
                RanOn0 = thread;
                // Setting the administrator context and moving to step 1 makes the framework send
                // the rest of the command to the administrator thread.
                NeedContext = new ContextAdministrator();
                Step = 1;
            }

            [Step(1, typeof(ContextAdministrator))]
            public void OnAdministrator(IAdministrator administrator)
            {
                RanOn1 = administrator;
                // Finish ends the command; the routing test waits for this state.
                State = CommandState.Finish;
            }

            public override long CommandTimeout() => timeout;

            public override string CommandDescription() => "Тестовая команда";
        }

        /// <summary>
        /// Its only step needs the administrator context, so running it on a worker raises
        /// WrongContextException.
        /// </summary>
        private sealed class AdministratorFirstCommand : CustomCommand
        {
            [Step(0, typeof(ContextAdministrator))]
            public void OnAdministrator(IAdministrator administrator)
            {
            }

            public override long CommandTimeout() => TimeSpan.TicksPerMinute;

            public override string CommandDescription() => "Команда администратора";
        }

        /// <summary>
        /// Polls every 20 ms for at most 10 s and returns without failing; the assertions that
        /// follow report a timeout.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void AdministratorRoutesTwoStepCommandToFinish()
        {
            using (var administrator = new Administrator())
            {
                var worker = new Worker();
                administrator.Register(worker);
                var command = new TwoStepCommand();
                // Each routed test calls this before queuing. The timeout test sleeps right after
                // it, so the timeout is counted from about here.
                command.Initialize();

                worker.CommandsIn.AddCommand(command);
                WaitFor(() => command.State == CommandState.Finish);

                Assert.Equal(CommandState.Finish, command.State);
                Assert.Same(worker, command.RanOn0);
                // Step 1 receives the administrator object itself.
                Assert.Same(administrator, command.RanOn1);
            }
        }

        [Fact]
        public void MissingStepAndWrongContextRaise()
        {
            using (var worker = new Worker())
            {
                // Execute runs on the test thread with the worker as its argument. Step 2 has no
                // method, and the second command needs the administrator context.
                Assert.Throws<NoStepException>(() => new TwoStepCommand(step: 2).Execute(worker));
                Assert.Throws<WrongContextException>(() => new AdministratorFirstCommand().Execute(worker));
            }
        }

        [Fact]
        public void CommandPastItsTimeoutIsNotRun()
        {
            using (var worker = new Worker())
            {
                var command = new TwoStepCommand(timeout: TimeSpan.TicksPerSecond);
                command.Initialize();
                // 1100 ms is more than the 1 s timeout, so the command has expired by the time it
                // is queued.
                Thread.Sleep(1100);

                worker.CommandsIn.AddCommand(command);
                CustomCommand done = null;
                // An expired command must come back on the output queue with the TimeOut state,
                // and its step 0 must never run.
                WaitFor(() => (done = worker.CommandsOut.GetCommand()) != null);

                Assert.Same(command, done);
                Assert.Equal(CommandState.TimeOut, command.State);
                Assert.Null(command.RanOn0);
            }
        }

        [Fact]
        public void ThreadThatDoesNotStopIsAbortedOnDispose()
        {
            // With the flag set, the loop ignores termination, so Dispose cannot end it by asking
            // it to stop.
            var worker = new Worker { IgnoreTerminated = true };

            worker.Dispose();

            WaitFor(() => worker.Stopped);
            Assert.True(worker.Stopped);
        }

        private sealed class Callback : SockData.ICallbacker
        {
            public bool Disposed;
            public void DataCallBack(global::ConfigurationBackup.Configuration config) { }
            public void RestoreFinished(SockData.BackupResult result) { }
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void NewCallbackDisposesThePreviousOne()
        {
            var first = new Callback();
            var second = new Callback();

            BackupServerManager.Instance.RegisterServerCallback(first);
            BackupServerManager.Instance.RegisterServerCallback(second);

            Assert.True(first.Disposed);
            Assert.False(second.Disposed);
            Assert.Same(second, BackupServerManager.Instance.GetServerCallback());
            // Registering null leaves no stub in the singleton for the other tests in the
            // collection.
            BackupServerManager.Instance.RegisterServerCallback(null);
        }
    }
}
