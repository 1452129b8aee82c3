/*
 * Brings up the service's runtime in a fixed order. Initialize first runs the common setup:
 * logger, database configuration and mapping files, the start check, the server location read from
 * the database, localization, and then registration of managers, sweepers and the exchange client
 * with the ApplicationManager singleton. It then loads plugins, starts the hardware event manager
 * and finally loads or creates the project. Command results arrive through the callback given to
 * the results callback manager, are converted, matched by command token in the
 * CommandCallbackAcceptor and pushed asynchronously to the SignalR client whose connection id was
 * stored. FinalizeInstance disposes the lazily created singleton along with the
 * ApplicationManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telvanor.Configuration;
using Telvanor.StreletzIntegral.Api.Types.CommadResults;
using DatabaseDataManager.Model;
using Localization;
using log4net;
using Microsoft.AspNet.SignalR;
using SignalRWindowsService.Common;
using SignalRWindowsService.HubProxies;

namespace SignalRWindowsService
{
    using Engine;
    using Engine.CommandCallbacks;
    using Engine.Events;
    using Engine.PluginLoader;
    using Engine.Sweepers;
    using global::Core.Commands.Params.CallbackParams;
    using global::Core.Exceptions;
    using global::Core.Logger;
    using global::Core.SApi;
    using global::Core.tree.TreeBuilders;
    using global::ProxyAdapter;

    class ApplicationInitializer : IDisposable
    {
        /// <summary>
        /// Its message states that no system server is registered; InitializeDatabase catches this
        /// type from InitializeConfiguration, logs it and rethrows it wrapped in
        /// TerminateApplicationException.
        /// </summary>
        private class SignalRWindowsServiceAnalogValsUnregisteredxception : ApplicationException
        {
            public SignalRWindowsServiceAnalogValsUnregisteredxception()
                : base("В системе нет зарегистрированного сервера системы.")
            {
            }
        }

        /// <summary>
        /// Created in CommonInitialization as a DatabaseDataModel; the code later casts it to
        /// IArmDataModel and to DatabaseDataModel, so a replacement model must implement both or
        /// those casts throw.
        /// </summary>
        private DataManager.IDataModel dataModel;
        /// <summary>
        /// Wraps dataModel; LoadContent uses it to load, create and apply the project, so it must
        /// exist before LoadContent runs.
        /// </summary>
        private DataController dataController;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Order matters: the configuration file type and logger come first, the database must be
        /// set up before CanStart and the server lookup read from it, and the hardware event
        /// manager must be registered before Sweeper subscribes to it.
        /// </summary>
        private void CommonInitialization()
        {
            Configuration.ConfigurationFileType = ConfigFileType.StreletzIntegral;
            ConfigureLoggerAndAppType();

            try
            {
                dataModel = new DatabaseDataModel();
                // Database exceptions are logged and rethrown unchanged, so initialization stops
                // before any manager is registered.
                InitializeDatabase();
            }
            catch (DatabaseManager.DatabaseException e)
            {
                log.Error(e);
                throw;
            }

            // If the data model refuses to start the Integral application type, the process is
            // stopped through TerminateApplicationException.
            if (!((DataManager.IArmDataModel)dataModel).CanStart(global::Core.Common.ApplicationType.Integral))
            {
                throw new TerminateApplicationException();
            }

            global::Engine.ApplicationManager.Instance.PresentSelf(global::Core.Common.ApplicationType.Integral);

            // Reads the server address and port from the database into the ApplicationManager; a
            // missing server record ends startup.
            InitializeSettingsFromDB();

            ((DatabaseDataModel)dataModel).SetConfigChangeSynchronizer(new global::CommonARM.SWExchange.ConfigChangeSynchronizer());

            // Localization failures are only logged, so a bad or missing localization setting does
            // not stop startup.
            try
            {
                // The program configuration value is reduced to a bare file name without
                // extension, while the app.config value is passed as read; ReinitLocalization
                // receives both.
                var locFile = Path.GetFileNameWithoutExtension(Configuration.Instance.GetParameter("Localization"));
                var locFileFromAppConfig = System.Configuration.ConfigurationManager.AppSettings["Localization"];

                LocalizeStringFactory.Instance.ReinitLocalization(locFile, locFileFromAppConfig,
                    new LocalizationFileLoader(), null);
            }
            catch (Exception e)
            {
                log.Error("Ошибка при определении локализации", e);
            }

            log.Debug("Register managers...");

            // The acceptor is assigned to the field rather than the property, so no previous
            // acceptor is disposed here.
            this.dataController = new DataController(this.dataModel);
            commandCallbackAcceptor = new CommandCallbackAcceptor();

            global::Engine.ApplicationManager.Instance.RegisterNetworkAdapter(new FrontEndAdapterFactory());
            global::Engine.ApplicationManager.Instance.RegisterDataManager(this.dataModel, this.dataController);
            global::Engine.ApplicationManager.Instance.RegisterHardwareEventManager(new HWEventManager4());
            // The private overload for raw WCF results is handed over as the delegate through
            // which this manager delivers command results.
            global::Engine.ApplicationManager.Instance.RegisterCommandResultsCallbackManager(
                new CommandResultsCallbackManager(), OnReceiveCommandCallbacks);
            global::Engine.ApplicationManager.Instance.RegisterEventManager(new global::Engine.EventManager());
            global::Engine.ApplicationManager.Instance.RegisterProgrammer(
                new global::Engine.Programmers.ArmProgrammer());
            global::Engine.ApplicationManager.Instance.RegisterListenerManager(new global::CommonARM.ListenerManager(true));

            global::Engine.ApplicationManager.Instance.RegisterViewerManager(new global::Engine.ViewManager.ViewerManager());
            global::Engine.ApplicationManager.Instance.RegisterImages();
            global::Engine.ApplicationManager.Instance.RegisterEventsLoader(new DBEventsLoader());
            global::Engine.ApplicationManager.Instance.CheckAppRegParams();

            log.Debug("Register Sweepers...");

            // Must follow RegisterHardwareEventManager, because it subscribes to the manager that
            // call registered.
            global::Engine.Sweepers.Sweeper.Instance.RegisterInHWEventManager(global::Engine.ApplicationManager.Instance.GetHardwareEventManager());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.PartitionClient, new global::CommonARM.Management.Sweepers.PartitionClientSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.PartitionGroupClient, new global::CommonARM.Management.Sweepers.PartitionGroupClientSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.RelayGroupClient, new global::CommonARM.Management.Sweepers.RelayGroupClientSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.ExtinguisherClient, new global::CommonARM.Management.Sweepers.ExtinguishersClientSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.AccessAreaClient, new global::CommonARM.Management.Sweepers.AccessAreaClientSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.DeviceClient, new global::CommonARM.Management.Sweepers.DeviceClientSweeper());
            // GeoDataEngine subscribes to the tracker sweepers; unregistered, its constructor fails.
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.TrackerMode, new ManagmentSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.TrackerVisibilityCondition, new ManagmentSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.TrackerGNSS, new ManagmentSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.TrackerBroadcastMode, new ManagmentSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.TrackerSignaling, new ManagmentSweeper());
            global::Engine.ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.TrackerServiceModes, new ManagmentSweeper());

            log.Debug("Register InterAppExchangeClientWatcher...");

            global::Engine.ApplicationManager.Instance.RegisterAppExchangeClient(new global::CommonARM.SWExchange.InterAppExchangeClientWatcher());
            log.Debug("AppInit CommonInitialization Done.");
        }


        /// <summary>
        /// Created on first access to Instance and cleared by FinalizeInstance, so a later access
        /// builds a fresh initializer.
        /// </summary>
        private static ApplicationInitializer instance;

        public static ApplicationInitializer Instance => instance ?? (instance = new ApplicationInitializer());

        /// <summary>
        /// The setter disposes the current acceptor before replacing it, so the initializer owns
        /// and releases the old one.
        /// </summary>
        public CommandCallbackAcceptor CommandCallbackAcceptor
        {
            get => this.commandCallbackAcceptor;
            private set
            {
                this.commandCallbackAcceptor.SafeDispose();
                this.commandCallbackAcceptor = value;
            }
        }

        /// <summary>
        /// Converts each raw result with CommandResultFactory and forwards the array to the public
        /// overload; a null from the factory is logged and passed on as a null entry, which that
        /// overload skips.
        /// </summary>
        private void OnReceiveCommandCallbacks(IEnumerable<BaseWcfCommandResult> callbackResults)
        {
            if (callbackResults == null)
                return;

            // ToArray forces every element to be converted, and every conversion failure to be
            // logged, before any result is dispatched.
            this.OnReceiveCommandCallbacks(callbackResults.Select(
                    cb =>
                    {
                        var converted = CommandResultFactory.Convert(cb);

                        if (converted == null)
                            log?.Error($"Ошибка преобразования результата команды {cb.GetType()} фабрикой.");

                        return converted;
                    })
                .ToArray());
        }

        /// <summary>
        /// For each result, takes the expectator registered for its command token and, if one
        /// exists, calls OnApplySystem on that connection's ConfiguratorHub client on a background
        /// task. Results with no expectator are dropped. Once the initializer is disposed the loop
        /// returns immediately, leaving the remaining results undelivered.
        /// </summary>
        public void OnReceiveCommandCallbacks(IEnumerable<ApiCommandTokenResult> callbackResults)
        {
            if (callbackResults == null)
                return;

            foreach (var callbackResult in callbackResults)
            {
                if (this.disposed)
                    return;

                if (callbackResult == null)
                    continue;

                // With no acceptor this yields null, and the result is skipped like one whose
                // token has no expectator.
                var callbackExpectator = this.commandCallbackAcceptor?.CaptureCallbackExpectator(callbackResult.CommandToken);

                if (callbackExpectator == null)
                    continue;

                // The local variable shadows the SignalR GlobalHost type name; it holds the
                // ConfiguratorHub context, looked up again on every iteration.
                var GlobalHost = Microsoft.AspNet.SignalR.GlobalHost.ConnectionManager.GetHubContext("ConfiguratorHub");

                if (GlobalHost == null)
                    continue;

                // Selects the dynamic client proxy for the connection id stored in the expectator.
                var client = GlobalHost
                    .Return(h => h.Clients.Client(callbackExpectator.ConnectionId));
                if (client != null)
                {
                    // Each delivery runs on its own task so one client does not hold up the loop;
                    // exceptions are caught and logged inside the task, so none is left
                    // unobserved.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            client.OnApplySystem(callbackResult);
                        }
                        catch (Exception e)
                        {
                            log.Do(l => { l.Error("Ошибка вызова колбэка клиента", e); });
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Loads the project named "database" with the current management info and applies it. If
        /// loading reports failure, it creates a new project with fixed builder, KSG and system
        /// types and applies that instead. Any exception is logged and swallowed, so Initialize
        /// completes even when no project was applied.
        /// </summary>
        private void LoadContent()
        {
            try
            {
                ApplicationManager.Instance.RegisterConfigurationChecker();

                if (this.dataController.LoadProject("database",
                    ApplicationManager.Instance.ManagmentInfo))
                {
                    this.dataController.ApplyProject(ApplicationManager.Instance.ApplicationType);

                    log.Info("Project loaded!");
                }
                else
                {
                    log.Error("Project not loaded!");
                    this.dataController.NewProject(BuilderTypeEnum.Object, KsgTypeEnum.KSG, SystemTypeEnum.Indus, ApplicationManager.Instance.ApplicationType);

                    this.dataController.ApplyProject(ApplicationManager.Instance.ApplicationType);
                }
            }
            catch (Exception excp)
            {
                log.Error("Error while loading system", excp);
            }
        }

        /// <summary>
        /// Sets the validator, loads db.xml, registers the mapping files and only then reconnects,
        /// so the new connection is opened after all mappings are registered; a failed db.xml load
        /// ends the application.
        /// </summary>
        private void InitializeConfiguration()
        {
            var applicationDB = DatabaseManager.DBManager.Instance;
            applicationDB.Validator = new CommonARM.DatabaseChecker.DatabaseValidator();
            applicationDB.SetDefaultLocalizationItem = false;

            if (!applicationDB.LoadDbConfiguration())
            {
                log.Error("Error loading db.xml");
                throw new TerminateApplicationException();
            }

            InstallMappingFiles();
            applicationDB.ReConnect(true);
        }

        /// <summary>
        /// Each embedded mapping resource is paired with the assembly that contains it;
        /// Assembly.Load throws if any of the three assemblies cannot be found, which aborts
        /// database setup.
        /// </summary>
        private static void InstallMappingFiles()
        {
            var databaseDataManagerAsm = Assembly.Load("DatabaseDataManager");
            var databaseMappingsAsm = Assembly.Load("DatabaseMappings");
            var schemasCoreAsm = Assembly.Load("SchemasCore");

            var fileMappington = new List<DatabaseManager.FileMappingPair>
            {
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.DatabaseUtils.ArmEvents.ARMEvent.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.EventParser.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.ConfigurationElement.hbm.xml"
                },

                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = schemasCoreAsm,
                    FileName = "SchemasCore.Model.Mappings.ConfigurationObject.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = schemasCoreAsm,
                    FileName = "SchemasCore.Model.Mappings.ViewerSchema.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = schemasCoreAsm,
                    FileName = "SchemasCore.Model.Mappings.ViewerSchemaObject.hbm.xml"
                },

                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.StateVector.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.CurrentStateVector.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.CurrentGeodata.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.CurrentGeodataNoGnss.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.CurrentGeodataNoFix.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.TrackPoint.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.Track.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseDataManagerAsm,
                    FileName = "DatabaseDataManager.Mappings.TrackNodesRef.hbm.xml"
                },
                new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseMappingsAsm,
                    FileName = "DatabaseMappings.AppRelations.Host.hbm.xml"
                }, new DatabaseManager.FileMappingPair
                {
                    AsseblyInfo = databaseMappingsAsm,
                    FileName = "DatabaseMappings.AppRelations.AppRelation.hbm.xml"
                },
            };

            // This runs before ReConnect in InitializeConfiguration, which opens the connection
            // after the mappings are registered.
            DatabaseManager.DBManager.Instance.RegisterMappingFiles(fileMappington);
        }

        /// <summary>
        /// A missing server record becomes TerminateApplicationException, with the original kept as
        /// the inner exception.
        /// </summary>
        private void InitializeSettingsFromDB()
        {
            DatabaseDataManager.Mappings.IntegralServerData locata;
            try
            {
                locata = DatabaseDataManager.Mappings.ServerListRetreiver.GetIntegralServerLocation();
            }
            catch (DatabaseDataManager.Mappings.ServerListRetreiver.IntegralServerNotFoundException e)
            {
                throw new TerminateApplicationException(e);
            }

            global::Engine.ApplicationManager.Instance.SetServerName(locata.ServerAddress);
            global::Engine.ApplicationManager.Instance.SetServerPort(locata.ServerPort);
        }

        /// <summary>
        /// Only the no-server exception is converted here; any other exception, including
        /// DatabaseException, propagates to CommonInitialization.
        /// </summary>
        private void InitializeDatabase()
        {
            try
            {
                this.InitializeConfiguration();
            }
            catch (SignalRWindowsServiceAnalogValsUnregisteredxception e)
            {
                log.Error(e);
                throw new TerminateApplicationException(e);
            }
        }


        /// <summary>
        /// Startup entry point: the hardware event manager is started only after plugins have been
        /// loaded into the device and event parser factories, and project content is loaded last.
        /// </summary>
        internal void Initialize()
        {
            this.CommonInitialization();
            LoadPlugins();
            ApplicationManager.Instance.GetHardwareEventManager().Start();
            this.LoadContent();
        }

        /// <summary>
        /// Plugins are loaded into the device factory and the event parser factory; the parser
        /// factory is then synchronized with the database, and the icons returned by the loader are
        /// added to the resource manager.
        /// </summary>
        private static void LoadPlugins()
        {
            var pluginsResIcons = PluginLoader.LoadPluginsFromFolder(
                ApplicationManager.Instance.GetDevFactory(), ApplicationManager.Instance.GetEventParserFactory());


            ApplicationManager.Instance.GetEventParserFactory().SynchronizeWithDb();

            ApplicationManager.Instance.GetResourceManager().AddIcons(pluginsResIcons);
        }

        /// <summary>
        /// Static and public so it can run before any instance exists; logs go under the common
        /// application data folder in a subfolder named by the program group, for example
        /// C:\ProgramData\&lt;program group&gt; on a default Windows install.
        /// </summary>
        public static void ConfigureLoggerAndAppType()
        {
            Configuration.ConfigurationFileType = ConfigFileType.StreletzIntegral;

            Logger.Configure(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Configuration.GetProgramGroup()));
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the singleton, finalizes ApplicationManager and then clears the field; with no
        /// instance, only ApplicationManager is finalized.
        /// </summary>
        internal static void FinalizeInstance()
        {
            instance?.Dispose();
            ApplicationManager.FinalizeInstance();
            instance = null;
        }

        /// <summary>
        /// Set once by Dispose and checked inside the callback loop, so no results are delivered
        /// after shutdown.
        /// </summary>
        bool disposed;
        private CommandCallbackAcceptor commandCallbackAcceptor;

        /// <summary>
        /// The body runs at most once; it disposes the acceptor and finalizes the ConfiguratorHub
        /// proxy singleton.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.disposed & disposing)
            {
                this.disposed = true;

                this.commandCallbackAcceptor?.Dispose();
                ConfiguratorHubProxy.FinalizeInstance();
            }
        }
    }
}
