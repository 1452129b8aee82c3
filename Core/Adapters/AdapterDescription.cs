namespace Core.Adapters {
  /// <summary>
  /// Описание подключения адаптера для показа пользователю.
  /// </summary>
  public class AdapterDescription {
    /// <summary>
    /// Тип подключения (USB, Ethernet, Tunnel).
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Человеко-читаемая строка подключения.
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    /// Имя (URI) адаптера, по которому он открывался.
    /// </summary>
    public string AdapterName { get; set; }
  }
}
