using System;

namespace Core.IndicatedItems {
  /// <summary>
  /// Ссылка на объект конфигурации по его идентификатору.
  /// </summary>
  public class IndicatedItem {
    public IndicatedItem( Guid guid ) {
      Guid = guid;
    }

    public Guid Guid { get; }
  }
}
