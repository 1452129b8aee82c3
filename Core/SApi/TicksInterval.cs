using System;

namespace Core.SApi {
  /// <summary>
  /// Интервалы по <see cref="Environment.TickCount"/>.
  /// </summary>
  public static class TicksInterval {
    /// <summary>
    /// Остаток интервала, отсчитанного от <paramref name="startTickCount"/>.
    /// </summary>
    /// <param name="startTickCount">Начало отсчета (<see cref="Environment.TickCount"/>).</param>
    /// <param name="intervalMs">Длина интервала в мс.</param>
    /// <returns>Оставшиеся мс, 0 если интервал истек.</returns>
    public static int GetRemainderInterval( int startTickCount, int intervalMs ) {
      // TickCount переполняется каждые ~49.7 суток, разность без проверки переполнения остается верной.
      int elapsed = unchecked( Environment.TickCount - startTickCount );
      return Math.Max( 0, intervalMs - elapsed );
    }
  }
}
