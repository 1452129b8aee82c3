using System;
using System.Collections.Generic;

namespace Core.Common {
  /// <summary>
  /// Команда, переданная на выполнение через API: какая команда, для каких объектов, с какими аргументами.
  /// </summary>
  public class ExecutingCommandViaApiContainer {
    public Guid CommandGuid { get; set; }

    public IEnumerable<Guid> ObjectsFor { get; set; }

    public object[] CommandArgsTemplate { get; set; }

    /// <summary>
    /// Метка, по которой клиенту возвращается результат команды.
    /// </summary>
    public Guid CommandToken { get; set; }
  }
}
