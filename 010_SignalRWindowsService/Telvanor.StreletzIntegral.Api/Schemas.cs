/*
 * Describes object plans for clients. LightSchemaDtoInfo is one plan and forms a tree through its
 * nullable ParentId. SchemaDeviceInfo places a configuration object at X, Y and Z on a plan.
 * ViewerSchemaGeoLinksInfo lists point pairs that tie plan coordinates to latitude and longitude
 * for one SchemaId.
 */
using System;
using System.Collections.Generic;

namespace Telvanor.StreletzIntegral.Api.Types
{
    /// <summary>
    /// Схема (план) объекта
    /// </summary>
    public class LightSchemaDtoInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null marks a plan with no parent plan.
        /// </summary>
        public int? ParentId { get; set; }
        public double Scale { get; set; }
    }

    /// <summary>
    /// Устройство на схеме
    /// </summary>
    public class SchemaDeviceInfo
    {
        public Guid ObjectGuid { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// Привязка схемы к карте
    /// </summary>
    public class ViewerSchemaGeoLinksInfo
    {
        public int SchemaId { get; set; }
        public List<SchemaGeoLinkInfo> SchemaGeoLinks { get; set; }
    }

    public class SchemaGeoLinkInfo
    {
        public double SchemaX { get; set; }
        public double SchemaY { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
