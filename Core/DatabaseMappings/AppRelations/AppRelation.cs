namespace DatabaseMappings.AppRelations {
  /// <summary>
  /// Программа комплекса (<see cref="Core.Common.ApplicationType"/> как число), запущенная на хосте, и ее порт.
  /// </summary>
  public class AppRelation {
    public virtual int ID { get; set; }

    public virtual int AppID { get; set; }

    public virtual int HostID { get; set; }

    public virtual int Port { get; set; }
  }
}
