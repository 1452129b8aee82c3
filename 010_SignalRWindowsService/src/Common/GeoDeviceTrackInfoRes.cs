using Telvanor.StreletzIntegral.Api.Types;
using System;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Информация о следилке за устройством
    /// </summary>
    public class GeoDeviceTrackInfoRes
    {
        /// <summary>
        /// ДО задано или нет
        /// </summary>
        public TimeSpanTypeEnum TimeSpanType { get; set; }

        /// <summary>
        /// Выбор данных "До предела раструбов"
        /// </summary>
        public bool IsTillTheEnd { get; set; }

        /// <summary>
        /// от
        /// </summary>
        public DateTime? TimeFrom { get; set; }

        /// <summary>
        /// до
        /// </summary>
        public DateTime? TimeTill { get; set; }

        /// <summary>
        /// Id Устройства
        /// </summary>
        public Guid DeviceGuid
        {
            // A plain auto-property with no validation. It is Guid.Empty until assigned.
            get;
            set;
        }

        /// <summary>
        /// Id подключения
        /// </summary>
        public string ConnectionId
        {
            // No validation is done here. The value stays null until it is assigned.
            get;
            set;
        }
    }
}
