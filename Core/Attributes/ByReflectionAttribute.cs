using System;

namespace Core.Attributes {
  /// <summary>
  /// Помечает член, который находят и вызывают через отражение по имени команды.
  /// </summary>
  [AttributeUsage( AttributeTargets.Method )]
  public class ByReflectionAttribute: Attribute {
    public ByReflectionAttribute( string name ) {
      Name = name;
    }

    /// <summary>
    /// Имя, по которому член находят.
    /// </summary>
    public string Name { get; }
  }
}
