// Stand-in for the engine platform's sweepers (Engine.Sweepers): they carry the condition changes of managed
// objects, as the alarm server reports them (CommonARM.ListenerManager), to the objects and to subscribers.
using System;
using Core.Managment;

namespace Engine.Sweepers
{
    /// <summary>
    /// Виды сборщиков состояний.
    /// </summary>
    public enum SweeperType
    {
        PartitionClient,
        PartitionGroupClient,
        RelayGroupClient,
        ExtinguisherClient,
        AccessAreaClient,
        DeviceClient,
        TrackerMode,
        TrackerVisibilityCondition,
        TrackerGNSS,
        TrackerBroadcastMode,
        TrackerSignaling,
        TrackerServiceModes
    }

    /// <summary>
    /// Сборщик состояний объектов управления одного вида.
    /// </summary>
    public class ManagmentSweeper
    {
        public event Action<ChangeManagmentConditionEventArgs> ChangeManagmentItemCondition;

        /// <summary>
        /// Запоминает новое состояние в управлении объекта (если объект есть и управляем) и сообщает о нем.
        /// </summary>
        internal void Change(ChangeManagmentConditionEventArgs args)
        {
            var node = ApplicationManager.Instance.GetDataController()?.GetNode(this, args.Guid);
            if (node?.Info.GetManagmentInterface() is ItemManagment managment)
            {
                managment.ManagmentItemCondition = args.NewCondition;
                managment.ManagmentItemEvent = args.NewManagmentItemEvent;
            }

            ChangeManagmentItemCondition?.Invoke(args);
        }
    }

    /// <summary>
    /// Общий сборщик, связанный с менеджером событий оборудования.
    /// </summary>
    public class Sweeper
    {
        private IBaseHWEventManager hardwareEventManager;

        public static Sweeper Instance { get; } = new Sweeper();

        public void RegisterInHWEventManager(IBaseHWEventManager manager)
        {
            hardwareEventManager = manager;
        }
    }
}
