using System.Collections.Generic;

namespace Core.SApi.Extensions {
  /// <summary>
  /// Разбор пары словаря в <c>foreach (var (key, value) in dictionary)</c> (в .NET Framework 4.8 его нет).
  /// </summary>
  public static class KeyValuePairExtensions {
    public static void Deconstruct<TKey, TValue>( this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value ) {
      key = pair.Key;
      value = pair.Value;
    }
  }
}
