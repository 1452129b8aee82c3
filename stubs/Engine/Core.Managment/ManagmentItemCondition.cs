// Stand-in for the engine platform's management model (Core.Managment): the condition of a managed object.
namespace Core.Managment
{
    /// <summary>
    /// Состояние объекта управления. Объект не готов, пока сервер не сообщил иное; другие состояния
    /// приходят от сервера номерами.
    /// </summary>
    public enum ManagmentItemCondition
    {
        NotReady
    }
}
