using System.Threading.Tasks;
using Core.Managment;
using Microsoft.AspNet.SignalR.Hubs;

namespace SignalRWindowsService.Hubs
{
    /// <summary>
    /// Хаб рассылок GeoDataEngine: изменения узлов, состояния объектов, события, геоданные.
    /// Подписки передаются при подключении.
    /// </summary>
    [HubName("GeoDataHub")]
    public class GeoDataHub : BaseHub
    {
        public override Task OnConnected()
        {
            ReadRequestForm();
            return base.OnConnected();
        }

        internal override void SaveCustomCredintals(string connectionId, IWebHwUserInfo user)
        {
        }
    }
}
