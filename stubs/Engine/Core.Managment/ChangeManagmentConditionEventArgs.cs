// Stand-in for the engine platform's management model (Core.Managment): a condition change of a managed object.
using System;

namespace Core.Managment
{
    /// <summary>
    /// Новое состояние и события объекта управления.
    /// </summary>
    public class ChangeManagmentConditionEventArgs : EventArgs
    {
        public Guid Guid { get; set; }

        public ManagmentItemCondition NewCondition { get; set; }

        public ManagmentItemEvent NewManagmentItemEvent { get; set; }
    }
}
