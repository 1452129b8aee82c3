using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Makes a device leave the domain of the given domain table index.
    /// </summary>
    public class LeaveDomain : BaseCommand, IRequest
    {
        public LeaveDomain(IAddres addres, byte index, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_leave_domain;
            data = new byte[] { index };
            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[data.Length + 4];
            }
        }

        public bool IsReply(byte[] reply)
        {
            return MessageCodeRange.IsSuccessReply((byte)messageCode, reply);
        }
    }
}
