using System;

namespace Core.Exceptions {
  /// <summary>
  /// Запуск программы продолжать нельзя: программа должна завершиться.
  /// </summary>
  public class TerminateApplicationException: Exception {
    public TerminateApplicationException()
      : base( "Программа завершается." ) {
    }

    public TerminateApplicationException( Exception innerException )
      : base( "Программа завершается: " + innerException.Message, innerException ) {
    }
  }
}
