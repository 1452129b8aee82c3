// Stand-in for the engine platform's configuration tree (Core.tree): the data of a configuration object.
// The project file (DataManager.DataModel) sets these from the attributes of its node.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Managment;

namespace Core.tree
{
    /// <summary>
    /// Данные объекта конфигурации; вид объекта (InfoKey) выбирает класс данных (Engine.DevFactory).
    /// </summary>
    public class CustomInfo
    {
        public int Number { get; set; }

        /// <summary>
        /// Вид объекта.
        /// </summary>
        public string InfoKey { get; internal set; }

        public string Name { get; set; }

        public string Description { get; internal set; }

        public int Type { get; internal set; }

        public int SubType { get; internal set; }

        /// <summary>
        /// Номер объекта в таблице устройств; -1, если его там нет.
        /// </summary>
        public int TableID { get; internal set; } = -1;

        /// <summary>
        /// Узел, которому принадлежат данные.
        /// </summary>
        internal CustomTreeNode Node { get; set; }

        internal IManagment Managment { get; set; } = new EmptyManagment();

        /// <summary>
        /// Объект - группа браслетов (из проекта).
        /// </summary>
        internal bool BrasletGroup { get; set; }

        public IManagment GetManagmentInterface()
        {
            return Managment;
        }

        public bool IsBrasletGroup()
        {
            return BrasletGroup;
        }

        /// <summary>
        /// Объекты под этим объектом в дереве.
        /// </summary>
        public IEnumerable<Guid> GetRelatedElementsDown()
        {
            return Node == null ? Enumerable.Empty<Guid>() : Node.Children.Select(child => child.Guid);
        }
    }

    /// <summary>
    /// Данные устройства: раздел, в который оно входит, и версия его прошивки.
    /// </summary>
    public class DeviceCustomInfo : CustomInfo
    {
        public int PartitionNumber { get; internal set; }

        public string FirmwareVersion { get; internal set; }
    }

    /// <summary>
    /// Данные контроллера сегмента с уникальным номером.
    /// </summary>
    public class SegmentControllerInfo : DeviceCustomInfo, IUniqueDevice
    {
        internal string Uid { get; set; }

        public string GetUID()
        {
            return Uid;
        }
    }

    /// <summary>
    /// Данные раздела: номер устройства, которому раздел принадлежит.
    /// </summary>
    public class LonPartitionInfo : CustomInfo
    {
        public int DeviceNumber { get; internal set; }
    }

    /// <summary>
    /// Данные выхода (реле) с разделом, которым он управляется.
    /// </summary>
    public class BaseOutputInfo : CustomInfo
    {
        public int PartitionNumber { get; internal set; }
    }

    /// <summary>
    /// Данные радиоустройства: описание его типа и виды четырех аналоговых каналов.
    /// </summary>
    public class BaseStreletcProInfo : DeviceCustomInfo
    {
        internal string DevType { get; set; }

        /// <summary>
        /// Виды аналоговых каналов 1-4 через ";"; пустой - канал не используется.
        /// </summary>
        internal string AnalogTypes { get; set; }

        public string GetDevTypeDescription()
        {
            return DevType;
        }
    }
}
