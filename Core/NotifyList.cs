using System.Collections.ObjectModel;

namespace Core {
  /// <summary>
  /// Список, сообщающий об изменениях (<see cref="ObservableCollection{T}.CollectionChanged"/>).
  /// </summary>
  public class NotifyList<T>: ObservableCollection<T> {
  }
}
