using System;

namespace Core.Adapters {
  /// <summary>
  /// Виды транспорта, настроенные для адаптера.
  /// </summary>
  [Flags]
  public enum TransportType {
    None = 0,
    CloudProxy = 1,
    WebPort = 2,
    UsbDevice = 4,
  }
}
