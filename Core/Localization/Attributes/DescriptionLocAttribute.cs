using System;

namespace Localization.Attributes {
  /// <summary>
  /// Ключ локализации описания элемента (обычно значения перечисления).
  /// </summary>
  [AttributeUsage( AttributeTargets.All, AllowMultiple = false )]
  public class DescriptionLocAttribute: Attribute {
    public DescriptionLocAttribute( string key ) {
      Key = key;
    }

    /// <summary>
    /// Ключ локализации.
    /// </summary>
    public string Key { get; }
  }
}
