// Part of the engine platform stand-in's data model (DataManager): the project in its XML form, read from and
// written to a project file or the database. The form (see README):
//   <Project>
//     <SystemTreeNode Kind="Система" Guid="..." Number="1">
//       <SegmentTreeNode Kind="Сегмент" Guid="..." Number="1" Uid="00A1" FirmwareVersion="2.1">
//         <LonPartitionTreeNode Kind="Раздел" Guid="..." Number="1" Mask="FIRE=Пожар;NORMAL=" />
//   ...
// The element is the node's class (Core.tree), Kind the kind of its data (Engine.DevFactory), Mask the events
// it may report (with their labels); Guid, CustomKey, CustomName and NodeImageKey belong to the node and every
// other attribute to its data (Number, Type, SubType, TableID, PartitionNumber, DeviceNumber, ...); collections of
// objects or Guids (a user's AllowDevices, AccessAreasList, a group's AllowPartitions, ...) hold Guids joined by ";".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Core.Managment;
using Core.tree;
using Engine;

namespace DataManager
{
    internal static class ProjectXml
    {
        private static readonly string[] nodeFields = { "Guid", "CustomKey", "CustomName", "NodeImageKey" };

        internal static IEnumerable<CustomTreeNode> Read(string text)
        {
            var nodes = new List<CustomTreeNode>();
            foreach (var element in XElement.Parse(text).Elements())
            {
                ReadNode(element, null, nodes);
            }

            return nodes;
        }

        internal static string Write(IEnumerable<CustomTreeNode> nodes)
        {
            return new XElement("Project", nodes.Where(node => node.ParentNode == null).Select(WriteNode)).ToString();
        }

        internal static void ReadNode(XElement element, CustomTreeNode parent, ICollection<CustomTreeNode> nodes)
        {
            var nodeType = typeof(CustomTreeNode).Assembly.GetType("Core.tree." + element.Name.LocalName);
            if (nodeType == null || !typeof(CustomTreeNode).IsAssignableFrom(nodeType))
            {
                throw new FormatException("Неизвестный узел " + element.Name.LocalName);
            }

            var kind = (string)element.Attribute("Kind");
            var info = ApplicationManager.Instance.GetDevFactory().GetCustomInfoByKey(kind)
                       ?? throw new FormatException("Неизвестный вид объекта " + kind);

            var node = (CustomTreeNode)Activator.CreateInstance(nodeType);
            node.Guid = Guid.NewGuid();
            node.Info = info;
            node.ParentNode = parent;
            info.Node = node;

            foreach (var attribute in element.Attributes().Where(a => a.Name != "Kind"))
            {
                if (attribute.Name == "Mask")
                {
                    info.Managment = new ItemManagment(attribute.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(item => item.Split('='))
                        .ToDictionary(item => (ManagmentItemEvent)Enum.Parse(typeof(ManagmentItemEvent), item[0].Trim()),
                            item => item.Length > 1 ? item[1] : string.Empty));
                }
                else if (!(nodeFields.Contains(attribute.Name.LocalName) ? Fields.TrySet(node, attribute.Name.LocalName, attribute.Value)
                             : Fields.TrySet(info, attribute.Name.LocalName, attribute.Value)))
                {
                    throw new FormatException($"У {nodeType.Name} ({kind}) нет поля {attribute.Name}");
                }
            }

            nodes.Add(node);
            parent?.Children.Add(node);

            foreach (var child in element.Elements())
            {
                ReadNode(child, node, nodes);
            }
        }

        /// <summary>
        /// Узел со всеми полями, которые читает ReadNode, если они не такие, как у новых данных его вида.
        /// </summary>
        private static XElement WriteNode(CustomTreeNode node)
        {
            var element = new XElement(node.GetType().Name, new XAttribute("Kind", node.Info.InfoKey));
            foreach (var name in nodeFields)
            {
                element.Add(Field(node, name, null));
            }

            if (node.Info.Managment is ItemManagment managment)
            {
                element.SetAttributeValue("Mask", string.Join(";", managment.GetAllowedMask().Select(pair => pair.Key + "=" + pair.Value)));
            }

            var fresh = ApplicationManager.Instance.GetDevFactory().GetCustomInfoByKey(node.Info.InfoKey);
            var properties = node.Info.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(property => property.CanWrite && property.Name != "InfoKey"
                                   && TypeDescriptor.GetConverter(property.PropertyType).CanConvertFrom(typeof(string)));
            foreach (var property in properties)
            {
                element.Add(Field(node.Info, property.Name, fresh));
            }

            foreach (var property in node.Info.GetType().GetProperties())
            {
                var guids = Fields.JoinGuids(property.GetValue(node.Info));
                if (guids != null)
                {
                    element.SetAttributeValue(property.Name, guids);
                }
            }

            element.Add(node.Children.Select(WriteNode));
            return element;
        }

        private static XAttribute Field(object target, string name, object fresh)
        {
            var property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var value = property.GetValue(target);
            if (value == null || fresh != null && Equals(value, property.GetValue(fresh)))
            {
                return null;
            }

            return new XAttribute(name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
        }
    }
}
