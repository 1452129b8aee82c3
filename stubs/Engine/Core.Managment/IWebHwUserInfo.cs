// Stand-in for the engine platform's management model (Core.Managment): what a web user may see.
using System;
using System.Collections.Generic;
using Core.IndicatedItems;

namespace Core.Managment
{
    /// <summary>
    /// Данные пользователя для входа через веб-службу.
    /// </summary>
    public interface IWebHwUserInfo
    {
        string WebPassword { get; set; }

        /// <summary>
        /// Объекты, доступные пользователю.
        /// </summary>
        ICollection<IndicatedItem> AllowDevices { get; }

        /// <summary>
        /// Зоны доступа пользователя.
        /// </summary>
        ICollection<Guid> AccessAreasList { get; }
    }
}
