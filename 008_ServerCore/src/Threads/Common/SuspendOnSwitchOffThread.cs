/*
 * Thread base that requests suspension whenever its own switch-off flag is set, a flag the
 * administrator also watches.
 */
namespace ServerCore.Threads.Common
{
    public abstract class SuspendOnSwitchOffThread : CustomThread
    {
        protected override bool NeedSuspend()
        {
            return SwitchOffApplication;
        }

        protected SuspendOnSwitchOffThread(bool switchOffApplication) : base(switchOffApplication)
        {
        }
    }
}
