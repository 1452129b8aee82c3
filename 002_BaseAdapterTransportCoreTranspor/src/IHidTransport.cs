using System;

namespace BaseAdapterTransport.Core.Transport {
  /// <summary>
  /// Hid-транспорт для работы с устройством.
  /// </summary>
  public interface IHidTransport: BaseAdapterTransport.Core.Transport.ITransportChannel, IHidInformation {
    /// <summary>
    /// Эмулируется при подключении устройства к компьютеру.
    /// </summary>
    /// <remarks>
    /// Только низкий без кэширования.
    /// </remarks>
    event EventHandler Inserted;

    /// <summary>
    /// Эмулируется при выключении устройства или в случае если пользователь не
    /// является авторизованным для обмена по соответствующему обмену.
    /// </summary>
    /// <remarks>
    /// Только низкий без кэширования.
    /// </remarks>
    event EventHandler Removed;
  }

  /// <summary>
  /// Identification values of a HID device. ITransportChannelFactory hands them out through a
  /// nullable out parameter, so callers must allow null.
  /// </summary>
  public interface IHidInformation
  {
    string ProductString { get; }
    int VendorId { get; }
    int ProductId { get; }
    int Version { get; }
  }
}
