using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Asks a device to recalculate its checksums; form 1 covers both the configuration and the
    /// application image.
    /// </summary>
    public class ChecksumRecalculate : BaseCommand, IRequest
    {
        public ChecksumRecalculate(IAddres addres, byte form)
            : base(addres, false)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_checksum_recalc_request;
            data = new byte[] { form };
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
