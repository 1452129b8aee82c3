/*
 * SignalR hub for configuration clients that forwards every call to the shared
 * ConfiguratorHubProxy instance. These calls read the XML configuration and exported key types,
 * list segments, partitions, relay groups, access areas and geo devices, and manage system and
 * segment users and groups. The connectionId argument of every method is ignored in favour of the
 * caller's Context.ConnectionId, so a client acts only under its own connection. Mutating calls
 * pass their commandToken through unchanged. ApplySystem also registers a callback expectation
 * first, and SaveSystem turns any thrown exception into false.
 */
using System;
using System.Collections.Generic;
using Telvanor.StreletzIntegral.Api.Constants;
using Telvanor.StreletzIntegral.Api.Types;
using CommadResults = Telvanor.StreletzIntegral.Api.Types.CommadResults;
using Core.Attributes;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using SignalRWindowsService.Common;
using SignalRWindowsService.HubProxies;

namespace SignalRWindowsService.Hubs
{
    /// <summary>
    /// HubName fixes the hub name clients connect to, independent of the class name.
    /// </summary>
    [HubName("ConfiguratorHub")]
    public class ConfiguratorHub : BaseHub
    {
        /// <summary>
        /// Singleton proxy taken in the constructor. SignalR creates a new hub object per
        /// invocation, so every instance shares this same proxy and whatever state it holds.
        /// </summary>
        private readonly ConfiguratorHubProxy hubProxy;
        public ConfiguratorHub()
        {
            hubProxy = ConfiguratorHubProxy.Instance;
        }

        /// <summary>
        /// Calls CommonStorage.IsAutheniticatedForEvents for the connection and discards its return
        /// value; the user argument is not used.
        /// </summary>
        internal override void SaveCustomCredintals(string connectionId, Core.Managment.IWebHwUserInfo user)
        {
            CommonStorage.IsAutheniticatedForEvents(connectionId);
        }

        public string GetXmlConfiguration(string connectionId)
        {
            return hubProxy.GetXmlConfiguration(Context.ConnectionId);
        }

        public List<ExportedKeyInfo> GetConfigurationTypes(string connectionId)
        {
            return hubProxy.GetConfigurationTypes(Context.ConnectionId);
        }

        /// <summary>
        /// The write methods pass commandToken to the proxy unchanged, alongside the caller's
        /// connection id.
        /// </summary>
        public CommadResults.ApiBaseCommandResult DeleteUser(string connectionId, Guid commandToken, Guid userGuid)
        {
            return hubProxy.DeleteUser(Context.ConnectionId, commandToken, userGuid);
        }

        /// <summary>
        /// ByReflection ties this method to the AddOrMoveJuridicalPermissionsCommand constant; it
        /// is the only method in this hub marked that way.
        /// </summary>
        [ByReflection(CommandConstants.AddOrMoveJuridicalPermissionsCommand)]
        public CommadResults.ApiBaseCommandResult MoveUser(string connectionId, Guid commandToken, Guid userGuid, Guid newUserGroupGuid)
        {
            return hubProxy.MoveUser(Context.ConnectionId, commandToken, userGuid, newUserGroupGuid);
        }

        public CommadResults.ApiAddCommandResult AddUser(string connectionId, Guid commandToken, Guid userGroupGuid, 
                                                         UserInfo userInfo)
        {
            return hubProxy.AddUser(Context.ConnectionId, commandToken, userGroupGuid, userInfo);
        }

        public CommadResults.ApiBaseCommandResult UpdateUser(string connectionId, Guid commandToken, Guid userGuid,
                                                             UserInfo userInfo)
        {
            return hubProxy.UpdateUser(Context.ConnectionId, commandToken, userInfo);
        }

        public CommadResults.ApiBaseCommandResult UpdateUserGroup(string connectionId, Guid commandToken, Guid userGroupGuid,
                                                                  UserGroupInfo userGroupInfo)
        {
            return hubProxy.UpdateUserGroup(Context.ConnectionId, commandToken, userGroupInfo);
        }

        public IEnumerable<UserGroupInfo> GetSysUserGroups(string connectionId)
        {
            // default(Guid) is Guid.Empty, so the proxy receives no specific group here.
            return hubProxy.GetSysUserGroups(Context.ConnectionId, default(Guid));
        }

        public IEnumerable<UserInfo> GetSysUsers(string connectionId, Guid groupGuid)
        {
            return hubProxy.GetSysUsers(Context.ConnectionId, groupGuid);
        }

        public CommadResults.ApiAddCommandResult AddSysUserGroup(string connectionId, Guid commandToken, UserGroupInfo userGroupInfo)
        {
            return hubProxy.AddSysUserGroup(Context.ConnectionId, commandToken, userGroupInfo);
        }

        public CommadResults.ApiBaseCommandResult DeleteGroup(string connectionId, Guid commandToken, Guid groupGuid)
        {
            return hubProxy.DeleteGroup(Context.ConnectionId, commandToken, groupGuid);
        }

        public IEnumerable<Info> GetSegments(string connectionId)
        {
            return hubProxy.GetSegments(Context.ConnectionId);
        }

        public IEnumerable<UserGroupInfo> GetSegmentUserGroups(string connectionId, Guid segmentGuid)
        {
            return hubProxy.GetSegmentUserGroups(Context.ConnectionId, segmentGuid);
        }

        public IEnumerable<UserInfo> GetSegmentUsers(string connectionId, Guid groupGuid)
        {
            return hubProxy.GetSegmentUsers(Context.ConnectionId, groupGuid);
        }

        public CommadResults.ApiAddCommandResult AddSegmentGroup(string connectionId, Guid commandToken, Guid segmentGuid,
                                                                 UserGroupInfo userGroupInfo)
        {
            return hubProxy.AddSegmentGroup(Context.ConnectionId, commandToken, segmentGuid, userGroupInfo);
        }

        public IEnumerable<Info> GetPartitions(string connectionId, Guid segmentGuid)
        {
            return hubProxy.GetPartitions(Context.ConnectionId, segmentGuid);
        }

        public IEnumerable<Info> GetRelayGroups(string connectionId, Guid segmentGuid)
        {
            return hubProxy.GetRelayGroups(Context.ConnectionId, segmentGuid);
        }

        public IEnumerable<Info> GetAccessAreas(string connectionId)
        {
            return hubProxy.GetAccessAreas(Context.ConnectionId);
        }

        public IEnumerable<Info> GetGeoDevices(string connectionId)
        {
            return hubProxy.GetGeoDevices(Context.ConnectionId);
        }
        
        public bool ApplySystem(string connectionId, Guid commandToken)
        {
            // The OnApplySystem expectator is registered before the apply starts, keyed by the
            // command token and the caller's connection. If CommandCallbackAcceptor is null,
            // nothing is registered and the apply still proceeds.
            ApplicationInitializer.Instance.CommandCallbackAcceptor?.RegisterCallbackExpectator(commandToken, Context.ConnectionId, "OnApplySystem", 1800000);
            return hubProxy.ApplySystem(Context.ConnectionId, commandToken);
        }

        public bool SaveSystem(string connectionId, Guid commandToken)
        {
            try
            {
                // The proxy reports the outcome through the out flag rather than a return value,
                // and any exception it throws is mapped to false.
                hubProxy.SaveSystem(Context.ConnectionId, commandToken, out bool success);
                return success;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
