namespace Core.Gis {
  /// <summary>
  /// Точка на карте (широта и долгота в градусах).
  /// </summary>
  public class GeoPoint {
    /// <summary>
    /// Заданы ли координаты точки.
    /// </summary>
    public bool IsAssigned { get; set; }

    public double Lat { get; set; }

    public double Lng { get; set; }
  }
}
