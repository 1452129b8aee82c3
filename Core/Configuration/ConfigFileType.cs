namespace Telvanor.Configuration {
  /// <summary>
  /// Виды файлов настроек: по виду определяется группа программ (папка журналов и данных).
  /// </summary>
  public enum ConfigFileType {
    StreletzIntegral,
  }
}
