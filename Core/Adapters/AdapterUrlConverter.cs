using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Core.Adapters {
  /// <summary>
  /// Разбор URI адаптера вида
  /// <c>lon://[пароль@]имя-или-ip[:порт]/[?ip=адрес[:порт]&amp;usb=устройство&amp;sn=серийный-номер&amp;tunnel=id&amp;scheme=usb]</c>.
  /// </summary>
  /// <remarks>
  /// Если хост URI — IP-адрес, он и есть адрес Ethernet-интерфейса (порт из URI); иначе это имя адаптера,
  /// а адрес задается параметром ip. scheme=usb — Ethernet по USB-схеме. Пароль (неэкранированный)
  /// передается дальше только как MD5.
  /// Для URI другой схемы (в т.ч. имени USB-устройства, которое Mono разбирает как file://) конструктор
  /// бросает <see cref="ArgumentException"/>.
  /// </remarks>
  public class AdapterUrlConverter {
    /// <summary>
    /// Схема URI адаптера.
    /// </summary>
    private const string Scheme = "lon";

    public AdapterUrlConverter( Uri uri ) {
      if ( uri == null ) {
        throw new ArgumentNullException( nameof(uri) );
      }

      if ( !uri.IsAbsoluteUri || !string.Equals( uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase ) ) {
        throw new ArgumentException( "Не URI адаптера: " + GetHumanReadableAdapterName( uri.OriginalString ), nameof(uri) );
      }

      var dto = new AdapterConnectionDto();
      if ( IPAddress.TryParse( uri.Host, out _ ) ) {
        dto.ConnectionIpAddr = uri.Host;
        dto.ConnectionIpPort = uri.IsDefaultPort ? (int?) null : uri.Port;
      }

      foreach ( string pair in uri.Query.TrimStart( '?' ).Split( new[] { '&' }, StringSplitOptions.RemoveEmptyEntries ) ) {
        int eq = pair.IndexOf( '=' );
        string name = Uri.UnescapeDataString( eq < 0 ? pair : pair.Substring( 0, eq ) ).ToLowerInvariant();
        string value = eq < 0 ? string.Empty : Uri.UnescapeDataString( pair.Substring( eq + 1 ) );
        switch ( name ) {
          case "ip":
            int colon = value.LastIndexOf( ':' );
            if ( colon > 0 ) {
              dto.ConnectionIpPort = int.Parse( value.Substring( colon + 1 ) );
              value = value.Substring( 0, colon );
            }

            dto.ConnectionIpAddr = IPAddress.Parse( value ).ToString();
            break;
          case "port":
            dto.ConnectionIpPort = int.Parse( value );
            break;
          case "usb":
            dto.UsbDevice = value;
            break;
          case "sn":
            dto.SerialNumber = value;
            break;
          case "tunnel":
            dto.Tunnel = value;
            break;
          case "scheme":
            dto.ForceUsbScheme = string.Equals( value, "usb", StringComparison.OrdinalIgnoreCase );
            break;
          default:
            throw new ArgumentException( "Неизвестный параметр URI адаптера: " + name, nameof(uri) );
        }
      }

      string password = Uri.UnescapeDataString( uri.UserInfo );
      using ( var md5 = MD5.Create() ) {
        ConnectionPasswordMd5Code = md5.ComputeHash( Encoding.UTF8.GetBytes( password ) );
      }

      ConnectionParams = dto;
      // Без параметров запроса; имя пользователя остается, чтобы в URI был сегмент "@хост/".
      CorrectedUri = new Uri( $"{Scheme}://{uri.UserInfo}@{uri.Authority}/" );
    }

    /// <summary>
    /// Разобранные параметры подключения.
    /// </summary>
    public AdapterConnectionDto ConnectionParams { get; }

    /// <summary>
    /// MD5 пароля доступа к устройству (16 байт; пароль пустой, если в URI его нет).
    /// </summary>
    public byte[] ConnectionPasswordMd5Code { get; }

    /// <summary>
    /// URI адаптера без параметров запроса: <c>lon://пароль@хост[:порт]/</c>.
    /// </summary>
    public Uri CorrectedUri { get; }

    /// <summary>
    /// Имя адаптера для логов и сообщений: URI без пароля, прочие имена как есть.
    /// </summary>
    public static string GetHumanReadableAdapterName( string adapterName ) {
      if ( adapterName == null ) {
        return string.Empty;
      }

      if ( Uri.TryCreate( adapterName, UriKind.Absolute, out var uri ) && !string.IsNullOrEmpty( uri.UserInfo ) ) {
        return new UriBuilder( uri ) { UserName = string.Empty, Password = string.Empty }.Uri.ToString();
      }

      return adapterName;
    }
  }
}
