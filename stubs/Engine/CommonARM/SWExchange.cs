// Stand-in for the workstation's exchange with other programs (CommonARM.SWExchange): commands go to the alarm
// server over the connection of CommonARM.ListenerManager as lines
//   command CommandGuid=G CommandToken=G ObjectsFor=G,G CommandArgsTemplate="a,b"
//   macro Guid=G
//   apply CommandToken=G   (apply the configuration)
// and their results come back as "result" lines.
using System;
using System.Linq;
using Core.Common;
using Engine;

namespace CommonARM.SWExchange
{
    /// <summary>
    /// Связь с другими программами системы.
    /// </summary>
    public class InterAppExchangeClientWatcher
    {
        public CommandExecutorChannel CommandExecutorChannel { get; } = new CommandExecutorChannel();
    }

    /// <summary>
    /// Передает команды серверу системы.
    /// </summary>
    public class CommandExecutorChannel
    {
        /// <summary>
        /// Отправляет команды; false, если соединения с сервером нет.
        /// </summary>
        public bool ExecuteCommandsViaApi(ExecutingCommandViaApiContainer[] containers)
        {
            return containers.All(c => Send($"command CommandGuid={c.CommandGuid} CommandToken={c.CommandToken} " +
                                            $"ObjectsFor={string.Join(",", c.ObjectsFor)} CommandArgsTemplate=\"{string.Join(",", c.CommandArgsTemplate)}\""));
        }

        /// <summary>
        /// Запускает макрос; false, если соединения с сервером нет.
        /// </summary>
        public bool ExecuteMacro(Guid macroGuid)
        {
            return Send("macro Guid=" + macroGuid);
        }

        /// <summary>
        /// Просит сервер применить конфигурацию; результат придет с меткой <paramref name="commandToken"/>.
        /// false, если соединения с сервером нет.
        /// </summary>
        public bool ApplyConfiguration(Guid commandToken)
        {
            return Send("apply CommandToken=" + commandToken);
        }

        private static bool Send(string line)
        {
            return ApplicationManager.Instance.GetListenerManager()?.Send(line) ?? false;
        }
    }

    /// <summary>
    /// Согласование изменений конфигурации между программами (хранится моделью данных).
    /// </summary>
    public class ConfigChangeSynchronizer
    {
    }
}
