namespace Core.SApi {
  /// <summary>
  /// Описание ошибки для показа пользователю: ключ локализации и параметры подстановки.
  /// </summary>
  /// <remarks>
  /// Класс (а не структура): вызывающие правят элементы, полученные из копий коллекций.
  /// </remarks>
  public class ErrorDescription {
    /// <summary>
    /// Ключ локализации (вида "@+...") или строка формата.
    /// </summary>
    public string FormatString { get; set; }

    /// <summary>
    /// Параметры для строки формата.
    /// </summary>
    public object[] Parameters { get; set; }
  }
}
