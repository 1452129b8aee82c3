using System;
using System.Threading;

namespace Core.SApi.Threading {
  /// <summary>
  /// Состояние объектов ожидания.
  /// </summary>
  public static class WaitHandleExtensions {
    /// <summary>
    /// Истина, если ожидать на объекте уже нельзя: он освобожден или его описатель недействителен.
    /// </summary>
    public static bool IsInvalidOrClosed( this WaitHandle waitHandle ) {
      try {
        var handle = waitHandle.SafeWaitHandle;
        return handle == null || handle.IsInvalid || handle.IsClosed;
      } catch ( ObjectDisposedException ) {
        return true;
      }
    }
  }
}
