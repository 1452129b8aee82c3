using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Clears the status counters: locally those of the adapter (empty body), over the network
    /// those of a device.
    /// </summary>
    public class ClearStatus : BaseCommand, IRequest
    {
        public ClearStatus()
            : base(null, false)
        {
            commandType = CommandType.ClearStatus;
            command = new byte[0];
        }

        public ClearStatus(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_clear_status;
            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[4];
            }
        }

        public bool IsReply(byte[] reply)
        {
            // Locally any reply counts.
            if (Addres == null)
                return reply != null;
            return MessageCodeRange.IsSuccessReply((byte)messageCode, reply);
        }
    }
}
