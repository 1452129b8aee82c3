using System;
using System.Reflection;
using log4net;

namespace Core.SApi {
  /// <summary>
  /// Освобождение ресурсов без исключений.
  /// </summary>
  public static class DisposableExtensions {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    /// <summary>
    /// Вызывает Dispose, если объект есть; исключение только пишется в лог.
    /// </summary>
    public static void SafeDispose( this IDisposable disposable ) {
      if ( disposable == null ) {
        return;
      }

      try {
        disposable.Dispose();
      } catch ( Exception ex ) {
        log.Debug( "Исключение при освобождении " + disposable.GetType().Name + ".", ex );
      }
    }

    /// <summary>
    /// То же, что <see cref="SafeDispose"/>.
    /// </summary>
    public static void SafeSafeDispose( this IDisposable disposable ) {
      SafeDispose( disposable );
    }
  }
}
