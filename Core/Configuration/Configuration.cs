using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Reflection;
using log4net;

namespace Telvanor.Configuration {
  /// <summary>
  /// Настройки программы: параметры из раздела appSettings ее файла настроек (Имя.exe.config).
  /// </summary>
  public class Configuration {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    private readonly ConcurrentDictionary<string, string> parameters = new ConcurrentDictionary<string, string>();

    /// <summary>
    /// Настройки текущей программы.
    /// </summary>
    public static Configuration Instance { get; } = new Configuration();

    /// <summary>
    /// Вид файла настроек программы.
    /// </summary>
    public static ConfigFileType ConfigurationFileType { get; set; }

    /// <summary>
    /// Группа программ для вида файла настроек: имя общей папки их журналов и данных.
    /// </summary>
    public static string GetProgramGroup() {
      switch ( ConfigurationFileType ) {
        case ConfigFileType.StreletzIntegral:
          return "Ixrevan-Integral";
        default:
          return ConfigurationFileType.ToString();
      }
    }

    private Configuration() {
      try {
        var settings = ConfigurationManager.AppSettings;
        foreach ( string key in settings.AllKeys ) {
          parameters[ key ] = settings[ key ];
        }
      } catch ( ConfigurationErrorsException ex ) {
        log.Error( "Ошибка чтения файла настроек.", ex );
      }

      SystemConfiguration = new SystemConfiguration( this );
    }

    /// <summary>
    /// Папка баз данных по умолчанию: параметр DatabaseDirDefault, иначе Ixrevan-Integral\Database
    /// в общей папке данных программ.
    /// </summary>
    public static string DatabaseDirDefault =>
      Instance.GetParameter( nameof(DatabaseDirDefault) )
      ?? Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Ixrevan-Integral", "Database" );

    /// <summary>
    /// Системные настройки.
    /// </summary>
    public ISystemConfiguration SystemConfiguration { get; }

    /// <summary>
    /// Значение параметра или null, если он не задан.
    /// </summary>
    public string GetParameter( string name ) {
      return parameters.TryGetValue( name, out var value ) ? value : null;
    }

    /// <summary>
    /// Значение логического параметра; defaultValue, если он не задан или не true/false.
    /// </summary>
    public bool GetBoolParameter( string name, bool defaultValue ) {
      return bool.TryParse( GetParameter( name ), out var value ) ? value : defaultValue;
    }

    /// <summary>
    /// Задает параметр на время работы программы (для программ, получающих настройку не из файла,
    /// например адрес сервера, запущенного ими на свободном порту).
    /// </summary>
    public void SetParameter( string name, string value ) {
      parameters[ name ] = value;
    }
  }
}
