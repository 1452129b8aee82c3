// Stand-in for the engine platform's management model (Core.Managment): the management interface of a
// configuration object, a kept one (ItemManagment) and the null object (EmptyManagment).
using System.Collections.Generic;

namespace Core.Managment
{
    /// <summary>
    /// Управление объектом конфигурации: его текущее состояние и события.
    /// </summary>
    public interface IManagment
    {
        ManagmentItemCondition ManagmentItemCondition { get; }

        ManagmentItemEvent ManagmentItemEvent { get; }

        /// <summary>
        /// Состояние для показа; null, если объект его не имеет.
        /// </summary>
        object GetStatusObject();

        /// <summary>
        /// События, которые объект поддерживает, с их подписями (пустая подпись - имя события).
        /// </summary>
        IDictionary<ManagmentItemEvent, string> GetAllowedMask();
    }

    /// <summary>
    /// Управление объектом, чьи события перечислены в проекте: держит последнее состояние, присланное сервером.
    /// </summary>
    public class ItemManagment : IManagment
    {
        private readonly IDictionary<ManagmentItemEvent, string> allowedMask;

        internal ItemManagment(IDictionary<ManagmentItemEvent, string> allowedMask)
        {
            this.allowedMask = allowedMask;
        }

        public ManagmentItemCondition ManagmentItemCondition { get; internal set; }

        public ManagmentItemEvent ManagmentItemEvent { get; internal set; }

        public object GetStatusObject()
        {
            return ManagmentItemCondition;
        }

        public IDictionary<ManagmentItemEvent, string> GetAllowedMask()
        {
            return allowedMask;
        }
    }

    /// <summary>
    /// Объект без управления.
    /// </summary>
    public class EmptyManagment : IManagment
    {
        public ManagmentItemCondition ManagmentItemCondition => ManagmentItemCondition.NotReady;

        public ManagmentItemEvent ManagmentItemEvent => 0;

        public object GetStatusObject()
        {
            return null;
        }

        public IDictionary<ManagmentItemEvent, string> GetAllowedMask()
        {
            return new Dictionary<ManagmentItemEvent, string>();
        }
    }
}
