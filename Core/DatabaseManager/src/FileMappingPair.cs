using System.Reflection;

namespace DatabaseManager {
  /// <summary>
  /// Файл отображения NHibernate: ресурс сборки.
  /// </summary>
  public class FileMappingPair {
    public Assembly AsseblyInfo { get; set; }

    /// <summary>
    /// Имя ресурса в сборке, например "DatabaseMappings.AppRelations.Host.hbm.xml".
    /// </summary>
    public string FileName { get; set; }
  }
}
