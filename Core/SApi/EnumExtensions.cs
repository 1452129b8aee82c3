using System;
using System.ComponentModel;
using System.Linq;
using Localization;
using Localization.Attributes;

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

    /// <summary>
    /// Описание значения перечисления: текст ключа <see cref="DescriptionLocAttribute"/>, иначе
    /// <see cref="DescriptionAttribute"/>, иначе <paramref name="defaultDescription"/>.
    /// </summary>
    public static string GetDescription( this Enum value, string defaultDescription ) {
      var field = value.GetType().GetField( value.ToString() );
      var loc = field?.GetCustomAttributes( typeof(DescriptionLocAttribute), false ).Cast<DescriptionLocAttribute>().FirstOrDefault();
      if ( loc != null ) {
        return LocString.KeyToString( loc.Key );
      }

      var description = field?.GetCustomAttributes( typeof(DescriptionAttribute), false ).Cast<DescriptionAttribute>().FirstOrDefault();
      return description?.Description ?? defaultDescription;
    }
  }
}
