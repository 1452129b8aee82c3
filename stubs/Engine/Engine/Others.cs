// Stand-in for the engine platform's managers that the program only creates and registers
// (Engine.CommandCallbacks, Engine.Programmers, Engine.ViewManager, ProxyAdapter), and the hardware key states
// (Engine.Nature).
using System;
using System.Collections.Generic;
using Core.Commands.Params.CallbackParams;

namespace Engine.CommandCallbacks
{
    /// <summary>
    /// Передает результаты команд, присланные сервером, зарегистрированному получателю.
    /// </summary>
    public class CommandResultsCallbackManager
    {
        internal Action<IEnumerable<BaseWcfCommandResult>> Callback { get; set; }

        internal void Receive(IEnumerable<BaseWcfCommandResult> results)
        {
            Callback?.Invoke(results);
        }
    }
}

namespace Engine.Programmers
{
    /// <summary>
    /// Программатор устройств рабочего места (заменитель устройств не программирует).
    /// </summary>
    public class ArmProgrammer
    {
    }
}

namespace Engine.ViewManager
{
    /// <summary>
    /// Менеджер окон просмотра (у службы окон нет).
    /// </summary>
    public class ViewerManager
    {
    }
}

namespace ProxyAdapter
{
    /// <summary>
    /// Фабрика сетевых адаптеров (связь с оборудованием идет через сервер системы).
    /// </summary>
    public class FrontEndAdapterFactory
    {
    }
}

namespace Engine.Nature
{
    /// <summary>
    /// Состояния электронного ключа: ключа нет - NotFind (он же Kidnapped); нет лицензии в ключе, ключ надо
    /// обновить - NeedUpdate (он же Missing).
    /// </summary>
    public enum PandaStates
    {
        NotFind = 1,
        Kidnapped = NotFind,
        NeedUpdate,
        Missing = NeedUpdate
    }
}
