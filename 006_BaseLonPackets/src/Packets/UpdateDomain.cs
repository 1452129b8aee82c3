/*
 * Builds domain-table updates, either as a 15-byte local command or as an addressed request with a
 * 16-byte payload led by the domain index, and accepts replies with the success bit and code 35.
 * Both forms write the domain ID, the segment, the node with bit 7 set, the domain length and a
 * six-byte key. The key defaults to 0xff bytes when none is given.
 */
using System;
using Core;
using Core.Commands.Adapters;

namespace BaseLonPackets.Packets
{
    public class UpdateDomain : BaseServiceCommand, IRequest
    {
        public UpdateDomain(byte index, IAddres newAddres, byte[] key)
            : base(null, CommandType.UpdateDomain, false)
        {
            messageCode = MessageCode.NM_update_domain;

            command = new byte[15];
            // Local layout: domain ID at 0–5, segment at 6, node at 7, length at 8, key at 9–14.
            Array.Copy(newAddres.DomenID, command, 6);
            command[6] = newAddres.SegmentAddres; //SegmentAddres
            command[7] = (byte)(newAddres.NodeAddres | 0x80);
            command[8] = (byte)newAddres.DomenLenght; //DomenLenght
            // Any non-zero index appears only as bit 7 of the length byte, so length 6 with index
            // 1 gives 0x86.
            if (index > 0)
                command[8] |= 0x80;

            for (int i = 0; i < 6; i++)
                command[i + 9] = 0xff;
            // A supplied key must have at least six bytes, and only the first six are used.
            if (key != null)
                Array.Copy(key, 0, command, 9, 6);
        }

        /// <summary>
        /// Passing a key also switches on authMode for the base.
        /// </summary>
        public UpdateDomain(IAddres destinationAddres, byte index, IAddres newAddres, byte[] key)
            : base(destinationAddres, CommandType.SendPacket, key != null)
        {
            data = new byte[16];

            messageCode = MessageCode.NM_update_domain;

            if (destinationAddres.NodeAddres == 0)
            {
                typeAddres = AddresType.NeuronID;
                typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 9];
            }
            else
            {
                typeAddres = AddresType.SubnetNode;
                typeService = ServiceType.REQUEST;
                command = new byte[data.Length + 4];
            }
            // Addressed layout: index at 0, domain ID at 1–6, segment at 7, node at 8, length at
            // 9, key at 10–15.
            data[0] = index; //NM - domainindex
            Array.Copy(newAddres.DomenID, 0, data, 1, 6);
            data[7] = newAddres.SegmentAddres; //SegmentAddres
            data[8] = newAddres.NodeAddres;
            // Bit 7 is set on the node byte, so node 5 is sent as 0x85.
            data[8] |= 0x80;
            data[9] = (byte)newAddres.DomenLenght; //DomenLenght
            for (int i = 0; i < 6; i++)
                data[i + 10] = 0xff;
            if (key != null)
                Array.Copy(key, 0, data, 10, 6);

        }
        /// <summary>
        /// Проверка ответного пакета.
        /// </summary>
        /// <returns>Возвращает true, если ответный пакет является "своим". </returns>
        public bool IsReply(byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return false;

            if (reply.Length < 2)
                return false;

            if (((reply[0] & 0x80) == 0) || (reply[1] != 35))
                return false;
            return true;
        }
    }
}
