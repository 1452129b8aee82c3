namespace Localization {
  /// <summary>
  /// Загрузчик файлов локализации, передаваемый в <see cref="LocalizeStringFactory.ReinitLocalization"/>.
  /// </summary>
  public class LocalizationFileLoader {
  }
}
