namespace SignalRWindowsService.Common
{
    /// <summary>
    /// Рассылки, на которые подписывается подключение; имя в нижнем регистре - ключ подписки
    /// </summary>
    public enum BroadcastEventEnum
    {
        SystemConnectionState,
        System,
        Segment,
        AskSegmentsState,
        db,
        serverTime,
        NodesChanged,
        StateModifyManage,
        GeoData,
        EventInfo,
        broadcastAnalogValuesStates,
        broadcastAnalogValuesInfo
    }
}
