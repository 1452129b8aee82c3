using System.IO;

namespace DbComparer.ScriptExecutor {
  /// <summary>
  /// Скрипты базы данных программы.
  /// </summary>
  public static class Scripts {
    /// <summary>
    /// Таблицы и начальные данные пустой базы данных.
    /// </summary>
    public static string db {
      get {
        using ( var stream = typeof(Scripts).Assembly.GetManifestResourceStream( "DbComparer.ScriptExecutor.db.sql" ) )
        using ( var reader = new StreamReader( stream ) ) {
          return reader.ReadToEnd();
        }
      }
    }
  }
}
