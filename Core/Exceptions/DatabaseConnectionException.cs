using System;

namespace Core.Exceptions {
  /// <summary>
  /// Не удалось подключиться к базе данных с заданными настройками.
  /// </summary>
  public class DatabaseConnectionException: Exception {
    public DatabaseConnectionException( string message, Exception innerException )
      : base( message, innerException ) {
    }
  }
}
