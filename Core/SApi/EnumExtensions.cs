using System;
using System.Linq;

namespace Core.SApi {
  /// <summary>
  /// Атрибуты значений перечислений.
  /// </summary>
  public static class EnumExtensions {
    /// <summary>
    /// Возвращает атрибут <typeparamref name="TAttr"/> значения перечисления или null.
    /// </summary>
    public static TAttr GetEnumAttribute<TEnum, TAttr>( this TEnum value )
      where TEnum : struct
      where TAttr : Attribute {
      var field = typeof(TEnum).GetField( value.ToString() );
      return field?.GetCustomAttributes( typeof(TAttr), false ).Cast<TAttr>().FirstOrDefault();
    }
  }
}
