// Stand-in for the engine platform's events (Core.Events). The events come from the alarm server
// (CommonARM.ListenerManager) through the hardware event manager (Engine.Events.HWEventManager4), which
// numbers them and fills the descriptions of a segment event from the configuration tree.
using System;

namespace Core.Events
{
    /// <summary>
    /// Событие системы.
    /// </summary>
    public abstract class CustomEventDescriptor
    {
        internal long ID { get; set; }

        internal DateTime Time { get; set; } = DateTime.Now;

        internal bool Restored { get; set; }

        internal string PartitionDescription { get; set; }

        internal int SensorNumber { get; set; }

        internal int AddresType { get; set; }

        /// <summary>
        /// Ключ локализации текста события.
        /// </summary>
        public string EventDescriptionKey { get; internal set; }

        public abstract int GetEventType();

        /// <summary>
        /// Событие о восстановлении (снятии) состояния.
        /// </summary>
        public bool IsEventRestored()
        {
            return Restored;
        }

        /// <summary>
        /// Номер события, данный менеджером событий.
        /// </summary>
        public long GetID()
        {
            return ID;
        }

        public DateTime GetEventDateTime()
        {
            return Time;
        }

        public string GetPartitionDescription()
        {
            return PartitionDescription;
        }

        public int GetSensorNumber()
        {
            return SensorNumber;
        }

        public int GetAddresType()
        {
            return AddresType;
        }
    }

    /// <summary>
    /// Событие сегмента (от его контроллера).
    /// </summary>
    public class SegmentEvent : CustomEventDescriptor
    {
        internal string Hex { get; set; }

        /// <summary>
        /// Сегмент события есть в конфигурации.
        /// </summary>
        public bool IsCorrect { get; internal set; }

        public Guid SegmentGuid { get; internal set; }

        public Guid SensorGuid { get; internal set; }

        public Guid PartitionGuid { get; internal set; }

        public int PartitionNumber { get; internal set; }

        public string SegmentDescription { get; internal set; }

        public string DeviceDescription { get; internal set; }

        public string PathDescription { get; internal set; }

        public int SensorAddres { get; internal set; }

        public Guid UserGuid { get; internal set; }

        public int UserNumber { get; internal set; }

        /// <summary>
        /// Пользователь - системный.
        /// </summary>
        public bool UserType { get; internal set; }

        public int EventType { get; internal set; }

        public int DeviceType { get; internal set; }

        public int DeviceSubType { get; internal set; }

        public int NodeNumber { get; internal set; }

        public override int GetEventType()
        {
            return EventType;
        }

        public Guid GetSegment()
        {
            return SegmentGuid;
        }

        /// <summary>
        /// Байты события в шестнадцатеричном виде.
        /// </summary>
        public string GetHex()
        {
            return Hex;
        }

        public int GetUserNumber()
        {
            return UserNumber;
        }

        public int GetDeviceType()
        {
            return DeviceType;
        }

        public int GetDeviceSubType()
        {
            return DeviceSubType;
        }
    }

    /// <summary>
    /// Виды внутренних событий.
    /// </summary>
    public enum InternalEventType
    {
        ePasswordNormalized
    }

    /// <summary>
    /// Внутреннее событие программы (не от устройства).
    /// </summary>
    public class InternalEvent : CustomEventDescriptor
    {
        internal Guid Segment { get; set; }

        public InternalEventType EventType { get; internal set; }

        /// <summary>
        /// Событие показывается в ленте.
        /// </summary>
        public bool Visible { get; internal set; }

        /// <summary>
        /// Обработка события завершена.
        /// </summary>
        public bool Done { get; internal set; }

        /// <summary>
        /// Сколько раз событие прошло через менеджер событий.
        /// </summary>
        public int EventManagerCounter { get; internal set; }

        public override int GetEventType()
        {
            return (int)EventType;
        }

        public Guid GetSegment()
        {
            return Segment;
        }
    }
}
