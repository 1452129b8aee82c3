using System;

namespace BaseAdapter {
  /// <summary>
  /// Настройки работы с адаптерами из файла настроек программы.
  /// </summary>
  public class AdapterConfiguration {
    /// <summary>
    /// Открывать USB-адаптер монопольно (параметр UsbExclusive, по умолчанию нет).
    /// </summary>
    public bool UsbExclusive =>
      bool.TryParse( Telvanor.Configuration.Configuration.Instance.GetParameter( nameof(UsbExclusive) ), out var value ) && value;
  }
}
