/*
 * Extension methods turn engine tree nodes, condition-change arguments and segment events into the
 * agent's Entity, EntityState and EntityEvent records. The state and event conversions look up
 * nodes through the ApplicationManager data controller singleton, so that controller must be
 * available before they are called. Event conversion throws ArgumentException when the segment
 * controller chain cannot be resolved. State conversion instead falls back to a state with no
 * per-flag entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agent.Core.Data;
using Core;
using Core.Events;
using Core.Managment;
using Core.tree;
using Engine;

namespace Agent.Bridge
{
    public static class Convert
    {
        public static Entity ToEntity(this CustomTreeNode node)
        {
            // Name takes CustomKey when it is non-empty, otherwise InfoKey; First throws
            // InvalidOperationException if both are null or empty.
            var entity = new Entity
            {
                Id = node.Guid,
                Number = node.Info.Number,
                Name = new[] { node.CustomKey, node.Info.InfoKey }.First(s => !String.IsNullOrEmpty(s)),
                Description = node.CustomName,
                Category = (int)node.Info.Type,
                SubType = (int)node.Info.SubType
            };

            return entity.With.PhysicalParent(node.ParentGuid);
        }

        /// <summary>
        /// Only these events are reported as per-flag states, and only when the node's allowed mask
        /// also contains them.
        /// </summary>
        private static readonly ISet<ManagmentItemEvent> StatesMap = new HashSet<ManagmentItemEvent>
        {
            ManagmentItemEvent.FIRE, 
            ManagmentItemEvent.NORMAL, 
            ManagmentItemEvent.ATTENTION, 
            ManagmentItemEvent.EMERGENCY,
            ManagmentItemEvent.EMERGENCY_2, 
            ManagmentItemEvent.EMERGENCY_3, 
            ManagmentItemEvent.EMERGENCY_4, 
            ManagmentItemEvent.EMERGENCY_5, 
            ManagmentItemEvent.EMERGENCY_6, 
            ManagmentItemEvent.EMERGENCY_7, 
            ManagmentItemEvent.EMERGENCY_8, 
            ManagmentItemEvent.EMERGENCY_9,
            ManagmentItemEvent.EMERGENCY_10,
            ManagmentItemEvent.EMERGENCY_11,
            ManagmentItemEvent.EMERGENCY_12, 
            ManagmentItemEvent.EMERGENCY_13,
            ManagmentItemEvent.EMERGENCY_14
        };

        public static EntityState ToEntityState(this ChangeManagmentConditionEventArgs args)
        {
            var state = new EntityState
            {
                Id = args.Guid,
                FinalState = args.NewCondition.ToString()
            };

            var node = ApplicationManager.Instance.GetDataController().GetNode(null, args.Guid);

            // An unknown node yields a state with only Id and FinalState filled in.
            if (node == null) return state;

            var managmentInterface = node.Info.GetManagmentInterface();
            // With no management interface, or an EmptyManagment, there are no flags to report.
            if (managmentInterface == null || managmentInterface is EmptyManagment) return state;

            var masks = managmentInterface.GetAllowedMask();
            foreach (var @event in StatesMap.Where(@event => masks.ContainsKey(@event)))
            {
                // The mask value is the display name; an empty value falls back to the enum name,
                // so FIRE mapped to "" is reported as "FIRE".
                var name = (String.IsNullOrEmpty(masks[@event])) ? @event.ToString() : masks[@event];
                // HasFlag is true only when every bit of the event is set. Add throws if two masks
                // share a display name.
                state.States.Add(name, args.NewManagmentItemEvent.HasFlag(@event));
            }

            return state;
        }

        public static EntityEvent ToEntityEvent(this CustomEventDescriptor eventDescriptor)
        {
            var segmentEvent = eventDescriptor as SegmentEvent;
            // Only SegmentEvent descriptors can be converted; any other descriptor is rejected.
            if (segmentEvent == null) throw new ArgumentException("eventDescriptor");

            var dataController = ApplicationManager.Instance.GetDataController();

            var controller = dataController.GetSegmentControllerNode(null, segmentEvent.SegmentGuid);
            if (controller == null) throw new ArgumentException("controller is not found");

            var uDevice = controller.Info as IUniqueDevice;
            if (uDevice == null) throw new ArgumentException("controller is not IUniqueDevice");

            var controllerUid = uDevice.GetUID();
            if (String.IsNullOrEmpty(controllerUid)) throw new ArgumentException("controller UID is empty");

            // DeviceID stays 0 when the event has no sensor Guid or the sensor node is not found.
            var deviceId = 0;

            if (segmentEvent.SensorGuid != Guid.Empty)
            {
                var device = dataController.GetNode(null, segmentEvent.SensorGuid);
                if (device != null)
                {
                    deviceId = device.Info.TableID;
                }
            }

            // EventTime is Unix seconds, truncated to int: local time is converted to UTC and
            // measured from 1970-01-01, so 00:01:30 UTC on that day gives 90. EventFlag is 1 for a
            // restored event.
            return new EntityEvent
            {
                EventType = segmentEvent.GetEventType(),
                EventFlag = segmentEvent.IsEventRestored() ? 1 : 0,
                EventTime = (int)segmentEvent.GetEventDateTime().ToUniversalTime().Subtract(new DateTime(1970, 1, 1)).TotalSeconds,
                ControllerUid = controllerUid,
                PartitionNumber = segmentEvent.PartitionNumber,
                DeviceID = deviceId,
                User = segmentEvent.GetUserNumber(),
                DevType = segmentEvent.GetDeviceType(),
                DevSubType = segmentEvent.GetDeviceSubType()
            };
        }
    }
}
