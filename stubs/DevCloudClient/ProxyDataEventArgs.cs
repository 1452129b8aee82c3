// Stand-in for the cloud client library's data event (Telvanor.DevCloud.DevCloudClient).
using System;

namespace Telvanor.DevCloud.DevCloudClient
{
    /// <summary>Данные от устройства через прокси-канал облака.</summary>
    public class ProxyDataEventArgs : EventArgs
    {
        public string IdSn { get; set; }

        public byte[] Data { get; set; }
    }
}
