using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HidSharp;
using log4net;

namespace HidUtils {
  /// <summary>
  /// Поиск USB HID-адаптеров в списке устройств HidSharp.
  /// </summary>
  /// <remarks>
  /// Имя адаптера — путь устройства (<see cref="Device.DevicePath"/>) или его имя в файловой системе
  /// (<see cref="Device.GetFileSystemName"/>, например /dev/hidraw0).
  /// </remarks>
  public static class UsbAdapterUtils {
    private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod()?.DeclaringType );

    private static readonly object syncRoot = new object();

    /// <summary>
    /// Найденные устройства: путь -> имена, под которыми их искали.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> knownDevices = new Dictionary<string, HashSet<string>>();

    private static DeviceList devices;

    /// <summary>
    /// Список устройств, в котором ищутся адаптеры (по умолчанию <see cref="DeviceList.Local"/>).
    /// </summary>
    public static DeviceList Devices {
      get {
        lock ( syncRoot ) {
          if ( devices == null ) {
            Devices = DeviceList.Local;
          }

          return devices;
        }
      }
      set {
        lock ( syncRoot ) {
          if ( devices != null ) {
            devices.Changed -= OnDevicesChanged;
          }

          devices = value;
          knownDevices.Clear();
          if ( devices != null ) {
            devices.Changed += OnDevicesChanged;
          }
        }
      }
    }

    /// <summary>
    /// Возникает, когда найденное ранее устройство исчезло из списка.
    /// </summary>
    public static event EventHandler<DeviceDetachedEventArgs> DeviceDetach;

    /// <summary>
    /// Ищет HID-устройство по имени.
    /// </summary>
    /// <returns>Устройство или null, если его нет.</returns>
    public static HidDevice GetHidDeviceByName( string name, out string serialNumber, out string productString ) {
      serialNumber = null;
      productString = null;

      var device = Devices.GetHidDevices().FirstOrDefault( d => IsNamed( d, name ) );
      if ( device == null ) {
        return null;
      }

      lock ( syncRoot ) {
        if ( !knownDevices.TryGetValue( device.DevicePath, out var names ) ) {
          knownDevices[ device.DevicePath ] = names = new HashSet<string>();
        }

        names.Add( name );
      }

      try {
        serialNumber = device.GetSerialNumber();
        productString = device.GetProductName();
      } catch ( Exception ex ) {
        log.Debug( name + ": не удалось прочитать серийный номер или название устройства.", ex );
      }

      return device;
    }

    private static bool IsNamed( HidDevice device, string name ) {
      if ( string.Equals( device.DevicePath, name, StringComparison.OrdinalIgnoreCase ) ) {
        return true;
      }

      try {
        return string.Equals( device.GetFileSystemName(), name, StringComparison.OrdinalIgnoreCase );
      } catch ( Exception ) {
        return false;
      }
    }

    private static void OnDevicesChanged( object sender, DeviceListChangedEventArgs e ) {
      var list = sender as DeviceList;
      if ( list == null ) {
        return;
      }

      var present = new HashSet<string>( list.GetHidDevices().Select( d => d.DevicePath ) );
      var detached = new List<string>();
      lock ( syncRoot ) {
        foreach ( var path in knownDevices.Keys.Where( p => !present.Contains( p ) ).ToList() ) {
          detached.AddRange( knownDevices[ path ] );
          knownDevices.Remove( path );
        }
      }

      foreach ( var name in detached ) {
        log.DebugFormat( "{0}: устройство отсоединено.", name );
        DeviceDetach?.Invoke( null, new DeviceDetachedEventArgs( name ) );
      }
    }
  }
}
