using System.Collections.Generic;
using ServerCore.Commands.Common;

namespace ServerCore.Threads.Common
{
    /// <summary>
    /// Thread-safe FIFO of commands: any thread may add or take, all through one lock.
    /// </summary>
    public class CommandsCollector
    {
        public void AddCommand(CustomCommand command)
        {
            lock (lockElement) // безопасное добавление команды в конец очереди из другого потока
            {
                commands.Enqueue(command);
            }
        }

        public CustomCommand GetCommand()
        {
            lock (lockElement) // безопасное получение первой команды в очереди
            {
                // Returns null on an empty queue instead of throwing, so callers loop until null.
                return commands.Count == 0 ? null : commands.Dequeue();
            }
        }

        private readonly Queue<CustomCommand> commands = new Queue<CustomCommand>();
        private readonly object lockElement = new object();
    }
}
