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

        internal IEnumerable<CustomTreeNode> GetNodes()
        {
            return model.Nodes.Values;
        }

        internal DataModel Model => model;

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
