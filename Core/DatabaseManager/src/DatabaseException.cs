using System;

namespace DatabaseManager {
  /// <summary>
  /// Ошибка работы с базой данных программы.
  /// </summary>
  public class DatabaseException: Exception {
    public DatabaseException( string message, Exception innerException )
      : base( message, innerException ) {
    }
  }
}
