namespace Core.Common {
  /// <summary>
  /// Виды программ комплекса.
  /// </summary>
  public enum ApplicationType {
    Integral,
    BackupMaintenance,
  }
}
