// Stand-in for the engine platform's application manager (Engine.ApplicationManager): the registry of the
// program's managers. It keeps what is registered and hands it back; it creates only its own factories.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Core.Commands.Params.CallbackParams;
using Core.Common;
using Core.Managment;
using CommonARM.SWExchange;
using DataManager;
using Engine.CommandCallbacks;
using Engine.Events;
using Engine.Nature;
using Engine.Programmers;
using Engine.Sweepers;
using Engine.ViewManager;
using log4net;
using ProxyAdapter;

namespace Engine
{
    /// <summary>
    /// Реестр менеджеров программы.
    /// </summary>
    public class ApplicationManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private static readonly object instanceLock = new object();
        private static ApplicationManager instance;

        private readonly DevFactory devFactory = new DevFactory();
        private readonly EventParserFactory eventParserFactory = new EventParserFactory();
        private readonly ConcurrentDictionary<SweeperType, ManagmentSweeper> sweepers = new ConcurrentDictionary<SweeperType, ManagmentSweeper>();
        private readonly List<object> managers = new List<object>();

        private IDataModel dataModel;
        private DataController dataController;
        private IBaseHWEventManager hardwareEventManager;
        private BaseListenerManager listenerManager;
        private ResourceManager resourceManager;

        public static ApplicationManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    return instance ?? (instance = new ApplicationManager());
                }
            }
        }

        /// <summary>
        /// Освобождает менеджеры (соединение с сервером) и забывает реестр: следующее обращение создает новый.
        /// </summary>
        public static void FinalizeInstance()
        {
            lock (instanceLock)
            {
                (instance?.listenerManager as IDisposable)?.Dispose();
                instance = null;
            }
        }

        public ApplicationType ApplicationType { get; private set; }

        public ManagmentInfo ManagmentInfo { get; } = new ManagmentInfo();

        public InterAppExchangeClientWatcher AppExchangeClientWatcher { get; private set; }

        internal string ServerName { get; private set; }

        internal int ServerPort { get; private set; }

        internal CommandResultsCallbackManager CommandResultsCallbackManager { get; private set; }

        public void PresentSelf(ApplicationType applicationType)
        {
            ApplicationType = applicationType;
        }

        /// <summary>
        /// Адрес сервера системы, к которому подключается менеджер соединений.
        /// </summary>
        public void SetServerName(string serverName)
        {
            ServerName = serverName;
        }

        public void SetServerPort(int serverPort)
        {
            ServerPort = serverPort;
        }

        public void RegisterDataManager(IDataModel model, DataController controller)
        {
            dataModel = model;
            dataController = controller;
        }

        public IDataModel GetDataModel()
        {
            return dataModel;
        }

        public DataController GetDataController()
        {
            return dataController;
        }

        public void RegisterHardwareEventManager(IBaseHWEventManager manager)
        {
            hardwareEventManager = manager;
        }

        public IBaseHWEventManager GetHardwareEventManager()
        {
            return hardwareEventManager;
        }

        public void RegisterListenerManager(BaseListenerManager manager)
        {
            listenerManager = manager;
        }

        public BaseListenerManager GetListenerManager()
        {
            return listenerManager;
        }

        public void RegisterManagmentSweeper(SweeperType type, ManagmentSweeper sweeper)
        {
            sweepers[type] = sweeper;
        }

        /// <summary>
        /// Зарегистрированный сборщик; null, если такого не регистрировали.
        /// </summary>
        public ManagmentSweeper GetManagmentSweeper(SweeperType type)
        {
            return sweepers.TryGetValue(type, out var sweeper) ? sweeper : null;
        }

        /// <summary>
        /// Результаты команд, присланные сервером, передаются в <paramref name="callback"/>.
        /// </summary>
        public void RegisterCommandResultsCallbackManager(CommandResultsCallbackManager manager, Action<IEnumerable<BaseWcfCommandResult>> callback)
        {
            manager.Callback = callback;
            CommandResultsCallbackManager = manager;
        }

        public void RegisterAppExchangeClient(InterAppExchangeClientWatcher watcher)
        {
            AppExchangeClientWatcher = watcher;
        }

        public void RegisterNetworkAdapter(FrontEndAdapterFactory adapterFactory)
        {
            Keep(adapterFactory);
        }

        public void RegisterEventManager(EventManager manager)
        {
            Keep(manager);
        }

        public void RegisterProgrammer(ArmProgrammer programmer)
        {
            Keep(programmer);
        }

        public void RegisterViewerManager(ViewerManager viewerManager)
        {
            Keep(viewerManager);
        }

        public void RegisterEventsLoader(DBEventsLoader eventsLoader)
        {
            Keep(eventsLoader);
        }

        /// <summary>
        /// Создает хранилище изображений программы.
        /// </summary>
        public void RegisterImages()
        {
            resourceManager = new ResourceManager();
        }

        public ResourceManager GetResourceManager()
        {
            return resourceManager;
        }

        /// <summary>
        /// Проверки конфигурации в заменителе нет: проект принимается таким, как загружен.
        /// </summary>
        public void RegisterConfigurationChecker()
        {
        }

        /// <summary>
        /// Проверяет регистрацию программы: без электронного ключа пишет предупреждение.
        /// </summary>
        public void CheckAppRegParams()
        {
            var keyState = listenerManager?.GetBeastState();
            if (keyState == PandaStates.NotFind)
            {
                log.Warn("Электронный ключ не найден");
            }
            else if (keyState == PandaStates.NeedUpdate)
            {
                log.Warn("Лицензию в электронном ключе надо обновить");
            }
        }

        public DevFactory GetDevFactory()
        {
            return devFactory;
        }

        public EventParserFactory GetEventParserFactory()
        {
            return eventParserFactory;
        }

        private void Keep(object manager)
        {
            lock (managers)
            {
                managers.Add(manager);
            }
        }
    }
}
