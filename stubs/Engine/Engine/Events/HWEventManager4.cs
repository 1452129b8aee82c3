// Stand-in for the engine platform's hardware event manager (Engine.Events.HWEventManager4): hands the events
// that the alarm server sends (CommonARM.ListenerManager) to its subscribers, numbered, with the partition and
// the descriptions of a segment event taken from the configuration tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Events;
using Core.tree;
using Engine.Utils.TextGenerators;

namespace Engine.Events
{
    /// <summary>
    /// Менеджер событий оборудования. До Start события копятся и передаются при запуске.
    /// </summary>
    public class HWEventManager4 : IBaseHWEventManager
    {
        private readonly List<CustomEventDescriptor> waiting = new List<CustomEventDescriptor>();
        private bool started;
        private long lastId;

        public event Action<IEnumerable<CustomEventDescriptor>> GotEvent;

        public void Start()
        {
            CustomEventDescriptor[] events;
            lock (waiting)
            {
                started = true;
                events = waiting.ToArray();
                waiting.Clear();
            }

            if (events.Length > 0)
            {
                GotEvent?.Invoke(events);
            }
        }

        internal void Deliver(CustomEventDescriptor ev)
        {
            ev.ID = Interlocked.Increment(ref lastId);
            if (ev is InternalEvent internalEvent)
            {
                internalEvent.EventManagerCounter++;
            }

            if (ev is SegmentEvent segmentEvent)
            {
                Describe(segmentEvent);
            }

            lock (waiting)
            {
                if (!started)
                {
                    waiting.Add(ev);
                    return;
                }
            }

            GotEvent?.Invoke(new[] { ev });
        }

        private static void Describe(SegmentEvent ev)
        {
            var dc = ApplicationManager.Instance.GetDataController();
            var segment = dc?.GetNode(null, ev.SegmentGuid);
            ev.IsCorrect = segment != null;
            if (segment == null)
            {
                return;
            }

            var partition = ev.PartitionGuid != Guid.Empty
                ? dc.GetNode(null, ev.PartitionGuid)
                : dc.GetPartitionByPartitionNumber(ev.SegmentGuid, ev.PartitionNumber);
            var sensor = dc.GetNode(null, ev.SensorGuid);

            ev.PartitionGuid = partition?.Guid ?? ev.PartitionGuid;
            ev.SegmentDescription = TextDecorator.Run(segment);
            ev.PartitionDescription = TextDecorator.Run(partition);
            ev.DeviceDescription = TextDecorator.Run(sensor);
            ev.PathDescription = string.Join(" / ", Path(sensor ?? segment).Select(TextDecorator.Run));
        }

        private static IEnumerable<CustomTreeNode> Path(CustomTreeNode node)
        {
            var path = new List<CustomTreeNode>();
            for (; node != null; node = node.ParentNode)
            {
                path.Insert(0, node);
            }

            return path;
        }
    }

    /// <summary>
    /// Загрузчик прошлых событий из базы данных. Заменитель событий в базе не хранит.
    /// </summary>
    public class DBEventsLoader
    {
    }
}
