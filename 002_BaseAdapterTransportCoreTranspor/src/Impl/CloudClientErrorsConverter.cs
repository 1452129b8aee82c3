using System;
using Telvanor.DevCloud.DevCloudClient;

namespace BaseAdapterTransport.Core.Transport.Impl
{
    /// <summary>
    /// Статический класс расширения, для конвертации ошибок подключения <see cref="DevCloudClientErrors"/> в <see cref="CloudClientErrors"/>.
    /// </summary>
    static class CloudClientErrorsConverter
    {
        /// <summary>
        /// Конвертировать код ошибки из <see cref="DevCloudClientErrors"/> в <see cref="CloudClientErrors"/>.
        /// </summary>
        /// <param name="error">Конвертируемый код ошибки.</param>
        /// <returns>Конвертированный код ошибки.</returns>
        public static CloudClientErrors ToCloudClientError(this DevCloudClientErrors error)
        {
            // The mapping is one to one. Any code not listed, including ones added to
            // DevCloudClientErrors later, becomes UnknownError rather than throwing.
            switch (error)
            {
                case DevCloudClientErrors.ERR_OK:
                    return CloudClientErrors.Ok;
                case DevCloudClientErrors.ERR_CONNECT_BEFORE:
                    return CloudClientErrors.ConnectBefore;
                case DevCloudClientErrors.ERR_CLOSE_PROXY_BEFORE:
                    return CloudClientErrors.CloseProxyBefore;
                case DevCloudClientErrors.ERR_CREATE_PROXY_BEFORE:
                    return CloudClientErrors.CreateProxyBefore;
                case DevCloudClientErrors.ERR_CLIENT_OFFLINE:
                    return CloudClientErrors.ClientOffline;
                case DevCloudClientErrors.ERR_TIMEOUT:
                    return CloudClientErrors.Timeout;
                case DevCloudClientErrors.ERR_BUSY:
                    return CloudClientErrors.Busy;
                case DevCloudClientErrors.ERR_SEND_PROXY_DATA:
                    return CloudClientErrors.SendProxyDataError;
                case DevCloudClientErrors.ERR_HANDLER:
                    return CloudClientErrors.HandlerError;
                case DevCloudClientErrors.ERR_INTERNAL:
                    return CloudClientErrors.InternalError;
                case DevCloudClientErrors.ERR_CLOSED:
                    return CloudClientErrors.Closed;
                default:
                    return CloudClientErrors.UnknownError;
            }
        }
    }

    /// <summary>
    /// Класс-обертка ошибки коннекта, для дополнительного проброса IdSn клиента.
    /// </summary>
    public class CloudErrorEventArgs : EventArgs
    {
        /// <summary>
        /// IdSn клиента.
        /// </summary>
        public string IdSn { get; internal set; } = null;

        /// <summary>
        /// Код ошибки.
        /// </summary>
        public CloudClientErrors ClientError { get; internal set; }
    }
}
