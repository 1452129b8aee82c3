// Stand-in for the engine platform's management model (Core.Managment): the device state type (named by an
// alias in 010; no value is used).
namespace Core.Managment
{
    /// <summary>
    /// Состояние устройства.
    /// </summary>
    public enum DeviceState
    {
    }
}
