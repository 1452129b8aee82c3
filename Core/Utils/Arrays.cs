using System.Text;

namespace Core.Utils {
  /// <summary>
  /// Работа с массивами.
  /// </summary>
  public static class Arrays {
    /// <summary>
    /// Шестнадцатеричная запись массива для лога, например "D9 05 06".
    /// </summary>
    public static string ArrayToString( this byte[] array ) {
      return ToHexString( array, " " );
    }

    /// <summary>
    /// Шестнадцатеричная запись массива с разделителем sep, например "D90506" или "D9 05 06".
    /// </summary>
    public static string ToHexString( this byte[] array, string sep = "" ) {
      if ( array == null ) {
        return "null";
      }

      var sb = new StringBuilder( array.Length * ( 2 + sep.Length ) );
      for ( var i = 0; i < array.Length; i++ ) {
        if ( i > 0 ) {
          sb.Append( sep );
        }

        sb.Append( array[ i ].ToString( "X2" ) );
      }

      return sb.ToString();
    }
  }
}
