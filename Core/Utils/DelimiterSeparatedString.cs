using System.Collections.Generic;

namespace Core.Utils {
  /// <summary>
  /// Строка из частей через разделитель.
  /// </summary>
  public static class DelimiterSeparatedString {
    /// <summary>
    /// Соединяет части через ", ".
    /// </summary>
    public static string Get( IEnumerable<string> parts ) {
      return parts == null ? string.Empty : string.Join( ", ", parts );
    }
  }
}
