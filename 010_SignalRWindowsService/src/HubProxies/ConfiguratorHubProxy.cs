/*
 * Serves configuration requests for one client connection against the engine's DataController.
 * Each request method first checks through CommonStorage that the connection passed the user
 * check. Read methods return null for an unchecked connection and otherwise filter tree nodes and
 * turn them into API objects through Utilities. Change commands go through Execute, which stamps
 * the command token, runs the change and turns any exception into an Error result with the
 * exception's message, including a failed check and a failed Find lookup. A single instance is
 * built lazily and dropped by FinalizeInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.tree;
using CustomEntities.Managment;
using Engine;
using log4net;
using SignalRWindowsService.Common;
using Telvanor.StreletzIntegral.Api.Types;
using Telvanor.StreletzIntegral.Api.Types.CommadResults;

namespace SignalRWindowsService.HubProxies
{
    /// <summary>
    /// Работа ConfiguratorHub над конфигурацией движка: пользователи и группы, списки объектов,
    /// применение и сохранение конфигурации. Объекты API переводятся через Utilities.
    /// </summary>
    public class ConfiguratorHubProxy
    {
        /// <summary>
        /// Named after the declaring type; Execute writes every failed command here with its token
        /// and the full exception.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>Ключ фабрики устройств для групп системных пользователей (см. Utilities.ConvertSysUserGroupInfo)</summary>
        private const string SysUserGroupKey = "Группа системных пользователей";

        /// <summary>
        /// Set on the first Instance access and cleared by FinalizeInstance; the proxy has no
        /// instance fields, so dropping it loses no state.
        /// </summary>
        private static ConfiguratorHubProxy instance;

        public static ConfiguratorHubProxy Instance => instance ?? (instance = new ConfiguratorHubProxy());

        public static void FinalizeInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Looked up on every use rather than cached, so each call works on whatever controller
        /// ApplicationManager holds at that moment.
        /// </summary>
        private static DataController DataController => ApplicationManager.Instance.GetDataController();

        public string GetXmlConfiguration(string connectionId)
        {
            return !IsLoggedIn(connectionId) ? null : DataController.GetProjectXml();
        }

        public List<ExportedKeyInfo> GetConfigurationTypes(string connectionId)
        {
            // Each factory key becomes one entry with Key and Name both set to it; for example, a
            // factory with 3 keys yields 3 entries.
            return !IsLoggedIn(connectionId) ? null : ApplicationManager.Instance.GetDevFactory().GetKeys()
                .Select(key => new ExportedKeyInfo { Key = key, Name = key })
                .ToList();
        }

        public ApiBaseCommandResult DeleteUser(string connectionId, Guid commandToken, Guid userGuid)
        {
            return Execute(connectionId, new ApiBaseCommandResult(), commandToken, () =>
            {
                // Find throws when the guid is missing or its node does not hold an HWUser;
                // Execute turns that into an Error result, and RemoveNode is never called.
                DataController.RemoveNode(this, Find<HWUser>(userGuid).Guid);
            });
        }

        public ApiBaseCommandResult MoveUser(string connectionId, Guid commandToken, Guid userGuid, Guid newUserGroupGuid)
        {
            return Execute(connectionId, new ApiBaseCommandResult(), commandToken, () =>
            {
                // Both lookups run before MoveNode is called, so a wrong user guid or group guid
                // fails the command without moving anything.
                DataController.MoveNode(this, Find<HWUser>(userGuid).Guid, Find<HWUserGroup>(newUserGroupGuid).Guid);
            });
        }

        public ApiAddCommandResult AddUser(string connectionId, Guid commandToken, Guid userGroupGuid, UserInfo userInfo)
        {
            // Created outside Execute so that the lambda can write the new node's guid into the
            // same object Execute returns; on failure ObjectGuid stays Guid.Empty.
            var result = new ApiAddCommandResult();
            return Execute(connectionId, result, commandToken, () =>
            {
                var group = Find<HWUserGroup>(userGroupGuid);
                result.ObjectGuid = DataController.AddNode(this, group.Guid, Utilities.ConvertUserInfo(userInfo)).Guid;
            });
        }

        public ApiBaseCommandResult UpdateUser(string connectionId, Guid commandToken, UserInfo userInfo)
        {
            return Execute(connectionId, new ApiBaseCommandResult(), commandToken, () =>
            {
                // The user is located by the guid inside userInfo itself, so the request has no
                // separate guid argument to disagree with it.
                DataController.EditNode(this, Find<HWUser>(userInfo.ObjectGuid).Guid, Utilities.ConvertUserInfo(userInfo));
            });
        }

        public ApiBaseCommandResult UpdateUserGroup(string connectionId, Guid commandToken, UserGroupInfo userGroupInfo)
        {
            return Execute(connectionId, new ApiBaseCommandResult(), commandToken, () =>
            {
                var group = Find<HWUserGroup>(userGroupInfo.ObjectGuid);
                // The converter is picked by the existing group's factory key, so one
                // UserGroupInfo shape serves both system and segment groups.
                DataController.EditNode(this, group.Guid, IsSysUserGroup(group)
                    ? Utilities.ConvertSysUserGroupInfo(userGroupInfo)
                    : Utilities.ConvertUserGroupInfo(userGroupInfo));
            });
        }

        /// <summary>
        /// Группы системных пользователей; groupGuid, если задан, оставляет только эту группу
        /// </summary>
        public IEnumerable<UserGroupInfo> GetSysUserGroups(string connectionId, Guid groupGuid)
        {
            // With Guid.Empty every system group is returned; with a specific guid, at most that
            // one. A guid that matches nothing gives an empty result, not null.
            return !IsLoggedIn(connectionId) ? null : Utilities.GetUserGroupApiInfos(DataController.GetAllNodes()
                .Where(node => node.Info is HWUserGroup && IsSysUserGroup(node))
                .Where(node => groupGuid == Guid.Empty || node.Guid == groupGuid)
                .ToList());
        }

        public IEnumerable<UserInfo> GetSysUsers(string connectionId, Guid groupGuid)
        {
            // Only direct children of groupGuid, matched on ParentGuid, are passed to
            // Utilities.GetUserInfos.
            return !IsLoggedIn(connectionId) ? null : Utilities.GetUserInfos(ChildNodes(groupGuid));
        }

        public ApiAddCommandResult AddSysUserGroup(string connectionId, Guid commandToken, UserGroupInfo userGroupInfo)
        {
            var result = new ApiAddCommandResult();
            return Execute(connectionId, result, commandToken, () =>
            {
                // First throws InvalidOperationException when no SystemTreeNode exists, which
                // Execute reports as an Error; otherwise new system groups go under the first
                // system node found.
                var system = DataController.GetAllNodes().OfType<SystemTreeNode>().First();
                result.ObjectGuid = DataController.AddNode(this, system.Guid, Utilities.ConvertSysUserGroupInfo(userGroupInfo)).Guid;
            });
        }

        public ApiBaseCommandResult DeleteGroup(string connectionId, Guid commandToken, Guid groupGuid)
        {
            return Execute(connectionId, new ApiBaseCommandResult(), commandToken, () =>
            {
                DataController.RemoveNode(this, Find<HWUserGroup>(groupGuid).Guid);
            });
        }

        public IEnumerable<Info> GetSegments(string connectionId)
        {
            // Filters on the node's own type, whereas GetAccessAreas below filters on the type of
            // node.Info.
            return !IsLoggedIn(connectionId) ? null : Utilities.CreateInfos(DataController.GetAllNodes().Where(node => node is SegmentTreeNode).ToList());
        }

        public IEnumerable<UserGroupInfo> GetSegmentUserGroups(string connectionId, Guid segmentGuid)
        {
            return !IsLoggedIn(connectionId) ? null : Utilities.GetUserGroupApiInfos(ChildNodes(segmentGuid));
        }

        public IEnumerable<UserInfo> GetSegmentUsers(string connectionId, Guid groupGuid)
        {
            return !IsLoggedIn(connectionId) ? null : Utilities.GetUserInfos(ChildNodes(groupGuid));
        }

        public ApiAddCommandResult AddSegmentGroup(string connectionId, Guid commandToken, Guid segmentGuid, UserGroupInfo userGroupInfo)
        {
            var result = new ApiAddCommandResult();
            return Execute(connectionId, result, commandToken, () =>
            {
                // Checks the node's own type, not node.Info as Find does; a missing guid and a
                // non-segment node both end in this ArgumentException.
                if (!(DataController.GetNode(this, segmentGuid) is SegmentTreeNode segment))
                {
                    throw new ArgumentException("Сегмент не найден: " + segmentGuid);
                }

                result.ObjectGuid = DataController.AddNode(this, segment.Guid, Utilities.ConvertUserGroupInfo(userGroupInfo)).Guid;
            });
        }

        public IEnumerable<Info> GetPartitions(string connectionId, Guid segmentGuid)
        {
            // Matched on each node's SegmentGuid rather than ParentGuid, so nodes need not be
            // direct children of the segment node.
            return !IsLoggedIn(connectionId) ? null : Utilities.CreateInfos(SegmentNodes(segmentGuid).Where(node => node is LonPartitionTreeNode).ToList());
        }

        public IEnumerable<Info> GetRelayGroups(string connectionId, Guid segmentGuid)
        {
            return !IsLoggedIn(connectionId) ? null : Utilities.CreateInfos(SegmentNodes(segmentGuid).Where(node => node is RelayGroupTreeNode).ToList());
        }

        public IEnumerable<Info> GetAccessAreas(string connectionId)
        {
            return !IsLoggedIn(connectionId) ? null : Utilities.CreateInfos(DataController.GetAllNodes().Where(node => node.Info is AccessArea).ToList());
        }

        /// <summary>
        /// Устройства, у которых есть геоданные
        /// </summary>
        public IEnumerable<Info> GetGeoDevices(string connectionId)
        {
            // Each geodata record is mapped back to its node; records whose node GetNode no longer
            // returns are dropped.
            return !IsLoggedIn(connectionId) ? null : Utilities.CreateInfos(DataController.GetGeoFor(null, null)
                .Select(geodata => DataController.GetNode(this, geodata.NodeGuid))
                .Where(node => node != null)
                .ToList());
        }

        /// <summary>
        /// Отправляет конфигурацию серверу; его ответ придет позже результатом команды с этим токеном
        /// </summary>
        public bool ApplySystem(string connectionId, Guid commandToken)
        {
            // False when the connection is unchecked, when the watcher or its channel is null, or
            // when ApplyConfiguration itself returns false.
            return IsLoggedIn(connectionId) && (ApplicationManager.Instance.AppExchangeClientWatcher?.CommandExecutorChannel?.ApplyConfiguration(commandToken) ?? false);
        }

        public void SaveSystem(string connectionId, Guid commandToken, out bool success)
        {
            // The && short-circuits, so an unchecked connection never reaches SaveProject and
            // success is false.
            success = IsLoggedIn(connectionId) && DataController.SaveProject("database");
        }

        /// <summary>
        /// Подключение прошло проверку пользователя (BaseHub); иначе чтение дает null, команды - ошибку
        /// </summary>
        private static bool IsLoggedIn(string connectionId)
        {
            return CommonStorage.IsAutheniticatedForEvents(connectionId);
        }

        private static bool IsSysUserGroup(CustomTreeNode node)
        {
            // Plain string equality with the factory key, which is exact and case-sensitive.
            return node.Info.InfoKey == SysUserGroupKey;
        }

        private List<CustomTreeNode> ChildNodes(Guid parentGuid)
        {
            // Scans all nodes on each call; a Guid.Empty parent matches every node whose
            // ParentGuid is empty.
            return DataController.GetAllNodes().Where(node => node.ParentGuid == parentGuid).ToList();
        }

        private List<CustomTreeNode> SegmentNodes(Guid segmentGuid)
        {
            return DataController.GetAllNodes().Where(node => node.SegmentGuid == segmentGuid).ToList();
        }

        /// <summary>
        /// Узел с объектом вида T, иначе исключение
        /// </summary>
        private CustomTreeNode Find<T>(Guid guid)
        {
            var node = DataController.GetNode(this, guid);
            // The node itself may exist yet fail here; for example, Find<HWUserGroup> with a
            // user's guid throws because node.Info is an HWUser.
            if (node == null || !(node.Info is T))
            {
                throw new ArgumentException($"{typeof(T).Name} не найден: {guid}");
            }

            return node;
        }

        /// <summary>
        /// Выполняет команду; ошибка записывается в результат
        /// </summary>
        private static T Execute<T>(string connectionId, T result, Guid commandToken, Action command) where T : ApiBaseCommandResult
        {
            // Set before the try, so even a failed result carries the caller's token for matching.
            result.CommandToken = commandToken;
            try
            {
                if (!IsLoggedIn(connectionId))
                {
                    // Thrown inside the try so a failed check takes the same path as any other
                    // failure: an Error result with this message.
                    throw new UnauthorizedAccessException("Подключение не прошло проверку пользователя");
                }

                command();
                result.Result = CommandResultEnum.Success;
            }
            catch (Exception e)
            {
                log.Error($"Ошибка команды {commandToken}", e);
                // The client sees only the exception message, while the log above keeps the full
                // exception.
                result.Result = CommandResultEnum.Error;
                result.ErrorMessage = e.Message;
            }

            return result;
        }
    }
}
