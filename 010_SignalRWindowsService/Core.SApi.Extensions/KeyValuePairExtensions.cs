using System.Collections.Generic;

namespace Core.SApi.Extensions
{
    /// <summary>
    /// Разбор пары в foreach (var (key, value) in dictionary): в .NET Framework 4.8 у KeyValuePair нет Deconstruct
    /// </summary>
    public static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
