// Stand-in for the cloud client library's error codes (Telvanor.DevCloud.DevCloudClient).
// The callers use two spellings: ERR_* and Ok/ClientOffline/NotConnected; both are here.
namespace Telvanor.DevCloud.DevCloudClient
{
    public enum DevCloudClientErrors
    {
        ERR_OK = 0,
        ERR_CONNECT_BEFORE = 1,
        ERR_CLOSE_PROXY_BEFORE = 2,
        ERR_CREATE_PROXY_BEFORE = 3,
        ERR_CLIENT_OFFLINE = 4,
        ERR_TIMEOUT = 5,
        ERR_BUSY = 6,
        ERR_SEND_PROXY_DATA = 7,
        ERR_HANDLER = 8,
        ERR_INTERNAL = 9,
        ERR_CLOSED = 10,

        /// <summary>Нет соединения с облаком (клиент не создан или не открыт).</summary>
        NotConnected = 100,

        Ok = ERR_OK,
        ClientOffline = ERR_CLIENT_OFFLINE,
    }
}
