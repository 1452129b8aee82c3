using System.Threading.Tasks;
using Core.Managment;
using Microsoft.AspNet.SignalR.Hubs;

namespace SignalRWindowsService.Hubs
{
    /// <summary>
    /// Хаб рассылок AnalogValuesEngine: состояния и описания аналоговых величин.
    /// Подписки передаются при подключении.
    /// </summary>
    [HubName("AnalogValuesHub")]
    public class AnalogValuesHub : BaseHub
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
