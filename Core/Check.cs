using System;

namespace Core {
  /// <summary>
  /// Проверки условий: при нарушении бросается исключение.
  /// </summary>
  public static class Check {
    /// <summary>
    /// Условие должно выполняться.
    /// </summary>
    public static void Ensure( bool condition, string message = null ) {
      if ( !condition ) {
        throw new InvalidOperationException( message ?? "Нарушено условие." );
      }
    }

    /// <summary>
    /// Значение не должно быть null.
    /// </summary>
    public static void EnsureNotNull( object value, string message = null ) {
      if ( value == null ) {
        throw new InvalidOperationException( message ?? "Значение не задано." );
      }
    }

    /// <summary>
    /// Инвариант объекта: значение не должно быть null.
    /// </summary>
    public static void InvariantNotNull( object value, string message ) {
      if ( value == null ) {
        throw new InvalidOperationException( message );
      }
    }

    /// <summary>
    /// Требование к аргументу: значение не должно быть null.
    /// </summary>
    public static void RequireNotNull( object value ) {
      if ( value == null ) {
        throw new ArgumentNullException( nameof(value) );
      }
    }
  }
}
