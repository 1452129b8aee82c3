/*
 * Reads 0x15 bytes in one of two ways: a local memory read with fixed bytes in command, or an
 * addressed configuration query of type 1 from offset 0. IsReply demands an exact 0x15-byte reply
 * in the local case. With an address it accepts any non-empty reply except a single byte 16.
 */
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    public class ReadNid : BaseCommand, IRequest
    {
        const byte size = 0x15;

        public ReadNid()
            : base(null, false)
        {
            commandType = CommandType.ReadMem;
            command = new byte[3];
            command[0] = 0xf0;
            command[1] = 0;
            command[2] = size;
        }

        public ReadNid(IAddres addres, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            // Same query message as QueryConfigData but with type 1 instead of 2 and length 0x15,
            // so the size constant serves both the local and the addressed form.
            messageCode = MessageCode.NM_query_cnfg;
            data = new byte[4];
            data[0] = 1; //NM - nvtype
            data[1] = 0; //NM -NVindex u8 ( nvindex must be fourth byte for 32bit LE processor)
            data[2] = 0; //NM - NVoffset
            data[3] = size;//NM - NVlength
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
            if (Addres == null)
            {
                if (reply == null || reply.Length != size)
                    return false;
            }
            else
            {
                if (reply == null || reply.Length == 0)
                    return false;

                if (reply.Length == 1 && reply[0] == 16)
                    return false;
            }
            return true;
        }
    }
}
