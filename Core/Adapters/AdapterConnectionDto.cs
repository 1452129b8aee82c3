namespace Core.Adapters {
  /// <summary>
  /// Параметры подключения адаптера, разобранные из его URI (см. <see cref="AdapterUrlConverter"/>).
  /// </summary>
  public class AdapterConnectionDto {
    /// <summary>
    /// Идентификатор туннеля или null.
    /// </summary>
    public object Tunnel { get; set; }

    /// <summary>
    /// IP-адрес Ethernet-интерфейса устройства или null.
    /// </summary>
    public string ConnectionIpAddr { get; set; }

    /// <summary>
    /// TCP-порт Ethernet-интерфейса устройства.
    /// </summary>
    public int? ConnectionIpPort { get; set; }

    /// <summary>
    /// По Ethernet работать по USB-схеме (ethernet+usb) вместо webi.
    /// </summary>
    public bool ForceUsbScheme { get; set; }

    /// <summary>
    /// Имя USB HID-устройства или null.
    /// </summary>
    public string UsbDevice { get; set; }

    /// <summary>
    /// Серийный номер устройства для облака или null.
    /// </summary>
    public string SerialNumber { get; set; }
  }
}
