// Stand-in for the engine platform's data model events (DataManager.Events).
using System;
using System.Collections.Generic;

namespace DataManager.Events
{
    /// <summary>
    /// Изменены данные нескольких объектов.
    /// </summary>
    public class MultiDataEventArgs : EventArgs
    {
        public IDictionary<Guid, object> Items { get; set; }
    }

    /// <summary>
    /// Изменение данных объекта: какой объект, под каким родителем и какие объекты затронуты.
    /// </summary>
    public class DataEvent : EventArgs
    {
        public Guid? ParentGuid { get; set; }

        public Guid Guid { get; set; }

        public IEnumerable<Guid> Reason { get; set; }
    }

    /// <summary>
    /// Добавленный объект.
    /// </summary>
    public class DataNodeAdded
    {
        public Guid NodeGuid { get; set; }
    }

    /// <summary>
    /// Добавлены объекты.
    /// </summary>
    public class DataNodesAddEvent : EventArgs
    {
        public List<DataNodeAdded> Guids { get; set; }
    }

    /// <summary>
    /// Новые векторы состояния объектов.
    /// </summary>
    public class StatesNodesChangeEventArgs : EventArgs
    {
        public ICollection<BaseStateVector> Items { get; set; }
    }
}
