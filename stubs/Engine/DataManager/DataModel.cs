// Stand-in for the engine platform's data model (DataManager). DataModel keeps the configuration tree of the
// loaded project, the current state vectors and geodata of its objects; Engine.DataController reads them.
// A project is an XML file a person writes (see README):
//   <Project>
//     <SystemTreeNode Kind="Система" Guid="..." Number="1">
//       <SegmentTreeNode Kind="Сегмент" Guid="..." Number="1" Uid="00A1" FirmwareVersion="2.1">
//         <LonPartitionTreeNode Kind="Раздел" Guid="..." Number="1" Mask="FIRE=Пожар;NORMAL=" />
//   ...
// The element is the node's class (Core.tree), Kind the kind of its data (Engine.DevFactory), Mask the events
// it may report (with their labels); Guid, CustomKey, CustomName and NodeImageKey belong to the node and every
// other attribute to its data (Number, Type, SubType, TableID, PartitionNumber, DeviceNumber, ...).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Core.Managment;
using Core.tree;
using DataManager.Events;
using Engine;
using log4net;

namespace DataManager
{
    /// <summary>
    /// Модель данных: проект, загружаемый из файла проекта, и текущие состояния его объектов.
    /// </summary>
    public class DataModel : IDataModel
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Пока проект не применен, состояние - значение по умолчанию (не Loaded).
        /// </summary>
        private volatile DataModelStatus state;

        public event Action AfterLoadProject;

        public event EventHandler<MultiDataEventArgs> NodesEdit;

        public event EventHandler<StatesNodesChangeEventArgs> NodesStatesChanged;

        public event EventHandler<DataEvent> DataNew;

        public event EventHandler<DataEvent> NodeLinksChanged;

        public event EventHandler<DataNodesAddEvent> NodeAdd;

        internal IDictionary<Guid, CustomTreeNode> Nodes { get; private set; } = new Dictionary<Guid, CustomTreeNode>();

        internal ConcurrentDictionary<Guid, BaseStateVector> States { get; } = new ConcurrentDictionary<Guid, BaseStateVector>();

        internal ConcurrentDictionary<Guid, BaseGeodata> Geodata { get; } = new ConcurrentDictionary<Guid, BaseGeodata>();

        public DataModelStatus GetState()
        {
            return state;
        }

        /// <summary>
        /// Текст проекта <paramref name="project"/>: здесь - файл с этим путем.
        /// </summary>
        protected virtual string ReadProject(string project)
        {
            return File.ReadAllText(project);
        }

        internal bool LoadProject(string project)
        {
            try
            {
                var nodes = new Dictionary<Guid, CustomTreeNode>();
                foreach (var element in XElement.Parse(ReadProject(project)).Elements())
                {
                    ReadNode(element, null, nodes);
                }

                Nodes = nodes;
                state = default(DataModelStatus);
                log.Info($"Проект {project}: {nodes.Count} объектов");
                return true;
            }
            catch (Exception e)
            {
                log.Error("Проект " + project + " не загружен", e);
                return false;
            }
        }

        internal void NewProject()
        {
            Nodes = new Dictionary<Guid, CustomTreeNode>();
            state = default(DataModelStatus);
        }

        internal void ApplyProject()
        {
            state = DataModelStatus.Loaded;
            AfterLoadProject?.Invoke();
            DataNew?.Invoke(this, new DataEvent { Reason = Nodes.Keys.ToList() });
        }

        internal void ChangeState(BaseStateVector vector)
        {
            States[vector.NodeGuid] = vector;
            NodesStatesChanged?.Invoke(this, new StatesNodesChangeEventArgs { Items = new[] { vector } });
        }

        private static void ReadNode(XElement element, CustomTreeNode parent, IDictionary<Guid, CustomTreeNode> nodes)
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
                else if (!Fields.TrySet(node, attribute.Name.LocalName, attribute.Value)
                         && !Fields.TrySet(info, attribute.Name.LocalName, attribute.Value))
                {
                    throw new FormatException($"У {nodeType.Name} ({kind}) нет поля {attribute.Name}");
                }
            }

            nodes.Add(node.Guid, node);
            parent?.Children.Add(node);

            foreach (var child in element.Elements())
            {
                ReadNode(child, node, nodes);
            }
        }
    }
}
