namespace Localization {
  /// <summary>
  /// Локализация по идентификатору строки.
  /// </summary>
  public static class LocID {
    /// <summary>
    /// Текст для ключа локализации (см. <see cref="LocString.KeyToString"/>).
    /// </summary>
    public static string Localize( string key ) {
      return LocString.KeyToString( key );
    }
  }
}
