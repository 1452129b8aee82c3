/*
 * SignalR hub that lets an authorized client read the initial system and segment connection state
 * and run commands or a macro through the application's command executor channel. Every method
 * ignores its connectionId argument and uses the caller's own Context.ConnectionId. Work is done
 * only when that id is among CommonStorage's allowed-event keys. Results go back as return values
 * and also as client callbacks pushed from a background task. ExecuteCommands and ExecuteMacro
 * reply only through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telvanor.StreletzIntegral.Api.Types;
using Core.Common;
using Core.SApi;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using SignalRWindowsService.Common;

namespace SignalRWindowsService.Hubs
{
    [HubName("CommonHub")]
    public class CommonHub : BaseHub
    {
        public override Task OnConnected()
        {
            ReadRequestForm();
            return base.OnConnected();
        }

        /// <summary>
        /// Left empty: this hub stores nothing extra for a connection, unlike ConfiguratorHub,
        /// which checks event authentication here.
        /// </summary>
        internal override void SaveCustomCredintals(string connectionId, Core.Managment.IWebHwUserInfo user)
        {
        }

        public SystemConnectionStateInfo GetInitialSystemConState(string connectionId)
        {
            connectionId = Context.ConnectionId;
            SystemConnectionStateInfo sysConStateInfo = null;
            if (CommonStorage.GetConIdAllowedEventsListKeys().Contains(connectionId))
            {
                // The flag is reset to true on each call, and this method sets it back to false
                // only when no system connection is reported.
                CommonEngine.Instance.AreAllConnectionsNormal = true;
                var lManager = Engine.ApplicationManager.Instance.GetListenerManager();
                CommonEngine.Instance.UpdateStatusLabel();
                var pandaState = lManager.GetBeastState();
                sysConStateInfo = new SystemConnectionStateInfo();
                // The key state text is the not-found message only for Kidnapped or Missing; every
                // other state gives an empty string.
                sysConStateInfo.GuardantKeyState = pandaState == Engine.Nature.PandaStates.Kidnapped || pandaState == Engine.Nature.PandaStates.Missing 
                    ? CommonEngine.GetBeastNotFoundMessage() : "";
                
                var sysConIds = lManager.GetSystemConnectionState(false);
                // With no system connections the shared status text becomes the all-disconnected
                // string and the caller gets null, so null means either not authorized or nothing
                // connected.
                if (!sysConIds.Any())
                {
                    CommonEngine.Instance.ConnectionStatusText = Localization.LocString.KeyToString("@+AllDisconnect");
                    CommonEngine.Instance.AreAllConnectionsNormal = false;
                    return null;
                }

                // Only the first reported connection id is used to fill the info.
                var firstConnId = sysConIds.First();
                CommonEngine.Instance.SetSystemConnectionStateInfo(lManager, sysConStateInfo, firstConnId);

                // The push runs on a background task, and only if the caller subscribed to the
                // system connection state event, whose filter key is the lowercased enum name.
                Task.Factory.StartNew(() =>
                {
                    if (CommonStorage.GetFilteredConnectionIds(BroadcastEventEnum.SystemConnectionState.ToString().ToLower()).Contains(connectionId))
                        Clients.Client(connectionId).broadcastSystemConnectionState(sysConStateInfo);
                });
            }
            return sysConStateInfo;
        }

        /// <summary>
        /// Replies only via getExecuteCommandsResult. The result stays false when the caller is not
        /// authorized, the collection is null or empty, any container is null or has an empty
        /// CommandToken, or any link in the Instance, watcher and channel chain is null.
        /// </summary>
        public void ExecuteCommands(string connectionId, ICollection<ExCommandContainer> executingCommandContainers)
        {
            connectionId = Context.ConnectionId;
            bool result = false;
            if (CommonStorage.GetConIdAllowedEventsListKeys().Contains(connectionId))
            {
                if (executingCommandContainers != null && executingCommandContainers.Any())
                {
                    if (executingCommandContainers.All(c => c != null) && executingCommandContainers.All(c => c.CommandToken != Guid.Empty))
                    {
                        // Each container is copied into an API container, and Return is given
                        // empty arrays as the fallback for ObjectsFor and CommandArgsTemplate.
                        result = Engine.ApplicationManager.Instance?.AppExchangeClientWatcher?.CommandExecutorChannel?
                            .ExecuteCommandsViaApi(executingCommandContainers.Select(e => new ExecutingCommandViaApiContainer()
                            {
                                CommandGuid = e.CommandGuid,
                                ObjectsFor = e.ObjectsFor.Return(o => o.ToArray(), Enumerable.Empty<Guid>()),
                                CommandArgsTemplate = e.CommandArgsTemplate.Return(o => o.ToArray(), new object[] { }),
                                CommandToken = e.CommandToken
                            }).ToArray()) ?? false;
                    }
                }
            }

            // The callback is sent on every path, so a refused or skipped call still reaches the
            // client as false.
            Task.Factory.StartNew(() =>
            {
                Clients.Client(connectionId).getExecuteCommandsResult(result);
            });
        }

        /// <summary>
        /// Same reply pattern as ExecuteCommands, but through getExecuteMacroResult.
        /// </summary>
        public void ExecuteMacro(string connectionId, Guid macroGuid)
        {
            connectionId = Context.ConnectionId;
            bool result = false;
            if (CommonStorage.GetConIdAllowedEventsListKeys().Contains(connectionId))
            {
                // CommandExecutorChannel is null-checked here, as in ExecuteCommands.
                result = Engine.ApplicationManager.Instance?.AppExchangeClientWatcher?.CommandExecutorChannel?.ExecuteMacro(macroGuid) ?? false;
            }

            Task.Factory.StartNew(() =>
            {
                Clients.Client(connectionId).getExecuteMacroResult(result);
            });
        }
        
        /// <summary>
        /// Returns null for an unauthorized caller. The push to getInitialSegmentConnectionState is
        /// skipped when the list is null or empty, though the list is still returned.
        /// </summary>
        public List<SegmentConnectionStateInfo> GetInitialSegmentConState(string connectionId)
        {
            connectionId = Context.ConnectionId;
            List<SegmentConnectionStateInfo> segmentConStateInfos = null;
            if (CommonStorage.GetConIdAllowedEventsListKeys().Contains(connectionId))
            {
                CommonEngine.Instance.AreAllConnectionsNormal = true;
                segmentConStateInfos = CommonEngine.Instance.GetSegmentConnectionStateInfos();
                Task.Factory.StartNew(() =>
                {
                    if (segmentConStateInfos?.Count > 0)
                        Clients.Client(connectionId).getInitialSegmentConnectionState(segmentConStateInfos);
                });
            }
            return segmentConStateInfos;
        }

    }
}
