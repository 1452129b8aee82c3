// Stand-in for the cloud client library's interface (Telvanor.DevCloud.DevCloudClient).
using System;

namespace Telvanor.DevCloud.DevCloudClient
{
    public interface IDevCloudClient : IDisposable
    {
        event EventHandler<ProxyDataEventArgs> ProxyData;

        event EventHandler<ErrorEventArgs> Error;

        bool IsConnected();

        bool Open(int timeoutMs);

        void Close();

        DevCloudClientErrors CreateProxy(string sn);

        DevCloudClientErrors CloseProxy(string sn);

        DevCloudClientErrors CreateWaitProxy(string sn);

        DevCloudClientErrors SendData(string sn, byte[] data);

        DevCloudClientErrors Set(string sn, string key, string data);

        DevCloudClientErrors TryGet(string sn, string key, out string data);
    }
}
