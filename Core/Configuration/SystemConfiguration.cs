namespace Telvanor.Configuration {
  /// <summary>
  /// Системные настройки, читаемые из параметров <see cref="Configuration"/>.
  /// </summary>
  internal class SystemConfiguration: ISystemConfiguration {
    private readonly Configuration configuration;

    public SystemConfiguration( Configuration configuration ) {
      this.configuration = configuration;
    }

    public string TelvanorDevCloudAddress => configuration.GetParameter( nameof(TelvanorDevCloudAddress) );
  }
}
