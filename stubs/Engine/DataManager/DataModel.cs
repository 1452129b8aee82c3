// Stand-in for the engine platform's data model (DataManager). DataModel keeps the configuration tree of the
// loaded project (ProjectXml gives its form; the project is a file here, DatabaseDataModel adds the database),
// the current state vectors and geodata of its objects; Engine.DataController reads and edits them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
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

        internal ConcurrentDictionary<Guid, CustomTreeNode> Nodes { get; private set; } = new ConcurrentDictionary<Guid, CustomTreeNode>();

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

        /// <summary>
        /// Записывает текст проекта <paramref name="project"/>: здесь - в файл с этим путем.
        /// </summary>
        protected virtual void WriteProject(string project, string text)
        {
            File.WriteAllText(project, text);
        }

        internal bool LoadProject(string project)
        {
            try
            {
                var nodes = new ConcurrentDictionary<Guid, CustomTreeNode>(ProjectXml.Read(ReadProject(project)).ToDictionary(node => node.Guid));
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

        internal bool SaveProject(string project)
        {
            try
            {
                WriteProject(project, ProjectXml.Write(Nodes.Values));
                return true;
            }
            catch (Exception e)
            {
                log.Error("Проект " + project + " не сохранен", e);
                return false;
            }
        }

        internal void NewProject()
        {
            Nodes = new ConcurrentDictionary<Guid, CustomTreeNode>();
            state = default(DataModelStatus);
        }

        internal void ApplyProject()
        {
            state = DataModelStatus.Loaded;
            AfterLoadProject?.Invoke();
            DataNew?.Invoke(this, new DataEvent { Reason = Nodes.Keys.ToList() });
        }

        internal CustomTreeNode AddNode(Guid parentGuid, CustomInfo info)
        {
            var parent = Nodes[parentGuid];
            var node = new CustomTreeNode { Guid = Guid.NewGuid(), Info = info, ParentNode = parent };
            info.Node = node;
            lock (parent.Children)
            {
                parent.Children.Add(node);
            }

            Nodes[node.Guid] = node;
            NodeAdd?.Invoke(this, new DataNodesAddEvent { Guids = new List<DataNodeAdded> { new DataNodeAdded { NodeGuid = node.Guid } } });
            return node;
        }

        /// <summary>
        /// Добавляет под узел <paramref name="parentGuid"/> объект, записанный как в файле проекта (с объектами под ним).
        /// </summary>
        internal void AddProjectNodes(Guid parentGuid, string xml)
        {
            var parent = Nodes[parentGuid];
            var added = new List<CustomTreeNode>();
            lock (parent.Children)
            {
                ProjectXml.ReadNode(XElement.Parse(xml), parent, added);
            }

            added.ForEach(node => Nodes[node.Guid] = node);
            NodeAdd?.Invoke(this, new DataNodesAddEvent { Guids = added.Select(node => new DataNodeAdded { NodeGuid = node.Guid }).ToList() });
        }

        internal void EditNode(Guid guid, CustomInfo info)
        {
            var node = Nodes[guid];
            info.Node = node;
            info.Managment = node.Info.Managment;
            node.Info = info;
            NodesEdit?.Invoke(this, new MultiDataEventArgs { Items = new Dictionary<Guid, object> { { guid, info } } });
        }

        internal void RemoveNode(Guid guid)
        {
            var node = Nodes[guid];
            foreach (var removed in node.Descendants().Concat(new[] { node }).ToList())
            {
                Nodes.TryRemove(removed.Guid, out _);
            }

            if (node.ParentNode != null)
            {
                lock (node.ParentNode.Children)
                {
                    node.ParentNode.Children.Remove(node);
                }
            }
        }

        internal void MoveNode(Guid guid, Guid newParentGuid)
        {
            var node = Nodes[guid];
            var parent = Nodes[newParentGuid];
            if (node.ParentNode != null)
            {
                lock (node.ParentNode.Children)
                {
                    node.ParentNode.Children.Remove(node);
                }
            }

            node.ParentNode = parent;
            lock (parent.Children)
            {
                parent.Children.Add(node);
            }

            NodeLinksChanged?.Invoke(this, new DataEvent { ParentGuid = newParentGuid, Guid = guid, Reason = new[] { guid } });
        }

        internal void ChangeState(BaseStateVector vector)
        {
            States[vector.NodeGuid] = vector;
            NodesStatesChanged?.Invoke(this, new StatesNodesChangeEventArgs { Items = new[] { vector } });
        }

    }
}
