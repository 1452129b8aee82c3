namespace BaseAdapterTransport.Core.Transport.Impl
{
    using System;

    /// <summary>Параметры события получения данных прокси-канала.</summary>
    public class CloudProxyDataEventArgs : EventArgs
    {
        /// <summary>Gets or sets the id sn.</summary>
        public string IdSn { get; internal set; }

        /// <summary>Gets the data.</summary>
        public byte[] Data { get; internal set; }
    }
}
