using System.Reflection;
using log4net;

namespace Core {
  /// <summary>
  /// Общие вспомогательные действия.
  /// </summary>
  public static class CustomUtils {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    /// <summary>
    /// Служебное сообщение: у служб и консольных программ нет окна, поэтому оно пишется в лог.
    /// </summary>
    public static void ShowMessage( string message ) {
      log.Info( message );
    }
  }
}
