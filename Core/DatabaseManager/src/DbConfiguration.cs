using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Core.Configuration {
  /// <summary>
  /// Настройки подключений к базе данных (db.xml). Первое подключение - основное, остальные - дополнительные.
  /// </summary>
  [XmlRoot( "db" )]
  public class DbConfiguration {
    private static readonly XmlSerializer serializer = new XmlSerializer( typeof(DbConfiguration) );

    [XmlElement( "connection" )]
    public List<DbConnectionSettings> Connections { get; set; } = new List<DbConnectionSettings>();

    public static DbConfiguration Load( string fileName ) {
      using ( var stream = File.OpenRead( fileName ) ) {
        return (DbConfiguration)serializer.Deserialize( stream );
      }
    }

    public void Save( string fileName ) {
      using ( var stream = File.Create( fileName ) ) {
        serializer.Serialize( stream, this );
      }
    }
  }

  /// <summary>
  /// Подключение: имя, признак использования и строка подключения FirebirdClient.
  /// </summary>
  public class DbConnectionSettings {
    [XmlAttribute( "name" )]
    public string Name { get; set; }

    [XmlAttribute( "active" )]
    public bool IsActive { get; set; } = true;

    [XmlText]
    public string ConnectionString { get; set; }
  }
}
