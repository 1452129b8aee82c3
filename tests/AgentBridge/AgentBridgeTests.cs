/*
 * Builds a fresh engine for each test. The project XML is written to a temp file; a data model, a
 * hardware event manager, a listener manager and the DeviceClient sweeper are registered with the
 * ApplicationManager singleton; then the project is loaded and applied and event handling is
 * started. Each test feeds text lines to the listener manager with Receive. Condition lines reach
 * the sweeper's ChangeManagmentItemCondition, and event lines reach the events list through
 * GotEvent. The tests then check what ToEntity, ToEntityState and ToEntityEvent make of the nodes,
 * condition changes and events. Dispose finalizes the singleton, so the next test registers
 * everything anew.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agent.Bridge;
using CommonARM;
using CommonARM.Management.Sweepers;
using Core.Common;
using Core.Events;
using DataManager;
using Engine;
using Engine.Events;
using Engine.Sweepers;
using Xunit;

namespace Tests.AgentBridge
{
    // 001_AgentBridge: the converters over a project loaded into the engine stand-in, with condition changes
    // and events coming in as the alarm server's lines, as an agent host would take them.
    [Collection("Engine")]
    public class AgentBridgeTests : IDisposable
    {
        /// <summary>
        /// NoUidSegment and DeviceSegment exist only to make ToEntityEvent fail: the first is a
        /// segment node with no Uid, the second a segment node declared with the device kind.
        /// </summary>
        private const string SystemNode = "00000000-0000-4000-8000-000000000001";
        private const string Segment = "00000000-0000-4000-8000-000000000002";
        private const string Sensor = "00000000-0000-4000-8000-000000000003";
        private const string Plain = "00000000-0000-4000-8000-000000000004";
        private const string NoUidSegment = "00000000-0000-4000-8000-000000000005";
        private const string DeviceSegment = "00000000-0000-4000-8000-000000000006";

        /// <summary>
        /// Sensor's Mask gives three events, which become the three keys of ToEntityState's States.
        /// Its TableID 17 becomes the event's DeviceID, and the parent segment's Uid KSG-7 becomes
        /// its ControllerUid.
        /// </summary>
        private const string Project = @"<Project>
  <SystemTreeNode Kind='Система' Guid='" + SystemNode + @"' Number='1'>
    <SegmentTreeNode Kind='Сегмент' Guid='" + Segment + @"' Number='2' Uid='KSG-7'>
      <CustomTreeNode Kind='Устройство' Guid='" + Sensor + @"' Number='5' CustomKey='Дымовой' CustomName='У ворот'
                      Type='2' SubType='1' TableID='17' Mask='NORMAL=;FIRE=Пожар;ATTENTION=Внимание' />
      <CustomTreeNode Kind='Устройство' Guid='" + Plain + @"' Number='6' />
    </SegmentTreeNode>
    <SegmentTreeNode Kind='Сегмент' Guid='" + NoUidSegment + @"' Number='3' />
    <SegmentTreeNode Kind='Устройство' Guid='" + DeviceSegment + @"' Number='4' />
  </SystemTreeNode>
</Project>";

        private readonly DataController dataController;
        private readonly ListenerManager server = new ListenerManager(false);
        private readonly DeviceClientSweeper sweeper = new DeviceClientSweeper();
        /// <summary>
        /// Receives descriptors in arrival order, so a test can index it by the order of its
        /// Receive calls.
        /// </summary>
        private readonly List<CustomEventDescriptor> events = new List<CustomEventDescriptor>();

        public AgentBridgeTests()
        {
            // The file is only needed for LoadProject and is deleted once the project has been
            // loaded and applied.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, Project);
            var model = new DataModel();
            dataController = new DataController(model);
            var eventManager = new HWEventManager4();
            // The handler is attached before Start, so events raised once handling runs reach the
            // list.
            eventManager.GotEvent += received => events.AddRange(received);
            ApplicationManager.Instance.RegisterDataManager(model, dataController);
            ApplicationManager.Instance.RegisterHardwareEventManager(eventManager);
            ApplicationManager.Instance.RegisterListenerManager(server);
            ApplicationManager.Instance.RegisterManagmentSweeper(SweeperType.DeviceClient, sweeper);
            // LoadProject reports failure by returning false; the assert stops the fixture there
            // rather than letting the tests run on an empty model.
            Assert.True(dataController.LoadProject(file, ApplicationManager.Instance.ManagmentInfo));
            dataController.ApplyProject(ApplicationType.Integral);
            eventManager.Start();
            File.Delete(file);
        }

        public void Dispose()
        {
            // The tests share the singleton; the Engine collection keeps them from running in
            // parallel with other classes in that collection.
            ApplicationManager.FinalizeInstance();
        }

        [Fact]
        public void ToEntityTakesTheNodeAndItsParent()
        {
            var entity = dataController.GetNode(null, Guid.Parse(Sensor)).ToEntity();

            Assert.Equal(Guid.Parse(Sensor), entity.Id);
            Assert.Equal(5, entity.Number);
            Assert.Equal("Дымовой", entity.Name);
            Assert.Equal("У ворот", entity.Description);
            Assert.Equal(2, entity.Category);
            Assert.Equal(1, entity.SubType);
            Assert.Equal(Guid.Parse(Segment), entity.PhysicalParentId);
            // Without a name of its own the node is named by its kind.
            Assert.Equal("Устройство", dataController.GetNode(null, Guid.Parse(Plain)).ToEntity().Name);
        }

        [Fact]
        public void ToEntityStateListsTheDevicesEventsByTheirLabels()
        {
            EntityStateOf(Sensor, "FIRE, EMERGENCY", out var state);

            // FinalState is the text of the line's NewCondition, here NotReady.
            Assert.Equal(Guid.Parse(Sensor), state.Id);
            Assert.Equal("NotReady", state.FinalState);
            // EMERGENCY is set but not in the device's mask; an empty label falls back to the event's name.
            Assert.Equal(new Dictionary<string, bool> { { "NORMAL", false }, { "Пожар", true }, { "Внимание", false } }, state.States);
        }

        [Fact]
        public void ToEntityStateOfAnObjectWithoutManagementHasOnlyItsFinalState()
        {
            EntityStateOf(Plain, "FIRE", out var plain);
            // A Guid that matches no node still gives a state, with an empty States, rather than
            // none at all; EntityStateOf asserts it is not null.
            EntityStateOf(Guid.NewGuid().ToString(), "FIRE", out var unknown);

            Assert.Equal("NotReady", plain.FinalState);
            Assert.Empty(plain.States);
            Assert.Equal("NotReady", unknown.FinalState);
            Assert.Empty(unknown.States);
        }

        [Fact]
        public void ToEntityEventTakesTheControllerAndTheSensor()
        {
            // Time is 10:00 UTC, 36000 s after the day's 1714521600, which gives EventTime
            // 1714557600; Restored=true gives EventFlag 1.
            server.Receive($"event SegmentGuid={Segment} SensorGuid={Sensor} EventType=12 Restored=true PartitionNumber=3 " +
                           "UserNumber=7 DeviceType=2 DeviceSubType=1 Time=2024-05-01T10:00:00Z");

            var entityEvent = Assert.Single(events).ToEntityEvent();

            Assert.Equal(12, entityEvent.EventType);
            Assert.Equal(1, entityEvent.EventFlag);
            Assert.Equal(1714557600, entityEvent.EventTime);
            Assert.Equal("KSG-7", entityEvent.ControllerUid);
            Assert.Equal(3, entityEvent.PartitionNumber);
            Assert.Equal(17, entityEvent.DeviceID);
            Assert.Equal(7, entityEvent.User);
            Assert.Equal(2, entityEvent.DevType);
            Assert.Equal(1, entityEvent.DevSubType);
        }

        [Fact]
        public void ToEntityEventRefusesEventsWithoutAControllerUid()
        {
            // Each of the four lines gives one descriptor, in this order: the internal line fails
            // as "eventDescriptor", the unknown Guid as "controller is not found", DeviceSegment
            // as "not IUniqueDevice" and NoUidSegment as "UID is empty".
            server.Receive($"internal Segment={Segment} Visible=true Done=true");
            server.Receive($"event SegmentGuid={Guid.NewGuid()} EventType=1");
            server.Receive($"event SegmentGuid={DeviceSegment} EventType=1");
            server.Receive($"event SegmentGuid={NoUidSegment} EventType=1");

            Assert.Equal(4, events.Count);
            Assert.Equal("eventDescriptor", Assert.Throws<ArgumentException>(() => events[0].ToEntityEvent()).Message);
            Assert.Equal("controller is not found", Assert.Throws<ArgumentException>(() => events[1].ToEntityEvent()).Message);
            Assert.Equal("controller is not IUniqueDevice", Assert.Throws<ArgumentException>(() => events[2].ToEntityEvent()).Message);
            Assert.Equal("controller UID is empty", Assert.Throws<ArgumentException>(() => events[3].ToEntityEvent()).Message);
        }

        /// <summary>
        /// Reads the state right after Receive, so it relies on the sweeper raising the change
        /// within that call. Each call adds one more handler, and earlier handlers keep firing, but
        /// each one writes only to its own local, which has already been copied out.
        /// </summary>
        private void EntityStateOf(string guid, string flags, out Agent.Core.Data.EntityState state)
        {
            Agent.Core.Data.EntityState converted = null;
            sweeper.ChangeManagmentItemCondition += change => converted = change.ToEntityState();
            // The flags are quoted because they can hold a comma and a space, as in "FIRE,
            // EMERGENCY".
            server.Receive($"condition Sweeper=DeviceClient Guid={guid} NewCondition=NotReady NewManagmentItemEvent=\"{flags}\"");
            state = converted;
            Assert.NotNull(state);
        }
    }
}
