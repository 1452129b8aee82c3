using System;

namespace Core.Commands.Params.CallbackParams {
  /// <summary>
  /// Результат выполнения команды, присланный сервером.
  /// </summary>
  public class BaseWcfCommandResult {
    /// <summary>
    /// Метка команды, переданная при ее отправке.
    /// </summary>
    public Guid CommandToken { get; set; }

    /// <summary>
    /// Код результата.
    /// </summary>
    public int Result { get; set; }

    public string ErrorMessage { get; set; }

    public Guid CommandGuid { get; set; }
  }
}
