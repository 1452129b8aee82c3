using System;

using Core;
using Core.Commands;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// Memory area selectors; the numeric values are sent on the wire and must not be renumbered.
    /// </summary>
    public enum MemType
    {
        /// <summary>
        /// Internal CPU ROM
        /// </summary>
        MainIntROM = 1,
        /// <summary>
        /// Internal CPU RAM
        /// </summary>
        MainIntRAM = 2,
        /// <summary>
        /// External CPU ROM 
        /// </summary>
        MainExtROM = 3,
        /// <summary>
        /// External CPU RAM
        /// </summary>
        MainExtRAM = 4,
        /// <summary>
        /// Internal Comm. Processor ROM 
        /// </summary>
        RfIntROM = 5,
        /// <summary>
        /// Internal Comm. Processor RAM 
        /// </summary>
        RfIntRAM = 6,
        /// <summary>
        /// External Comm. Processor ROM 
        /// </summary>
        RfExtROM = 7,
        /// <summary>
        /// External Comm. Processor RAM 
        /// </summary>
        RfExtRAM = 8,
        /// <summary>
        /// Comm. Port Interface RAM
        /// </summary>
        AdapterRAM = 9,
        /// <summary>
        /// Second External CPU RAM
        /// </summary>
        MainMCU = 10
    };

    /// <summary>
    /// 10 NMWriteMem
    /// </summary>
    public class WriteMemory : BaseCommand, IRequest
    {
        /// <summary>
        /// Создает запрос на запись памяти
        /// </summary>
        /// <param name="mode">Memory mode</param>
        /// <param name="offset">Address of the written data</param>
        public WriteMemory(IAddres addres, byte mode, int offset, byte form, byte[] conf, int size, bool authMode)
            : base(addres, authMode)
        {
            // Sends a network write-memory request of size bytes taken from the start of conf at
            // the given offset.
            commandType = Packets.CommandType.SendPacket;

            typeService = ServiceType.REQUEST;
            messageCode = Packets.MessageCode.NM_write_memory;

            // size sets both the payload length and the byte count field; conf must hold at least
            // size bytes, or Array.Copy throws.
            data = new byte[5 + size];

            data[0] = (byte)mode; // memory type
            // The offset is sent big-endian in two bytes, e.g. 0x1234 becomes 0x12 then 0x34; bits
            // above 16 are dropped.
            data[1] = (byte)(offset >> 8); //Offset
            data[2] = (byte)(offset & 0xFF);
            // Only the low byte of size is sent, so sizes above 255 wrap while data still carries
            // the full payload.
            data[3] = (byte)size; // Num bytes
            data[4] = form; // Flags

            // The extra command length is 9 bytes for Neuron ID addressing and 4 for subnet/node.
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
            Array.Copy(conf, 0, data, 5, size);
        }

        /// <summary>
        /// Besides a lone byte 16, a reply whose second byte is 0x0E is treated as a refusal; local
        /// commands accept any reply.
        /// </summary>
        public bool IsReply(byte[] reply)
        {
            if (Addres != null)
            {
                if (reply == null || reply.Length == 0) return false;
                if (reply.Length == 1 && reply[0] == 16) return false;
                if (reply.Length > 1 && reply[1] == 0x0E) return false;
            }
            return true;
        }



    }
}
