/*
 * Builds a node reset, either as a local configuration command of three fixed bytes or as an
 * addressed request with no payload. The reply is recognised by its success bit and echoed message
 * code.
 */
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Перезагрузка нода.
    /// </summary>
    public class Reset : BaseCommand, IRequest
    {
        public Reset() : base(null, false)
        {
            commandType = CommandType.SetConfigParams;
            command = new byte[] { 1, 0x1a, 3 };
        }
        public Reset(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            messageCode = MessageCode.Reset;
            typeService = ServiceType.REQUEST;

            if (addres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                command = new byte[10];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                command = new byte[4];
            }
        }

        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;

            // Byte 1 is compared with messageCode cast to a byte, and the success bit in byte 0
            // must be set.
            if (((reply[0] & 0x80) == 0) || (reply[1] != (byte)messageCode))
                return false;

            return true;
        }
    }
}
