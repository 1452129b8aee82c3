// Stand-in for the engine platform's configuration tree (Core.tree): the nodes of the tree that
// Engine.DataController holds.
using System;
using System.Collections.Generic;

namespace Core.tree
{
    /// <summary>
    /// Узел дерева конфигурации.
    /// </summary>
    public class CustomTreeNode
    {
        public Guid Guid { get; internal set; }

        public CustomInfo Info { get; internal set; }

        /// <summary>
        /// Имя объекта, данное пользователем.
        /// </summary>
        public string CustomKey { get; internal set; }

        /// <summary>
        /// Описание объекта, данное пользователем.
        /// </summary>
        public string CustomName { get; internal set; }

        public string NodeImageKey { get; internal set; }

        public CustomTreeNode ParentNode { get; internal set; }

        internal List<CustomTreeNode> Children { get; } = new List<CustomTreeNode>();

        public Guid ParentGuid => ParentNode?.Guid ?? Guid.Empty;

        /// <summary>
        /// Сегмент, в который входит узел (или сам узел сегмента).
        /// </summary>
        public CustomTreeNode Segment => Find<SegmentTreeNode>();

        public Guid SegmentGuid => Segment?.Guid ?? Guid.Empty;

        public Guid SystemGuid => Find<SystemTreeNode>()?.Guid ?? Guid.Empty;

        /// <summary>
        /// Вид, номер и имя объекта.
        /// </summary>
        public string Text => $"{Info.InfoKey} {Info.Number} {CustomKey}".TrimEnd();

        private CustomTreeNode Find<T>() where T : CustomTreeNode
        {
            var node = this;
            while (node != null && !(node is T))
            {
                node = node.ParentNode;
            }

            return node;
        }

        internal IEnumerable<CustomTreeNode> Descendants()
        {
            foreach (var child in Children)
            {
                yield return child;
                foreach (var node in child.Descendants())
                {
                    yield return node;
                }
            }
        }
    }

    /// <summary>
    /// Узел системы.
    /// </summary>
    public class SystemTreeNode : CustomTreeNode
    {
    }

    /// <summary>
    /// Узел сегмента; он же узел контроллера сегмента.
    /// </summary>
    public interface ISegmentControlTreeNode
    {
        Guid Guid { get; }

        CustomInfo Info { get; }

        CustomTreeNode GetDeviceNode();

        DeviceCustomInfo GetDeviceInfo();
    }

    /// <summary>
    /// Узел сегмента: контроллер сегмента и устройства под ним.
    /// </summary>
    public class SegmentTreeNode : CustomTreeNode, ISegmentControlTreeNode
    {
        public CustomTreeNode GetDeviceNode()
        {
            return this;
        }

        public DeviceCustomInfo GetDeviceInfo()
        {
            return Info as DeviceCustomInfo;
        }

        /// <summary>
        /// Устройство сегмента с номером <paramref name="id"/>; Guid.Empty, если его нет.
        /// </summary>
        public Guid GetGuidFromID(int id)
        {
            foreach (var node in Descendants())
            {
                if (node.Info is DeviceCustomInfo && node.Info.Number == id)
                {
                    return node.Guid;
                }
            }

            return Guid.Empty;
        }
    }

    /// <summary>
    /// Узел раздела.
    /// </summary>
    public class LonPartitionTreeNode : CustomTreeNode
    {
        public LonPartitionInfo PartitionInfo => Info as LonPartitionInfo;
    }

    /// <summary>
    /// Узел группы реле.
    /// </summary>
    public class RelayGroupTreeNode : CustomTreeNode
    {
    }

    /// <summary>
    /// Узел радиорасширителя (приемника радиоустройств).
    /// </summary>
    public class StreletcProRRITreeNode : CustomTreeNode
    {
    }

    /// <summary>
    /// Узел радиоустройства под радиорасширителем.
    /// </summary>
    public class StreletcProChildTreeNode : CustomTreeNode
    {
    }
}
