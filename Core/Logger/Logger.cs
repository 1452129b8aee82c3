using System;
using System.IO;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Core.Logger {
  /// <summary>
  /// Настройка журнала программы.
  /// </summary>
  public static class Logger {
    /// <summary>
    /// Пишет журнал в файл "Имя программы.log" в папке <paramref name="folder"/> (папка создается).
    /// </summary>
    public static void Configure( string folder ) {
      Directory.CreateDirectory( folder );

      var layout = new PatternLayout( "%date [%thread] %-5level %logger - %message%newline%exception" );
      layout.ActivateOptions();

      var appender = new RollingFileAppender {
        File = Path.Combine( folder, Path.GetFileNameWithoutExtension( AppDomain.CurrentDomain.FriendlyName ) + ".log" ),
        AppendToFile = true,
        RollingStyle = RollingFileAppender.RollingMode.Size,
        MaxSizeRollBackups = 5,
        MaximumFileSize = "10MB",
        Layout = layout
      };
      appender.ActivateOptions();

      BasicConfigurator.Configure( appender );
    }
  }
}
