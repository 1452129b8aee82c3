namespace Telvanor.Configuration {
  /// <summary>
  /// Системные настройки программы.
  /// </summary>
  public interface ISystemConfiguration {
    /// <summary>
    /// Адрес облачного сервера устройств (абсолютный URI).
    /// </summary>
    string TelvanorDevCloudAddress { get; }
  }
}
