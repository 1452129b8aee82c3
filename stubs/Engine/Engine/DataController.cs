// Stand-in for the engine platform's data controller (Engine.DataController): loads a project into the data
// model and answers questions about its configuration tree and the current states of its objects.
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Common;
using Core.Managment;
using Core.tree;
using Core.tree.TreeBuilders;
using DataManager;

namespace Engine
{
    /// <summary>
    /// Доступ к проекту, загруженному в модель данных.
    /// </summary>
    public class DataController
    {
        private readonly DataModel model;

        public DataController(IDataModel dataModel)
        {
            model = (DataModel)dataModel;
        }

        /// <summary>
        /// Загружает проект: "database" - из базы данных (DatabaseDataManager), иначе - файл проекта с этим путем.
        /// </summary>
        public bool LoadProject(string project, ManagmentInfo managmentInfo)
        {
            return model.LoadProject(project);
        }

        /// <summary>
        /// Сохраняет проект: "database" - в базу данных (DatabaseDataManager), иначе - в файл проекта с этим путем.
        /// </summary>
        public bool SaveProject(string project)
        {
            return model.SaveProject(project);
        }

        /// <summary>
        /// Проект в виде файла проекта.
        /// </summary>
        public string GetProjectXml()
        {
            return ProjectXml.Write(model.Nodes.Values);
        }

        /// <summary>
        /// Пустой проект.
        /// </summary>
        public void NewProject(BuilderTypeEnum builderType, KsgTypeEnum ksgType, SystemTypeEnum systemType, ApplicationType applicationType)
        {
            model.NewProject();
        }

        /// <summary>
        /// Вводит загруженный проект в работу: модель становится Loaded и сообщает о новых данных.
        /// </summary>
        public void ApplyProject(ApplicationType applicationType)
        {
            model.ApplyProject();
        }

        /// <summary>
        /// Узел с этим идентификатором; null, если его нет.
        /// </summary>
        public CustomTreeNode GetNode(object sender, Guid guid)
        {
            return model.Nodes.TryGetValue(guid, out var node) ? node : null;
        }

        /// <summary>
        /// Все узлы в порядке дерева.
        /// </summary>
        public IEnumerable<CustomTreeNode> GetAllNodes()
        {
            return model.Nodes.Values.Where(node => node.ParentNode == null)
                .SelectMany(root => new[] { root }.Concat(root.Descendants()));
        }

        internal DataModel Model => model;

        /// <summary>
        /// Добавляет объект с данными <paramref name="info"/> под узел <paramref name="parentGuid"/>.
        /// </summary>
        public CustomTreeNode AddNode(object sender, Guid parentGuid, CustomInfo info)
        {
            return model.AddNode(parentGuid, info);
        }

        /// <summary>
        /// Заменяет данные объекта (управление объекта остается прежним).
        /// </summary>
        public void EditNode(object sender, Guid guid, CustomInfo info)
        {
            model.EditNode(guid, info);
        }

        /// <summary>
        /// Удаляет объект со всеми объектами под ним.
        /// </summary>
        public void RemoveNode(object sender, Guid guid)
        {
            model.RemoveNode(guid);
        }

        /// <summary>
        /// Переносит объект под узел <paramref name="newParentGuid"/>.
        /// </summary>
        public void MoveNode(object sender, Guid guid, Guid newParentGuid)
        {
            model.MoveNode(guid, newParentGuid);
        }

        public ICollection<SystemTreeNode> GetSystemTreeNodes()
        {
            return model.Nodes.Values.OfType<SystemTreeNode>().ToList();
        }

        /// <summary>
        /// Узел контроллера сегмента <paramref name="segmentGuid"/>; null, если его нет.
        /// </summary>
        public ISegmentControlTreeNode GetSegmentControllerNode(object sender, Guid segmentGuid)
        {
            return GetNode(sender, segmentGuid) as ISegmentControlTreeNode;
        }

        /// <summary>
        /// Раздел сегмента с этим номером; null, если его нет.
        /// </summary>
        public CustomTreeNode GetPartitionByPartitionNumber(Guid segmentGuid, int partitionNumber)
        {
            return model.Nodes.Values.OfType<LonPartitionTreeNode>()
                .FirstOrDefault(node => node.SegmentGuid == segmentGuid && node.Info.Number == partitionNumber);
        }

        /// <summary>
        /// Последние векторы состояния объектов.
        /// </summary>
        public IEnumerable<BaseStateVector> GetCurrentStates()
        {
            return model.States.Values.ToList();
        }

        /// <summary>
        /// Последние геоданные объектов <paramref name="nodeGuids"/> (всех, если null).
        /// </summary>
        public IEnumerable<BaseGeodata> GetGeoFor(object sender, ICollection<Guid> nodeGuids)
        {
            return model.Geodata.Values.Where(geodata => nodeGuids == null || nodeGuids.Contains(geodata.NodeGuid)).ToList();
        }
    }
}
