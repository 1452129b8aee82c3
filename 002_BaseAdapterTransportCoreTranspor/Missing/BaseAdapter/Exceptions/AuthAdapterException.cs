using System;

namespace BaseAdapter.Exceptions {
  /// <summary>
  /// Устройство отвергло авторизацию (код 9, неверный формат пакета).
  /// </summary>
  [Serializable]
  public class AuthAdapterException: Exception {
    public AuthAdapterException(): base( "Ошибка авторизации на устройстве." ) {
    }
  }
}
