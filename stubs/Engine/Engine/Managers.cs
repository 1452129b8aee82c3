// Stand-in for the engine platform's managers (Engine): the factories of object kinds and event parsers, the
// image store, the event manager and the event source interface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.Events;
using Core.tree;
using CustomEntities.Managment;
using log4net;

namespace Engine
{
    /// <summary>
    /// Источник событий оборудования.
    /// </summary>
    public interface IBaseHWEventManager
    {
        event Action<IEnumerable<CustomEventDescriptor>> GotEvent;

        void Start();
    }

    /// <summary>
    /// Виды объектов конфигурации: по виду создаются данные объекта.
    /// </summary>
    public class DevFactory
    {
        private readonly Dictionary<string, Type> kinds = new Dictionary<string, Type>
        {
            { "Система", typeof(CustomInfo) },
            { "Сегмент", typeof(SegmentControllerInfo) },
            { "Раздел", typeof(LonPartitionInfo) },
            { "Устройство", typeof(DeviceCustomInfo) },
            { "Выход", typeof(BaseOutputInfo) },
            { "Радиоустройство", typeof(BaseStreletcProInfo) },
            { "Зона доступа", typeof(AccessArea) },
            { "Геозона", typeof(GeoArea) },
            { "Пользователь", typeof(HWUser) },
            { "Группа пользователей", typeof(HWUserGroup) },
            { "Группа системных пользователей", typeof(HWUserGroup) }
        };

        /// <summary>
        /// Известные виды объектов.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            lock (kinds)
            {
                return kinds.Keys.ToList();
            }
        }

        /// <summary>
        /// Новые данные объекта этого вида; null, если вид неизвестен.
        /// </summary>
        public CustomInfo GetCustomInfoByKey(string key)
        {
            Type type;
            lock (kinds)
            {
                if (key == null || !kinds.TryGetValue(key, out type))
                {
                    return null;
                }
            }

            var info = (CustomInfo)Activator.CreateInstance(type);
            info.InfoKey = key;
            return info;
        }

        /// <summary>
        /// Добавляет вид объекта (из модуля расширения).
        /// </summary>
        internal void Register(string key, Type infoType)
        {
            lock (kinds)
            {
                kinds[key] = infoType;
            }
        }
    }

    /// <summary>
    /// Разборщики событий. События заменителя приходят от сервера уже разобранными (с ключом текста),
    /// поэтому разборщиков, которые надо записать в базу данных, нет.
    /// </summary>
    public class EventParserFactory
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public void SynchronizeWithDb()
        {
            log.Debug("Разборщиков событий для записи в базу данных нет");
        }
    }

    /// <summary>
    /// Изображения программы (значки модулей расширения по именам).
    /// </summary>
    public class ResourceManager
    {
        private readonly Dictionary<string, byte[]> icons = new Dictionary<string, byte[]>();

        public void AddIcons(IDictionary<string, byte[]> newIcons)
        {
            lock (icons)
            {
                foreach (var icon in newIcons)
                {
                    icons[icon.Key] = icon.Value;
                }
            }
        }
    }

    /// <summary>
    /// Менеджер событий программы (хранит реестр; события разносит менеджер событий оборудования).
    /// </summary>
    public class EventManager
    {
    }

    /// <summary>
    /// Геоданные объекта слежения.
    /// </summary>
    public class BaseGeodata
    {
        public Guid NodeGuid { get; set; }

        public double Latitude { get; set; }

        public double Lonitude { get; set; }

        public double Precisiond { get; set; }

        public DateTime TimePoint { get; set; } = DateTime.Now;

        public bool GnssOn { get; set; }

        public double Altitude { get; set; }

        public double Rate { get; set; }

        public double AvgSpeed { get; set; }

        public double Distance { get; set; }

        public double Duration { get; set; }

        public int GeodataSource { get; set; }

        public bool CoordinatesOk { get; set; }

        public int LocalSchema { get; set; }
    }

    /// <summary>
    /// Схема объекта (кратко).
    /// </summary>
    public class LightSchemaDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int ParentId { get; set; }

        public double Scale { get; set; }
    }

    /// <summary>
    /// Объект на схеме.
    /// </summary>
    public class LightSchemaObjectDto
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
    /// Привязка схемы к карте.
    /// </summary>
    public class ViewerSchemaGeoLinks
    {
        public int SchemaId { get; set; }

        public List<SchemaGeoLink> SchemaGeoLinks { get; set; } = new List<SchemaGeoLink>();
    }

    /// <summary>
    /// Точка схемы и ее место на карте.
    /// </summary>
    public class SchemaGeoLink
    {
        public double SchemaX { get; set; }

        public double SchemaY { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
