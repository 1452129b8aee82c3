/*
 * Collects events from the application's hardware event manager and turns them into EventInfo rows
 * for the event feed. OnGotEvent is subscribed in the constructor and queues only SegmentEvent and
 * InternalEvent items, under a lock on inputQueue. CheckNewEvents is called by the owner; it
 * drains that queue under the same lock and converts the events outside it. Conversion goes
 * through EventInfoBy and EventToRow, which pick a row builder by event kind and then colour the
 * row through NotificationHelper. Rows accumulate until ClearEventInfoItems is called, and Dispose
 * unsubscribes the handler.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using Telvanor.StreletzIntegral.Api.Types;
using Core;
using Core.Events;
using Core.tree;
using Engine;
using Engine.Utils.TextGenerators;
using Localization;
using log4net;

namespace SignalRWindowsService.EventPanel
{
    /// <summary>
    /// Выводит события в ленту событий
    /// </summary>
    public class EventsPanel : IDisposable
    {
        #region Data

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Очередь поступивших, но еще не обработанных событий
        /// </summary>
        private readonly Queue<CustomEventDescriptor> inputQueue = new Queue<CustomEventDescriptor>();

        /// <summary>
        /// Rows built by NewEvents. The list grows with each CheckNewEvents that finds events,
        /// until ClearEventInfoItems empties it.
        /// </summary>
        private readonly List<EventInfo> eventInfoItems = new List<EventInfo>();

        /// <summary>
        /// Для отслеживания новых объектов
        /// </summary>
        private IBaseHWEventManager hWEventManager;
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public EventsPanel()
        {
            // If no hardware event manager is available, nothing is ever queued and CheckNewEvents
            // always returns at the empty-queue check.
            hWEventManager = ApplicationManager.Instance.GetHardwareEventManager();
            if (hWEventManager != null)
                hWEventManager.GotEvent += OnGotEvent;
        }

        /// <summary>
        /// Возвращает список элементов, по которому можно ориентироваться, при вывод информации о тревоге
        /// </summary>
        public IEnumerable<EventInfo> EventInfoItems => eventInfoItems.ToArray();

        /// <summary>
        /// Only the built rows are cleared. Events still waiting in inputQueue are not affected and
        /// will appear after the next CheckNewEvents.
        /// </summary>
        public void ClearEventInfoItems()
        {
            eventInfoItems.Clear();
        }

        /// <summary>
        /// Проверяет, поступили ли новые события, и добавляет их в ленту
        /// </summary>
        public void CheckNewEvents()
        {
            CustomEventDescriptor[] newEvents;

            // Copying and clearing under the lock lets OnGotEvent keep queuing from its own thread
            // while the slower conversion below runs without holding the lock.
            lock (inputQueue)
            {
                if (inputQueue.Count == 0)
                    return;

                newEvents = inputQueue.ToArray();
                inputQueue.Clear();
            }

            // If NewEvents throws, the error is logged. The drained events are not put back, so
            // they never reach the feed.
            try
            {
                Console.WriteLine("В ленту событий пришло {0} событий", newEvents.Length);
                NewEvents(newEvents);
            }
            catch (Exception ex)
            {
                log.Error($"Ошибка  NewEvents в {GetType().Name}", ex);
            }
        }

        private static EventInfo SegmentEventToRow(SegmentEvent newEvent)
        {
            // Events flagged as not correct, or with type code 255, give no row. EventToRow passes
            // this null up, and NewEvents then skips the event.
            if (!newEvent.IsCorrect || newEvent.GetEventType() == 255)
                return null;

            var message = "";

            try
            {
                // A missing key leaves the description empty. A localization exception is logged
                // and also leaves it empty.
                message = string.IsNullOrEmpty(newEvent.EventDescriptionKey)
                    ? ""
                    : LocString.KeyToString(newEvent.EventDescriptionKey);
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            // Color is left null here. EventInfoBy fills it in after the row is built.
            var newRow = new EventInfo
            {
                EventId = newEvent.GetID(),
                EventTime = newEvent.GetEventDateTime().ToString(CultureInfo.CurrentCulture),
                EventDescription = message,
                SegmentDescription = newEvent.SegmentDescription,
                PartitionDescription = newEvent.GetPartitionDescription(),
                DeviceDescription = newEvent.DeviceDescription,
                PathDescription = newEvent.PathDescription,
                EventClassType = EventClassType.SegmentEvent,
                Color = null,
                PartitionGuid = newEvent.PartitionGuid,
                SensorGuid = newEvent.SensorGuid,
                SensorNumber = newEvent.GetSensorNumber(),
                SensorAddress = newEvent.SensorAddres,
                UserGuid = newEvent.UserGuid,
                UserNumber = newEvent.UserNumber,
                UserType = newEvent.UserType,
                Hex = newEvent.GetHex(),
                EventType = (int)newEvent.EventType,
                DeviceType = (int)newEvent.DeviceType,
                DeviceSubType = (int)newEvent.DeviceSubType,
                IsEventRestored = newEvent.IsEventRestored(),
                AddressType = newEvent.GetAddresType(),
                NodeNumber = (int)newEvent.NodeNumber
            };
            return newRow;
        }

        /// <summary>
        /// Builds a row for any descriptor and logs segment events before and after conversion. Any
        /// exception is logged rather than thrown. The caller then gets whatever was built so far:
        /// null, or a row still without Color.
        /// </summary>
        public static EventInfo EventInfoBy(CustomEventDescriptor desc)
        {
            EventInfo ev = null;

            try
            {
                var segmentEvent = desc as SegmentEvent;
                if (segmentEvent != null)
                {
                    log.Debug(
                        $"Start add: EventTime = {segmentEvent.GetEventDateTime().ToString(CultureInfo.CurrentCulture)}, Number = {segmentEvent.GetID()}, Segment = {segmentEvent.GetSegment()}, Code = {segmentEvent.GetEventType()}, hex = {segmentEvent.GetHex()}");
                }

                ev = EventToRow(desc);

                if (ev == null)
                    return null;

                if (segmentEvent != null)
                {
                    log.Debug(
                        $"EventsDebug: Added to row: EventTime = {segmentEvent.GetEventDateTime().ToString(CultureInfo.CurrentCulture)}, Number = {segmentEvent.GetID()}, Segment = {segmentEvent.GetSegment()}, Code = {segmentEvent.GetEventType()}, hex = {segmentEvent.GetHex()}");
                }

                // The colour comes from the descriptor's own type code, not from the row's
                // EventType field. For example, type 9 that is not restored classifies as Alarm
                // and gives "red".
                ev.Color = NotificationHelper.GetColorByEvent((int)desc.GetEventType(), desc.IsEventRestored());
            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
            }

            return ev;
        }

        private static EventInfo InternalEventToRow(InternalEvent newEvent)
        {
            var segmentTitle = "";
            var dc = ApplicationManager.Instance.GetDataController();
            var seg = newEvent.GetSegment();
            // A segment title is set only when the data controller finds a node for the segment
            // guid and that node's SystemGuid differs from it. Otherwise the title stays empty.
            var node = dc.GetNode(null, seg);
            if (node != null && node.SystemGuid != seg)
            {
                segmentTitle = TextDecorator.Run(node);
            }

            var message = "";

            try
            {
                message = string.IsNullOrEmpty(newEvent.EventDescriptionKey)
                    ? ""
                    : LocString.KeyToString(newEvent.EventDescriptionKey);
            }
            catch (Exception e)
            {
                // Localization failures here are logged and the description stays empty.
                log.Error("Ошибка локализации описания события " + newEvent.EventDescriptionKey, e);
            }

            // Internal events carry no device, sensor or user data. Those fields are filled with
            // placeholder values: Guid.Empty, -1, empty strings and false.
            var newRow = new EventInfo
            {
                EventId = newEvent.GetID(),
                EventTime = newEvent.GetEventDateTime().ToString(CultureInfo.CurrentCulture),
                EventDescription = message,
                SegmentDescription = segmentTitle,
                PartitionDescription = newEvent.GetPartitionDescription(),
                DeviceDescription = "",
                PathDescription = "",
                EventClassType = EventClassType.InternalEvent,
                Color = null,
                PartitionGuid = Guid.Empty,
                SensorGuid = Guid.Empty,
                SensorNumber = newEvent.GetSensorNumber(),
                SensorAddress = -1,
                UserGuid = Guid.Empty,
                UserNumber = -1,
                UserType = false,
                Hex = "",
                EventType = -1,
                DeviceType = -1,
                DeviceSubType = -1,
                IsEventRestored = newEvent.IsEventRestored(),
                AddressType = newEvent.GetAddresType(),
                NodeNumber = -1
            };
            return newRow;
        }

        private static EventInfo EventToRow(CustomEventDescriptor desc)
        {
            // Dispatches on the runtime kind. Descriptors that are neither segment nor internal
            // events give null.
            if (desc is SegmentEvent segmentEvent)
                return SegmentEventToRow(segmentEvent);

            if (desc is InternalEvent internalEvent)
            {
                // Hidden internal events are dropped before the configuration is read.
                if (!internalEvent.Visible)
                    return null;

                // A missing or unparsable InternalEventToPanel setting parses as false. Internal
                // events therefore reach the feed only when the setting is explicitly "true".
                bool.TryParse(ConfigurationManager.AppSettings["InternalEventToPanel"], out bool internalEventFilter);
                if (!internalEventFilter)
                    return null;

                // Password-normalized events are skipped. So are events not yet marked Done, and
                // events whose EventManagerCounter exceeds 1.
                if (internalEvent.EventType == InternalEventType.ePasswordNormalized || !internalEvent.Done ||
                    internalEvent.EventManagerCounter > 1)
                    return null;

                return InternalEventToRow(internalEvent);
            }

            return null;
        }

        /// <summary>
        /// Вставка строки события
        /// </summary>
        private void NewEvents(IEnumerable<CustomEventDescriptor> events)
        {
            // Each event is handled inside its own try, so one failing event does not stop the
            // remaining ones from being added.
            foreach (var ev in events)
            {
                try
                {
                    EventInfo row = EventInfoBy(ev);
                    if (row != null)
                        eventInfoItems.Add(row);
                }
                catch (Exception ex)
                {
                    log.Error("Ошибка при вставке нового события в ленту событий", ex);
                }
            }
        }

        private void OnGotEvent(IEnumerable<CustomEventDescriptor> events)
        {
            lock (inputQueue)
            {
                foreach (var ev in events)
                {
                    // Only the two event kinds that EventToRow can convert are queued; all other
                    // descriptors are dropped here.
                    if (!(ev is SegmentEvent || ev is InternalEvent))
                        continue;

                    inputQueue.Enqueue(ev);
                }
            }
        }

        #region IDisposible

        private bool disposed;

        /// <summary>
        /// disposed is set before the unsubscribe, so a repeated call returns at once. The finally
        /// block clears the manager reference even if removing the handler throws.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;

            if (!disposing)
                return;

            try
            {
                if (hWEventManager != null)
                {
                    hWEventManager.GotEvent -= OnGotEvent;
                }
            }
            finally
            {
                hWEventManager = null;
            }
        }

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void Dispose()
        {
            // Only the managed path runs, because the class has no finalizer that would call
            // Dispose(false).
            Dispose(true);
        }
        #endregion
    }
}
