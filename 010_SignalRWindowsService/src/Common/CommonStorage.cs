/*
 * Keeps two maps keyed by SignalR connection id: the broadcast names the connection subscribed to,
 * and the object GUIDs it may see. A third map holds initial geodata by node GUID. AddConnection
 * fills both connection maps when a verified user connects, and RemoveConnection clears them on
 * disconnect. The query methods read them to pick the recipients of a broadcast and to filter
 * objects. A connection counts as authenticated exactly while it has an entry in the events map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Telvanor.StreletzIntegral.Api.Types;

namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Данные подключений, прошедших проверку пользователя: на какие рассылки подписано подключение и
    /// какие объекты ему разрешены. Заполняется при подключении и очищается при отключении (BaseHub).
    /// </summary>
    public static class CommonStorage
    {
        private static readonly ConcurrentDictionary<string, List<string>> conIdAllowedEvents = new ConcurrentDictionary<string, List<string>>();

        private static readonly ConcurrentDictionary<string, List<Guid>> conIdAllowedObjectGuids = new ConcurrentDictionary<string, List<Guid>>();

        private static readonly ConcurrentDictionary<Guid, BaseGeodata> baseGeodataInitial = new ConcurrentDictionary<Guid, BaseGeodata>();

        /// <summary>Подключения, прошедшие проверку пользователя</summary>
        public static IEnumerable<string> GetConIdAllowedEventsListKeys()
        {
            return conIdAllowedEvents.Keys;
        }

        /// <summary>Подключения, подписанные на рассылку (имя из BroadcastEventEnum в нижнем регистре)</summary>
        public static List<string> GetFilteredConnectionIds(string eventName)
        {
            // The match is exact and case-sensitive against the stored lower-case names, so
            // eventName must be lower case, e.g. "servertime", not "serverTime".
            return conIdAllowedEvents.Where(pair => pair.Value.Contains(eventName)).Select(pair => pair.Key).ToList();
        }

        public static IEnumerable<string> GetConIdAllowedObjectGuidsListKeys()
        {
            return conIdAllowedObjectGuids.Keys;
        }

        public static List<Guid> GetAllowedObjectGuidsList(string connectionId)
        {
            // An unknown or removed connection gets a new empty list, so IsObjectAloowed returns
            // false for it instead of failing the lookup.
            return conIdAllowedObjectGuids.TryGetValue(connectionId, out var guids) ? guids : new List<Guid>();
        }

        public static bool IsObjectAloowed(string connectionId, IObjectToken objectToken)
        {
            return GetAllowedObjectGuidsList(connectionId).Contains(objectToken.ObjectGuid);
        }

        /// <summary>Начальные геоданные линии трекинга по Guid узла</summary>
        public static void AddBaseGeodataInitialDictionary(Guid nodeGuid, BaseGeodata baseGeodata)
        {
            baseGeodataInitial[nodeGuid] = baseGeodata;
        }

        public static bool IsAutheniticatedForEvents(string connectionId)
        {
            return conIdAllowedEvents.ContainsKey(connectionId);
        }

        /// <summary>
        /// Заносит подключение проверенного пользователя; подписки хабов одного подключения объединяются
        /// </summary>
        internal static void AddConnection(string connectionId, IEnumerable<string> events, IEnumerable<Guid> allowedObjectGuids)
        {
            var names = events.Select(e => e.ToLower()).ToList();
            // Each hub on one connection calls this, and Union merges the lists without
            // duplicates: "db,serverTime" then "db,System" gives db, servertime, system. The
            // stored list is replaced by a new one, not changed in place.
            conIdAllowedEvents.AddOrUpdate(connectionId, names, (key, old) => old.Union(names).ToList());
            // Unlike events, the allowed GUIDs are overwritten by the latest call.
            conIdAllowedObjectGuids[connectionId] = allowedObjectGuids.ToList();
        }

        internal static void RemoveConnection(string connectionId)
        {
            // Removing an id that is not present does nothing.
            conIdAllowedEvents.TryRemove(connectionId, out _);
            conIdAllowedObjectGuids.TryRemove(connectionId, out _);
        }
    }
}
