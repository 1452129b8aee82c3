// Stand-in for the workstation's client sweepers (CommonARM.Management.Sweepers): one sweeper per kind of
// managed object; the alarm server names the kind in its "condition" lines (CommonARM.ListenerManager).
using Engine.Sweepers;

namespace CommonARM.Management.Sweepers
{
    public class PartitionClientSweeper : ManagmentSweeper
    {
    }

    public class PartitionGroupClientSweeper : ManagmentSweeper
    {
    }

    public class RelayGroupClientSweeper : ManagmentSweeper
    {
    }

    public class ExtinguishersClientSweeper : ManagmentSweeper
    {
    }

    public class AccessAreaClientSweeper : ManagmentSweeper
    {
    }

    public class DeviceClientSweeper : ManagmentSweeper
    {
    }
}
