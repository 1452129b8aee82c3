using System;

namespace Core.SApi {
  /// <summary>
  /// Общие расширения объектов.
  /// </summary>
  public static class ObjectExtensions {
    /// <summary>
    /// Выполняет действие над объектом и возвращает сам объект.
    /// </summary>
    public static T Do<T>( this T obj, Action<T> action ) {
      action( obj );
      return obj;
    }
  }
}
