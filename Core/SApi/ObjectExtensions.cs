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

    /// <summary>
    /// Значение, вычисленное по объекту, или <paramref name="defaultValue"/>, если объекта нет.
    /// </summary>
    public static TResult Return<T, TResult>( this T obj, Func<T, TResult> evaluator, TResult defaultValue = default(TResult) ) {
      return obj == null ? defaultValue : evaluator( obj );
    }
  }
}
