/*
 * Builds a configuration write request in one of two forms. Without an address, the raw
 * configuration bytes become the command of an UpdateConfigData command. With an address, the
 * bytes go out as an NM_write_memory request: a 5-byte header followed by the bytes. IsReply
 * rejects a reply that is null, empty, or the single byte 16.
 */
using System;

using Core;
using Core.Commands;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    /// <summary>
    /// 0. Запись конфигурационных параметров. Номер 55
    /// </summary>
    public class WriteConfigData : BaseCommand, IRequest
    {

        public WriteConfigData(byte[] conf, bool authMode)
            : base(null, authMode)
        {
            commandType = CommandType.UpdateConfigData;
            // The bytes are copied into a new array, so later changes to the caller's conf array
            // do not alter the command.
            command = new byte[conf.Length];
            Array.Copy(conf, command, conf.Length);
        }

        public WriteConfigData(IAddres addres, int offset, byte[] conf, bool authMode)
            : base(addres, authMode)
        {
            commandType = CommandType.SendPacket;
            typeService = ServiceType.REQUEST;
            messageCode = MessageCode.NM_write_memory;

            data = new byte[5 + conf.Length];
            data[0] = 2; // Mode
            data[1] = 0; // Reserwed

            // Only the low byte of offset is stored, so an offset of 0x123 is sent as 0x23.
            data[2] = (byte)offset; //Offset
            data[3] = (byte)conf.Length; // Num bytes
            data[4] = 4; // Flags

            // A node address of 0 selects Neuron ID addressing, which reserves 9 bytes beyond data
            // in command instead of 4.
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
            Array.Copy(conf, 0, data, 5, conf.Length);

        }

        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0) return false;
            if (reply.Length == 1 && reply[0] == 16) return false;
            return true;
        }
    }
}
