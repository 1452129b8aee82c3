/*
 * Defines the shared API types for configuration objects. IObjectToken ties a DTO to its
 * configuration object by ObjectGuid, and Info and State are the descriptive and UI-state halves
 * that BaseStateInfo pairs. LogicalObjectInfo adds child object guids, and AccessAreaInfo adds map
 * vertices as GeoPoint objects. GeoObjectInfo instead holds its vertices as raw double arrays.
 * Geodata is a tracked object's position report, and TimeSpanTypeEnum picks the period of a track
 * query.
 */
using System;
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types
{
    /// <summary>
    /// Объект API, относящийся к объекту конфигурации
    /// </summary>
    public interface IObjectToken
    {
        /// <summary>
        /// Declared get-only, so implementers are free to add a setter, as the implementing classes
        /// in these files do.
        /// </summary>
        Guid ObjectGuid { get; }
    }

    /// <summary>
    /// Базовая информация об объекте конфигурации
    /// </summary>
    public class Info : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public int Subtype { get; set; }
    }

    /// <summary>
    /// Состояние объекта для UI
    /// </summary>
    public class State : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        /// <summary>
        /// A separate object of boolean flags, so several event conditions can be set at once
        /// alongside the single state text and code.
        /// </summary>
        public StateFlags Flags { get; set; }
        public string ObjectState { get; set; }
        public int ObjectStateCode { get; set; }
        public string ObjectStateCssColor { get; set; }
    }

    /// <summary>
    /// Флаги событий объекта
    /// </summary>
    public class StateFlags
    {
        public bool WarningGuard { get; set; }
        public bool WarningPanic { get; set; }
        public bool WarningCompulsion { get; set; }
        public bool WarningFire { get; set; }
        public bool WarningFireAttension { get; set; }
        public bool WarningTechnological { get; set; }
        public bool Break { get; set; }
        public bool DelaysGuardOn { get; set; }
        public bool DelaysDelay { get; set; }
        public bool DelaysReGuard { get; set; }
        public bool DisrepairsDisrepair { get; set; }
        public bool DisrepairsBreaking { get; set; }
        public bool DisrepairsRound { get; set; }
        public bool Activation { get; set; }
        public bool Block { get; set; }
        public bool ExtiguisherZoneFire { get; set; }
        public bool SuccessfulStart { get; set; }
    }

    /// <summary>
    /// Implements no IObjectToken itself; its guid is reached through Info or State, which are
    /// expected to describe the same object.
    /// </summary>
    public class BaseStateInfo
    {
        public Info Info { get; set; }
        public State State { get; set; }
    }

    /// <summary>
    /// Логический объект с его дочерними объектами
    /// </summary>
    public class LogicalObjectInfo : BaseStateInfo
    {
        /// <summary>
        /// Holds only the children's guids, not the child objects, so a client resolves them
        /// against objects it already has.
        /// </summary>
        public List<Guid> ChildObjectsList { get; set; }
    }

    /// <summary>
    /// Зона доступа с вершинами на карте
    /// </summary>
    public class AccessAreaInfo : LogicalObjectInfo
    {
        /// <summary>
        /// Each vertex has named Latitude and Longitude fields, unlike GeoObjectInfo, where the
        /// order inside each array is by convention only.
        /// </summary>
        public List<GeoPoint> Vertices { get; set; }
    }

    public class GeoPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Геообъект: вершины [широта, долгота]
    /// </summary>
    public class GeoObjectInfo
    {
        public List<double[]> Vertices { get; set; }
        public Info Info { get; set; }
    }

    /// <summary>
    /// Геоданные отслеживаемого объекта
    /// </summary>
    public class Geodata : IObjectToken
    {
        public Guid ObjectGuid { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Precision { get; set; }
        /// <summary>
        /// Not nullable, unlike AnalogValuesState.TimePoint, so every position report carries a
        /// time.
        /// </summary>
        public DateTime TimePoint { get; set; }
        public bool GnssOn { get; set; }
        public double Altitude { get; set; }
        public double Rate { get; set; }
        public double AvgSpeed { get; set; }
        public double Distance { get; set; }
        public double Duration { get; set; }
        public int GeodataSource { get; set; }
        public bool CoordinatesFixed { get; set; }
        public int LocalSchemaId { get; set; }
    }

    /// <summary>
    /// Промежуток времени запроса трека
    /// </summary>
    public enum TimeSpanTypeEnum
    {
        Hour1,
        Hour4,
        Hour8,
        Hour24,
        /// <summary>
        /// Range carries no bounds of its own, while the other members are fixed lengths named by
        /// their hours.
        /// </summary>
        Range
    }
}
