// Stand-in for the engine platform's management model (Core.Managment): the management settings handed to
// a project load.
namespace Core.Managment
{
    /// <summary>
    /// Настройки управления, с которыми загружается проект.
    /// </summary>
    public class ManagmentInfo
    {
    }
}
