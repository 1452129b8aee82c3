using System.Threading;

namespace Core.SApi {
  /// <summary>
  /// Барьер от повторного входа: пока один вызов внутри, остальные получают отказ.
  /// </summary>
  public class InvokingBarrier {
    private int invoking;

    /// <summary>
    /// Пытается войти в секцию.
    /// </summary>
    /// <returns><see langword="true" />, если вход выполнен и нужно вызвать <see cref="EndInvoking"/>.</returns>
    public bool TryBeginInvoking() {
      return Interlocked.CompareExchange( ref invoking, 1, 0 ) == 0;
    }

    /// <summary>
    /// Выходит из секции.
    /// </summary>
    public void EndInvoking() {
      Interlocked.Exchange( ref invoking, 0 );
    }
  }
}
