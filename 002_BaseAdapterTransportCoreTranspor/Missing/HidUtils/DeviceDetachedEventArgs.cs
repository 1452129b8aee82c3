using System;

namespace HidUtils {
  /// <summary>
  /// Устройство отсоединено.
  /// </summary>
  public class DeviceDetachedEventArgs: EventArgs {
    public DeviceDetachedEventArgs( string deviceName ) {
      DeviceName = deviceName;
    }

    /// <summary>
    /// Имя устройства, как его ищет <see cref="UsbAdapterUtils.GetHidDeviceByName"/>.
    /// </summary>
    public string DeviceName { get; }
  }
}
