using System.Reflection;
using log4net;

namespace Localization {
  /// <summary>
  /// Выбор локализации программы.
  /// </summary>
  public class LocalizeStringFactory {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    private string localization;

    public static LocalizeStringFactory Instance { get; } = new LocalizeStringFactory();

    private LocalizeStringFactory() {
    }

    /// <summary>
    /// Выбирает локализацию: заданную в файле настроек программы (<paramref name="appConfigLocalization"/>),
    /// иначе <paramref name="localization"/>. Таблиц перевода в программе нет (см. <see cref="LocString"/>),
    /// поэтому загрузчику читать нечего и запоминается только имя.
    /// </summary>
    public void ReinitLocalization( string localization, string appConfigLocalization, LocalizationFileLoader loader, object owner ) {
      this.localization = string.IsNullOrEmpty( appConfigLocalization ) ? localization : appConfigLocalization;
      log.Info( "Локализация: " + this.localization );
    }
  }
}
