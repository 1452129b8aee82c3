namespace DatabaseMappings.AppRelations {
  /// <summary>
  /// Компьютер комплекса.
  /// </summary>
  public class Host {
    public virtual int ID { get; set; }

    public virtual string HostName { get; set; }
  }
}
