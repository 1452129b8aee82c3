using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Managment;
using Core.tree;
using CustomEntities.Managment;
using Engine;
using Microsoft.AspNet.SignalR;
using SignalRWindowsService.Common;

namespace SignalRWindowsService.Hubs
{
    /// <summary>
    /// Базовый хаб. Клиент передает в строке запроса login и password веб-пользователя и events -
    /// рассылки, на которые он подписывается (имена BroadcastEventEnum через запятую). При подключении
    /// пользователь проверяется по пользователям конфигурации; подключение проверенного пользователя
    /// заносится в CommonStorage с его подписками и разрешенными ему объектами, при отключении убирается.
    /// </summary>
    public abstract class BaseHub : Hub
    {
        private List<string> events = new List<string>();

        /// <summary>
        /// Сохранить данные пользователя, нужные хабу
        /// </summary>
        internal abstract void SaveCustomCredintals(string connectionId, IWebHwUserInfo user);

        /// <summary>
        /// Читает подписки подключения из запроса
        /// </summary>
        protected void ReadRequestForm()
        {
            var eventsText = Context.Request.QueryString["events"];
            if (!string.IsNullOrEmpty(eventsText))
            {
                events = eventsText.Split(',').Select(e => e.Trim()).Where(e => e.Length > 0).ToList();
            }
        }

        public override Task OnConnected()
        {
            var user = FindWebUser(Context.Request.QueryString["login"], Context.Request.QueryString["password"]);
            if (user != null)
            {
                CommonStorage.AddConnection(Context.ConnectionId, events,
                    user.AllowDevices.Select(item => item.Guid).Concat(user.AccessAreasList));
                SaveCustomCredintals(Context.ConnectionId, user);
            }

            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            CommonStorage.RemoveConnection(Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// Веб-пользователь конфигурации с этим логином и веб-паролем, иначе null
        /// </summary>
        private static IWebHwUserInfo FindWebUser(string login, string password)
        {
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
            {
                return null;
            }

            return ApplicationManager.Instance.GetDataController().GetAllNodes()
                .Select(node => node.Info)
                .OfType<HWUser>()
                .Where(user => user.Login == login)
                .OfType<IWebHwUserInfo>()
                .FirstOrDefault(user => user.WebPassword == password);
        }
    }
}
