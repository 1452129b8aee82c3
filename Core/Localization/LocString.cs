namespace Localization {
  /// <summary>
  /// Строки интерфейса по ключам локализации.
  /// </summary>
  public static class LocString {
    /// <summary>
    /// Префикс ключа локализации.
    /// </summary>
    private const string KeyPrefix = "@+";

    /// <summary>
    /// Возвращает текст для ключа. Таблиц перевода в программе нет, поэтому текстом служит сам
    /// ключ без префикса "@+"; строка без префикса возвращается как есть.
    /// </summary>
    public static string KeyToString( string key ) {
      if ( key == null ) {
        return string.Empty;
      }

      return key.StartsWith( KeyPrefix ) ? key.Substring( KeyPrefix.Length ) : key;
    }
  }
}
