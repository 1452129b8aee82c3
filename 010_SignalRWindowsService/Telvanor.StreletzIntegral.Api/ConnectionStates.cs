/*
 * Holds data passed between the service and its clients about connection health, commands and the
 * event panel. SystemConnectionStateInfo reports the server's link status and
 * SegmentConnectionStateInfo reports one segment's status. ExCommandContainer carries a command to
 * be run on a set of objects. EventInfo is one row of the event panel, tagged by EventClassType.
 */
using System;
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types
{
    /// <summary>
    /// Состояние связи системы (сервера)
    /// </summary>
    public class SystemConnectionStateInfo
    {
        /// <summary>Предупреждение об отсутствии ключа или лицензии, пустая строка если ключ есть</summary>
        public string GuardantKeyState { get; set; }
        public bool ServerConnectionState { get; set; }
        /// <summary>
        /// Kept as a separate flag from ServerConnectionState; neither is derived from the other in
        /// this class.
        /// </summary>
        public bool AreAllConnectionsNormal { get; set; }
        public string StatusText { get; set; }
    }

    /// <summary>
    /// Состояние связи сегмента
    /// </summary>
    public class SegmentConnectionStateInfo
    {
        /// <summary>
        /// The segment's configuration object guid, by which a client matches this status to the
        /// segment it already knows.
        /// </summary>
        public Guid ObjectGuid { get; set; }
        public bool IsStarted { get; set; }
        public bool HardwareServerError { get; set; }
        public bool DeviceConnectionError { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Команда для выполнения через API
    /// </summary>
    public class ExCommandContainer
    {
        public Guid CommandGuid { get; set; }
        /// <summary>
        /// One command can target several objects at once; CommandArgsTemplate is typed as object
        /// so arguments of any kind travel in one list.
        /// </summary>
        public IEnumerable<Guid> ObjectsFor { get; set; }
        public IEnumerable<object> CommandArgsTemplate { get; set; }
        /// <summary>
        /// The caller's token, which lets a later ApiCommandTokenResult carrying the same token be
        /// matched to this command.
        /// </summary>
        public Guid CommandToken { get; set; }
    }

    /// <summary>
    /// Вид события в панели событий
    /// </summary>
    public enum EventClassType
    {
        SegmentEvent,
        InternalEvent
    }

    /// <summary>
    /// Строка панели событий
    /// </summary>
    public class EventInfo
    {
        public long EventId { get; set; }
        /// <summary>
        /// Held as a string, so the client receives the time already formatted and does no parsing.
        /// </summary>
        public string EventTime { get; set; }
        public string EventDescription { get; set; }
        public string SegmentDescription { get; set; }
        public string PartitionDescription { get; set; }
        public string DeviceDescription { get; set; }
        public string PathDescription { get; set; }
        public EventClassType EventClassType { get; set; }
        public string Color { get; set; }
        public Guid PartitionGuid { get; set; }
        public Guid SensorGuid { get; set; }
        public int SensorNumber { get; set; }
        public int SensorAddress { get; set; }
        public Guid UserGuid { get; set; }
        public int UserNumber { get; set; }
        public bool UserType { get; set; }
        public string Hex { get; set; }
        public int EventType { get; set; }
        public int DeviceType { get; set; }
        public int DeviceSubType { get; set; }
        public bool IsEventRestored { get; set; }
        public int AddressType { get; set; }
        public int NodeNumber { get; set; }
    }
}
