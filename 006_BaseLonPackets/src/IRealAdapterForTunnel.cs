/*
 * Adapter contract: build a BaseMessage from a TunnelSetCommand for an address.
 */
using Core;

namespace BaseLonPackets
{
    public interface IRealAdapterForTunnel
    {
        BaseMessage SetTunnelCommand(IAddres address, Packets.TunnelSetCommand packet);
    }
}
