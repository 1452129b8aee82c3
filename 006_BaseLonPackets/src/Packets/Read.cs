/*
 * Builds memory-read requests in two forms. The local form carries a 16-bit offset and a length in
 * command. The addressed form packs memory-type flags, a 21-bit offset and the length minus one
 * into four data bytes. IsReply checks the reply against the stored size and, when addressed,
 * against the echoed offset bytes.
 */
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    public class Read : BaseCommand, IRequest
    {

        /// <summary>
        /// Expected byte count: the 7-bit masked length in the local form, the caller's size in the
        /// addressed form.
        /// </summary>
        readonly int size;
        public Read(int size, int offset, MemType type)
            : base(null, false)
        {
            commandType = CommandType.ReadMem;
            command = new byte[3];
            // The offset goes high byte first and only its low 16 bits are kept; size is cut to 7
            // bits, so size 200 becomes 72 and a local reply must then be exactly 72 bytes.
            command[1] = (byte)(offset & 0xff);
            command[0] = (byte)((offset >> 8) & 0xff);
            command[2] = (byte)(size & 0x7F);
            this.size = command[2];
        }

        public Read(IAddres addres, int size, int offset, MemType type, bool authMode)
            : base(addres, authMode)
        {
            typeService = ServiceType.REQUEST;
            commandType = CommandType.SendPacket;
            messageCode = MessageCode.Read;

            data = new byte[4];

            this.size = size;
            // Byte 0 takes offset bits 16–20 plus the memory-type flags 0x80, 0x40 and 0x20, so
            // offset 0x012345 in MainExtRAM gives 0x21, 0x23, 0x45; a type not listed adds no
            // flag.
            data[0] = (byte)(((offset >> 16) & 0x1f));
            switch (type)
            {
                case MemType.MainIntROM:
                    data[0] |= 0x80;
                    break;
                case MemType.MainExtRAM:
                    data[0] |= 0x20;
                    break;
                case MemType.MainExtROM:
                    data[0] |= 0x80;
                    data[0] |= 0x20;
                    break;
                case MemType.RfIntROM:
                    data[0] |= 0x80;
                    data[0] |= 0x40;
                    break;
                case MemType.RfIntRAM:
                    data[0] |= 0x40;
                    break;
                case MemType.RfExtROM:
                    data[0] |= 0x80 | 0x40 | 0x20;
                    break;
                case MemType.RfExtRAM:
                    data[0] |= 0x40 | 0x20;
                    break;
            }
            data[1] = (byte)((offset >> 8) & 0xff);
            data[2] = (byte)(offset & 0xff);
            // The length is sent minus one, so a 16-byte read sends 15, and IsReply adds the one
            // back.
            data[3] = (byte)(size - 1);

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
            // A local read is answered with the bytes alone.
            if (Addres == null)
                return reply != null && reply.Length == size;

            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 9)
                return false;

            if (((reply[0] & 0x80) == 0) || (reply[1] != 9))
                return false;

            // Reply bytes 5–7 must echo data[0..2] (memory type and offset), and reply[8] + 1 must
            // equal size.
            for (int i = 0; i < 3; i++)
                if (data[i] != reply[i + 5])
                    return false;

            int repsize = reply[8] + 1;
            if (size != repsize)
                return false;

            return true;
        }
    }
}
