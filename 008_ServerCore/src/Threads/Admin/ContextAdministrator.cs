/*
 * Context that identifies the administrator thread; equality follows the name string it returns.
 */
namespace ServerCore.Threads.Admin
{
    public class ContextAdministrator : Common.CustomContext
    {
        public override string ContextName()
        {
            return "Поток администратор";
        }
    }
}
