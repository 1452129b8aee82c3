/*
 * Builds memory-write commands in two forms. The local form puts a 16-bit offset ahead of the
 * bytes. The addressed form puts memory-type flags and a 21-bit offset ahead of the bytes, using
 * the same flag scheme as Read. IsReply checks the echoed flag and offset bytes and one status
 * bit.
 */
using System;
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Запись в память нода.
    /// </summary>
    public class Write : BaseCommand, IRequest
    {
        public Write(byte[] arr, int size, int offset, MemType type)
            : base(null, false)
        {
            commandType = CommandType.WriteMem;
            // Layout: offset high byte, low byte, then size bytes from arr, which must hold at
            // least size bytes. Offset bits above 16 are dropped, so 0x12345 is sent as 0x23,
            // 0x45.
            command = new byte[size + 2];

            command[1] = (byte)(offset & 0xff);
            command[0] = (byte)((offset >> 8) & 0xff);

            Array.Copy(arr, 0, command, 2, size);
        }

        public Write(IAddres addres, byte[] arr, int size, int offset, MemType type, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.Write;

            data = new byte[size + 3];

            // Byte 0 takes offset bits 16–20 plus the memory-type flags, so offset 0x012345 in
            // RfIntRAM gives 0x41, 0x23, 0x45, followed by the bytes.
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
                case MemType.RfIntRAM:
                    data[0] |= 0x40;
                    break;
                case MemType.RfIntROM:
                    data[0] |= 0x40;
                    data[0] |= 0x80;
                    break;
                case MemType.RfExtRAM:
                    data[0] |= 0x40;
                    data[0] |= 0x20;
                    break;
                case MemType.RfExtROM:
                    data[0] |= 0x40;
                    data[0] |= 0x80;
                    data[0] |= 0x20;
                    break;
            }
            data[1] = ((byte)((offset & 0xFFFF) >> 8));
            data[2] = (byte)(offset & 0xff);
            Array.Copy(arr, 0, data, 3, size);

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
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length == 1 && reply[0] == 16)
                return false;

            // Reply bytes 5–7 must equal the first three payload bytes as placed in command at
            // dataOffset. Each index is bounds-checked first, so a short reply or short command
            // returns false instead of throwing.
            for (int i = 0; i < 3; i++)
            {
                if (reply.Length <= 5 + i)
                    return false;
                if (command.Length <= dataOffset + i)
                    return false;
                if (reply[i + 5] != command[i + dataOffset])
                    return false;
            }
            if (reply.Length < 9)
                return false;
            // A reply of 9 or more bytes is accepted only when bit 0 of byte 8 is clear.
            if ((reply[8] & 1) > 0)
                return false;
            return true;
        }
    }
}
