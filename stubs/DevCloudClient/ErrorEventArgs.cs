// Stand-in for the cloud client library's error event (Telvanor.DevCloud.DevCloudClient).
using System;

namespace Telvanor.DevCloud.DevCloudClient
{
    /// <summary>Ошибка клиента или прокси-канала устройства.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public string IdSn { get; set; }

        public DevCloudClientErrors ClientError { get; set; }
    }
}
