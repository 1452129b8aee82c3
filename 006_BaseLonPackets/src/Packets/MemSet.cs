using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Fills size bytes of a device's main RAM from offset with mask. Data: the three address
    /// bytes as Read and Write send them, the size high byte first, then the mask.
    /// </summary>
    public class MemSet : BaseCommand, IRequest
    {
        public MemSet(IAddres addres, int offset, short size, byte mask, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.MemSet;
            data = new byte[6];
            data[0] = (byte)((offset >> 16) & 0x1f);
            data[1] = (byte)((offset >> 8) & 0xff);
            data[2] = (byte)(offset & 0xff);
            data[3] = (byte)(size >> 8);
            data[4] = (byte)size;
            data[5] = mask;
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

        /// <summary>
        /// The reply echoes the code with the success bit set.
        /// </summary>
        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length < 2)
                return false;
            return (reply[0] & 0x80) != 0 && reply[1] == (byte)messageCode;
        }
    }
}
