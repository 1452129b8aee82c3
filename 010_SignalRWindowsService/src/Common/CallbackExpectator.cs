using System;

namespace SignalRWindowsService.Common
{
    /// <summary>Объект ожидания возврата командой</summary>
    class CallbackExpectator
    {
        /// <summary>
        /// Максимальное время жизни
        /// </summary>
        internal const int MaxLifeTime = (3600*1000)/2; //30 минут

        /// <summary>Конструктор</summary>
        /// <param name="commandToken">Токен команды</param>
        /// <param name="connectionId">Идентификатор соединения</param>
        /// <param name="clientCallbackMethodName">Имя метода для вызова</param>
        /// <param name="lifeTime">Максимальное время жизни команды в мс. Не меньше 5 секунд, иначе максимальное время</param>
        public CallbackExpectator(Guid commandToken,
                                  string connectionId,
                                  string clientCallbackMethodName,
                                  int lifeTime)
        {
            this.lifeTime = lifeTime;
            // Any lifetime under 5000 ms, including zero and negative values, becomes MaxLifeTime
            // (1,800,000 ms = 30 minutes). For example, 3000 becomes 1800000, while 5000 is kept
            // as is.
            if (this.lifeTime < 5000)
            {
                this.lifeTime = MaxLifeTime;
            }

            CommandToken = commandToken;
            ConnectionId = connectionId;
            ClientCallbackMethodName = clientCallbackMethodName;
            // Environment.TickCount counts milliseconds since system start as an int and wraps
            // around after about 24.9 days. The elapsed time is therefore measured through
            // TicksInterval instead of by plain subtraction.
            CreationTime = Environment.TickCount;
        }


        /// <summary> Токен команды</summary>
        public Guid CommandToken { get; private set; }
        /// <summary>Идентификатор соединения</summary>
        public string ConnectionId { get; private set; }
        /// <summary>Имя метода для вызова</summary>
        public string ClientCallbackMethodName { get; private set; }
        /// <summary>Время создания объекта</summary>
        public int CreationTime { get; private set; }
        /// <summary>Максимальное время жизни команды в мс</summary>
        private readonly int lifeTime;
        /// <summary>Истекло ли время жизни объекта</summary>
        /// <returns>Истекло ли время жизни</returns>
        public bool IsOld
        {
            get
            {
                // The object is expired once TicksInterval reports zero time remaining from
                // CreationTime within lifeTime. Until then the owner keeps waiting for the
                // command's reply.
                return Core.SApi.TicksInterval.GetRemainderInterval(CreationTime, lifeTime) == 0;
            }
        }
    }
}
